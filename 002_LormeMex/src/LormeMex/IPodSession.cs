using BriviTec.Tool;

namespace LormeMex
{
    /// <summary>
    /// 设备本次连接的工作数据：电脑上的临时目录
    /// </summary>
    public class IPodSession
    {
        private readonly IPod _iPod;

        public IPodSession(IPod iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// 拷到电脑上的设备数据库等临时文件的目录（按设备序列号分开）
        /// </summary>
        public string TempFilesPath
        {
            get { return CommonTools.GetProgramTempPath(_iPod.DeviceInfo.SerialNumber); }
        }
    }
}
