// Stand-in for DirectShowLib (a camera device interface, not served by the registry): a device's
// capture pin offers a few 24-bit video formats, as a plain webcam would.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(string name, string devicePath)
        {
            Name = name;
            DevicePath = devicePath;
        }

        public string Name { get; }

        public string DevicePath { get; }

        /// <summary>
        /// Never set in this stub, so it is always null, while the real DsDevice holds the device's
        /// moniker.
        /// </summary>
        public IMoniker Mon { get; }
    }

    public interface IBaseFilter
    {
    }

    public interface IPin
    {
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public class AMMediaType
    {
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter vSource, Guid pinCategory, int iIndex)
            => vSource is SourceFilter && pinCategory == PinCategory.Capture && iIndex == 0 ? new CapturePin() : null;
    }

    public class FilterGraph : IFilterGraph2
    {
        /// <summary>
        /// Ignores the moniker, bind context and name, and always succeeds with a new source
        /// filter, while the real graph binds the moniker to the device and can fail.
        /// </summary>
        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = new SourceFilter();
            return 0;
        }
    }

    internal class SourceFilter : IBaseFilter
    {
    }

    internal class CapturePin : IPin, IEnumMediaTypes
    {
        private static readonly int[,] Formats = { { 640, 480 }, { 1280, 720 }, { 1920, 1080 } };
        private int _next;

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = new CapturePin();
            return 0;
        }

        /// <summary>
        /// Ignores cMediaTypes and pcFetched and fills only the first slot of the array, while the
        /// real enumerator honours both.
        /// </summary>
        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            if (_next >= Formats.GetLength(0))
            {
                ppMediaTypes[0] = null;
                return 1;
            }
            var header = new VideoInfoHeader
            {
                BmiHeader = new BitmapInfoHeader { Size = 40, Width = Formats[_next, 0], Height = Formats[_next, 1], BitCount = 24 }
            };
            var format = Marshal.AllocCoTaskMem(Marshal.SizeOf(header));
            Marshal.StructureToPtr(header, format, false);
            ppMediaTypes[0] = new AMMediaType { formatPtr = format };
            _next++;
            return 0;
        }
    }
}
