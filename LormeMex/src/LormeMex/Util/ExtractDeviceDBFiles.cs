/*
 * Copies one kind of SQLite database (main file plus its -shm and -wal companions) from an iOS
 * device's file system into a local temp folder for that device. The constructor prepares the
 * folder; StartExtract fills the device path list with GetDBFilePath, checks that the main file
 * exists on the device, copies the set and publishes the local path of the main file as
 * NativeDbPath. For media-library extraction it also records the main file's presence in static
 * state shared by all instances and hands the local path to the device object. If an older local
 * copy can't be deleted, copying moves to a numbered subfolder.
 */
using System.Collections.Generic;
using System.Linq;
using BriviTec.SysLog;

using System.IO;
using System;
using System.Security.Cryptography;
using Mono.Data.Sqlite;
using LormeMex.Transfer;

namespace LormeMex.Util
{
    /// <summary>
    /// One instance handles one device and one ExtractType; call StartExtract to run the copy, then
    /// read NativeDbPath.
    /// </summary>
    public class ExtractDeviceDBFiles
    {
        private IPod _ipod;
        private string _deviceName = "";
        private ExtractType _extractType = ExtractType.MediaLibrary;
        /// <summary>
        /// Static, so the result for every device seen so far is kept across instances, keyed by
        /// serial number; only media-library runs write to it.
        /// </summary>
        private static Dictionary<string, bool> _isDeviceMediaLibraryExist = new Dictionary<string, bool>();
        /// <summary>
        /// Also static: it holds the outcome of the most recent media-library run only, whichever
        /// device that was.
        /// </summary>
        private static bool _isMediaLibraryExist = true;

        public static bool IsMediaLibraryExist
        {
            get { return ExtractDeviceDBFiles._isMediaLibraryExist; }
            set { ExtractDeviceDBFiles._isMediaLibraryExist = value; }
        }
        public static Dictionary<string, bool> IsDeviceMediaLibraryExist
        {
            get { return ExtractDeviceDBFiles._isDeviceMediaLibraryExist; }
            set { ExtractDeviceDBFiles._isDeviceMediaLibraryExist = value; }
        }
        private string _tempFolder = "";
        /// <summary>
        /// Maps each device-side path to its local copy path; values stay empty until
        /// CopyFilesToTempFolder replaces the map.
        /// </summary>
        private Dictionary<string, string> DBPaths = new Dictionary<string, string>();
        /// <summary>
        /// Local path of the copied main database, or empty when the copy is missing or zero bytes;
        /// it stays unset if the main file is absent on the device.
        /// </summary>
        public string NativeDbPath
        {
            get;
            set;
        }
        public ExtractDeviceDBFiles(IPod ipod, ExtractType extractType)
        {
            this._ipod = ipod;            
            this._extractType = extractType;
            // The temp folder is built from the device's session and serial number, so the device
            // object must be non-null here.
            CreateLocalTempFolder();
        }
        /// <summary>
        /// 原数据库路径：temp/DataBase/deviceKey/file1,file2
        /// </summary>
        public void StartExtract()
        {
            if (_ipod == null)
            {
                _ipod.MediaDBPath = null;
                return;
            }
            // For ExtractType.iTunesCDB no paths are added, so the count check below skips all
            // work.
            GetDBFilePath();
            if (DBPaths != null && DBPaths.Count > 0)
            {
                //判断device是否存在数据库文件
                _deviceName = _ipod.DeviceInfo.DeviceName;
                // Relies on the main database file, added first in GetDBFilePath, being the first
                // key; only its existence is checked, not the -shm or -wal files.
                string MediaLibraryPath = DBPaths.Keys.ToList().First<string>();
                if (!CheckDeviceDBFile(MediaLibraryPath))
                {
                    if (_extractType == ExtractType.MediaLibrary)
                    {
                        BriviTec.SysLog.LogMessager.WriteInfo("Device Name:" + _deviceName + ", MediaLibrary.sqlitedb not exist");
                        IsMediaLibraryExist = false;
                        // Adding or overwriting keeps one entry per serial number, so repeated
                        // runs for the same device update rather than duplicate.
                        if (!IsDeviceMediaLibraryExist.ContainsKey(_ipod.DeviceInfo.SerialNumber))
                        {
                            IsDeviceMediaLibraryExist.Add(_ipod.DeviceInfo.SerialNumber, false);
                        }
                        else
                        {
                            IsDeviceMediaLibraryExist[_ipod.DeviceInfo.SerialNumber] = false;
                        }
                    }
                }
                else
                {                   
                    if (_extractType == ExtractType.MediaLibrary)
                    {
                        IsMediaLibraryExist = true;
                        if (!IsDeviceMediaLibraryExist.ContainsKey(_ipod.DeviceInfo.SerialNumber))
                        {
                            IsDeviceMediaLibraryExist.Add(_ipod.DeviceInfo.SerialNumber, true);
                        }
                        else
                        {                            
                            IsDeviceMediaLibraryExist[_ipod.DeviceInfo.SerialNumber] = true;
                        }
                    }
                    // Copying replaces DBPaths, so the local paths read below exist only after
                    // this call.
                    CopyFilesToTempFolder(_tempFolder);

                    //获取本地数据库文件路径
                    if (DBPaths.Values != null)
                    {
                        List<string> DBPathList = DBPaths.Values.ToList();
                        if (DBPathList != null && DBPathList.Count > 0)
                        {
                            NativeDbPath = DBPathList.First();
                            System.IO.FileInfo fi = new System.IO.FileInfo(NativeDbPath);
                            // A failed or partial copy leaves no file or an empty one;
                            // NativeDbPath is then cleared so callers don't open it.
                            if (!fi.Exists || fi.Length == 0)
                            {
                                NativeDbPath = "";
                            }
                        }
                    }
                    
                    if (_extractType == ExtractType.MediaLibrary)
                    {
                        _ipod.MediaDBPath = NativeDbPath;
                    }
                }
            }
        }

