using System;

namespace LormeMex.Exceptions
{
    /// <summary>
    /// 设备不允许的操作（如删除设备自带的播放列表）；参数为消息编号及其参数
    /// </summary>
    public class OperationNotAllowedException : InvalidOperationException
    {
        public OperationNotAllowedException(string messageId, params object[] msgParas)
            : base(messageId)
        {
            MessageId = messageId;
            MsgParas = msgParas;
        }

        public string MessageId { get; private set; }

        public object[] MsgParas { get; private set; }
    }
}
