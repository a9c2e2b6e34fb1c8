/*
 * Static helpers that resolve and create per-user working folders, locate iTunes.dll,
 * iTunesMobileDevice.dll and AirTrafficHost.dll through registry values with file-system
 * fallbacks, and answer small host questions such as free disk space, OS version, service state,
 * file hashes and file-type filters. Most folder getters build on GetAPPDATAPath, which appends
 * SoftwareInfo.RunIncName and a normalized process name to the AppData root and creates that
 * folder, so derived folders such as Temp, Backup, Configue and the Config folder are created on
 * demand whenever they are requested. Registry reads go through the Register wrapper,
 * OpenRegistryPath or Registry.GetValue. iTunesFolderPath(FolderType.ProgramFolder) is the shared
 * fallback for finding the program folder, and _tempArtPath is the one mutable static cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml.Linq;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.GZip;
using System.Security.Principal;
using BriviTec.SysLog;
using BriviTec.Plist;
using BriviTec.RegisterInfo;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using Microsoft.VisualBasic.Devices;
using System.Xml.XPath;

namespace BriviTec.Tool
{
    /// <summary>
    /// Class CommonTools.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// Enum FolderType
        /// </summary>
        public enum FolderType
        { 
            /// <summary>
            /// The music folder
            /// </summary>
            MusicFolder,
            /// <summary>
            /// The program folder
            /// </summary>
            ProgramFolder,
            /// <summary>
            /// The application support folder
            /// </summary>
            AppSupportFolder,
            /// <summary>
            /// The device support folder
            /// </summary>
            DeviceSupportFolder
        }

        /// <summary>
        /// Enum SystemOSEnum
        /// </summary>
        public enum SystemOSEnum
        {
            /// <summary>
            /// The unknown
            /// </summary>
            Unknown,
            /// <summary>
            /// The win XP
            /// </summary>
            WinXP,
            /// <summary>
            /// The winv ista
            /// </summary>
            WinVista,
            /// <summary>
            /// The win7
            /// </summary>
            Win7,
            /// <summary>
            /// The win2000
            /// </summary>
            Win2000,
            /// <summary>
            /// The win2003
            /// </summary>
            Win2003,
            /// <summary>
            /// The winn t351
            /// </summary>
            WinNT351,
            /// <summary>
            /// The winn t40
            /// </summary>
            WinNT40,
            /// <summary>
            /// The win95
            /// </summary>
            Win95,
            /// <summary>
            /// The win98_2
            /// </summary>
            Win98_2,
            /// <summary>
            /// The win98
            /// </summary>
            Win98,
            /// <summary>
            /// The win me
            /// </summary>
            WinMe
        }

        /// <summary>
        /// Returns false only when the drive whose name starts with the path's root has fewer than
        /// 4 whole gigabytes free; if drives cannot be listed or no drive name matches, it returns
        /// true. The free space is divided with integer arithmetic, so 4.9 GB becomes 4 and passes,
        /// while 3.99 GB becomes 3 and fails.
        /// </summary>
        private static bool CheckDrivesFreeSpace(string tempPath)
        {

            // Path.GetPathRoot turns C:\Temp\work into C:\, which is then compared
            // case-insensitively as a prefix of each DriveInfo.Name.
            string rootName = Path.GetPathRoot(tempPath);

             //获取计算机上的所有驱动器
             DriveInfo[] drives = null;
            
            // A failure to enumerate drives is swallowed and treated like an empty list, which
            // lets the method fall through to the permissive true result.
            try
            {
                drives = DriveInfo.GetDrives();
            }
            catch
            {
                drives = null;
            }


            if (drives != null && drives.Count() > 0)
            {
                var driveSources = from drive in drives
                                   where !string.IsNullOrEmpty(drive.Name) && drive.Name.ToLower().StartsWith(rootName.ToLower())
                                   select drive;

                if (driveSources != null && driveSources.Count() > 0)
                {
                    // When more than one drive name begins with the root, the first one in
                    // enumeration order decides.
                    DriveInfo driInfo = driveSources.First();
                    if (driInfo.TotalFreeSpace/1024/1024/1024 < 4)
                    {
                        return false;
                    }
                }
            }

            return true;
            
        }

        /// <summary>
        /// Checks the ios5 i tunes support.
        /// </summary>
        /// <returns>bool</returns>
        public static bool CheckIOS5iTunesSupport()
        {
            // Support is decided by the file version of iTunes.dll in the folder that
            // iTunesFolderPath reports; a missing folder, a missing DLL or a blank FileVersion all
            // count as unsupported.
            string iTunesInstallPath = iTunesFolderPath(FolderType.ProgramFolder);
            FileVersionInfo versionInfo = null;
            if (!string.IsNullOrEmpty(iTunesInstallPath) && Directory.Exists(iTunesInstallPath))
            {
                string iTunesDllPath = "";
                // 取得iTunes dll全路径
                iTunesDllPath = Path.Combine(iTunesInstallPath, "iTunes.dll");
                if (!string.IsNullOrEmpty(iTunesDllPath) && File.Exists(iTunesDllPath))
                {
                    // 得到iTunes版本信息
                    versionInfo = FileVersionInfo.GetVersionInfo(iTunesDllPath);
                }
            }
            if (versionInfo == null || string.IsNullOrEmpty(versionInfo.FileVersion))
            {
                return false;
            }
            // 判断iTunes版本必须大于10.5.0.1
            return new Version(versionInfo.FileVersion) > new Version("10.5.0.1");
        }
       
        /// <summary>
        /// Checks the i tunes install.
        /// </summary>
        /// <returns>bool.</returns>
        public static bool CheckiTunesInstall()
		{
            // Two sources are tried in order: the "path" value under the RegisteredApps\4 key in
            // HKLM, which must name an existing file, and then the program folder that
            // iTunesFolderPath derives from the open-command registration. Either one is enough
            // for true, and the result is logged at the end.
            bool isInstall = false;
            LogMessager.WriteInfo("CheckiTunesInstall start");
            string keyString = "SOFTWARE\\Apple Computer, Inc.\\iPod\\RegisteredApps\\4";
            Register tunesReg = new Register(keyString, RegDomain.LocalMachine);
            string iTunesPath = null;
			string iTunesInstallPath;
            // The "path" value is read only when the key and its "name" value both exist; a "path"
            // value with no "name" beside it is ignored.
            if (tunesReg.IsSubKeyExist() && tunesReg.IsRegeditKeyExist("name"))
			{
				string subkName = (string)tunesReg.ReadRegeditKey("name");
				iTunesPath = (string)tunesReg.ReadRegeditKey("path");
			}

            if (!string.IsNullOrEmpty(iTunesPath) && File.Exists(iTunesPath))
            {
                isInstall = true;
            }
            else
            {
                LogMessager.WriteInfo("Get iTunes failed bu normal and tring to get iTunes by iTunesFolderPath method.");
                iTunesInstallPath = iTunesFolderPath(FolderType.ProgramFolder);

                // This fallback shows only that the program folder exists, not that any particular
                // executable is inside it.
                if (!string.IsNullOrEmpty(iTunesInstallPath) && Directory.Exists(iTunesInstallPath))
                {
                    isInstall = true;
                }
            }
            LogMessager.WriteInfo(string.Format("CheckiTunesInstall end Result:{0}", isInstall));

		    return isInstall;
		}

        /// <summary>
        /// The temporary ArtPath
        /// </summary>
        public static string _tempArtPath = "";
        /// <summary>
        /// Creates the local save art path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string CreateLocalSaveArtPath()
        {
            bool isCreateNewArtPath = false;

            // _tempArtPath is a process-wide cache: the folder is rebuilt only when the cached
            // path is empty or the directory has been deleted, so repeated calls return the same
            // string without going back through GetAPPDATAPath.
            if (string.IsNullOrEmpty(_tempArtPath) || !Directory.Exists(_tempArtPath))
            {
                isCreateNewArtPath = true;
            }

            if (isCreateNewArtPath)
            {
                // The artwork folder sits at <AppData path>\Temp\Artwork; GetLocalSaveTempPath
                // creates the Temp level and this block creates Artwork.
                _tempArtPath = Path.Combine(GetLocalSaveTempPath(), "Artwork");
                if (!Directory.Exists(_tempArtPath) )
                {
                    Directory.CreateDirectory(_tempArtPath);
                }
            }

            return _tempArtPath;

        }
        /// <summary>
        /// Gets all users of system.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> GetAllUsersOfSystem()
        {
            return new List<string>();
        }

        /// <summary>
        /// Resolves the per-user AppData root through three sources in turn and then narrows it to
        /// &lt;root&gt;\&lt;SoftwareInfo.RunIncName&gt;\&lt;product name&gt;, creating that folder.
        /// Every other folder getter here builds on this result, so an empty return, which happens
        /// only when all three sources fail, reaches all of them.
        /// </summary>
        public static string GetAPPDATAPath()
        {
            string appDataFolderPath = "";
            try
            {
                // First choice is the roaming application data folder from the Environment API;
                // any exception is logged and the result cleared so the next source is tried.
                appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception sh)
            {
                LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + sh.Message);
                appDataFolderPath = "";
            }
            if (string.IsNullOrEmpty(appDataFolderPath))
            {
                try
                {
                    // Second choice is the AppData value in the current user's Shell Folders key,
                    // read only when the first source gave nothing.
                    Register reg = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", RegDomain.CurrentUser);
                    if (reg.IsSubKeyExist())
                    {
                        appDataFolderPath = reg.ReadRegeditKey("AppData").ToString();
                    }
                }
                catch (Exception r)
                {
                    LogMessager.WriteInfo("Register FolderPath Error," + r.Message);
                    appDataFolderPath = "";
                }
            }

            if (string.IsNullOrEmpty(appDataFolderPath))
            {
                // Last choice is an AppData folder created inside the user's Documents folder;
                // this works only when Documents exists.
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(appDataPath))
                {
                    appDataPath = Path.Combine(appDataPath, "AppData");
                    if (!Directory.Exists(appDataPath))
                    {
                        Directory.CreateDirectory(appDataPath);
                    }
                    appDataFolderPath = appDataPath;
                }
            }
            
            if (!string.IsNullOrEmpty(appDataFolderPath))
            {
                // The SoftwareInfo.RunIncName level comes before the product level, so products
                // that share that value share one parent folder.
                appDataFolderPath = Path.Combine(appDataFolderPath, SoftwareInfo.RunIncName);
                string proName = "";
                try
                {
                    if (AppDomain.CurrentDomain != null && !string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                    {
                        // The product name is the text before the first dot of the AppDomain
                        // friendly name; for example PodTrans_Pro.exe gives PodTrans_Pro.
                        string[] splitPro = AppDomain.CurrentDomain.FriendlyName.Split(new char[] { '.' });
                        if (splitPro != null && splitPro.Length > 0)
                        {
                            proName = splitPro[0];
                        }
                        else
                        {
                            proName = Assembly.GetExecutingAssembly().ManifestModule.Name;
                            if (!string.IsNullOrEmpty(proName))
                            {
                                proName = proName.Replace(".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        // The module-name fallback removes the dots and then "exe", so Tool.exe
                        // becomes Toolexe and then Tool.
                        proName = Assembly.GetExecutingAssembly().ManifestModule.Name;
                        if (!string.IsNullOrEmpty(proName))
                        {
                            proName = proName.Replace(".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception)
                {
                    // If reading the name throws, a yyyyMMddHHmmss timestamp of the current time
                    // becomes the folder name, so each such failure can produce a different
                    // folder.
                    proName = DateTime.Now.ToString("yyyyMMddHHmmss");
                }

                // MacthProjectName folds the Pro variants into one name, so PodTrans_Pro maps to
                // PodTrans and both editions resolve to the same folder.
                proName = MacthProjectName(proName);

                appDataFolderPath = Path.Combine(appDataFolderPath, proName);
                if (!Directory.Exists(appDataFolderPath))
                {
                    Directory.CreateDirectory(appDataFolderPath);
                }
            }
            
            return appDataFolderPath;
        }

        /// <summary>
        /// Adds a Backup subfolder to the GetAPPDATAPath result and creates it; when that result is
        /// empty, the empty string is returned unchanged.
        /// </summary>
        public static string GetAppDataTempPath()
        {
            string appDataFolderPath = GetAPPDATAPath();

            if (!string.IsNullOrEmpty(appDataFolderPath))
            {
                appDataFolderPath = Path.Combine( appDataFolderPath, "Backup");
                if (!Directory.Exists(appDataFolderPath))
                {
                    Directory.CreateDirectory(appDataFolderPath);
                }
            }
            return appDataFolderPath;
        }

        /// <summary>
        /// Gets the available path.
        /// </summary>
        /// <param name="DestFilePath">The dest file path.</param>
        /// <returns>System.String.</returns>
        public static string GetAvailablePath(string DestFilePath)
        {
            // Finds the first free name by appending or renumbering a trailing "(n)". For
            // C:\d\song.mp3 where song.mp3 exists: pass 1 tests song.mp3 and switches to song(1);
            // pass 2 tests song(1).mp3 and, if that exists, rewrites the digits to give song(2);
            // pass 3 tests song(2).mp3, and so on. The result is the full path of the first name
            // that does not exist.
            string BackupName = DestFilePath;
            int num = 0;
            string directoryName = Path.GetDirectoryName(DestFilePath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(DestFilePath);
            string extension = Path.GetExtension(DestFilePath);
            // The pattern matches a run of digits in parentheses at the end of the base name.
            // Match.Index is 0 both when nothing matches and when the whole name is "(n)", so only
            // a suffix that follows other text is renumbered.
            Regex regexFilename = new Regex(@"\(\d*\)$");
            while (true)
            {
                num++;
                BackupName = Path.Combine(directoryName, string.Format("{0}{1}", fileNameWithoutExtension, extension));
                // The first pass tests the unchanged input, so a name that is not yet taken comes
                // back as given.
                if (!(File.Exists(BackupName)))
                {
                    break;
                }
                if ((regexFilename.Match(fileNameWithoutExtension).Index > 0))
                {
                    // The lookbehind and lookahead replace only the digits inside the final
                    // parentheses, so song(1) becomes song(2) rather than song(1)(2). The counter
                    // num is shared with the append branch, so an existing input named song(5) is
                    // first renumbered to song(1).
                    fileNameWithoutExtension = Regex.Replace(fileNameWithoutExtension, @"(?<=\()(\d*)(?=\)$)", num.ToString());
                    BackupName = string.Format("{0}{1}", fileNameWithoutExtension, extension);
                }
                else
                {
                    // With no numeric suffix yet, (num) is appended to the base name, so song
                    // becomes song(1) on the first pass.
                    fileNameWithoutExtension = string.Format("{0}({1})", fileNameWithoutExtension, num);
                    BackupName = string.Format("{0}{1}", fileNameWithoutExtension, extension);
                }
            }
            return BackupName;
        }

        /// <summary>
        /// Gets the convert file.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>System.String.</returns>
        public static string GetConvertFile(string category)
        {
            // Returns a semicolon-terminated wildcard list for a category key: mostly the formats
            // that GetSupportFilterFile adds to the native list when SoftwareInfo.IsConvertMedia()
            // is true. Unknown keys give an empty string.
            switch(category)
            {
                case "Category_AllMedia":
                    return "*.wav;*.wma;*.rm;*.mdi;*.mov;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                  case "Category_Music":
                    return "*.wav;*.wma;*.rm;*.mdi;";
                  case "Category_Playlist":
                    return "*.wav;*.wma;*.rm;*.mdi;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                  case "Category_Movies":
                  case "Category_MusicVideo":
                  case "Category_TVShow":
                  case "Category_HomeVideo":
                    return "*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;"; 
                  case "Category_PodCasts":
                    return "*.rm;*.wav;*.wma;*mdi;*.wmv;*.mkv;*.flv;";
                  case "Category_Ringtone":
                    return "*.mp3;*.m4a;*.wav;*.wma;*.rm;*.mdi;";
                  case "Category_Audiobook":
                    return "*.wav;*.wma;*.rm;*mdi;";
                  case "Category_iTunesU":
                    return "*.m4a;*.wav;*.wma;*mdi;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                  default:
                    return "";
            }
        }

        /// <summary>
        /// Gets the current user of system.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetCurrentUserOfSystem()
        {
			return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Gets the current user of system by API.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetCurrentUserOfSystemByAPI()
        {
            const int maxLength = 256;
            byte[] buffer = new byte[maxLength];
            int[] size = { maxLength };
            return Encoding.ASCII.GetString(buffer).Trim('\0');
        }

        /// <summary>
        /// Gets the subject fields of the digital signature of a file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetDigitalSignature(string filePath)
        {
            // Returns null when the file does not exist; otherwise the certificate subject is
            // split into field and value pairs. For a subject of the form CN=Example, O=Example
            // Org, C=US the keys are "CN", " O" and " C", because the space after each comma stays
            // on the key. A field name that repeats in the subject makes Dictionary.Add throw, and
            // X509Certificate.CreateFromSignedFile throws for a file without an Authenticode
            // signature.
            Dictionary<string, string> signatureKeyValue = null;
            if (File.Exists(filePath))
            {
                signatureKeyValue = new Dictionary<string, string>();
                X509Certificate SignedFile = X509Certificate.CreateFromSignedFile(filePath);
                string[] signatureInfo = SignedFile.Subject.Split(new char[]{','}, 
                    StringSplitOptions.RemoveEmptyEntries);
                string[] keyValue = null;
                //循环->取得数字签名信息
                foreach (string item in signatureInfo)
                {
                    // The split is capped at two parts, so a value that itself contains '=' keeps
                    // it; an entry with nothing after '=' collapses to one part and is skipped.
                    keyValue = item.Split(new char[] { '=' }, 
                        2, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length == 2)
                    {
                        signatureKeyValue.Add(keyValue[0], keyValue[1]);
                    }
                }
            }
           
            return signatureKeyValue;
        }

        /// <summary>
        /// Gets the dll path .
        /// </summary>
        /// <param name="iTunesMobileDeviceDllPath">The i tunes mobile device DLL path.</param>
        /// <param name="AirTrafficHostDllPath">The air traffic host DLL path.</param>
        /// <param name="iTunesDllPath">The i tunes DLL path.</param>
        public static void GetDigitalSignatureDllPath(out string iTunesMobileDeviceDllPath,
            out string AirTrafficHostDllPath,out string iTunesDllPath)
        {
            // Fills the three DLL paths from a fixed order of sources. All three start as empty
            // strings, and the paths produced by the fallbacks are not checked for existence.
            LogMessager.WriteInfo(string.Format("GetDigitalSignatureDllPath start"));
            iTunesMobileDeviceDllPath = "";
            AirTrafficHostDllPath = "";
            iTunesDllPath = "";


            // The Shared key may hold either a folder or the full path to the device DLL, under
            // the value name iTunesMobileDeviceDLL or, when that is absent, MobileDeviceDLL.
            string keyString = "SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared";
            Register dllReg = new Register(keyString, RegDomain.LocalMachine);
            Register appReg = new Register("SOFTWARE\\Apple Inc.\\Apple Application Support", RegDomain.LocalMachine);
            bool isGetDllpath = false;

            if (dllReg.IsSubKeyExist())
            {
                LogMessager.WriteInfo(string.Format("dllReg.IsSubKeyExist() true"));

                string dllFolder = "";

                if (dllReg.IsRegeditKeyExist("iTunesMobileDeviceDLL"))
                {
                    LogMessager.WriteInfo(string.Format("dllReg.IsRegeditKeyExist(iTunesMobileDeviceDLL) true"));
                    dllFolder = (string)dllReg.ReadRegeditKey("iTunesMobileDeviceDLL");
                }
                else
                {
                    if (dllReg.IsRegeditKeyExist("MobileDeviceDLL"))
                    {
                        dllFolder = (string)dllReg.ReadRegeditKey("MobileDeviceDLL");
                    }
                }

                LogMessager.WriteInfo(string.Format("dllFolder {0}", dllFolder));

                if (!string.IsNullOrEmpty(dllFolder))
                {
                    // A folder value gives both DLLs inside that folder.
                    if (Directory.Exists(dllFolder))
                    {
                        LogMessager.WriteInfo("Directory.Exists(dllFolder) true");
                        iTunesMobileDeviceDllPath = Path.Combine(dllFolder, "iTunesMobileDevice.dll");
                        AirTrafficHostDllPath = Path.Combine(dllFolder, "AirTrafficHost.dll");
                        isGetDllpath = true;
                    }
                    else
                    {
                        // A file value must end with one of the device DLL names, and
                        // AirTrafficHost.dll is then taken from the same folder. For
                        // C:\X\iTunesMobileDevice.dll, cutting at the last backslash gives C:\X
                        // and so C:\X\AirTrafficHost.dll.
                        if (File.Exists(dllFolder))
                        {
                            LogMessager.WriteInfo("File.Exists(dllFolder) true");
                            // EndsWith here is case-sensitive, so a value stored with different
                            // letter case leaves isGetDllpath false and sends the method to the
                            // Common Files fallback.
                            if (dllFolder.EndsWith("iTunesMobileDevice.dll"))
                            {
                                LogMessager.WriteInfo("dllFolder.EndsWith(iTunesMobileDevice.dll) true");
                                iTunesMobileDeviceDllPath = dllFolder;
                                AirTrafficHostDllPath = Path.Combine(dllFolder.Remove(dllFolder.LastIndexOf(@"\")), "AirTrafficHost.dll");
                                isGetDllpath = true;
                            }
                            else if (dllFolder.EndsWith("MobileDevice.dll"))
                            {
                                LogMessager.WriteInfo("dllFolder.EndsWith(iTunesMobileDevice.dll) true");
                                iTunesMobileDeviceDllPath = dllFolder;
                                AirTrafficHostDllPath = Path.Combine(dllFolder.Remove(dllFolder.LastIndexOf(@"\")), "AirTrafficHost.dll");
                                isGetDllpath = true;
                            }
                            else
                            {
                                isGetDllpath = false;
                            }

                        }
                        else
                        {
                            isGetDllpath = false;
                        }
                    }
                }

            }

            // When the registry gave nothing usable, the Mobile Device Support\bin folder under
            // CommonProgramFiles is tried, with C:\Program Files\Common Files used when that
            // variable is unset.
            if (!isGetDllpath)
            {
                LogMessager.WriteInfo("isGetDllpath false");
                string comFolder = null;
                comFolder = Environment.GetEnvironmentVariable("CommonProgramFiles");
                if (comFolder == null)
                {
                    comFolder = @"C:\Program Files\Common Files";
                }
                iTunesMobileDeviceDllPath = Path.Combine(comFolder, @"Apple\Mobile Device Support\bin\iTunesMobileDevice.dll");
                AirTrafficHostDllPath = Path.Combine(comFolder, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");
                if (File.Exists(iTunesMobileDeviceDllPath))
                {
                    isGetDllpath = true;
                }
                // If that DLL is missing too, iTunesMobileDevice.dll is expected next to the
                // running application, while AirTrafficHost.dll keeps the Common Files path;
                // neither file is checked.
                if (!isGetDllpath)
                {
                    iTunesMobileDeviceDllPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                    AirTrafficHostDllPath = Path.Combine(comFolder, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");
                }

            }

            // iTunesDllPath is set only when iTunesFolderPath finds an existing program folder;
            // otherwise it stays empty. The DLL file itself is not checked.
            string iTunesInstallPath = iTunesFolderPath(FolderType.ProgramFolder);

            //取得iTunes的路径
            if (!string.IsNullOrEmpty(iTunesInstallPath) && Directory.Exists(iTunesInstallPath))
            {
                iTunesDllPath = Path.Combine(iTunesInstallPath, "iTunes.dll");
            }
        }

		/// <summary>
		/// Gets the export setting configuration.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetExportSettingConfig()
		{
            // The settings file lives at <AppData path>\Configue\Settings.plist. Only the folder
            // is created; the file is left to whoever writes it, and ReadExportSettingConfig
            // returns null while it does not exist.
            string configFolderName = Path.Combine(GetAPPDATAPath(), "Configue");
            if (!Directory.Exists(configFolderName))
            {
                Directory.CreateDirectory(configFolderName);
            }

            return Path.Combine(configFolderName, "Settings.plist");
		}

        /// <summary>
        /// Gets the file MD5.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>System.String.</returns>
        public static string GetFileMd5(string path)
        {
            // Hashes the whole file and returns the 16-byte MD5 as 32 upper-case hex digits. The
            // file is opened read-only, and File.Open throws when the path does not exist.
            FileStream file = File.Open(path, FileMode.Open, FileAccess.Read);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] retval = md5.ComputeHash(file);
            md5.Clear();
            string retStr = "";
            for (int i = 0; i < retval.Length; i++)
            {
                // ToString("X") drops the leading zero of small bytes, so PadLeft restores two
                // digits: 0x0A gives "A" and then "0A".
                retStr += retval[i].ToString("X").PadLeft(2, '0');
            }
            file.Close();
            return retStr;
        }

        /// <summary>
        /// Gets the file MD5.
        /// </summary>
        /// <param name="fileByte">The file byte.</param>
        /// <returns>System.String.</returns>
        public static string GetFileMd5(byte[] fileByte)
        {
            // Null or empty input returns an empty string rather than the MD5 of zero bytes;
            // otherwise the output format matches the path overload.
            if (fileByte == null || fileByte.Count() == 0)
            {
                return "";
            }
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] retval = md5.ComputeHash(fileByte);
            md5.Clear();
            string retStr = "";
            for (int i = 0; i < retval.Length; i++)
            {
                retStr += retval[i].ToString("X").PadLeft(2, '0');
            }
            return retStr;
        }

        /// <summary>
        /// Gets the size of the file size string.
        /// </summary>
        /// <param name="fileSizeBytes">The file size bytes.</param>
        /// <param name="decimalPoints">The decimal points.</param>
        /// <returns>System.String.</returns>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            // Picks a unit by thresholds on the byte count: below 1024 bytes the count is printed
            // as is (1000 gives 1000B), above 1024 MB it is GB, above 1024 KB it is MB, otherwise
            // KB. Comparisons are strict, so exactly 1,048,576 bytes gives 1024 KB rather than 1
            // MB.
            double splitMBBytes = fileSizeBytes / 1024.0 / 1024.0;
            double splitKBBytes = fileSizeBytes / 1024.0;

            if (fileSizeBytes < 1024)
            {
                return string.Format("{0}B", fileSizeBytes);
            }

            if (splitMBBytes > 1024)
            {
                // The GB branch ignores decimalPoints and rounds to one place with banker's
                // rounding, unlike the MB and KB branches; 1,610,612,736 bytes gives 1.5 GB.
                return Math.Round(fileSizeBytes / 1024.0 / 1024.0 / 1024.0, 1, MidpointRounding.ToEven).ToString() + " GB";
            }

            if (splitKBBytes > 1024)
            {
                return Math.Round(splitMBBytes, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " MB";
            }

            // With decimalPoints 2, 1536 bytes gives 1.5 KB, and 5,242,880 bytes gives 5 MB,
            // because the rounded double prints without trailing zeros.
            return Math.Round(splitKBBytes, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " KB";
        }
        /// <summary>
        /// Gets the free space maximum.
        /// </summary>
        /// <param name="rootName">Name of the root.</param>
        /// <returns>System.String.</returns>
        private static string GetFreeSpaceMax(string rootName)
        {
            // Returns the root directory, such as D:\, of the first drive in enumeration order
            // that is neither removable nor optical and has more than 4 whole gigabytes free;
            // otherwise it returns rootName unchanged.
            string tempRootName = "";
            
            //获取计算机上的所有驱动器
            DriveInfo[] drives = null;
            try
            {
                drives = DriveInfo.GetDrives();
            }
            catch
            {
                drives = null;
            }


            if (drives != null && drives.Count() > 0)
            {
                try
                {
                    // TotalFreeSpace is read for every drive during filtering. A drive that
                    // throws, such as one that is not ready, aborts the whole query, and the catch
                    // below leads to the rootName fallback.
                    var driveSources = from drive in drives
                                       where drive.DriveType != DriveType.Removable
                                       && drive.DriveType != DriveType.CDRom
                                       && drive.TotalFreeSpace > 0
                                       select drive;

                    if (driveSources != null && driveSources.Count() > 0)
                    {
                        // Integer division means at least 5 GB is needed: 4.9 GB gives 4, which is
                        // not greater than 4.
                        DriveInfo driInfo = driveSources.ToList().Find(d => d.TotalFreeSpace / 1024 / 1024 / 1024 > 4);
                        if (driInfo != null)
                        {
                            tempRootName = driInfo.RootDirectory.FullName;
                        }
                    }
            }
                catch
                {
                    tempRootName = "";
                }


            }
            if (string.IsNullOrEmpty(tempRootName))
            {
                tempRootName = rootName;
            }
            return tempRootName;
        }


        /// <summary>
        /// Gets the ini value.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="Section">The section.</param>
        /// <param name="keyStr">The key string.</param>
        /// <returns>System.String.</returns>
        public static string GetIniValue(string filePath, string Section, string keyStr)
        {
            string Value = "";
            // A missing file gives an empty string, as does a key that no section matches.
            if (!File.Exists(filePath))
            {
                return Value;
            }
            // keyStr must not be null, since Equals is called on it before the file is read.
            int returnSize = 0;
            // SoftData values get a larger buffer of 1000 characters; all other keys get 250. As
            // with GetPrivateProfileString, a longer value is cut to one less than the buffer.
            if (keyStr.Equals(RegKeyEnum.SoftData.ToString()))
            {
                returnSize = 1000;
            }
            else
            {
                returnSize = 250;
            }

            // Section and key names match without regard to case; the value is the text after the
            // first "=", trimmed.
            string section = null;
            // Lines before the first [section] header have a null section, so they can match only
            // when Section itself is null. The first matching line wins, later duplicates are
            // ignored, and a line that starts with '=' has an empty key and is skipped.
            foreach (string line in File.ReadAllLines(filePath))
            {
                string item = line.Trim();
                if (item.StartsWith("[") && item.EndsWith("]"))
                {
                    // A header keeps only the text between the brackets, trimmed, so [ Main ] sets
                    // the section to Main.
                    section = item.Substring(1, item.Length - 2).Trim();
                }
                else if (item.IndexOf('=') > 0 && string.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(item.Substring(0, item.IndexOf('=')).Trim(), keyStr, StringComparison.OrdinalIgnoreCase))
                {
                    Value = item.Substring(item.IndexOf('=') + 1).Trim();
                    // With the 250 limit, a 300-character value comes back as its first 249
                    // characters, while a 249-character value is returned whole.
                    return Value.Length < returnSize ? Value : Value.Substring(0, returnSize - 1);
                }
            }
            return Value;
        }

        /// <summary>
        /// Gets the local save temporary path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetLocalSaveTempPath()
        {
            // Returns <AppData path>\Temp and creates it. If GetAPPDATAPath returns an empty
            // string, Path.Combine yields the relative path Temp, which is resolved against the
            // current working directory.
            string tempPath = Path.Combine(GetAPPDATAPath(), "Temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            };
            return tempPath;
        }

        /// <summary>
        /// Returns true when SignerName appears anywhere in the certificate subject of the signed
        /// file, as a case-sensitive substring, so a fragment of a name also matches. Any
        /// exception, including one for an unsigned or missing file, is logged as an error and
        /// gives false.
        /// </summary>
        public static bool GetNameOfSigner(string filePath,string SignerName)
        {
            try
            {
                X509Certificate SignerCertificate = X509Certificate.CreateFromSignedFile(filePath);
                string certContent = SignerCertificate.Subject;
                LogMessager.WriteInfo(string.Format("GetNameOfSigner. certContent: {0} SignerName: {1}", certContent, SignerName));
                if (certContent.Contains(SignerName))
                {
                    LogMessager.WriteInfo(string.Format("certContent.Contains(SignerName) true"));
                    return true;
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("certContent.Contains(SignerName) false"));
                    return false;
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",e.StackTrace,e.Message), LogMessager.LogMessageType.Error);
            }
            return false;
        }

        /// <summary>
        /// Gets the program temporary path.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>System.String.</returns>
        public static string GetProgramTempPath(string serialNumber)
        {
            string tempPath = "";
            string appCompanyPath = "";
            try
            {
                // Path.GetTempPath is taken from the TEMP/TMP environment settings and ends with a
                // separator; an exception here sends the method to the AppData branch below.
                tempPath = Path.GetTempPath();

            }
            catch (Exception)
            {
                tempPath = "";
            }
            // Session folders live under the system temp path as
            // VelraLix_Temp\Sessions\<serialNumber>. The SyncFiles folder under AppData is used
            // only when the temp path is unavailable. A null serialNumber makes Path.Combine
            // throw.
            if (!string.IsNullOrEmpty(tempPath))
            {
                        tempPath = Path.Combine(tempPath, "VelraLix_Temp");
                        if (!Directory.Exists(tempPath))
                        {
                            Directory.CreateDirectory(tempPath);
                        }
                        tempPath = Path.Combine(tempPath, "Sessions");
                        if (!Directory.Exists(tempPath))
                        {
                            Directory.CreateDirectory(tempPath);
                        }
                        // An empty serialNumber makes Path.Combine return the Sessions folder
                        // itself, so such callers share one folder.
                        tempPath = Path.Combine(tempPath, serialNumber);
                        if (!Directory.Exists(tempPath))
                        {
                            Directory.CreateDirectory(tempPath);
                        }
                        return tempPath;
            }
            // The fallback is <AppData path>\Temp\SyncFiles. It does not include serialNumber, so
            // every session shares it.
            tempPath = Path.Combine(GetLocalSaveTempPath(), "SyncFiles");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Gets the register folder path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetRegisterFolderPath()
        {
            // GetRegisterIniFolderPath already creates the folder when an AppData path is known;
            // this adds one more existence check and returns the same path.
            string regFolder = GetRegisterIniFolderPath();
            if (!Directory.Exists(regFolder))
            {
                Directory.CreateDirectory(regFolder);
            }
            return regFolder;
        }

        /// <summary>
        /// Returns &lt;AppData path&gt;\&lt;SoftwareInfo.RunIncName&gt;Config and creates it.
        /// Config is appended to the RunIncName value in a single folder name, not added as a
        /// separate level. When no AppData folder resolves, an empty string is returned.
        /// </summary>
        public static string GetRegisterIniFolderPath()
        {
            string appDataFolder = GetAPPDATAPath();
            string regFolder = "";
            if (!string.IsNullOrEmpty(appDataFolder))
            {
                regFolder = Path.Combine(appDataFolder, string.Format("{0}Config", SoftwareInfo.RunIncName));
                if (!Directory.Exists(regFolder))
                {
                    Directory.CreateDirectory(regFolder);
                }
                
            }
            return regFolder;
        }

        /// <summary>
        /// Gets the service detail.
        /// </summary>
        /// <param name="ServiceName">Name of the service.</param>
        /// <param name="ServiceExsit">if set to <c>true</c> [service exsit].</param>
        /// <param name="RunStatus">if set to <c>true</c> [run status].</param>
        /// <returns>System.String.</returns>
        public static string GetServiceDetail(string ServiceName, out bool ServiceExsit, out bool RunStatus)
        {

            // Looks a service up through WMI by its display name and returns its executable path
            // with the surrounding quotes removed. ServiceExsit is set when a non-empty path is
            // found, and RunStatus comes from the Started property. Both out flags start false,
            // and an empty string comes back whenever the query fails or no service matches.
            string ImagePath = "";

            // WQL string literals escape backslash and single quote with a backslash, so a display
            // name A'B\C becomes A\'B\\C inside the quoted literal; null is treated as an empty
            // name.
            string safeServiceName = (ServiceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // The filter is on DisplayName, the label shown in the services console, not on the
            // short service Name.
            string recordStr = string.Format("Select StartName,Name,Description,PathName,StartMode,Started from Win32_Service where DisplayName='{0}'", safeServiceName);
            ManagementObjectSearcher searcher = null;
            try
            {
                searcher = new ManagementObjectSearcher(recordStr);
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message),
                                    LogMessager.LogMessageType.Error);
                searcher = null;
            }
            LogMessager.WriteInfo("ManagementObjectSearcher instantiation success!");
            string name = "";
            ServiceExsit = false;
            RunStatus = false;
            if (searcher != null)
            {
                ManagementObjectCollection searchCollection = null;
                try
                {
                    searchCollection = searcher.Get();
                }
                catch (Exception ex)
                {
                    // A failing Get returns at once with an empty path and both flags false.
                    LogMessager.WriteDebug(string.Format("call searcher.Get() exception, resion is {0}", ex.Message));
                    return ImagePath;
                }

                LogMessager.WriteInfo("Searcher Get - ManagementObjectCollection Count:" + searchCollection.Count);

                if (searchCollection != null && searchCollection.Count > 0)
                {
                    foreach (ManagementObject searchObject in searchCollection)
                    {
                        LogMessager.WriteInfo("Is to traverse the collection-searchObject");
                        try
                        {
                            // Name is read only for logging and does not affect the result.
                            name = searchObject["Name"] != null ? searchObject["Name"].ToString() : "";
                        }
                        catch
                        {
                            name = "";
                        }
                        LogMessager.WriteInfo("ManagementObject Name:" + name);
                        try
                        {
                            ImagePath = searchObject["PathName"] != null ? searchObject["PathName"].ToString() : "";
                        }
                        catch
                        {
                            ImagePath = "";
                        }

                        LogMessager.WriteInfo("ManagementObject PathName:" + ImagePath);


                        // Services with an empty PathName are skipped. The first one with a path
                        // ends the search, so when several services share a display name, the
                        // first in WMI order is reported.
                        if (!string.IsNullOrEmpty(ImagePath))
                        {

                            ServiceExsit = true;

                            // A path stored as "C:\Program Files\Svc\svc.exe", including its
                            // quotes, loses its opening quote and its final quote.
                            if (ImagePath.StartsWith("\""))
                            {
                                ImagePath = ImagePath.Remove(0, 1);
                            }
                            if (ImagePath.EndsWith("\""))
                            {
                                ImagePath = ImagePath.Remove(ImagePath.LastIndexOf("\""), 1);
                            }
                            LogMessager.WriteInfo("New PathName:" + ImagePath);
                            // A Started value that cannot be converted is logged and leaves
                            // RunStatus false, while the path is still returned.
                            if (searchObject["Started"] != null)
                            {
                                try
                                {
                                    RunStatus = Convert.ToBoolean(searchObject["Started"]);
                                    return ImagePath;
                                }
                                catch (Exception e)
                                {
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message),
                                                        LogMessager.LogMessageType.Error);
                                    return ImagePath;
                                }
                            }
                            else
                            {
                                RunStatus = false;
                                return ImagePath;
                            }
                        }
                    }
                }

            }

            return ImagePath;
        }

        /// <summary>
        /// Gets the support file.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="SupportVideo">if set to <c>true</c> [support video].</param>
        /// <param name="SupportAudio">if set to <c>true</c> [support audio].</param>
        /// <param name="DeviceSupportVideo">if set to <c>true</c> [device support video].</param>
        /// <returns>System.String.</returns>
        public static string GetSupportFile(string category,out bool SupportVideo,out bool SupportAudio,bool DeviceSupportVideo)
        {
            // Maps a category key to a semicolon-terminated wildcard list and two flags telling
            // whether the category takes video and audio. DeviceSupportVideo changes only
            // Category_AllMedia and Category_PodCasts, adding video formats when true; for
            // AllMedia, SupportVideo is true either way. Unknown keys return an empty list with
            // both flags false.
            string outPutString = "";
            switch(category)
            {
                case "Category_AllMedia":
                    if (!DeviceSupportVideo)
                    {
                        outPutString = "*.mp3;*.m4a;*.m4b;*.m4r;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;";
                        SupportVideo = true;
                        SupportAudio = true;
                        break;
                    }
                    else
                    {
                        outPutString = "*.mp3;*.m4a;*.m4b;*.m4r;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;";
                        SupportVideo = true;
                        SupportAudio = true;
                        break;
                    }
                  case "Category_Music":
                    outPutString = "*.mp3;*.m4a;*.m4b;*.m4r;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                  case "Category_Playlist":
                    outPutString = "*.mp3;*.m4a;*.m4b;*.m4r;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                  case "Category_Movies":
                  case "Category_MusicVideo":
                  case "Category_TVShow":
                  case "Category_HomeVideo":
                    outPutString = "*.mp4;*.m4v;*.mov;";
                    SupportVideo = true;
                    SupportAudio = false;
                    break;
                  case "Category_PodCasts":
                    // Without device video support, podcasts are limited to *.mp3 and marked
                    // audio-only; with it, *.m4a and *.m4v are added and both flags are set.
                    if (!DeviceSupportVideo)
                    {
                        outPutString = "*.mp3;";
                        SupportVideo = false;
                        SupportAudio = true;
                        break;
                    }
                    else
                    {
                        outPutString = "*.mp3;*.m4a;*.m4v;";
                        SupportVideo = true;
                        SupportAudio = true;
                        break;
                    }
                  case "Category_Ringtone":
                    outPutString = "*.m4r;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                  case "Category_Audiobook":
                    outPutString = "*.mp3;*.m4b;*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                  case "Category_iTunesU":
                    outPutString = "*.mp3;*.m4v;*.mp4;";
                    SupportVideo = true;
                    SupportAudio = true;
                    break;
                  case "Category_iBooks":
                    outPutString = "*.epub;*.pdf;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                  case "Category_Applications":
                    outPutString = "*.ipa;*.pxl;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                  case "Category_VoiceMemos":
                    outPutString = "*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                  case "Category_Photos":
                    outPutString = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                default:
                    outPutString = "";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
            }
            return outPutString;
        }

        /// <summary>
        /// Gets the support filter file.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="DeviceSupportVideo">if set to <c>true</c> [device support video].</param>
        /// <returns>System.String.</returns>
        public static string GetSupportFilterFile(string category,  bool DeviceSupportVideo)
        {
            // When SoftwareInfo.IsConvertMedia() is true, most categories return their native
            // formats followed by those that GetConvertFile lists; for example Category_Music
            // returns the four native audio patterns followed by *.wav;*.wma;*.rm;*.mdi;.
            // Otherwise the call goes to GetSupportFile, and its audio and video flags are
            // discarded.
            bool tempSupportVideo = false;
            bool tempSupportAudio = false;
            if (SoftwareInfo.IsConvertMedia())
            {
                switch (category)
                {
                    case "Category_AllMedia":
                        if (!DeviceSupportVideo)
                        {
                            return  "*.mp3;*.m4a;*.m4b;*.m4r;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wav;*.wma;*.rm;*.mdi;";
                        }
                        else
                        {
                            return  "*.mp3;*.m4a;*.m4b;*.m4r;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wav;*.wma;*.rm;*.mdi;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        }
                    case "Category_Music":
                        return  "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.wma;*.rm;*.mdi;";
                    case "Category_Playlist":
                        return  "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.wma;*.rm;*.mdi;";
                    case "Category_Movies":
                    case "Category_MusicVideo":
                    case "Category_TVShow":
                    case "Category_HomeVideo":
                        return  "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                    case "Category_PodCasts":
                        // In this branch the podcast list without device video includes *.m4a and
                        // *.m4v, so it is not the same as GetSupportFile's *.mp3-only list for the
                        // same input.
                        if (!DeviceSupportVideo)
                        {
                            return  "*.mp3;*.m4a;*.m4v;";
                        }
                        else
                        {
                            return  "*.mp3;*.m4a;*.m4v;*.rm;*.wma;*.wav;*mdi;*.wmv;*.mkv;*.flv;";
                        }
                    case "Category_Ringtone":
                        return "*.m4r;*.mp3;*.m4a;*.wav;*.wma;*.rm;*.mdi;";
                    case "Category_Audiobook":
                        return "*.mp3;*.m4b;*.m4a;*.wav;*.wma;*.rm;*mdi;";
                    case "Category_iTunesU":
                        return "*.mp3;*.m4v;*.mp4;*.m4a;*.wma;*.wav;*mdi;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                    case "Category_iBooks":
                        return "*.epub;*.pdf;";
                    case "Category_Applications":
                        return "*.ipa;*.pxl;";
                    case "Category_VoiceMemos":
                        return "*.m4a;";
                    case "Category_Photos":
                        return "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                    default:
                        return "";
                }
            }
            else
            {
                return GetSupportFile(category,out tempSupportVideo,out tempSupportAudio, DeviceSupportVideo);
            }

        }

        /// <summary>
        /// Gets the system version.
        /// </summary>
        /// <returns>CommonTools.SystemOSEnum.</returns>
        public static CommonTools.SystemOSEnum GetSystemVersion()
        {
            // Maps Environment.OSVersion to SystemOSEnum. On the NT platform, 5.1 is WinXP, 6.0
            // WinVista, 6.1 Win7, 5.0 Win2000, 5.2 Win2003, any major 4 WinNT40 and any major 3
            // WinNT351; other versions, such as 6.2 or 10.0, are Unknown. Platforms other than NT
            // and the 9x family also give Unknown.
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    // XP is tested first by negation: only Major 5 with Minor 1 takes the else
                    // branch, and every other NT version walks the nested checks.
                    if ((vs.Major != 5) || (vs.Minor != 1))
                    {
                        if ((vs.Major == 6) && (vs.Minor == 0))
                        {
                            return SystemOSEnum.WinVista;
                        }
                        else
                        {
                            if ((vs.Major == 6) && (vs.Minor == 1))
                            {
                                return SystemOSEnum.Win7;
                            }
                            else
                            {
                                if ((vs.Major == 5) && (vs.Minor == 0))
                                {
                                    return SystemOSEnum.Win2000;
                                }
                                else
                                {
                                    if ((vs.Major == 5) && (vs.Minor == 2))
                                    {
                                        return SystemOSEnum.Win2003;
                                    }
                                    else
                                    {
                                        if (vs.Major == 4)
                                        {
                                            return SystemOSEnum.WinNT40;
                                        }
                                        else
                                        {
                                            if (vs.Major == 3)
                                            {
                                                return SystemOSEnum.WinNT351;
                                            }
                                            else
                                            {
                                                return SystemOSEnum.Unknown;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return SystemOSEnum.WinXP;
                    }
                case PlatformID.Win32Windows:
                    // This branch is reached only on 9x-family platforms, so it compares only the
                    // minor version number. A minor number of 0 is reported as Win95.
                    if (vs.Minor == 0)
                    {
                        return SystemOSEnum.Win95;
                    }
                    else
                    {
                        if (vs.Minor == 10)
                        {
                            if (os.Version.Revision.ToString() == "2222A ")
                            {
                                return SystemOSEnum.Win98_2;
                            }
                            else
                            {
                                return SystemOSEnum.Win98;
                            }
                        }
                        else
                        {
                            if (vs.Minor == 10)
                            {
                                return SystemOSEnum.WinMe;
                            }
                            else
                            {
                                return SystemOSEnum.Unknown;
                            }
                        }
                    }
            }
            return SystemOSEnum.Unknown;
        }

        /// <summary>
        /// Gets the iTunes folder path of the given folder type.
        /// </summary>
        /// <param name="foldertype">The foldertype.</param>
        /// <returns>System.String.</returns>
        public static string iTunesFolderPath(FolderType foldertype)
        {
            // Builds the answer in a StringBuilder and returns an empty string when the looked-up
            // value or folder is missing, so callers test for empty before use. Each FolderType
            // reads a different registry source, and only the MusicFolder and ProgramFolder
            // branches check that the folder exists.
            StringBuilder iTunesPath = new StringBuilder();
            if (foldertype == FolderType.MusicFolder)
            {
                string MusicFolder = OpenRegistryPath(Registry.CurrentUser,
                          @"\software\microsoft\windows\currentversion\explorer\shell folders").GetValue("Personal").ToString();
                if (!string.IsNullOrEmpty(MusicFolder))
                {
                    string aMusicFolder = MusicFolder.Replace("Documents", "Music");
                    if (Directory.Exists(aMusicFolder))
                    {
                        MusicFolder = aMusicFolder;
                        iTunesPath.Append(MusicFolder + "\\iTunes");
                    }
                    else
                    {
                        iTunesPath.Append(MusicFolder);
                        iTunesPath.Append("\\My Music\\iTunes");
                    }
                    // If the chosen folder does not exist, the builder is reset so the method
                    // returns an empty string.
                    if (!Directory.Exists(iTunesPath.ToString()))
                    {
                        iTunesPath = new StringBuilder();
                    }
                }
            }
            else if (foldertype == FolderType.ProgramFolder)
            {
                string tempPath = "";
                try
                {
                    // The default value of the open command is read. A missing key makes the
                    // subkey walk in OpenRegistryPath fail on null, which is caught here and
                    // leaves tempPath empty.
                    tempPath = (string)OpenRegistryPath(Registry.ClassesRoot,
                        @"\applications\iTunes.exe\shell\open\command").GetValue("");
                    LogMessager.WriteInfo(string.Format("iTunesFolderPath tempPath:{0}", tempPath));
                }
                catch (Exception e)
                {
                    tempPath = "";
                    LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
                if (!string.IsNullOrEmpty(tempPath))
                {
                    LogMessager.WriteInfo(string.Format("iTunesFolderPath tempPath1:{0}", tempPath));
                    // For a command such as "C:\Program Files\iTunes\iTunes.exe" "%1", removing
                    // the quotes gives C:\Program Files\iTunes\iTunes.exe %1, and cutting at the
                    // last backslash leaves C:\Program Files\iTunes.
                    tempPath=tempPath.Replace("\"","");
                    if(tempPath.Contains(@"\"))
                    {
                        tempPath = tempPath.Substring(0, tempPath.LastIndexOf(@"\"));
                        LogMessager.WriteInfo(string.Format("iTunesFolderPath tempPath2:{0}", tempPath));
                    }
                }

                // An empty tempPath fails Directory.Exists, so a failure anywhere above ends in an
                // empty result.
                if (Directory.Exists(tempPath))
                {
                    iTunesPath.Append(tempPath);
                    LogMessager.WriteInfo(string.Format("iTunesFolderPath tempPath3:{0}", tempPath));

                }
                else
                {
                    iTunesPath = new StringBuilder();
                    LogMessager.WriteInfo(string.Format("iTunesFolderPath !Directory.Exists(tempPath)", tempPath));
                }
            }
            else if (foldertype == FolderType.AppSupportFolder)
            {
                // Registry.GetValue returns null when the key is missing, and appending null to
                // the builder adds nothing, so a missing value yields an empty string; the folder
                // is not checked.
                iTunesPath.Append((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support"
                    , @"InstallDir", null));
            }
            else if (foldertype == FolderType.DeviceSupportFolder)
            {
                // The value is returned as stored, which may be a folder or a full DLL path, with
                // MobileDeviceDLL read when iTunesMobileDeviceDLL is empty, as in
                // GetDigitalSignatureDllPath.
                string tempPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared"
                    , @"iTunesMobileDeviceDLL", null);
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared"
                    , @"MobileDeviceDLL", null);
                }
                iTunesPath.Append(tempPath);
            }
            return iTunesPath.ToString();
        }

        /// <summary>
        /// Kills the air sync processes.
        /// </summary>
        public static void KillAirSyncProcess()
        {
            // Ends each running process whose image name is ATH. Kill is issued without waiting
            // for the process to exit, and because the loop sits inside the single try, an
            // exception from one process, for example access denied, leaves the remaining ones
            // running.
            try
            {
                // Process names are compared without the extension, so "ATH" is searched for.
                var pros = Process.GetProcessesByName(@"ATH");
                if (pros != null && pros.Count() > 0)
                {
                    foreach (Process pro in pros)
                    {
                        pro.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Compares the trimmed, lower-cased name, so PhoneTrans_Pro and phonetrans both map to
        /// PhoneTrans. Any other name is returned unchanged, with its original case and surrounding
        /// spaces.
        /// </summary>
        private static string MacthProjectName(string proName)
        {
            switch (proName.Trim().ToLower())
            {
                case "phonetrans":
                case "phonetrans_pro":
                    return "PhoneTrans";
                case "podtrans":
                case "podtrans_pro":
                    return "PodTrans";
            }
            return proName;
        }

        /// <summary>
        /// Opens the registry path.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="s">The s.</param>
        /// <returns>RegistryKey.</returns>
        internal static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            // Expects a path that starts with one separator, such as \software\microsoft: the
            // first character is dropped and a trailing backslash added, so the loop opens one
            // segment per pass, here software and then microsoft. Each key is opened read-only
            // from the previous one. A missing last segment returns null, and a missing earlier
            // one makes the next pass fail on null.
            s = s.Remove(0, 1) + "\\";
            while (s.IndexOf("\\") != -1)
            {
                root = root.OpenSubKey(s.Substring(0, s.IndexOf("\\")));
                s = s.Remove(0, s.IndexOf("\\") + 1);
            }
            return root;
        }

        /// <summary>
        /// Reads the export setting configuration.
        /// </summary>
        /// <param name="settingPath">The setting path.</param>
        /// <returns>Dictionary&lt;System.String, System.Object&gt;.</returns>
        public static Dictionary<string, object> ReadExportSettingConfig(string settingPath)
        {
            // Returns null for an empty path, a missing file, a read error, or a plist whose root
            // is not a Dictionary<string, object>, because the as cast then yields null; every
            // case except the last is logged.
            Dictionary<string, object> dict = null;
            if (string.IsNullOrEmpty(settingPath))
            {
                LogMessager.WriteInfo("Setting Path Is Null.");
                return null;
            }
            if (!File.Exists(settingPath))
            {
                LogMessager.WriteInfo("Setting Path Not Exist.");
                return null;
            }
            object readSettingConfig = null;
            try
            {
                readSettingConfig = PListReadWrite.readPlist(settingPath);
            }
            catch
            {
                LogMessager.WriteInfo("Read Setting Config Is Error");
                readSettingConfig = null;
            }
            if (readSettingConfig != null)
            {
                dict = readSettingConfig as Dictionary<string, object>;
            }
            return dict;
        }

        /// <summary>
        /// Sets the maximum working space.
        /// </summary>
        /// <param name="maxWorking">The maximum working.</param>
        public static void SetMaxWorkingSpace(int maxWorking)
        {
            // A maxWorking of -1 lowers the current maximum working set by one byte; any other
            // value sets the maximum to that many bytes. The minimum is then lowered by one byte.
            // The setter throws when the new maximum is below the minimum, and such errors are
            // only logged at debug level.
            Process currentProcess = null;
            try
            {
                currentProcess = Process.GetCurrentProcess();

                if (maxWorking == -1)
                {
                    currentProcess.MaxWorkingSet = currentProcess.MaxWorkingSet - 1;
                }
                else
                {
                    currentProcess.MaxWorkingSet = (IntPtr)maxWorking;
                }

                currentProcess.MinWorkingSet = currentProcess.MinWorkingSet - 1;
            }
            catch (Exception e)
            {
                LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }


        }
    }
}
