/*
 * Defines the device kinds and a contract for streaming through the camera plugin: start with a
 * model directory, camera and microphone names and a finish callback, stop it, and list devices of
 * a kind.
 */
using ElraVio.Vcp.NativeMethods;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace ElraVio.Vcp.Services
{
    public enum DeviceType
    {
        WebCams,
        Microphones
    }

    public interface ICameraPluginService
    {
        string GetVirtualCameraName();
        void StartStreaming(string modelDirectory, string webCameraName, string microphoneName, StreamingFinishedCallback cb);
        void StopStreaming();
        List<string> GetDevices(DeviceType type);
    }
}
