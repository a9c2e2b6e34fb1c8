using System.IO;

namespace LormeMex.Exceptions
{
    /// <summary>
    /// 电脑上的空间不足以放下要拷贝的设备文件；参数为消息编号及其参数（如盘符）
    /// </summary>
    public class OutOfDiskSpaceException : IOException
    {
        public OutOfDiskSpaceException(string messageId, string[] msgParas)
            : base(messageId + ": " + string.Join(", ", msgParas))
        {
        }
    }
}
