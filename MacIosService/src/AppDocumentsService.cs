/*
 * Serves one client request per call by reading a command dictionary, opening a connection to the
 * app named by "AppKey", and then listing, uploading, exporting, deleting, creating or renaming
 * items in that app's document storage. IniFile runs first on every request and rebinds the shared
 * fields fileSystem, _userStoragePath and _iphone, which every branch then reads. Replies are
 * dictionaries that carry "Command", "Udid" and usually a "state" value. Long operations send
 * several messages: a "FileSize" total first, then one "FileNum" or "FileCopy" message per step,
 * and a final "ok". Any SystemException thrown inside a branch is logged and sent back through
 * SendErr, and then the service is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriviTec.SysLog;
using LormeMex.Entity;
using LormeMex.IPodDevice.FileSystems;
using IPhoneConnector;
using System.IO;
using System.Windows.Forms;

namespace MacIosService
{
    /// <summary>
    /// The constructor does no setup, so everything that depends on the device is filled in by
    /// IniFile when a request arrives; RendMessge is the entry point for each request.
    /// </summary>
    public class AppDocumentsService : FileSystemService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AppDocumentsService"/> class.
        /// </summary>
        public AppDocumentsService()
        {

        }
        #endregion
        /// <summary>
        /// Rebinds the per-request state: the file system, the default storage path and the IPhone
        /// provider. It creates the default folder when the provider exists and the folder does
        /// not.
        /// </summary>
        private void IniFile()
        {
            fileSystem = device.FileSystem;
            // The drive letter and "Documents" are joined directly with no separator inserted, so
            // any separator must already be part of DriveLetter.
            this._userStoragePath = device.FileSystem.DriveLetter + "Documents";
            // This is a direct cast, so a provider of another type throws InvalidCastException
            // instead of giving null; RendMessge's catch handles that as a SystemException.
            this._iphone = (IPhone)fileSystem.GetProvider();
            if (this._iphone != null && (!this._iphone.ItemExists(_userStoragePath)))
            {
                this._iphone.CreateDirectory(_userStoragePath);

            }
        }
        /// <summary>
        /// Rends the message.
        /// </summary>
        public override void RendMessge()
        {
            // Serializes calls on this instance, because IniFile overwrites shared fields that the
            // running branch depends on.
            lock (this)
            {
                try
                {
                    // Only a Dictionary<string, object> that passes HastCommand is processed; any
                    // other packet returns without a reply and without Close.
                    Dictionary<string, object> dictResult = Receive() as Dictionary<string, object>;
                    if (dictResult != null && HastCommand(dictResult))
                    {
                        //Command
                        string command = dictResult["Command"].ToString();
                        // AppKey is required by every command; if it is missing, a
                        // KeyNotFoundException goes to the outer catch.
                        string appKey = dictResult["AppKey"].ToString();
                        this.IniFile();
                        if (command == "GetFilelist")
                        {
                            #region 得到文件列表
                            // Listing defaults to the storage root, and the optional CurrentPath
                            // overrides it.
                            string CurrentPath = _userStoragePath;
                            if (dictResult.ContainsKey("CurrentPath"))
                            {
                                CurrentPath = dictResult["CurrentPath"].ToString();
                            }
                            // The reply always carries a FlieList, even an empty one. If
                            // AppConnection returns false, the empty list is sent as is.
                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                            objValue1.Add("Command", "GetFilelist");
                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            List<object> FlieList = new List<object>();
                            objValue1["FlieList"] = FlieList;
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                if (fileSystem.DirectoryExists(CurrentPath))
                                {
                                    // Folders are added before files, so entries in the reply are
                                    // ordered folders first.
                                    List<FileInfoEntity> FolderList = fileSystem.GetAllFolders(CurrentPath);
                                    #region 文件夹
                                    if (FolderList != null && FolderList.Count > 0)
                                    {
                                        foreach (var item in FolderList)
                                        {
                                            // Drops the last nine characters of LastEditedTime and
                                            // parses the rest as the Unix timestamp; for example
                                            // "1700000000000000000" becomes 1700000000. A string
                                            // of fewer than nine characters makes Substring throw,
                                            // and exactly nine leaves an empty string that
                                            // long.Parse rejects; either way the whole request
                                            // fails through the outer catch.
                                            long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                            // The device's UTC offset is truncated to int before
                                            // the conversion, so the listed time is shown in
                                            // device-local time.
                                            DateTime dt_1970 = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                            Dictionary<object, object> objVa = new Dictionary<object, object>();
                                            objVa.Add("Title", item.FileName);
                                            objVa.Add("ModifyDate", dt_1970.ToString("yyyy-MM-dd HH:mm:ss"));
                                            // ItemSize is sent as a string; only file entries also
                                            // carry the raw bytecount.
                                            objVa.Add("ItemSize", item.FileSize.ToString());
                                            objVa.Add("Parent", CurrentPath);
                                            objVa.Add("FilePath", item.FilePath);
                                            objVa.Add("IsFolder", true);
                                            FlieList.Add(objVa);
                                        }
                                    }
                                    #endregion
                                    #region 文件
                                    List<FileInfoEntity> FlieLists = fileSystem.GetAllFiles(CurrentPath);
                                    if (FlieLists != null && FlieLists.Count > 0)
                                    {
                                        foreach (var item in FlieLists)
                                        {
                                            long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                            DateTime dt_1970 = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                            Dictionary<object, object> objVa = new Dictionary<object, object>();
                                            objVa.Add("Title", item.FileName);
                                            objVa.Add("ModifyDate", dt_1970.ToString("yyyy-MM-dd HH:mm:ss"));
                                            objVa.Add("ItemSize", item.FileSize.ToString());
                                            objVa.Add("Parent", CurrentPath);
                                            objVa.Add("FilePath", item.FilePath);
                                            objVa.Add("bytecount", item.bytecount);
                                            objVa.Add("IsFolder", false);
                                            FlieList.Add(objVa);
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region
                                    // The requested path does not exist, so the loop walks up its
                                    // ancestors with Windows path rules until one exists. It runs
                                    // at least once, so the first candidate is the parent. If the
                                    // walk passes the root, GetParent returns null and FullName
                                    // throws NullReferenceException, which the outer catch
                                    // handles. Parent in the entries below reports the ancestor it
                                    // found, not the requested path.
                                    do
                                    {
                                        CurrentPath = System.IO.Directory.GetParent(CurrentPath).FullName;
                                    }
                                    while (!fileSystem.DirectoryExists(CurrentPath));

                                    List<FileInfoEntity> FolderList = fileSystem.GetAllFolders(CurrentPath);
                                    #region 文件夹
                                    if (FolderList != null && FolderList.Count > 0)
                                    {
                                        foreach (var item in FolderList)
                                        {
                                            long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                            DateTime dt_1970 = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                            Dictionary<object, object> objVa = new Dictionary<object, object>();
                                            objVa.Add("Title", item.FileName);
                                            objVa.Add("ModifyDate", dt_1970.ToString("yyyy-MM-dd HH:mm:ss"));
                                            objVa.Add("ItemSize", item.FileSize.ToString());
                                            objVa.Add("Parent", CurrentPath);
                                            objVa.Add("FilePath", item.FilePath);
                                            objVa.Add("IsFolder", true);
                                            FlieList.Add(objVa);
                                        }
                                    }
                                    #endregion
                                    #region 文件
                                    List<FileInfoEntity> FlieLists = fileSystem.GetAllFiles(CurrentPath);
                                    if (FlieLists != null && FlieLists.Count > 0)
                                    {
                                        foreach (var item in FlieLists)
                                        {
                                            long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                            DateTime dt_1970 = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)this.device.DeviceInfo.TimeZoneOffsetFromUTC);
                                            Dictionary<object, object> objVa = new Dictionary<object, object>();
                                            objVa.Add("Title", item.FileName);
                                            objVa.Add("ModifyDate", dt_1970.ToString("yyyy-MM-dd HH:mm:ss"));
                                            objVa.Add("ItemSize", item.FileSize.ToString());
                                            objVa.Add("Parent", CurrentPath);
                                            objVa.Add("FilePath", item.FilePath);
                                            objVa.Add("bytecount", item.bytecount);
                                            objVa.Add("IsFolder", false);
                                            FlieList.Add(objVa);
                                        }
                                    }
                                    // Only in this fallback, when the ancestor has no folders and
                                    // no files, a single placeholder folder entry is added. Its
                                    // Title is "com.temp.specialappxxx", its date is
                                    // default(DateTime) formatted as "0001-01-01 00:00:00", and
                                    // its size is "0". Parent and FilePath are both set to the
                                    // resolved path, so the client still receives that path.
                                    if (FlieList.Count == 0)
                                    {
                                        DateTime dt_1970 = default(DateTime);
                                        Dictionary<object, object> objVa = new Dictionary<object, object>();
                                        objVa.Add("Title", "com.temp.specialappxxx");
                                        objVa.Add("ModifyDate", dt_1970.ToString("yyyy-MM-dd HH:mm:ss"));
                                        objVa.Add("ItemSize", "0");
                                        objVa.Add("Parent", CurrentPath);
                                        objVa.Add("FilePath", CurrentPath);
                                        objVa.Add("IsFolder", true);
                                        FlieList.Add(objVa);
                                    }
                                    #endregion
                                    #endregion
                                }
                                // The app connection is closed before the reply is sent.
                                this.device.iPhoneObject.CloseAppConnection();
                            }
                            // Close runs only when SendData reports success; if it fails, the
                            // service stays open.
                            if (this.SendData(objValue1))
                            {
                                this.Close();
                            }
                            #endregion
                        }
                        else if (command == "CopyFilesToIPhone")
                        {
                            #region 上传
                            // PathList holds local paths. A missing key throws, and a value that
                            // is not a List<object> gives null, which fails at the foreach; both
                            // cases end in the outer catch.
                            List<object> lis = dictResult["PathList"] as List<object>;
                            List<object> lists = new List<object>();
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                // The default target is the storage root; CurrentPath overrides it
                                // exactly as in GetFilelist.
                                string destBasePath = _userStoragePath;
                                if (dictResult.ContainsKey("CurrentPath"))
                                {
                                    destBasePath = dictResult["CurrentPath"].ToString();
                                }
                                // The combined local size of every item is computed before any
                                // copy starts and sent first as state FileSize, as a long. For
                                // example, items of 3 and 5 bytes send FileSize 8.
                                long fileSize = 0;
                                foreach (var item in lis)
                                {
                                    fileSize += CalculateLocalFolderSize(item.ToString());
                                }
                                Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                                objValue2.Add("Command", "CopyFilesToIPhone");
                                objValue2.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue2.Add("FileSize", fileSize);
                                objValue2.Add("state", "FileSize");
                                // The result of SendData is ignored for progress messages; the
                                // copy goes on even if a send fails.
                                this.SendData(objValue2);
                                foreach (var item in lis)
                                {
                                    // CopyItemToDevice returns the path each item got on the
                                    // device. That path is reported at once as FileNum and
                                    // collected for the final OkPath array.
                                    string devicePath = CopyItemToDevice(this._iphone, item.ToString(), destBasePath);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "CopyFilesToIPhone");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("FileName", devicePath);
                                    objValue.Add("state", "FileNum");
                                    lists.Add(devicePath);
                                    this.SendData(objValue);
                                }
                                device.iPhoneObject.CloseAppConnection();
                            }
                            // The final "ok" is sent even when AppConnection failed; in that case
                            // OkPath is an empty array.
                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                            objValue1.Add("Command", "CopyFilesToIPhone");
                            objValue1.Add("OkPath", lists.ToArray());
                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue1.Add("state", "ok");
                            this.SendData(objValue1);
                            this.Close();
                            #endregion
                        }
                        else if (command == "ExportFolder")
                        {
                            #region 导出文件
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", "ExportFolder");
                            // File and Folder hold device paths, and destination is a local
                            // directory. Both lists must be List<object>, or the loops below
                            // throw.
                            List<object> filelis = dictResult["File"] as List<object>;
                            List<object> folderlis = dictResult["Folder"] as List<object>;
                            string destination = dictResult["destination"].ToString();
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                long fileSize = 0;
                                // Folder sizes come from CalculateFolderSize and file sizes from
                                // GetFileLength. The total is sent as a string here, unlike the
                                // long sent by the upload branch.
                                foreach (var item in folderlis)
                                {
                                    fileSize += CalculateFolderSize(fileSystem, item.ToString(), null);
                                }
                                foreach (var item in filelis)
                                {
                                    fileSize += fileSystem.GetFileLength(item.ToString());
                                }

                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                objValue1.Add("Command", "ExportFolder");
                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue1.Add("FileSize", fileSize.ToString());
                                objValue1.Add("state", "FileSize");
                                this.SendData(objValue1);
                                if (filelis.Count != 0)
                                {
                                    foreach (var item in filelis)
                                    {
                                        // Before each export, a local directory with the item's
                                        // name in destination is deleted recursively. Only a
                                        // directory is checked, so an existing local file with
                                        // that name is not touched here.
                                        string destinationPath = System.IO.Path.Combine(destination, System.IO.Path.GetFileName(item.ToString()));
                                        if (System.IO.Directory.Exists(destinationPath))
                                        {
                                            System.IO.Directory.Delete(destinationPath, true);
                                        }
                                        // The last argument tells ExportFile the item's kind:
                                        // false for the entries of File, true for the entries of
                                        // Folder below.
                                        ExportFile(fileSystem, this._iphone, item.ToString(), destination, false);
                                    }
                                }
                                if (folderlis.Count != 0)
                                {
                                    foreach (var item in folderlis)
                                    {
                                        string destinationPath = System.IO.Path.Combine(destination, System.IO.Path.GetFileName(item.ToString()));
                                        if (System.IO.Directory.Exists(destinationPath))
                                        {
                                            System.IO.Directory.Delete(destinationPath, true);
                                        }
                                        ExportFile(fileSystem, this._iphone, item.ToString(), destination, true);
                                    }
                                }

                                device.iPhoneObject.CloseAppConnection();
                            }
                            // Udid and the "ok" state are added after the work, so the final reply
                            // goes out whether or not the connection opened.
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "ok");
                            this.SendData(objValue);
                            this.Close();
                            #endregion
                        }
                        else if (command == "ExportFile")
                        {
                            #region
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", "ExportFile");
                            List<object> lis = dictResult["PathList"] as List<object>;
                            string destination = dictResult["destination"].ToString();
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                // Progress callback that forwards each FileCopyProgress event as a
                                // "FileCopy" message carrying byteCopy and fileLength as strings.
                                // bytesTransferred is not sent.
                                FileCopyProgressHandler ds = (fileLength, bytesTransferred, byteCopy) =>
                                {
                                    Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                    objValue1.Add("Command", "ExportFile");
                                    objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue1.Add("byteCopy", byteCopy.ToString());
                                    objValue1.Add("fileLength", fileLength.ToString());
                                    objValue1.Add("state", "FileCopy");
                                    this.SendData(objValue1);
                                };

                                // The total of all file lengths is reported first as state
                                // FileSize, before any copy or progress message.
                                long fileSize = 0;
                                foreach (var item in lis)
                                {
                                    fileSize += fileSystem.GetFileLength(item.ToString());
                                }
                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                objValue1.Add("Command", "ExportFile");
                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue1.Add("FileSize", fileSize.ToString());
                                objValue1.Add("state", "FileSize");
                                this.SendData(objValue1);
                                if (lis.Count != 0)
                                {
                                    foreach (var item in lis)
                                    {
                                        string destinationPath = System.IO.Path.Combine(destination, System.IO.Path.GetFileName(item.ToString()));
                                        // An existing local file with the same name is deleted
                                        // first, so finding the file afterwards shows that this
                                        // copy produced it.
                                        if (System.IO.File.Exists(destinationPath))
                                        {
                                            System.IO.File.Delete(destinationPath);
                                        }
                                        // The handler is attached only for the length of one copy,
                                        // so progress events outside this loop are not forwarded
                                        // to this client.
                                        device.FileSystem.FileCopyProgress += ds;
                                        device.FileSystem.CopyFileFromDevice(item.ToString(), destinationPath);
                                        device.FileSystem.FileCopyProgress -= ds;
                                        // A "FileNum" message is sent only when the local file
                                        // exists after the copy; a failed copy is skipped without
                                        // a message.
                                        if (System.IO.File.Exists(destinationPath))
                                        {
                                            Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                                            objValue2.Add("Command", "ExportFile");
                                            objValue2.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            objValue2.Add("FileName", item.ToString());
                                            objValue2.Add("state", "FileNum");
                                            this.SendData(objValue2);
                                        }
                                    }
                                }
                                device.iPhoneObject.CloseAppConnection();
                            }
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "ok");
                            this.SendData(objValue);
                            this.Close();
                            #endregion
                        }
                        else if (command == "DeleteFile")
                        {
                            #region
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", "DeleteFile");
                            List<object> lis = dictResult["PathList"] as List<object>;
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                foreach (var item in lis)
                                {
                                    // An item counts as deleted only if it exists afterwards
                                    // neither as a file nor as a directory. A removed file gives
                                    // FileExists false, so true, then DirectoryExists false, so it
                                    // stays true and is reported. A surviving directory gives
                                    // FileExists false, so true, but DirectoryExists true turns it
                                    // back to false, so nothing is sent. Failed items get no
                                    // message, and the final reply is still "ok".
                                    bool isSucess = false;
                                    this.fileSystem.DeleteItem(item.ToString());
                                    if (!this.fileSystem.FileExists(item.ToString()))
                                    {
                                        isSucess = true;
                                    }
                                    if (this.fileSystem.DirectoryExists(item.ToString()))
                                    {
                                        isSucess = false;
                                    }
                                    if (isSucess)
                                    {
                                        Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                        objValue1.Add("Command", "DeleteFile");
                                        objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        objValue1.Add("FileName", item.ToString());
                                        objValue1.Add("state", "FileNum");
                                        this.SendData(objValue1);
                                    }
                                }
                                device.iPhoneObject.CloseAppConnection();
                            }
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "ok");
                            this.SendData(objValue);
                            this.Close();
                            #endregion
                        }
                        else if (command == "CreateFolder")
                        {
                            #region
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                // FolderName is used as the full device path to create, and the
                                // reply is "ok" whatever CreateDirectory does.
                                string FolderName = dictResult["FolderName"].ToString();
                                this.device.FileSystem.CreateDirectory(FolderName);
                                device.iPhoneObject.CloseAppConnection();
                            }
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", "CreateFolder");
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "ok");
                            this.SendData(objValue);
                            this.Close();
                            #endregion
                        }
                        else if (command == "RenameFile")
                        {
                            #region 重命名文件
                            // Both paths are read before connecting, so a missing key fails in the
                            // outer catch before any connection is opened.
                            string filePath = dictResult["FilePath"].ToString();
                            string newPath = dictResult["NewPath"].ToString();
                            if (device.iPhoneObject.AppConnection(appKey))
                            {
                                // Renaming onto an existing item is refused; the reply then has
                                // state "off" and no rename is tried.
                                if (!_iphone.ItemExists(newPath))
                                {
                                    try
                                    {
                                        this.fileSystem.Rename(filePath, newPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed rename is handled here instead of in the outer
                                        // catch. The connection is closed, the error is logged and
                                        // sent, and the method returns before the
                                        // CloseAppConnection below, so the connection is closed
                                        // only once.
                                        device.iPhoneObject.CloseAppConnection();
                                        LogMessager.WriteDebug("RendMessge" + ex.Message);
                                        this.SendErr(ex.Message);
                                        this.Close();
                                        return;
                                    }
                                    Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                                    objValue2.Add("Command", "RenameFile");
                                    objValue2.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue2.Add("state", "ok");
                                    this.SendData(objValue2);
                                    this.Close();
                                }
                                else
                                {
                                    Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                                    objValue2.Add("Command", "RenameFile");
                                    objValue2.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue2.Add("state", "off");
                                    this.SendData(objValue2);
                                    this.Close();
                                }
                                // Both the success path and the refusal path reach this after
                                // Close has already run, so the app connection is released after
                                // the service is closed.
                                device.iPhoneObject.CloseAppConnection();
                            }
                            #endregion
                        }
                    }
                }
                catch (SystemException se)
                {
                    // Catches only SystemException from any branch. CloseAppConnection is called
                    // even when the failure came before AppConnection or after the connection was
                    // already closed.
                    device.iPhoneObject.CloseAppConnection();
                    LogMessager.WriteDebug("RendMessge" + se.Message);
                    this.SendErr(se.Message);
                    this.Close();
                }
            }
        }
    }
}
