/*
 * Copies the device's Dynamic.itdb SQLite file from the iTunes Library.itlp folder into the
 * session's temp folder and opens the copy to read play counts, last-played dates and ratings. The
 * constructor checks free disk space, copies the file with up to three attempts and then opens the
 * connection. GetPlayCoutsAndRating reads every row of item_stats into Entry objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mono.Data.Sqlite;

using LormeMex.Exceptions;
using BriviTec.SysLog;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
         public class IOSSqlite:SqliteTables
    {
        protected string _localDynamicFile;

        public IOSSqlite(IPod pod):base(pod)
         {
            var drivInfo = new System.IO.DriveInfo(new DirectoryInfo(_iPod.Session.TempFilesPath).Root.ToString());
            long lAvailFreeSpace = drivInfo.AvailableFreeSpace;
            long lNeedFreeSpace = 0;
            long totalSrclLength = 0;
            long lSrclFileSize = 0;

            // A missing device file counts as 0 bytes, so the space check then passes whenever the
            // drive has any free space.
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\iTunes Library.itlp\Dynamic.itdb"))
            {
                lSrclFileSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + @"\iTunes Library.itlp\Dynamic.itdb");
            }

            totalSrclLength = lSrclFileSize;
            lNeedFreeSpace = totalSrclLength;
            // Free space exactly equal to the file size is treated as too little.
            if (lAvailFreeSpace <= lNeedFreeSpace)
            {
                throw new OutOfDiskSpaceException("MSG_COM_System_Out_Of_Space", new string[] { drivInfo.Name });
            }

            // The local copy is saved under the lowercase name dynamic.itdb.
            _localDynamicFile = Path.Combine(_iPod.Session.TempFilesPath, "dynamic.itdb");
            // Any exception from the copy loop is logged and swallowed, so the constructor goes on
            // to open whatever is at the local path.
            try
            {
                for (int i = 3; i > 0; i--)
                {
                    if (File.Exists(_localDynamicFile))
                    {
                        try
                        {
                            File.Delete(_localDynamicFile);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(ex.StackTrace, LogMessager.LogMessageType.Error);
                        }
                    }
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + @"\iTunes Library.itlp\Dynamic.itdb", _localDynamicFile);

                    // A copy counts as good only when its length matches the device length. After
                    // three mismatches the loop ends and the last copy is used.
                    if (File.Exists(_localDynamicFile) && (new FileInfo(_localDynamicFile)).Length == lSrclFileSize)
                        break;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(ex.StackTrace, LogMessager.LogMessageType.Error);
            }

            _dynamicConnection = new SqliteConnection("Data Source=" + _localDynamicFile + ";Version=3;");
            _dynamicConnection.Open();
        }

         public override List<Entry> GetPlayCoutsAndRating()
         {
             List<Entry> PlayCounts = new List<Entry>();
             // No join filters the rows here, so every item_stats row is read, in item_pid order.
             using (SqliteCommand dbCommand = new SqliteCommand("select item_pid, date_played, play_count_user, user_rating from item_stats order by item_pid", _dynamicConnection))
             {
                 using (var reader = dbCommand.ExecuteReader())
                 {
                     Entry entry = null;
                     while (reader.Read())
                     {
                         // A failure reading the id, count or rating is logged and skips only that
                         // row.
                         try
                         {
                             entry = new Entry() { PersistentID = reader.GetInt64(0).ToString() };
                             // Rounding and then converting to UInt32 means a negative or
                             // oversized date throws. That exception is swallowed, leaving
                             // DateLastPlayed unset while the row is still kept.
                             try
                             {
                                 entry.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(reader.GetDecimal(1))));
                             }
                             catch { }
                             entry.PlayCount = reader.GetInt32(2);
                             //设置rating信息
                             entry.Rating = reader.GetInt32(3);
                             PlayCounts.Add(entry);
                         }
                         catch(Exception e)
                         {
                             LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                         }
                     }
                 }
             }
             return PlayCounts;
         }
    }
}
