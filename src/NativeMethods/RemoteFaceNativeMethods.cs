/*
 * Binds the native streaming library that renders avatar previews, lists webcams and microphones,
 * runs a video stream and checks hardware support. Initialize, Release and CheckHardwareSupported
 * are wrapped; the preview, device and streaming calls are public externs used directly. Starting
 * a stream registers a StreamingFinishedCallback that native code calls with an error flag when
 * the stream ends, and remoteFace_StopVideoStream ends it from the managed side.
 */
using System.Runtime.InteropServices;

namespace ElraVio.Vcp.NativeMethods
{
    /// <summary>
    /// Values are implicit, 0, 1 and 2, and the native int result maps to a member by that number,
    /// so member order must stay as is.
    /// </summary>
    public enum RemoteFaceHardwareCheckResult : int
    {
        REMOTE_FACE_HW_OK = 0,
        REMOTE_FACE_HW_OPENGL_VER_TOO_OLD,
        REMOTE_FACE_HW_NON_AVX_CPU
    };

    /// <summary>
    /// The isError flag crosses as a single byte; the delegate instance must be kept referenced by
    /// the caller for as long as a stream may still invoke it.
    /// </summary>
    public delegate void StreamingFinishedCallback([MarshalAs(UnmanagedType.U1)] bool isError);

    /// <summary>
    /// Represents native functions
    /// </summary>
    public static class RemoteFaceNativeMethods
    {
        #region Constants

        /// <summary>
        /// Public so other code can refer to the same library name.
        /// </summary>
        public const string dll = "remote_face";

        #endregion

        #region Methods Import

        [DllImport(dll, EntryPoint = "remoteFace_Initialize")]
        static extern int remoteFace_Initialize(string resourcesPath);

        [DllImport(dll, EntryPoint = "remoteFace_Release")]
        static extern void remoteFace_Release();

        [DllImport(dll, EntryPoint = "remoteFace_GenerateAvatarPreview")]
        public static extern void remoteFace_GenerateAvatarPreview(string modelDirectory, string previewImageFilename
            , int previewWidth, int previewHeight);

        [DllImport(dll, EntryPoint = "remoteFace_GenerateAvatarPreviewWithBackground")]
        public static extern void remoteFace_GenerateAvatarPreviewWithBackground(string modelDirectory, string previewImageFilename, string backgroundImageFilename
            , int previewWidth, int previewHeight);

        /// <summary>
        /// The caller passes a pinned buffer and its size so native code can bound its write; the
        /// int result is returned unchanged.
        /// </summary>
        [DllImport(dll, EntryPoint = "remoteFace_GetAvailableWebCams")]
        public static unsafe extern int remoteFace_GetAvailableWebCams(byte* buffer, int bufferLength);

        [DllImport(dll, EntryPoint = "remoteFace_GetAvailableMicrophones")]
        public static unsafe extern int remoteFace_GetAvailableMicrophones(byte* buffer, int bufferLength);

        /// <summary>
        /// Strings go out as null-terminated ANSI and withVCam as one byte, matching the native
        /// signature.
        /// </summary>
        [DllImport(dll, EntryPoint = "remoteFace_StartVideoStream")]
        public static extern void remoteFace_StartVideoStream([MarshalAs(UnmanagedType.LPStr)]string modelDirectory,
            [MarshalAs(UnmanagedType.LPStr)] string webCameraName, 
            [MarshalAs(UnmanagedType.LPStr)] string microphoneName,
            [MarshalAs(UnmanagedType.U1)]bool withVCam, StreamingFinishedCallback cb);

        [DllImport(dll, EntryPoint = "remoteFace_StopVideoStream")]
        public static extern void remoteFace_StopVideoStream();

        /// <summary>
        /// The native int result is cast straight to the enum, so a value outside its three members
        /// still arrives as a plain number.
        /// </summary>
        [DllImport(dll, EntryPoint = "remoteFace_CheckHardwareSupported")]
        public static extern RemoteFaceHardwareCheckResult remoteFace_CheckHardwareSupported();
        #endregion

        #region Methods Wrappers

        public static int Initialize(string resourcesPath)
        {
            return remoteFace_Initialize(resourcesPath);
        }

        public static void Release()
        {
            remoteFace_Release();
        }

        public static RemoteFaceHardwareCheckResult CheckHardwareSupported()
        {
            return remoteFace_CheckHardwareSupported();
        }
        #endregion
    }
}
