using System;
using System.Runtime.InteropServices;

namespace BriviTec.MediaInfo
{
    /// <summary>
    /// MediaInfo 库（MediaInfo.dll；Linux 上由 LormeMex.dll.config 映射到 libmediainfo.so.0）的封装。
    /// 使用 MediaInfoA_* 接口，字符串按 UTF-8 传递。
    /// </summary>
    public class MediaTypeDll
    {
        private const string MediaInfoLibrary = "MediaInfo.dll";
        // MediaInfo_info_C: Text = 1; MediaInfo_info_C (search): Name = 0
        private const int InfoText = 1;
        private const int InfoName = 0;

        [DllImport(MediaInfoLibrary)]
        private static extern IntPtr MediaInfoA_New();

        [DllImport(MediaInfoLibrary)]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        [DllImport(MediaInfoLibrary)]
        private static extern UIntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);

        [DllImport(MediaInfoLibrary)]
        private static extern void MediaInfoA_Close(IntPtr handle);

        [DllImport(MediaInfoLibrary)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, UIntPtr streamNumber,
            [MarshalAs(UnmanagedType.LPStr)] string parameter, int kindOfInfo, int kindOfSearch);

        [DllImport(MediaInfoLibrary)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string option,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport(MediaInfoLibrary)]
        private static extern UIntPtr MediaInfoA_Count_Get(IntPtr handle, int streamKind, IntPtr streamNumber);

        private IntPtr _handle;

        /// <summary>
        /// 库无法加载时句柄为空，此后 Option 返回 ""，调用方据 Info_Version 为空判断不可用
        /// </summary>
        public MediaTypeDll()
        {
            try
            {
                _handle = MediaInfoA_New();
                MediaInfoA_Option(_handle, "CharSet", "UTF-8");
            }
            catch (Exception)
            {
                _handle = IntPtr.Zero;
            }
        }

        ~MediaTypeDll()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfoA_Delete(_handle);
                _handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 打开文件并分析，成功返回 1，否则 0
        /// </summary>
        public int Open(string fileName)
        {
            if (_handle == IntPtr.Zero)
            {
                return 0;
            }
            return (int)MediaInfoA_Open(_handle, fileName).ToUInt32();
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfoA_Close(_handle);
            }
        }

        /// <summary>
        /// 取某一流的字段文本，没有时为 ""
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringAnsi(MediaInfoA_Get(_handle, (int)streamKind, (UIntPtr)(uint)streamNumber,
                parameter, InfoText, InfoName)) ?? "";
        }

        public string Option(string option)
        {
            return Option(option, "");
        }

        public string Option(string option, string value)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringAnsi(MediaInfoA_Option(_handle, option, value)) ?? "";
        }

        /// <summary>
        /// 已打开文件的种类：有视频流为 Video，只有音频流为 Audio
        /// </summary>
        public MediaTypes MediaKind
        {
            get
            {
                if (_handle == IntPtr.Zero)
                {
                    return MediaTypes.Unknown;
                }
                if (MediaInfoA_Count_Get(_handle, (int)StreamKind.Video, new IntPtr(-1)).ToUInt64() > 0)
                {
                    return MediaTypes.Video;
                }
                if (MediaInfoA_Count_Get(_handle, (int)StreamKind.Audio, new IntPtr(-1)).ToUInt64() > 0)
                {
                    return MediaTypes.Audio;
                }
                return MediaTypes.Unknown;
            }
        }
    }
}
