/*
 * Prepares an app install for an iOS device as two plists plus a staging copy. CreateAppSyncPlist
 * writes a binary list of app records and makes sure a home-screen icon layout has been fetched
 * from the device into a local cache. It then calls AppendAppIconStatePlist, which adds the apps
 * to that layout and writes it to a second path. Only if that write succeeds are each app's cached
 * files pushed into the device's staging folder. State lives on the one shared instance from
 * getInstence: the device set by the latest CreateAppSyncPlist call and a layout path reused
 * across calls. The private methods depend on that device field, so CreateAppSyncPlist has to run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LormeMex.IPodDevice.FileSystems;
using BriviTec.Tool;
using BriviTec.Plist;
using LormeMex.Parsers.Model;

namespace LormeMex.Parsers.Application
{
    //创建同步文件,用于ios6或7及以上版本的应用程序安装
    public class SyncAppBuilder
    {
        /// <summary>
        /// Device-side staging root; the trailing slash means appending an identifier such as
        /// "com.example.app" gives "/PublicStaging/ApplicationSync/com.example.app".
        /// </summary>
        private string _appSyncPath = "/PublicStaging/ApplicationSync/";

        /// <summary>
        /// 图标布局PATH
        /// </summary>
        private string _sbIconStatePath = "";

        /// <summary>
        /// 图标布局PATH
        /// </summary>
        public string SbIconStatePath
        {
            get { return _sbIconStatePath; }
            set { _sbIconStatePath = value; }
        }
        /// <summary>
        /// 追加AppIconStatePlist文件
        /// </summary>
        /// <param name="AppSyncs">应用集合</param>
        /// <param name="AppIconStatePath">AppIconStatePlist文件路径</param>
        /// <returns></returns>
        private bool AppendAppIconStatePlist(List<AppSyncModel> AppSyncs, string AppIconStatePath)
        {
            bool blRet = false;
            // The layout is read from SbIconStatePath, the cached copy fetched from the device,
            // not from AppIconStatePath, which is only the output; if the read yields anything but
            // a list, nothing is written, false is returned and no files are copied.
            var oPlist = BriviTec.Plist.PListReadWrite.readPlist(this.SbIconStatePath);
            if (oPlist != null && oPlist is List<object>)
            {
                var listPage = oPlist as List<object>;
                if (listPage != null && listPage.Count > 0)
                {
                    // The layout is a list of pages; apps go onto the last page, and into its last
                    // element only when that element is itself a list.
                    var listPageRec = listPage[listPage.Count - 1] as List<object>;
                    if (listPageRec != null && listPageRec.Count > 0)
                    {
                        var dicLast = listPageRec.Last() as List<object>;
                        if (dicLast != null && dicLast.Count > 0)
                        {
                            // A last group with more than four entries counts as full: with 5
                            // entries the apps go into a new list appended to the page, while with
                            // 4 entries and 3 apps the group grows to 7.
                            if (dicLast.Count > 4)
                            {
                                var listNewDic = new List<object>();
                                foreach (var app in AppSyncs)
                                {
                                    var dicApp = new Dictionary<string, object>();
                                    dicApp.Add("displayIdentifier", app.Identifier);
                                    dicApp.Add("displayName", app.AppName);
                                    listNewDic.Add(dicApp);
                                }
                                listPageRec.Add(listNewDic);
                            }
                            else
                            {
                                foreach (var app in AppSyncs)
                                {
                                    var dicApp = new Dictionary<string, object>();
                                    dicApp.Add("displayIdentifier", app.Identifier);
                                    dicApp.Add("displayName", app.AppName);
                                    dicLast.Add(dicApp);
                                }
                            }
                        }
                    }
                }
                // Writing happens even when a nested check above failed, in which case the layout
                // is saved unchanged; any exception from the delete or the write is swallowed and
                // reported as false.
                try
                {
                    if (File.Exists(AppIconStatePath))
                        File.Delete(AppIconStatePath);

                    BriviTec.Plist.PListReadWrite.writeBinary(listPage, AppIconStatePath);
                    blRet = true;
                }
                catch { blRet = false; }
            }
            if (blRet)
            {
                // Files are copied only after the layout is saved, so a failed write leaves the
                // device staging folder untouched.
                CopyAppFileToDevice(AppSyncs);
            }
            return blRet;
        }
        /// <summary>
        /// 循环拷贝到ios Device
        /// </summary>
        /// <param name="AppSyncs"></param>
        private void CopyAppFileToDevice(List<AppSyncModel> AppSyncs)
        {
            // Uses the _ipod stored by CreateAppSyncPlist; each app gets its own device folder
            // under the staging root, created when absent.
            foreach (var App in AppSyncs)
            {
                string iosCachePath = _appSyncPath + App.Identifier;
                if (!_ipod.FileSystem.DirectoryExists(iosCachePath))
                {
                    _ipod.FileSystem.CreateDirectory(iosCachePath);
                }
                // A missing local cache folder leaves the device folder empty; Directory.GetFiles
                // without a search option lists top-level files only, so cache subfolders are not
                // copied.
                if (Directory.Exists(App.AppCachePath))
                {
                    string[] fileArray = Directory.GetFiles(App.AppCachePath);
                    if (fileArray != null && fileArray.Count() > 0)
                    {
                        foreach (var fileName in fileArray)
                        {
                            string tmpFileName = Path.GetFileName(fileName);
                            // Files keep their local names, so a cache file "Info.plist" lands at
                            // the app's staging folder plus "/Info.plist".
                            string iosFile = iosCachePath + "/" + tmpFileName;
                            _ipod.FileSystem.CopyFileToDevice(fileName, iosFile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 创建AppSyncPlist文件
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="AppSyncs"></param>
        /// <param name="AppSyncPath"></param>
        /// <param name="AppIconStatePath"></param>
        /// <returns></returns>
        public bool CreateAppSyncPlist(IPod ipod, List<AppSyncModel> AppSyncs, string AppSyncPath, string AppIconStatePath)
        {
            // Stored on the shared instance, so it stays in place after this call. A layout
            // fetched for another device is not reused for this one.
            if (_ipod != null && _ipod != ipod)
                this.SbIconStatePath = "";
            _ipod = ipod;
            bool blRet = false;
            // One record per app, in list order, under the keys identifier, name, operation and
            // version; the operation is written as the enum member's name through ToString.
            var listRecord = new List<object>();
            foreach (var App in AppSyncs)
            {
                var dicRecord = new Dictionary<string, object>();
                dicRecord.Add("identifier", App.Identifier);
                dicRecord.Add("name", App.AppName);
                dicRecord.Add("operation", _operation.ToString());
                dicRecord.Add("version", App.AppVersion);
                listRecord.Add(dicRecord);
            }
            // The delete runs outside the try, so an error removing an old file reaches the caller
            // instead of becoming false.
            if (File.Exists(AppSyncPath))
                File.Delete(AppSyncPath);
            try
            {
                BriviTec.Plist.PListReadWrite.writeBinary(listRecord, AppSyncPath);
                blRet = true;
            }
            catch { blRet = false; }

            if (blRet)
            {
                // A layout fetched earlier for this device is reused while its file still exists.
                // The device is queried only when no path is set or the file is gone.
                if (string.IsNullOrEmpty(this.SbIconStatePath) || !File.Exists(this.SbIconStatePath))
                {
                    var iphone = _ipod.iPhoneObject;
                    // If the springboard connection cannot be opened, SbIconStatePath keeps
                    // whatever it held and AppendAppIconStatePlist still runs and reads it.
                    if (iphone.InitAppIconSpringBoard())
                    {
                        string AppCachePath = GetAppCachePath();
                        this.SbIconStatePath = iphone.GetAppSpringboardIconState(AppCachePath);
                        // The connection is closed right after the layout is saved locally, and
                        // only on the branch where it was opened.
                        iphone.CloseAppIconconnect();
                    }
                }
                //生成布局文件
                return AppendAppIconStatePlist(AppSyncs, AppIconStatePath);
            }
            else
            {
                // On a write failure nothing is fetched from or copied to the device.
                BriviTec.SysLog.LogMessager.WriteInfo("Create AppSync Plist Error.");
                return blRet;
            }
        }
        //获取App数据缓存目录
        private string GetAppCachePath()
        {
            string strTmpName = "";
            // The cache folder is named after the device serial number, so repeated calls for one
            // device reuse it; without device info a GUID with hyphens removed is used, giving a
            // fresh folder on each call.
            if (_ipod != null && _ipod.DeviceInfo != null)
                strTmpName = _ipod.DeviceInfo.SerialNumber;
            else
                strTmpName = Guid.NewGuid().ToString().Replace("-", "");
            string PATH = CommonTools.GetProgramTempPath(strTmpName);
            // Both the per-device folder and its Application subfolder are created when missing,
            // so the returned path exists on return.
            if (!Directory.Exists(PATH))
                Directory.CreateDirectory(PATH);

            string AppSyncCachePath = Path.Combine(PATH, "Application");
            if (!Directory.Exists(AppSyncCachePath))
                Directory.CreateDirectory(AppSyncCachePath);

            return AppSyncCachePath;
        }

        /// <summary>
        /// Instance
        /// </summary>
        private static SyncAppBuilder _instence;
        /// <summary>
        /// IPOD实例
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// 同步操作类型
        /// </summary>
        private AppOperation _operation;
        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static SyncAppBuilder getInstence()
        {
            // Created on first call and kept in a static field; every caller shares this one
            // instance, and with it the stored device and layout path.
            if (SyncAppBuilder._instence == null)
            {
                SyncAppBuilder._instence = new SyncAppBuilder();
                return SyncAppBuilder._instence;
            }
            return SyncAppBuilder._instence;
        }
    }
}