        #region 私有方法
        private bool CheckDeviceDBFile(string Path)
        {
            return this._ipod.FileSystem.FileExists(Path);
        }
        /// <summary>
        /// 复制数据库文件到临时目录
        /// </summary>
        private void CopyFilesToTempFolder(string folderPath)
        {
            // First pass: every target file name in the folder must be free; one failed delete
            // stops the pass and sends the whole set to a subfolder instead.
            bool IsDelete = true;
            Dictionary<string, string> tmp_DBPaths = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> pair in DBPaths)
            {
                string DBName = Path.GetFileName(pair.Key);
                string NewFilePath = Path.Combine(folderPath, DBName);
                IsDelete = DeleteTempFile(NewFilePath);
                if (!IsDelete)
                {
                    break;
                }
                if (DBPaths.ContainsKey(pair.Key))
                {
                    tmp_DBPaths.Add(pair.Key, NewFilePath);
                }        
            }
            if (IsDelete)
            {
                // The new map pairs each device path with its local target, e.g.
                // "/PhotoData/Photos.sqlite" to folderPath\Photos.sqlite.
                DBPaths = tmp_DBPaths;
                try
                {
                    foreach (KeyValuePair<string, string> pair in DBPaths)
                    {
                        // The -shm and -wal files may not exist on the device; missing ones are
                        // simply not copied.
                        if (_ipod.FileSystem.FileExists(pair.Key))
                        {
                            _ipod.FileSystem.CopyFileFromDevice(pair.Key, pair.Value);
                        }
                    }          
                }
                catch (System.IO.IOException)
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("copy mediaLibrary to temp folder fail");
                }
                
            }
            else
            {
                // The numbered subfolder is created if needed and the method recurses into it,
                // repeating the delete check there.
                string FilePath = Path.Combine(folderPath, GetChildeFolder(folderPath).ToString());
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }
                CopyFilesToTempFolder(FilePath);

                
            }
 
        }

        /// <summary>
        /// 生成本地临时文件目录
        /// </summary>
        /// <returns></returns>
        private void CreateLocalTempFolder()
        {
            // Resulting layout: TempFilesPath\DataBase\serialNumber, created once if missing.
            _tempFolder = _ipod.Session.TempFilesPath;
            _tempFolder = Path.Combine(_tempFolder, "DataBase");
            _tempFolder = Path.Combine(_tempFolder, _ipod.DeviceInfo.SerialNumber);
            if (!Directory.Exists(_tempFolder))
            {
                Directory.CreateDirectory(_tempFolder);
            }
        }
        /// <summary>
        /// 删除临时文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool DeleteTempFile(string path)
        {
            bool result = true;
            // A file that isn't there counts as deleted; false comes only from an exception during
            // File.Delete.
            if (!File.Exists(path))
            {
                return result;
            }
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Picks a name for a new subfolder: 1 when none exists, otherwise the greatest entry from
        /// Directory.GetDirectories parsed as a number plus one.
        /// </summary>
        private long GetChildeFolder(string folderPath)
        {
            string[] dirs = Directory.GetDirectories(folderPath);
            if (dirs == null || dirs.Count<string>() == 0)
            {
                return 1;
            }
            string maxFolder = dirs.Max<string>();
            try
            {
                return long.Parse(maxFolder) + 1;
            }
            catch (Exception)
            {
                // If that entry doesn't parse as a long, a timestamp number in yyyyMMddHHmmss form
                // is used instead, e.g. 20240101120000 for noon.
                return long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
            } 

        }
        public void GetDBFilePath()
        {
            // Clearing makes the method safe to call again without duplicate-key exceptions from
            // Add.
            if (DBPaths.Count > 0)
            {
                DBPaths.Clear();
            }
            switch (_extractType)
            {
                case ExtractType.MediaLibrary:                   
                    // Values start empty; CopyFilesToTempFolder fills in local paths. The main
                    // file must stay first, since StartExtract reads the first key.
                    DBPaths.Add("/iTunes_Control/iTunes/MediaLibrary.sqlitedb", "");
                    DBPaths.Add("/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm", "");
                    DBPaths.Add("/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal", "");
                    break;
                case ExtractType.PhotoData:
                    DBPaths.Add("/PhotoData/Photos.sqlite", "");
                    DBPaths.Add("/PhotoData/Photos.sqlite-shm", "");
                    DBPaths.Add("/PhotoData/Photos.sqlite-wal", "");
                    break;              
                case ExtractType.Books:
                    DBPaths.Add("/Books/Sync/Database/OutstandingAssets_4.sqlite", "");
                    DBPaths.Add("/Books/Sync/Database/OutstandingAssets_4.sqlite-shm", "");
                    DBPaths.Add("/Books/Sync/Database/OutstandingAssets_4.sqlite-wal", "");
                    break;
                // No files are listed for this type, so StartExtract neither checks nor copies
                // anything.
                case ExtractType.iTunesCDB:  
                    break; 
                default:
                    break;
            }
        }
        #endregion
    }
}
