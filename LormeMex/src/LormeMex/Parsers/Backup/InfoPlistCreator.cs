using System;
using System.Collections.Generic;
using System.IO;
using BriviTec.Plist;

namespace LormeMex.Parsers.Backup
{
    /// <summary>
    /// 为把 iTunes 备份恢复到设备准备文件：备份的 Info.plist 与设备的 RestoreApplications.plist
    /// </summary>
    public class InfoPlistCreator
    {
        private const string INFO_PLIST_NAME = "Info.plist";
        private const string RESTORE_APPLICATIONS_NAME = "RestoreApplications.plist";

        /// <summary>
        /// 把设备的标识写入备份目录的 Info.plist（保留其中其它的键，如 Applications），
        /// 使备份能恢复到这台设备
        /// </summary>
        public void CreateInfoPlist(IPod device, string backupPath)
        {
            string infoPath = Path.Combine(backupPath, INFO_PLIST_NAME);
            Dictionary<string, object> info = PListReadWrite.readPlist(infoPath) as Dictionary<string, object>;
            if (info == null)
            {
                info = new Dictionary<string, object>();
            }
            string udid = device.DeviceInfo.SerialNumberForHashing;
            info["Build Version"] = device.DeviceInfo.BuildVersion;
            info["Device Name"] = device.DeviceInfo.DeviceName;
            info["Display Name"] = device.DeviceInfo.DeviceName;
            info["Last Backup Date"] = DateTime.Now;
            info["Phone Number"] = device.DeviceInfo.PhoneNumber;
            info["Product Type"] = device.DeviceInfo.ProType;
            info["Product Version"] = device.DeviceInfo.Version;
            info["Serial Number"] = device.DeviceInfo.SerialNumber;
            info["Target Identifier"] = udid;
            info["Target Type"] = "Device";
            info["Unique Identifier"] = udid.ToUpper();
            PListReadWrite.writeXml(info, infoPath);
        }

        /// <summary>
        /// 由备份 Info.plist 的 Applications（应用标识 → 应用信息）生成 RestoreApplications.plist，
        /// 存到本机文件夹 path，返回其路径。备份没有 Info.plist 时抛出异常
        /// </summary>
        public string CreateApplicationPlist(IPod device, string backupPath, string path)
        {
            Dictionary<string, object> info = PListReadWrite.readPlist(Path.Combine(backupPath, INFO_PLIST_NAME)) as Dictionary<string, object>;
            if (info == null)
            {
                throw new FileNotFoundException("backup has no Info.plist", Path.Combine(backupPath, INFO_PLIST_NAME));
            }
            object applications;
            if (!info.TryGetValue("Applications", out applications) || !(applications is Dictionary<string, object>))
            {
                applications = new Dictionary<string, object>();
            }
            Directory.CreateDirectory(path);
            string savePath = Path.Combine(path, RESTORE_APPLICATIONS_NAME);
            PListReadWrite.writeXml(applications, savePath);
            return savePath;
        }
    }
}
