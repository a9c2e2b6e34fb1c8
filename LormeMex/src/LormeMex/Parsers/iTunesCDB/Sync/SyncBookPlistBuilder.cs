/*
 * Builds the dictionary of book entries under a "Books" key that describes the books on a
 * connected device, in either add mode or delete mode. The public LoadBookDataToDictionary is the
 * entry point. It copies /Books/Books.plist into a local temp folder, reads and filters it through
 * ReadBookPlistFile, and appends the entries from Purchases.plist. If no dictionary with keys
 * results, it falls back to Sync/Books.plist, then to entries built from the device track list by
 * CreateBooksTrackSyncPlist, and finally to an empty list. The mode and the list of ids chosen in
 * the constructor are shared by the readers to drop books being deleted. InitBuilder must run
 * before any read, because it sets the temp folder every local copy path is built from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeMex.Parsers.iTunesDB;
using BriviTec.Plist;
using BriviTec.SysLog;
using BriviTec.Tool;
using IPhoneConnector;

namespace LormeMex.Parsers.iTunesCDB.Sync
{
    /// <summary>
    /// Holds one device connection and one mode per instance, so the delete list fixed at
    /// construction applies to every later call.
    /// </summary>
    public class SyncBookPlistBuilder
    {
        /// <summary>
        /// iPhone通讯对象
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// 构造器类型：增加，删除
        /// </summary>
        private BuilderType _builderType;
        /// <summary>
        /// 本地临时文件夹
        /// </summary>
        private string _localTempFolder = "";
        /// <summary>
        /// Device-side paths, absolute within the device file system; they are checked with
        /// FileExists and copied locally before parsing.
        /// </summary>
        private string _syncPlist = @"/Books/Sync/Books.plist";
        private string _bookPlist = @"/Books/Books.plist";
        private string _purchasesBookPlist = @"/Books/Purchases/Purchases.plist";
        private string _bookDB = @"/Books/Sync/Database/OutstandingAssets_4.sqlite";
        private string _bookshmDB = @"/Books/Sync/Database/OutstandingAssets_4.sqlite-shm";
        private string _bookwalDB = @"/Books/Sync/Database/OutstandingAssets_4.sqlite-wal";
        /// <summary>
        /// Ids of the books being deleted, as strings; it is filled only by the delete constructor
        /// and stays empty in add mode.
        /// </summary>
        private List<string> _delPidList;
        /// <summary>
        /// 设备上Books.Plsit 歌曲内容
        /// </summary>
        /// <param name="ipod"></param>
        public SyncBookPlistBuilder(IPod ipod)
        {
            // The list is created before InitBuilder so that it is never null, even when no delete
            // tracks are given.
            this._delPidList = new List<string>();
            this._ipod = ipod;
            // Add mode leaves _delPidList empty, so none of the filtering in ReadBookPlistFile or
            // CreateBooksTrackSyncPlist drops anything.
            this._builderType = BuilderType.Add;
            this.InitBuilder();
        }

        /// <summary>
        /// 设备上Books.Plist 歌曲内容
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DelTracks"></param>
        public SyncBookPlistBuilder(IPod ipod,List<Track> DelTracks)
        {
            this._delPidList = new List<string>();
            this._ipod = ipod;
            this._builderType = BuilderType.Del;

            // A null or empty DelTracks still yields a delete-mode builder, but with nothing to
            // drop.
            if (DelTracks!=null&&DelTracks.Count>0)
            {
                foreach (var track in DelTracks)
                {
                    //判断如果是DBid为0，那么主键ID使用：PersistentID.否则使用dbid.因为PersistentID为BASE64Bit
                    if (track.DBId==0)
                    {
                        // Example: a track with DBId 0 contributes its PersistentID string, while
                        // a track with DBId 12345 contributes "12345". CreateBooksTrackSyncPlist
                        // matches either form, but ReadBookPlistFile compares only against the
                        // plist's "Persistent ID" value.
                        _delPidList.Add(track.PersistentID);
                    }
                    else
                    {
                        _delPidList.Add(track.DBId.ToString());
                    }
                }
            }

            // Sets _localTempFolder; LoadBookDataToDictionary builds its local copy paths from it.
            this.InitBuilder();
        }
       
        /// <summary>
        /// 检查设备上是否已经有了同名的文件
        /// </summary>
        /// <param name="checkPath"></param>
        /// <returns></returns>
        private bool CheckFileIsExist(string checkPath)
        {
            bool status = false;

            // The path is a device path, not a local one; local existence is checked with
            // File.Exists elsewhere.
            if (_ipod.FileSystem.FileExists(checkPath))
            {
                status = true;
            }

            return status;
        }
        /// <summary>
        /// 检查文件夹是否存在
        /// </summary>
        /// <param name="checkPath"></param>
        /// <returns></returns>
        private bool CheckFolderIsExist(string checkPath)
        {
            bool status = false;

            // Used for EPUB books, which are stored on the device as folders rather than single
            // files.
            if (_ipod.FileSystem.DirectoryExists(checkPath))
            {
                status = true;
            }

            return status;
        }
        /// <summary>
        /// 检查当前设备操作系统是否是8以的系统。
        /// </summary>
        /// <returns></returns>
        private bool CheckIsHigthVersion ()
        {
            //设备上的操作系统版本
            string version = _ipod.DeviceInfo.Version;
            //操作系统版本：2,3,4,6,7
            int versionNum = 0;
            // Only the text before the first dot counts. Example: "8.1.2" gives 8 and returns
            // true, while "7.1" gives 7 and returns false. A null or non-numeric version throws
            // inside the try and is treated as 0, so it also returns false.
            try
            {
                versionNum = Convert.ToInt32(version.Split( new char[]{'.'})[0].ToString());
            }
            catch
            {
                versionNum = 0;
            }
            if (versionNum>7)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 从设备复制文件到电脑本地.
        /// </summary>
        /// <param name="sourcePath">设备资源路径</param>
        /// <param name="targetPath">导出到本地的路径</param>
        /// 
        /// <returns>导出后本地的路径</returns>
        private string CopyDeviceFileToTargetPath (string sourcePath,string targetPath)
        {
            // The empty string is the failure result; callers test it with IsNullOrEmpty before
            // reading the local file.
            string targetFilePath = "";
            if (string.IsNullOrEmpty(sourcePath))
            {
                LogMessager.WriteInfo("Copy File Source Path Is Null.");
                return targetFilePath;
            }
            if (string.IsNullOrEmpty(targetPath))
            {
               LogMessager.WriteInfo("Copy File Target Path Is Null.");
               return targetFilePath;
            }

            // Only a file that exists on the device is copied; otherwise the method logs and
            // returns the failure result without touching local files.
            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                //如果source数据包存在,源文件复制到目标文件，如果存在同名文件，就先删除后复制。
                if (File.Exists(targetPath))
                {
                    try
                    {
                        // A stale local copy is removed first so that the copy from the device
                        // writes a fresh file at the same path.
                        File.Delete(targetPath);
                        targetFilePath = targetPath;
                    }
                    catch(Exception)
                    {
                        //删除同名文件失败后，创建新的文件
                        targetFilePath = CreateNewFilePath(targetPath);
                        LogMessager.WriteInfo("Delete File Is Failed.");
                    }
                }
                else
                {
                    targetFilePath = targetPath;
                }
                //如果目标文件不存在，直接从设备复制文件到指定路径。
                if (!string.IsNullOrEmpty(targetFilePath))
                {
                    // The returned path is handed on even though this call's outcome is not
                    // checked here; ReadBookPlistFile tests File.Exists again before parsing.
                    _ipod.FileSystem.CopyFileFromDevice(sourcePath, targetFilePath);

                    return targetFilePath;
                }
                else
                {
                    LogMessager.WriteInfo("Create Final File Path Is Failed.");
                    return targetFilePath;
                }
            }
            else
            {
                targetFilePath = "";
                LogMessager.WriteInfo("Device File NotExist.");
                return targetFilePath;
            }
        }
        /// <summary>
        /// 创建书籍json对象
        /// </summary>
        /// <param name="tracks"></param>
        /// <returns></returns>
        private Dictionary<string, object> CreateBooksTrackSyncPlist(System.Collections.Generic.IEnumerable<Track> tracks)
        {
            // The result always has a "Books" key, holding a list of entries and possibly an empty
            // one.
            Dictionary<string, object> root = new Dictionary<string, object>();
            List<object> songItems = new List<object>();
            string package_Hash = "";

            foreach (var track in tracks)
            {
                //如果构造器类型为删除构造器类型，过滤掉当前要从设备删除的文件.
                //过滤掉构造书籍的trackList列表DelTrackList。
                if (_builderType == BuilderType.Del)
                {
                    //从DBID取主键ID
                    string Pid = track.DBId.ToString();
                    if (string.IsNullOrEmpty(Pid) || !string.IsNullOrEmpty(_delPidList.Find (d=>d==Pid ||d ==track.PersistentID)))
                    {
                        continue;
                    }
                }
                // The hash is reset for each track so that a failed read never carries the
                // previous book's hash into this entry.
                package_Hash = "";
                Dictionary<string, object> song = new Dictionary<string, object>();

                if (track.MediaType==MediaType.PDFBooks)
                {
                    //检查设备上是否有此书，如果没有则自动跳过，引用归档导致东西过多。
                    var bookFullPath = track.FilePath;
                    
                    // PDF books are single files; a track whose file is missing on the device gets
                    // no entry at all.
                    bool status = CheckFileIsExist(bookFullPath);
                    if (!status)
                        continue;

                    //{ extension: pdf, kind: unknown, format: PDF , primaryFileURL: uniquePath} 
                    song.Add("Extension", "pdf");
                    song.Add("Kind", "unknown");
                    song.Add("MIME Type", "application/pdf");
                    //获取设备上的导入的书籍的package_Hash
                    byte[] fileData = ReadFileByte (bookFullPath);
                    if (fileData!=null && fileData.Count() > 0)
	                {
                        package_Hash = CommonTools.GetFileMd5(fileData);
	                }
                    else
	                {
                        LogMessager.WriteInfo("Read " + track.Title + ".pdf md5 is error.");
	                }

                }
                else
                {
                    //文件夹结构一般是 2635273184926216063.epub
                    //设备上的书籍文件路径
                    var bookFullPath = track.FilePath;
                    
                    // EPUB books are folders on the device; a missing folder skips the track
                    // entirely.
                    bool status = _ipod.FileSystem.DirectoryExists(bookFullPath);
                    if (!status)
                        continue;

                    song.Add("Album", track.Album);
                    song.Add("Artist", track.Artist);
                    song.Add("Extension", "epub");
                    song.Add("Genre", track.Genre);
                    song.Add("Kind", "ebook");
                    song.Add("MIME Type", "application/epub+zip");
                    //增加了8以上版本使用的其他字段和信息
                    if (CheckIsHigthVersion())
                    {
                        song.Add("Flavor", "pluspub");
                        song.Add("Page Progression Direction", "default");
                    }
                  

                    //获取设备上导入的书籍的package_hash.
                    string opfPath = GetEPUBopfPath(track.FilePath);

                    if (!string.IsNullOrEmpty(opfPath))
                    {
                        byte[] fileData = ReadFileByte(opfPath);
                        if (fileData != null && fileData.Count() > 0)
                        {
                            package_Hash = CommonTools.GetFileMd5(fileData);
                        }
                        else
                        {
                            LogMessager.WriteInfo("Read " + track.Title + ".epub md5 is error.");
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Read " + track.Title + ".epub md5 is error.");
                    }
                }
                // Every kept entry gets these keys. "Persistent ID" always comes from DBId, even
                // for a track whose delete-list id was taken from PersistentID.
                song.Add("Has Artwork", true);
                song.Add("Is Protected", false);
                song.Add("Name", track.Title);
                song.Add("Persistent ID", track.DBId.ToString ());
                // "Package Hash" is left out entirely when no hash could be computed, rather than
                // being written as an empty value.
                if (!string.IsNullOrEmpty(package_Hash))
                {
                    song.Add("Package Hash", package_Hash);
                }
                
               
                
                songItems.Add(song);
            }

            root.Add("Books", songItems);

            return root;
        }

        /// <summary>
        /// 创建本地保存的临时文件夹
        /// </summary>
        private void CreateLocalSaveTempPath ()
        {
            string savePath = CommonTools.GetLocalSaveTempPath();
             // All local copies ("Books.plist", "Purchases.plist") go into a "Book" subfolder of
             // the common temp path, so each builder reuses and overwrites the same files.
             _localTempFolder = Path.Combine(savePath, "Book");
            if (!Directory.Exists(_localTempFolder))
            {
                Directory.CreateDirectory(_localTempFolder);
            }
        }
        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string CreateNewFilePath (string filePath)
        {
            try
            {
                // Any exception, for example from an invalid path, returns the empty string.
                // CopyDeviceFileToTargetPath then logs the failure and skips the copy.
                var directory = Path.GetDirectoryName(filePath);
                var extension = Path.GetExtension(filePath);
                var filename = DateTime.Now.ToString("yyyyMMddHHmmss") + extension;
                return Path.Combine(directory, filename);
            }
            catch (Exception)
            {
                // Message about invalid filename
                return "";
            }
        }
        /// <summary>
        /// 获取设备上的"opf"文件路径 iOS8 ibooks
        /// </summary>
        /// <param name="bookPath"></param>
        /// <returns></returns>
        private string GetEPUBopfPath(string bookPath)
        {
            string opfFilePath = "";
            //construct ibooks "opf" path
            IPhone phone = _ipod.iPhoneObject;

            // Only subfolders are listed; the .opf file sits inside one of them, not directly
            // under bookPath.
            var bookChild = phone.GetItemsInDirectory(bookPath, DirectoryItems.Folders);
            //判断bookChild numm？，判断childName not include '*/META-INF'
            if (bookChild==null ||bookChild.Count <=0)
            {
                return opfFilePath;
            }

            // The first subfolder whose path does not contain "META-INF" is taken as the content
            // folder. If a book has several such folders, the order returned by the device decides
            // which one is used.
            IPhoneFileInfo bookItem = bookChild.Find(f => !f.Path.Contains("META-INF"));
            if (bookItem == null)
            {
                return opfFilePath;
            }
            //到设备上取EPUB*.opf文件位
            //此*.opf文件没有在目录里面，我们只能自己的构造*.opf文件路径
             return phone.GetBookOPFfilePath(bookItem.Path);    
        }
        
        /// <summary>
        /// 加载相关plist到系统预备数据
        /// </summary>
        private void InitBuilder()
        {
             // Both constructors call this last, after the mode and delete list are set.
             CreateLocalSaveTempPath();
        }
        /// <summary>
        ///构造书籍的plist返回导出的plist类型的字典 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,object> LoadBookDataToDictionary()
        {
            Dictionary<string, object> root = null;
            Dictionary<string, object> purchasesBook = null;
            //获取Books.plist文件
            string copyPlistLocalPath = Path.Combine(_localTempFolder, "Books.plist");
            //临时 获取 Puechases.plist
            string copyPurchasesPlistLocalPath = Path.Combine(_localTempFolder, "Purchases.plist");
           
            string plistFinalPath = "";

            //先判断设备上是否存在Books/Books.plist文件，如果有直接导出文件设备上的plist，如果没有生成plist
            if (CheckFileIsExist(_bookPlist))
            {
                // The copy may land under a time-based name, so the returned path is what gets
                // parsed.
                plistFinalPath = CopyDeviceFileToTargetPath(_bookPlist, copyPlistLocalPath);
                if (!string.IsNullOrEmpty(plistFinalPath))
                {
                    root = ReadBookPlistFile(plistFinalPath);
                }                   
            }
            // From here on root is a dictionary with a "Books" list, even when Books.plist is
            // missing or unreadable.
            if (root == null)
            {
                root = new Dictionary<string, object>();
                root.Add("Books", new List<object>());
            }
            //为了安全添加Purchases.plist的内容合并在一个json中
            if (CheckFileIsExist(_purchasesBookPlist))
            {
                // Purchases.plist reuses plistFinalPath, and its copy goes to a separate local
                // file so that it does not overwrite the Books.plist copy.
                plistFinalPath = CopyDeviceFileToTargetPath(_purchasesBookPlist, copyPurchasesPlistLocalPath);
                if (!string.IsNullOrEmpty(plistFinalPath))
                {
                    purchasesBook = ReadBookPlistFile(plistFinalPath);
                }
                
            }

            if (purchasesBook!=null)
            {
                // Purchase entries are appended as read, without the delete filtering or Path
                // handling that ReadBookPlistFile applies to each entry. They therefore also end
                // up after the Books.plist entries.
                if (purchasesBook.ContainsKey("Books"))
                {
                    // If either "Books" value is not a list, the cast yields null and the
                    // exception is swallowed. The entries appended so far are kept, and the rest
                    // are not added.
                    try
                    {
                        //循环读取Purchases.plist里面的数据字典
                        foreach (object itemObj in purchasesBook["Books"] as List<object>)
                        {
                            (root["Books"] as List<object>).Add(itemObj);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // The Sync/Books.plist fallback runs only when root is null or has no keys. It reuses
            // the Books.plist local path, so it overwrites that copy.
            if (root==null ||root.Count==0)
            {
                //获取设备上的plist文件失败，读取设备上的Sync/Books.plist
                if (CheckFileIsExist(_syncPlist))
                {
                    plistFinalPath = CopyDeviceFileToTargetPath(_syncPlist, copyPlistLocalPath);
                    if (!string.IsNullOrEmpty(plistFinalPath))
                    {
                        root = ReadBookPlistFile(plistFinalPath);
                    }
                }
               
            }
            //如果构造字典失败，就需要取iPhone上TrackList里面的数据构造字典
            if (root==null ||root.Count==0)
            {
                // The last source is the device track list, which is used under the same
                // null-or-no-keys condition.
                TrackList tList = _ipod.Tracks;

                if (tList!=null &&tList.Count>0)
                {
                    // Only Books and PDFBooks tracks that are not dirty are used; in delete mode
                    // CreateBooksTrackSyncPlist drops the deleted ones.
                    var bookList = tList.BindingList.Where(b => (b.MediaType == MediaType.Books || b.MediaType == MediaType.PDFBooks) && !b.IsDirty);

                    if (bookList!=null &&bookList.Count () > 0)
                    {
                        root = CreateBooksTrackSyncPlist(bookList);
                    }
                    else
                    {
                        LogMessager.WriteInfo("2. Device TrackList Not Books Data");
                    }
                }
                else
                {
                    LogMessager.WriteInfo("1. Device TrackList Not Books Data");
                }
            }
            // Guarantees the caller a dictionary with a "Books" list, never null.
            if (root == null || root.Count == 0)
            {
                root = new Dictionary<string, object>();
                List<object> bookItems = new List<object>();

                root.Add("Books", bookItems);
            }

            // Entries in the returned list are dictionaries taken from the plists or built from
            // tracks, and callers should not assume they all carry the same keys.
            return root;
        }
        /// <summary>
        /// 专门用于书籍的读取操作
        /// </summary>
        /// <param name="plistPath"></param>
        /// <returns></returns>
        private Dictionary<string,object> ReadBookPlistFile (string plistPath)
        {
            // Returns null when the path is empty, the local file is missing, parsing throws, the
            // root has no "Books" key, or building the list throws; otherwise it returns a new
            // dictionary holding only "Books".
            Dictionary<string, object> itemPost = null;

            if (!string.IsNullOrEmpty(plistPath))
            {
                if (!File.Exists(plistPath))
                {
                    return null;
                }

                object dict = null;
                try
                {
                    // Parsing errors are logged and treated like a missing file.
                    dict = PListReadWrite.readPlist(plistPath);
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("Read Book Plist Data Is Error");
                    dict = null;
                }
                if (dict!=null)
                {
                    // The parsed root is expected to be a dictionary; the "Books" lookup is done
                    // on the result of this cast.
                    Dictionary<string, object> root = dict as Dictionary<string, object>;

                    if (root.ContainsKey("Books"))
                    {
                         itemPost = new Dictionary<string, object>();
                        List<object> bookItems = new List<object>();
                        try
                        {
                            // A "Books" value that is not a list makes the cast yield null, so the
                            // foreach throws and the catch below returns null.
                            foreach (object itemObj in root["Books"] as List<object>)
                            {
                                Dictionary<string, object> itemPairs = itemObj as Dictionary<string, object>;

                                // Items that are not dictionaries are silently dropped.
                                if (itemPairs != null)
                                {
                                    //判断数据中是否包含：Persistent ID，如果设备上的已经存在构造DictionaryNeirong为设备上的内容
                                    if (_builderType == BuilderType.Del && itemPairs.ContainsKey("Persistent ID"))
                                    {
                                        // In delete mode an entry whose "Persistent ID" is null is
                                        // dropped as well, because Pid becomes empty.
                                        string Pid = itemPairs["Persistent ID"] != null ? itemPairs["Persistent ID"].ToString() : "";
                                        //如果读取的dbId在删除书籍中存在,跳过
                                        if (string.IsNullOrEmpty(Pid) || !string.IsNullOrEmpty(_delPidList.Find(d => d == Pid)))
                                        {
                                            continue;
                                        }
                                    }

                                    if (itemPairs.ContainsKey("Path"))
                                    {
                                        string contentType = itemPairs["Path"] != null ? itemPairs["Path"].ToString() : "";
                                        //判断这个属于的类型，iBookStore，Purchases
                                        if (string.IsNullOrEmpty(contentType) || contentType.Contains("Purchases"))
                                        {
                                            //加入原始的book类型
                                            bookItems.Add(itemPairs);
                                            continue;
                                        }
                                        else
                                        {
                                            //从构造后的plist读取item同，合并到临时的字典，从里面删除path.
                                            var copyPairs = new Dictionary<string, object>();
                                            //Sync的book是不需要这个数据的 
                                            foreach (var pair in itemPairs)
                                            {
                                                if (pair.Key != "Path")
                                                {
                                                    copyPairs.Add(pair.Key, pair.Value);
                                                }
                                            }

                                            bookItems.Add(copyPairs);
                                        }
                                    }
                                    else
                                    {
                                        //如果没有Path的book，是IBook需要同步的book
                                        bookItems.Add(itemPairs);
                                    }

                                }
                            }
                            // The result keeps only the filtered "Books" list; any other top-level
                            // keys of the source plist are not carried over.
                            itemPost.Add("Books", bookItems);
                            return itemPost;
                        }
                        catch(Exception er)
                        {
                            itemPost = null;
                            LogMessager.WriteInfo("Read Book Plist Data Is Error. Exception:" + er.Message);
                            return itemPost;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
          
            return null;
        }
        /// <summary>
        /// 读取文件到字节
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private byte[] ReadFileByte (string filePath)
        {
            byte[] fileData = null;
            try
            {
                // The file is opened on the device through the phone object, not the local file
                // system, and it is disposed after reading.
                using (var deviceFile = _ipod.iPhoneObject.GetIPhoneFile(filePath))
                {
                    if(deviceFile !=null)
                    {
                        // The buffer size equals the file length, and the single Read uses that
                        // length cast to int.
                        fileData = new byte[deviceFile.Length];
                        deviceFile.Read(fileData, 0, (int)deviceFile.Length);
                    }
                }
            }
            catch (Exception)
            {
                 // Any exception, including a failed open, gives null; callers treat null or an
                 // empty array as "no hash".
                 fileData = null;
                 LogMessager.WriteInfo("Read File Byte Is Error. SyncBookPlistBuiler.ReadFileByte()");
            }
            return fileData;
        }
        
        /// <summary>
        /// 读取Puechases.plist文件里的内容
        /// </summary>
        /// <returns></returns>
        private List<object> ReadPurchasesBook()
        {
            //获取Purchases.plist文件
            string itemPath = "";
            object dict = null;
            // Shares the local "Purchases.plist" copy path with LoadBookDataToDictionary, so the
            // two overwrite each other's copy.
            string copyPurchasesPlistLocalPath = Path.Combine(_localTempFolder, "Purchases.plist");
            //先判断设备上是否存在Books/Purchases/Purchases.plist文件，如果有导出文件，如果没有导出空path.PListReadWrite.readPlist 读取空报错返回null
            if (CheckFileIsExist(_purchasesBookPlist))
            {
                // If the device file is missing or the copy fails, itemPath remains the empty
                // string when it is passed to the reader below.
                itemPath = CopyDeviceFileToTargetPath(_purchasesBookPlist, copyPurchasesPlistLocalPath);
            }
            try
            {
                // Any exception from the read is logged and turned into a null result.
                dict = PListReadWrite.readPlist(itemPath);
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Read Book Plist Data Is Error");
                dict = null;
            }
            List<object> books = null;
            if (dict == null)
            {
                return null;
            }
            Dictionary<string, object> root = dict as Dictionary<string, object>;
            // Returns the raw "Books" value as a list, with no delete filtering or Path handling.
            // The result is null if the key is missing or its value is not a list.
            if (root.ContainsKey("Books"))
            {
                books = root["Books"] as List<object>;
            }
            return books;

        }
    }
}
