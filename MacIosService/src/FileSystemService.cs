/*
 * Serves file-management requests for one connected device. RendMessge receives a command
 * dictionary, calls IniFile to bind the device file system, the device provider and the default
 * storage folder, then runs the matching branch. Uploads go through CopyItemToDevice, which picks
 * free device names with CreatFilePath and CreatFolder and streams the bytes with
 * CopyFileToDevice. Downloads go through ExportFile or the device file system's
 * CopyFileFromDevice. Most transfer branches first send a total size, then per-chunk and per-item
 * progress, then a final "ok" state before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using LormeMex;
using LormeMex.IPodDevice;
using LormeMex.Entity;
using System.IO;
using LormeMex.IPodDevice.FileSystems;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using BriviTec.SysLog;
using LormeMex.Transfer;
using LormeMex.Transfer.ResultData;
using IPhoneConnector;

namespace MacIosService
{
    /// <summary>
    /// IniFile rebinds the three protected fields for each handled request, so they describe the
    /// device of the current request and stay null until IniFile first runs.
    /// </summary>
    public class FileSystemService : ServiceBase
    {
        /// <summary>
        /// Device file system of the current device, set by IniFile and read by the listing,
        /// export, delete and rename branches.
        /// </summary>
        protected DeviceFileSystem fileSystem = null;
        /// <summary>
        /// Default device folder for listings. It is the file system's drive letter with
        /// "general_storage" concatenated directly, with no separator added.
        /// </summary>
        protected String _userStoragePath = null;
        protected IPhone _iphone = null;
        /// <summary>
        /// Stop flag checked inside CalculateFolderSize's loops; CalculateFolderSize itself resets
        /// it to false on entry.
        /// </summary>
        private bool IsInterrupteCalcSize = false;

        /// <summary>
        /// Running total of bytes from device uploads that CopyFileToDevice finished completely; a
        /// file cut short adds nothing.
        /// </summary>
        private long CurrentSize=0;

        public FileSystemService()
        {
        }

        /// <summary>
        /// Must run before any branch touches fileSystem, _userStoragePath or _iphone. RendMessge
        /// calls it for every accepted command, so the fields match the device of the request being
        /// served.
        /// </summary>
        protected void IniFile()
        {
            fileSystem = this.device.FileSystem;
            _userStoragePath = this.device.FileSystem.DriveLetter + "general_storage";
            // If the provider is not an IPhone, the cast throws InvalidCastException. A null
            // provider yields null, and folder creation is skipped.
            _iphone = (IPhone)fileSystem.GetProvider();
            // Creates the default storage folder only when it is missing, so later listings of
            // _userStoragePath find it.
            if (_iphone != null && !_iphone.ItemExists(_userStoragePath))
            {
                _iphone.CreateDirectory(_userStoragePath);
            }
        }


        /// <summary>
        /// Adds times plus timeOffset seconds to 1970-01-01 00:00:00. For example, times 0 with
        /// offset 3600 gives 1970-01-01 01:00:00, and the result's Kind is Unspecified.
        /// </summary>
        public DateTime GetDateTimeFromTimeStamp1970(long times, long timeOffset)  
        {
            // One specific input value is not converted; it returns a fixed 1970-01-01 08:00:00
            // regardless of timeOffset.
            if (times != -1164967296L)
            {
                DateTime time1 = new DateTime(1970, 1, 1, 0, 0, 0);
                return time1.AddSeconds(times + timeOffset);
            }
            else
            {
                return new DateTime(1970, 1, 1, 8, 0, 0);
            }
        }

        /// <summary>
        /// 在父目录下创建文件夹
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="fatherFolderPath"></param>
        /// <param name="folderName"></param>
        public String CreatFolder(IPhone phone, String fatherFolderPath, String folderName)
        {
            // A null phone yields "" without touching the device.
            if(phone==null)
            {
                return "";
            }
            // Path.Combine inserts a backslash on Windows, so the path is normalised to forward
            // slashes for the device. For example, "/Docs" plus "a" becomes "/Docs/a".
            string newFolderPath = Path.Combine(fatherFolderPath, folderName);
            newFolderPath = newFolderPath.Replace("\\", "/");
            int tag = 1;
            // Tries numbered names until one is free. Because tag keeps counting, if "Pics" and
            // "Pics(1)" are both taken the result is "Pics(2)"; a name without a dot gets the
            // number appended with no space.
            while (phone.ItemExists(newFolderPath))
            {
                string newName = folderName + "(" + tag + ")";
                // For names containing ".app", the number goes before each ".app" occurrence, so
                // "Game.app" becomes "Game(1).app".
                if (folderName.IndexOf(".app") != -1)
                {
                    newName = folderName.Replace(".app", "(" + tag + ").app");
                }
                else if (folderName.IndexOf(".") != -1)
                {
                    // Otherwise the number goes before the last dot, so "a.b.txt" becomes
                    // "a.b(1).txt".
                    int index = folderName.LastIndexOf(".");
                    newName = folderName.Substring(0, index) + "(" + tag + ")" + folderName.Substring(index, folderName.Length - index);
                }
                newFolderPath = Path.Combine(fatherFolderPath, newName);
                newFolderPath = newFolderPath.Replace("\\", "/");
                tag++;
            }
            // The loop above ends on a path that does not exist, so this normally creates the
            // folder.
            if (!phone.ItemExists(newFolderPath))
            {
                phone.CreateDirectory(newFolderPath);
            }

            // Returns the device path actually used, which may differ from the requested name;
            // callers nest children under this returned path.
            return newFolderPath;
        }

        /// <summary>
        /// 获得设备上可用的文件地址，如果地址已经存在，则为文件名重命名直到不存在为止
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="fatherFolderPath">父文件夹地址</param>
        /// <param name="fileName">文件不带后缀名的全名称</param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public String CreatFilePath(IPhone phone, String fatherFolderPath, String fileName, String suffix)
        {
            // A null phone or an empty parent folder produces no path; both return "", and
            // CopyItemToDevice then skips the copy.
            if (phone == null)
            {
                return "";
            }
            string relativelyPath = "";
            try
            {
                if (string.IsNullOrEmpty(fatherFolderPath))
                {
                    return "";
                }
                // Strips characters iOS rejects. If nothing is left, the name becomes "unknown";
                // for example, a name of only "?*" gives "unknown" plus the suffix.
                string fileNameTemp = CorrectFileName(fileName);
                if (string.IsNullOrEmpty(fileNameTemp))
                {
                    fileName = "unknown";
                    fileNameTemp = fileName;
                }
                relativelyPath = Path.Combine(fatherFolderPath, fileNameTemp + suffix);
                relativelyPath = relativelyPath.Replace("\\", "/");
            }
            catch (System.Exception)
            {
                // Any exception while building the path falls back to "unknown" as the name under
                // the same parent.
                fileName = "unknown";
                string fileNameTemp = fileName;
                relativelyPath = Path.Combine(fatherFolderPath, fileNameTemp + suffix);
                relativelyPath = relativelyPath.Replace("\\", "/");
            }
            // Collision names append " (n)", with a space, to fileName as it stands here rather
            // than to the cleaned name, then add the suffix. For example, if "report"+".txt" is
            // taken, the result is "report (1).txt", then "report (2).txt".
            int tag = 1;
            while (phone.ItemExists(relativelyPath))
            {
                string newName = fileName + " (" +tag+")";
                relativelyPath = Path.Combine(fatherFolderPath, newName + suffix);
                relativelyPath = relativelyPath.Replace("\\", "/");
                tag++;
            }
            // Only a path is returned and nothing is created on the device here; CopyFileToDevice
            // later creates the file at this path.
            return relativelyPath;
        }
        /// <summary>
        /// 解决移动设备上iOS系统不接受的文件命名规则
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string CorrectFileName(String fileName)
        {
            // Null or empty input returns "", which CreatFilePath treats as a reason to use
            // "unknown".
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            //去除不可见字符
            fileName = fileName.Replace("\0", "");
            // The character class removes backslash, ?, /, *, |, <, >, :, the double quote, and
            // bell, backspace, form feed, newline, carriage return, tab, vertical tab and NUL. For
            // example, "a:b?x" becomes "abx".
            string fileNameNew = Regex.Replace(fileName, @"[\\\\\\?\\/\\*\\|<>:\\\""\a\b\f\n\r\t\v\0]", "");
            return fileNameNew;
        }

        /// <summary>
        /// 拷贝文件到设备
        /// </summary>
        /// <param name="_iphone"></param>
        /// <param name="sourcePath"></param>
        /// <param name="destPath">设备上的目标文件路径</param>
        public void CopyFileToDevice(IPhone _iphone, String sourcePath, String destPath)
        {
            // Any failure while opening, writing or reporting is rethrown as an IOException
            // carrying the original message and inner exception; RendMessge's SystemException
            // handler catches it.
            try
            {
                using (FileStream fsSource = File.OpenRead(sourcePath))
                {
                    // The local length at open time is the expected total that decides below
                    // whether CurrentSize grows.
                    long fileLength = fsSource.Length;
                    long bytesToRead = fileLength;
                    long bytesTransferred = 0;
                    // Opens destPath on the device with OpenMode.WriteCreate. Leaving the using
                    // block disposes it even when a write throws.
                    using (IPhoneFile newOut = new IPhoneFile(_iphone, destPath, OpenMode.WriteCreate))
                    {
                        // Data moves in 512 KiB chunks, so a 1,200,000-byte file is sent as
                        // 524288, 524288 and 151424 bytes, producing three progress messages.
                        byte[] bytes = new byte[512 * 1024];
                        while (true)
                        {
                            int byteCopy = fsSource.Read(bytes, 0, bytes.Length);
                            // Read returns 0 only at end of stream, which ends the loop.
                            if (byteCopy <= 0)
                            {
                                break;
                            }
                            bytesTransferred += byteCopy;

                            newOut.Write(bytes, 0, byteCopy);

                            // Sends one progress message per chunk, carrying that chunk's byte
                            // count as a string and the local source path. The client can add
                            // these up against the total sent earlier under state "FileSize".
                            Dictionary<object, object> dictionary = new Dictionary<object, object>();
                            dictionary.Add("Command", "CopyFilesToIPhone");
                            dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary.Add("byteCopy", byteCopy + "");
                            dictionary.Add("sourcePath", sourcePath);
                            dictionary.Add("state", "FileCopy");
                            this.SendData(dictionary);
                        }
                        //如果文件完整传输则累计已传输大小
                        if(bytesTransferred== fileLength)
                        {
                            CurrentSize += bytesTransferred;
                        }
                    }

                }
            }
            catch (Exception ee)
            {
                throw new IOException(ee.Message, ee);
            }
        }

        /// <summary>
        /// 从设备导出文件
        /// 递归
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <param name="iphone"></param>
        /// <param name="srcfile">导出文件或者文件夹的路径</param>
        /// <param name="destFolder">文件或者文件夹的所在目录</param>
        /// <param name="IsFolder">判断是否是文件夹用于针对于文件做不同的递归处理</param>
        public void ExportFile(DeviceFileSystem fileSystem, IPhone iphone, string srcfile, string destFolder, bool IsFolder)
        {
            // actionPath is destFolder plus the last name in srcfile; Path.GetFileName also splits
            // on '/'. For example, "/general_storage/Docs" exported to "C:\out" gives
            // "C:\out\Docs".
            List<FileInfoEntity> dirs = new List<FileInfoEntity>();
            List<FileInfoEntity> files = new List<FileInfoEntity>();
            string tempPath = Path.GetFileName(srcfile);
            string actionPath = Path.Combine(destFolder,tempPath);
            // Creates the local target folder first. If that fails, the item is skipped silently
            // and no failure is recorded.
            if (!Directory.Exists(destFolder))
            {
                try
                {
                    Directory.CreateDirectory(destFolder);
                }
                catch (System.Exception)
                {
                    return;
                }
            }

            if (!IsFolder)//针对于文件做直接拷贝处理
            {
                if (fileSystem.FileExists(srcfile))
                {
                    // The handler forwards each chunk count and the file length raised by
                    // FileCopyProgress under command "ExportFolder".
                    FileCopyProgressHandler fileCopyProgressHandler = (fileLength, bytesTransferred, byteCopy) =>
                     {
                         Dictionary<object, object> dictionary = new Dictionary<object, object>();
                         dictionary.Add("Command", "ExportFolder");
                         dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                         dictionary.Add("byteCopy", byteCopy + "");
                         dictionary.Add("fileLength", fileLength + "");
                         dictionary.Add("state", "FileCopy");
                         this.SendData(dictionary);
                    };
                    // The handler is attached only around this one copy, so progress from other
                    // copies is not forwarded under this command.
                    this.device.FileSystem.FileCopyProgress += fileCopyProgressHandler;
                    this.device.FileSystem.CopyFileFromDevice(srcfile, actionPath);
                    this.device.FileSystem.FileCopyProgress -= fileCopyProgressHandler;
                    // The item is reported as done, with its local path, only if the local file
                    // exists afterwards.
                    if (File.Exists(actionPath))
                    {
                        Dictionary<object, object> dictionary = new Dictionary<object, object>();
                        dictionary.Add("Command", "ExportFolder");
                        dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                        dictionary.Add("FileName", actionPath);
                        dictionary.Add("state", "FileNum");
                        this.SendData(dictionary);
                    }
                }
                else
                {
                    // Missing device files are added to the shared failed-item collection instead
                    // of being reported to the client.
                    ResultDataManager.getInstence().AddFailedToCollection(srcfile);
                }
            }
            else //针对文件夹做递归处理
            {
                // Files go into actionPath, which each child call creates as its own destFolder.
                // Subfolders recurse the same way, so "Docs/a.txt" lands in "C:\out\Docs\a.txt".
                dirs = fileSystem.GetAllFolders(srcfile);
                files = fileSystem.GetAllFiles(srcfile);
                if (files != null && files.Count > 0)//遍历文件做文件夹递归
                {
                    foreach (FileInfoEntity dir in files)
                    {
                        ExportFile(fileSystem, iphone, dir.FilePath, actionPath, false);
                    }
                }
                if (dirs != null)//遍历文件夹做文件夹递归
                {
                    foreach (FileInfoEntity dir in dirs)
                    {
                        ExportFile(fileSystem, iphone, dir.FilePath, actionPath, true);
                    }
                }
                else//针对空文件夹处理
                {
                    // When the folder listing is null, the target folder is still created so it
                    // appears locally; creation errors are ignored.
                    tempPath = Path.GetFileName(srcfile);
                    actionPath = Path.Combine(destFolder, tempPath);
                    if (!Directory.Exists(actionPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(actionPath);
                        }
                        catch (System.Exception ex)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 拷贝文件或文件夹到设备
        /// </summary>
        /// <param name="_iphone"></param>
        /// <param name="sourcePath"></param>
        /// <param name="directroy"></param>
        /// <returns></returns>
        public String CopyItemToDevice(IPhone _iphone, String sourcePath, String directroy)
        {
            // Returns the device path of the copied item, which may carry a "(n)" or " (n)"
            // suffix. It returns "" when sourcePath is neither a file nor a directory.
            string relativelyPath = "";
            string fileName = Path.GetFileName(sourcePath);
            String finderPath = Path.Combine(directroy, fileName).Replace("\\", "/");
            if (File.Exists(sourcePath))//文件拷贝
            {
                // Splitting name and extension makes a collision give "photo (1).jpg" rather than
                // "photo.jpg (1)".
                string name = Path.GetFileNameWithoutExtension(sourcePath);
                string suffix = Path.GetExtension(sourcePath);
                relativelyPath = CreatFilePath(_iphone, directroy, name, suffix);
                if (!string.IsNullOrEmpty(relativelyPath))
                {
                    FileInfo fileInfo = new FileInfo(sourcePath);
                    // Archive is ignored, and the remaining attributes must be none, SparseFile
                    // alone or Normal. Files that are also ReadOnly, Hidden or System are
                    // therefore not copied, although the chosen path is still returned.
                    FileAttributes attributes = fileInfo.Attributes & ~FileAttributes.Archive;
                    if (attributes == 0 || attributes == FileAttributes.SparseFile || attributes == FileAttributes.Normal)
                    {
                        CopyFileToDevice(_iphone, sourcePath, relativelyPath);
                    }
                }
            }
            else if (Directory.Exists(sourcePath))//文件夹递归拷贝
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(sourcePath);
                // Directories whose attributes include ReparsePoint, such as junctions and
                // symbolic links, are skipped, so the recursion does not follow them.
                if (directoryInfo.Attributes.ToString().IndexOf("ReparsePoint") == -1)
                {

               
                 // Children are copied under the folder name actually created, which may be
                 // "Name(1)" when "Name" was taken.
                 relativelyPath = CreatFolder(_iphone, directroy, fileName);
                String[] filePath = null;
                try
                {
                    // An unreadable directory, for example one with access denied, yields null;
                    // its files are skipped rather than aborting the whole copy.
                    filePath = Directory.GetFiles(sourcePath);
                }
                catch
                {
                    filePath = null;
                }
                if (filePath != null && filePath.Length > 0)
                {
                    foreach (String path in filePath)
                    {
                            
                        // Files are copied before subfolders. Progress comes only from
                        // CopyFileToDevice's per-chunk messages, not from this recursion.
                        CopyItemToDevice(_iphone, path, relativelyPath);
                    }
                }

                String[] finders = null;
                try
                {
                    finders = Directory.GetDirectories(sourcePath);
                }
                catch
                {
                    finders = null;
                }
                if (finders != null && finders.Length > 0)
                {
                    foreach (String finder in finders)
                    {
                        CopyItemToDevice(_iphone, finder, relativelyPath);
                    }
                }
                }
            }
            return relativelyPath;
        }

        //递归计算文件夹大小
        public static long DirSize(DirectoryInfo d)
        {
            // Sums local file lengths recursively with no attribute or reparse-point filtering;
            // any access error propagates to the caller.
            long Size = 0;

            FileInfo[] fis = d.GetFiles();

            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }

            DirectoryInfo[] dis = d.GetDirectories();

            foreach (DirectoryInfo di in dis)
            {

                Size += DirSize(di);
            }

            return Size;
        }

        /// <summary>
        /// 设备文件计算文件夹大小
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public long CalculateFolderSize(DeviceFileSystem fileSystem, string folderPath, Action<long> actionReport=null)
        {
            // The stop flag is cleared on entry, and this includes each recursive call.
            IsInterrupteCalcSize = false;
            long fileSize = 0;
            // Null from either device listing is treated as empty.
            List<FileInfoEntity> dirs = fileSystem.GetAllFolders(folderPath);
            List<FileInfoEntity> files = fileSystem.GetAllFiles(folderPath);
            // For example, a folder with files of 10 and 20 bytes and one subfolder holding a
            // 5-byte file reports 30, then 5, and returns 35.
            if (files != null && files.Count > 0)
            {
                foreach (FileInfoEntity dir in files)
                {

                    if (IsInterrupteCalcSize)
                    {
                        break;
                    }
                    
                    fileSize += fileSystem.GetFileLength(dir.FilePath);
                }
            }
            // The callback gets only this folder's own file total, not a running total over the
            // tree.
            if (actionReport!=null)
            {
                actionReport(fileSize);
            }
            if (dirs != null)
            {
                foreach (FileInfoEntity dir in dirs)
                {
                    if (IsInterrupteCalcSize)
                    {
                        break;
                    }   
                    // Subfolder totals are added after the report, so the return value covers the
                    // whole tree.
                    fileSize += CalculateFolderSize(fileSystem,dir.FilePath,actionReport);
                }
            }
            return fileSize;
        }

        /// <summary>
        /// 本地文件计算文件夹大小
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public long CalculateLocalFolderSize(string Path)
        {
            // Accepts either a file or a directory; a path that is neither returns 0.
            long fileSize = 0;
            if (Directory.Exists(Path))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(Path);
                // Reparse-point directories count as 0, in line with CopyItemToDevice not copying
                // them.
                if (folderInfo.Attributes.ToString().IndexOf("ReparsePoint") == -1)
                {
                    FileInfo[] files = folderInfo.GetFiles();
                    if (files != null && files.Length > 0)
                    {
                        foreach (FileInfo file in files)
                        {
                            // Only files whose attributes are exactly SparseFile or exactly Normal
                            // are counted. A file that also has Archive or any other flag adds 0.
                            if (file.Attributes == FileAttributes.SparseFile || file.Attributes == FileAttributes.Normal)
                            {
                                fileSize += file.Length;
                            }
                        }
                    }
                    // Access errors from GetFiles and GetDirectories are not caught here, so they
                    // end the request through RendMessge's handler.
                    DirectoryInfo[] dirs = folderInfo.GetDirectories();
                    if (dirs != null && dirs.Length > 0)
                    {
                        foreach (DirectoryInfo dir in dirs)
                        {
                            fileSize += CalculateLocalFolderSize(dir.FullName);
                        }
                    }
                }
            }
            else if (File.Exists(Path))
            {
                FileInfo file = new FileInfo(Path);
                if (file.Attributes == FileAttributes.SparseFile || file.Attributes == FileAttributes.Normal)
                {
                    fileSize += file.Length;
                }
            }
            return fileSize;
        }
        /*
          呈现消息
         */
        public override void RendMessge()
        {
            // Locks on the instance, so one request is handled at a time per service object; most
            // branches end by closing the connection.
            lock (this)
            {
                try
                {
                    // A received value that is not such a dictionary, or fails HastCommand, gets
                    // no reply and no Close.
                    Dictionary<string, Object> values = this.Receive() as Dictionary<string, Object>;
                    if (values != null && HastCommand(values))
                    {
                        string command = values["Command"].ToString();
                        // Rebinds the file system fields before dispatch, because every branch
                        // below reads them.
                        this.IniFile();//初始化文件
                        if (command == "GetUFilelist")//获得文件列表
                        {

                            // The listing defaults to the storage folder; CurrentPath replaces it
                            // and is used verbatim.
                            String userPath = _userStoragePath;
                            //一定是格式化好的路径
                            if (values.ContainsKey("CurrentPath"))
                            {
                                userPath = values["CurrentPath"].ToString();
                            }
                            Dictionary<Object, Object> resp_values = new Dictionary<Object, Object>();
                            resp_values.Add("Command", "GetUFilelist");
                            resp_values.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);

                            List<Object> resList = new List<Object>();
                            // The list is stored under the key "FlieList" exactly as spelled, with
                            // folders added before files.
                            resp_values["FlieList"] = resList;
                            List<FileInfoEntity> dirs = fileSystem.GetAllFolders(userPath);
                            List<FileInfoEntity> files;
                            if (dirs != null && dirs.Count > 0)
                            {
                                foreach (FileInfoEntity dir in dirs)
                                {
                                    // The last nine characters of LastEditedTime are dropped and
                                    // the rest is parsed as seconds, so "1600000000123456789"
                                    // becomes 1600000000. Shorter or non-numeric strings throw and
                                    // end the request through the outer catch.
                                    long h = long.Parse(dir.LastEditedTime.Substring(0, dir.LastEditedTime.Length - 9));
                                    // The device's UTC offset is cast to int and added as seconds
                                    // before formatting ModifyDate.
                                    var date = GetDateTimeFromTimeStamp1970(h, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                    Dictionary<Object, Object> list = new Dictionary<Object, Object>();
                                    list.Add("Title", dir.FileName);
                                    list.Add("ModifyDate", date.ToString("yyyy-MM-dd HH:mm:ss"));
                                    list.Add("ItemSize", dir.FileSize + "");
                                    list.Add("Parent", userPath);
                                    list.Add("FilePath", dir.FilePath);
                                    list.Add("IsFolder", true);
                                    resList.Add(list);
                                }
                            }

                            files = fileSystem.GetAllFiles(userPath);
                            if (files != null && files.Count > 0)
                            {
                                foreach (FileInfoEntity file in files)
                                {
                                    long h = long.Parse(file.LastEditedTime.Substring(0, file.LastEditedTime.Length - 9));
                                    var date = GetDateTimeFromTimeStamp1970(h, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                    Dictionary<Object, Object> list = new Dictionary<Object, Object>();
                                    list.Add("Title", file.FileName);
                                    list.Add("ModifyDate", date.ToString("yyyy-MM-dd HH:mm:ss"));
                                    list.Add("ItemSize", file.FileSize + "");
                                    list.Add("Parent", userPath);
                                    list.Add("FilePath", file.FilePath);  
                                    // File entries also carry bytecount, which folder entries do
                                    // not.
                                    list.Add("bytecount", file.bytecount);
                                    list.Add("IsFolder", false);
                                    resList.Add(list);
                                }
                            }
                            // Close follows only a successful send.
                            if (this.SendData(resp_values))
                            {
                                this.Close();
                            }
                        }
                        else if (command == "CopyFilesToIPhone")
                        {
                            // PathList holds local paths. A missing key makes resList null, and
                            // the foreach then throws, ending in the error reply.
                            List<Object> resList = values["PathList"] as List<Object>;//获得桌面端传递过来的需要拷贝的所有路径
                            List<Object> OkItem = new List<Object>();
                            string folderPath = string.Empty;
                            if (values.ContainsKey("CurrentPath"))
                            {
                                folderPath = values["CurrentPath"].ToString();
                            }
                            // The total comes from CalculateLocalFolderSize and is sent as a
                            // number under state "FileSize" before any copying.
                            long infoSize =0;
                            foreach (Object path in resList)
                            {
                                infoSize += CalculateLocalFolderSize(path.ToString());
                            }
                            //获取文件大小，方便检测进度条
                            Dictionary<Object, Object> dictionarySendFileSize = new Dictionary<Object, Object>();
                            dictionarySendFileSize.Add("Command", "CopyFilesToIPhone");
                            dictionarySendFileSize.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionarySendFileSize.Add("FileSize", infoSize);
                            dictionarySendFileSize.Add("state", "FileSize");
                            this.SendData(dictionarySendFileSize);



                            foreach (Object path in resList)
                            {
                                // Each top-level item is copied into folderPath, which is empty
                                // when CurrentPath is absent. Its final device path, or "" when
                                // nothing was found, is reported under state "FileNum" and
                                // collected for OkPath.
                                string fileName = CopyItemToDevice(_iphone, path.ToString(), folderPath);
                                Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                                dictionary.Add("Command", "CopyFilesToIPhone");
                                dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                dictionary.Add("FileName", fileName);
                                dictionary.Add("state", "FileNum");
                                OkItem.Add(fileName);
                                this.SendData(dictionary);
                            }
                            // The final message lists every reported path as an array under OkPath
                            // with state "ok".
                            Dictionary<Object, Object> dictionary2 = new Dictionary<Object, Object>();
                            dictionary2.Add("Command", "CopyFilesToIPhone");
                            dictionary2.Add("OkPath",OkItem.ToArray());
                            dictionary2.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary2.Add("state", "ok");
                            this.SendData(dictionary2);
                            this.Close();

                        }
                        else if(command == "ExportFolder")//导出文件或者文件夹
                        {
                            Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                            dictionary.Add("Command", "ExportFolder");
                            // "File" and "Folder" hold device paths, and "destination" is the
                            // local target folder.
                            List<Object> resfiles = values["File"] as List<Object>;
                            List<Object> resdirs = values["Folder"] as List<Object>;
                            string destination = values["destination"].ToString();
                            long infoSize = 0;
                            // The size total sums folder trees via CalculateFolderSize and single
                            // files via GetFileLength. It is sent as a string under state
                            // "FileSize" before any copying.
                            foreach (Object dir in resdirs)
                            {
                                infoSize += CalculateFolderSize(fileSystem, dir.ToString());
                            }
                            foreach (Object file in resfiles)
                            {
                                infoSize+= fileSystem.GetFileLength(file.ToString());
                            }

                            Dictionary<Object, Object> dictionarySendFileSize = new Dictionary<Object, Object>();
                            dictionarySendFileSize.Add("Command", "ExportFolder");
                            dictionarySendFileSize.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionarySendFileSize.Add("FileSize", infoSize.ToString());
                            dictionarySendFileSize.Add("state", "FileSize");
                            this.SendData(dictionarySendFileSize);

                            foreach (Object file in resfiles)
                            {
                                string actionPath = Path.Combine(destination, Path.GetFileName(file.ToString()));

                                //删除已存在文件
                                if (Directory.Exists(actionPath))
                                {
                                    // Only an existing local directory of that name is removed,
                                    // recursively, before the file export.
                                    Directory.Delete(actionPath, true);
                                }

                                ExportFile(fileSystem, _iphone, file.ToString(), destination, false);

                            }
                            foreach (Object dir in resdirs)
                            {
                                string actionPath = Path.Combine(destination, Path.GetFileName(dir.ToString()));
                                //删除已存在文件
                                if (Directory.Exists(actionPath))
                                {
                                    // An existing local folder of the same name is deleted
                                    // recursively, so the exported tree replaces it instead of
                                    // merging with old contents.
                                    Directory.Delete(actionPath,true);
                                }
                                ExportFile(fileSystem, _iphone, dir.ToString(), destination, true);
                            }
                            // Udid and the "ok" state are added only after all exports finish; any
                            // exception skips this and sends an error instead.
                            dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary.Add("state", "ok");
                            this.SendData(dictionary);
                            this.Close();
                        }
                        else if(command == "ExportFile")//论文件导出
                        {
                            Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                            dictionary.Add("Command", "ExportFile");
                            List<Object> resList = values["PathList"] as List<Object>;
                            string destination = values["destination"].ToString();
                            //实现代理进度功能
                            FileCopyProgressHandler fileCopyProgressHandler = (fileLength, bytesTransferred, byteCopy) =>
                            {
                                Dictionary<object, object> dictionarys = new Dictionary<object, object>();
                                dictionarys.Add("Command", "ExportFile");
                                dictionarys.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                dictionarys.Add("byteCopy", byteCopy + "");
                                dictionarys.Add("fileLength", fileLength + "");
                                dictionarys.Add("state", "FileCopy");
                                this.SendData(dictionarys);
                            };
                            // Sums the device file lengths, which are sent before copying as the
                            // scale for chunk progress.
                            long infoSize = 0;
                            foreach (Object file in resList)
                            {
                                infoSize += fileSystem.GetFileLength(file.ToString());
                            }

                            Dictionary<Object, Object> dictionarySendFileSize = new Dictionary<Object, Object>();
                            dictionarySendFileSize.Add("Command", "ExportFile");
                            dictionarySendFileSize.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionarySendFileSize.Add("FileSize", infoSize.ToString());
                            dictionarySendFileSize.Add("state", "FileSize");
                            this.SendData(dictionarySendFileSize);


                            foreach (Object file in resList)
                            {
                                string actionPath = Path.Combine(destination,Path.GetFileName(file.ToString()));

                                //删除已存在文件
                                if (File.Exists(actionPath))
                                {
                                    // An existing local file of the same name is deleted before
                                    // the copy.
                                    File.Delete(actionPath);
                                }

                                // The handler is attached around each single copy and detached
                                // afterwards, so only that copy's progress is forwarded.
                                this.device.FileSystem.FileCopyProgress += fileCopyProgressHandler;
                                this.device.FileSystem.CopyFileFromDevice(file.ToString(), actionPath);
                                this.device.FileSystem.FileCopyProgress -= fileCopyProgressHandler;

                                // FileNum reports the device path here, whereas ExportFile's
                                // per-file messages report the local path.
                                if (File.Exists(actionPath))
                                {
                                    Dictionary<object, object> dictionarys = new Dictionary<object, object>();
                                    dictionarys.Add("Command", "ExportFile");
                                    dictionarys.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                    dictionarys.Add("FileName", file.ToString());
                                    dictionarys.Add("state", "FileNum");
                                    this.SendData(dictionarys);
                                }

                           
                            }
                            dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary.Add("state", "ok");
                            this.SendData(dictionary);
                            this.Close();
                            
                        }
                        else if (command == "DeleteFile")
                        {
                            Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                            dictionary.Add("Command", "DeleteFile");
                            List<Object> resList = values["PathList"] as List<Object>;
                            foreach (Object path in resList)
                            {
                                bool isDelOk = false;
                                // Success means the path is neither a file nor a directory after
                                // DeleteItem. Only successes get a FileNum message, and failures
                                // go unreported.
                                fileSystem.DeleteItem(path.ToString());
                                if(!fileSystem.FileExists(path.ToString()))
                                {
                                    isDelOk = true;
                                }
                                if(fileSystem.DirectoryExists(path.ToString()))
                                {
                                    isDelOk = false;
                                }
                                if(isDelOk)
                                {
                                    Dictionary<Object, Object> dictionary2 = new Dictionary<Object, Object>();
                                    dictionary2.Add("Command", "DeleteFile");
                                    dictionary2.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                    dictionary2.Add("FileName", path.ToString());
                                    dictionary2.Add("state", "FileNum");
                                    this.SendData(dictionary2);

                                }
                            }
                            dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary.Add("state", "ok");
                            this.SendData(dictionary);
                            this.Close();
                        }
                        else if (command == "CreateFolder")
                        {
                            // FolderName is taken as a full device path and created as given,
                            // without CreatFolder's unique-name handling.
                            string CreateFolderPath = values["FolderName"].ToString();
                            this.device.FileSystem.CreateDirectory(CreateFolderPath);
                            Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                            dictionary.Add("Command", "CreateFolder");
                            dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dictionary.Add("state", "ok");
                            this.SendData(dictionary);
                            this.Close();
                        }
                        else if(command== "RenameFile")
                        {
                            string filepath = values["FilePath"].ToString();
                            string newname = values["NewPath"].ToString();
                            // The rename proceeds only when NewPath is free; otherwise state "off"
                            // is sent and nothing changes.
                            if (!_iphone.ItemExists(newname))
                            {
                                try
                                {
                                    // A failing rename logs, sends the error, closes and returns;
                                    // returning from inside the lock releases it.
                                    fileSystem.Rename(filepath, newname);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteDebug("RendMessge" + ex.Message);
                                    this.SendErr(ex.Message);
                                    this.Close();
                                    return;
                                }
                                Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                                dictionary.Add("Command", "RenameFile");
                                dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                dictionary.Add("state", "ok");
                                this.SendData(dictionary);
                                this.Close();
                            }
                            else
                            {
                                Dictionary<Object, Object> dictionary = new Dictionary<Object, Object>();
                                dictionary.Add("Command", "RenameFile");
                                dictionary.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                dictionary.Add("state", "off");
                                this.SendData(dictionary);
                                this.Close();
                            }
                           
                        }
                     
                    }
                }
                catch (SystemException err)
                {
                    // Any SystemException from a branch, such as an IOException from
                    // CopyFileToDevice, a parse error or a missing key, is logged and reported
                    // with SendErr, and the connection is closed.
                    LogMessager.WriteDebug("RendMessge"+err.Message);
                    //出措时候关闭连接
                    this.SendErr(err.Message);
                    this.Close();
                }
            }
        }
    }
}
