/*
 * Builds the description of a connected iOS device from an IPhoneConnector.IPhone and turns the
 * phone's string property dictionary into typed IDeviceInfo values. The constructor copies the
 * serial number and device id, then runs GetDeviceInfoMethod once. That method maps the product
 * type to an IPodFamily, fills the fixed artwork and photo format lists, and reads each remaining
 * key with an empty-string, false or zero fallback. Most properties are auto-properties written
 * only during that pass. A few getters instead work out their value on each call from the stored
 * phone, device id or family.
 */
using System;
using System.Collections.Generic;
using LormeMex.Parsers.Artwork;
using System.Drawing.Imaging;
using BriviTec.SysLog;

namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// Values are captured once at construction and are not refreshed later. IsWifiConnection is
    /// the exception, because it asks the stored connector every time it is read.
    /// </summary>
    class IPhoneDeviceInfo:IDeviceInfo
    {
        #region private members
        private string _deviceId;
        private IPodFamily _family;
        /// <summary>
        /// The readonly reference is filled in GetDeviceInfoMethod and returned as the same
        /// instance by SupportedArtworkFormats, so a caller that changes the returned list changes
        /// this object's list.
        /// </summary>
        private readonly List<SupportedArtworkFormat> _artworkFormats = new List<SupportedArtworkFormat>();
        /// <summary>
        /// Filled once in GetDeviceInfoMethod and handed out as the same instance by
        /// SupportedPhotoFormats.
        /// </summary>
        private readonly List<SupportedArtworkFormat> _photoFormats = new List<SupportedArtworkFormat>();
        /// <summary>
        /// After construction this is read only by IsWifiConnection.
        /// </summary>
        private IPhoneConnector.IPhone _phone;
        private string _productType = null;
        private string _serial = null;
        private long _timeZoneOffsetFromUTC;//add 2011-12-01
        /// <summary>
        /// Stays false when the property dictionary has no ActivationState key, because
        /// GetDeviceInfoMethod writes it only when that key is present.
        /// </summary>
        private bool activationState = false;
        #endregion
        #region public contructor
        public IPhoneDeviceInfo(IPhoneConnector.IPhone phone)
        {
            #region debug
            LogMessager.WriteDebug("IPhoneDeviceInfo run start");
            #endregion
            _phone = phone;
            _serial = phone.SerialNumber;
            _deviceId = phone.DeviceId;
            // Every remaining property is filled here, so the object is complete once the
            // constructor returns.
            GetDeviceInfoMethod(phone);
            #region debug
            LogMessager.WriteDebug("IPhoneDeviceInfo run end");
            #endregion
        }
       #endregion

        #region public members
        public override bool ActivationState
        {
            get
            {
                return activationState;
            }
            set
            {
                activationState = value;
            }
        }
        #endregion
       #region private methods
        /// <summary>
        /// Reads the phone's property dictionary in a fixed order: time zone, product type and
        /// family, version and flags, artwork formats, string keys, numeric keys, then the AirSync
        /// decision. Each key has its own fallback, so a missing or malformed value affects only
        /// that property.
        /// </summary>
        private void GetDeviceInfoMethod(IPhoneConnector.IPhone phone)
        {
            Dictionary<string, string> dic_info = new Dictionary<string, string>();
            // The empty dictionary made on the previous line is replaced at once, so every lookup
            // below goes straight to the phone's own dictionary.
            dic_info = phone.IPhoneProperty;
            // When the key is absent, TimeZoneString keeps its default null, not an empty string.
            if (dic_info.ContainsKey("TimeZone"))
            {
                TimeZoneString = dic_info["TimeZone"];
            }
           
            try
            {
                // The indexer throws KeyNotFoundException when ProductType is missing. The catch
                // below then stores an empty type, which matches no case and so reaches the
                // default branch. ProType mirrors the same value.
                _productType = dic_info["ProductType"] != null? dic_info["ProductType"].ToString().Trim():string.Empty;
                ProType = _productType;//add 2011-12-09  产品型号
                LogMessager.WriteInfo(string.Format("Device's ProductType: {0}", _productType));
            }
            catch (Exception e)
            {
                _productType = "";
                ProType = "";
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), BriviTec.SysLog.LogMessager.LogMessageType.Error);
            }
            // The match is exact and case-sensitive, and several identifiers can share one family.
            // For example, "iPhone3,2" gives iPhone_4, and "iPad2,6" gives iPad_mini rather than
            // iPad_2.
            switch (_productType)
            {
                #region IPod Touch
                case "iPod1,1":
                    _family = IPodFamily.iPod_Touch_1;
                    break;
                case "iPod2,1":
                    _family = IPodFamily.iPod_Touch_2;
                    break;
                case "iPod3,1":
                    _family = IPodFamily.iPod_Touch_3;
                    break;
                case "iPod4,1":
                    _family = IPodFamily.iPod_Touch_4;
                    break;
                case "iPod5,1":
                    _family = IPodFamily.iPod_Touch_5;
                    break;
                #endregion
                #region IPhone
                case "iPhone1,1":
                    _family = IPodFamily.iPhone;
                    break;
                case "iPhone1,2":
                    _family = IPodFamily.iPhone_3G;
                    break;
                case "iPhone2,1":
                    _family = IPodFamily.iPhone_3GS;
                    break;
                case "iPhone3,1":
                case "iPhone3,2":
                case "iPhone3,3":
                    _family = IPodFamily.iPhone_4;
                    break;
                case "iPhone4,1":
                    _family = IPodFamily.iPhone_4S;
                    break;
                case "iPhone5,1":
                case "iPhone5,2":
                    _family = IPodFamily.iPhone_5;
                    break;
                case "iPhone5,3":
                case "iPhone5,4":
                    _family = IPodFamily.iPhone_5C;
                    break;
                case "iPhone6,1":
                case "iPhone6,2":
                    _family = IPodFamily.iPhone_5S;
                    break;
                case "iPhone7,1":
                    _family = IPodFamily.iPhone_6_Plus;
                    break;
                case "iPhone7,2":
                    _family = IPodFamily.iPhone_6;
                    break;
                case "iPhone8,1":
                    _family = IPodFamily.iPhone_6S;
                    break;
                case "iPhone8,2":
                    _family = IPodFamily.iPhone_6S_Plus;
                    break;
                #endregion
                #region IPad
                case "iPad1,1":
                    _family = IPodFamily.iPad_1;
                    break;
                case "iPad2,1":
                case "iPad2,2":
                case "iPad2,3":
                case "iPad2,4":
                    _family = IPodFamily.iPad_2;
                    break;
                case "iPad3,1":
                case "iPad3,2":
                case "iPad3,3":
                    _family = IPodFamily.The_New_iPad;
                    break;
                case "iPad3,4":
                    _family = IPodFamily.iPad_4;
                    break;
                case "iPad4,1":
                case "iPad4,2":
                    _family = IPodFamily.iPad_Air;
                    break;
                case "iPad5,3":
                case "iPad5,4":
                    _family = IPodFamily.iPad_Air2;
                    break;
                case "iPad2,5":
                case "iPad2,6":
                case "iPad2,7":
                    _family = IPodFamily.iPad_mini;
                    break;
                case "iPad4,7":
                case "iPad4,8":
                case "iPad4,9":
                    _family = IPodFamily.iPad_mini_3;
                    break;
                case "iPad4,4":
                case "iPad4,5":
                    _family = IPodFamily.iPad_mini_2;
                    break;
                #endregion
                // Reached for an unlisted or empty product type. HardwareModel can still name two
                // families. For example, product "iPhone9,9" with HardwareModel "n56ap" gives
                // iPhone_6_Plus, while any other model string, or no HardwareModel key, gives
                // Unknown.
                default:
                    if (dic_info != null && dic_info.ContainsKey("HardwareModel"))
                    {
                        string hardwareModel = dic_info["HardwareModel"] != null ? dic_info["HardwareModel"] : string.Empty; 
                        if (hardwareModel == "n61ap")
                        {
                            _family = IPodFamily.iPhone_6;
                        }
                        else if (hardwareModel == "n56ap")
                        {
                            _family = IPodFamily.iPhone_6_Plus;
                        }
                        else
                        {
                            _family = IPodFamily.Unknown;
                        }
                    }
                    else
                    {
                        _family = IPodFamily.Unknown;
                    }
                    break;
            }
            // Version comes from the connector, not from the dictionary, and it later decides
            // whether AirSync is forced on.
            Version = phone.ProductVersion;
            iTunesBackupPasswordProtected = phone.iTunesBackupPasswordProtected;//加载BackupEncrypted 备份加密标志
            isFindIphone = phone.isFindIphone; //IOS5.0及其以上需要判断查找IPad功能是否已经打开
            SupportedArtworkFormat iphoneArt;
            // These formats are added the same way for every family. The numeric ids and sizes are
            // passed through as given, and all entries use 16-bit RGB555.
            _artworkFormats.Add(new SupportedArtworkFormat(3005, PixelFormat.Format16bppRgb555));
            _artworkFormats.Add(new SupportedArtworkFormat(3006, PixelFormat.Format16bppRgb555, 1024 * 8));
            // iPhone/iPod touch video thumbs
             iphoneArt = new SupportedArtworkFormat(3007, PixelFormat.Format16bppRgb555, 1024*16);
            // Only this third entry is marked video-only, so it is the one used for video
            // thumbnails.
            iphoneArt.VideoOnly = true;
            _artworkFormats.Add(iphoneArt);
            // The photo list always gets these four entries in this order, whatever device is
            // connected.
            _photoFormats.Add(new SupportedArtworkFormat(3004, PixelFormat.Format16bppRgb555));
            _photoFormats.Add(new SupportedArtworkFormat(3011, PixelFormat.Format16bppRgb555));
            _photoFormats.Add(new SupportedArtworkFormat(3008, PixelFormat.Format16bppRgb555));
            _photoFormats.Add(new SupportedArtworkFormat(3009, PixelFormat.Format16bppRgb555));
            // The string keys below share one rule: a missing key and a null value both give an
            // empty string, so these properties are never null after construction.
            if (dic_info.ContainsKey("DeviceName"))
            {
                DeviceName = dic_info["DeviceName"] != null ? dic_info["DeviceName"] : string.Empty;
            }
            else
            {
                DeviceName = "";
            }
            if (dic_info.ContainsKey("BuildVersion"))
            {
                BuildVersion = dic_info["BuildVersion"] != null?dic_info["BuildVersion"]:string.Empty;
            }
            else
            {
                BuildVersion = "";
            }
            if (dic_info.ContainsKey("InternationalMobileEquipmentIdentity"))
            {
                #region 20120416修复存在IMEI为空时出现异常
                InternationalMobileEquipmentIdentity = dic_info["InternationalMobileEquipmentIdentity"] != null ? dic_info["InternationalMobileEquipmentIdentity"]: string.Empty;
                #endregion
            }
            else
            {
                InternationalMobileEquipmentIdentity = "";
            }
            if (dic_info.ContainsKey("RegionInfo"))
            {
                RegionInfo = dic_info["RegionInfo"] != null? dic_info["RegionInfo"] : string.Empty;
            }
            else
            {
                RegionInfo = "";
            }
            if (dic_info.ContainsKey("ModelNumber"))
            {
                ModelNumber = dic_info["ModelNumber"] != null ? dic_info["ModelNumber"] : string.Empty;
            }
            else
            {
                ModelNumber = "";
            }
            if (dic_info.ContainsKey("BluetoothAddress"))
            {
                BluetoothAddress = dic_info["BluetoothAddress"] != null ? dic_info["BluetoothAddress"]: string.Empty;
            }
            else
            {
                BluetoothAddress = "";
            }
            if (dic_info.ContainsKey("BasebandVersion"))
            {
                BasebandVersion = dic_info["BasebandVersion"] != null ? dic_info["BasebandVersion"] : string.Empty;
            }
            else
            {
                BasebandVersion = "";
            }
            if (dic_info.ContainsKey("WiFiAddress"))
            {
                WiFiAddress = dic_info["WiFiAddress"] != null ? dic_info["WiFiAddress"] : string.Empty;
            }
            else
            {
                WiFiAddress = "";
            }
            if (dic_info.ContainsKey("ActivationState"))
            {
                // The comparison is exact and case-sensitive, so any value other than "Activated"
                // counts as not activated.
                if (dic_info["ActivationState"] == "Activated")
                {
                    ActivationState = true;
                }
                else
                {
                    ActivationState = false;
                }
            }
            // DeviceEnclosureColor takes priority. DeviceColor is read only when the first key is
            // absent.
            if (dic_info.ContainsKey("DeviceEnclosureColor"))//add 2011-10-08 8:03   DeviceEnclosureColor
            {
                DeviceColor = dic_info["DeviceEnclosureColor"] != null ? dic_info["DeviceEnclosureColor"] : string.Empty;
            }
            else if(dic_info.ContainsKey("DeviceColor"))
            {
                DeviceColor = dic_info["DeviceColor"] != null ? dic_info["DeviceColor"] : string.Empty;
            }
            else
            {
                DeviceColor = "";
            }
            if (dic_info.ContainsKey("DeviceClass"))
            {
                // The check asks whether the enum name contains the reported class, not the other
                // way round. "iPhone" becomes "iphone", which is contained, so the type is iPhone.
                // "iPod" is contained in neither "iphone" nor "ipad", so it falls through to
                // iPodTouch. A null value becomes the empty string, which every name contains, so
                // it gives iPhone.
                if (DeviceTypeEnum.iPhone.ToString().ToLower().Contains(dic_info["DeviceClass"] != null? dic_info["DeviceClass"].ToLower().Trim():string.Empty))
                {
                    DeviceType = DeviceTypeEnum.iPhone;
                }
                else if (DeviceTypeEnum.iPad.ToString().ToLower().Contains(dic_info["DeviceClass"] != null ? dic_info["DeviceClass"].ToLower().Trim() : string.Empty))
                {
                    DeviceType = DeviceTypeEnum.iPad;
                }
                else
                {
                    DeviceType = DeviceTypeEnum.iPodTouch;
                }
            }
            else
            {
                // The type is unknown only when the key is missing. Any value that is present
                // picks one of the three device types.
                DeviceType = DeviceTypeEnum.unknown;
            }
            if (dic_info.ContainsKey("PhoneNumber"))
            {
                PhoneNumber = dic_info["PhoneNumber"] != null ? dic_info["PhoneNumber"] : string.Empty;
            }
            else
            {
                PhoneNumber = "";
            }
            if (dic_info.ContainsKey("BarreyCharging"))
            {
                // Any value other than "0", null included, counts as charging.
                BarreyCharging = dic_info["BarreyCharging"] != "0";
              
            }
            else
            {
                BarreyCharging = false;
            }
            if (dic_info.ContainsKey("CurrentCapacity"))
            {
                try
                {
                    // An unparsable value gives 0, while a missing key gives 100. For example,
                    // "87" gives 87, "abc" gives 0, and no key at all gives 100.
                    CurrentCapacity = long.Parse(dic_info["CurrentCapacity"]);
                }
                catch
                {
                    CurrentCapacity = 0;
                }
            }
            else
            {
                CurrentCapacity = 100;//默认100
            }
            if (dic_info.ContainsKey("TotalDataAvailable"))
            {
                try
                {
                    // The numeric keys from here on share one rule: long.Parse accepts only
                    // integer text, so a null value, text such as "12.5", or a missing key all
                    // give 0.
                    TotalDataAvailable = long.Parse(dic_info["TotalDataAvailable"]);
                }
                catch
                {
                    TotalDataAvailable = 0;
                }
            }
            else
            {
                TotalDataAvailable = 0;
            }
            if (dic_info.ContainsKey("TotalDataCapacity"))
            {
                try
                {
                    TotalDataCapacity = long.Parse(dic_info["TotalDataCapacity"]);
                }
                catch
                {
                    TotalDataCapacity = 0;
                }
            }
            else
            {
                TotalDataCapacity = 0;
            }
            if (dic_info.ContainsKey("TotalDiskCapacity"))
            {
                try
                {
                    TotalDiskCapacity = long.Parse(dic_info["TotalDiskCapacity"]);
                }
                catch
                {
                    TotalDiskCapacity = 0;
                }
            }
            else
            {
                TotalDiskCapacity = 0;
            }
            if (dic_info.ContainsKey("TotalSystemAvailable"))
            {
                try
                {
                    TotalSystemAvailable = long.Parse(dic_info["TotalSystemAvailable"]);
                }
                catch
                {
                    TotalSystemAvailable = 0;
                }
            }
            else
            {
                TotalSystemAvailable = 0;
            }
            if (dic_info.ContainsKey("TotalSystemCapacity"))
            {
                try
                {
                    TotalSystemCapacity = long.Parse(dic_info["TotalSystemCapacity"]);
                }
                catch
                {
                    TotalSystemCapacity = 0;
                }
            }
            else
            {
                TotalSystemCapacity = 0;
            }
            if (dic_info.ContainsKey("MobileApplicationUsage"))
            {
                try
                {
                    MobileApplicationUsage = long.Parse(dic_info["MobileApplicationUsage"]);
                }
                catch
                {
                    MobileApplicationUsage = 0;
                }
            }
            else
            {
                MobileApplicationUsage = 0;
            }
            if (dic_info.ContainsKey("UniqueChipID"))
            {
                try
                {
                    // This follows the same parse-or-zero rule as the capacity keys.
                    UniqueChipID = long.Parse(dic_info["UniqueChipID"]);
                }
                catch
                {
                    UniqueChipID = 0;
                }
            }
            else
            {
                UniqueChipID = 0;
            }
            if (dic_info.ContainsKey("TimeZoneOffsetFromUTC"))//add 2011-12-01
            {
                try
                {
                    // Convert.ToInt64 returns 0 for a null string and throws on non-numeric text.
                    // That exception is caught, so both cases end at 0.
                    _timeZoneOffsetFromUTC = Convert.ToInt64(dic_info["TimeZoneOffsetFromUTC"]);
                }
                catch
                {
                    _timeZoneOffsetFromUTC = 0;
                }
            }
            else
            {
                _timeZoneOffsetFromUTC = 0;
            }
            // The connector's AirSync flag is the starting value, and the version check below can
            // only override it.
            _isairsync = phone.AirSync;
            #region debug
            LogMessager.WriteDebug(string.Format("Version is {0}", Version));
            #endregion
            if (!string.IsNullOrEmpty(Version))
            {
                try
                {
                    // Version needs at least major.minor. For example, "5.1.1" is at least 5.0 and
                    // forces true, while "4.3.3" keeps the connector's flag. A single-part string
                    // such as "7" throws and is handled below.
                    if (new Version(Version) >= new Version("5.0") && !_isairsync)
                    {
                         _isairsync = true ;
                    }
                }
                catch
                {
                    // When parsing fails, AirSync becomes false even if the connector reported
                    // true.
                    _isairsync = false;
                    #region debug
                    LogMessager.WriteDebug("Version isn't valid version");
                    #endregion
                }
            }
            #region debug
            else
            {
                LogMessager.WriteDebug(string.Format("Version is empty.", Version));
            }
            #endregion
           
            #region debug
            LogMessager.WriteDebug("GetDeviceInfoMethod run end");
            #endregion

        }
        #endregion
        #region private members
        private bool _isairsync;
        #endregion
        #region IDeviceInfo 成员

        public override string TimeZoneString
        {
            get;
            set;
        }

        public override bool BarreyCharging
        {
            get;
            set;
        }

        public override long CurrentCapacity
        {
            get;
            set;
        }

        public override string DeviceColor
        {
            get;
            set;
        }

        public override string DeviceName
        {
            get;
            set;
        }
        public override string BuildVersion
        {
            get;
            set;
        }

        public override DeviceTypeEnum DeviceType
        {
            get;
            set;
        }

        public override IPodFamily Family
        {
            get
            {
                // This is fixed by the product-type switch at construction.
                return _family;
            }
        }

        public override int FamilyId
        {
            get
            {
                // Returns the numeric value of the same enum member that Family returns.
                return (int)_family;
            }
        }

        public override string FirewireId
        {
            get {
                // Takes the first 16 characters of the device id and uppercases them. This needs
                // _deviceId to hold at least 16 characters, or Substring throws
                // ArgumentOutOfRangeException.
                return _deviceId.Substring(0,16).ToUpper();
            }
        }

        public override bool IsAirSync
        {
            get
            {
                return _isairsync;
            }
        }

        public override bool IsIosDevice
        {
            get
            {
                // This is always true for devices described by this class.
                return true;
            }
        }

        public override bool IsSupportiPodcast
        {
            get
            {
                // This is always true here, whatever family was detected.
                return true;
            }
        }

        public override bool IsSupportPlaylist
        {
            get
            {
                // This is always true here, whatever family was detected.
                return true;
            }
        }

        public override bool IsWifiConnection
        {
            get {
                // Reads the connector's current connection type on each call, so the result can
                // change after construction.
                return _phone.ConnectType == IPhoneConnector.ConnetTypeEnum.WifiConnect;
            }
        }

        public override long MobileApplicationUsage
        {
            get;
            set;
        }

        public override string PhoneNumber
        {
            get;
            set;
        }

        public override string ProType
        {
            get;
            set;
        }

        public override string RawDeviceDescriptor
        {
            get {
                // This is always null for this class.
                return null;
            }
        }

        public override Exception ReadException
        {
            get {
                // This is always null, because reading errors in GetDeviceInfoMethod are caught
                // and logged instead of stored.
                return null;
            }
        }

        public override string SerialNumber
        {
            get {
                // A non-empty serial is returned trimmed, while a null or empty serial is returned
                // unchanged.
                if (!string.IsNullOrEmpty(_serial))
                {
                    return _serial.Trim();
                }
                return _serial;
            }
        }

        public override string SerialNumberForHashing
        {
            get {
                // Returns the full device id untrimmed and in its original case, unlike the
                // shortened uppercase FirewireId.
                return _deviceId;
            }
        }

        public override List<SupportedArtworkFormat> SupportedArtworkFormats
        {
            get
            {
                return _artworkFormats;
            }
        }

        public override List<SupportedArtworkFormat> SupportedPhotoFormats
        {
            get
            {
                return _photoFormats;
            }
        }

        public override long TimeZoneOffsetFromUTC
        {
            get {
                // Read-only. It returns the value parsed at construction without any unit
                // conversion, or 0 when the key was missing or malformed.
                return _timeZoneOffsetFromUTC;
            }
        }

        public override long TotalDataAvailable
        {
            get;
            set;
        }

        public override long TotalDataCapacity
        {
            get;
            set;
        }

        public override long TotalDiskCapacity
        {
            get;
            set;
        }

        public override long TotalSystemAvailable
        {
            get;
            set;
        }

        public override long TotalSystemCapacity
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing in this class assigns this property, so it stays null unless a caller sets it.
        /// </summary>
        public override string TotalVolume
        {
            get;
            set;
        }

        public override long UniqueChipID
        {
            get;
            set;
        }

        public override string Version
        {
            get;
            set;
        }
        public override bool iTunesBackupPasswordProtected
        {
            get;
            set;
        }
        /// <summary>
        /// Copied from the connector at construction and not re-read afterwards.
        /// </summary>
        public override bool isFindIphone
        {
            get;
            set;
        }
        #endregion
    }
}
