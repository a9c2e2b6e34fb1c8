/*
 * Keeps one device's conversion settings (video format, auto-size, audio format and quality) in a
 * binary plist stored in a folder under the device's control path. The constructor builds a device
 * path and a local temp path for the same file name, creating both folders. It then loads any
 * existing device file into the properties by copying it to the temp path and parsing it.
 * CreateConfigFile goes the other way: it writes the given values to the temp path, replaces the
 * device copy with that file and removes the temp file. With a null device no paths are built and
 * nothing is loaded, so the properties keep their field defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BriviTec;
using BriviTec.Plist;
using BriviTec.SysLog;
using LormeMex.Converter.MediaEntity;

namespace LormeMex.Converter.DeviceConfig
{
    public class ConfigPlist
    {
        /// <summary>
        /// The readonly name fields are set by their initializers before this body runs, so they
        /// can be used here. Each path first names a folder, which is created if absent so the file
        /// copies have somewhere to land, and is then extended to the full file path. Parsing comes
        /// last because it needs both finished paths.
        /// </summary>
        public ConfigPlist(IPod pod)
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
        public MediaFormatEnum AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }
        public bool AudioNoConvert
        {
            get { return _audioNoConvert; }
            set { _audioNoConvert = value; }
        }
        /// <summary>
        /// Defaults to true. Loading sets it to true again when the entry is absent, but leaves it
        /// unchanged when the stored value can't be converted to a bool.
        /// </summary>
        public bool AutoSize
        {
            set
            {
                _autoSize = value;
            }
            get
            {
                return _autoSize;
            }
        }
        public MediaFormatEnum MediaFormat
        {
            get
            {
                return _mediaFormat;
            }
            set
            {
                _mediaFormat = value;
            }
        }
        public bool MediaNoConvert { get => _mediaNoConvert; set => _mediaNoConvert = value; }
        public QualityTypeEnum Quality
        {
            get
            {
                return _quality;
            }
            set
            {
                _quality = value;
            }
        }
        #endregion
        #region  PrivateProperty
        private bool _audioNoConvert;
        private bool _mediaNoConvert;
        private IPod ipod;
        #endregion
        #region  PublcMethod
        /// <summary>
        /// The parameters AutoSize, AudioFormat and Quality shadow the same-named properties, so
        /// only the arguments are written and no property changes. Enum values are stored as their
        /// ToString names, which ParseConfigFile later matches by lowercase substring.
        /// </summary>
        public void CreateConfigFile(MediaFormatEnum ConvertFormat, bool AutoSize, MediaFormatEnum AudioFormat, QualityTypeEnum Quality)
        {
            Dictionary<String, Object> pList = new Dictionary<String, Object>();
            Dictionary<String, Object> Entry1 = new Dictionary<String, Object>();
            Entry1.Add("MediaFormat", ConvertFormat.ToString());
            Entry1.Add("AutoSize", AutoSize);
            Entry1.Add("AudioFormat", AudioFormat.ToString());
            Entry1.Add("Quality", Quality.ToString());
            // The settings go under one top-level key, the same key ParseConfigFile looks up.
            pList.Add("calriVioConvertConfig", Entry1);
            PListReadWrite.writeBinary(pList, configLocalPath);

            if (ipod != null)
            {
                FileInfo info = new FileInfo(configLocalPath);
                // Only a written, non-empty temp file replaces the device copy, so a failed write
                // leaves the old device file in place.
                if (info.Exists && (info.Length>0))
                {
                    // An existing device file is deleted first rather than overwritten by the
                    // copy.
                    if (ipod.FileSystem.FileExists(configDevicePath))
                    {
                        ipod.FileSystem.DeleteFile(configDevicePath);
                    }
                    ipod.FileSystem.CopyFileToDevice(configLocalPath, configDevicePath);
                    // The temp file only stages the copy, so a failure to delete it after the
                    // device copy is ignored.
                    try
                    {
                        File.Delete(configLocalPath);
                    }
                    catch { }
                }
            }
        }
        #endregion
        /// <summary>
        /// Both the device path and the local temp path use these names, so the two sides share the
        /// same folder and file name.
        /// </summary>
        private readonly String ConfigName = "calriVioConvertConfig.plist";
        private readonly String DeviceConfigPath = "calriVioConfig";
        private String configDevicePath = "";
        private String configLocalPath = "";
        private MediaFormatEnum _audioFormat = MediaFormatEnum.AAC;
        private Boolean _autoSize = true;
        private MediaFormatEnum _mediaFormat = MediaFormatEnum.MPEG4;
        private QualityTypeEnum _quality = QualityTypeEnum.HighQuality;
        /// <summary>
        /// Only called from the constructor, once both paths are set and the device is non-null.
        /// Each key present in the stored dictionary overrides the matching property. A missing key
        /// leaves the field default, except AutoSize, which is reset to true. Any exception while
        /// reading or casting the plist is swallowed, so settings assigned before the failure are
        /// kept and the rest stay at their defaults.
        /// </summary>
        private void ParseConfigFile()
        {
            Boolean configFileExsit = false;
            configFileExsit = ipod.FileSystem.FileExists(configDevicePath);
            LogMessager.WriteDebug(string.Format("convert file path is {0}, file exsit {1}", configDevicePath, configFileExsit));
            if (configFileExsit)
            {
                // The plist is parsed from a local copy, not read on the device.
                ipod.FileSystem.CopyFileFromDevice(configDevicePath, configLocalPath);
                if (File.Exists(configLocalPath))
                {
                    try
                    {
                        Dictionary<String, Object> pList = (Dictionary<String, Object>)PListReadWrite.readPlist(configLocalPath);
                        Dictionary<string, object> thisItem = null;
                        if ((pList != null) && (pList.Count > 0))
                        {


                            // A missing top-level key leaves thisItem null, so no property is
                            // changed.
                            if (pList.ContainsKey("calriVioConvertConfig"))
                            {
                                thisItem = (Dictionary<string, object>)pList["calriVioConvertConfig"];
                            }
                            if ((thisItem != null) && (thisItem.Count > 0))
                            {
                                String configValue = "";
                                if (thisItem.ContainsKey("MediaFormat"))
                                {
                                    // Values are compared lowercased and by substring. For
                                    // example, a stored "H264" becomes "h264", fails the mpeg4
                                    // test and selects H264. Text that matches none of the tests
                                    // falls back to MPEG4.
                                    configValue = thisItem["MediaFormat"].ToString().ToLower();
                                    LogMessager.WriteDebug(String.Format("Config'MediaFormat is {0}", configValue));
                                    if (configValue.Contains("mpeg4"))
                                    {
                                        this.MediaFormat = MediaFormatEnum.MPEG4;
                                    }
                                    else if (configValue.Contains("h264"))
                                    {
                                        this.MediaFormat = MediaFormatEnum.H264;
                                    }
                                    else if (configValue.Contains("nomediaconvert"))
                                    {
                                        this.MediaFormat = MediaFormatEnum.noMediaConvert;
                                    }
                                    else
                                    {
                                        this.MediaFormat = MediaFormatEnum.MPEG4;
                                    }
                                }
                                if (thisItem.ContainsKey("AutoSize"))
                                {
                                    try
                                    {
                                        this.AutoSize = Convert.ToBoolean(thisItem["AutoSize"]);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    this.AutoSize = true;
                                }
                                // The tests run in order and the first substring match wins. "AAC"
                                // becomes "aac" and selects AAC, while a value containing "mp" but
                                // not "aac" selects MP before the noaudiaconvert test is reached.
                                // Unmatched text falls back to AAC.
                                if (thisItem.ContainsKey("AudioFormat"))
                                {
                                    configValue = thisItem["AudioFormat"].ToString().ToLower();
                                    LogMessager.WriteDebug(String.Format("Config'AudioFormat is {0}", configValue));
                                    if (configValue.Contains("aac"))
                                    {
                                        this.AudioFormat = MediaFormatEnum.AAC;
                                    }
                                    else if (configValue.Contains("mp"))
                                    {
                                        this.AudioFormat = MediaFormatEnum.MP;
                                    }
                                    else if (configValue.Contains("noaudiaconvert"))
                                    {
                                        this.AudioFormat = MediaFormatEnum.noAudiaConvert;
                                    }
                                    else
                                    {
                                        this.AudioFormat = MediaFormatEnum.AAC;
                                    }
                                }
                                // Unmatched text falls back to HighQuality, which is the same as
                                // the field default.
                                if (thisItem.ContainsKey("Quality"))
                                {
                                    configValue = thisItem["Quality"].ToString().ToLower();
                                    LogMessager.WriteDebug(String.Format("Config'Quality is {0}", configValue));
                                    if (configValue.Contains("highquality"))
                                    {
                                        this.Quality = QualityTypeEnum.HighQuality;
                                    }
                                    else if (configValue.Contains("lowquality"))
                                    {
                                        this.Quality = QualityTypeEnum.LowQuality;
                                    }
                                    else
                                    {
                                        this.Quality = QualityTypeEnum.HighQuality;
                                    }
                                }

                            }
                        }

                    }
                    catch
                    { }
                }
                else
                {
                    // Reached when the device reported the file but no local copy exists after the
                    // copy step; the properties then keep their defaults.
                    LogMessager.WriteDebug(String.Format("local catch file {0} exsit state is {1}", configLocalPath, false));
                }
            }
        }
    }
}
