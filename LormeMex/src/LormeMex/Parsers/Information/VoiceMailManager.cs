/*
 * Reads voicemail rows from a device's voicemail SQLite database and matches each row to its .amr
 * audio file. GetVoicemail first fetches the database by one of two routes. Read type 0 pulls a
 * Voicemail archive from the device through a file relay and unpacks it into a temp folder. Any
 * other value copies the database out of a backup folder using the manifest's file records. Each
 * route stores the database path that SqliteBase opens and keeps the folder or record list that
 * the audio lookup needs later.
 */
using LormeMex.Parsers.Backup;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using BriviTec.Tool;
using IPhoneConnector;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeMex.Parsers.Information
{   
    public class VoiceMailManager : SqliteBase,IVoiceMail
    {
        /// <summary>
        /// Root folder of the backup; both the database and the audio files are found inside it
        /// under their record keys.
        /// </summary>
        private string _backupPath = "";
        /// <summary>
        /// Path of the fetched voicemail.db; it is set only when a fetch succeeds and is then
        /// copied into dbPath.
        /// </summary>
        private string _dataBasePath = "";
        /// <summary>
        /// Folder that the relay archive is unpacked into; the device route looks for .amr files
        /// below it.
        /// </summary>
        private string _relayTempPath = "";        
        /// <summary>
        /// Manifest records for Voicemail in HomeDomain, kept after the backup fetch so that each
        /// row's audio file can be found by name.
        /// </summary>
        private List<MBFileRecord> _fileRecords;
        private IPod _ipod;
        private ManifestManage _manifestManager;

        /// <summary>
        /// Create FileRelay Path
        /// </summary>
        /// <returns></returns>
        public string CreateFileRelayPath()
        {
            // Any earlier FileRelay folder is deleted with its contents, because leftover .amr
            // files in it would otherwise match rows in GetVoicemail. If the delete fails, a
            // subfolder named from the current time is used instead, so T/FileRelay becomes
            // T/<stamp>/FileRelay.
            string path1 = _ipod.Session.TempFilesPath;
            string path2 = Path.Combine(path1, "FileRelay");
            if (Directory.Exists(path2))
            {
                try
                {
                    Directory.Delete(path2, true);
                }
                catch
                {
                    path2 = Path.Combine(Path.Combine(path1, DateTime.Now.ToString("yyyyMMddHHMMss")), "FileRelay");
                }                
            }
            Directory.CreateDirectory(path2);
            return path2;
        }

        private bool GetBackupDataBase()
        {
            if (Directory.Exists(_backupPath))
            {
                // The manifest is read from the backup root, and only records under Voicemail in
                // HomeDomain are requested; a null or empty result ends the fetch.
                string manifestPath = Path.Combine(_backupPath, "Manifest.mbdb");
                _manifestManager = new ManifestManage(_ipod, _backupPath, manifestPath);
                _fileRecords = _manifestManager.GetBackupFiles("Voicemail", "HomeDomain");
                if ((_fileRecords == null) || (_fileRecords.Count == 0))
                {
                    return false;
                }
                else
                {
                    // The first record whose path ends in .db is taken as the database; the other
                    // records, such as the .amr files, stay in _fileRecords.
                    MBFileRecord dataBaseRecord = _fileRecords.Find(delegate(MBFileRecord f) { return f.Path.EndsWith(".db"); });                    
                    string tempPath = GetVoiceMailTempPath();
                    if (string.IsNullOrEmpty(tempPath))
                    {
                        return false;
                    }
                    // In the backup, the file is stored under its record key rather than its
                    // device path, so the key names the file inside the backup folder.
                    string dataBasePath = System.IO.Path.Combine(_backupPath, dataBaseRecord.key);
                    if (!System.IO.File.Exists(dataBasePath))
                    {
                        return false;
                    }
                    string newDataBasePath = System.IO.Path.Combine(tempPath, "voicemail.db");
                    // File.Copy below does not overwrite, so an old copy is removed first. If that
                    // copy is locked, the new one goes to a subfolder named from the current time
                    // instead.
                    if (System.IO.File.Exists(newDataBasePath))
                    {
                        try
                        {
                            System.IO.File.Delete(newDataBasePath);
                        }
                        catch (Exception)
                        {                            
                            tempPath = System.IO.Path.Combine(tempPath, DateTime.Now.ToString("yyyyMMddHHMMss"));
                            if (!Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }
                            newDataBasePath = System.IO.Path.Combine(tempPath, "voicemail.db");
                        }                                            
                    }
                    try
                    {
                        // Only a successful copy sets _dataBasePath. On failure the field keeps
                        // its earlier value, and GetVoicemailDataBase ignores it because this
                        // returns false.
                        System.IO.File.Copy(dataBasePath, newDataBasePath);
                        _dataBasePath = newDataBasePath;
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        private bool GetDeviceDataBaseFileRelay()
        {
            IPhone iPhoneObject = _ipod.iPhoneObject;
            if (iPhoneObject == null)
            {
                return false;
            }
            _relayTempPath = CreateFileRelayPath();
            string newFilePath = Path.Combine(_relayTempPath, "VoiceMail.zip");
            // Creation is tried once more when the first attempt returns null; a second null is
            // logged and ends the fetch.
            FileRelayService fileRelayService = iPhoneObject.CreateFileRelay();
            if (fileRelayService == null)
            {
                fileRelayService = iPhoneObject.CreateFileRelay();
            }
            if (fileRelayService == null)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create File Relay Service Is Error.");
                return false;
            }
            
            bool copyFile = fileRelayService.GetFiles("Voicemail", newFilePath);
            fileRelayService.StopFileRelayService();
            if (copyFile)
            {
                if (File.Exists(newFilePath))
                {                 
                    // The archive is unpacked into the same relay folder, where the database is
                    // expected at var\mobile\Library\Voicemail\voicemail.db. That file's existence
                    // is not checked here, so a missing file shows up as OpenDBCon returning
                    // false.
                    if (BriviTec.Tool.Com7zHelpers.getInstence().DeCompress(newFilePath, _relayTempPath, 2))
                    {
                        this._dataBasePath = Path.Combine(_relayTempPath, @"var\mobile\Library\Voicemail\voicemail.db");
                        copyFile = true;
                    }
                    else
                    {
                        copyFile = false;
                    }
                }
                else
                {
                    copyFile = false;
                    BriviTec.SysLog.LogMessager.WriteInfo("UserDataBase.cpio.gz File Not Exist.");
                }
            }
            else
            {                
                copyFile = false;
                BriviTec.SysLog.LogMessager.WriteInfo("FileRelayService GetFiles Error.");
            }
            //完成后删除压缩包
            if (File.Exists(newFilePath))
            {
                try
                {
                    File.Delete(newFilePath);
                }
                catch
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("Delete Cache File Error.");                    
                }
            }
            // True only if the relay delivered the archive, the archive exists and it unpacked;
            // deleting the zip is attempted whenever the zip exists.
            return copyFile;
        }

        /// <summary>
        /// ReadType-0:Normal,1:Backup
        /// </summary>
        /// <param name="ReadType"></param>
        /// <returns></returns>
        public List<VoiceMail> GetVoicemail(int ReadType)
        {
            List<VoiceMail> voiceMails=null;
            // Any ReadType other than 0 takes the backup route.
            GetVoicemailDataBase(ReadType);
            // A failed fetch leaves dbPath null, so OpenDBCon fails and the method returns null;
            // an opened database with no rows returns an empty list.
            if (OpenDBCon())
            {
                voiceMails = new List<VoiceMail>();
                using (SqliteCommand dbSqliteCommand = new SqliteCommand("select * from voicemail",
                                                                                    dbConnection))
                {
                    using (SqliteDataReader dbDataReader = dbSqliteCommand.ExecuteReader())
                    {
                        while (dbDataReader.Read())
                        {
                            VoiceMail model = new VoiceMail();
                            // The reader gives DBNull, not null, for SQL NULL, and DBNull's
                            // ToString is "", so NULL text columns become empty strings.
                            model.Sender = dbDataReader["sender"] != null ? dbDataReader["sender"].ToString() : "";
                            model.RemoteUid = dbDataReader["remote_uid"] != null ? dbDataReader["remote_uid"].ToString() : "";
                            model.Flags = dbDataReader["flags"] != null ? dbDataReader["flags"].ToString() : "";
                            model.Token = dbDataReader["token"] != null ? dbDataReader["token"].ToString() : "";

                            // Only non-empty values are converted, so NULL numeric columns leave
                            // the model's defaults. A callback_num that is not an integer, or that
                            // lies outside int range such as 3000000000, is skipped by TryParse
                            // rather than throwing.
                            if (dbDataReader["callback_num"] != null && !string.IsNullOrEmpty(dbDataReader["callback_num"].ToString()))
                            {
                                int callbackNum;
                                if (int.TryParse(dbDataReader["callback_num"].ToString(), out callbackNum))
                                {
                                    model.CallbackNum = callbackNum;
                                }
                            }

                            if (dbDataReader["date"] != null && !string.IsNullOrEmpty(dbDataReader["date"].ToString()))
                            {
                                model.Date = Convert.ToDouble(dbDataReader["date"]);
                            }

                            if (dbDataReader["duration"] != null && !string.IsNullOrEmpty(dbDataReader["duration"].ToString()))
                            {
                                model.Duration = Convert.ToDouble(dbDataReader["duration"]);
                            }

                            if (dbDataReader["trashed_date"] != null && !string.IsNullOrEmpty(dbDataReader["trashed_date"].ToString()))
                            {
                                model.TrashedDate = Convert.ToDouble(dbDataReader["trashed_date"]);
                            }
                            
                            if (dbDataReader["expiration"] != null && !string.IsNullOrEmpty(dbDataReader["expiration"].ToString()))
                            {
                                model.Expiration = Convert.ToDouble(dbDataReader["expiration"]);
                            }
                            // Each route looks for the audio where its own fetch left it: the
                            // unpacked relay folder or the backup's keyed files.
                            if (ReadType == 0)
                            {
                                // The file name is the row's remote_uid plus .amr; for remote_uid
                                // 12 the path is <relay
                                // folder>\var\mobile\Library\Voicemail\12.amr.
                                string fullPath = string.Format(@"var\mobile\Library\Voicemail\{0}.amr", model.RemoteUid);
                                fullPath = System.IO.Path.Combine(_relayTempPath, fullPath);
                                if (File.Exists(fullPath))
                                {
                                    FileInfo info = new FileInfo(fullPath);
                                    model.FilePath = fullPath;
                                    model.FileSize = info.Length;
                                }
                            }
                            else if (_fileRecords != null && _fileRecords.Count > 0)
                            {
                                // The whole file name is matched, so a RemoteUid of "5" takes
                                // "5.amr" and not "15.amr".
                                MBFileRecord record = _fileRecords.Find((f) => { return System.IO.Path.GetFileName(f.Path) == model.RemoteUid + ".amr"; });
                                // A row whose audio record or file is missing is still added, with
                                // FilePath and FileSize left at their defaults.
                                if (record != null && !string.IsNullOrEmpty(record.key))
                                {
                                    string fullPath = System.IO.Path.Combine(_backupPath, record.key);
                                    if (System.IO.File.Exists(fullPath))
                                    {
                                        FileInfo info = new FileInfo(fullPath);
                                        
                                        model.FilePath = fullPath;
                                        model.FileSize = info.Length;
                                    }
                                }
                            }
                            voiceMails.Add(model);

                        }
                    }
                }
                CloseDBCon();
            }
            return voiceMails;
        }

        private void GetVoicemailDataBase(int ReadType)
        {
            // dbPath is cleared first, so a failed fetch cannot leave an earlier database path for
            // OpenDBCon to reopen.
            dbPath = null;
            if (ReadType == 0)
            {
                if (GetDeviceDataBaseFileRelay())
                {
                    dbPath = _dataBasePath;
                }
            }            
            else if (GetBackupDataBase())
            {
                dbPath = _dataBasePath;
            }
            
        }

        /// <summary>
        /// The temp folder is named after the last segment of the backup path; for example, backup
        /// C:\B\abc gives &lt;program temp for abc&gt;\VoiceMail. Any error yields "", which the
        /// caller treats as failure.
        /// </summary>
        private string GetVoiceMailTempPath()
        {
            string tempPath = "";
            try
            {
                tempPath = BriviTec.Tool.CommonTools.GetProgramTempPath(System.IO.Path.GetFileName(_backupPath));
                tempPath = Path.Combine(tempPath, "VoiceMail");
            }
            catch
            {
                tempPath = "";
            }
            if (string.IsNullOrEmpty(tempPath))
            {                
                return "";
            }
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);  
            }
            return tempPath;
        }

        /// <summary>
        /// Must be set before a backup read; an empty or missing folder makes the backup fetch
        /// fail.
        /// </summary>
        public string BackupDevicePath
        {
            get
            {
                return _backupPath;
            }
            set
            {
                _backupPath = value;
            }
        }

        /// <summary>
        /// Must be set before any read: the device route uses its device object and session temp
        /// path, and the backup route passes it to the manifest reader.
        /// </summary>
        public IPod devicePod
        {
            get
            {
                return _ipod;
            }
            set
            {
                _ipod = value;
            }
        }
    }
}
