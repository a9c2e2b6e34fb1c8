/*
 * Builds the binary plist the device needs for a photo sync. It reads the device's photo SQLite
 * database, turns the device's existing photos and albums into dictionaries, appends the photos
 * and albums queued for sync, and writes everything under a library header.
 * CreatePlistHeadAndContent first resolves the library UUID: from the device's
 * CurrentLibraryUUID.plist, else the database's Z_METADATA, else a new Guid. It then calls
 * GetPhotoPlistDate, which extracts the database once, opens the shared connection, runs the
 * queries, closes it and hands the collected lists to AddImagesToDataDict. Albums and photos in
 * the PhotoOperateInfo remove lists are filtered out while querying, and uuidList records every
 * device photo UUID emitted, so duplicates are dropped and the final list can be checked before
 * writing. New UUIDs are numbered upward from the highest zero-prefixed UUID already in the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using LormeMex.Parsers.Photo;
using LormeMex.Util;
using BriviTec;
using BriviTec.Plist;
using BriviTec.SysLog;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB.Sync
{
    #region Create Photo Plist
    /// <summary>
    /// Create Photo Plist
    /// Introduce:此类完成创建同步照片时需要的Plist[PhotosFolder.plist]，并且可以对当前设备[IPod]上的照片进行删除操作
    /// 
    /// 公共方法有:
    /// public bool CreatePlistHeadAndContent(string sourcePlistPath)完成Plist的头部信息即lib信息和头部信息数组的创建
    /// </summary>
    public class SyncPhotoPlistBuilder
    {
        #region Fields
        /// <summary>
        /// Device handle used for its version string, time-zone offset, file system and session
        /// temp folder.
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// True when the major version is 7 or higher, as set once by CheckDeviceIsNewSystem; only
        /// then do photo dictionaries get an originalFileName entry.
        /// </summary>
        private bool _isHighiOS;

        private bool IsDeleteAlbum;

        /// <summary>
        /// Z_PK keys of albums to leave out of the plist, compared against PhotoAlbumInfo.Zkey in
        /// GetPhotoPlistDate.
        /// </summary>
        private List<int> RemoveAlbums;

        /// <summary>
        /// Z_PK keys of device photos to leave out; both key queries drop any asset whose key is in
        /// this list.
        /// </summary>
        private List<int> RemovePhotos;

        /// <summary>
        /// Highest zero-prefixed ZUUID found by GetMaxZ_PKUUID; AddImagesToDataDict takes its last
        /// 12 characters as the hex counter for every new UUID.
        /// </summary>
        private string _maxPhotoUUID = "";

        public string MaxPhotoUUID
        {
            get { return _maxPhotoUUID; }
            set { _maxPhotoUUID = value; }
        }

        private string _maxPhotoAlbumUUID = "";

        public string MaxPhotoAlbumUUID
        {
            get { return _maxPhotoAlbumUUID; }
            set { _maxPhotoAlbumUUID = value; }
        }

        /// <summary>
        /// Shared connection, opened by ConnectionDB and closed by CloseDB; GetMaxZ_PKUUID and
        /// every Query method expect it to be open when they are called.
        /// </summary>
        protected SqliteConnection _photoDataBaseConnection;

        /// <summary>
        /// Local path of the extracted photo database; once it is set, GetSQliteLibraryUUID and
        /// GetPhotoPlistDate reuse it instead of extracting again.
        /// </summary>
        private string _photoDBPath = "";

        /// <summary>
        /// UUIDs of device photos already turned into dictionaries by CreatePhotoPlistDict, in
        /// first-seen order; CheckSyncData and CreateRandomNumber also read it.
        /// </summary>
        private List<string> uuidList;
        #endregion

        /// <summary>
        /// Create Photo Plist IPOd ->AnyPlayer
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="isAdd"></param>
        public SyncPhotoPlistBuilder(IPod ipod, bool isAdd)
        {
            _ipod = ipod;
            // The remove lists are fetched from the PhotoOperateInfo object once here, while its
            // list of photos to add is read later, when AddImagesToDataDict runs.
            PhotoOperateInfo photoOperateInfo = PhotoOperateInfo.getInstence();
            IsDeleteAlbum = photoOperateInfo.IsDelAlbum;
            RemoveAlbums = photoOperateInfo.GetRemoveAlbums();
            RemovePhotos = photoOperateInfo.GetRemovePhotoList();
            uuidList = new List<string>();
            // Must run after _ipod is assigned, because it reads the device version.
            CheckDeviceIsNewSystem();
        }

        #region Add Photo to plist
        /// <summary>
        /// 把照片添加到DelPlistDataCollection对象中，并返回DelPlistDataCollection对象
        /// PhotosData 为所有照片数组
        /// AlbumsData 为设备的相册的plist数据
        /// </summary>
        private void AddImagesToDataDict(List<object> PhotosData, List<object> AlbumsData)
        {
            PhotoOperateInfo pi = PhotoOperateInfo.getInstence();
            // Both lists are changed in place: new photo dictionaries go into PhotosData and new
            // albums into AlbumsData, so the caller's lists already hold the result. With nothing
            // queued for sync, neither list is touched.
            if (pi.SyncPhotoList != null && pi.SyncPhotoList.Count != 0)
            {
                string photoUUID = "";

                string albumUUID = "";

                //获得当前的UUID值，设备UUID保存有两个位置(ZGENERICALBUM,ZGENERICASSET)
                string maxUUID = MaxPhotoUUID.Substring(MaxPhotoUUID.Length - 12, 12);

                // Example: a MaxPhotoUUID of 00000000-0000-0000-0000-0000000000A5 gives maxUUID
                // 0000000000A5, uuidnum 165 and albumUUID A5. That string is the running counter
                // for every album and photo UUID created below.
                if (!string.IsNullOrEmpty(maxUUID))
                {
                    int uuidnum = 0;
                    try
                    {
                        // Twelve hex digits can exceed Int32, so the conversion can throw; the
                        // catch then picks a random start value that no uuidList entry already
                        // contains.
                        uuidnum = Convert.ToInt32(maxUUID, 16);
                    }
                    catch
                    {
                        CreateRandomNumber(uuidList, ref uuidnum);
                    }
                    albumUUID = uuidnum.ToString("X");
                }

                #region Create New Photo
                // Existing albums that will receive new photos: the subclass 5 library album, plus
                // any album whose name exactly equals some sync entry's AlbumName.
                List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();//普通相册

                // Albums that do not exist on the device yet, built by CreateAlbumDict with an
                // empty uuid that is filled in when their first photo is processed.
                List<Dictionary<string, object>> newItems = new List<Dictionary<string, object>>();//新建的相册

                // Names of every existing album, used below to decide whether a sync entry needs a
                // new album.
                List<string> albumNames = new List<string>();//设备中已有的相册名称

                #region Add old albums
                foreach (var al in AlbumsData)
                {
                    Dictionary<string, object> dir = al as Dictionary<string, object>;

                    if (dir.ContainsKey("albumName"))
                    {
                        albumNames.Add(dir["albumName"].ToString());
                    }

                    // The library album is kept even when no sync entry names it, because step 4
                    // adds every new photo to it.
                    if (dir.ContainsKey("subclass") && dir["subclass"].ToString() == "5")
                    {
                        items.Add(dir);//添加"我的图片"相册
                        continue;
                    }

                    if (dir.ContainsKey("albumName"))
                    {
                        string albumKey = dir["albumName"].ToString();

                        var item = pi.SyncPhotoList.Find(s => s.AlbumName.ToString() == albumKey);
                        if (item != null)
                        {
                            items.Add(dir);
                        }
                    }
                }
                #endregion

                #region Add new albums
                // An AlbumKey of -1000 always creates a new album, and any other key creates one
                // only when no existing album has the same name. One dictionary is added per
                // qualifying sync entry; entries are not merged by name here.
                foreach (var photo in pi.SyncPhotoList)
                {
                    //添加新相册
                    //新相册key值定位-1000
                    if (photo.AlbumKey == -1000)
                    {
                        Dictionary<string, object> newAlbum = CreateAlbumDict(photo.AlbumName);
                        newItems.Add(newAlbum);
                    }
                    else
                    {
                        //判断相册名是否已经存在
                        if (string.IsNullOrEmpty(albumNames.Find(a => a == photo.AlbumName)))
                        {
                            Dictionary<string, object> newAlbum = CreateAlbumDict(photo.AlbumName);
                            newItems.Add(newAlbum);
                        }
                    }
                }
                #endregion

                #region Add Photo to albums and create new albums
                // Each photo of each sync entry goes through four steps: number its new album if
                // that album has no UUID yet, build the photo dictionary, list the photo in
                // matching new albums, then in matching existing albums.
                foreach (var sp in pi.SyncPhotoList)
                {
                    foreach (var ssp in sp.PhotoLists)
                    {
                        //1.给创建的相册添加uuid
                        for (int n = 0; n < newItems.Count; n++)
                        {
                            Dictionary<string, object> nalbum = newItems[n];
                            // A new album matches when it has no name, when the sync entry has no
                            // name, or when the two names are equal. The empty-uuid test below
                            // numbers an album only on its first matching photo.
                            if (!nalbum.ContainsKey("albumName") || (sp.AlbumName == null) || (nalbum["albumName"].ToString() == sp.AlbumName))
                            {
                                if (nalbum.ContainsKey("uuid") && string.IsNullOrEmpty(nalbum["uuid"].ToString()))
                                {
                                    // The counter is shared with photos, so album and photo
                                    // numbers never collide. Starting from A5, the first photo of
                                    // a new album makes the album ...0000A6 and the photo
                                    // ...0000A7.
                                    albumUUID = CreateNewUUID(albumUUID);
                                    string uAlbumUUID = CreatePhotoUUID(albumUUID);
                                    nalbum["uuid"] = uAlbumUUID;
                                    LogMessager.WriteInfo("photo album create uuid:" + uAlbumUUID);
                                }
                            }
                        }
                        //2.createPhoto
                        albumUUID = CreateNewUUID(albumUUID);
                        photoUUID = CreatePhotoUUID(albumUUID);
                        LogMessager.WriteInfo("photo create uuid:" + photoUUID);
                        //Create Photo Plist
                        Dictionary<string, object> dDict = new Dictionary<string, object>();//照片plist
                        dDict.Add("caption", "");
                        dDict.Add("isVideo", false);
                        dDict.Add("itemType", "Asset");
                        dDict.Add("latitude", Double.PositiveInfinity);
                        dDict.Add("longitude", Double.PositiveInfinity);

                        // The device's time-zone offset is cast to uint and passed with both file
                        // times to Helpers.GetTimeStampFromDate.
                        uint timestamp = (uint)_ipod.DeviceInfo.TimeZoneOffsetFromUTC;
                        try
                        {
                            // exposureDate comes from the local file's creation time and
                            // modificationDate from its last write time. If reading them throws,
                            // only modificationDate is written, taken from the current time.
                            FileInfo cInfo = new FileInfo(ssp.PhotoPath);
                            uint ed = Helpers.GetTimeStampFromDate(cInfo.CreationTime, timestamp);
                            dDict.Add("exposureDate", ed);
                            uint raw = Helpers.GetTimeStampFromDate(cInfo.LastWriteTime, timestamp);
                            dDict.Add("modificationDate", raw);
                        }
                        catch
                        {
                            uint raw = Helpers.GetTimeStampFromDate(DateTime.Now, timestamp);
                            dDict.Add("modificationDate", raw);
                        }

                        // Only devices with major version 7 or higher get originalFileName, and
                        // only when the path has a file name part.
                        if (_isHighiOS)
                        {
                            string FileName = Path.GetFileName(ssp.PhotoPath);
                            if (!(string.IsNullOrEmpty(FileName)))
                            {
                                dDict.Add("originalFileName", FileName);//把原始文件名传给设备【iOS7】必须添加
                            }
                        }
                        dDict.Add("uuid", photoUUID);
                        // Inserting at index 0 puts new photos ahead of the device's existing
                        // ones, so the last photo processed ends up first. The generated UUID is
                        // also written back to the sync item's AssetId.
                        PhotosData.Insert(0, dDict);
                        //赋值AssetId
                        ssp.AssetId = photoUUID;

                        //3.添加PhotoKey,    插入[前插入] 默认相册
                        for (int i = 0; i < newItems.Count; i++)
                        {
                            Dictionary<string, object> album = newItems[i];
                            // Same match test as step 1; the album's assetUUIDs list is created on
                            // its first matching photo and extended after that.
                            if (!album.ContainsKey("albumName") || (sp.AlbumName == null) || (album["albumName"].ToString() == sp.AlbumName))
                            {
                                if (album.ContainsKey("assetUUIDs"))
                                {
                                    List<object> uuids = album["assetUUIDs"] as List<object>;
                                    if (uuids != null)
                                    {
                                        uuids.Add(photoUUID);
                                    }
                                }
                                else
                                {
                                    List<object> muuids = new List<object>() { photoUUID };
                                    album.Add("assetUUIDs", muuids);
                                }
                            }
                        }
                        //4.添加PhotoUUID 整体照片中添加
                        for (int i = 0; i < items.Count; i++)
                        {
                            Dictionary<string, object> album = items[i];
                            if (album.ContainsKey("assetUUIDs"))
                            {
                                List<object> uuids = album["assetUUIDs"] as List<object>;
                                // An existing album gets the photo when its name equals the
                                // photo's AlbumTitle or when it is the subclass 5 library album.
                                // So, when a library album is present, every new photo lands in
                                // it.
                                if (uuids != null && (ssp.AlbumTitle == album["albumName"].ToString() || (album.ContainsKey("subclass") && album["subclass"].ToString() == "5")))
                                {
                                    uuids.Add(photoUUID);
                                }
                            }
                            else
                            {
                                // An existing album without an assetUUIDs entry receives the photo
                                // whatever its name; albums built by CreateAlbumDictionary always
                                // carry that entry.
                                List<object> muuids = new List<object>() { photoUUID };
                                album.Add("assetUUIDs", muuids);
                            }
                        }
                    }
                }

                #endregion

                // New albums are appended after the device's albums. albumKey is then stripped
                // from every album, including the placeholder 0 that CreateAlbumDict adds, so it
                // does not reach the written plist.
                AlbumsData.AddRange(newItems);
                //添加新增相册-albumKey
                for (int i = 0; i < AlbumsData.Count; i++)
                {
                    Dictionary<string, object> aldata = (AlbumsData[i] as Dictionary<string, object>);
                    if (aldata.ContainsKey("albumKey"))
                    {
                        aldata.Remove("albumKey");
                    }
                }
                #endregion  
            }

        }
        #endregion

        #region Is New System or Old System
        /// <summary>
        /// Parses the text before the first dot of the device version. 7.1.2 gives 7 and sets
        /// _isHighiOS, 6.1 clears it, and a missing or non-numeric version also clears it through
        /// the catch.
        /// </summary>
        private void CheckDeviceIsNewSystem()
        {
            try
            {
                int majorVersion = Convert.ToInt32(_ipod.DeviceInfo.Version.Split('.')[0].ToString());
                if (majorVersion >= 7)
                {
                    _isHighiOS = true;
                }
                else
                {
                    _isHighiOS = false;
                }
            }
            catch
            {
                _isHighiOS = false;
            }
        }

        #endregion

        #region 关闭数据库
        /// <summary>
        /// Close then Dispose. Callers call this only after ConnectionDB returned true, because the
        /// field holds whichever connection was created last.
        /// </summary>
        private void CloseDB()
        {
            _photoDataBaseConnection.Close();
            _photoDataBaseConnection.Dispose();
        }

        #endregion

        #region 连接Photo数据库
        /// <summary>
        /// Returns true when the connection is open. If Open throws, the connection is
        /// disposed and opened once more, and true is returned only when that second Open
        /// succeeds. Otherwise false is returned and callers skip the database.
        /// </summary>
        private bool ConnectionDB(string DataBasePath)
        {
            bool isConnection = false;
            try
            {
                // An empty path returns false before any connection object is created, leaving the
                // field as it was.
                if (!string.IsNullOrEmpty(DataBasePath))
                {
                    // Example: a path of x.sqlite gives the connection string Data
                    // Source=x.sqlite;Version=3;.
                    _photoDataBaseConnection = new SqliteConnection("Data Source=" + DataBasePath + ";Version=3;");
                    _photoDataBaseConnection.Open();
                    return true;
                }
                else
                {
                    return isConnection;
                }
            }
            catch (Exception ex)
            {
                isConnection = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                try
                {
                    // The retry builds a fresh connection from the same path; if that also throws,
                    // the error is logged and false is returned.
                    _photoDataBaseConnection.Dispose();
                    _photoDataBaseConnection = new SqliteConnection("Data Source=" + DataBasePath + ";Version=3;");
                    _photoDataBaseConnection.Open();
                    isConnection = true;
                }
                catch (Exception retryEx)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", retryEx.StackTrace, retryEx.Message), LogMessager.LogMessageType.Error);
                }
                return isConnection;
            }
        }
        #endregion

        #region Create Dict
        /// <summary>
        /// 创建相册Dictionary对象
        /// </summary>
        private Dictionary<string, object> CreateAlbumDict(string albumName)
        {
            // The empty uuid marks the album as not yet numbered, and AddImagesToDataDict fills it
            // on the album's first photo. albumKey 0 is removed again before writing, and subclass
            // 1 is the value CreateAlbumDictionary gives ordinary device albums.
            var newAlbum = new Dictionary<string, object>()
                {
                    {"albumName",albumName},
                    {"itemType","Album"},
                    {"subclass",1},
                    {"uuid",""},
                    {"albumKey",0}
                };
            return newAlbum;
        }

        /// <summary>
        /// 创建相册字典对对象
        /// </summary>
        /// <param name="PhotoAlbumList">设备本次同步后相册List</param>
        /// <param name="PhotoInfoDic">设备相册下照片信息List</param>
        /// <param name="PsList">我的照片流照片信息</param>
        /// <returns>返回相册字典对象</returns>
        private List<object> CreateAlbumDictionary(List<PhotoAlbumInfo> PhotoAlbumList, Dictionary<string, List<PhotoInfo>> PhotoInfoDic, List<PhotoInfo> PsList)
        {
            // Returns an empty list when there are no albums or PhotoInfoDic is null. Otherwise it
            // builds one dictionary per album, in PhotoAlbumList order, skipping albums with
            // AlbumKIND 2.
            List<object> albumList = new List<object>();
            if (PhotoAlbumList != null && PhotoAlbumList.Count > 0 && PhotoInfoDic != null)
            {
                int album_subClass = 0;
                foreach (PhotoAlbumInfo item in PhotoAlbumList)
                {
                    if (item.AlbumKIND == 2) continue;//不显示共享相册
                    List<PhotoInfo> photoList = new List<PhotoInfo>();

                    Dictionary<string, object> alDict = new Dictionary<string, object>();

                    // The kind 1552 album is rewritten in place: its PhotoAlbumInfo gets the name
                    // Photo Library and a fixed UUID, it gets subclass 5, and its photos come from
                    // the library list PsList rather than from a PhotoInfoDic entry.
                    if (item.AlbumKIND == 1552)
                    {
                        album_subClass = 5;//相册类型

                        item.AlbumName = "Photo Library";//设备相册名称

                        item.PhotoUUID = "00000000-0000-0000-0000-000000000064";

                        if (PsList != null && PsList.Count > 0)
                        {
                            photoList.AddRange(PsList);
                        }
                    }
                    else
                    {
                        album_subClass = 1;
                        //判断此相册是否存在照片
                        string akey = item.Zkey.ToString();
                        // PhotoInfoDic is keyed by Zkey as text. Albums whose key query found no
                        // keys have no entry, and albums whose keys found no photo rows have an
                        // empty one; both end with an empty assetUUIDs list.
                        if (PhotoInfoDic.ContainsKey(akey))
                        {
                            photoList.AddRange(PhotoInfoDic[akey]);
                        }
                    }
                    alDict.Add("albumName", item.AlbumName);
                    alDict.Add("itemType", "Album");
                    alDict.Add("subclass", album_subClass);
                    alDict.Add("uuid", item.PhotoUUID);

                    // assetUUIDs is always present, even when empty, so AddImagesToDataDict adds
                    // new photos to these albums only on a name match or when the album is the
                    // library album.
                    if (photoList != null && photoList.Count > 0)
                    {
                        List<object> uuids = GetPhotoUUID(photoList);
                        alDict.Add("assetUUIDs", uuids);
                    }
                    else
                    {
                        alDict.Add("assetUUIDs", new List<object>());
                    }
                    albumList.Add(alDict);
                }
            }
            return albumList;
        }
        #endregion

        #region 创建Photo相册UUID
        /// <summary>
        /// 创建相片和相册UUID
        /// </summary>
        /// <param name="MaxUUID">最大MaxZUUID</param>
        /// <returns></returns>
        private string CreateNewUUID(string MaxUUID)
        {
            // Parses the string as hex, adds one and formats the result as uppercase hex without
            // padding: FF gives 100, and A5 gives A6.
            int maxn = Convert.ToInt32(MaxUUID, 16) + 1;
            return maxn.ToString("X");
        }
        #endregion

        #region 创建无相册颁Dictionary对象
        /// <summary>
        /// 创建无相册颁Dictionary对象
        /// 说明：那些能cache数据库的设备的在Z_METADATA表里有ZUUID，但ZGENERICALBUM里没有事先生成“我的照片”、“相机胶卷”这样的相册记录，此处创建这些记录
        /// </summary>
        private List<object> CreateNullAlbumPlist()
        {
            // Builds a one-element list holding a subclass 5 album named My Pictures, with a fixed
            // UUID, an albumKey of 0 and an empty assetUUIDs list.
            List<object> ablumData = new List<object>();
            Dictionary<string, object> albums = new Dictionary<string, object>();
            const int subclass = 5;//我的照片 其他为1
            albums.Add("albumName", "My Pictures");
            albums.Add("itemType", "Album");
            albums.Add("subclass", subclass);
            albums.Add("uuid", "00000000-0000-0000-0000-000000000064");
            albums.Add("albumKey", 0);
            //创建相册图片
            List<object> photos = new List<object>();
            albums.Add("assetUUIDs", photos);
            ablumData.Add(albums);
            return ablumData;
        }
        #endregion

        #region Create Photo plist
        /// <summary>
        /// 创建我的照片1 - 创建-DevicePhotoInfo 作用是为了设备相册和我的照片流里面的重复照片，在创建相册PList时设置为空（为节约空间考虑）
        /// </summary>
        /// <param name="PhotoInfoList"></param>
        /// <returns></returns>
        private List<object> CreatePhotoPlistDict(List<PhotoInfo> PhotoInfoList)
        {
            // A UUID already in uuidList is skipped, so a photo that sits in several albums is
            // emitted once, by the first album that lists it. Each emitted UUID is recorded for
            // CheckSyncData.
            List<object> myMessage = new List<object>();
            foreach (PhotoInfo photoinfo in PhotoInfoList)
            {
                try
                {
                    if (string.IsNullOrEmpty(uuidList.Find(u => u == photoinfo.PhotoUUID)))
                    {
                        uuidList.Add(photoinfo.PhotoUUID);
                        //我的照片流使用Assets文件夹 这里直接保存数据库中的PhotoUUID
                        Dictionary<string, object> photoDict = new Dictionary<string, object>();
                        photoDict.Add("itemType", "Asset");
                        photoDict.Add("caption", "");
                        // Both dates arrive as decimal and are cast to long before the constant is
                        // added, so any fractional part is dropped.
                        photoDict.Add("exposureDate", (long)photoinfo.ExposureDate + 3061152000L);
                        photoDict.Add("modificationDate", (long)photoinfo.ModificationDate + 3061152000L);
                        photoDict.Add("isVideo", false);
                        photoDict.Add("latitude", Double.PositiveInfinity);
                        photoDict.Add("longitude", Double.PositiveInfinity);
                        // FileName is set only by queries that read ZORIGINALFILENAME, and it is
                        // null when that column is null.
                        if (_isHighiOS)
                        {
                            photoDict.Add("originalFileName", photoinfo.FileName);
                        }
                        photoDict.Add("uuid", photoinfo.PhotoUUID);
                        myMessage.Add(photoDict);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one photo is logged and the loop moves on. Its UUID was
                    // recorded in uuidList before the dictionary was built, so CheckSyncData later
                    // finds it missing and the plist is not written.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return myMessage;
        }
        #endregion

        #region Create new Photo UUID
        /// <summary>
        /// Left-pads the hex counter into the all-zero template: A6 becomes
        /// 00000000-0000-0000-0000-0000000000A6. An int formats to at most eight hex digits, so the
        /// value always stays inside the final twelve-character group.
        /// </summary>
        private string CreatePhotoUUID(string MaxUUID)
        {
            string minUUID = "00000000-0000-0000-0000-000000000000";

            string newUUuID = minUUID.Substring(0, minUUID.Length - MaxUUID.Length) + MaxUUID;

            return newUUuID;
        }
        #endregion

        #region Create Photos & Albums Full UuID
        /// <summary>
        /// Returns true when every UUID recorded in uuidList appears as a uuid in the final update
        /// list, and also when uuidList is empty. New sync photos are never in uuidList, so only
        /// device photos are checked. Because uuidList holds no duplicates, equal counts mean every
        /// entry was found.
        /// </summary>
        private bool CheckSyncData(List<object> photoPlistDate)
        {
            List<string> temp = new List<string>();

            foreach (var um in photoPlistDate)
            {
                Dictionary<string, object> dir = um as Dictionary<string, object>;
                if (dir.ContainsKey("uuid"))
                {
                    string suuid = dir["uuid"].ToString();
                    temp.Add(suuid);
                }
            }
            var singuleList = (from mm in uuidList
                               where temp.Exists(t => mm == t)
                               select mm).ToList();

            return (uuidList.Count == singuleList.Count) ? true : false;
        }
        #endregion

        #region 创建综合照片整体Plist
        /// <summary>
        /// 创建综合照片整体Plist
        /// </summary>
        /// <param name="sourcePlistPath">本地Plist文件路径</param>
        /// <returns></returns>
        public bool CreatePlistHeadAndContent(string sourcePlistPath)
        {
            // The written plist is a dictionary holding libraryKind Folder, libraryUUID, and
            // updates, the combined list of photo and album dictionaries.
            bool createResult = false;
            //头部信息
            Dictionary<string, object> headDict = new Dictionary<string, object>();

            //由Lib查到KIND类型，LibaryUUID写入此类型下
            headDict.Add("libraryKind", "Folder");

            //此文件path photos->sync->currentLibraryUUID.plist
            string libraryUUID = GetPhotoLibraryUUID();
            // The library UUID is resolved before the update list. When the device has no
            // CurrentLibraryUUID.plist, this step opens and closes the database once by itself,
            // and the extracted path is reused afterwards. The UUID is empty only when _ipod is
            // null.
            if (!string.IsNullOrEmpty(libraryUUID))
            {
                headDict.Add("libraryUUID", libraryUUID);//需要读取
                List<object> updatesData = GetPhotoPlistDate();
                // A null list, from an unreachable database or a failed key query, stops here. An
                // empty list is only logged and is still written.
                if (updatesData == null || updatesData.Count == 0)
                {
                    LogMessager.WriteInfo("Updates Data Is Null.");
                    if (updatesData == null)
                    {
                        return false;
                    }
                }
                try
                {
                    // If any recorded device photo UUID is missing from the update list, the plist
                    // is not written.
                    if (!CheckSyncData(updatesData))
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", "photo sync error", "photo is error to delete!"), LogMessager.LogMessageType.Error);
                        return false;
                    }
                    headDict.Add("updates", updatesData);//更新相册
                    // Writes a binary plist to sourcePlistPath; any exception from building or
                    // writing it is logged and turns into false.
                    PListReadWrite.writeBinary(headDict, sourcePlistPath);
                    createResult = true;
                    headDict.Clear();
                }
                catch (Exception ex)
                {
                    createResult = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
                return createResult;
            }
            else
            {
                createResult = false;
                LogMessager.WriteInfo("Create Plist Dictionary Failed, LibraryUUID is null.");
                return createResult;
            }
        }
        #endregion

        #region Create Random UUID
        /// <summary>
        /// 创建一个唯一的UUID - ZgenericAlbum 设定规则同样为UUID生成规则
        /// </summary>
        /// <param name="uuidList"></param>
        /// <param name="uuidnum"></param>
        private void CreateRandomNumber(List<string> uuidList, ref int uuidnum)
        {
            // Draws a number from 20000 to 89999, prefixes seven zeros and reads the decimal
            // digits as hex: 45123 gives 000000045123 and uuidnum 0x45123, which is 282915. The
            // draw repeats recursively until no uuidList entry contains that twelve-character
            // string.
            Random rd = new Random();
            int rdnum = rd.Next(20000, 90000);

            string RandomNumber = "0000000" + rdnum;
            if (string.IsNullOrEmpty(uuidList.Find(u => u.Contains(RandomNumber))))
            {
                uuidnum = Convert.ToInt32(RandomNumber, 16);
            }
            else
            {
                CreateRandomNumber(uuidList, ref uuidnum);
            }
        }
        #endregion

        #region DelDeviceFile
        /// <summary>
        /// Returns the path the caller should write to. That is filePath itself when no file is
        /// there or the old file was deleted; otherwise it is the same file name inside a new
        /// subfolder of the session temp folder, named from the current time.
        /// </summary>
        private string DeleteLocalFile(string filePath, string fileName)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    filePath = Path.Combine(_ipod.Session.TempFilesPath, DateTime.Now.ToString("yyyyMMddHHMMss"));
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    filePath = Path.Combine(filePath, fileName);
                }
            }
            return filePath;
        }
        #endregion

        #region MaxPhoto[ZUUID]
        /// <summary>
        /// Finds the highest zero-prefixed ZUUID among assets whose ZDIRECTORY contains Sync and
        /// albums of kind 1550, taking the max over both halves of the union. MAX on text compares
        /// lexicographically, which, given the shared prefix and fixed width, picks the highest
        /// trailing hex value when the digits share case.
        /// </summary>
        private void GetMaxZ_PKUUID()
        {
            //Uuid - update
            string strSql = string.Concat("SELECT max(ZUUID) FROM (SELECT max(ZUUID) as ZUUID FROM ZGENERICASSET",
                " WHERE ZDIRECTORY LIKE '%Sync%' AND ZUUID LIKE '00000000-0000-0000-0000-%'",
                " union all SELECT max(ZUUID) as ZUUID FROM ZGENERICALBUM WHERE ZKIND =1550 AND ZUUID LIKE '00000000-0000-0000-0000-%')");
            using (SqliteCommand comm = new SqliteCommand(strSql, _photoDataBaseConnection))
            {
                object result = comm.ExecuteScalar();
                // With no matching rows the query yields NULL, which arrives as DBNull. DBNull's
                // ToString is empty, so that case falls through to the fixed default UUID.
                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    if (result is String)
                    {
                        MaxPhotoUUID = result.ToString();
                    }
                    else
                    {
                        byte[] bytes = result as byte[];
                        if (bytes != null && bytes.Length > 0)
                        {
                            try
                            {
                                // Guid(byte[]) needs exactly 16 bytes. Other lengths throw, the
                                // error is logged, and MaxPhotoUUID keeps its previous value.
                                Guid newGuid = new Guid(bytes);
                                MaxPhotoUUID = newGuid.ToString().ToUpper();
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
                else
                {
                    MaxPhotoUUID = "00000000-0000-0000-0000-000000000064";
                }
            }
        }
        #endregion

        #region 获得设备端照片LibaryUUID
        /// <summary>
        /// 获得设备端照片LibaryUUID
        /// </summary>
        /// <returns></returns>
        private string GetPhotoLibraryUUID()
        {
            // Returns an empty string only when _ipod is null; every other failure ends in a newly
            // generated Guid.
            string libraryUUID = "";
            if (_ipod != null)
            {
                string LibraryUUIDPath = "/Photos/Sync/CurrentLibraryUUID.plist";
                // When the device plist exists, the database is not consulted even if the plist
                // lacks libraryUUID; the Guid fallback below covers that case.
                if (_ipod.FileSystem.FileExists(LibraryUUIDPath))
                {
                    string photopath = Path.Combine(_ipod.Session.TempFilesPath, "CurrentLibraryUUID.plist");

                    // DeleteLocalFile removes a previous local copy, or supplies another temp path
                    // when it cannot, so the copy below is not mixed up with an older one.
                    photopath = DeleteLocalFile(photopath, "CurrentLibraryUUID.plist");
                    _ipod.FileSystem.CopyFileFromDevice(LibraryUUIDPath, photopath);
                    if (File.Exists(photopath))
                    {
                        try
                        {
                            object result = PListReadWrite.readPlist(photopath);
                            if (result != null && result is Dictionary<string, object>)
                            {
                                Dictionary<string, object> dict = result as Dictionary<string, object>;
                                if (dict != null && dict.ContainsKey("libraryUUID"))
                                {
                                    libraryUUID = dict["libraryUUID"] != null ? dict["libraryUUID"].ToString() : "";
                                }
                                else
                                {
                                    LogMessager.WriteInfo("libraryUUID Is Null - 2.");
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("libraryUUID Is Null - 1.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("CurrentLibraryUUID.plist Not Exist!");
                    }
                }
                else
                {
                    libraryUUID = GetSQliteLibraryUUID();
                }
                if (string.IsNullOrEmpty(libraryUUID))
                {
                    // Guid.ToString gives lowercase hex, unlike the uppercased Guids built from
                    // database blobs elsewhere in this class.
                    libraryUUID = Guid.NewGuid().ToString();
                }
            }
            return libraryUUID;
        }
        #endregion

        #region 查询照片数据库信息获得PlistDate
        /// <summary>
        /// 查询照片数据库信息获得PlistDate
        /// </summary>
        private List<object> GetPhotoPlistDate()
        {
            // Returns null when the database cannot be opened or a per-album key query fails.
            // Otherwise it returns device photos followed by albums, both already extended with
            // the queued sync items.
            List<object> plistDateList = new List<object>();
            #region Photo
            // Extraction happens at most once per builder, and GetSQliteLibraryUUID may already
            // have done it.
            if (string.IsNullOrEmpty(_photoDBPath))
            {
                ExtractDeviceDBFiles edFiles = new ExtractDeviceDBFiles(_ipod, ExtractType.PhotoData);
                edFiles.StartExtract();
                _photoDBPath = edFiles.NativeDbPath;
            }
            #endregion

            //创建头信息数组PlistHeadData
            List<object> plistData = new List<object>();//[头部信息数组]
            List<object> albumData = new List<object>();//相册
            List<object> photoData = new List<object>();//照片
            // MaxPhotoUUID must be read before AddImagesToDataDict, which numbers new items from
            // it. The connection stays open for all the queries until CloseDB.
            if (ConnectionDB(_photoDBPath))
            {
                //获得ZGENERICASSET[Maxuuid]                
                // photo = 00000000-0000-0000-0000-000000000064    Album=00000000-0000-0000-0000-000000000064 
                GetMaxZ_PKUUID();

                //Query P hoto Album
                List<PhotoAlbumInfo> PhotoAlbumList = QueryAlbumList();

                // With no albums found, photoData and albumData stay empty, and
                // AddImagesToDataDict still adds the queued photos and their new albums.
                if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                {
                    LogMessager.WriteInfo("Query PhotoDataBase Album");

                    //创建Albums对应photo的字典【此字典中Key，相册Key，Value-照片Modle】
                    Dictionary<string, List<PhotoInfo>> PhotoInfoDic = new Dictionary<string, List<PhotoInfo>>();

                    //查询不包含“我的照片”数据库相册
                    List<PhotoAlbumInfo> ExcludedAllPhotoUUIDPhotoAlbumList = PhotoAlbumList.FindAll(p => p.AlbumKIND != 1552);

                    //查询普通相册下的照片信息
                    if (ExcludedAllPhotoUUIDPhotoAlbumList != null && ExcludedAllPhotoUUIDPhotoAlbumList.Count > 0)
                    {
                        //过滤删除相册
                        if (RemoveAlbums.Count > 0)
                        {
                            // Removed albums are dropped from this working list so their photos
                            // are not queried. The same keys are removed from the full list
                            // further down so the albums themselves are not written. A key of 0 is
                            // never removed.
                            foreach (int item in RemoveAlbums)
                            {
                                var resul = ExcludedAllPhotoUUIDPhotoAlbumList.Find(o => o.Zkey == item);
                                if (resul != null && resul.Zkey != 0)
                                {
                                    ExcludedAllPhotoUUIDPhotoAlbumList.Remove(resul);
                                }
                            }
                        }
                        //查找设备所有相册 【包括共享相册】
                        foreach (PhotoAlbumInfo ailbum in ExcludedAllPhotoUUIDPhotoAlbumList)
                        {
                            //满足条件 1.不删除相册的；2，不被删除相册的图片
                            List<int> devicePhotoKeyList = QueryDevicePhotoKeyList(ailbum.Zkey.ToString());
                            // A null key list means the query failed, so the whole build is
                            // abandoned after closing the connection.
                            if (devicePhotoKeyList == null)
                            {
                                CloseDB();
                                return null;
                            }

                            if (devicePhotoKeyList != null && devicePhotoKeyList.Count > 0)
                            {
                                List<PhotoInfo> photoInfoList = QueryPhotoInfoList(devicePhotoKeyList);

                                if (photoInfoList != null && photoInfoList.Count > 0)
                                {
                                    //获得DevicePhotoInfo          // 相册字典由于Key值只有一个所以进行了集合包含
                                    PhotoInfoDic.Add(ailbum.Zkey.ToString(), photoInfoList);

                                    //创建照片字典数据--previousDevicePhotoUUIDs-[遍历设备相册]
                                    List<object> devicePhoto = CreatePhotoPlistDict(photoInfoList);
                                    if (devicePhoto != null && devicePhoto.Count > 0)
                                    {
                                        photoData.AddRange(devicePhoto);
                                    }
                                }
                                else
                                {
                                    photoInfoList = new List<PhotoInfo>();
                                    PhotoInfoDic.Add(ailbum.Zkey.ToString(), photoInfoList);
                                }
                            }
                        }// foreach
                    }

                    //查询我的照片下的照片信息
                    LogMessager.WriteInfo("Query PhotoDataBase Photo Library");

                    // Library photos reach the plist only through the library album's assetUUIDs,
                    // built in CreateAlbumDictionary. No asset dictionaries are made from this
                    // list, so a library photo gets one only when some other album also lists it.
                    List<PhotoInfo> PsList = QueryPhotoLibraryInfo(ExcludedAllPhotoUUIDPhotoAlbumList);
                    //过滤删除相册
                    if (RemoveAlbums.Count > 0)
                    {
                        foreach (int item in RemoveAlbums)
                        {
                            var result = PhotoAlbumList.Find(o => o.Zkey == item);
                            if (result != null && result.Zkey != 0)
                            {
                                PhotoAlbumList.Remove(result);
                            }
                        }
                    }
                    //创建相册字典数据--previousDevicealbumUUIDs
                    LogMessager.WriteInfo("Create Album Dictionary");//相册缩略图的Photo路径
                    albumData = CreateAlbumDictionary(PhotoAlbumList, PhotoInfoDic, PsList);
                }
                // The connection is closed before AddImagesToDataDict, which works only on the
                // in-memory lists.
                CloseDB();

                //添加Image数据到Dict对象中
                AddImagesToDataDict(photoData, albumData);
                //添加PlistHeadData
                plistData.AddRange(photoData);
                // Photos come before albums in the update list.
                plistData.AddRange(albumData);
                return plistData;
            }
            else
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", "photo sync error", "photo data can not conection!"), LogMessager.LogMessageType.Error);
                return null;
            }
        }
        #endregion

        #region 获得同步的照片的UUID
        /// <summary>
        /// 获得照片UUID信息数组
        /// </summary>
        /// <param name="PhotoInfoList">照片实体集合</param>
        /// <returns></returns>
        private List<object> GetPhotoUUID(List<PhotoInfo> PhotoInfoList)
        {
            // Copies each PhotoUUID in order, duplicates and unset values included; the result
            // becomes an album's assetUUIDs.
            List<object> photoUUIDList = new List<object>();
            for (int n = 0; n < PhotoInfoList.Count; n++)
            {
                photoUUIDList.Add(PhotoInfoList[n].PhotoUUID);//照片uuid
            }
            return photoUUIDList;
        }
        #endregion

        #region Get Sqlite ZUUID
        /// <summary>
        /// 从数据库Z_METADATA中获得ZUUID，如果为空返回一个新的ZUUID值
        /// </summary>
        /// <returns></returns>
        private string GetSQliteLibraryUUID()
        {
            // Reads Z_UUID from the first Z_METADATA row. It returns empty when the database
            // cannot be opened or the value is null, and the caller then generates a Guid. The
            // connection is closed before returning, so later queries reopen it.
            string libraryUUID = "";
            if (string.IsNullOrEmpty(_photoDBPath))
            {
                ExtractDeviceDBFiles edFiles = new ExtractDeviceDBFiles(_ipod, ExtractType.PhotoData);
                edFiles.StartExtract();
                _photoDBPath = edFiles.NativeDbPath;
            }
            if (ConnectionDB(_photoDBPath))
            {
                    StringBuilder builder = new StringBuilder();
                    builder.Append("SELECT Z_UUID FROM Z_METADATA");
                    using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
                    {
                        using (SqliteDataReader sdr = comm.ExecuteReader())
                        {
                            if (sdr.HasRows)
                            {
                                if (sdr.Read())
                                {
                                    libraryUUID = (sdr["Z_UUID"] != DBNull.Value) ? sdr["Z_UUID"].ToString() : "";
                                }
                            }
                        }
                    }
                CloseDB();
            }
            return libraryUUID;
        }
        #endregion

        #region 查询设备端相册
        /// <summary>
        /// 查询设备端相册 包括：普通相册-UUID；共享相册-UUID 
        /// </summary>
        private List<PhotoAlbumInfo> QueryAlbumList()
        {
            // Needs the shared connection to be open. Returns one PhotoAlbumInfo per album of kind
            // 1550 or 1552, in the database's row order; a null Z_PK or ZKIND becomes 0, and a
            // null title becomes empty.
            List<PhotoAlbumInfo> photoAlbumList = new List<PhotoAlbumInfo>();
            StringBuilder builder = new StringBuilder();
            builder.Append(@"SELECT Z_PK,ZTITLE,ZUUID,ZKIND FROM ZGENERICALBUM WHERE ZKIND IN (1550,1552)");//"我的照片"
            using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
            {
                using (SqliteDataReader sdr = comm.ExecuteReader())
                {
                    if (sdr.HasRows)
                    {
                        while (sdr.Read())
                        {
                            PhotoAlbumInfo pai = new PhotoAlbumInfo();
                            pai.Zkey = (sdr["Z_PK"] != DBNull.Value) ? Convert.ToInt32(sdr["Z_PK"]) : 0;
                            pai.AlbumName = (sdr["ZTITLE"] != DBNull.Value) ? sdr["ZTITLE"].ToString() : "";
                            object albumUUID = (sdr["ZUUID"] != DBNull.Value) ? (sdr["ZUUID"]) : null;
                            if (albumUUID != null)
                            {
                                try
                                {
                                    // ZUUID may be stored as text or as a blob. A blob is read as
                                    // a Guid and uppercased, and a conversion error leaves
                                    // PhotoUUID empty and is logged.
                                    if (albumUUID is String)
                                    {
                                        pai.PhotoUUID = albumUUID.ToString();
                                    }
                                    else
                                    {
                                        byte[] bytes = albumUUID as byte[];
                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            Guid newGuid = new Guid(bytes);
                                            pai.PhotoUUID = newGuid.ToString().ToUpper();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    pai.PhotoUUID = "";
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                }
                            }
                            pai.AlbumKIND = (sdr["ZKIND"] != DBNull.Value) ? Convert.ToInt32(sdr["ZKIND"]) : 0;
                            photoAlbumList.Add(pai);
                        }// while (sdr.Read())
                    }//if (sdr.HasRows)
                    return photoAlbumList;
                }//using (SqliteDataReader sdr = comm.ExecuteReader())
            }//using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
        }
        #endregion

        #region  获得新建相册Key
        /// <summary>
        /// 获得新建相册Key
        /// </summary>
        /// <returns></returns>
        private int QueryCrAlbumKey()
        {
            // Returns the Z_PK of the first album with ZKIND 1000, or 0 when there is none.
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE ZKIND =1000");
            using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
            {
                object obj = comm.ExecuteScalar();
                return (obj != null) ? Convert.ToInt32(obj) : 0;
            }
        }
        #endregion

        #region 查询相册下的照片Key集合
        /// <summary>
        /// 查询相册下的照片Key集合
        /// </summary>
        /// <param name="AlbumKey">相册Key</param>
        private List<int> QueryDevicePhotoKeyList(string AlbumKey)
        {
            // Returns null on a null device or on any exception, which makes GetPhotoPlistDate
            // abandon the build. Otherwise it returns the album's photo keys minus removed photos.
            // The join table and its album and asset columns are chosen by the version's leading
            // number: 5.1.1 uses Z_6ASSETS, Z_6ALBUMS and Z_11ASSETS.
            List<int> devicePhotoKeyList = new List<int>();
            if (_ipod == null)
            {
                LogMessager.WriteInfo("LormeMex.Transfer.Util.Photo.CreatePhotoSyncPlist.QueryDevicePhotoKeyList(string AlbumKey) Error:Ipod Object Is Null!");
                return null;
            }
            try
            {
                // A null version throws on StartsWith and ends in the catch, which returns null.
                string version = _ipod.DeviceInfo.Version;
                if (version.StartsWith("5."))
                {
                    return QueryPhotoKeyList("Z_6ASSETS", "Z_6ALBUMS", AlbumKey, "Z_11ASSETS");
                }
                if (version.StartsWith("6."))
                {
                    return QueryPhotoKeyList("Z_8ASSETS", "Z_8ALBUMS", AlbumKey, "Z_14ASSETS");
                }
                if (version.StartsWith("7."))
                {
                    return QueryPhotoKeyList("Z_11ASSETS", "Z_11ALBUMS", AlbumKey, "Z_17ASSETS");
                }
                if (version.StartsWith("8."))
                {
                    Version minOSVersion = new Version("8.2");
                    // Version compares by parts, so "8.2" itself uses the older names and "8.2.1"
                    // or "8.3" uses the newer ones. A version string that cannot be parsed throws
                    // and ends in the catch, which returns null.
                    if (new Version(version) > minOSVersion)
                    {
                        return QueryPhotoKeyList("Z_17ASSETS", "Z_17ALBUMS", AlbumKey, "Z_24ASSETS");
                    }
                    return QueryPhotoKeyList("Z_16ASSETS", "Z_16ALBUMS", AlbumKey, "Z_23ASSETS");
                }
                // For 9.x, the table set depends on whether some table name contains Z_15ASSETS.
                if (version.StartsWith("9."))
                {
                    //兼容iOS9未转换数据库的特殊情况
                    if (CheckTableNameisExist("Z_15ASSETS"))
                    {
                        devicePhotoKeyList = QueryPhotoKeyList("Z_15ASSETS", "Z_15ALBUMS", AlbumKey, "Z_22ASSETS");
                    }
                    else
                    {
                        devicePhotoKeyList = QueryPhotoKeyList("Z_16ASSETS", "Z_16ALBUMS", AlbumKey, "Z_23ASSETS");
                    }
                    return devicePhotoKeyList;
                }
                // For 12.x, a database without a matching table yields an empty list rather than
                // taking the discovery path below.
                if (version.StartsWith("12."))
                {
                    if (CheckTableNameisExist("Z_23ASSETS"))
                    {
                        devicePhotoKeyList = QueryPhotoKeyList("Z_23ASSETS", "Z_23ALBUMS", AlbumKey, "Z_30ASSETS");
                    }
                    return devicePhotoKeyList;
                }
                //后续iOS版本兼容，通过查询获取表名
                string AssetName = GetAssertTableName(_photoDataBaseConnection);
                // Any other version, such as 10.x, 11.x or 13.x, discovers the table and its
                // column names from the schema.
                string PhotoKeyName = "", AlbumKeyName = "";
                GetAssertTableCloumns(_photoDataBaseConnection, AssetName, out AlbumKeyName, out PhotoKeyName);
                devicePhotoKeyList = QueryPhotoKeyList(AssetName, AlbumKeyName, AlbumKey, PhotoKeyName);
            }
            catch (System.Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return null;
            }
            return devicePhotoKeyList;
        }

        //自动获取数据库ZASSETS表名和关联的相册字段名，解决手机端数据库更新后导致的不同步问题
        string GetAssertTableName(SqliteConnection dbConnection)
        {
            // In LIKE each underscore matches one character, so the patterns match Z plus two or
            // three characters plus ASSETS, such as Z_6ASSETS or Z_23ASSETS; SQLite's LIKE ignores
            // ASCII case. Only the first matching table is used, and the result is null when none
            // exists.
            string strAssetTablName = "";
            string strSql = "select name from sqlite_master where type = 'table' and (name like 'Z__ASSETS' or name like 'Z___ASSETS')";
            using (SqliteCommand comm = new SqliteCommand(strSql, dbConnection))
            {
                var obj = comm.ExecuteScalar();
                strAssetTablName = obj != null ? obj.ToString() : null;
            }
            return strAssetTablName;
        }

        void GetAssertTableCloumns(SqliteConnection dbConnection, string tableName, out string albums, out string assets)
        {
            albums = "";
            assets = "";
            string strSql = string.Format(" PRAGMA  table_info('{0}')", (tableName ?? "").Replace("'", "''"));
            using (SqliteCommand comm = new SqliteCommand(strSql, dbConnection))
            {
                using (SqliteDataReader dataReader = comm.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        string columnName = (dataReader["name"] != DBNull.Value) ? dataReader["name"].ToString() : "";
                        //关联相册的列名一般都包含ALBUMS，关联照片的唯一的key一般包含ASSETS并且不含FOK
                        if (columnName.Contains("ALBUMS"))
                        {
                            albums = columnName;
                        }
                        if (columnName.Contains("ASSETS") && !columnName.Contains("FOK"))
                        {
                            assets = columnName;
                        }
                    }
                }
            }
        }
        //////////后续添加 查询数据库中是否存在表
        private bool CheckTableNameisExist(string tableName)
        {
            // The name is wrapped in % and bound as a LIKE parameter, so any table whose name
            // contains it matches, and each underscore in it matches any single character.
            bool isExist = false;
            StringBuilder builder = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");
            using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
            {
                comm.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                if (comm.ExecuteScalar() != null)
                {
                    isExist = true;
                }
            }
            return isExist;
        }
        #endregion

        #region 查询设备相册下照片信息List
        /// <summary>
        /// 查询设备相册下照片的信息实体PhotoInfo对象 【隔层查询，查询时间过长】
        /// </summary>
        /// <param name="PhotoKey">照片Key</param>
        private List<PhotoInfo> QueryPhotoInfoList(List<int> PhotoKey)
        {
            // Runs one query per photo key and returns the photos in key order; a key with no
            // matching row adds nothing.
            List<PhotoInfo> photoInfoList = new List<PhotoInfo>();
            if (PhotoKey != null && PhotoKey.Count > 0)
            {
                #region 高版本与低版本的区别
                bool IsContainFilename = false;
                string version = _ipod.DeviceInfo.Version;
                if (!string.IsNullOrEmpty(version))
                {
                    // Version comparison counts unset parts as lower, so 7.0.1 and 7.1 exceed
                    // 7.0.0 and read file names and creation dates, while 7.0, 7.0.0 and 6.x do
                    // not. QueryPhotoLibraryInfo tests only the major number instead.
                    Version minOSVersion = new Version("7.0.0");
                    if (new Version(version) > minOSVersion)
                    {
                        IsContainFilename = true;
                    }
                    else
                    {
                        IsContainFilename = false;
                    }
                }
                else
                {
                    IsContainFilename = false;
                }
                #endregion

                StringBuilder builder = new StringBuilder();
                foreach (int photokey in PhotoKey)
                {
                    builder.Clear();
                    if (IsContainFilename)
                    {
                        // The join to ZADDITIONALASSETATTRIBUTES supplies ZORIGINALFILENAME and
                        // ZDATECREATED; a photo without an attributes row returns nothing and is
                        // left out.
                        builder.Append(@"SELECT ZUUID,ZMODIFICATIONDATE,ZORIGINALFILENAME,ZDATECREATED FROM ZGENERICASSET,ZADDITIONALASSETATTRIBUTES");
                        builder.Append(@" WHERE ZGENERICASSET.Z_PK=");
                        builder.Append(photokey);
                        builder.Append(@" and ZGENERICASSET.ZADDITIONALATTRIBUTES=ZADDITIONALASSETATTRIBUTES.Z_PK");
                    }
                    else
                    {
                        builder.Append(@"SELECT ZUUID,ZMODIFICATIONDATE FROM ZGENERICASSET WHERE Z_PK=");
                        builder.Append(photokey);
                    }
                    using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
                    {
                        using (SqliteDataReader reader = comm.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                //每次都会得到一个照片实体后传入实体集合中 集合最大数等于电脑上照片的最大数量
                                while (reader.Read())
                                {
                                    PhotoInfo pi = new PhotoInfo();
                                    object ZUUID = (reader["ZUUID"] != DBNull.Value) ? (reader["ZUUID"]) : null;
                                    // A null ZUUID leaves PhotoUUID unset; text is used as it is,
                                    // and a blob is read as a Guid and uppercased.
                                    if (ZUUID != null)
                                    {
                                        if (ZUUID is String)
                                        {
                                            pi.PhotoUUID = ZUUID.ToString();
                                        }
                                        else
                                        {
                                            byte[] bytes = ZUUID as byte[];
                                            if (bytes != null && bytes.Length > 0)
                                            {
                                                Guid newGuid = new Guid(bytes);
                                                pi.PhotoUUID = newGuid.ToString().ToUpper();
                                            }
                                        }
                                    }
                                    // Columns are read by position: 1 is ZMODIFICATIONDATE and 3
                                    // is ZDATECREATED, matching the SELECT order above, so
                                    // reordering that SELECT changes what these reads return.
                                    pi.ModificationDate = reader.GetDecimal(1);
                                    if (IsContainFilename)
                                    {
                                        pi.ExposureDate = reader.GetDecimal(3);//exposureDate
                                    }
                                    if (IsContainFilename)
                                    {
                                        pi.FileName = (reader["ZORIGINALFILENAME"] != DBNull.Value) ? reader["ZORIGINALFILENAME"].ToString() : null;
                                    }//ios7及以后【IOS7.0 BUG】
                                    photoInfoList.Add(pi);
                                }// while (reader.Read())
                            }
                        }//comm.
                    }//using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
                }//foreach
            }//if (PhotoKey != null && PhotoKey.Count > 0)
            return photoInfoList;
        }
        #endregion

        #region 查询约定表查找照片信息
        /// <summary>
        /// 查询约定表查找照片信息
        /// </summary>
        /// <param name="QueryTableName">查询表名</param>
        /// <param name="WhereName">查询条件</param>
        /// <param name="AlbumKey">查询条件Key</param>
        /// <param name="PhotoKeyName">查询Photokey</param>
        private List<int> QueryPhotoKeyList(string QueryTableName, string WhereName, string AlbumKey, string PhotoKeyName)
        {
            // Table and column names are concatenated into the SQL, since they cannot be
            // parameters; only the album key is bound. Each row's PhotoKeyName column is read as
            // an asset key, null or zero keys are skipped, and keys in RemovePhotos are dropped.
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT * FROM ");
            builder.Append(QueryTableName);
            builder.Append(" WHERE ");
            builder.Append(WhereName);
            builder.Append(" = @albumKey");
            string Sqlstr = builder.ToString();
            List<int> devicePhotoKeyList = new List<int>();
            using (SqliteCommand comm = new SqliteCommand(Sqlstr, _photoDataBaseConnection))
            {
                comm.Parameters.AddWithValue("@albumKey", AlbumKey);
                using (SqliteDataReader sdr = comm.ExecuteReader())
                {
                    if (sdr.HasRows)
                    {
                        while (sdr.Read())
                        {
                            int Photokey = (sdr[PhotoKeyName] != DBNull.Value) ? Convert.ToInt32(sdr[PhotoKeyName]) : 0;
                            if (Photokey != 0)
                            {
                                //过滤删除照片
                                if (RemovePhotos != null)
                                {
                                    // List.Find returns 0 when nothing matches. Zero keys were
                                    // already skipped, so a 0 here means the photo is not marked
                                    // for removal.
                                    var result = RemovePhotos.Find(p => p == Photokey);
                                    if (result == 0)
                                    {
                                        devicePhotoKeyList.Add(Photokey);
                                    }
                                }
                                else
                                {
                                    devicePhotoKeyList.Add(Photokey);
                                }
                            }
                        }
                    }
                    return devicePhotoKeyList;
                }// using (SqliteDataReader sdr = comm.ExecuteReader())
            }//using (SqliteCommand comm = new SqliteCommand(Sqlstr, _photoDataBaseConnection))
        }
        #endregion

        /// <summary>
        /// 查询设备端照片流包括，所有照片包括相册中的照片+URL加载的照片
        /// </summary>
        /// <returns></returns>
        private List<PhotoInfo> QueryPhotoLibraryInfo(List<PhotoAlbumInfo> PhotoAlbumList)
        {
            QueryCrAlbumKey();//Cr AlbumKey
            QueryPsAlbumKey();//Ps AlbumKey
            // Filenames and creation dates are read when the major version is 7 or higher; an
            // unparsable version leaves them out.
            bool IsContainFilename = false;
            StringBuilder builder = new StringBuilder();
            string version = _ipod.DeviceInfo.Version;
            try
            {
                int oldOSVersion = Convert.ToInt32(version.Split('.')[0].ToString());
                if (oldOSVersion >= 7)
                {
                    IsContainFilename = true;
                }
            }
            catch
            {
                IsContainFilename = false;
            }
            // Only assets with ZSAVEDASSETTYPE 256 and with both ZDIRECTORY and ZFILENAME set are
            // taken, ordered by ZDATECREATED. The left join keeps assets that lack an attributes
            // row.
            if (IsContainFilename)
            {
                //ZKIND: 1550 NormalAlbum  1552 PhotoLibrary 1505 StreamAlum 2 shareAlbum
                //ZSAVEDASSETTYPE 256 本机照片 2 云照片   Moment 的UUID ZDIRECTORY路径都为"iTunes_Control/iTunes";而照片流的则没有ZDIRECTORY这个字段值
                builder.Append(@"select a.Z_PK,ZUUID,ZMODIFICATIONDATE,ZORIGINALFILENAME,ZDATECREATED 
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED");
            }
            else
            {
                builder.Append(@"select a.Z_PK,ZUUID,ZMODIFICATIONDATE 
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED");
            }


            List<PhotoInfo> photolist = new List<PhotoInfo>();
            using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
            {
                using (SqliteDataReader dataReader = comm.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            PhotoInfo pi = new PhotoInfo();
                            int photoKey = (dataReader["Z_PK"] != DBNull.Value) ? Convert.ToInt32(dataReader["Z_PK"]) : 0;
                            if (photoKey != 0)
                            {
                                //查询原理：查询非录屏切图获得照片流的照片 或者 在相册中的照片
                                //1>查询照片流照片过滤删除照片
                                if (RemovePhotos != null)
                                {
                                    // Find returns 0 when the key is absent, so a non-zero result
                                    // means the photo is marked for removal and is skipped.
                                    var result = RemovePhotos.Find(p => p == photoKey);
                                    if (result != 0)
                                    {
                                        continue;
                                    }
                                }
                                pi.PhotoKeys = photoKey;
                                // A conversion error on the UUID is logged, and the photo is still
                                // added without a UUID.
                                object PhotoUUID = (dataReader["ZUUID"] != DBNull.Value) ? (dataReader["ZUUID"]) : null;
                                if (PhotoUUID != null)
                                {
                                    try
                                    {
                                        if (PhotoUUID is String)
                                        {
                                            pi.PhotoUUID = PhotoUUID.ToString();
                                        }
                                        else
                                        {
                                            byte[] bytes = PhotoUUID as byte[];
                                            if (bytes != null && bytes.Length > 0)
                                            {
                                                Guid newGuid = new Guid(bytes);
                                                pi.PhotoUUID = newGuid.ToString().ToUpper();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                    }
                                }
                                // Positions 2 and 4 are ZMODIFICATIONDATE and ZDATECREATED here;
                                // the leading Z_PK column shifts them by one compared with
                                // QueryPhotoInfoList.
                                pi.ModificationDate = dataReader.GetDecimal(2);
                                if (IsContainFilename)
                                {
                                    pi.ExposureDate = dataReader.GetDecimal(4);//exposureDate 
                                }
                                if (IsContainFilename)
                                {
                                    pi.FileName = (dataReader["ZORIGINALFILENAME"] != DBNull.Value) ? dataReader["ZORIGINALFILENAME"].ToString() : null;
                                }//ios7及以后【IOS7.0 BUG】
                                photolist.Add(pi);
                            }// if (photoKey != 0)
                        }// while (dataReader.Read())
                    }// if (dataReader.HasRows)
                    return photolist;
                }// using (SqliteDataReader dataReader = comm.ExecuteReader())
            }// using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
        }

        #region 查询照片流相册
        /// <summary>
        /// Returns the Z_PK of the first album whose Z_ENT equals the entity number that
        /// Z_PRIMARYKEY lists under the name PhotoStreamAlbum, or 0 when none is found.
        /// </summary>
        private int QueryPsAlbumKey()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            using (SqliteCommand comm = new SqliteCommand(builder.ToString(), _photoDataBaseConnection))
            {
                object obj = comm.ExecuteScalar();
                return (obj != null) ? Convert.ToInt32(obj) : 0;
            }
        }
        #endregion
    }
    #endregion
}
