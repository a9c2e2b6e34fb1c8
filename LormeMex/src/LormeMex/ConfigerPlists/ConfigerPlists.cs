/*
 * Keeps two small sets of settings in property-list files on the device passed in as an IPod: one
 * for app export, import, upgrade and downgrade choices, and one for Wi-Fi switching flags. Each
 * class builds a device path under the device's control directory and a matching local temp path,
 * creating both folders. At construction it copies any existing device file to the temp path and
 * parses it into its properties. CreateConfigFile goes the other way: it writes a fresh dictionary
 * to the temp path, replaces the device file with it and removes the temp copy. In both files the
 * values sit under one root key, which reading and writing must agree on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BriviTec.Plist;

namespace LormeMex.ConfigerPlists
{
    /// <summary>
    /// Properties start from the field defaults and are replaced only by values found in a readable
    /// device file. Callers persist choices by passing them to CreateConfigFile, which takes its
    /// own arguments and neither reads nor updates these properties.
    /// </summary>
    public class AppConfigPlist
    {
        /// <summary>
        /// The three export-type fields have no initializer, so without a device file they hold the
        /// enum's default value. A file that exists but lacks one of the keys sets that property to
        /// All instead.
        /// </summary>
        private IPhoneConnector.ArchiveTypeEnum _appExportToDeviceType;
        private IPhoneConnector.ArchiveTypeEnum _appExportToiTunesType;
        private IPhoneConnector.ArchiveTypeEnum _appExportToPCType;
        /// <summary>
        /// These defaults (false, true, true) are the same values ParseConfigFile assigns when the
        /// matching key is missing.
        /// </summary>
        private bool _isAppDowngrade = false;
        private bool _isAppImportJustData = true;
        private bool _isAppUpgrade = true;
        /// <summary>
        /// Both paths stay empty unless the constructor receives a non-null pod.
        /// </summary>
        private string configDevicePath = "";
        private string configLocalPath = "";
        private readonly string ConfigName = "VelraLixAppConfig.plist";
        private readonly string DeviceConfigPath = "VelraLixConfig";
        private IPod ipod = null;

        /// <summary>
        /// With a null pod nothing is created or read, and every property keeps its field default.
        /// Otherwise each path is built in two steps: first the folder is combined so it can be
        /// created, then the file name is appended. Parsing runs last because it needs both
        /// finished paths.
        /// </summary>
        public AppConfigPlist(IPod pod)
        {
            this.ipod = pod;
            if (this.ipod != null)
            {
                // The device folder has to exist before CreateConfigFile copies the file into it.
                this.configDevicePath = Path.Combine(this.ipod.FileSystem.IPodControlPath, this.DeviceConfigPath);
                if (!this.ipod.FileSystem.DirectoryExists(this.configDevicePath))
                {
                    this.ipod.FileSystem.CreateDirectory(this.configDevicePath);
                }
                this.configDevicePath = Path.Combine(this.configDevicePath, this.ConfigName);
                this.configLocalPath = Path.Combine(this.ipod.Session.TempFilesPath, this.DeviceConfigPath);
                if (!Directory.Exists(this.configLocalPath))
                {
                    Directory.CreateDirectory(this.configLocalPath);
                }
                this.configLocalPath = Path.Combine(this.configLocalPath, this.ConfigName);
                this.ParseConfigFile();
            }
        }

        /// <summary>
        /// Values are stored as their ToString text, so an enum member is written by name
        /// (ArchiveTypeEnum.All becomes "All") and a bool as "True" or "False". ParseConfigFile
        /// matches that text case-insensitively.
        /// </summary>
        public void CreateConfigFile(IPhoneConnector.ArchiveTypeEnum ExportToiTunesType, IPhoneConnector.ArchiveTypeEnum ExportToPCType, IPhoneConnector.ArchiveTypeEnum ExportToDeviceType, bool IsImportJustData, bool IsUpgrade, bool IsDowngrade)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
            dictionary2.Add("AppExportToiTunesType", ExportToiTunesType.ToString());
            dictionary2.Add("AppExportToPCType", ExportToPCType.ToString());
            dictionary2.Add("AppExportToDeviceType", ExportToDeviceType.ToString());
            dictionary2.Add("IsAppImportJustData", IsImportJustData.ToString());
            dictionary2.Add("IsAppUpgrade", IsUpgrade.ToString());
            dictionary2.Add("IsAppDowngrade", IsDowngrade.ToString());
            // The settings are nested one level down under this single root key, the same key
            // ParseConfigFile looks up.
            dictionary.Add("calriVioAppConfig", dictionary2);
            // The file is written locally first and reaches the device only if this write produced
            // a non-empty file.
            PListReadWrite.writeBinary(dictionary, this.configLocalPath);
            if (this.ipod != null)
            {
                FileInfo info = new FileInfo(this.configLocalPath);
                // A missing or zero-length local file leaves the device copy untouched rather than
                // replacing it with nothing.
                if (info.Exists && (info.Length > 0L))
                {
                    // Any existing device file is deleted first, so the copy does not run into a
                    // file already at that path.
                    if (this.ipod.FileSystem.FileExists(this.configDevicePath))
                    {
                        this.ipod.FileSystem.DeleteFile(this.configDevicePath);
                    }
                    this.ipod.FileSystem.CopyFileToDevice(this.configLocalPath, this.configDevicePath);
                    // A failure to remove the temp copy is ignored, because by this point the
                    // settings are already on the device.
                    try
                    {
                        File.Delete(this.configLocalPath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Needs the non-null pod and the paths set by the constructor. If there is no device file,
        /// nothing changes. The copy from the device sits outside the try, so its exceptions reach
        /// the constructor. Any error while reading, casting or converting the plist is swallowed.
        /// That can leave the properties assigned before the error with their new values and the
        /// rest as they were.
        /// </summary>
        private void ParseConfigFile()
        {
            if (this.ipod.FileSystem.FileExists(this.configDevicePath))
            {
                this.ipod.FileSystem.CopyFileFromDevice(this.configDevicePath, this.configLocalPath);
                try
                {
                    Dictionary<string, object> dictionary = (Dictionary<string, object>) PListReadWrite.readPlist(this.configLocalPath);
                    Dictionary<string, object> dictionary2 = null;
                    // An empty root, or one without the expected key, leaves every property
                    // untouched. A root that is not a dictionary throws on the cast and is caught
                    // below, with the same result.
                    if ((dictionary != null) && (dictionary.Count > 0))
                    {
                        if (dictionary.ContainsKey("calriVioAppConfig"))
                        {
                            dictionary2 = (Dictionary<string, object>) dictionary["calriVioAppConfig"];
                        }
                        if ((dictionary2 != null) && (dictionary2.Count > 0))
                        {
                            // One variable is reused for all three export keys, and each key
                            // overwrites it before use.
                            string str = "";
                            if (dictionary2.ContainsKey("AppExportToiTunesType"))
                            {
                                // Matching is by substring on lowercased text, checked in order:
                                // text containing "all" gives All, then text containing
                                // "applicationonly" gives ApplicationOnly, and anything else,
                                // including empty or unknown text, gives DocumentsOnly. For
                                // example, "ApplicationOnly" lowercases to "applicationonly",
                                // which contains no "all", so the second branch picks
                                // ApplicationOnly.
                                str = dictionary2["AppExportToiTunesType"].ToString().ToLower();
                                if (str.Contains("all"))
                                {
                                    this.AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                                }
                                else if (str.Contains("applicationonly"))
                                {
                                    this.AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                }
                                else
                                {
                                    this.AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                }
                            }
                            else
                            {
                                // A missing key falls back to All, not to the field's
                                // uninitialized enum value.
                                this.AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                            }
                            if (dictionary2.ContainsKey("AppExportToPCType"))
                            {
                                // Same ordered substring matching as the iTunes key above, with
                                // the same DocumentsOnly result for unrecognized text.
                                str = dictionary2["AppExportToPCType"].ToString().ToLower();
                                if (str.Contains("all"))
                                {
                                    this.AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                                }
                                else if (str.Contains("applicationonly"))
                                {
                                    this.AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                }
                                else
                                {
                                    this.AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                }
                            }
                            else
                            {
                                this.AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                            }
                            if (dictionary2.ContainsKey("AppExportToDeviceType"))
                            {
                                // Same ordered substring matching again; the three export keys are
                                // read independently, so one missing key does not affect the
                                // others.
                                str = dictionary2["AppExportToDeviceType"].ToString().ToLower();
                                if (str.Contains("all"))
                                {
                                    this.AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                                }
                                else if (str.Contains("applicationonly"))
                                {
                                    this.AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                }
                                else
                                {
                                    this.AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                }
                            }
                            else
                            {
                                this.AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                            }
                            if (dictionary2.ContainsKey("IsAppImportJustData"))
                            {
                                // Any text containing "true" after lowercasing counts as true, so
                                // the "True" written by CreateConfigFile reads back as true; any
                                // other text, such as "False" or "", reads as false.
                                if (dictionary2["IsAppImportJustData"].ToString().ToLower().Contains("true"))
                                {
                                    this.IsAppImportJustData = true;
                                }
                                else
                                {
                                    this.IsAppImportJustData = false;
                                }
                            }
                            else
                            {
                                // Missing keys restore the same values the fields start with, so a
                                // partial file behaves like defaults for the absent entries.
                                this.IsAppImportJustData = true;
                            }
                            if (dictionary2.ContainsKey("IsAppUpgrade"))
                            {
                                if (dictionary2["IsAppUpgrade"].ToString().ToLower().Contains("true"))
                                {
                                    this.IsAppUpgrade = true;
                                }
                                else
                                {
                                    this.IsAppUpgrade = false;
                                }
                            }
                            else
                            {
                                this.IsAppUpgrade = true;
                            }
                            if (dictionary2.ContainsKey("IsAppDowngrade"))
                            {
                                if (dictionary2["IsAppDowngrade"].ToString().ToLower().Contains("true"))
                                {
                                    this.IsAppDowngrade = true;
                                }
                                else
                                {
                                    this.IsAppDowngrade = false;
                                }
                            }
                            else
                            {
                                this.IsAppDowngrade = false;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Plain accessors over the fields; setting one changes only this object, and the device
        /// file stays as it was until CreateConfigFile is called with explicit values.
        /// </summary>
        public IPhoneConnector.ArchiveTypeEnum AppExportToDeviceType
        {
            get
            {
                return this._appExportToDeviceType;
            }
            set
            {
                this._appExportToDeviceType = value;
            }
        }

        public IPhoneConnector.ArchiveTypeEnum AppExportToiTunesType
        {
            get
            {
                return this._appExportToiTunesType;
            }
            set
            {
                this._appExportToiTunesType = value;
            }
        }

        public IPhoneConnector.ArchiveTypeEnum AppExportToPCType
        {
            get
            {
                return this._appExportToPCType;
            }
            set
            {
                this._appExportToPCType = value;
            }
        }

        public bool IsAppDowngrade
        {
            get
            {
                return this._isAppDowngrade;
            }
            set
            {
                this._isAppDowngrade = value;
            }
        }

        public bool IsAppImportJustData
        {
            get
            {
                return this._isAppImportJustData;
            }
            set
            {
                this._isAppImportJustData = value;
            }
        }

        public bool IsAppUpgrade
        {
            get
            {
                return this._isAppUpgrade;
            }
            set
            {
                this._isAppUpgrade = value;
            }
        }
    }

    /// <summary>
    /// Follows the same construct-then-parse and write-then-copy flow as AppConfigPlist, but in its
    /// own device folder and file name. Unlike AppConfigPlist, it stores bool values rather than
    /// text.
    /// </summary>
    public class WifiConfigPlist
    {
        /// <summary>
        /// All three flags start false, and false is also what any missing or unconvertible value
        /// becomes after parsing.
        /// </summary>
        private bool _enableSwitchUSBToWifi = false;
        private bool _enableSwitchWifiToUSB = false;
        private bool _enableWifi = false;
        private string configDevicePath = "";
        private string configLocalPath = "";
        private readonly string ConfigName = "calriVioWifiConfig.plist";
        private readonly string DeviceConfigPath = "calriVioConfig";
        private IPod ipod = null;

        public WifiConfigPlist(IPod pod)
        {
            this.ipod = pod;
            // With a null pod the paths stay empty, no folders are made and ParseConfigFile is
            // skipped, so the flags remain false.
            if (this.ipod != null)
            {
                this.configDevicePath = Path.Combine(this.ipod.FileSystem.IPodControlPath, this.DeviceConfigPath);
                if (!this.ipod.FileSystem.DirectoryExists(this.configDevicePath))
                {
                    this.ipod.FileSystem.CreateDirectory(this.configDevicePath);
                }
                this.configDevicePath = Path.Combine(this.configDevicePath, this.ConfigName);
                this.configLocalPath = Path.Combine(this.ipod.Session.TempFilesPath, this.DeviceConfigPath);
                if (!Directory.Exists(this.configLocalPath))
                {
                    Directory.CreateDirectory(this.configLocalPath);
                }
                this.configLocalPath = Path.Combine(this.configLocalPath, this.ConfigName);
                this.ParseConfigFile();
            }
        }

        /// <summary>
        /// Values are added as bool objects rather than strings, so ParseConfigFile can convert
        /// them directly with Convert.ToBoolean. The properties of this object are not changed by
        /// this call.
        /// </summary>
        public void CreateConfigFile(bool enableWifi, bool switchUSBToWifi, bool switchWifiToUSB)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
            dictionary2.Add("EnableWifi", enableWifi);
            dictionary2.Add("SwitchUSBToWifi", switchUSBToWifi);
            dictionary2.Add("SwitchWifiToUSB", switchWifiToUSB);
            // The root key must match the one ParseConfigFile checks, or a written file would read
            // back as all false.
            dictionary.Add("calriVioWifiConfig", dictionary2);
            PListReadWrite.writeBinary(dictionary, this.configLocalPath);
            if (this.ipod != null)
            {
                FileInfo info = new FileInfo(this.configLocalPath);
                // Same guard as the app settings: only a non-empty local file replaces the device
                // copy, and the temp copy is then removed with failures ignored.
                if (info.Exists && (info.Length > 0L))
                {
                    if (this.ipod.FileSystem.FileExists(this.configDevicePath))
                    {
                        this.ipod.FileSystem.DeleteFile(this.configDevicePath);
                    }
                    this.ipod.FileSystem.CopyFileToDevice(this.configLocalPath, this.configDevicePath);
                    try
                    {
                        File.Delete(this.configLocalPath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the app-settings parser, with the device copy outside the try. Here each
        /// flag also has its own try, so one bad entry sets just that flag to false while the
        /// others still load. The outer catch covers reading the file and casting the root.
        /// </summary>
        private void ParseConfigFile()
        {
            if (this.ipod.FileSystem.FileExists(this.configDevicePath))
            {
                this.ipod.FileSystem.CopyFileFromDevice(this.configDevicePath, this.configLocalPath);
                try
                {
                    Dictionary<string, object> dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(this.configLocalPath);
                    Dictionary<string, object> dictionary2 = null;
                    if ((dictionary != null) && (dictionary.Count > 0))
                    {
                        if (dictionary.ContainsKey("calriVioWifiConfig"))
                        {
                            dictionary2 = (Dictionary<string, object>)dictionary["calriVioWifiConfig"];
                        }
                        if ((dictionary2 != null) && (dictionary2.Count > 0))
                        {
                            if (dictionary2.ContainsKey("EnableWifi"))
                            {
                                try
                                {
                                    // Convert.ToBoolean takes a bool as is and accepts the text
                                    // "true" or "false" in any case. Other text, such as "1",
                                    // throws a FormatException, which the catch turns into false.
                                    this.EnableWifi = Convert.ToBoolean(dictionary2["EnableWifi"]);
                                }
                                catch
                                {
                                    this.EnableWifi = false;
                                }
                            }
                            else
                            {
                                this.EnableWifi = false;
                            }
                            // Read separately from EnableWifi, so this flag can be true while
                            // EnableWifi is false; nothing here ties the three flags together.
                            if (dictionary2.ContainsKey("SwitchUSBToWifi"))
                            {
                                try
                                {
                                    this.EnableSwitchUSBToWifi = Convert.ToBoolean(dictionary2["SwitchUSBToWifi"]);
                                }
                                catch
                                {
                                    this.EnableSwitchUSBToWifi = false;
                                }
                            }
                            else
                            {
                                this.EnableSwitchUSBToWifi = false;
                            }
                            if (dictionary2.ContainsKey("SwitchWifiToUSB"))
                            {
                                try
                                {
                                    this.EnableSwitchWifiToUSB = Convert.ToBoolean(dictionary2["SwitchWifiToUSB"]);
                                }
                                catch
                                {
                                    this.EnableSwitchWifiToUSB = false;
                                }
                            }
                            else
                            {
                                this.EnableSwitchWifiToUSB = false;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Setters change memory only, and persisting a change means calling CreateConfigFile with
        /// all three values.
        /// </summary>
        public bool EnableSwitchUSBToWifi
        {
            get
            {
                return this._enableSwitchUSBToWifi;
            }
            set
            {
                this._enableSwitchUSBToWifi = value;
            }
        }

        public bool EnableSwitchWifiToUSB
        {
            get
            {
                return this._enableSwitchWifiToUSB;
            }
            set
            {
                this._enableSwitchWifiToUSB = value;
            }
        }

        public bool EnableWifi
        {
            get
            {
                return this._enableWifi;
            }
            set
            {
                this._enableWifi = value;
            }
        }
    }
}
