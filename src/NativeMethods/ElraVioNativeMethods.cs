/*
 * Declares P/Invoke bindings to the native avatar-generation library and thin public wrappers over
 * some of them. The enums and ElraVioParams mirror native types that cross the boundary by value,
 * and ReportProgress is handed to native code as a callback during generation. Most entry points
 * are private and reached only through wrappers that forward their arguments and return the native
 * int status unchanged. GetAvatarVersion pins a managed buffer, lets the library write text into
 * it, and parses that text into a Version.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Media.Media3D;

namespace ElraVio.Vcp.NativeMethods
{
    /// <summary>
    /// Marshaled as its int value, so the number of each member is exactly what the native side
    /// receives; renumbering changes the meaning of existing calls.
    /// </summary>
    public enum ElraVioMeshFormat : int
    {
        ELRAVIO_MESH_FORMAT_PLY = 0,
        ELRAVIO_MESH_FORMAT_OBJ = 1,
    };

    /// <summary>
    /// Passed to native calls as a plain int, so ELRAVIO_PIPELINE_FACE arrives as 1 and
    /// ELRAVIO_PIPELINE_HEAD as 2.
    /// </summary>
    public enum ElraVioPipelineType : int
    {
        ELRAVIO_PIPELINE_UNKNOWN = 0,
        ELRAVIO_PIPELINE_FACE = 1,
        ELRAVIO_PIPELINE_HEAD = 2
    };

    /// <summary>
    /// Marshaled to a native function pointer; the delegate instance must stay reachable for as
    /// long as native code may still call it, or the pointer can outlive the collected delegate.
    /// </summary>
    public delegate void ReportProgress(float progressFraction);

    /// <summary>
    /// Sequential layout makes the field order below the memory layout the native side reads, so
    /// reordering or inserting a field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ElraVioParams
    {
        public ElraVioPipelineType pipelineType;
        /// <summary>
        /// LPStr fields go out as null-terminated ANSI strings, so characters outside the current
        /// code page do not survive the conversion.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string inputImagePath;
        /// <summary>
        /// Passed through as a raw pointer; whatever it points to is allocated and freed by the
        /// caller, not by the marshaler.
        /// </summary>
        public System.IntPtr wInputImagePath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string outputDirPath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string resourcesJson;
        [MarshalAs(UnmanagedType.LPStr)]
        public string resourcesJsonFilePath;
        public ElraVioMeshFormat outputMeshFormat;
        /// <summary>
        /// U1 makes this bool a single byte, matching a one-byte native field instead of the
        /// default four-byte Win32 BOOL that would shift the following fields.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool saveHaircutsAsPointClouds;            
        /// <summary>
        /// These pointers are copied as plain addresses; the memory behind them stays owned by the
        /// caller for the whole native call.
        /// </summary>
        public System.IntPtr modelInfo;
        public System.IntPtr avatarModification;
        public System.IntPtr additionalTextures;
        public System.IntPtr haircuts;
        /// <summary>
        /// Count paired with the haircuts pointer above; the two have to describe the same array,
        /// as blendshapesNumber does for blendshapes.
        /// </summary>
        public int haircutsNumber;
        public System.IntPtr blendshapes;
        public int blendshapesNumber;
    };

    /// <summary>
    /// Represents native functions
    /// </summary>
    public static class ElraVioNativeMethods
    {
        #region Constants

        /// <summary>
        /// Library name without an extension; the loader resolves it when the first import is
        /// called, not at startup.
        /// </summary>
        const string dll = "elravio";

        #endregion

        #region Methods Import

        /// <summary>
        /// The caller supplies both the buffer and its length, so native code can bound what it
        /// writes; GetAvatarVersion uses 128 bytes.
        /// </summary>
        [DllImport(dll, EntryPoint = "getAvatarVersion")]
        public static extern unsafe void getAvatarVersion(byte* buffer, int bufferLength);

        /// <summary>
        /// No CharSet is given, so these strings marshal with the default ANSI conversion.
        /// </summary>
        [DllImport(dll, EntryPoint = "initElraVio")]
        static extern int initElraVio(string programName, string resourcesPath);

        [DllImport(dll, EntryPoint = "releaseElraVio")]
        static extern int releaseElraVio();

        /// <summary>
        /// Sets the file the native library writes its log to
        /// </summary>
        /// <param name="logFile">Log file</param>
        [DllImport(dll, EntryPoint = "setLoggingFile")]
        public static extern void setLoggingFile(string logFile);

        /// <summary>
        /// Sets verbose mode
        /// </summary>
        /// <param name="isAdvanced">Set it to true to enable verbose mode</param>
        [DllImport(dll, EntryPoint = "setAdvancedLogs")]
        public static extern void setAdvancedLogs(bool isAdvanced);

        /// <param name="rawPhotoBytesRGBA">Pattern RGBARGBARGBA...</param>
        /// <param name="w">Width of photo</param>
        /// <param name="h">Height of image</param>
        /// <param name="avatarDirectory">Avatar directory</param>
        [DllImport(dll, EntryPoint = "initializeAvatarFromRawData")]
        static extern int initializeAvatarFromRawData(IntPtr rawPhotoBytesRGBA, int w, int h, string avatarDirectory);

        /// <summary>
        /// The struct is passed by value, so native code gets its own copy of the fields, while
        /// strings and pointers inside it still reference caller-owned data.
        /// </summary>
        [DllImport(dll, EntryPoint = "generateAvatar")]
        static extern int generateAvatar(ElraVioParams avatarParams, ReportProgress reportProgressFunc);

        [DllImport(dll, EntryPoint = "generateHaircuts")]
        static extern int generateHaircuts(string meshFilePath, string outputDir, string resourcesJsonWithHaircuts,
            ElraVioMeshFormat format, bool saveAsPointCloud);

        [DllImport(dll, EntryPoint = "generateLODMesh")]
        static extern int generateLODMesh(ElraVioPipelineType pipelineType, int levelOfDetails,
            string meshFilePath, string outMeshFilePath, string blendshapesDir, string outBlendshapesDir);
        
        [DllImport(dll, EntryPoint = "extractHaircutFromResources")]
        static extern int extractHaircutFromResources(string haircutId, string haircutsDirectory);
        
        [DllImport(dll, EntryPoint = "extractHaircutPreviewFromResources")]
        static extern int extractHaircutPreviewFromResources(string haircutId, string haircutsDirectory);

        [DllImport(dll, EntryPoint = "setResourcesPath")]
        static extern void setResourcesPath(ElraVioPipelineType pipelineType, string resourcesPath);

        /// <summary>
        /// I1 reads the one-byte native return as a bool instead of the default four-byte BOOL.
        /// </summary>
        [DllImport(dll, EntryPoint = "isHardwareSupported")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool isHardwareSupported();

        #endregion

        #region Methods Wrappers

        /// <summary>
        /// Fills a fixed 128-byte buffer, decodes all of it as ASCII, strips the NUL padding and
        /// parses the rest. Example: the library writes "1.2.3" followed by zeros, the decoded
        /// string is "1.2.3" plus 123 NULs, Trim('\0') leaves "1.2.3", giving Version 1.2.3. Only
        /// NULs are trimmed, so any other leftover or malformed text makes the Version constructor
        /// throw.
        /// </summary>
        public static unsafe Version GetAvatarVersion()
        {
            byte[] buffer = new byte[128];
            // Pinning keeps the garbage collector from moving the array while native code writes
            // through the pointer; the pointer is valid only inside this block.
            fixed (byte* bufferPinned = &buffer[0])
            {
                getAvatarVersion(bufferPinned, buffer.Length);
            }
            // Decodes the whole buffer, including the unused zero bytes after the text, which is
            // why the trim below is needed.
            var s = Encoding.ASCII.GetString(buffer);
            
            return new Version(s.Trim('\0'));
        }

        public static int InitElraVio(string programName, string resourcesPath)
        {
            return initElraVio(programName, resourcesPath);
        }

        /// <summary>
        /// Returns the native status as is; the progress callback is valid only while the delegate
        /// passed in remains referenced.
        /// </summary>
        public static int GenerateAvatar(ElraVioParams avatarParams, ReportProgress reportProgressFunc)
        {
            return generateAvatar(avatarParams, reportProgressFunc);
        }

        public static bool IsHardwareSupported()
        {
            return isHardwareSupported();
        }
        #endregion
    }
}
