/*
 * Holds the program's process-wide configuration: which product is running, what each product
 * supports, whether it is registered, and where the device-support DLLs and logs live. Nearly all
 * state sits in static fields, and the single instance returned by getInstence only exposes them
 * through properties, so every caller sees the same values. getInstence runs InitProgramInfo,
 * which maps ProgramAppName to a product and its feature flags, reads ConfigReg.ini and settles
 * IsRegister. It then runs LoadMobieMiddleDLL, which resolves DLL paths and signatures and sets
 * the log path. ProgramAppName and IsProProduct must be set before that first call, and every
 * version check compares strings through System.Version.
 */
using BriviTec.Entity;
using BriviTec.KeygenKey;
using BriviTec.Resource;
using BriviTec.SysLog;
using BriviTec.Tool;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace BriviTec.RegisterInfo
{
    public class SoftwareInfo
    {
        /// <summary>
        /// Private, so instances come only from getInstence.
        /// </summary>
        private SoftwareInfo()
        {
        }

        /// <summary>
        /// 检查iTunes的安装的版本在程序支持的范围内
        /// </summary>
        /// <returns></returns>
        public Boolean CheckiTunesIsSupportedBySoftware()
        {
            LogMessager.WriteInfo("CheckiTunesIsSupportedBySoftware start");
            bool isBoolean = false;
            LogMessager.WriteInfo(string.Format("SystemiTunesVersion{0}", SystemiTunesVersion));
            if (!String.IsNullOrEmpty(SystemiTunesVersion))
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion1 {0}", SystemiTunesVersion));
                isBoolean = CompareVersion(SystemiTunesVersion, ITunesSupportMinVersion);
            }
            else
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion null"));
                isBoolean = false;
            }
            LogMessager.WriteInfo("CheckiTunesIsSupportedBySoftware end");
            return isBoolean;
        }

        /// <summary>
        /// 判断iTunes是否不被程序支持
        /// </summary>
        /// <returns></returns>
        public Boolean CheckSoftwareIsNotSupportiTunes()
        {
            return false;
        }
        public Boolean CheckSoftwareIsNotSupportiTunesNew()
        {
            bool isBoolean = false;

            if (!String.IsNullOrEmpty(SystemiTunesVersion))
            {
                isBoolean = CompareVersion(SystemiTunesVersion, ITunesSupportMaxVersion);

                if (isBoolean && IsRegister)
                {
                    string srcPath = Path.Combine(CommonTools.GetAppDataTempPath(), "iTunes.dll");
                    if (File.Exists(srcPath))
                    {
                        isBoolean = false;
                    }
                }
                return isBoolean;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 检查iOS是否在程序支持的范围内
        /// </summary>
        /// <param name="iosVersion"></param>
        /// <returns></returns>
        public Boolean CheckSoftwareSupportIOS(String iosVersion)
        {
            if (!String.IsNullOrEmpty(IosSupportMaxVersion))
            {
                return !CompareVersion(iosVersion, IosSupportMaxVersion);
            }
            else
            {
                return false;
            }
        }

        private Boolean CompareVersion(String iTunesVer, String SoftwareSupportVer)
        {
            Version iTunesVersion = new Version(iTunesVer);
            Version SoftwareVersion = new Version(SoftwareSupportVer);
            return iTunesVersion > SoftwareVersion;
        }

        /// <summary>
        /// 创建程序默认配置文件
        /// </summary>
        private static void CreateDefaultConfigFile()
        {
            // Marks the program unregistered and sets the CustomDESEncode key from this machine's
            // hard disk ID.
            IsRegister = false;
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            String regDate = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");

            String appName = _programBaseInfo.AppName.ToString();
        }

        private static String GetATHSetupPath()
        {
            // The install directory read from the registry is rewritten to point at the 32-bit
            // Program Files folder; the folder as read is used when ATH.exe is not there.
            String athPath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support", @"InstallDir", null);
            if (!String.IsNullOrEmpty(athPath))
            {
                // For example, an InstallDir under C:\Program Files\Common Files becomes the same
                // path under C:\Program Files (x86)\Common Files before ATH.exe is appended.
                String name = Path.Combine(athPath.Contains("Program Files (x86)") ? athPath : athPath.Replace("Program Files", "Program Files (x86)"), "ATH.exe");
                if (!File.Exists(name))
                {
                    name = Path.Combine(athPath, "ATH.exe");
                }
                return name;
            }
            // Without a registry entry, the path is built under the 32-bit Common Files folder
            // taken from the environment. When that variable is unset, the standard folder on
            // drive C: is used. This path is returned without checking that ATH.exe exists.
            String CommonFilePath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
            if (String.IsNullOrEmpty(CommonFilePath))
            {
                CommonFilePath = @"C:\Program Files (x86)\Common Files";
            }
            String DefPath = Path.Combine(CommonFilePath, @"Apple\Mobile Device Support\ATH.exe");
            return DefPath;
        }

        /// <summary>
        /// 创建程序配置服务对象
        /// </summary>
        /// <returns></returns>
        public static SoftwareInfo getInstence()
        {
            // The first call creates the instance and initializes in this order: InitProgramInfo
            // must come first because it sets _programBaseInfo and the feature flags, and
            // LoadMobieMiddleDLL then resolves DLL paths. Later calls return the same object
            // without re-reading anything; GetRegisterInfo re-runs InitProgramInfo when
            // registration must be refreshed.
            if (_instence == null)
            {
                _instence = new SoftwareInfo();
                InitProgramInfo();
                GetSystemiTunesVersion();
                LoadMobieMiddleDLL();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        public static string GetKeygenLicense(string AppName, string AppType)
        {
            // Matches product and program type by their enum names as strings, case-sensitively.
            // Returns "" when either is absent, for example for PhoneTrans, which serialKeygenDic
            // has no entry for. serialKeygenDic is filled by InitProgramInfo, so that must have
            // run first.
            foreach (KeyValuePair<AppNameEnum, Dictionary<ProgramType, string>> kv in serialKeygenDic)
            {
                if (kv.Key.ToString().Equals(AppName))
                {
                    foreach (KeyValuePair<ProgramType, string> kv2 in kv.Value)
                    {
                        if (kv2.Key.ToString().Equals(AppType))
                        {
                            return kv2.Value;
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// 获取产品名称
        /// </summary>
        /// <returns></returns>
        public static String GetProductName()
        {
            // Reads _programBaseInfo, which exists only after InitSoftwareFunc. Pro variants get a
            // space in place of the enum's underscore, and unmatched names give "".
            switch (_programBaseInfo.AppName)
            {
                case AppNameEnum.AnyTrans:
                    return "AnyTrans";

                case AppNameEnum.PodTrans:
                    return "PodTrans";

                case AppNameEnum.PhoneTrans:
                    return "PhoneTrans";

                case AppNameEnum.PodTrans_Pro:
                    return "PodTrans Pro";

                case AppNameEnum.PhoneTrans_Pro:
                    return "PhoneTrans Pro";

                default:
                    return "";
            }
        }

        /// <summary>
        /// 获取产品型号
        /// </summary>
        /// <returns>0：AnyTrans   1:PhoneTrans 2:PodTrans  3：其他</returns>
        public static int GetProductType()
        {
            // Pro variants share the code of their base product, so PodTrans_Pro gives 2 and
            // PhoneTrans_Pro gives 1.
            switch (_programBaseInfo.AppName)
            {
                case AppNameEnum.AnyTrans:
                    return 0;

                case AppNameEnum.PodTrans:
                case AppNameEnum.PodTrans_Pro:
                    return 2;

                case AppNameEnum.PhoneTrans:
                case AppNameEnum.PhoneTrans_Pro:
                    return 1;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// 获取 ConfigReg.ini配置文件路径
        /// </summary>
        /// <returns></returns>
        public String GetRegIniFilePath()
        {
            // This is the same path InitProgramInfo stores in RegFilePath.
            string regIniFilePath = Path.Combine(CommonTools.GetRegisterIniFolderPath(), "ConfigReg.ini");
            return regIniFilePath;
        }

        /// <summary>
        /// 获取产品激活信息
        /// </summary>
        /// <returns></returns>
        public void GetRegisterInfo()
        {
            // Re-runs the whole of InitProgramInfo, which rebuilds _programBaseInfo and the
            // feature flags before it re-checks registration.
            InitProgramInfo();
        }

        /// <summary>
        /// 获取 ConfigReg.plist配置文件路径
        /// </summary>
        /// <returns></returns>
        public String GetRegPlistFilePath()
        {
            string regPlistFilePath = Path.Combine(CommonTools.GetRegisterFolderPath(), "ConfigReg.plist");
            return regPlistFilePath;
        }
        private static void GetSystemiTunesVersion()
        {
        }

        private static void InitProgramInfo()
        {
            // _productName keeps ProgramAppName exactly as given, before the normalizing that
            // InitSoftwareFunc applies.
            _productName = ProgramAppName;
            InitSoftwareFunc();

            // Built once per process. It holds keygen licenses only for AnyTrans, PodTrans_Pro and
            // PhoneTrans_Pro, each keyed by Charge, Gifts and Giveaway.
            if (serialKeygenDic == null)
            {
                serialKeygenDic = new Dictionary<AppNameEnum, Dictionary<ProgramType, string>>();

                Dictionary<ProgramType, string> dic1 = new Dictionary<ProgramType, string>();
                dic1.Add(ProgramType.Charge, "XXXX-XXXX-XXXX-XXXX-0001");
                dic1.Add(ProgramType.Gifts, "XXXX-XXXX-XXXX-XXXX-0002");
                dic1.Add(ProgramType.Giveaway, "XXXX-XXXX-XXXX-XXXX-0003");
                serialKeygenDic.Add(AppNameEnum.AnyTrans, dic1);

                Dictionary<ProgramType, string> dic2 = new Dictionary<ProgramType, string>();
                dic2.Add(ProgramType.Charge, "XXXX-XXXX-XXXX-XXXX-0004");
                dic2.Add(ProgramType.Gifts, "XXXX-XXXX-XXXX-XXXX-0005");
                dic2.Add(ProgramType.Giveaway, "XXXX-XXXX-XXXX-XXXX-0006");
                serialKeygenDic.Add(AppNameEnum.PodTrans_Pro, dic2);

                Dictionary<ProgramType, string> dic3 = new Dictionary<ProgramType, string>();
                dic3.Add(ProgramType.Charge, "XXXX-XXXX-XXXX-XXXX-0007");
                dic3.Add(ProgramType.Gifts, "XXXX-XXXX-XXXX-XXXX-0008");
                dic3.Add(ProgramType.Giveaway, "XXXX-XXXX-XXXX-XXXX-0009");
                serialKeygenDic.Add(AppNameEnum.PhoneTrans_Pro, dic3);
            }
            // If ConfigReg.ini is absent, CreateDefaultConfigFile is called, which marks the
            // program unregistered.
            RegFilePath = Path.Combine(CommonTools.GetRegisterIniFolderPath(), "ConfigReg.ini");
            if (!File.Exists(RegFilePath))
            {
                LogMessager.WriteInfo("ConfigReg.ini File Not Exist in path of " + RegFilePath);
                CreateDefaultConfigFile();
            }

            // appName is the enum name, such as "PhoneTrans_Pro". It is the INI section name read
            // below.
            String appName = SoftwareInfo._programBaseInfo.AppName.ToString();

            // Products that need no registration are typed Free, and IsRegister takes the false
            // value of _isNeedRegister.
            if (!_isNeedRegister)
            {
                IsRegister = _isNeedRegister;
                _programBaseInfo.AppType = ProgramType.Free;
            }
            else
            {
                // Paid products are typed Charge. They are checked first by ActivateTools and, if
                // that fails, by the SerialNumber in the INI section.
                _programBaseInfo.AppType = ProgramType.Charge;
                try
                {
                    if (File.Exists(RegFilePath))
                    {
                        IsRegister = ActivateTools.VerifyIsRegister();
                        if (!IsRegister)
                        {
                            // The section's AppName value must equal the running product's enum
                            // name; otherwise the copy counts as unregistered.
                            if (CommonTools.GetIniValue(RegFilePath, appName, RegKeyEnum.AppName.ToString()).Equals(SoftwareInfo._programBaseInfo.AppName.ToString()))
                            {
                                string registerCode = CommonTools.GetIniValue(RegFilePath, appName, "SerialNumber");
                                // An empty serial means unregistered; otherwise AnalyzeLincense
                                // decides.
                                if (string.IsNullOrEmpty(registerCode))
                                {
                                    IsRegister = false;
                                }
                                else
                                {
                                    IsRegister = AnalyzeLincense.getInstence().AnalyzeLicenseInfo(registerCode);
                                    LogMessager.WriteInfo("Verify SerialNumber 2:" + IsRegister.ToString());
                                }
                            }
                            else
                            {
                                IsRegister = false;
                                CreateDefaultConfigFile();
                                LogMessager.WriteInfo("Verify Product Name Not Empty.");
                            }
                        }
                    }
                    else
                    {
                        IsRegister = false;
                        CreateDefaultConfigFile();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is only logged, so IsRegister keeps whatever value it had at
                    // that point.
                    LogMessager.WriteInfo("Error ConfigReg.ini:" + ex.Message);
                }
            }
            // Display name and version come from the INI when it is present. An AppName of
            // "PhoneTrans_Pro" shows as "PhoneTrans Pro", and an empty VersionNumber falls back to
            // the ProgramInfo's AppVersion.
            if (File.Exists(RegFilePath))
            {
                string nameStr = CommonTools.GetIniValue(RegFilePath, appName, RegKeyEnum.AppName.ToString()).Trim();
                _appName = string.IsNullOrEmpty(nameStr) ? "" : nameStr.Replace('_', ' ');

                _versionNumber = CommonTools.GetIniValue(RegFilePath, appName, RegKeyEnum.VersionNumber.ToString()).Trim();
                if (string.IsNullOrEmpty(_versionNumber))
                {
                    _versionNumber = _programBaseInfo.AppVersion;
                }
            }
            else
            {
                // Without the INI file the copy is unregistered, whatever the checks above found.
                IsRegister = false;
            }

        }

        private static void InitSoftwareFunc()
        {
            // A new ProgramInfo is created on each call, so any AppType set earlier is replaced;
            // InitProgramInfo sets it again afterwards.
            _programBaseInfo = new ProgramInfo();
            // ProgramAppName is lower-cased, trimmed and stripped of spaces, so "PhoneTrans Pro"
            // matches "phonetranspro" and "AnyTrans-JP" maps to AnyTrans. ProgramAppName must not
            // be null here. An unmatched name leaves AppName as the new ProgramInfo holds it.
            switch (ProgramAppName.ToLower().Trim().Replace(" ", ""))
            {
                case "anytrans":
                case "anytrans-jp":
                    _programBaseInfo.AppName = AppNameEnum.AnyTrans;
                    break;

                case "phonetrans":
                    _programBaseInfo.AppName = AppNameEnum.PhoneTrans;
                    break;

                case "podtrans":
                    _programBaseInfo.AppName = AppNameEnum.PodTrans;
                    break;
                case "phonetranspro":
                    _programBaseInfo.AppName = AppNameEnum.PhoneTrans_Pro;
                    break;
                case "podtranspro":
                    _programBaseInfo.AppName = AppNameEnum.PodTrans_Pro;
                    break;
            }

            // Wi-Fi support is switched off for every product.
            _isSupportWifi = false;
            switch (_programBaseInfo.AppName)
            {
                // AnyTrans and both PodTrans variants share one profile and need registration only
                // when IsProProduct is set, so IsProProduct must be set before this runs.
                case AppNameEnum.AnyTrans:
                    _isSupportIOS = true;
                    _isSupportIPod = true;
                    _isSupportJailbreak = true;
                    _isSupportMultiDevice = true;
                    _isSupportiTunesLib = true;
                    _isSupportAth = true;
                    _isSupportConverter = true;
                    _iTunesSupportMaxVersion = "12.9.9.0";
                    _iTunesSupportMinVersion = "9.0.0.0";
                    _iosSupportMaxVersion = "8.9.9.0";
                    _isNeedRegister = IsProProduct;
                    break;

                case AppNameEnum.PodTrans:
                case AppNameEnum.PodTrans_Pro:
                    _isSupportIOS = true;
                    _isSupportIPod = true;
                    _isSupportJailbreak = true;
                    _isSupportMultiDevice = true;
                    _isSupportiTunesLib = true;
                    _isSupportAth = true;
                    _isSupportConverter = true;
                    _iTunesSupportMaxVersion = "12.9.9.0";
                    _iTunesSupportMinVersion = "9.0.0.0";
                    _iosSupportMaxVersion = "8.9.9.0";
                    _isNeedRegister = IsProProduct;
                    break;

                // PhoneTrans variants lack iPod and iTunes library support. Only a Pro build needs
                // registration and gets the converter.
                case AppNameEnum.PhoneTrans:
                case AppNameEnum.PhoneTrans_Pro:
                    _isSupportIOS = true;
                    _isSupportIPod = false;
                    _isSupportJailbreak = true;
                    _isSupportMultiDevice = true;
                    _isSupportiTunesLib = false;
                    _isSupportAth = true;
                    _iTunesSupportMaxVersion = "12.9.9.0";
                    _iTunesSupportMinVersion = "9.0.0.0";
                    _iosSupportMaxVersion = "8.9.9.0";
                    if (!IsProProduct)
                    {
                        _isNeedRegister = false;
                        _isSupportConverter = false;
                    }
                    else
                    {
                        _isNeedRegister = true;
                        _isSupportConverter = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 判断是否为 iPhone 或者 iPad 产品
        /// </summary>
        /// <returns></returns>
        public static bool IsConniPhoneiPad()
        {
            // Only PodTrans returns false; PodTrans_Pro and every other product count as iPhone or
            // iPad products.
            if (_programBaseInfo.AppName == AppNameEnum.PodTrans)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 是否为转换器对应的产品
        /// </summary>
        /// <returns></returns>
        public static bool IsConvertMedia()
        {
            // Gives the same result as IsFreeProgram negated: any AppType other than Free, such as
            // Charge, enables conversion.
            if (_programBaseInfo.AppType == ProgramType.Free)
            {
                return false;
            }
            else
            {
                return true;
                
            }
        }

        public static bool IsFreeProgram()
        {
            return _programBaseInfo.AppType == ProgramType.Free;
        }

        private static void LoadMobieMiddleDLL()
        {
            try
            {
                // The three DLL paths are filled through out parameters. IsProgram32 is set from
                // the device DLL's folder only when that file exists, and otherwise keeps its
                // previous value.
                CommonTools.GetDigitalSignatureDllPath(out itunesMobileDeviceDllPath, out airTrafficHostDllPath, out itunesDllPath);
                if (!String.IsNullOrEmpty(itunesMobileDeviceDllPath) && File.Exists(itunesMobileDeviceDllPath))
                {
                    if (itunesMobileDeviceDllPath.Contains("Program Files (x86)"))
                    {
                        IsProgram32 = true;
                    }
                    else
                    {
                        IsProgram32 = false;
                    }
                }
                // Read straight from the registry, so it is null when the key is absent.
                coreFoundationDevicePath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support", @"InstallDir", null);

                string calrivioDevicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"iTunesMobileDevice.dll");
                string aTHPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AirTrafficHost.dll");
                _athSetupPath = GetATHSetupPath();
                // Both DLLs must exist beside the executable. selfDll is true only if both are
                // signed with the expected signer name, and isFull is its inverse. If either file
                // is missing, selfDll is false and isFull is left unchanged.
                if (File.Exists(calrivioDevicePath) && File.Exists(aTHPath))
                {
                    selfDll = CommonTools.GetNameOfSigner(calrivioDevicePath, "calriVio Inc.") && CommonTools.GetNameOfSigner(aTHPath, "calriVio Inc.");
                    if (!selfDll)
                    {
                        isFull = true;
                    }
                    else
                    {
                        isFull = false;
                    }
                }
                else
                {
                    selfDll = false;
                }

                // Runs last, so an exception in any earlier step skips it and CalrivioDevicePath
                // keeps its earlier value.
                SetCalrivioLogPath();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("---Get iTunesMobileDevice.dll Error:" + ex.Message);
            }
        }

        /// <summary>
        /// serialNumberDic is loaded on first use from AppLicenseKey and maps product name to
        /// program-type name to accepted codes. The first list holding registerCode exactly decides
        /// the result. A Charge match is swapped for the product's Charge keygen license. Any other
        /// type, or a product without such a license, returns registerCode itself, and no match
        /// returns "". For example, a Charge code for PhoneTrans comes back unchanged, since
        /// serialKeygenDic has no PhoneTrans entry.
        /// </summary>
        public static string SearchAndReplaceLicense(AppNameEnum productName, string registerCode)
        {
            string result = "";
            if (serialNumberDic == null)
            {
                serialNumberDic = AppLicenseKey.GetAppLicenseKey();
            }

            foreach (KeyValuePair<string, Dictionary<string, List<string>>> kv in serialNumberDic)
            {
                if (kv.Key == productName.ToString())
                {
                    foreach (KeyValuePair<string, List<string>> kv2 in kv.Value)
                    {
                        string result1 = kv2.Value.Find(p => p == registerCode);
                        if (!string.IsNullOrEmpty(result1))
                        {
                            if (kv2.Key.Equals(ProgramType.Charge.ToString()))
                            {
                                result = GetKeygenLicense(kv.Key,kv2.Key);
                            }

                            if (string.IsNullOrEmpty(result))
                            {
                                result = result1;
                            }
                            return result;                            
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Failures are swallowed. CalrivioDevicePath keeps its previous value, which starts as "",
        /// when the folder cannot be found or created.
        /// </summary>
        private static void SetCalrivioLogPath()
        {
            try
            {
                //判断Local文件夹下是否有ErrorLog文件夹
                String appDataLocalPath = CommonTools.GetAPPDATAPath();
                if (!String.IsNullOrEmpty(appDataLocalPath))
                {
                    // The ErrorLog folder is created under the app-data path if it is missing, and
                    // the log file name inside it is fixed.
                    String CalrivioErrorLogPath = Path.Combine(appDataLocalPath, "ErrorLog");
                    if (!Directory.Exists(CalrivioErrorLogPath))
                    {
                        Directory.CreateDirectory(CalrivioErrorLogPath);
                    }
                    CalrivioDevicePath = Path.Combine(CalrivioErrorLogPath, "imobiledevice.log");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Instance properties read and write static fields, so a setter on the instance changes
        /// the value for every caller in the process.
        /// </summary>
        public String AirTrafficHostDllPath
        {
            get { return airTrafficHostDllPath; }
            set { airTrafficHostDllPath = value; }
        }
        public String AppName
        {
            get { return _appName; }
        }
        public String AthSetupPath
        {
            get { return _athSetupPath; }
            set { _athSetupPath = value; }
        }
        public String CoreFoundationDevicePath
        {
            get { return coreFoundationDevicePath; }
            set { coreFoundationDevicePath = value; }
        }
        public static String DefCigPath
        {
            get { return _defCigPath; }
            set { _defCigPath = value; }
        }
        public static List<String> CalrivioConfigList
        {
            get { return _calrivioConfigList; }
            set { _calrivioConfigList = value; }
        }
        public static String CalrivioDevicePath
        {
            get { return _calrivioDevicePath; }
            set { _calrivioDevicePath = value; }
        }
        public static String IosSupportMaxVersion
        {
            get { return _iosSupportMaxVersion; }
        }
        public Boolean IsFull
        {
            get { return isFull; }
            set { isFull = value; }
        }
        public Boolean IsInstalliTunes
        {
            get { return isInstalliTunes; }
            set { isInstalliTunes = value; }
        }
        public static Boolean IsInvalidPrgram
        {
            get { return _isInvalidPrgram; }
            set { _isInvalidPrgram = value; }
        }
        public Boolean IsNeedRegister
        {
            get { return _isNeedRegister; }
            set { _isNeedRegister = value; }
        }
        public Boolean IsNeedUpgrade
        {
            get { return _isNeedUpgrade; }
            set { _isNeedUpgrade = value; }
        }
        public Boolean IsNotWork
        {
            get { return isNotWork; }
            set { isNotWork = value; }
        }
        /// <summary>
        /// Must be set before the first getInstence call, because InitSoftwareFunc reads it to
        /// decide _isNeedRegister and the PhoneTrans converter flag.
        /// </summary>
        public static Boolean IsProProduct
        {
            get { return _isProProduct; }
            set { _isProProduct = value; }
        }
        public Boolean IsSupportAth
        {
            get { return _isSupportAth; }
            set { _isSupportAth = value; }
        }
        public Boolean IsSupportConverter
        {
            get { return _isSupportConverter; }
            set { _isSupportConverter = value; }
        }
        public Boolean IsSupportFileSystem
        {
            get { return _isSupportFileSystem; }
        }
        public Boolean IsSupportIOS
        {
            get { return _isSupportIOS; }
        }
        public Boolean IsSupportIPod
        {
            get { return _isSupportIPod; }
        }
        public Boolean IsSupportiTunesLib
        {
            get { return _isSupportiTunesLib; }
        }
        public Boolean IsSupportJailbreak
        {
            get { return _isSupportJailbreak; }
            set { _isSupportJailbreak = value; }
        }
        public Boolean IsSupportMultiDevice
        {
            get { return _isSupportMultiDevice; ; }
        }
        public Boolean IsSupportStorage
        {
            get { return _isSupportStorage; }
        }
        public Boolean IsSupportWifi
        {
            get { return _isSupportWifi; }
        }
        public static int iTunesCigOffset
        {
            get { return itunesCigOffset; }
            set { itunesCigOffset = value; }
        }
        public String iTunesDllPath
        {
            get { return itunesDllPath; }
            set { itunesDllPath = value; }
        }
        public String iTunesMobileDeviceDllPath
        {
            get { return itunesMobileDeviceDllPath; }
            set { itunesMobileDeviceDllPath = value; }
        }
        public String ITunesSupportMaxVersion
        {
            get { return _iTunesSupportMaxVersion; }
        }
        public String ITunesSupportMinVersion
        {
            get { return _iTunesSupportMinVersion; }
        }
        public String ProductName
        {
            get { return _productName; }
        }
        public ProgramInfo ProgramBaseInfo
        {
            get { return _programBaseInfo; }
        }
        public String ReleaseTime
        {
            get { return _releaseTime; }
        }
        public Boolean SelfDll
        {
            get { return selfDll; }
            set { selfDll = value; }
        }
        /// <summary>
        /// Read by the iTunes checks above; while it is empty they report iTunes as unsupported.
        /// </summary>
        public String SystemiTunesVersion
        {
            get { return _systemiTunesVersion; }
        }
        public String VersionNumber
        {
            get { return _versionNumber; }
        }

        private static String _appName = "";
        private static String _athSetupPath = "";
        private static String _defCigPath = "http://203.0.113.10/";

        private static List<String> _calrivioConfigList = new List<String>();
        private static String _calrivioDevicePath = "";
        /// <summary>
        /// Holds the single instance and stays null until the first getInstence call.
        /// </summary>
        private static SoftwareInfo _instence = null;
        private static String _iosSupportMaxVersion = "";
        private static Boolean _isInvalidPrgram = false;

        private static Boolean _isProProduct = false;

        private static Boolean _isSupportAth = false;
        private static Boolean _isSupportConverter = false;
        private static Boolean _isSupportFileSystem = false;
        private static Boolean _isSupportIOS = false;
        private static Boolean _isSupportIPod = false;
        private static Boolean _isSupportiTunesLib = false;
        private static Boolean _isSupportJailbreak = false;
        private static Boolean _isSupportMultiDevice = false;
        private static Boolean _isSupportStorage = false;
        private static Boolean _isSupportWifi = false;
        private static String _iTunesSupportMaxVersion = "";
        private static String _iTunesSupportMinVersion = "";
        private static String _productName = "";
        /// <summary>
        /// Null until InitSoftwareFunc runs; the static product helpers read it directly.
        /// </summary>
        private static ProgramInfo _programBaseInfo = null;
        private static String _releaseTime = "";
        private static String _systemiTunesVersion = "";
        private static String _versionNumber = "";
        public static Boolean IsDownloadCig = false;
        private static Boolean isInstalliTunes = false;
        private static Boolean isNotWork = true;
        /// <summary>
        /// Public and written by InitProgramInfo and CreateDefaultConfigFile;
        /// CheckSoftwareIsNotSupportiTunesNew reads it.
        /// </summary>
        public static Boolean IsRegister = false;
        private static Boolean _isNeedRegister = false;
        private static Boolean _isNeedUpgrade = false;
        private static Boolean selfDll = false;
        private static Boolean isFull = false;
        private static int itunesCigOffset = 0;
        private static LicenseInfoEntity licenseInfo = null;
        public static Boolean IsProgram32 = false;
        /// <summary>
        /// Has no initializer and must be assigned before getInstence, since InitProgramInfo and
        /// InitSoftwareFunc read it.
        /// </summary>
        public static String ProgramAppName;
        public static String ProgramVersion = "";
        public static String RegFilePath = "";
        public static String ReleaseDate = "";
        public static String RunIncName = "calriVio";
        public static String StartupPath;
        /// <summary>
        /// Maps product to program type to keygen license; built once by InitProgramInfo.
        /// </summary>
        private static Dictionary<AppNameEnum, Dictionary<ProgramType, string>> serialKeygenDic = null;        
        /// <summary>
        /// Maps product name to program-type name to accepted codes; loaded on first use by
        /// SearchAndReplaceLicense.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> serialNumberDic = null;
        /// <summary>
        /// Set through out parameters in LoadMobieMiddleDLL and null before it runs, as are the two
        /// DLL path fields below.
        /// </summary>
        private static string itunesMobileDeviceDllPath;

        private static string airTrafficHostDllPath;

        private static string coreFoundationDevicePath;

        private static string itunesDllPath;
    }
}
