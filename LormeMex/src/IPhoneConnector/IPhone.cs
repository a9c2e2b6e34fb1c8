using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using BriviTec.SysLog;
using IPhoneConnector.Exceptions;

namespace IPhoneConnector
{
    /// <summary>
    /// 一台已连接的 iOS 设备：配对、lockdown 会话、设备属性与 AFC 文件连接
    /// </summary>
    public class IPhone
    {
        private IntPtr _deviceHandle;
        private IntPtr _afcHandle = IntPtr.Zero;
        private IntPtr _appAfcHandle = IntPtr.Zero;
        private long _springBoardConnection;
        private readonly FileSystemAccess _access;
        private readonly bool _supportWifi;

        public IPhone(nint devicePtr, FileSystemAccess access, bool supportWifi)
        {
            _deviceHandle = devicePtr;
            _access = access;
            _supportWifi = supportWifi;
            IsConnecting = true;
            try
            {
                DeviceId = IPhoneConnectionListener.GetSerialNumber(devicePtr);
                Connect();
                IsConnected = true;
            }
            finally
            {
                IsConnecting = false;
            }
        }

        #region 属性
        public IntPtr DeviceHandle
        {
            get { return _deviceHandle; }
        }

        /// <summary>
        /// 设备 UDID
        /// </summary>
        public string DeviceId { get; private set; }

        public string SerialNumber { get; private set; }

        public string ProductVersion { get; private set; }

        public bool iTunesBackupPasswordProtected { get; private set; }

        public bool isFindIphone { get; private set; }

        /// <summary>
        /// iOS 5 起通过 AirTraffic 同步
        /// </summary>
        public bool AirSync { get; private set; }

        /// <summary>
        /// lockdown 中的设备信息（含磁盘与电池）
        /// </summary>
        public Dictionary<string, string> IPhoneProperty { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsConnecting { get; private set; }

        /// <summary>
        /// 越狱设备的根目录连接
        /// </summary>
        public IPhone JailbreakIPhone { get; set; }

        /// <summary>
        /// afc2 是否已打开（设备已越狱）
        /// </summary>
        public bool connectJailbreakedStatus { get; private set; }

        public ConnetTypeEnum ConnectType
        {
            get
            {
                return AppleMobileDeviceAPI.AMDeviceGetInterfaceType(_deviceHandle) == 2 ? ConnetTypeEnum.WifiConnect : ConnetTypeEnum.UsbConnect;
            }
        }
        #endregion

        #region 文件 (AFC)
        /// <summary>
        /// 当前的 AFC 连接：打开了应用文档时为应用的连接
        /// </summary>
        internal IntPtr AFCHandle
        {
            get { return _appAfcHandle != IntPtr.Zero ? _appAfcHandle : _afcHandle; }
        }

        public bool ItemExists(string path)
        {
            return ReadFileInfo(path) != null;
        }

        public void CreateDirectory(string path)
        {
            AppleMobileDeviceAPI.AFCDirectoryCreate(AFCHandle, path);
        }

        /// <summary>
        /// 文件或文件夹的信息，不存在时为 null
        /// </summary>
        public IPhoneFileInfo GetFileInfo(string path)
        {
            Dictionary<string, string> values = ReadFileInfo(path);
            if (values == null)
            {
                return null;
            }
            IPhoneFileInfo info = new IPhoneFileInfo();
            info.Path = path;
            info.Name = path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1);
            info.Type = values.ContainsKey("st_ifmt") && values["st_ifmt"] == "S_IFDIR" ? FileType.Folder : FileType.File;
            info.Size = values.ContainsKey("st_size") ? long.Parse(values["st_size"]) : 0;
            info.FileSize = info.Size.ToString();
            info.LastEdited = values.ContainsKey("st_mtime") ? long.Parse(values["st_mtime"]) : 0;
            info.BirthTime = values.ContainsKey("st_birthtime") ? long.Parse(values["st_birthtime"]) : 0;
            return info;
        }

