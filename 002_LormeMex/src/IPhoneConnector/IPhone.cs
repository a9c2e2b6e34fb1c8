using System;
using System.Collections.Generic;
using System.Globalization;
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
    }
}
