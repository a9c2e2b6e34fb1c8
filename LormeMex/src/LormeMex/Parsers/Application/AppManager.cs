using System;
using System.Collections.Generic;
using System.IO;
using BriviTec.SysLog;
using IPhoneConnector;
using LormeMex.Applications;

namespace LormeMex.Parsers.Application
{
    /// <summary>
    /// 设备上的应用：列表、安装、归档、卸载与图标（installation_proxy、SpringBoard）
    /// </summary>
    public class AppManager
    {
        public delegate void TransAppValueHanlder(long transValue);

        public delegate void TransSingleValueHanlder(long transValue);

        /// <summary>
        /// 归档进度（百分比）
        /// </summary>
        public event TransAppValueHanlder TransAppValueEvent;

        /// <summary>
        /// 安装进度（百分比）
        /// </summary>
        public event TransSingleValueHanlder TransSingleValueEvent;

        private static readonly Dictionary<string, AppManager> _managers = new Dictionary<string, AppManager>();
        private IPod _ipod;

        private AppManager()
        {
            DeviceApplist = new List<ApplicationEntry>();
        }

        public static AppManager getSharedAppManager(IPod ipod)
        {
            lock (_managers)
            {
                string key = ipod.iPhoneObject.DeviceId;
                if (!_managers.ContainsKey(key))
                {
                    _managers.Add(key, new AppManager());
                }
                return _managers[key];
            }
        }

        public void initDevice(IPod ipod)
        {
            _ipod = ipod;
        }

        /// <summary>
        /// 最近一次读到的应用
        /// </summary>
        public List<ApplicationEntry> DeviceApplist { get; private set; }

        /// <summary>
        /// 读取设备上的用户应用；reload 为 false 时返回已读到的列表
        /// </summary>
        public List<ApplicationEntry> LoadDeviceApps(bool reload)
        {
            if (!reload && DeviceApplist.Count > 0)
            {
                return DeviceApplist;
            }
            AppInstallProxyService proxy = new AppInstallProxyService(_ipod.iPhoneObject);
            Dictionary<string, object> apps = proxy.GetAppDetailInfo(false);
            proxy.StopAppInstallProxyService();
            List<ApplicationEntry> list = new List<ApplicationEntry>();
            if (apps != null)
            {
                foreach (KeyValuePair<string, object> app in apps)
                {
                    Dictionary<string, object> values = (Dictionary<string, object>)app.Value;
                    ApplicationEntry entry = new ApplicationEntry();
                    entry.AppKey = app.Key;
                    entry.AppName = GetString(values, "CFBundleDisplayName") ?? GetString(values, "CFBundleName") ?? app.Key;
                    entry.Version = GetString(values, "CFBundleShortVersionString");
                    entry.AppSize = values.ContainsKey("StaticDiskUsage") ? Convert.ToInt64(values["StaticDiskUsage"]) : 0;
                    entry.UIFileSharingEnabled = true.Equals(values.ContainsKey("UIFileSharingEnabled") ? values["UIFileSharingEnabled"] : null);
                    entry.LSSupportsOpeningDocumentsInPlace = true.Equals(values.ContainsKey("LSSupportsOpeningDocumentsInPlace") ? values["LSSupportsOpeningDocumentsInPlace"] : null);
                    entry.UISupportsDocumentBrowser = true.Equals(values.ContainsKey("UISupportsDocumentBrowser") ? values["UISupportsDocumentBrowser"] : null);
                    list.Add(entry);
                }
            }
            DeviceApplist = list;
            return list;
        }

        private static string GetString(Dictionary<string, object> values, string key)
        {
            return values.ContainsKey(key) && values[key] != null ? values[key].ToString() : null;
        }

        /// <summary>
        /// 安装电脑上的 .ipa：上传到 PublicStaging 后由 installation_proxy 安装
        /// </summary>
        public bool InstallApplication(ArchiveTypeEnum type, AppModel app, bool removeStaging)
        {
            string staging = "/PublicStaging";
            string packagePath = staging + "/" + Path.GetFileName(app.LocationPath);
            if (!_ipod.FileSystem.DirectoryExists(staging))
            {
                _ipod.FileSystem.CreateDirectory(staging);
            }
            _ipod.FileSystem.CopyFileToDevice(app.LocationPath, packagePath);
            Dictionary<string, object> options = new Dictionary<string, object>();
            options.Add("PackageType", type == ArchiveTypeEnum.FromiTunes ? "Customer" : "Developer");
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Command", "Install");
            request.Add("PackagePath", packagePath.TrimStart('/'));
            request.Add("ClientOptions", options);
            bool ok = Request(request, TransSingleValueEvent == null ? (Action<long>)null : (percent => TransSingleValueEvent(percent)));
            if (removeStaging)
            {
                _ipod.FileSystem.DeleteFile(packagePath);
            }
            LogMessager.WriteInfo("Install " + app.AppName + ": " + ok);
            return ok;
        }

        /// <summary>
        /// 在设备上把应用归档到 /ApplicationArchives/&lt;AppKey&gt;.zip
        /// </summary>
        public bool CompressSingleApp(ApplicationEntry app, ArchiveTypeEnum type)
        {
            Dictionary<string, object> options = new Dictionary<string, object>();
            options.Add("ArchiveType", type == ArchiveTypeEnum.All || type == ArchiveTypeEnum.DocumentsOnly ? type.ToString() : "ApplicationOnly");
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Command", "Archive");
            request.Add("ApplicationIdentifier", app.AppKey);
            request.Add("ClientOptions", options);
            return Request(request, TransAppValueEvent == null ? (Action<long>)null : (percent => TransAppValueEvent(percent)));
        }

        /// <summary>
        /// 卸载应用
        /// </summary>
        public bool RemoveApplication(string appKey, string title, bool refresh)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Command", "Uninstall");
            request.Add("ApplicationIdentifier", appKey);
            bool ok = Request(request, null);
            LogMessager.WriteInfo("Uninstall " + title + ": " + ok);
            if (ok && refresh)
            {
                DeviceApplist.RemoveAll(item => item.AppKey == appKey);
            }
            return ok;
        }

        /// <summary>
        /// 应用图标(PNG)，取不到时为 null
        /// </summary>
        public byte[] GetAppIconData(string appKey)
        {
            IPhone iphone = _ipod.iPhoneObject;
            if (!iphone.InitAppIconSpringBoard())
            {
                return null;
            }
            try
            {
                return iphone.GetAppIconDatas(appKey);
            }
            finally
            {
                iphone.CloseAppIconconnect();
            }
        }

        /// <summary>
        /// 发送一个 installation_proxy 命令，读到 Complete 或 Error 为止
        /// </summary>
        private bool Request(Dictionary<string, object> request, Action<long> progress)
        {
            long connection = 0;
            IPhone iphone = _ipod.iPhoneObject;
            if (!iphone.StartService("com.apple.mobile.installation_proxy", ref connection))
            {
                return false;
            }
            try
            {
                if (!IPhone.SendPlist(connection, request))
                {
                    return false;
                }
                while (true)
                {
                    Dictionary<string, object> reply = IPhone.ReceivePlist(connection) as Dictionary<string, object>;
                    if (reply == null || reply.ContainsKey("Error"))
                    {
                        return false;
                    }
                    if (reply.ContainsKey("PercentComplete") && progress != null)
                    {
                        progress(Convert.ToInt64(reply["PercentComplete"]));
                    }
                    if (reply.ContainsKey("Status") && reply["Status"].ToString() == "Complete")
                    {
                        return true;
                    }
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(connection));
            }
        }
    }
}
