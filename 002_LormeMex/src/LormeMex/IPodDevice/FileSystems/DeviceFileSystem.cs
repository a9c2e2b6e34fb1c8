using IPhoneConnector;

namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// 设备的文件系统（经 AFC 访问）；路径以 DriveLetter 开头
    /// </summary>
    public class DeviceFileSystem
    {
        private readonly IPhone _iphone;

        public DeviceFileSystem(IPhone iphone)
        {
            _iphone = iphone;
        }

        /// <summary>
        /// 设备文件系统的根
        /// </summary>
        public string DriveLetter
        {
            get { return "/"; }
        }

        /// <summary>
        /// 提供文件访问的设备对象
        /// </summary>
        public object GetProvider()
        {
            return _iphone;
        }
    }
}
