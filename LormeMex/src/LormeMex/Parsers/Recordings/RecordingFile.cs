using System;
using System.Collections.Generic;
using System.IO;
using BriviTec.SysLog;
using IPhoneConnector;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Recordings
{
    /// <summary>
    /// 设备上的语音备忘录：/Recordings 下的录音文件与其数据库 Recordings.db（表 ZRECORDING）
    /// </summary>
    public class RecordingFile
    {
        private const string RecordingFolder = "/Recordings";
        private const string RecordingDB = "/Recordings/Recordings.db";
        private IPod _iPod;
        private string _localDB;

        private RecordingFile(IPod pod)
        {
            _iPod = pod;
        }

        public static RecordingFile GetRecordingFile(IPod pod)
        {
            return new RecordingFile(pod);
        }

        public void initDevice(IPod pod)
        {
            _iPod = pod;
        }

        /// <summary>
        /// 把设备上的录音数据库拷到电脑；设备上没有数据库或其中没有录音表时返回 false
        /// </summary>
        public bool CheckRecordingDB()
        {
            if (!_iPod.FileSystem.FileExists(RecordingDB))
            {
                LogMessager.WriteInfo("The device has no recordings database.");
                return false;
            }
            string folder = Path.Combine(_iPod.Session.TempFilesPath, "Recordings");
            Directory.CreateDirectory(folder);
            _localDB = Path.Combine(folder, "Recordings.db");
            foreach (string suffix in new string[] { "", "-wal", "-shm" })
            {
                if (File.Exists(_localDB + suffix))
                {
                    File.Delete(_localDB + suffix);
                }
                if (_iPod.FileSystem.FileExists(RecordingDB + suffix))
                {
                    _iPod.FileSystem.CopyFileFromDevice(RecordingDB + suffix, _localDB + suffix);
                }
            }
            using (SqliteConnection connection = Open())
            using (SqliteCommand cmd = new SqliteCommand("select count(*) from sqlite_master where type='table' and name='ZRECORDING'", connection))
            {
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// 读取录音列表（先调用 CheckRecordingDB）；onlyExisting 为 true 时略去设备上已没有文件的录音
        /// </summary>
        public List<RecordingEntry> GetRecordingFile(bool onlyExisting)
        {
            List<RecordingEntry> result = new List<RecordingEntry>();
            using (SqliteConnection connection = Open())
            using (SqliteCommand cmd = new SqliteCommand("select Z_PK, cast(ZDATE as real), ZDURATION, ZCUSTOMLABEL, ZPATH, ZUNIQUEID from ZRECORDING order by ZDATE", connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string fileName = reader.IsDBNull(4) ? "" : Path.GetFileName(reader.GetString(4).Replace('\\', '/'));
                    RecordingEntry entry = new RecordingEntry();
                    entry.Z_PK = Convert.ToInt64(reader.GetValue(0));
                    entry.Pid = entry.Z_PK;
                    entry.Path = RecordingFolder + "/" + fileName;
                    double date = reader.IsDBNull(1) ? 0 : Convert.ToDouble(reader.GetValue(1));
                    entry.Recorded = (long)date;
                    entry.Time = Helpers.GetDateTimeFromTimeStamp2001((uint)date).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    entry.Timelength = reader.IsDBNull(2) ? 0 : (long)Math.Round(Convert.ToDouble(reader.GetValue(2)) * 1000);
                    entry.Name = reader.IsDBNull(3) || reader.GetString(3).Length == 0 ? Path.GetFileNameWithoutExtension(fileName) : reader.GetString(3);
                    entry.Recordingkey = reader.IsDBNull(5) ? null : reader.GetString(5);
                    bool exists = fileName.Length > 0 && _iPod.FileSystem.FileExists(entry.Path);
                    if (!exists && onlyExisting)
                    {
                        continue;
                    }
                    entry.Sizelength = exists ? _iPod.FileSystem.GetFileLength(entry.Path) : 0;
                    entry.Size = entry.Sizelength.ToString();
                    result.Add(entry);
                }
            }
            return result;
        }

        /// <summary>
        /// 删除录音：设备上的文件与数据库中的记录（键为 Pid，值为设备上的文件），再把数据库写回设备
        /// </summary>
        public void DeleteRecording(IPhone phone, Dictionary<int, string> recordings)
        {
            if (!CheckRecordingDB())
            {
                return;
            }
            using (SqliteConnection connection = Open())
            {
                foreach (KeyValuePair<int, string> item in recordings)
                {
                    using (SqliteCommand cmd = new SqliteCommand("delete from ZRECORDING where Z_PK = @pk", connection))
                    {
                        cmd.Parameters.AddWithValue("@pk", item.Key);
                        cmd.ExecuteNonQuery();
                    }
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        phone.DeleteFolder(item.Value);
                    }
                    LogMessager.WriteInfo("Deleted recording " + item.Key + " " + item.Value);
                }
            }
            // 关闭后本地数据库已合并 -wal；设备上旧的 -wal、-shm 一并删除
            foreach (string suffix in new string[] { "-wal", "-shm" })
            {
                _iPod.FileSystem.DeleteFile(RecordingDB + suffix);
            }
            _iPod.FileSystem.CopyFileToDevice(_localDB, RecordingDB);
        }

        private SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + _localDB + ";Version=3;");
            connection.Open();
            return connection;
        }
    }
}
