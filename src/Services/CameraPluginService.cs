using System;
using System.Collections.Generic;
using System.Text;
using ElraVio.Vcp.NativeMethods;

namespace ElraVio.Vcp.Services
{
    public class CameraPluginService : ICameraPluginService
    {
        private readonly IFileSystemService _fs;
        private ILoggerService _logger;
	    private const string PelvatraCameraName = "RemoteFace Camera";

        public CameraPluginService(IFileSystemService fsService, ILoggerService logger)
        {
            _fs = fsService;
            _logger = logger;
            logger.Logger.Info("Creating CameraPluginService... Resources path is {path}", fsService.DirResourcesCamPlugin);
            // The native library is initialized here with the camera plugin resources directory
            // and released only in the finalizer, so device queries and streaming rely on this
            // constructor having run first.
            RemoteFaceNativeMethods.Initialize(fsService.DirResourcesCamPlugin);
            logger.Logger.Info("CameraPluginService sucessfully created");
		}

		public string GetVirtualCameraName()
	    {
			return PelvatraCameraName;
	    }

        public unsafe List<string> GetDevices(DeviceType type)
        {
            // Get list of webcams connected to PC (camera name, microphone name, vitrual camera name)
            var nameBuffer = new byte[32768]; // max special value for SetupVoice

            fixed (byte* buffer = &nameBuffer[0])
            {
                // For any other DeviceType nothing is written, the buffer stays all zeros and an
                // empty list is returned.
                switch (type)
                {
                    case DeviceType.WebCams :
                        RemoteFaceNativeMethods.remoteFace_GetAvailableWebCams(buffer, nameBuffer.Length);
                        break;
                    case DeviceType.Microphones :
                        RemoteFaceNativeMethods.remoteFace_GetAvailableMicrophones(buffer, nameBuffer.Length);
                        break;
                }

            }

            var utfString = Encoding.Unicode.GetString(nameBuffer);
            utfString = utfString.Trim('\0');

            var names = new List<string>();
            // Names are separated by ';'. Empty entries are dropped, so an empty or
            // trailing-separator result never yields blank names.
            names.AddRange(utfString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

            return names;
        }

        /// <summary>
        /// /// Starts remote face streaming
        /// </summary>
        /// <param name="modelDirectory">Directory with 3D avatar model</param>
        /// <param name="webCameraName">Name of the selected web camera</param>
        /// <param name="microphoneName">Name of the selected microphone</param>
        /// <param name="cb">Name of this parameter is for historical reasons. Keep it default</param>
        public void StartStreaming(string modelDirectory, string webCameraName, string microphoneName, StreamingFinishedCallback cb)
        {
            RemoteFaceNativeMethods.remoteFace_StartVideoStream(modelDirectory, webCameraName, microphoneName, true, cb);
        }

        /// <summary>
        /// Stops remote face streaming
        /// </summary>
        public void StopStreaming()
        {
            RemoteFaceNativeMethods.remoteFace_StopVideoStream();
        }

        // Release resources.
        ~CameraPluginService()
        {
            // This runs on the finalizer thread at an unpredictable time after the last reference
            // is gone.
            RemoteFaceNativeMethods.Release();
        }
    }
}
