/*
 * Backs up and restores media-library database files on a device reached through IPod.FileSystem.
 * BackupDBFile runs three passes in order. The iTunes pass copies iTunesCDB and then the SQLite,
 * artwork, iTunesDB, ringtone and iTunesSD files into one dated folder under the iTunes folder's
 * Backup directory. The SQLite pass copies the iTunes Library.itlp files, and the iBooks pass
 * copies book plists under Books/Backup. Each dated folder mirrors the source path below the
 * drive, as built by CreateDictory, so RestoreBackupFile can copy a chosen backup folder's tree
 * straight back onto the drive root; ClearOldData prunes dated folders after each new backup, and
 * every pass reads one static file-name table built when getInstence first creates the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using LormeMex.Entity;

namespace LormeMex
{
    /// <summary>
    /// Holds no per-instance state; every method reads the shared static file-name table, so an
    /// instance matters only as the access point returned by getInstence.
    /// </summary>
    public class DBFileBackUp
    {
        /// <summary>
        /// Maps each BackUpFileEnum name, as returned by ToString, to the file names copied for
        /// that category; a lookup with a name that has no entry, such as All, throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, List<string>> _filePathDic;

        /// <summary>
        /// The backup methods use member names through ToString, not the numeric values, as keys
        /// into _filePathDic, so renaming a member changes its key.
        /// </summary>
        public enum BackUpFileEnum
        {
            All = 0,
            iTunesCDB = 1,
            SqliteDB = 2,
            IOS5SqliteDB = 3,
            ArtworkDB = 4,
            iTunesDB = 5,
            Ringtone = 6,
            iBooks = 7,
            iTunesSD = 8,
            PhotoDB = 9,
            BackupFileLog = 10
        }

        /// <summary>
        /// Set by the first getInstence call and returned unchanged by every later call.
        /// </summary>
        private static DBFileBackUp _instence;

        private DBFileBackUp()
        {
            // The table is static, so constructing again would keep the existing table rather than
            // rebuild it.
            if (_filePathDic == null)
            {
                _filePathDic = CreateFileNameDirectory();
            }
        }

        /// <summary>
        /// Copies ArtworkDB from the device's iTunes folder into backupFolder, which the caller
        /// passes as the deepest folder returned by CreateDictory, so the copy sits at the same
        /// relative path as the source. Nothing happens if backupFolder is missing, and absent
        /// source files are skipped.
        /// </summary>
        private void BackUpArtworkDB(IPod iPod, string backupFolder)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.ArtworkDB.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);

            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                string sourcePath = "";
                string targetPath = "";

                foreach (string fileName in fileNames)
                {
                    sourcePath = Path.Combine(sourceRoot, fileName);
                    targetPath = Path.Combine(backupFolder, fileName);
                    if (iPod.FileSystem.FileExists(sourcePath))
                    {
                        BackupFile(iPod, sourcePath, targetPath);
                    }
                }
            }
        }

        /// <summary>
        /// 备份用户数据文件
        /// </summary>
        public void BackupDBFile(IPod iPod)
        {
            // The three passes share one try block, so an exception in the iTunes pass skips the
            // SQLite and iBooks passes, and every failure is swallowed without a result reaching
            // the caller.
            try
            {
                // Must run before BackUpSqliteDB: on a device with no earlier backups it creates
                // today's -original folder, which BackUpSqliteDB then picks as its destination.
                BackUpiTunesCDB(iPod);

                BackUpSqliteDB(iPod);

                BackUpiBooks(iPod);
            }
            catch { }
        }

        /// <summary>
        /// Copies only when the source exists and has nonzero length, so empty files are never
        /// written to the backup; the target folder has to exist already, and the shown callers
        /// create it first.
        /// </summary>
        private static void BackupFile(IPod iPod, string SourcePath, string TargetPath)
        {
            if (iPod.FileSystem.FileExists(SourcePath) && iPod.FileSystem.GetFileLength(SourcePath) > 0)
            {
                iPod.FileSystem.CopyFile(SourcePath, TargetPath);
            }
        }

        /// <summary>
        /// Backs up book plists from the drive's Books folder into Books/Backup/yyyy-MM-dd plus the
        /// mirrored Books path. Work happens only the first time per day: if today's folder already
        /// exists, nothing is copied and no pruning runs.
        /// </summary>
        private void BackUpiBooks(IPod iPod)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.iBooks.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, "Books");
            //Books/Backup/{yyyy-MM-dd}
            if (iPod.FileSystem.DirectoryExists(sourceRoot))
            {
                //Books/Backup
                string backupPath = Path.Combine(sourceRoot, "Backup");
                if (!iPod.FileSystem.DirectoryExists(backupPath))
                {
                    iPod.FileSystem.CreateDirectory(backupPath);
                }

                string currDateBackupPath = Path.Combine(backupPath, DateTime.Now.ToString("yyyy-MM-dd"));
                if (!iPod.FileSystem.DirectoryExists(currDateBackupPath))
                {
                    iPod.FileSystem.CreateDirectory(currDateBackupPath);
                    // The target becomes the deepest mirrored folder; the drive-relative part of
                    // the source root is Books, so the files land in
                    // Books/Backup/yyyy-MM-dd/Books.
                    currDateBackupPath = CreateDictory(iPod, currDateBackupPath, sourceRoot);

                    if (iPod.FileSystem.DirectoryExists(currDateBackupPath))
                    {
                        string sourcePath = "";
                        string targetPath = "";
                        foreach (string fileName in fileNames)
                        {
                            sourcePath = Path.Combine(sourceRoot, fileName);
                            targetPath = Path.Combine(currDateBackupPath, fileName);
                            if (iPod.FileSystem.FileExists(sourcePath))
                            {
                                BackupFile(iPod, sourcePath, targetPath);
                            }
                        }
                    }
                    //清除旧数据方法
                    ClearOldData(iPod, backupPath);
                }
            }
        }

        /// <summary>
        /// Same copy pattern as BackUpArtworkDB, for the three MediaLibrary.sqlitedb files; the
        /// -shm and -wal companions are copied as separate files in list order.
        /// </summary>
        private void BackUpIOS5SqliteDB(IPod iPod, string backupFolder)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.IOS5SqliteDB.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder) && iPod.FileSystem.DirectoryExists(backupFolder))
            {
                string sourcePath = "";
                string targetPath = "";

                foreach (string fileName in fileNames)
                {
                    sourcePath = Path.Combine(sourceRoot, fileName);
                    targetPath = Path.Combine(backupFolder, fileName);
                    if (iPod.FileSystem.FileExists(sourcePath))
                    {
                        BackupFile(iPod, sourcePath, targetPath);
                    }
                }
            }
        }


        /// <summary>
        /// 备份iTunesCDB文件
        /// </summary>
        private void BackUpiTunesCDB(IPod iPod)
        {
            // Backup folders made here live in Backup directly under the iTunes folder, which
            // GetAllBackupFolderName lists and RestoreBackupFile restores from.
            List<string> fileNames = _filePathDic[BackUpFileEnum.iTunesCDB.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            //备份文件,yyyy-mm-dd
            if (iPod.FileSystem.DirectoryExists(sourceRoot))
            {
                string backupRoot = Path.Combine(sourceRoot, "Backup");//Backup
                if (!iPod.FileSystem.DirectoryExists(backupRoot))
                    iPod.FileSystem.CreateDirectory(backupRoot);


                //原始备份文件夹
                string currDateBackupPath = DateTime.Now.ToString("yyyy-MM-dd");
                // A null or empty folder list in Backup is taken as no earlier backup, so today's
                // folder gets the -original suffix; ClearOldData skips names ending in -original,
                // so that first backup is never pruned.
                List<FileInfoEntity> backupFolderLst = iPod.FileSystem.GetAllFolders(backupRoot);
                if (backupFolderLst == null || backupFolderLst.Count <= 0)
                {
                    currDateBackupPath += "-original";
                }

                //已经有了原始备份文件夹，则不创建普通备份文件夹
                string originalBackupPath = Path.Combine(backupRoot, currDateBackupPath + "-original");
                // The check appends -original to currDateBackupPath as it now stands; on a first
                // backup that name already ends in -original, so the checked path carries the
                // suffix twice. On a later run, an existing -original folder for today makes the
                // whole pass do nothing.
                if (!iPod.FileSystem.DirectoryExists(originalBackupPath))
                {
                    //创建备份文件夹
                    string backupFolder = Path.Combine(backupRoot, currDateBackupPath);
                    // Today's folder is filled at most once; a second call on the same day finds
                    // it and skips copying, the helper passes and pruning.
                    if (!iPod.FileSystem.DirectoryExists(backupFolder))
                    {
                        iPod.FileSystem.CreateDirectory(backupFolder);

                        // From here backupFolder points at the mirrored iTunes folder path inside
                        // the dated folder, and each helper below writes its files there.
                        backupFolder = CreateDictory(iPod, backupFolder, sourceRoot);

                        //创建各级目录
                        if (iPod.FileSystem.DirectoryExists(backupFolder))
                        {
                            string sourcePath = "";
                            string targetPath = "";
                            //iTunesCDB--------
                            foreach (string fileName in fileNames)
                            {
                                sourcePath = Path.Combine(sourceRoot, fileName);
                                targetPath = Path.Combine(backupFolder, fileName);

                                if (iPod.FileSystem.FileExists(sourcePath))
                                {
                                    BackupFile(iPod, sourcePath, targetPath);
                                }
                            }
                        }
                        //iOS5SqliteDB
                        BackUpIOS5SqliteDB(iPod, backupFolder);
                        //ArtworkDB
                        BackUpArtworkDB(iPod, backupFolder);
                        //iTunesDB
                        BackUpiTunesDB(iPod, backupFolder);
                        //Ringtone
                        BackUpRingtone(iPod, backupFolder);
                        //iTunesSD
                        BackUpiTunesSD(iPod, backupFolder);

                        //清除旧数据方法
                        ClearOldData(iPod, backupRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Same copy pattern for the iTunesDB file, into the mirrored backup folder.
        /// </summary>
        private void BackUpiTunesDB(IPod iPod, string backupFolder)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.iTunesDB.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                string sourcePath = "";
                string targetPath = "";

                foreach (string fileName in fileNames)
                {
                    sourcePath = Path.Combine(sourceRoot, fileName);
                    targetPath = Path.Combine(backupFolder, fileName);
                    if (iPod.FileSystem.FileExists(sourcePath))
                    {
                        BackupFile(iPod, sourcePath, targetPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same copy pattern for the iTunesSD file, into the mirrored backup folder.
        /// </summary>
        private void BackUpiTunesSD(IPod iPod, string backupFolder)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.iTunesSD.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                string sourcePath = "";
                string targetPath = "";

                foreach (string fileName in fileNames)
                {
                    sourcePath = Path.Combine(sourceRoot, fileName);
                    targetPath = Path.Combine(backupFolder, fileName);
                    if (iPod.FileSystem.FileExists(sourcePath))
                    {
                        BackupFile(iPod, sourcePath, targetPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same copy pattern for Ringtones.plist, into the mirrored backup folder.
        /// </summary>
        private void BackUpRingtone(IPod iPod, string backupFolder)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.Ringtone.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                string sourcePath = "";
                string targetPath = "";

                foreach (string fileName in fileNames)
                {
                    sourcePath = Path.Combine(sourceRoot, fileName);
                    targetPath = Path.Combine(backupFolder, fileName);
                    if (iPod.FileSystem.FileExists(sourcePath))
                    {
                        BackupFile(iPod, sourcePath, targetPath);
                    }
                }
            }
        }


        /// <summary>
        /// 备份SqliteDB文件
        /// </summary>
        private void BackUpSqliteDB(IPod iPod)
        {
            List<string> fileNames = _filePathDic[BackUpFileEnum.SqliteDB.ToString()];
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);

            if (iPod.FileSystem.DirectoryExists(sourceRoot))
            {
                string backupRoot = Path.Combine(sourceRoot, "Backup");//Backup
                if (!iPod.FileSystem.DirectoryExists(backupRoot))
                    iPod.FileSystem.CreateDirectory(backupRoot);

                // currTime holds the iTunes folder path with the drive letter removed, unless the
                // path starts with a slash, in which case it is used as is.
                string currTime = !iPod.FileSystem.ITunesFolderPath.StartsWith("/") ? iPod.FileSystem.ITunesFolderPath.Replace(iPod.FileSystem.DriveLetter, "") : iPod.FileSystem.ITunesFolderPath;//iTunes Control/iTunes/, /var/mobile/Media, 未越狱设备
                // The library folder is looked up at this drive-relative path rather than under
                // sourceRoot; if it is not found the pass does nothing.
                if (iPod.FileSystem.DirectoryExists(Path.Combine(currTime, @"iTunes Library.itlp")))
                {
                    string currDateBackupPath = DateTime.Now.ToString("yyyy-MM-dd");
                    string originalBackupRoot = backupRoot + "/" + currDateBackupPath + "-original";
                    string backupFolder = "";

                    //是否有原始备份，有则直接备份到原始备份文件夹
                    if (iPod.FileSystem.DirectoryExists(originalBackupRoot))
                    {
                        // Example: with currTime equal to A/B and today's -original folder
                        // present, the target is Backup/yyyy-MM-dd-original/A/B/iTunes
                        // Library.itlp; a currTime starting with a slash gets no extra separator.
                        backupFolder = originalBackupRoot + (currTime.StartsWith("/") ? "" : "/") + currTime + "/iTunes Library.itlp";
                    }
                    else
                    {
                        // Without today's -original folder, the same relative path goes under the
                        // plain date folder, which BackUpiTunesCDB may already have created
                        // earlier in the same BackupDBFile run.
                        backupFolder = backupRoot + "/" + currDateBackupPath + (currTime.StartsWith("/") ? "" : "/") + currTime + "/iTunes Library.itlp";
                    }

                    // Copying and pruning happen only when this library folder is new, so the
                    // library is copied at most once per day for a given destination.
                    if (!iPod.FileSystem.DirectoryExists(backupFolder))
                    {
                        iPod.FileSystem.CreateDirectory(backupFolder);

                        // This second DirectoryExists call is the only check that creation worked;
                        // if it fails, no files are copied but pruning still runs.
                        if (iPod.FileSystem.DirectoryExists(backupFolder))
                        {
                            string sourcePath = "";
                            string targetPath = "";
                            // Files are read from the library folder under sourceRoot and keep
                            // their names, side by side in the target folder.
                            string libSourceRoot = Path.Combine(sourceRoot, "iTunes Library.itlp");
                            foreach (string fileName in fileNames)
                            {
                                sourcePath = Path.Combine(libSourceRoot, fileName);
                                targetPath = Path.Combine(backupFolder, fileName);
                                if (iPod.FileSystem.FileExists(sourcePath))
                                {
                                    BackupFile(iPod, sourcePath, targetPath);
                                }
                            }
                        }

                        //清除旧数据方法
                        ClearOldData(iPod, backupRoot);
                        // Also prunes dated folders in a Backup subfolder inside the library
                        // folder, a directory this method does not write to.
                        ClearOldData(iPod, Path.Combine(sourceRoot, Path.Combine("iTunes Library.itlp", "Backup")));
                    }
                }
            }
        }

        //清除备份文件夹中的旧数据，保留最近三个备份
        private static void ClearOldData(IPod iPod, string backupRoot)
        {
            // A non-null provider is cast to IPhoneConnector.IPhone and its folders are listed
            // through it; a null provider means the folders are read with System.IO instead, and
            // both branches then apply the same keep-three rule.
            object iPhoneConnector = iPod.FileSystem.GetProvider();
            if (iPhoneConnector != null)
            {
                List<IPhoneConnector.IPhoneFileInfo> dirList = ((IPhoneConnector.IPhone)iPhoneConnector).GetItemsInDirectory(backupRoot, IPhoneConnector.DirectoryItems.Folders);
                string name = "";
                if (dirList != null && dirList.Count() > 0)
                {
                    List<DateTime> dateLst = new List<DateTime>();
                    foreach (IPhoneConnector.IPhoneFileInfo dirInfo in dirList)
                    {
                        name = dirInfo.Name;
                        // Folders ending in -original are never candidates, and names that
                        // Convert.ToDateTime cannot parse under the current culture are dropped by
                        // the empty catch, so neither kind is ever deleted.
                        if (!name.EndsWith("-original"))
                        {
                            try
                            {
                                dateLst.Add(Convert.ToDateTime(name));
                            }
                            catch { }
                        }
                    }

                    // Sorts newest first by calendar day and keeps the first three. Example: five
                    // dated folders sorted d1 to d5 lead to deleting d4 and d5 only; with three or
                    // fewer nothing is removed.
                    List<DateTime> newLst = dateLst.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ThenByDescending(x => x.Day).ToList();
                    if (newLst != null)
                    {
                        for (int i = 0; i < newLst.Count; i++)
                        {
                            if (i >= 3)
                            {
                                // The path to delete is rebuilt from the parsed date in yyyy-MM-dd
                                // form, so only folders named in exactly that form are matched; a
                                // failed delete is ignored and the loop goes on.
                                string removeDic = Path.Combine(backupRoot, newLst[i].ToString("yyyy-MM-dd"));
                                try { iPod.FileSystem.DeleteItem(removeDic); }
                                catch { }
                            }
                        }
                    }
                }
            }
            else
            {
                // Directory.GetDirectories returns full paths, so DirectoryInfo.Name extracts each
                // folder name before parsing; it throws DirectoryNotFoundException if backupRoot
                // does not exist.
                string[] folderNames = Directory.GetDirectories(backupRoot);
                if (folderNames != null && folderNames.Count() > 0)
                {
                    List<DateTime> dateLst = new List<DateTime>();
                    foreach (string folderName in folderNames)
                    {
                        if (!new DirectoryInfo(folderName).Name.EndsWith("-original"))
                        {
                            try
                            {
                                dateLst.Add(Convert.ToDateTime(new DirectoryInfo(folderName).Name));
                            }
                            catch { }
                        }
                    }

                    List<DateTime> newLst = dateLst.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ThenByDescending(x => x.Day).ToList();
                    if (newLst != null)
                    {
                        for (int i = 0; i < newLst.Count; i++)
                        {
                            if (i >= 3)
                            {
                                string removeDic = Path.Combine(backupRoot, newLst[i].ToString("yyyy-MM-dd"));
                                // Deletion still goes through iPod.FileSystem.DeleteItem, as in
                                // the provider branch.
                                try { iPod.FileSystem.DeleteItem(removeDic); }
                                catch { }
                            }
                        }
                    }
                }
            }

        }

        //创建备份文件夹目录
        private static string CreateDictory(IPod iPod, string backupFolder, string fileRootPath)
        {
            // Mirrors the folder chain of fileRootPath under backupFolder, creating each missing
            // level, and returns the deepest folder. Example: a fileRootPath whose drive-relative
            // part is A/B creates backupFolder/A, then backupFolder/A/B, and returns the latter.
            string currBackupDic = backupFolder;
            if (!fileRootPath.StartsWith("/"))
            {
                fileRootPath = fileRootPath.Replace(iPod.FileSystem.DriveLetter, "");//iTunes Control/iTunes/, /var/mobile/Media
            }

            // Both separators become backslashes and empty parts are dropped, so leading, trailing
            // or doubled separators add no levels; with no parts left, backupFolder is returned
            // unchanged.
            string[] dicNames = fileRootPath.Replace("/", "\\").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (dicNames.Length > 0)
            {
                foreach (string dicName in dicNames)
                {
                    currBackupDic = Path.Combine(currBackupDic, dicName);
                    if (!iPod.FileSystem.DirectoryExists(currBackupDic))
                        iPod.FileSystem.CreateDirectory(currBackupDic);
                }
            }

            return currBackupDic;
        }

        /// <summary>
        /// Builds a fresh table on each call; every enum name except All gets one entry, since a
        /// duplicate key would make Add throw.
        /// </summary>
        public Dictionary<string, List<string>> CreateFileNameDirectory()
        {
            Dictionary<string, List<string>> fileDic = new Dictionary<string, List<string>>();

            fileDic.Add(BackUpFileEnum.iTunesCDB.ToString(), new List<string>() { "iTunesCDB" });
            fileDic.Add(BackUpFileEnum.SqliteDB.ToString(), new List<string>() { "Dynamic.itdb", "Extras.itdb", "Genius.itdb", "Library.itdb", "Locations.itdb", "Locations.itdb.cbk" });
            fileDic.Add(BackUpFileEnum.IOS5SqliteDB.ToString(), new List<string>() { "MediaLibrary.sqlitedb", "MediaLibrary.sqlitedb-shm", "MediaLibrary.sqlitedb-wal" });
            fileDic.Add(BackUpFileEnum.ArtworkDB.ToString(), new List<string>() { "ArtworkDB" });
            fileDic.Add(BackUpFileEnum.iTunesDB.ToString(), new List<string>() { "iTunesDB" });
            fileDic.Add(BackUpFileEnum.Ringtone.ToString(), new List<string>() { "Ringtones.plist" });
            fileDic.Add(BackUpFileEnum.iBooks.ToString(), new List<string>() { "iBooksData2.plist", "iBooks.plist", "Books.plist" });
            fileDic.Add(BackUpFileEnum.iTunesSD.ToString(), new List<string>() { "iTunesSD" });
            fileDic.Add(BackUpFileEnum.PhotoDB.ToString(), new List<string>() { "Photos.sqlite", "Photos.sqlite-shm", "Photos.sqlite-wal" });
            fileDic.Add(BackUpFileEnum.BackupFileLog.ToString(), new List<string>() { "AppleMobileBackup" });
            return fileDic;
        }

        /// <summary>
        /// Returns null when the iTunes folder or its Backup subfolder is missing; otherwise it
        /// returns whatever GetAllFolders yields for Backup, which holds the dated and -original
        /// folders that BackUpiTunesCDB creates.
        /// </summary>
        public List<FileInfoEntity> GetAllBackupFolderName(IPod iPod)
        {
            List<FileInfoEntity> backupFolderLst = null;
            string sourceRoot = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);

            if (iPod.FileSystem.DirectoryExists(sourceRoot))
            {
                string backupRoot = Path.Combine(sourceRoot, "Backup");//Backup
                if (iPod.FileSystem.DirectoryExists(backupRoot))
                {
                    backupFolderLst = iPod.FileSystem.GetAllFolders(backupRoot);
                }
            }
            return backupFolderLst;
        }

        /// <summary>
        /// The first call constructs the instance, which also builds the file-name table; later
        /// calls return that same instance.
        /// </summary>
        public static DBFileBackUp getInstence()
        {
            if (_instence == null)
            {
                _instence = new DBFileBackUp();
                return _instence;
            }
            else
                return _instence;
        }

        /// <summary>
        /// Copies the tree under filePath into CurrFolderPath, depth first. Subfolders are
        /// recreated and descended only when they hold at least one folder or file, so empty
        /// folders are not recreated; the files of the current folder are copied after all its
        /// subfolders.
        /// </summary>
        private void RecursionRestore(IPod iPod, string CurrFolderPath, string filePath)
        {
            string name = "";
            List<FileInfoEntity> folderLst = iPod.FileSystem.GetAllFolders(filePath);

            int itemcount = 0;
            if (folderLst != null && folderLst.Count > 0)
            {
                List<FileInfoEntity> childFolderLst = null;
                List<FileInfoEntity> childFileLst = null;

                foreach (FileInfoEntity folder in folderLst)
                {
                    // itemcount is reset for each subfolder and counts direct children only, so a
                    // subfolder that holds nothing but empty folders still counts as non-empty and
                    // is created.
                    itemcount = 0;
                    childFolderLst = iPod.FileSystem.GetAllFolders(folder.FilePath);
                    if (childFolderLst != null)
                    {
                        itemcount += childFolderLst.Count;
                    }
                    childFileLst = iPod.FileSystem.GetAllFiles(folder.FilePath);
                    if (childFileLst != null)
                    {
                        itemcount += childFileLst.Count;
                    }

                    if (itemcount > 0)
                    {
                        name = Path.Combine(CurrFolderPath, folder.FileName);
                        if (!iPod.FileSystem.DirectoryExists(name))
                        {
                            iPod.FileSystem.CreateDirectory(name);
                        }

                        RecursionRestore(iPod, name, folder.FilePath);
                    }
                }
            }

            List<FileInfoEntity> fileLst = iPod.FileSystem.GetAllFiles(filePath);
            if (fileLst != null && fileLst.Count > 0)
            {
                foreach (FileInfoEntity file in fileLst)
                {
                    name = Path.Combine(CurrFolderPath, file.FileName);
                    // An existing target file is deleted before the copy, so a restore overwrites
                    // the device's current file.
                    if (iPod.FileSystem.FileExists(name))
                    {
                        iPod.FileSystem.DeleteItem(name);
                    }

                    iPod.FileSystem.CopyFile(file.FilePath, name);
                }
            }
        }

        /// <summary>
        /// Copies the whole tree of BackupFileInfo.FilePath onto the drive root; backups mirror
        /// drive-relative paths, so a dated folder containing A/B/iTunesDB restores to A/B/iTunesDB
        /// on the drive, and files at the backup folder's top level land at the drive root.
        /// </summary>
        public bool RestoreBackupFile(IPod iPod, FileInfoEntity BackupFileInfo)
        {
            bool success = false;
            string backuppath = BackupFileInfo.FilePath;

            if (iPod.FileSystem.DirectoryExists(backuppath))
            {
                try
                {
                    // Any exception stops the walk and leaves success false; files already copied
                    // stay in place. A missing backup folder also returns false without copying
                    // anything.
                    RecursionRestore(iPod, iPod.FileSystem.DriveLetter, backuppath);
                    success = true;
                }
                catch (Exception ex)
                {
                    ex.StackTrace.ToString();
                }
            }


            return success;
        }

    }
}
