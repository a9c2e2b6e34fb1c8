/*
 * Keeps a device's ringtone conversion settings (start second, clip length and skip flag) in a
 * binary plist, in the same device folder as the other conversion config. The constructor builds
 * the device and temp paths, creating the folders, and then loads any existing device file into
 * the properties. CreateConfigFile writes the given values to the temp path and replaces the
 * device copy with that file. With a null device nothing is loaded, and the properties keep their
 * field defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BriviTec;
using BriviTec.Plist;

namespace LormeMex.Converter.DeviceConfig
{
    public class RingtoneConfigPlist
    {
        /// <summary>
        /// Path setup matches ConfigPlist. Each folder is created first if missing, then the file
        /// name is appended. ParseConfigFile needs both finished paths, so it is called last.
        /// </summary>
        public RingtoneConfigPlist(IPod pod)
        {
            ipod = pod;
            if (ipod != null)
            {
                configDevicePath = Path.Combine(ipod.FileSystem.IPodControlPath, DeviceConfigPath);
                if (!ipod.FileSystem.DirectoryExists(configDevicePath))
                {
                    ipod.FileSystem.CreateDirectory(configDevicePath);
                }
                configDevicePath = Path.Combine(configDevicePath, ConfigName);

                configLocalPath = Path.Combine(ipod.Session.TempFilesPath, DeviceConfigPath);
                if (!Directory.Exists(configLocalPath))
                {
                    Directory.CreateDirectory(configLocalPath);
                }
                configLocalPath = Path.Combine(configLocalPath, ConfigName);
                ParseConfigFile();
            }
        }
        #region  PublicProperty
        /// <summary>
        /// Defaults to false. Loading sets it to false when the entry is absent, but leaves it
        /// unchanged when the stored value can't be converted.
        /// </summary>
        public Boolean AllSkip
        {
            get { return _allSkip; }
            set { _allSkip = value; }
        }
        public RingtoneSizeEnum ConvertSize
        {
            get { return _convertSize; }
            set { _convertSize = value; }
        }
        /// <summary>
        /// Starts at 0 and is only changed on load when StartTime converts to a double.
        /// </summary>
        public double StartSecond
        {
            get { return _startSecond; }
            set { _startSecond = value; }
        }
        #endregion
        #region  Private Property
        private Boolean _allSkip;
        private RingtoneSizeEnum _convertSize = RingtoneSizeEnum.Sec40;
        private double _startSecond = 0;
        private IPod ipod;
        #endregion
        #region  PublicMethod
        /// <summary>
        /// Only the arguments are written, and no property is updated by this call. Size is stored
        /// as its enum name, which ParseConfigFile matches by lowercase substring.
        /// </summary>
        public void CreateConfigFile(Double StartSec, RingtoneSizeEnum Size, Boolean KeepSkip)
        {
            Dictionary<String, Object> pList = new Dictionary<String, Object>();
            Dictionary<String, Object> Entry1 = new Dictionary<String, Object>();
            Entry1.Add("StartTime", StartSec);
            Entry1.Add("RingtoneSize", Size.ToString());
            Entry1.Add("AllSkip", KeepSkip);
            pList.Add("RingtoneConvertConfig", Entry1);
            PListReadWrite.writeBinary(pList, configLocalPath);

            if (ipod != null)
            {
                FileInfo info = new FileInfo(configLocalPath);
                // The device file is replaced only when a non-empty temp file was written. The
                // temp copy is then removed, and any delete error is ignored.
                if (info.Exists && (info.Length > 0))
                {
                    if (ipod.FileSystem.FileExists(configDevicePath))
                    {
                        ipod.FileSystem.DeleteFile(configDevicePath);
                    }
                    ipod.FileSystem.CopyFileToDevice(configLocalPath, configDevicePath);
                    try
                    {
                        File.Delete(configLocalPath);
                    }
                    catch { }
                }
            }
        }
        #endregion
        private readonly String ConfigName = "RingtoneConvertConfig.plist";
        /// <summary>
        /// This is the same folder name ConfigPlist uses, so both plists share one device folder
        /// and one temp folder.
        /// </summary>
        private readonly String DeviceConfigPath = "calriVioConfig";
        private String configDevicePath = "";
        private String configLocalPath = "";
        /// <summary>
        /// Each present key overrides its property. Any exception from reading the local copy or
        /// from the casts is swallowed, leaving the properties as they stood at that point.
        /// </summary>
        private void ParseConfigFile()
        {
            if (ipod.FileSystem.FileExists(configDevicePath))
            {
                ipod.FileSystem.CopyFileFromDevice(configDevicePath, configLocalPath);
                try
                {
                    Dictionary<String, Object> pList = (Dictionary<String, Object>)PListReadWrite.readPlist(configLocalPath);
                    Dictionary<string, object> thisItem = null;
                    if ((pList != null) && (pList.Count > 0))
                    {


                        if (pList.ContainsKey("RingtoneConvertConfig"))
                        {
                            thisItem = (Dictionary<string, object>)pList["RingtoneConvertConfig"];
                        }
                        if ((thisItem != null) && (thisItem.Count > 0))
                        {
                            String configValue = "";
                            if (thisItem.ContainsKey("StartTime"))
                            {
                                try
                                {
                                    this.StartSecond = Convert.ToDouble(thisItem["StartTime"]);
                                }
                                catch
                                {
                                }
                            }
                            if (thisItem.ContainsKey("RingtoneSize"))
                            {
                                configValue = thisItem["RingtoneSize"].ToString().ToLower();
                                // The lowercased value is tested by substring in order. A stored
                                // "Sec25" becomes "sec25" and selects Sec25. Unmatched text gives
                                // Sec40, as a missing key does.
                                if (configValue.Contains("sec40"))
                                {
                                    this.ConvertSize = RingtoneSizeEnum.Sec40;
                                }
                                else if (configValue.Contains("sec25"))
                                {
                                    this.ConvertSize = RingtoneSizeEnum.Sec25;
                                }
                                else if (configValue.Contains("secrest"))
                                {
                                    this.ConvertSize = RingtoneSizeEnum.SecRest;
                                }
                                else
                                {
                                    this.ConvertSize = RingtoneSizeEnum.Sec40;
                                }
                            }
                            else
                            {
                                this.ConvertSize = RingtoneSizeEnum.Sec40;
                            }
                            // A convertible value is assigned and the method returns. An
                            // unconvertible value also returns without touching the property, so
                            // the reset to false below runs only when the key is absent.
                            if (thisItem.ContainsKey("AllSkip"))
                            {
                                try
                                {
                                    this.AllSkip = Convert.ToBoolean(thisItem["AllSkip"]);
                                    return;
                                }
                                catch
                                {
                                    return;
                                }
                            }
                            this.AllSkip = false;
                        }
                    }

                }
                catch
                { }
            }
        }
    }
}