        /// <summary>
        /// 列出文件夹下的文件和(或)文件夹
        /// </summary>
        public List<IPhoneFileInfo> GetItemsInDirectory(string path, DirectoryItems items)
        {
            List<IPhoneFileInfo> result = new List<IPhoneFileInfo>();
            IntPtr dir = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AFCDirectoryOpen(AFCHandle, path, ref dir) != 0)
            {
                return result;
            }
            try
            {
                IntPtr entry = IntPtr.Zero;
                while (AppleMobileDeviceAPI.AFCDirectoryRead(AFCHandle, dir, ref entry) == 0 && entry != IntPtr.Zero)
                {
                    string name = PtrToUtf8(entry);
                    if (name == "." || name == "..")
                    {
                        continue;
                    }
                    IPhoneFileInfo info = GetFileInfo(FullPath(path, name));
                    if (info != null && (items == DirectoryItems.All
                        || (items == DirectoryItems.Files && info.Type == FileType.File)
                        || (items == DirectoryItems.Folders && info.Type == FileType.Folder)))
                    {
                        result.Add(info);
                    }
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(AFCHandle, dir);
            }
            return result;
        }

        /// <summary>
        /// 删除文件，或连同内容删除文件夹
        /// </summary>
        public void DeleteFolder(string path)
        {
            IPhoneFileInfo info = GetFileInfo(path);
            if (info == null)
            {
                return;
            }
            if (info.Type == FileType.Folder)
            {
                foreach (IPhoneFileInfo item in GetItemsInDirectory(path, DirectoryItems.All))
                {
                    DeleteFolder(item.Path);
                }
            }
            AppleMobileDeviceAPI.AFCRemovePath(AFCHandle, path);
        }

        public bool RenamePath(string oldPath, string newPath)
        {
            return AppleMobileDeviceAPI.AFCRenamePath(AFCHandle, oldPath, newPath) == 0;
        }

        public string FullPath(string path1, string path2)
        {
            return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
        }

        private Dictionary<string, string> ReadFileInfo(string path)
        {
            IntPtr info = IntPtr.Zero;
            if (AFCHandle == IntPtr.Zero || AppleMobileDeviceAPI.AFCFileInfoOpen(AFCHandle, path, ref info) != 0)
            {
                return null;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            IntPtr key = IntPtr.Zero;
            IntPtr value = IntPtr.Zero;
            while (AppleMobileDeviceAPI.AFCKeyValueRead(info, ref key, ref value) == 0 && key != IntPtr.Zero)
            {
                values[PtrToUtf8(key)] = PtrToUtf8(value);
            }
            AppleMobileDeviceAPI.AFCKeyValueClose(info);
            return values;
        }

        private static string PtrToUtf8(IntPtr ptr)
        {
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
        #endregion

        #region 服务
        /// <summary>
        /// 修改设备名称
        /// </summary>
        public bool SetDeviceNameMethod(string name)
        {
            if (AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle) != 0)
            {
                return false;
            }
            IntPtr keyRef = IPhoneConnectionListener.CFTypeFromManagedType("DeviceName");
            IntPtr valueRef = IPhoneConnectionListener.CFTypeFromManagedType(name);
            int ret = AppleMobileDeviceAPI.AMDeviceSetValue(_deviceHandle, IntPtr.Zero, keyRef, valueRef);
            AppleMobileDeviceAPI.CFRelease(keyRef);
            AppleMobileDeviceAPI.CFRelease(valueRef);
            AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
            return ret == 0;
        }

        /// <summary>
        /// 打开应用的文档目录（house_arrest）；之后的文件操作都在该应用的目录中，直到 CloseAppConnection
        /// </summary>
        public bool AppConnection(string appKey)
        {
            CloseAppConnection();
            long connection = 0;
            if (!StartService("com.apple.mobile.house_arrest", ref connection))
            {
                return false;
            }
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Command", "VendDocuments");
            request.Add("Identifier", appKey);
            Dictionary<string, object> reply = null;
            if (SendPlist(connection, request))
            {
                reply = ReceivePlist(connection) as Dictionary<string, object>;
            }
            if (reply == null || !reply.ContainsKey("Status") || reply["Status"].ToString() != "Complete"
                || AppleMobileDeviceAPI.AFCConnectionOpen(new IntPtr(connection), 0, ref _appAfcHandle) != 0)
            {
                _appAfcHandle = IntPtr.Zero;
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(connection));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭应用文档目录，回到媒体分区
        /// </summary>
        public void CloseAppConnection()
        {
            if (_appAfcHandle != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(_appAfcHandle);
                _appAfcHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 打开 SpringBoard 服务（读取应用图标）
        /// </summary>
        public bool InitAppIconSpringBoard()
        {
            CloseAppIconconnect();
            return StartService("com.apple.springboardservices", ref _springBoardConnection);
        }

        /// <summary>
        /// 应用图标 PNG 数据，取不到时为 null
        /// </summary>
        public byte[] GetAppIconDatas(string appKey)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("command", "getIconPNGData");
            request.Add("bundleId", appKey);
            if (_springBoardConnection == 0 || !SendPlist(_springBoardConnection, request))
            {
                return null;
            }
            Dictionary<string, object> reply = ReceivePlist(_springBoardConnection) as Dictionary<string, object>;
            return reply != null && reply.ContainsKey("pngData") ? reply["pngData"] as byte[] : null;
        }

        /// <summary>
        /// 主屏幕上的应用：应用标识与显示名称（含文件夹中的应用）
        /// </summary>
        public Dictionary<string, string> GetAppKeyAndDisplayName()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("command", "getIconState");
            request.Add("formatVersion", "2");
            if (_springBoardConnection != 0 && SendPlist(_springBoardConnection, request))
            {
                AddIconNames(ReceivePlist(_springBoardConnection), names);
            }
            return names;
        }

        private static void AddIconNames(object icons, Dictionary<string, string> names)
        {
            Dictionary<string, object> icon = icons as Dictionary<string, object>;
            if (icon == null)
            {
                List<object> list = icons as List<object>;
                if (list != null)
                {
                    foreach (object item in list)
                    {
                        AddIconNames(item, names);
                    }
                }
                return;
            }
            if (icon.ContainsKey("bundleIdentifier") && icon.ContainsKey("displayName"))
            {
                names[icon["bundleIdentifier"].ToString()] = icon["displayName"].ToString();
            }
            if (icon.ContainsKey("iconLists"))
            {
                AddIconNames(icon["iconLists"], names);
            }
        }

        public void CloseAppIconconnect()
        {
            if (_springBoardConnection != 0)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_springBoardConnection));
                _springBoardConnection = 0;
            }
        }

