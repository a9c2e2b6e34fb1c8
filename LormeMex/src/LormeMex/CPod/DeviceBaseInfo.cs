using IPhoneConnector;
using LormeMex.IPodDevice.FileSystems;

namespace LormeMex.CPod
{
    /// <summary>
    /// 设备接入时通知 Agent 的基本信息
    /// </summary>
    public class DeviceBaseInfo
    {
        public string Udid;
        public string Devicename;
        public DeviceTypeEnum Devicetype;
        public string Serialnumber;
        public ConnetTypeEnum Connecttype;
        public bool IsSend { get; set; }
    }
}
