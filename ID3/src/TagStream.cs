using System.IO;

namespace ID3
{
    /// <summary>
    /// 读取媒体文件的流：只读打开，允许别的程序同时读写该文件
    /// </summary>
    public class TagStream : FileStream
    {
        public TagStream(string path, FileMode mode)
            : base(path, mode, FileAccess.Read, FileShare.ReadWrite)
        {
        }
    }
}