        internal bool StartService(string name, ref long connection)
        {
            if (AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle) != 0)
            {
                return false;
            }
            int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(_deviceHandle, name, 0, ref connection);
            AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
            return ret == 0;
        }

        /// <summary>
        /// 发送一个 plist 消息：4 字节大端长度 + XML
        /// </summary>
        internal static bool SendPlist(long connection, object message)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(BriviTec.Plist.PListReadWrite.writeXml(message));
            byte[] head = BitConverter.GetBytes(body.Length);
            Array.Reverse(head);
            return AppleMobileDeviceAPI.AMDServiceConnectionSend(connection, head, 4) == 4
                && AppleMobileDeviceAPI.AMDServiceConnectionSend(connection, body, body.Length) == body.Length;
        }

        internal static object ReceivePlist(long connection)
        {
            byte[] head = ReceiveExact(connection, 4);
            if (head == null)
            {
                return null;
            }
            Array.Reverse(head);
            byte[] body = ReceiveExact(connection, BitConverter.ToInt32(head, 0));
            return body == null ? null : BriviTec.Plist.PListReadWrite.readPlist(body);
        }

        private static byte[] ReceiveExact(long connection, int length)
        {
            byte[] result = new byte[length];
            int done = 0;
            while (done < length)
            {
                byte[] buffer = new byte[length - done];
                int n = AppleMobileDeviceAPI.AMDServiceConnectionReceive(connection, buffer, buffer.Length);
                if (n <= 0)
                {
                    return null;
                }
                Array.Copy(buffer, 0, result, done, n);
                done += n;
            }
            return result;
        }
        #endregion

        #region 连接
        private void Connect()
        {
            int ret = AppleMobileDeviceAPI.AMDeviceConnect(_deviceHandle);
            if (ret != 0)
            {
                throw new BaseIPhoneConnectorException("text_id_305", "AMDeviceConnect failed: " + ret);
            }
            if (AppleMobileDeviceAPI.AMDeviceIsPaired(_deviceHandle) != 1)
            {
                ret = AppleMobileDeviceAPI.AMDevicePair(_deviceHandle);
                CheckPairing(ret);
            }
            CheckPairing(AppleMobileDeviceAPI.AMDeviceValidatePairing(_deviceHandle));
            ret = AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle);
            if (ret != 0)
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(_deviceHandle);
                throw new BaseIPhoneConnectorException("text_id_305", "AMDeviceStartSession failed: " + ret);
            }
            try
            {
                LoadProperty();
                OpenFileConnection();
            }
            finally
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
            }
        }

        private void CheckPairing(int ret)
        {
            if (ret == (int)DeviceError.PasswordProtected)
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(_deviceHandle);
                throw new IPhoneNeedInputPasscodeException("PasswordProtected", "The device is locked with a passcode.");
            }
            if (ret != 0)
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(_deviceHandle);
                throw new BaseIPhoneConnectorException("text_id_305", "Pairing failed: " + ret);
            }
        }

        /// <summary>
        /// 打开 AFC：Standard 为 com.apple.afc，RootIfAvailable 为 com.apple.afc2
        /// </summary>
        private void OpenFileConnection()
        {
            string serviceName = _access == FileSystemAccess.RootIfAvailable ? "com.apple.afc2" : "com.apple.afc";
            IntPtr service = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AMDeviceStartService(_deviceHandle, serviceName, ref service, IntPtr.Zero) == 0
                && AppleMobileDeviceAPI.AFCConnectionOpen(service, 0, ref _afcHandle) == 0)
            {
                connectJailbreakedStatus = _access == FileSystemAccess.RootIfAvailable;
            }
            else
            {
                _afcHandle = IntPtr.Zero;
                LogMessager.WriteInfo("Start service failed: " + serviceName);
            }
        }

        /// <summary>
        /// 读取设备信息（需在会话中调用）
        /// </summary>
        private void LoadProperty()
        {
            Dictionary<string, string> property = new Dictionary<string, string>();
            AddValues(property, CopyValue(null, null));
            AddValues(property, CopyValue("com.apple.disk_usage", null));
            object value = CopyValue("com.apple.mobile.battery", "BatteryIsCharging");
            if (value != null)
            {
                property["BarreyCharging"] = ValueToString(value);
            }
            value = CopyValue("com.apple.mobile.battery", "BatteryCurrentCapacity");
            if (value != null)
            {
                property["CurrentCapacity"] = ValueToString(value);
            }
            IPhoneProperty = property;
            SerialNumber = property.ContainsKey("SerialNumber") ? property["SerialNumber"] : string.Empty;
            ProductVersion = property.ContainsKey("ProductVersion") ? property["ProductVersion"] : string.Empty;
            iTunesBackupPasswordProtected = true.Equals(CopyValue("com.apple.mobile.backup", "WillEncrypt"));
            isFindIphone = true.Equals(CopyValue("com.apple.fmip", "IsAssociated"));
            int major;
            AirSync = int.TryParse(ProductVersion.Split('.')[0], out major) && major >= 5;
        }

        /// <summary>
        /// 启动设备的 file_relay 服务，启动失败时为 null
        /// </summary>
        public FileRelayService CreateFileRelay()
        {
            FileRelayService service = new FileRelayService(this);
            return service.FileRelayStatus ? service : null;
        }

        /// <summary>
        /// 重新读取设备信息
        /// </summary>
        public void RefreshProperty()
        {
            if (AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle) == 0)
            {
                try
                {
                    LoadProperty();
                }
                finally
                {
                    AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
                }
            }
        }

        /// <summary>
        /// 设备的全部 lockdown 值（不含嵌套的字典、数组）
        /// </summary>
        public Dictionary<string, object> GetDeviceDetailedDatas()
        {
            Dictionary<string, object> datas = new Dictionary<string, object>();
            if (AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle) != 0)
            {
                return datas;
            }
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                AddValues(values, CopyValue(null, null));
                foreach (KeyValuePair<string, string> item in values)
                {
                    datas.Add(item.Key, item.Value);
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
            }
            return datas;
        }

        /// <summary>
        /// 读取 lockdown 值；domain、key 为 null 时读取整个域
        /// </summary>
        private object CopyValue(string domain, string key)
        {
            IntPtr domainRef = domain == null ? IntPtr.Zero : IPhoneConnectionListener.CFTypeFromManagedType(domain);
            IntPtr keyRef = key == null ? IntPtr.Zero : IPhoneConnectionListener.CFTypeFromManagedType(key);
            IntPtr valueRef = AppleMobileDeviceAPI.AMDeviceCopyValue(_deviceHandle, domainRef, keyRef);
            object value = IPhoneConnectionListener.ManagedTypeFromCFType(ref valueRef);
            foreach (IntPtr cfRef in new IntPtr[] { domainRef, keyRef, valueRef })
            {
                if (cfRef != IntPtr.Zero)
                {
                    AppleMobileDeviceAPI.CFRelease(cfRef);
                }
            }
            return value;
        }

        private static void AddValues(Dictionary<string, string> property, object values)
        {
            Dictionary<object, object> dic = values as Dictionary<object, object>;
            if (dic == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> item in dic)
            {
                if (item.Value != null && !(item.Value is Dictionary<object, object>) && !(item.Value is object[]))
                {
                    property[item.Key.ToString()] = ValueToString(item.Value);
                }
            }
        }

        private static string ValueToString(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 设备已拔出
        /// </summary>
        public void OnDisconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            IsConnected = false;
            if (_afcHandle != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(_afcHandle);
                _afcHandle = IntPtr.Zero;
            }
            AppleMobileDeviceAPI.AMDeviceDisconnect(_deviceHandle);
            if (JailbreakIPhone != null)
            {
                JailbreakIPhone.OnDisconnect();
            }
        }
        #endregion

        #region 同步
        /// <summary>
        /// 打开同步服务 com.apple.mobilesync；打开失败时为 null
        /// </summary>
        public MobileSyncService CreateMobileSync()
        {
            MobileSyncService mobileSync = new MobileSyncService(this);
            mobileSync.StartMobileSyncService();
            if (!mobileSync.MobileSyncStatus)
            {
                LogMessager.WriteInfo("Start service failed: com.apple.mobilesync");
                return null;
            }
            return mobileSync;
        }

        /// <summary>
        /// lockdown 值的 plist XML 文本；key 为 null 时为整个域，读不到时为 null
        /// </summary>
        public string CopyValueForStr(string key, string domain)
        {
            if (AppleMobileDeviceAPI.AMDeviceStartSession(_deviceHandle) != 0)
            {
                return null;
            }
            try
            {
                object value = CopyValue(domain, key);
                return value == null ? null : IPhoneConnectionListener.CreatePlistString(value);
            }
            finally
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(_deviceHandle);
            }
        }
        #endregion

        #region 同步传输
        private long _restartConnection;

        /// <summary>
        /// 打开设备上的文件以读取
        /// </summary>
        public IPhoneFile GetIPhoneFile(string path)
        {
            return new IPhoneFile(this, path, OpenMode.Read);
        }

        /// <summary>
        /// 书籍内容文件夹中的 .opf 文件路径；没有时为空
        /// </summary>
        public string GetBookOPFfilePath(string folderPath)
        {
            foreach (IPhoneFileInfo item in GetItemsInDirectory(folderPath, DirectoryItems.Files))
            {
                if (item.Name.EndsWith(".opf", StringComparison.OrdinalIgnoreCase))
                {
                    return item.Path;
                }
            }
            return "";
        }

        /// <summary>
        /// 通过 diagnostics_relay 让设备重新启动，以重新载入写入的数据；waitForDisconnect 为设备是否等连接断开后再重启
        /// </summary>
        public bool InitRestartDeviceSpringBoard(bool waitForDisconnect)
        {
            CloseRestartDeviceconnect();
            if (!StartService("com.apple.mobile.diagnostics_relay", ref _restartConnection))
            {
                LogMessager.WriteInfo("Start service failed: com.apple.mobile.diagnostics_relay");
                return false;
            }
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Request", "Restart");
            request.Add("WaitForDisconnect", waitForDisconnect);
            Dictionary<string, object> reply = SendPlist(_restartConnection, request) ? ReceivePlist(_restartConnection) as Dictionary<string, object> : null;
            bool success = reply != null && reply.ContainsKey("Status") && reply["Status"].ToString() == "Success";
            LogMessager.WriteInfo("Restart device: " + success);
            return success;
        }

        public void CloseRestartDeviceconnect()
        {
            if (_restartConnection != 0)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_restartConnection));
                _restartConnection = 0;
            }
        }
        #endregion

        #region 其他
        /// <summary>
        /// 取主屏幕的图标布局（每页为若干行的数组），存为 saveFolder 下的 IconState.plist；返回其路径，取不到时为 null。
        /// 需先 InitAppIconSpringBoard
        /// </summary>
        public string GetAppSpringboardIconState(string saveFolder)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("command", "getIconState");
            if (_springBoardConnection == 0 || !SendPlist(_springBoardConnection, request))
            {
                return null;
            }
            object iconState = ReceivePlist(_springBoardConnection);
            if (iconState == null)
            {
                return null;
            }
            string path = System.IO.Path.Combine(saveFolder, "IconState.plist");
            BriviTec.Plist.PListReadWrite.writeBinary(iconState, path);
            return path;
        }
        #endregion
    }
}
