using System;

namespace IPhoneConnector.Exceptions
{
    /// <summary>
    /// 连接设备失败；MessageId 是发给 Agent 的提示文字编号
    /// </summary>
    public class BaseIPhoneConnectorException : Exception
    {
        public string MessageId { get; private set; }

        public BaseIPhoneConnectorException(string messageId, string message)
            : base(message)
        {
            MessageId = messageId;
        }
    }

    /// <summary>
    /// 设备有锁屏密码，需在设备上解锁并信任本机
    /// </summary>
    public class IPhoneNeedInputPasscodeException : BaseIPhoneConnectorException
    {
        public IPhoneNeedInputPasscodeException(string messageId, string message)
            : base(messageId, message)
        {
        }
    }

    /// <summary>
    /// 本机的 Apple Mobile Device Support 版本过旧
    /// </summary>
    public class IPhoneNeedUpdateiTunesException : BaseIPhoneConnectorException
    {
        public IPhoneNeedUpdateiTunesException(string messageId, string message)
            : base(messageId, message)
        {
        }
    }
}
