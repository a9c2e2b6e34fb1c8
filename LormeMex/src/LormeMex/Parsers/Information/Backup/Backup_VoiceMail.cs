/*
 * Reads the voicemail table of an SQLite database into VoiceMail models, one per row. Text columns
 * are copied as strings, numeric columns are set only when they hold text, and FileName is built
 * from remote_uid. When the table exists, the result is a list even with no rows. Null comes back
 * only when the database cannot be opened or the table is missing, and the connection is closed
 * after any successful open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_VoiceMail : SqliteBase, IBackupVoiceMail
    {
        /// <summary>
        /// 查询语音信箱
        /// 语音文件的命名方式为 UUID文件名.amr
        /// </summary>
        /// <returns></returns>
        public List<VoiceMail> QueryVoicemail()
        {
            List<VoiceMail> modelList = null;
            if (OpenDBCon())
            {
                // A missing table leaves modelList null.
                if (CheckTableExist("voicemail"))
                {
                    // Every column named below must exist, because the reader indexer throws for
                    // an unknown name.
                    string sql = "select * from voicemail";
                    
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            // The list is created before any row is read, so an empty table gives
                            // an empty list rather than null.
                            modelList = new List<VoiceMail>();
                            while (dataReader.Read())
                            {
                                LormeMex.Parsers.Information.Model.VoiceMail model = new LormeMex.Parsers.Information.Model.VoiceMail()
                                {                                   
                                    Sender = dataReader["sender"] != null ? dataReader["sender"].ToString() : "",
                                    RemoteUid = dataReader["remote_uid"] != null ? dataReader["remote_uid"].ToString() : "",
                                    Flags = dataReader["flags"] != null ? dataReader["flags"].ToString() : "",
                                    Token = dataReader["token"] != null ? dataReader["token"].ToString() : ""
                                };
                                // A NULL column becomes an empty string through ToString, so these
                                // numeric fields are only set when a value is present.
                                if (dataReader["callback_num"] != null && !string.IsNullOrEmpty(dataReader["callback_num"].ToString()))
                                {
                                    int callbackNum;
                                    // TryParse keeps CallbackNum at its default instead of
                                    // throwing when the text is not a whole number, for example
                                    // "12a".
                                    if (int.TryParse(dataReader["callback_num"].ToString(), out callbackNum))
                                    {
                                        model.CallbackNum = callbackNum;
                                    }
                                }
                                if (dataReader["date"] != null && !string.IsNullOrEmpty(dataReader["date"].ToString()))
                                {
                                    // Date, Duration, TrashedDate and Expiration are stored as raw
                                    // numbers, with no conversion to DateTime.
                                    model.Date = Convert.ToDouble(dataReader["date"]);
                                }
                                if (dataReader["duration"] != null && !string.IsNullOrEmpty(dataReader["duration"].ToString()))
                                {
                                    model.Duration = Convert.ToDouble(dataReader["duration"]);
                                }
                                if (dataReader["trashed_date"] != null && !string.IsNullOrEmpty(dataReader["trashed_date"].ToString()))
                                {
                                    model.TrashedDate = Convert.ToDouble(dataReader["trashed_date"]);
                                }
                                if (dataReader["expiration"] != null && !string.IsNullOrEmpty(dataReader["expiration"].ToString()))
                                {
                                    model.Expiration = Convert.ToDouble(dataReader["expiration"]);
                                }

                                // For example, remote_uid "42" gives "42.amr". FileName stays
                                // unset when remote_uid is empty.
                                if (!string.IsNullOrEmpty(model.RemoteUid))
                                {
                                    model.FileName = model.RemoteUid + ".amr";
                                }

                                modelList.Add(model);
                            }
                        }
                    }
                    
                }
                // Runs whether or not the voicemail table existed.
                CloseDBCon();
            }
            return modelList;
        }

        /// <summary>
        /// Forwards to the base class field dbPath and must be set before QueryVoicemail.
        /// </summary>
        public string databasePath
        {
            get
            {
                return dbPath;
            }
            set
            {
                dbPath = value;
            }
        }
    }
}
