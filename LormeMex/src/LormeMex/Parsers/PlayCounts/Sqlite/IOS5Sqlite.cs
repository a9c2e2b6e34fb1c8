/*
 * Copies a device's media library SQLite database, with its -shm and -wal side files, into the
 * session's temp folder and opens the local copy to read play counts, last-played dates and
 * ratings. The constructor first checks free disk space against the summed device file sizes. It
 * then copies each file with up to three attempts, comparing each local length with the device
 * length. GetPlayCoutsAndRating runs one query over the open connection and turns each row into an
 * Entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Exceptions;
using System.IO;
using Mono.Data.Sqlite;
using System.Diagnostics;
using BriviTec.SysLog;


namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    public class IOS5Sqlite : SqliteTables
    {
        protected string _localArtWorkDatFile;
        protected string _localLibraryFile;
        protected string _localLibrarySHMFile;
        protected string _localLibraryWALFile;

        public IOS5Sqlite(IPod pod)
            : base(pod)
        {
            int copyTryCount;
            
            // Free space is measured on the drive that holds the temp folder, taken from the root
            // of TempFilesPath.
            var drivInfo = new System.IO.DriveInfo(new DirectoryInfo(_iPod.Session.TempFilesPath).Root.ToString());
            long lAvailFreeSpace = drivInfo.AvailableFreeSpace;
            long lNeedFreeSpace = 0;
            long totalSrclLength = 0;
            long lSrclFileSize = 0;
            long lSrclFileShmSize = 0;
            long lSrclFileWalSize = 0;

            // Any of the three device files that is missing counts as 0 bytes in the total.
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb"))
            {
                lSrclFileSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb");
            }

            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-shm"))
            {
                lSrclFileShmSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-shm");
            }
           
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-wal"))
            {
                lSrclFileWalSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-wal");
            }

            totalSrclLength = lSrclFileSize + lSrclFileShmSize + lSrclFileWalSize;
            lNeedFreeSpace = totalSrclLength;
            // Throws when free space is at or below the combined size. For example, 100 MB free
            // against a 60 MB database plus a 40 MB log fails, because an equal amount is not
            // enough.
            if (lAvailFreeSpace <= lNeedFreeSpace)
            {
                throw new OutOfDiskSpaceException("MSG_COM_System_Out_Of_Space", new string[] { drivInfo.Name });
            }
            
            // The local names keep the database name plus -shm and -wal in one folder, which is
            // how SQLite finds the side files. Opening the copied database then also reads changes
            // still held in the write-ahead log.
            _localLibraryFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb");
            _localLibrarySHMFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb-shm");
            _localLibraryWALFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb-wal");

            copyTryCount = 3;

            //复制文件
            //复制MediaLibrary.sqlitedb文件
            for (; copyTryCount > 0; copyTryCount--)
            {
                // Any earlier copy is removed first. A failed delete is only logged, and the copy
                // is attempted anyway.
                if (File.Exists(_localLibraryFile))
                {
                    try
                    {
                        File.Delete(_localLibraryFile);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(ex.StackTrace, LogMessager.LogMessageType.Error);
                    }
                }
                _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb", _localLibraryFile);

                // Stops once the local length equals the device length. After three mismatches the
                // loop ends without an error, and the file is used as copied.
                if (File.Exists(_localLibraryFile) && (new FileInfo(_localLibraryFile)).Length == lSrclFileSize)
                    break;
            }

            //复制MediaLibrary.sqlitedb-shm文件
            for (copyTryCount = 3; copyTryCount > 0; copyTryCount--)
            {
                if (File.Exists(_localLibrarySHMFile))
                {
                    try
                    {
                        File.Delete(_localLibrarySHMFile);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(ex.StackTrace, LogMessager.LogMessageType.Error);
                    }
                    }

                // If the device has no -shm file, the old local copy is still deleted and nothing
                // is copied. All three attempts then pass without a match, leaving no local -shm
                // file.
                if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-shm"))
                {
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-shm", _localLibrarySHMFile);
                }

                if (File.Exists(_localLibrarySHMFile) && (new FileInfo(_localLibrarySHMFile)).Length == lSrclFileShmSize)
                    break;
            }

            //复制MediaLibrary.sqlitedb-wal文件
            for (copyTryCount = 3; copyTryCount > 0; copyTryCount--)
            {
                if (File.Exists(_localLibraryWALFile))
                {
                    try
                    {
                        File.Delete(_localLibraryWALFile);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(ex.StackTrace, LogMessager.LogMessageType.Error);
                    }
                }

                if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-wal"))
                {
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + @"\MediaLibrary.sqlitedb-wal", _localLibraryWALFile);
                }

                if (File.Exists(_localLibraryWALFile) && (new FileInfo(_localLibraryWALFile)).Length == lSrclFileWalSize)
                    break;
            }

            // The connection is stored in the inherited _mediaLibraryConnection and stays open for
            // later queries.
            _mediaLibraryConnection = new SqliteConnection("Data Source=" + _localLibraryFile + ";Version=3;");
            _mediaLibraryConnection.Open();
        }

        public override List<Entry> GetPlayCoutsAndRating()
        {
            List<Entry> PlayCounts = new List<Entry>();
            // The inner join keeps only the stats rows whose item_pid also exists in item, and
            // rows come back in item_pid order.
            using (SqliteCommand dbCommand = new SqliteCommand("select a.item_pid, date_played, play_count_user, user_rating from item_stats as a inner join item as b on a.item_pid=b.item_pid order by a.item_pid", _mediaLibraryConnection))
            {
                using (var reader = dbCommand.ExecuteReader())
                {
                    Entry entry = null;
                    while (reader.Read())
                    {
                        // Each row is read inside its own try, so a failure reading the id, count
                        // or rating logs the error and drops only that row.
                        try
                        {
                            // The 64-bit item id becomes the PersistentID as a decimal string.
                            entry = new Entry() { PersistentID = reader.GetInt64(0).ToString() };
                            try
                            {
                                // date_played is rounded to a whole number before conversion, so
                                // 3.6 becomes 4. Any failure here, such as a negative value that
                                // cannot become a UInt32, is ignored, leaving DateLastPlayed unset
                                // while the row is still added.
                                entry.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(reader.GetDecimal(1))));
                            }
                            catch { }
                            entry.PlayCount = reader.GetInt32(2);
                            //设置rating信息
                            entry.Rating = reader.GetInt32(3);
                            PlayCounts.Add(entry);
                        }
                        catch (Exception e)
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
