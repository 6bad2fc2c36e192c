/*
 * Wraps the native avatar engine. The constructor initializes the engine with the resources
 * directory and keeps the result code. GenerateAvatar checks that code before asking the engine to
 * build a head mesh in PLY format from a stored image. The input image and the output folder both
 * come from the file system service, keyed by the image identifier. Each step is logged, and the
 * engine's integer result goes back to the caller unchanged.
 */
using ElraVio.Vcp.NativeMethods;
using ElraVio.Vcp.Properties;
using System.Collections.Generic;
using System.IO;

namespace ElraVio.Vcp.Services
{
    public class AvatarService : IAvatarService
    {
        private IFileSystemService _fs;
        private ILoggerService _logger;
        /// <summary>
        /// Result of the one native initialization in the constructor. GenerateAvatar treats zero
        /// as success and returns any other value from every later call, because this field never
        /// changes after construction.
        /// </summary>
        private int _initCode;
		
        public AvatarService(IFileSystemService fsService, ILoggerService logger)
        {
            _logger = logger;

            _fs = fsService;

            _logger.Logger.Info("Elravio is about to be initialized with resources path: {val}", _fs.DirResourcesElraVio);
            // The code is not checked here, so a failed initialization only shows when
            // GenerateAvatar is called.
            _initCode = ElraVioNativeMethods.InitElraVio("remote_face", _fs.DirResourcesElraVio);
            _logger.Logger.Info("Elravio initialized with {val}", new Dictionary<string, string>{ { "Dir", _fs.DirResourcesElraVio }, { "code", _initCode.ToString() } });

            // Advanced logging is switched on whatever the init code was, and the native log goes
            // to the logger's log directory.
            ElraVioNativeMethods.setAdvancedLogs(true);
            ElraVioNativeMethods.setLoggingFile(Path.Combine(logger.DirLogs, "elravio.log"));
        }

        private void ProgressHandler(float progress)
        {
        }

        /// <summary>
        /// Requests avatar generation for the input image
        /// </summary>
        public int GenerateAvatar(string imageGuid)
        {
            _logger.Logger.Info("GenerateAvatar: {value1}", new Dictionary<string, string> { { "guid", imageGuid } });
            if (_initCode != 0)
            {
                // the engine did not initialize: its error code is the generation's
                return _initCode;
            }
            ElraVioParams param = new ElraVioParams();
            param.pipelineType = ElraVioPipelineType.ELRAVIO_PIPELINE_HEAD;
            param.outputMeshFormat = ElraVioMeshFormat.ELRAVIO_MESH_FORMAT_PLY;
            param.inputImagePath = _fs.GetImage(imageGuid);
            // With FileSystemService, a null user means the signed-in user, and the per-image
            // avatar folder is created if missing.
            param.outputDirPath = _fs.GetAvatarDirectory(imageGuid, null);
            param.resourcesJson = Resources.pipelineParams;
            _logger.Logger.Info("Start to generate avatar {params}", new Dictionary<string, string>
            {
                { "pipelineType", param.pipelineType.ToString() },
                { "outputMeshFormat", param.outputMeshFormat.ToString() },
                { "inputImagePath", param.inputImagePath },
                { "outputDirPath", param.outputDirPath },
                { "resourcesJson", param.resourcesJson }
            });

            // ProgressHandler is handed over as the progress callback, and the engine's return
            // code is logged and returned as-is.
            var code = ElraVioNativeMethods.GenerateAvatar(param, ProgressHandler);
            _logger.Logger.Info("Avatar generation finished", new Dictionary<string, string> { { "uuid", imageGuid }, { "code", code.ToString() } });
            return code;
        }
    }
}
