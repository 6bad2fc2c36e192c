/*
 * Contract that lists the names of available webcams and microphones.
 */
using System.Collections.Generic;

namespace ElraVio.Vcp.Services
{
    public interface IMediaDeviceService
    {
        List<string> GetWebcams();
        List<string> GetMicrophones();
    }
}
