using IPhoneConnector;
using LormeMex.IPodDevice.FileSystems;

namespace LormeMex
{
    /// <summary>
    /// 已加载的设备：设备信息、文件系统与连接对象
    /// </summary>
    public class IPod
    {
        private IDeviceInfo _deviceInfo;

        public IPod(IPhone iphone)
        {
            iPhoneObject = iphone;
            _deviceInfo = new IPhoneDeviceInfo(iphone);
            FileSystem = new DeviceFileSystem(iphone);
            Session = new IPodSession(_deviceInfo.SerialNumberForHashing);
            if (iphone.JailbreakIPhone != null)
            {
                JailbreakFileSystem = new DeviceFileSystem(iphone.JailbreakIPhone);
            }
        }

        public IPhone iPhoneObject { get; private set; }

        public IDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public DeviceFileSystem FileSystem { get; private set; }

        /// <summary>
        /// 越狱设备的根目录文件系统，未越狱为 null
        /// </summary>
        public DeviceFileSystem JailbreakFileSystem { get; private set; }

        /// <summary>
        /// 设备会话（临时文件夹）
        /// </summary>
        public IPodSession Session { get; private set; }

        /// <summary>
        /// 从设备取到本机的媒体库数据库（MediaLibrary.sqlitedb）路径
        /// </summary>
        public string MediaDBPath { get; set; }

        public bool IsJailbreaked
        {
            get { return JailbreakFileSystem != null; }
        }

        /// <summary>
        /// 是否已通知 Agent
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// 重新读取设备信息
        /// </summary>
        public void LightweightRefresh()
        {
            iPhoneObject.RefreshProperty();
            _deviceInfo = new IPhoneDeviceInfo(iPhoneObject);
        }

        /// <summary>
        /// 断开设备
        /// </summary>
        public void Eject()
        {
            iPhoneObject.OnDisconnect();
        }
    }
}
