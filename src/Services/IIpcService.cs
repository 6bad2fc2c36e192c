/*
 * Contract for inter-process messaging: a running flag and an async notification carrying the
 * names of settings properties that changed.
 */
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace ElraVio.Vcp.Services
{
    public interface IIpcService
    {
        bool IsRunning { get; set; }

        Task NotifySettingsUpdated(List<string> updatedProperties);
    }
}
