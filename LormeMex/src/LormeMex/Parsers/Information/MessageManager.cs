/*
 * Reads text-message conversations, their attachments and matching contact names from an iOS
 * messages database. The database comes either from paths given to a constructor or from a recent
 * local backup of a connected device. GetDeviceMessageInfo is the entry point. In backup mode it
 * goes straight to QueryData. Otherwise GetMessageDataBasePath scans the backup folders'
 * Manifest.plist files, picks the candidate with the fewest days since backup, and copies or
 * decrypts sms.db and the address-book databases into a temp folder. QueryData then chooses one of
 * two schema readers by iOS major version; each opens the shared _dbConnection, loads chats, their
 * messages and attachment files, and QueryContactInfo then adds names and thumbnails. Progress and
 * failures go out through ExtractMessageDataEvent, and decrypting sms.db from an encrypted backup
 * is left to EncryptedPassEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;
using Mono.Data.Sqlite;
using System.Drawing;
using System.Runtime.InteropServices;
using BriviTec;
using BriviTec.Tool;
using BriviTec.Resource;
using BriviTec.Plist;
using BriviTec.SysLog;
using BriviTec.MediaInfo;
using LormeMex.Parsers.Backup;
using LormeMex.Parsers.Backup.Decryption;

namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// An instance keeps discovery results in fields between calls. MessageList only grows, and
    /// messageItem, _manifestManager and the database paths stay set from the last discovery, so
    /// later steps such as attachment matching and contact-image lookup build on whatever the last
    /// discovery left behind.
    /// </summary>
    public class MessageManager
    {
        #region Feild

        /// <summary>
        /// Null when either path-based constructor is used. GetMessageAttTempPath, BackupDeviceData
        /// and GetSMSDataBaseFileRelay dereference it, so those routes depend on the device
        /// constructor.
        /// </summary>
        private IPod _ipod = null;
        /// <summary>
        /// Used as a substring test against backup folder names in GetDeviceBackups, and as the
        /// subfolder name when MatchAttachmentManifestDB builds the backup path for attachment
        /// files.
        /// </summary>
        private string _deviceUUID = "";

        /// <summary>
        /// Path of the sms.db that OpenDBCon opens. It is set by the path constructors, by
        /// GetSMSDataBaseBackup after a copy or after raising EncryptedPassEvent, or by the
        /// file-relay extraction.
        /// </summary>
        public string _smsDBPath = "";
        /// <summary>
        /// Address-book database read by QueryContactInfo. When this is empty or the file is
        /// missing, contact names are skipped and each chat keeps its identifier as its name.
        /// </summary>
        private string _contactdb = "";
        /// <summary>
        /// Thumbnail database read by QueryContactImage. If it is still empty in backup mode,
        /// GetBackupContactDBPath is tried first to fill it.
        /// </summary>
        private string _contactImageDb = "";
        /// <summary>
        /// Only set by GetSMSDataBaseFileRelay. MatchAttachmentManifestDB uses this folder only
        /// when no manifest manager exists.
        /// </summary>
        private string _attachmentsPath = "";

        private bool _isFromBackup = false; //是否是读取备份过来
        private bool _isiCloud = false;//是否是ICloud备份文件
        private string _iosVersion = "";//ios版本，读取的iTunes备份的是手机的ios4,读取iCloud的是Manifest.plist里的版本.

        private string _backupPath;//备份路径
        private bool _isBackupSms = false;//是否备份过短信记录
        /// <summary>
        /// Also read by MatchAttachmentManifestDB and CopyDataBaseFromBackupToTemp, which decrypt
        /// through its Decription object when IsEncrypted is set. Those paths assume it was filled
        /// by a previous discovery.
        /// </summary>
        private MessageTempModel messageItem = null;//符合条件的备份设备路径

        /// <summary>
        /// Candidate backups appended by ParseManifestPlistDate. Nothing in this class clears it,
        /// so every scan adds entries to those from earlier scans.
        /// </summary>
        private List<MessageTempModel> MessageList = new List<MessageTempModel>();
        private bool _isRefresh = false;
        /// <summary>
        /// Built from a backup's Manifest.mbdb and used to map logical database and attachment
        /// paths to files stored in the backup. When it is non-null, MatchAttachmentManifestDB
        /// takes its backup branch.
        /// </summary>
        private ManifestManage _manifestManager = null;
        private DateTime? _smsDateTime = null;
        /// <summary>
        /// Shared by OpenDBCon, CloseDBCon and the readers. QueryMessageAttachmentJoinTable runs
        /// its own command on this connection while the caller's message reader is still open, so
        /// it must stay open for the whole read.
        /// </summary>
        private SqliteConnection _dbConnection = null;

        /// <summary>
        /// Set by ParseManifestPlistDate to whether the elapsed whole days for the last parsed
        /// recent backup is zero. Every qualifying backup overwrites it, not only the one finally
        /// chosen.
        /// </summary>
        public bool IsToday;

        /// <summary>
        /// Result of the last successful GetDeviceMessageInfo, ordered newest conversation first.
        /// It becomes null when QueryData finds no chats.
        /// </summary>
        public List<SMSChatModel> SMSContactList = new List<SMSChatModel>();


        public delegate void BackupCompleteHandler(bool isSuccess);
        public delegate void ExtractMessageDataHandler(string messID, params object[] parms);

        /// <summary>
        /// The handler receives the chosen candidate, with MBRecord already set to the sms.db
        /// record, and the temp path where the decrypted database is expected to be written.
        /// </summary>
        public delegate void EncryptedPassHandler(MessageTempModel messageModel, string tempPath);

        public event EncryptedPassHandler EncryptedPassEvent = null;
        public event BackupCompleteHandler BackupCompleteEvent = null;
        /// <summary>
        /// 提取短信数据的进度状态
        /// </summary>
        public event ExtractMessageDataHandler ExtractMessageDataEvent = null;


        #endregion Feild

        #region Construct

        /// <summary>
        /// Live-device mode. No database paths are known yet, so GetDeviceMessageInfo has to locate
        /// a backup under backupPath whose folder name contains the device's hashing serial.
        /// </summary>
        public MessageManager(IPod ipod, string backupPath)
        {
            _ipod = ipod;
            _deviceUUID = ipod.DeviceInfo.SerialNumberForHashing;
            _backupPath = backupPath;
            _isFromBackup = false;
        }

        /// <summary>
        /// Local-backup mode with databases already on disk. _ipod stays null, so CheckDeviceIsIos5
        /// reads the version from backupPath's own Manifest.plist.
        /// </summary>
        public MessageManager(string smsPath, string contactPath, string backupPath)
        {
            _smsDBPath = smsPath;
            _contactdb = contactPath;
            _backupPath = backupPath;
            _isFromBackup = true;

        }

        /// <summary>
        /// iCloud mode. The given version string alone decides the schema reader. _backupPath stays
        /// unset, so GetBackupContactDBPath logs and returns without finding contact thumbnails.
        /// </summary>
        public MessageManager(string smsPath, string contactPath, bool icloud, string version)
        {
            _smsDBPath = smsPath;
            _contactdb = contactPath;
            _iosVersion = version;
            _isiCloud = true;
            _isFromBackup = true;
        }

        #endregion Construct

        #region Property

        /// <summary>
        /// Set to true only when GetMessageDataBasePath finds a usable sms.db in a backup.
        /// </summary>
        public bool IsBackupSms
        {
            get
            {
                return _isBackupSms;
            }
            set
            {
                _isBackupSms = value;
            }
        }

        /// <summary>
        /// Date of the last recent backup parsed by ParseManifestPlistDate. It stays null when no
        /// backup within seven days had a readable date.
        /// </summary>
        public DateTime? SmsDateTime
        {
            get
            {
                return _smsDateTime;
            }
            set
            {
                _smsDateTime = value;
            }
        }

        #endregion Property

        #region Method

        /// <summary>
        /// Read Ipod Manifest.mbdb messages database files
        /// </summary>
        /// <returns></returns>
        public int GetDeviceMessageInfo(bool isRefresh)
        {
            // ExtractMessageDataEvent is invoked without a null check here and in the progress
            // handlers, so a handler must be attached before calling. Returns 0 when chats were
            // queried, although SMSContactList may still be null if nothing was found, and -1 when
            // no database path could be established.
            ExtractMessageDataEvent("Message_id_1");
            _isRefresh = isRefresh;
            // Path constructors already supplied _smsDBPath, so no backup discovery is done and
            // only a non-empty path is required.
            if (_isFromBackup == true)
            {
                if (!string.IsNullOrEmpty(_smsDBPath))
                {
                    ExtractMessageDataEvent("DeviceView_id_23");
                    SMSContactList = QueryData();
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            // Device mode needs both a discovered backup and a resulting sms.db path.
            // GetMessageDataBasePath can leave an earlier _smsDBPath in place on failure, which is
            // why its return value is checked as well.
            bool isBackupDevice = GetMessageDataBasePath();
            if (!string.IsNullOrEmpty(_smsDBPath) && isBackupDevice == true)
            {
                ExtractMessageDataEvent("DeviceView_id_23");
                SMSContactList = QueryData();
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 备份文件
        /// </summary>
        public void BackupDeviceData()
        {
            // The backup runs inside DeviceBackUp and reports back through the three handlers
            // wired here. Completion or failure reaches callers only through BackupCompleteEvent,
            // never as a return value.
            DeviceBackUp backup = new DeviceBackUp(_ipod.DeviceInfo.SerialNumberForHashing, PipeType.BackUp);
            backup.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(ProgressErrorEvent);
            backup.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(ProgressValueEvent);
            backup.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(ProgressCompleteEvent);
            backup.PrepareBackUp();
        }

        /// <summary>
        /// 获取短信数据
        /// </summary>
        /// <returns></returns>
        public List<SMSChatModel> QueryData()
        {
            List<SMSChatModel> smsChatList = null;
            var msgList = new List<MessageModel>();
            // The schema reader is chosen by major version: 5 or lower, including an unreadable
            // version that parses as 0, uses the group_member/madrid tables. Anything above uses
            // chat and chat_message_join.
            bool isIos5 = CheckDeviceIsIos5();
            if (isIos5)
            {
                LogMessager.WriteInfo("---------Query SMS DataBase Ios5 Datas----------");
                smsChatList = Get5ChatInfor();
            }
            else
            {
                LogMessager.WriteInfo("---------Query SMS Datas----------");
                smsChatList = Get6ChatInfor();
            }
            // Contacts are looked up only when at least one chat exists. A null or empty chat list
            // returns null rather than an empty list.
            if (smsChatList != null && smsChatList.Count > 0)
            {
                LogMessager.WriteInfo("Query SMS Contact Datas");
                //query AddressBook.sqlitedb
                QueryContactInfo(smsChatList, isIos5);
                LogMessager.WriteInfo("---------Query SMS Datas End----------");
                // Orders by each chat's LastMsgDate, which the readers take from the first message
                // row read for that chat.
                return smsChatList.OrderByDescending(m => m.LastMsgDate).ToList();
            }
            return null;
        }


        private List<AttachmentModel> QueryMessageAttachmentJoinTable(int MsgID)
        {
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();

            // Newer-schema attachment lookup by message ROWID through message_attachment_join. It
            // runs on _dbConnection, so the caller must have it open. MsgID is an int, which keeps
            // the concatenated SQL numeric.
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM attachment where ROWID in (select attachment_id from message_attachment_join where message_id=");
            sql.Append(MsgID);
            sql.Append(")");
            using (var cmd = new SqliteCommand(sql.ToString(), _dbConnection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        AttachmentModel item = new AttachmentModel()
                        {
                            MsgID = MsgID,
                            RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0,
                            AttGUID = reader["guid"] != DBNull.Value ? reader["guid"].ToString() : "",
                            CreateDate = reader["created_date"] != null ? long.Parse(reader["created_date"].ToString()) : 0,
                            StartDate = reader["start_date"] != null ? long.Parse(reader["start_date"].ToString()) : 0,
                            FileName = reader["filename"] != null ? reader["filename"].ToString() : "",
                            UtiName = reader["uti"] != null ? reader["uti"].ToString() : "",
                            MimeType = reader["mime_type"] != null ? reader["mime_type"].ToString() : "",
                            TransferState = reader["transfer_state"] != null ? Convert.ToInt32(reader["transfer_state"]) : 0,
                            IsOutgoing = reader["is_outgoing"] != null ? Convert.ToBoolean(reader["is_outgoing"]) : false
                        };
                        AttachmentList.Add(item);
                    }
                }
            }

            // Resolves each attachment row to actual files, either from the backup manifest or
            // from the extracted attachments folder, before the list is returned to Get6ChatInfor.
            MatchAttachmentManifestDB(AttachmentList);
            return AttachmentList;
        }
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(string whereSql, int MsgID)
        {
            // Older-schema lookup in madrid_attachment. whereSql is the quoted, comma-separated
            // GUID list from CreateSelectAttachmentWhereSQL, for example 'g1-…','g2-…'. No files
            // are resolved here, so these attachments get no AttachDetailList.
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT ROWID,attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state  FROM madrid_attachment WHERE attachment_guid in (");
            sql.Append(whereSql);
            sql.Append(")");
            using (var cmd = new SqliteCommand(sql.ToString(), _dbConnection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        AttachmentModel item = new AttachmentModel()
                        {
                            MsgID = MsgID,
                            RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0,
                            AttGUID = reader["attachment_guid"] != DBNull.Value ? reader["attachment_guid"].ToString() : "",
                            CreateDate = reader["created_date"] != null ? long.Parse(reader["created_date"].ToString()) : 0,
                            StartDate = reader["start_date"] != null ? long.Parse(reader["start_date"].ToString()) : 0,
                            FileName = reader["filename"] != null ? reader["filename"].ToString() : "",
                            UtiName = reader["uti_type"] != null ? reader["uti_type"].ToString() : "",
                            MimeType = reader["mime_type"] != null ? reader["mime_type"].ToString() : "",
                            TransferState = reader["transfer_state"] != null ? Convert.ToInt32(reader["transfer_state"]) : 0
                        };
                        AttachmentList.Add(item);
                    }
                }
            }

            return AttachmentList;
        }

        /// <summary>
        /// Handler表ID对应联系人的电话号码或者其他方式的数据
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, string> QueryMessageHandler()
        {
            // Builds a map from handle ROWID to the handle's id text, leaving out empty ids. It
            // opens and closes _dbConnection itself, so it must not be called while another reader
            // is using that connection.
            Dictionary<int, string> tempDic = new Dictionary<int, string>();
            if (OpenDBCon())
            {
                using (var cmd = new SqliteCommand("select rowid,id from handle", _dbConnection))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader["rowid"] != null ? Convert.ToInt32(reader["rowid"]) : 0;
                            string strId = reader["id"] != null ? reader["id"].ToString() : "";
                            if (!String.IsNullOrEmpty(strId))
                            {
                                tempDic.Add(rowid, strId);
                            }
                        }
                    }
                }
                CloseDBCon();
            }
            return tempDic;
        }

        /// <summary>
        /// Get the Backup Database
        /// </summary>
        /// <returns>True success</returns>
        private bool GetMessageDataBasePath()
        {
            // Returns true only when a candidate backup was found and its sms.db now exists at
            // _smsDBPath. Both passes follow the same steps, and a missing or nonexistent backup
            // folder returns false without scanning.
            bool success = false;
            if (!string.IsNullOrEmpty(_backupPath) && Directory.Exists(_backupPath))
            {
                bool isRetry = false;
                // On refresh, the first pass is skipped so the folder scan in the retry block runs
                // every time, instead of reusing the choice from an earlier call.
                if (_isRefresh == false)
                {
                    messageItem = GetDeviceBackups();
                }
                else
                {
                    messageItem = null;
                }
                // A candidate without BackupPath comes from a plist whose Lockdown dictionary was
                // empty. It counts as a failure and triggers the retry.
                if (messageItem == null || string.IsNullOrEmpty(messageItem.BackupPath))
                {
                    isRetry = true;
                }
                else
                {
                    GetSMSDataBaseBackup(messageItem);
                    if (string.IsNullOrEmpty(_smsDBPath) || !File.Exists(_smsDBPath))
                    {
                        isRetry = true;
                    }
                    else
                    {
                        IsBackupSms = true;
                        success = true;
                    }
                }
                // The retry rescans the folders. Because MessageList keeps earlier entries, the
                // retry's minimum-day choice also covers candidates found before.
                if (isRetry)
                {
                    messageItem = GetDeviceBackups();
                    if (messageItem != null)
                    {
                        GetSMSDataBaseBackup(messageItem);
                        if (string.IsNullOrEmpty(_smsDBPath) || !File.Exists(_smsDBPath))
                        {
                            isRetry = true;
                        }
                        else
                        {
                            IsBackupSms = true;
                            success = true;
                        }
                    }
                }
                return success;
            }
            else
            {
                LogMessager.WriteInfo("Backup Path Is null.");
                return success;
            }
        }

        /// <summary>
        /// 获取可以提取的设备备份路径
        /// </summary>
        private MessageTempModel GetDeviceBackups()
        {
            // Only subfolders whose name contains the device serial are parsed. The returned
            // candidate has the smallest Day, meaning the most recent backup. Find returns the
            // first entry with that Day when several tie.
            string[] deviceList = Directory.GetDirectories(_backupPath);
            if (deviceList == null || deviceList.Count() == 0)
            {
                return null;
            }
            foreach (string item in deviceList)
            {
                if (item.Contains(_deviceUUID))
                {
                    //查找Manifest.plist
                    ParseManifestPlistDate(item);
                }
            }
            MessageTempModel rtnModel = null;
            if (MessageList != null && MessageList.Count > 0)
            {
                // Day values are 0 to 7 for backups with a usable date. Example: candidates with
                // Day 3 and Day 0 give the Day 0 one.
                int minDay = MessageList.Min(p => p.Day);
                rtnModel = MessageList.Find(m => m.Day == minDay);
            }
            return rtnModel;
        }
        private int ParseManifestPlistDate(string backupPath)
        {
            //check Manifest.plist is exist.
            string plistPath = Path.Combine(backupPath, "Manifest.plist");
            // A backup qualifies as a candidate when its plist is a dictionary, any Date is at
            // most seven whole days old, and a Lockdown entry exists. Non-qualifying folders add
            // nothing.
            if (File.Exists(plistPath))
            {
                DateTime nowTime = DateTime.Now;
                object datasource = null;
                try
                {
                    datasource = PListReadWrite.readPlist(plistPath);
                }
                catch (Exception ex)
                {
                    datasource = null;
                    LogMessager.WriteInfo("Read manifest Plist Is Failed. Exception:" + ex.Message);
                }
                if (datasource != null && datasource is Dictionary<string, object>)
                {
                    Dictionary<string, object> packetDecrypt = datasource as Dictionary<string, object>;
                    if (packetDecrypt == null)
                    {
                        return -1;
                    }
                    int day = 0;
                    if (packetDecrypt.ContainsKey("Date"))
                    {
                        DateTime? backupTime = null;
                        try
                        {
                            backupTime = (DateTime?)(packetDecrypt["Date"]);
                            // TimeSpan.Days counts whole days, so a backup 3 days and 20 hours old
                            // gives 3. A future date gives a negative value, which passes the <= 7
                            // test but is then rejected by the day >= 0 check below.
                            TimeSpan ts = nowTime.Subtract(Convert.ToDateTime(backupTime));
                            if (ts.Days <= 7)
                            {
                                SmsDateTime = backupTime;
                                if (ts.Days == 0)
                                {
                                    IsToday = true;
                                }
                                else
                                {
                                    IsToday = false;
                                }
                                day = ts.Days;
                            }
                            else
                            {
                                day = -1;
                            }
                        }
                        catch
                        {
                            backupTime = null;
                        }
                        // A Date value that cannot be cast to DateTime ends up here through the
                        // catch, and day = -1 removes the backup from consideration.
                        if (backupTime == null)
                        {
                            LogMessager.WriteInfo("Get Backup Date Is Failed.");
                            day = -1;
                        }
                    }
                    // A plist without a Date key keeps day at 0, so such a backup competes as if
                    // taken today. SmsDateTime and IsToday are left unchanged in that case.
                    if (day >= 0 && packetDecrypt.ContainsKey("Lockdown") && packetDecrypt["Lockdown"] != null)
                    {
                        MessageTempModel messageTemp = new MessageTempModel();
                        messageTemp.Day = day;
                        Dictionary<string, object> lockDown = packetDecrypt["Lockdown"] as Dictionary<string, object>;
                        if (lockDown != null && lockDown.Count > 0)
                        {
                            messageTemp.BackupPath = backupPath;
                            // The presence of BackupKeyBag decides which decryption class is built
                            // for encrypted backups: DecriptionAbove4 when it is present,
                            // DecriptionBelow4 when it is not.
                            if (packetDecrypt.ContainsKey("BackupKeyBag"))
                            {
                                messageTemp.IsModel4 = true;
                            }
                            // An IsEncrypted value that cannot be converted to bool is treated as
                            // not encrypted, so the backup files are then copied as they are.
                            if (packetDecrypt.ContainsKey("IsEncrypted") && packetDecrypt["IsEncrypted"] != null)
                            {
                                try
                                {
                                    messageTemp.IsEncrypted = Convert.ToBoolean(packetDecrypt["IsEncrypted"]);
                                }
                                catch
                                {
                                    messageTemp.IsEncrypted = false;
                                }
                            }
                            if (messageTemp.IsEncrypted)
                            {
                                if (messageTemp.IsModel4)
                                {
                                    messageTemp.Decription = new DecriptionAbove4(backupPath);
                                }
                                else
                                {
                                    messageTemp.Decription = new DecriptionBelow4(backupPath);
                                }
                            }
                        }
                        // The candidate is added even when Lockdown was empty. It then has no
                        // BackupPath, which GetMessageDataBasePath treats as a failure.
                        MessageList.Add(messageTemp);
                    }
                }
            }
            return -1;
        }
        private string ParseManifestPlistDeviceVersion()
        {
            // Reads _backupPath's own Manifest.plist, not a device subfolder. A missing file, a
            // non-dictionary plist or a missing Lockdown returns the default 5.0.0, which sends
            // QueryData to the older-schema reader.
            string version = "5.0.0";
            string plistPath = Path.Combine(_backupPath, "Manifest.plist");
            if (File.Exists(plistPath))
            {
                DateTime nowTime = DateTime.Now;
                object datasource = null;
                try
                {
                    datasource = PListReadWrite.readPlist(plistPath);
                }
                catch (Exception ex)
                {
                    datasource = null;
                    LogMessager.WriteInfo("Read manifest Plist Is Failed. Exception:" + ex.Message);
                }
                if (datasource == null || !(datasource is Dictionary<string, object>))
                {
                    return version;
                }
                Dictionary<string, object> packetDecrypt = datasource as Dictionary<string, object>;
                if (packetDecrypt == null)
                {
                    // Empty and null results, including an exception or a null ProductVersion
                    // below, make CheckDeviceIsIos5 parse 0 and pick the older-schema reader.
                    return "";
                }
                if (!packetDecrypt.ContainsKey("Lockdown"))
                {
                    return version;
                }
                try
                {
                    Dictionary<string, object> lockDown = packetDecrypt["Lockdown"] as Dictionary<string, object>;
                    // A Lockdown that is not a dictionary makes lockDown null, so ContainsKey
                    // throws and the catch sets the version to empty.
                    if (lockDown.ContainsKey("ProductVersion"))
                    {
                        version = lockDown["ProductVersion"] != null ? lockDown["ProductVersion"].ToString() : null;
                    }
                }
                catch
                {
                    LogMessager.WriteInfo("Parse Manifest Plist Device Version Is Error.");
                    version = "";
                }
            }
            return version;
        }

        /// <summary>
        /// Get the sms.db
        /// </summary>
        private void GetSMSDataBaseBackup(MessageTempModel messageItem)
        {
            // Finds sms.db through the backup's Manifest.mbdb. It also replaces _manifestManager,
            // which later attachment matching and contact-database copies rely on.
            string backupPlistPath = Path.Combine(messageItem.BackupPath, "Manifest.mbdb");
            if (File.Exists(backupPlistPath))
            {
                _manifestManager = new ManifestManage(_ipod, messageItem.BackupPath, backupPlistPath);
                MBFileRecord sqlitePath = _manifestManager.GetSMSDataBasePath();
                // key is the name under which the file is stored in the backup folder. An empty
                // key means the manifest lists no sms.db, and then neither the message nor the
                // contact databases are copied.
                if (!string.IsNullOrEmpty(sqlitePath.key))
                {
                    string tempPath = GetMessageTempPath();
                    string dbPath = Path.Combine(tempPath, "sms.db");
                    // The old temp copy is removed first because File.Copy does not overwrite. If
                    // it is locked, a timestamp-named subfolder path is used instead.
                    if (File.Exists(dbPath))
                    {
                        try
                        {
                            File.Delete(dbPath);
                        }
                        catch (Exception)
                        {
                            dbPath = Path.Combine(Path.Combine(tempPath, DateTime.Now.ToString("yyyyMMddHHMMss")), "sms.db");
                        }
                    }
                    // Encrypted backups are not decrypted here. _smsDBPath is set to the target
                    // path right after the event returns, and GetMessageDataBasePath checks
                    // afterwards whether the handler really wrote the file. With no subscriber,
                    // _smsDBPath keeps its earlier value.
                    if (messageItem.IsEncrypted)
                    {
                        if (EncryptedPassEvent != null)
                        {
                            messageItem.MBRecord = sqlitePath;
                            EncryptedPassEvent(messageItem, dbPath);
                            _smsDBPath = dbPath;
                        }
                    }
                    else
                    {
                        // An unencrypted backup stores the file under its key in the backup
                        // folder. When that file is missing, the method returns before the
                        // address-book copies too.
                        string copyFile = Path.Combine(messageItem.BackupPath, sqlitePath.key);
                        if (!File.Exists(copyFile))
                        {
                            return;
                        }
                        try
                        {
                            File.Copy(copyFile, dbPath);
                            _smsDBPath = dbPath;
                        }
                        catch
                        {
                            LogMessager.WriteInfo("copy sms.db path is error.");
                        }
                    }
                    // Contact databases are copied after sms.db in both branches. A null result
                    // leaves contact names or thumbnails unavailable without failing the message
                    // read.
                    _contactdb = CopyDataBaseFromBackupToTemp(messageItem.BackupPath, "AddressBook.sqlitedb");
                    _contactImageDb = CopyDataBaseFromBackupToTemp(messageItem.BackupPath, "AddressBookImages.sqlitedb");
                }
            }
            else
            {
                LogMessager.WriteInfo("mbdb file not exist.");
            }
        }

        /// <summary>
        /// Get the contact image database Only for Contact
        /// </summary>
        private void GetBackupContactDBPath()
        {
            // Used lazily by QueryContactImage in backup mode to fetch the thumbnail database. It
            // builds a manifest manager from _backupPath's Manifest.mbdb only if none exists yet.
            if (string.IsNullOrEmpty(_backupPath))
            {
                LogMessager.WriteInfo("Get Backup Contact DataBase Failed. Backup Path Is Null");
                return;
            }
            if (_manifestManager == null)
            {
                string backupPlistPath = Path.Combine(_backupPath, "Manifest.mbdb");
                _manifestManager = new ManifestManage(_ipod, _backupPath, backupPlistPath);
            }
            if (_manifestManager != null)
            {
                _contactImageDb = CopyDataBaseFromBackupToTemp(_backupPath, "AddressBookImages.sqlitedb");
            }
        }

        /// <summary>
        /// Get the sms.db
        /// </summary>
        /// <returns></returns>
        private bool GetSMSDataBaseFileRelay()
        {
            // Alternative to backups: asks the device's file-relay service for the UserDatabases
            // archive, unpacks it under the session temp folder and points all four paths at the
            // unpacked files.
            IPhoneConnector.IPhone phoneConn = _ipod.iPhoneObject;
            if (phoneConn == null)
            {
                return false;
            }
            string tempPath = _ipod.Session.TempFilesPath;
            string userDataFilePath = Path.Combine(tempPath, "FileRelay");
            if (Directory.Exists(userDataFilePath))
            {
                try
                {
                    Directory.Delete(userDataFilePath, true);
                }
                catch
                {
                    // If the old FileRelay folder cannot be deleted, a timestamp-named subfolder
                    // path is used so the new archive is not mixed with the old files.
                    userDataFilePath = Path.Combine(Path.Combine(tempPath, DateTime.Now.ToString("yyyyMMddHHMMss")), "FileRelay");
                }
            }
            Directory.CreateDirectory(userDataFilePath);

            string userDataDB = Path.Combine(userDataFilePath, "UserDataBase.zip");

            // Creation is tried a second time before giving up with false.
            IPhoneConnector.FileRelayService fr = phoneConn.CreateFileRelay();
            if (fr == null)
            {
                fr = phoneConn.CreateFileRelay();
            }
            if (fr == null)
            {
                LogMessager.WriteInfo("Create File Relay Service Is Error.");
                return false;
            }
            // The relay service is stopped right after the transfer, whatever its result, before
            // the archive is checked.
            bool isSuccess = fr.GetFiles("UserDatabases", userDataDB);
            fr.StopFileRelayService();
            if (isSuccess)
            {
                if (File.Exists(userDataDB))
                {
                    // After a successful unpack the paths are set even if sms.db is absent.
                    // isSuccess then stays true from GetFiles, because nothing sets it back to
                    // false on that path.
                    if (Com7zHelpers.getInstence().DeCompress(userDataDB, userDataFilePath, 2))
                    {
                        _attachmentsPath = System.IO.Path.Combine(userDataFilePath, "var\\mobile\\Library\\SMS\\Attachments");
                        _smsDBPath = System.IO.Path.Combine(userDataFilePath, "var\\mobile\\Library\\SMS\\sms.db");
                        _contactdb = System.IO.Path.Combine(userDataFilePath, "var\\mobile\\Library\\AddressBook\\AddressBook.sqlitedb");
                        _contactImageDb = System.IO.Path.Combine(userDataFilePath, "var\\mobile\\Library\\AddressBook\\AddressBookImages.sqlitedb");
                        if (File.Exists(_smsDBPath))
                        {
                            isSuccess = true;
                        }
                    }
                    else
                    {
                        isSuccess = false;
                        _smsDBPath = "";
                        LogMessager.WriteInfo("DeCompree DataBase Error.");
                    }
                }
                else
                {
                    isSuccess = false;
                    LogMessager.WriteInfo("UserDataBase.cpio.gz File Not Exist.");
                }
            }
            else
            {
                LogMessager.WriteInfo("FileRelayService GetFiles Error.");
            }
            // The downloaded archive is deleted on every path. Only the unpacked files are kept.
            if (File.Exists(userDataDB))
            {
                try
                {
                    File.Delete(userDataDB);
                }
                catch
                {
                    LogMessager.WriteInfo("Delete Cache File Error.");
                }
            }
            return isSuccess;
        }


        /// <summary>
        /// Open the database connection
        /// </summary>
        /// <returns>True Sucess False Is Error</returns>
        protected bool OpenDBCon()
        {
            // Returns false without touching _dbConnection when the path is empty or the file does
            // not exist. Callers then return null chat lists.
            if (string.IsNullOrEmpty(_smsDBPath))
            {
                return false;
            }
            if (!File.Exists(_smsDBPath))
            {
                return false;
            }
            try
            {
                // Each successful call replaces the shared connection. Callers pair it with
                // CloseDBCon when their reads are finished.
                _dbConnection = new SqliteConnection("Data Source=" + _smsDBPath + ";Version=3;");
                _dbConnection.Open();
                return true;
            }
            catch
            {
                LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + _smsDBPath);
                _dbConnection.Dispose();
                _dbConnection = null;
                return false;
            }
        }

        /// <summary>
        /// Close the database connection
        /// </summary>
        protected void CloseDBCon()
        {
            // The field keeps referring to the disposed connection afterwards. The next OpenDBCon
            // replaces it.
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection.Dispose();
            }
        }

        private List<SMSChatModel> Get5ChatInfor()
        {
            // Older-schema reader: each group_member row becomes a chat keyed by group_id, and
            // then each chat's messages and madrid attachments are read. Returns null when the
            // connection could not be opened.
            List<SMSChatModel> smsChatList = null;
            if (OpenDBCon())
            {
                // A SqliteException while reading members is logged, leaving either no list or a
                // partial one. Message loading then runs only for a non-empty list.
                string chatSQL = "select * from group_member";
                try
                {
                    using (var cmd = new SqliteCommand(chatSQL, this._dbConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            smsChatList = new List<SMSChatModel>();
                            while (reader.Read())
                            {
                                SMSChatModel item = new SMSChatModel()
                                {
                                    RowId = reader["group_id"] != null ? Convert.ToInt32(reader["group_id"]) : 0,
                                    ChatIdentifier = reader["address"] != null ? reader["address"].ToString() : ""
                                };
                                smsChatList.Add(item);
                            }
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    LogMessager.WriteInfo("Query Message error:" + ex.StackTrace.ToString());
                }
                //Query all Message
                if (smsChatList != null && smsChatList.Count > 0)
                {
                    // One command is reused for every chat by replacing CommandText. A query error
                    // for one chat is logged and the loop moves on to the next chat.
                    using (var cmd = new SqliteCommand(this._dbConnection))
                    {
                        foreach (SMSChatModel item in smsChatList)
                        {
                            item.MsgModelList = new List<MessageModel>();
                            string ChatIdentifier = item.ChatIdentifier;
                            StringBuilder messageSql = new StringBuilder();
                            messageSql.Append("SELECT ROWID,text,subject,date,madrid_date_read,madrid_date_delivered,madrid_attachmentInfo,flags FROM message where group_id =");
                            messageSql.Append(item.RowId);
                            try
                            {
                                cmd.CommandText = messageSql.ToString();
                                using (var reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        MessageModel msgItem = new MessageModel()
                                        {
                                            RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0,
                                            MsgText = reader["text"] != null ? reader["text"].ToString() : "",
                                        };
                                        // IsTextMedia is true only when the text still has content
                                        // after removing the placeholder character. Text made only
                                        // of placeholders stays false.
                                        if (!string.IsNullOrEmpty(msgItem.MsgText) && !string.IsNullOrEmpty(msgItem.MsgText.Replace("￼", "")))
                                        {
                                            msgItem.IsTextMedia = true;
                                        }
                                        msgItem.Subject = reader["subject"] != null ? reader["subject"].ToString() : "";
                                        msgItem.MsgDate = reader["date"] != null ? long.Parse(reader["date"].ToString()) : 0;
                                        // There is no ORDER BY in this query, so LastMsgDate is
                                        // the date of whichever message row is read first for the
                                        // chat.
                                        if (item.LastMsgDate == 0)
                                        {
                                            item.LastMsgDate = msgItem.MsgDate;
                                        }
                                        msgItem.MadridDateRead = reader["madrid_date_read"] != DBNull.Value ? long.Parse(reader["madrid_date_read"].ToString()) : 0;
                                        msgItem.MadridDateDelivered = reader["madrid_date_delivered"] != DBNull.Value ? long.Parse(reader["madrid_date_delivered"].ToString()) : 0;
                                        // IsFinished is set only when exactly one of the read and
                                        // delivered dates is positive. Both zero or both positive
                                        // leave it at its default.
                                        if (msgItem.MadridDateRead == 0 && msgItem.MadridDateDelivered > 0)
                                        {
                                            msgItem.IsFinished = true;
                                        }
                                        else if (msgItem.MadridDateRead > 0 && msgItem.MadridDateDelivered == 0)
                                        {
                                            msgItem.IsFinished = true;
                                        }
                                        int flagValue = reader["flags"] != null ? Convert.ToInt32(reader["flags"].ToString()) : (int)0;
                                        // Flag 2 marks a received, read message and 3 a sent one.
                                        // For 0 the dates decide: a delivered date means sent, and
                                        // a read date without a delivered date means read. Other
                                        // values leave both flags at their defaults.
                                        switch (flagValue)
                                        {
                                            case 0x02:
                                                msgItem.IsRead = true;
                                                msgItem.IsSent = false;
                                                break;
                                            case 0x03:
                                                msgItem.IsSent = true;
                                                msgItem.IsRead = false;
                                                break;
                                            default:
                                                if (flagValue == 0)
                                                {
                                                    if (msgItem.MadridDateDelivered > 0)
                                                    {
                                                        msgItem.IsSent = true;
                                                        msgItem.IsRead = false;
                                                    }
                                                    if (msgItem.MadridDateRead > 0 && msgItem.MadridDateDelivered == 0)
                                                    {
                                                        msgItem.IsRead = true;
                                                        msgItem.IsSent = false;
                                                    }
                                                }
                                                break;
                                        }
                                        // The attachment blob is parsed into GUID tags. Parse
                                        // errors, including out-of-range reads in a short blob,
                                        // are caught here, so the message is still added without
                                        // attachments.
                                        object attchmentObj = reader["madrid_attachmentInfo"];
                                        if (attchmentObj != null && !string.IsNullOrEmpty(attchmentObj.ToString()))
                                        {
                                            try
                                            {
                                                var dic = AnalyzeAttachmentInfoData(attchmentObj);
                                                if (dic.Count > 0)
                                                {
                                                    msgItem.AttachmentInfoDic = dic;
                                                    string selectWhere = CreateSelectAttachmentWhereSQL(dic);
                                                    if (!string.IsNullOrEmpty(selectWhere))
                                                    {
                                                        msgItem.AttachmentList = QueryMessageAttachmentJoinTable(selectWhere, msgItem.RowId);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                            }
                                        }
                                        item.MsgModelList.Add(msgItem);
                                    }
                                }
                            }
                            catch (SqliteException ex)
                            {
                                LogMessager.WriteInfo("query Message error:" + ex.StackTrace.ToString());
                            }
                        }
                    }
                }
                CloseDBCon();
            }
            return smsChatList;
        }

        private List<SMSChatModel> Get6ChatInfor()
        {
            List<SMSChatModel> smsChatList = null;
            if (OpenDBCon())
            {
                //query Chat datas
                string chatSQL = "select a.ROWID,a.guid,b.id,a.service_name,a.chat_identifier from chat as a left join handle as b on a.ROWID=b.ROWID";
                // Each chat row is paired with the handle row that has the same ROWID through a
                // left join, so HandleId may be empty.
                using (var chatCommand = new SqliteCommand(chatSQL, _dbConnection))
                {
                    using (var reader = chatCommand.ExecuteReader())
                    {
                        smsChatList = new List<SMSChatModel>();
                        while (reader.Read())
                        {
                            SMSChatModel item = new SMSChatModel() { RowId = 0 };
                            if (reader["ROWID"] != null)
                            {
                                try
                                {
                                    item.RowId = Convert.ToInt32(reader["ROWID"]);
                                }
                                catch
                                {
                                    item.RowId = 0;
                                }
                            }
                            item.ChatGuid = reader["guid"] != null ? reader["guid"].ToString() : "";
                            item.HandleId = reader["id"] != null ? reader["id"].ToString() : "";
                            item.HandleService = reader["service_name"] != null ? reader["service_name"].ToString() : "";
                            item.ChatIdentifier = reader["chat_identifier"] != null ? reader["chat_identifier"].ToString() : "";
                            //name set same as chatIdentify
                            item.ContactName = item.ChatIdentifier;
                            // ContactName starts as the chat identifier. QueryContactInfo replaces
                            // it only when a contact matches.
                            smsChatList.Add(item);
                        }
                    }
                }
                //Query all Message
                if (smsChatList != null && smsChatList.Count > 0)
                {
                    using (var cmd = new SqliteCommand(this._dbConnection))
                    {
                        foreach (SMSChatModel item in smsChatList)
                        {
                            int chatRowId = item.RowId;
                            item.MsgModelList = new List<MessageModel>();
                            StringBuilder messageSql = new StringBuilder();
                            // Messages come through chat_message_join, newest first, so the first
                            // row gives the chat's LastMsgDate.
                            messageSql.Append("select");
                            messageSql.Append(" ROWID,text,handle_id,subject,date,date_read,is_delivered,is_finished,cache_has_attachments,is_read,is_sent ");
                            messageSql.Append("from Message where ROWID in (select message_id from chat_message_join where chat_id=");
                            messageSql.Append(chatRowId);
                            messageSql.Append(") order by date desc");
                            cmd.CommandText = messageSql.ToString();
                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MessageModel msgItem = new MessageModel()
                                        {
                                            RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0,
                                            MsgText = reader["text"] != null ? reader["text"].ToString() : "",
                                        };
                                        if (!string.IsNullOrEmpty(msgItem.MsgText) && !string.IsNullOrEmpty(msgItem.MsgText.Replace("￼", "")))
                                        {
                                            msgItem.IsTextMedia = true;
                                        }
                                        msgItem.Subject = reader["subject"] != null ? reader["subject"].ToString() : "";
                                        msgItem.MsgDate = reader["date"] != null ? long.Parse(reader["date"].ToString()) : 0;
                                        if (item.LastMsgDate == 0)
                                        {
                                            item.LastMsgDate = msgItem.MsgDate;
                                        }
                                        msgItem.MsgReadDate = reader["date_read"] != null ? long.Parse(reader["date_read"].ToString()) : 0;
                                        msgItem.IsDelivered = reader["is_delivered"] != null ? Convert.ToBoolean(reader["is_delivered"]) : false;
                                        msgItem.IsFinished = reader["is_finished"] != null ? Convert.ToBoolean(reader["is_finished"]) : false;
                                        msgItem.IsAttachments = reader["cache_has_attachments"] != null ? Convert.ToBoolean(reader["cache_has_attachments"]) : false;
                                        msgItem.IsRead = reader["is_read"] != null ? Convert.ToBoolean(reader["is_read"]) : false;
                                        msgItem.IsSent = reader["is_sent"] != null ? Convert.ToBoolean(reader["is_sent"]) : false;

                                        // A message flagged both read and sent keeps only IsSent,
                                        // so outgoing messages are never shown as read.
                                        if (msgItem.IsRead && msgItem.IsSent)
                                        {
                                            msgItem.IsRead = false;
                                        }
                                        // Attachments are queried only when cache_has_attachments
                                        // is true. The nested query runs while this reader is
                                        // still open on the same connection.
                                        if (msgItem.IsAttachments)
                                        {
                                            msgItem.AttachmentList = QueryMessageAttachmentJoinTable(msgItem.RowId);
                                        }
                                        item.MsgModelList.Add(msgItem);
                                    }
                                }
                            }
                        }
                    }
                }
                CloseDBCon();
            }
            return smsChatList;
        }

        private bool CheckDeviceIsIos5()
        {
            // Version source by mode: iCloud uses the given string, a local backup uses
            // Manifest.plist, and a live device uses its reported version. Example: "6.1.3" splits
            // to "6", so 6 <= 5 is false and the newer schema is used.
            string versionStr = "";
            if (_isFromBackup)
            {
                if (_isiCloud)
                {
                    versionStr = _iosVersion;
                }
                else
                {
                    versionStr = ParseManifestPlistDeviceVersion();
                }
            }
            else
            {
                if (_ipod != null && _ipod.DeviceInfo != null)
                {
                    versionStr = _ipod.DeviceInfo.Version;
                }

            }
            int deviceVersionNumber = 0;
            try
            {
                if (!string.IsNullOrEmpty(versionStr))
                {
                    // Only the text before the first dot counts. A non-numeric major part throws
                    // and falls back to 0, which selects the older schema.
                    deviceVersionNumber = Convert.ToInt32(versionStr.Split('.')[0].ToString());
                }
            }
            catch
            {
                deviceVersionNumber = 0;
            }
            return deviceVersionNumber <= 5;
        }

        private void MatchAttachmentManifestDB(List<AttachmentModel> AttachmentList)
        {
            // Two sources for files: with a manifest manager, files are copied or decrypted out of
            // the backup into the attachments temp folder; otherwise, with an extracted
            // attachments folder, files are read in place. With neither, the attachments get no
            // details.
            if (_manifestManager != null)
            {
                //Match the Revert Path Key
                string attachPath = GetMessageAttTempPath();
                // The backup folder is taken as _backupPath plus the device serial, which assumes
                // the device constructor was used.
                string backupPath = Path.Combine(_backupPath, _deviceUUID);
                foreach (var item in AttachmentList)
                {
                    if (item != null)
                    {
                        item.IsFromBackup = true;
                        item.AttachmentType = CheckAttachemntType(item.FileName);

                        // The manifest's SMS entries in MediaDomain are fetched again for each
                        // attachment. An empty result skips the attachment and leaves its
                        // AttachDetailList unset.
                        List<MBFileRecord> mbList = _manifestManager.GetBackupFiles("SMS", "MediaDomain");
                        if (mbList == null || mbList.Count == 0)
                        {
                            continue;
                        }
                        if (item.AttachmentType == AttachmentType.File || item.AttachmentType == AttachmentType.Recording)
                        {
                            item.IsFile = true;
                        }
                        else
                        {
                            item.IsFile = false;
                        }
                        //find file path contains the attachment guid
                        List<MBFileRecord> mbPathList = mbList.FindAll(f => f.Path.Contains(item.AttGUID));
                        // Every manifest entry whose path contains the attachment GUID becomes a
                        // candidate file, so one attachment can yield several files, such as the
                        // original plus previews.
                        if (mbPathList != null && mbPathList.Count > 0)
                        {
                            List<AttachDetailModel> attachDetailList = new List<AttachDetailModel>();

                            foreach (var mbRecord in mbPathList)
                            {
                                string backFilePath = Path.Combine(backupPath, mbRecord.key);
                                if (File.Exists(backFilePath))
                                {
                                    AttachDetailModel mbexItem = new AttachDetailModel() { };
                                    string copyPath = "";
                                    try
                                    {
                                        // The copy is named after the last path segment of the
                                        // manifest path. An existing file with that name in the
                                        // temp folder is deleted first and so replaced.
                                        string[] arrSplits = mbRecord.Path.Split(new char[] { '/' });
                                        string fileName = arrSplits[arrSplits.Length - 1];
                                        mbexItem.FileName = fileName;
                                        copyPath = Path.Combine(attachPath, fileName);
                                        if (File.Exists(copyPath))
                                        {
                                            File.Delete(copyPath);
                                        }
                                        // messageItem is dereferenced here, so it has to come from
                                        // the same discovery that created _manifestManager.
                                        if (messageItem.IsEncrypted)
                                        {
                                            messageItem.Decription.DecryptSingleFile(mbRecord, backFilePath, copyPath);
                                        }
                                        else
                                        {
                                            File.Copy(backFilePath, copyPath);
                                        }
                                        mbexItem.IsImageFile = CheckAttachmentIsImage(fileName);
                                        mbexItem.IsPerviewImage = CheckIsPerviewImage(item, fileName);
                                    }
                                    catch
                                    {
                                        // Any copy or decrypt failure clears copyPath, so the file
                                        // is left out without stopping the other files.
                                        copyPath = "";
                                    }
                                    if (!string.IsNullOrEmpty(copyPath) && File.Exists(copyPath))
                                    {
                                        FileInfo attFile = new FileInfo(copyPath);
                                        mbexItem.FileSize = attFile.Length;
                                        //add recording duration info
                                        if (!mbexItem.IsImageFile && item.AttachmentType == AttachmentType.Recording)
                                        {
                                            // A duration is read only for non-image files of
                                            // recording attachments.
                                            mbexItem.Duration = GetRecordingDuration(copyPath);
                                        }
                                        mbexItem.AttachFilePath = copyPath;
                                        //add backup file transfer
                                        mbexItem.BackFileName = mbRecord.key;
                                        attachDetailList.Add(mbexItem);
                                    }
                                }
                            }
                            item.AttachDetailList = attachDetailList;
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(_attachmentsPath) && Directory.Exists(_attachmentsPath))
            {
                foreach (var item in AttachmentList)
                {
                    // Only FileName values rooted at ~/Library/SMS/ can be mapped. Example:
                    // ~/Library/SMS/Attachments/ab/12/IMG.jpg becomes the folder path plus
                    // \ab\12\IMG.jpg.
                    if (!string.IsNullOrEmpty(item.FileName) && item.FileName.StartsWith("~/Library/SMS/"))
                    {
                        string filePath = item.FileName.Replace("~/Library/SMS/Attachments", _attachmentsPath).Replace("/", "\\");
                        if (File.Exists(filePath))
                        {
                            item.AttachmentType = CheckAttachemntType(filePath);
                            if (item.AttachmentType == AttachmentType.File || item.AttachmentType == AttachmentType.Recording)
                            {
                                item.IsFile = true;
                            }
                            else
                            {
                                item.IsFile = false;
                            }
                            List<AttachDetailModel> attachDetailList = new List<AttachDetailModel>();

                            string filePathName = Path.GetDirectoryName(filePath);

                            // Every file in the attachment's folder is listed, not only the named
                            // one, so preview files stored next to it show up as extra details.
                            var files = Directory.GetFiles(filePathName);
                            foreach (var itemFile in files)
                            {
                                FileInfo attFile = new FileInfo(itemFile);
                                // Names are lowercased here because CheckAttachmentIsImage matches
                                // lowercase extensions only.
                                string fileName = !string.IsNullOrEmpty(attFile.Name) ? attFile.Name.ToLower() : "";
                                AttachDetailModel detailInfo = new AttachDetailModel()
                                {
                                    IsPerviewImage = CheckIsPerviewImage(item, fileName),
                                    IsImageFile = CheckAttachmentIsImage(fileName),
                                };
                                if (!detailInfo.IsImageFile && item.AttachmentType == AttachmentType.Recording)
                                {
                                    detailInfo.Duration = GetRecordingDuration(itemFile);
                                }
                                detailInfo.FileName = fileName;
                                detailInfo.FileSize = attFile.Length;
                                detailInfo.AttachFilePath = itemFile;
                                attachDetailList.Add(detailInfo);
                            }
                            item.AttachDetailList = attachDetailList;
                        }
                    }
                }
            }
        }

        private bool CheckIsPerviewImage(AttachmentModel item, string fileName)
        {
            // For image or unknown attachments, a file counts as a preview only when its name
            // contains preview_. For video, recording or other files, any image file counts as a
            // preview. Example: a .mov attachment with a sibling clip.jpg marks clip.jpg as a
            // preview.
            bool isPerviewImage = false;
            if (item.AttachmentType == AttachmentType.Image || item.AttachmentType == AttachmentType.Unkown)
            {
                if (fileName.Contains("preview_"))
                {
                    isPerviewImage = true;
                }
            }
            else
            {
                if (CheckAttachmentIsImage(fileName))
                {
                    isPerviewImage = true;
                }
            }
            return isPerviewImage;
        }


        /// <summary>
        /// Analyzation attachment info data
        /// </summary>
        /// <param name="attchmentObj">attchmentObj</param>
        /// <returns>key is tag,value is the 38 hex string</returns>
        private Dictionary<string, object> AnalyzeAttachmentInfoData(object attchmentObj)
        {
            // Splits the madrid attachment blob into fixed-size chunks. The byte at offset 66
            // decides whether the header is 66 or 103 bytes. After that, 38-byte tag chunks
            // alternate with 4-byte separators until the index lands on the final byte.
            byte[] bytes = (Byte[])attchmentObj;
            Dictionary<string, object> datas = new Dictionary<string, object>();
            byte[] header66 = new byte[1];
            header66[0] = bytes[66];
            string tagStr = Encoding.ASCII.GetString(header66);
            byte[] tmpHeaderByte = null;
            int index = 0;
            // Example: with a '$' at byte 66 and a 105-byte blob, one tag chunk covers bytes 66 to
            // 103. Index 104 then equals Length - 1, so byte 104 is stored under "f" and the loop
            // ends.
            if (tagStr == "$")
            {
                index = 66;
                tmpHeaderByte = new byte[66];
            }
            else
            {
                index = 103;
                tmpHeaderByte = new byte[103];
            }
            for (int i = 0; i < index; i++)
            {
                tmpHeaderByte[i] = bytes[i];
            }
            datas.Add("head", tmpHeaderByte);
            string key = "";
            // A blob whose length does not line up with this pattern makes the copy read past the
            // end and throw. Dictionary.Add also throws on a repeated tag. Both reach the caller's
            // catch.
            while (true)
            {
                byte[] bytesLeftHalf = new byte[38];
                for (int i = 0; i < 38; i++)
                {
                    bytesLeftHalf[i] = bytes[index];
                    ++index;
                }
                string tag = Encoding.ASCII.GetString(bytesLeftHalf);
                // The cleaned chunk text becomes the key, and the raw chunk bytes are stored as
                // the value.
                if (!string.IsNullOrEmpty(tag))
                {
                    tag = tag.Replace("$", "").Replace("?", "");
                    datas.Add(tag, bytesLeftHalf);
                    key = tag;
                }
                if (index == bytes.Length - 1)
                {
                    byte[] lastbyte = new byte[1];
                    lastbyte[0] = bytes[index];
                    datas.Add("f", lastbyte);
                    break;
                }
                //split key tag
                byte[] spaceByte = new byte[4];
                for (int j = 0; j < 4; j++)
                {
                    spaceByte[j] = bytes[index];
                    ++index;
                }
                // Separators are keyed by the most recent tag, so each follows the chunk it came
                // after.
                datas.Add("spac-" + key, spaceByte);
            }
            return datas;
        }

        private string CreateSelectAttachmentWhereSQL(Dictionary<string, object> AttDictionary)
        {
            // Builds the body of an SQL IN list from the parsed blob keys. An empty result tells
            // the caller to skip the attachment query.
            string selectWherestr = "";
            StringBuilder strSB = new StringBuilder();
            foreach (var item in AttDictionary)
            {
                // Keeps keys longer than ten characters that contain a hyphen, which leaves out
                // "head" and "f". Single quotes are doubled so each key stays one SQL string
                // literal.
                if (item.Key.Length > 10 && item.Key.Contains("-"))
                {
                    strSB.Append("'");
                    strSB.Append(item.Key.Replace("'", "''"));
                    strSB.Append("',");
                }
            }
            if (strSB.Length > 0)
            {
                //remove the last item
                selectWherestr = strSB.ToString();
                if (!string.IsNullOrEmpty(selectWherestr))
                {
                    // Drops the trailing comma. Example: two keys give 'a-…','b-…'.
                    selectWherestr = selectWherestr.Remove(selectWherestr.Length - 1, 1);
                }
            }
            return selectWherestr;
        }

        private byte[] QueryContactImage(int dbid)
        {
            // Returns the thumbnail bytes for one contact record, or null when there is no
            // thumbnail database, no matching row, or an exception, which is logged.
            byte[] imageBytes = null;
            try
            {
                if (string.IsNullOrEmpty(_contactImageDb) && _isFromBackup)
                {
                    GetBackupContactDBPath();
                }
                if (string.IsNullOrEmpty(_contactImageDb))
                {
                    return null;
                }
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + this._contactImageDb + ";Version=3;"))
                {
                    conn.Open();
                    using (var cmd = new SqliteCommand(conn))
                    {
                        // Only the format-0 thumbnail is fetched, and only the first matching row
                        // is used.
                        cmd.CommandText = "select record_id,data from ABThumbnailImage where format=0 and record_id=" + dbid;
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                if (reader["data"] != DBNull.Value)
                                {
                                    imageBytes = (Byte[])reader["data"];
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("dbid not exist or image is empty");
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("reader contact image in Message error:" + ex.StackTrace.ToString());
            }
            return imageBytes;
        }

        private void QueryContactInfo(List<SMSChatModel> chatList, bool isIos5)
        {
            // Fills names and thumbnails for each chat from the address book, opening its own
            // connection and reusing one parameterized command. Returns early with only a log line
            // when the chat list or the database is missing.
            if (chatList == null || chatList.Count == 0)
            {
                LogMessager.WriteInfo("Lost SMS Chat Source Data.");
                return;
            }
            if (string.IsNullOrEmpty(_contactdb) || !File.Exists(_contactdb))
            {
                LogMessager.WriteInfo("Not Found AddressBook.sqlitedb");
                return;
            }
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + this._contactdb + ";Version=3;"))
            {
                conn.Open();
                StringBuilder sqlBuilder = new StringBuilder();
                using (var cmd = new SqliteCommand(conn))
                {
                    foreach (var item in chatList)
                    {
                        sqlBuilder.Clear();
                        if (isIos5)
                        {
                            sqlBuilder.Append("select ROWID, First as c0First,Last as c1last,Middle as c2Middle from ABMultiValue,ABPerson where value like ");
                            sqlBuilder.Append("@chatIdentifier and ABMultiValue.record_id=ABPerson.ROWID");
                        }
                        else
                        {
                            sqlBuilder.Append("select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
                            sqlBuilder.Append("@chatIdentifier");
                        }

                        cmd.CommandText = sqlBuilder.ToString();
                        cmd.Parameters.Clear();
                        // The identifier is wrapped in % wildcards, so any stored value containing
                        // it matches. Example: 12345 matches +1 12345 as well. Only the first
                        // matching row is used.
                        cmd.Parameters.AddWithValue("@chatIdentifier", "%" + item.ChatIdentifier + "%");
                        try
                        {
                            using (var reader = cmd.ExecuteReader())
                            {
                                // Blank identifiers are skipped before reading, since "%%" would
                                // match every contact.
                                if (!string.IsNullOrWhiteSpace(item.ChatIdentifier) && reader.Read())
                                {
                                    int dbid = -1;
                                    if (isIos5)
                                    {
                                        // The older schema returns the person ROWID and the newer
                                        // one the full-text docid. Either is passed to
                                        // QueryContactImage as the record id.
                                        dbid = Convert.ToInt32(reader["ROWID"]);
                                    }
                                    else
                                    {
                                        dbid = Convert.ToInt32(reader["docid"]);
                                    }
                                    if (dbid != -1)
                                    {
                                        item.FirstName = reader["c0First"] != null ? reader["c0First"].ToString() : "";
                                        item.LastName = reader["c1last"] != null ? reader["c1last"].ToString() : "";
                                        item.MiddName = reader["c2Middle"] != null ? reader["c2Middle"].ToString() : "";
                                        item.ImageBytes = QueryContactImage(dbid);
                                        item.ContactName = item.FirstName + " " + item.LastName;
                                    }
                                }
                                // The identifier is used as the name when no contact matched. This
                                // matters mainly for older-schema chats, which start without a
                                // ContactName.
                                if (string.IsNullOrEmpty(item.ContactName))
                                {
                                    item.ContactName = item.ChatIdentifier;
                                }
                            }
                        }
                        catch (SqliteException ex)
                        {
                            LogMessager.WriteInfo("Message error:" + ex.StackTrace.ToString());
                        }
                    }
                }
                conn.Close();
            }
        }

        private string GetMessageTempPath()
        {
            // Without a device, each call creates a new GUID-named program temp folder, so copies
            // made in backup mode go into separate folders. With a device, the session temp folder
            // is shared and reused.
            string tempPath = "";
            if (_ipod == null) //Backup
            {
                tempPath = CommonTools.GetProgramTempPath(System.Guid.NewGuid().ToString().Replace("-", ""));
            }
            else  //Extract
            {
                tempPath = _ipod.Session.TempFilesPath;
            }
            tempPath = Path.Combine(tempPath, "SMS Temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }


        private string GetMessageAttTempPath()
        {
            // Always under the device session's temp folder. Both levels are created if missing.
            string tempPath = Path.Combine(_ipod.Session.TempFilesPath, "SMS Temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            tempPath = Path.Combine(tempPath, "Attachments");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Add the backup database to temp directory
        /// </summary>
        /// <param name="backupPath"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private string CopyDataBaseFromBackupToTemp(string backupPath, string databaseName)
        {
            // Copies or decrypts a named database from the backup into the temp folder and returns
            // its path. It returns null when the manifest has no record, the stored file is
            // missing, or the copy fails. _manifestManager must already be set.
            MBFileRecord sqlitePath = _manifestManager.GetContactDataBaseFile(databaseName);
            if (!string.IsNullOrEmpty(sqlitePath.key))
            {
                string copyFile = Path.Combine(backupPath, sqlitePath.key);
                if (!File.Exists(copyFile))
                {
                    return null;
                }
                string tempPath = GetMessageTempPath();
                string dbPath = Path.Combine(tempPath, databaseName);
                if (File.Exists(dbPath))
                {
                    try
                    {
                        File.Delete(dbPath);
                    }
                    catch (Exception)
                    {
                        // As with sms.db, a locked old copy makes the method fall back to a
                        // timestamp-named subfolder path.
                        dbPath = Path.Combine(Path.Combine(tempPath, DateTime.Now.ToString("yyyyMMddHHMMss")), databaseName);
                    }
                }
                try
                {
                    // Decryption is used only when the chosen candidate is encrypted. Path
                    // constructors leave messageItem null, so they copy the file directly.
                    if (messageItem != null && messageItem.IsEncrypted)
                    {
                        messageItem.Decription.DecryptSingleFile(sqlitePath, backupPath, dbPath);
                    }
                    else
                    {
                        File.Copy(copyFile, dbPath);
                    }
                    if (File.Exists(dbPath))
                    {
                        return dbPath;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        private AttachmentType CheckAttachemntType(string fileName)
        {
            // Checks are made on the lowercased name. Example: voice.amr gives Recording, clip.MOV
            // gives Video, IMG.JPG gives Image and notes.pdf gives File. Unkown is returned only
            // for an empty name.
            if (string.IsNullOrEmpty(fileName))
            {
                return AttachmentType.Unkown;
            }
            fileName = fileName.ToLower();
            if (fileName.EndsWith("amr"))
            {
                return AttachmentType.Recording;
            }
            else if (fileName.EndsWith("mov"))
            {
                return AttachmentType.Video;
            }
            else if (fileName.EndsWith(".png") || fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg") || fileName.EndsWith(".gif") || fileName.EndsWith(".bmp"))
            {
                return AttachmentType.Image;
            }
            else
            {
                return AttachmentType.File;
            }
        }

        private bool CheckAttachmentIsImage(string fileName)
        {
            // Case-sensitive extension test, so a name with an uppercase extension such as .JPG
            // returns false unless the caller lowercased it.
            if (!fileName.EndsWith(".png") && !fileName.EndsWith(".jpg") && !fileName.EndsWith(".jpeg") && !fileName.EndsWith(".gif") && !fileName.EndsWith(".bmp"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add the Recording Duration info
        /// </summary>
        /// <param name="filePath"></param>
        private uint GetRecordingDuration(string filePath)
        {
            // Returns 0 when the media library reports no version string, which happens when it
            // cannot be used, or when opening or reading the file fails.
            uint duration = 0;
            MediaTypeDll mtd = new MediaTypeDll();
            if (mtd.Option("Info_Version", "").Length == 0)
            {
                return 0;
            }
            mtd.Option("Info_Parameters");
            mtd.Option("Info_Codecs");
            try
            {
                mtd.Open(filePath);
                // The duration string is rounded to two decimals and then cast, which drops the
                // fraction. Example: "1234.567" becomes 1234.57 and then 1234.
                duration = (uint)Math.Round(Convert.ToDouble(mtd.Get(StreamKind.Audio, 0, "Duration")), 2);
            }
            catch
            {
            }
            mtd.Close();
            return duration;
        }

        private void ProgressCompleteEvent()
        {
            // Backup completion becomes a true result on BackupCompleteEvent.
            if (BackupCompleteEvent != null)
            {
                this.BackupCompleteEvent(true);
            }
        }

        private void ProgressErrorEvent(string messID, params object[] parms)
        {
            // The error is reported through ExtractMessageDataEvent with its own message id,
            // passing the original parameters along but not the original id, before the false
            // result is raised.
            ExtractMessageDataEvent("Message_id_2", parms);
            if (BackupCompleteEvent != null)
            {
                this.BackupCompleteEvent(false);
            }
        }

        private void ProgressMessageEvent(string messID, params object[] parms)
        {
            ExtractMessageDataEvent(messID, parms);
        }

        private void ProgressValueEvent(int progressValue)
        {
            // Progress values are forwarded under one fixed message id with the value as the only
            // parameter.
            ExtractMessageDataEvent("Message_id_3", progressValue);
        }

        #endregion  Method
    }
}
