using System;
using System.Runtime.InteropServices;

namespace LormeMex
{
    /// <summary>
    /// MediaInfo 库中的流的种类
    /// </summary>
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu
    }

    /// <summary>
    /// 文件的种类：有视频流为 Video，只有音频流为 Audio
    /// </summary>
    public enum MediaTypes
    {
        Unknown,
        Audio,
        Video
    }

    /// <summary>
    /// MediaInfo 库（libmediainfo）：读媒体文件的格式、时长、码率等
    /// </summary>
    public class MediaTypeDll
    {
        private const string Library = "libmediainfo.so.0";
        private IntPtr _handle;

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_New();

        [DllImport(Library)]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        [DllImport(Library)]
        private static extern UIntPtr MediaInfoA_Open(IntPtr handle, string fileName);

        [DllImport(Library)]
        private static extern void MediaInfoA_Close(IntPtr handle);

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, string option, string value);

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, UIntPtr streamKind, UIntPtr streamNumber, string parameter, UIntPtr kindOfInfo, UIntPtr kindOfSearch);

        [DllImport(Library)]
        private static extern UIntPtr MediaInfoA_Count_Get(IntPtr handle, UIntPtr streamKind, IntPtr streamNumber);

        public MediaTypeDll()
        {
            _handle = MediaInfoA_New();
        }

        /// <summary>
        /// 打开的文件的种类
        /// </summary>
        public MediaTypes MediaKind { get; private set; }

        /// <summary>
        /// 打开文件；返回 0 为打不开
        /// </summary>
        public int Open(string fileName)
        {
            int ret = (int)MediaInfoA_Open(_handle, fileName);
            if (Count(StreamKind.Video) > 0)
            {
                MediaKind = MediaTypes.Video;
            }
            else if (Count(StreamKind.Audio) > 0)
            {
                MediaKind = MediaTypes.Audio;
            }
            else
            {
                MediaKind = MediaTypes.Unknown;
            }
            return ret;
        }

        /// <summary>
        /// 流的一项信息的文字，没有时为空
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            // KindOfInfo 1 为文字，KindOfSearch 0 为按名称
            return Marshal.PtrToStringAnsi(MediaInfoA_Get(_handle, (UIntPtr)(uint)streamKind, (UIntPtr)(uint)streamNumber, parameter, (UIntPtr)1, UIntPtr.Zero)) ?? "";
        }

        public string Option(string option)
        {
            return Option(option, "");
        }

        public string Option(string option, string value)
        {
            return Marshal.PtrToStringAnsi(MediaInfoA_Option(_handle, option, value)) ?? "";
        }

        /// <summary>
        /// 关闭文件并释放库的对象
        /// </summary>
        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfoA_Close(_handle);
                MediaInfoA_Delete(_handle);
                _handle = IntPtr.Zero;
            }
        }

        private int Count(StreamKind streamKind)
        {
            return (int)MediaInfoA_Count_Get(_handle, (UIntPtr)(uint)streamKind, new IntPtr(-1));
        }
    }
}
