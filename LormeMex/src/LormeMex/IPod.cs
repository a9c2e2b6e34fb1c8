/*
 * Wraps one connected IPhone. The constructor builds device info, a file system over the
 * connection, a session keyed by the serial number used for hashing, and a second file system when
 * a jailbreak connection exists. Tracks, playlists and purchases load lazily: if any one of them
 * is missing, RefreshMusic fills all three together from MediaLibrary.sqlitedb. StartSync and
 * EndSync reset the session's deleted lists. SaveChanges pulls the library to a local copy, writes
 * the surviving tracks and playlists into it, copies it back and then clears the dirty flags.
 */
using IPhoneConnector;
using LormeMex.IPodDevice.FileSystems;

namespace LormeMex
{
    /// <summary>
    /// 已加载的设备：设备信息、文件系统与连接对象
    /// </summary>
    public class IPod
    {
        /// <summary>
        /// LightweightRefresh replaces this object rather than updating it, so a caller that kept
        /// the old DeviceInfo reference keeps the old values.
        /// </summary>
        private IDeviceInfo _deviceInfo;

        public IPod(IPhone iphone)
        {
            iPhoneObject = iphone;
            _deviceInfo = new IPhoneDeviceInfo(iphone);
            FileSystem = new DeviceFileSystem(iphone);
            // The session is built from the serial number read here; LightweightRefresh does not
            // rebuild it, nor FileSystem.
            Session = new IPodSession(_deviceInfo.SerialNumberForHashing);
            // Without a jailbreak connection JailbreakFileSystem stays null, and IsJailbreaked
            // reads exactly that.
            if (iphone.JailbreakIPhone != null)
            {
                JailbreakFileSystem = new DeviceFileSystem(iphone.JailbreakIPhone);
            }
        }

        public IPhone iPhoneObject { get; private set; }

        public IDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public DeviceFileSystem FileSystem { get; private set; }

        /// <summary>
        /// 越狱设备的根目录文件系统，未越狱为 null
        /// </summary>
        public DeviceFileSystem JailbreakFileSystem { get; private set; }

        /// <summary>
        /// 设备会话（临时文件夹）
        /// </summary>
        public IPodSession Session { get; private set; }

        /// <summary>
        /// 从设备取到本机的媒体库数据库（MediaLibrary.sqlitedb）路径
        /// </summary>
        public string MediaDBPath { get; set; }

        public bool IsJailbreaked
        {
            get { return JailbreakFileSystem != null; }
        }

        /// <summary>
        /// 是否已通知 Agent
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// 重新读取设备信息
        /// </summary>
        public void LightweightRefresh()
        {
            // The connection's properties are refreshed first, and only then is a new info object
            // created from the same connection.
            iPhoneObject.RefreshProperty();
            _deviceInfo = new IPhoneDeviceInfo(iPhoneObject);
        }

        /// <summary>
        /// 断开设备
        /// </summary>
        public void Eject()
        {
            iPhoneObject.OnDisconnect();
        }

        #region 媒体
        private LormeMex.Parsers.iTunesDB.TrackList _tracks;
        private LormeMex.Parsers.iTunesDB.PlaylistList _playlists;
        private DevicePurchase _purchase;

        /// <summary>
        /// 媒体库中的媒体（不含 /Purchases 下购买的媒体）；首次使用时读取媒体库
        /// </summary>
        public LormeMex.Parsers.iTunesDB.TrackList Tracks
        {
            get
            {
                // Reading any of the three collections can trigger RefreshMusic, which sets all
                // three at once; after that each getter returns the cached object until
                // RefreshMusic runs again.
                if (_tracks == null)
                {
                    RefreshMusic();
                }
                return _tracks;
            }
        }

        public LormeMex.Parsers.iTunesDB.PlaylistList Playlists
        {
            get
            {
                if (_playlists == null)
                {
                    RefreshMusic();
                }
                return _playlists;
            }
        }

        /// <summary>
        /// 购买的媒体
        /// </summary>
        public DevicePurchase Purchase
        {
            get
            {
                if (_purchase == null)
                {
                    RefreshMusic();
                }
                return _purchase;
            }
        }

        public string DriveLetter
        {
            get { return FileSystem.DriveLetter; }
        }

        /// <summary>
        /// 重新读取设备的媒体库 (iTunes_Control/iTunes/MediaLibrary.sqlitedb)；设备上没有媒体库时为空
        /// </summary>
        public void RefreshMusic()
        {
            var library = new System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track>();
            var purchases = new System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track>();
            // This empty list, tied to the session, is what remains when the device has no library
            // file.
            var playlists = new LormeMex.Parsers.iTunesDB.PlaylistList(Session);
            if (FileSystem.FileExists(FileSystem.ITunesFolderPath + "/MediaLibrary.sqlitedb"))
            {
                var sqlite = new LormeMex.ParsesSqlite.MediaLibrarySqlite(this);
                // The finally block closes the database even if the query throws; the exception
                // still propagates, and the three cached fields keep their earlier values because
                // they are assigned only at the end.
                try
                {
                    sqlite.QueryMediaLibrary();
                }
                finally
                {
                    sqlite.Close();
                }
                foreach (var track in sqlite.Tracks)
                {
                    // A path such as "/Purchases/a.m4a" marks the track as a purchase; a null path
                    // or any other path goes to the library list.
                    if (track.FilePath != null && track.FilePath.StartsWith("/Purchases/"))
                    {
                        track.IsPurchaseFile = true;
                        purchases.Add(track);
                    }
                    else
                    {
                        library.Add(track);
                    }
                }
                playlists = sqlite.Playlists;
            }
            else
            {
                BriviTec.SysLog.LogMessager.WriteInfo("The device has no media library.");
            }
            // On a device without a library all three fields become empty objects, not null, so
            // the getters will not reload them.
            _tracks = new LormeMex.Parsers.iTunesDB.TrackList(library);
            _purchase = new DevicePurchase(purchases);
            _playlists = playlists;
        }
        #endregion

        #region 同步传输
        /// <summary>
        /// 开始一次修改设备媒体库的会话：清空会话中删除的媒体与播放列表
        /// </summary>
        public void StartSync()
        {
            BriviTec.SysLog.LogMessager.WriteInfo("Start sync session.");
            // DeletedTracks gets a new list while DeletedPlaylists is cleared in place, so code
            // holding the old tracks list keeps seeing its old contents.
            Session.DeletedTracks = new System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track>();
            Session.DeletedPlaylists.Clear();
        }

        /// <summary>
        /// 结束会话：会话中的修改已交给同步（或已写到设备）
        /// </summary>
        public void EndSync()
        {
            Session.DeletedTracks = new System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track>();
            Session.DeletedPlaylists.Clear();
            BriviTec.SysLog.LogMessager.WriteInfo("End sync session.");
        }

        /// <summary>
        /// 不经 AirTraffic 同步的设备：把内存中的媒体库（删除、修改的信息、播放列表）直接写回设备的媒体库
        /// </summary>
        public void SaveChanges()
        {
            // Cleared before extraction so that an empty value afterwards reflects this
            // extraction, not a path left from an earlier call.
            MediaDBPath = null;
            new LormeMex.Util.ExtractDeviceDBFiles(this, LormeMex.Util.ExtractType.MediaLibrary).StartExtract();
            if (string.IsNullOrEmpty(MediaDBPath))
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Save changes: the device has no media library.");
                return;
            }
            // Library tracks plus purchases, minus those deleted in the session; for example 10
            // library tracks and 2 purchases with 1 deleted gives 11 to write. Reading Tracks or
            // Purchase here loads the media first if it has not been loaded yet.
            System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track> tracks = new System.Collections.Generic.List<LormeMex.Parsers.iTunesDB.Track>(Tracks.BindingList);
            tracks.AddRange(Purchase.PurchasesTracks);
            tracks.RemoveAll(t => Session.DeletedTracks.Contains(t));
            System.Collections.Generic.List<string> deletedFiles = new LormeMex.ParsesSqlite.MediaLibraryWriter(MediaDBPath).Write(tracks, Playlists);
            string devicePath = FileSystem.ITunesFolderPath + "/MediaLibrary.sqlitedb";
            FileSystem.CopyFileToDevice(MediaDBPath, devicePath);
            // The SQLite write-ahead and shared-memory files are removed after the copy so that
            // old journal state is not combined with the new database file.
            FileSystem.DeleteFile(devicePath + "-wal");
            FileSystem.DeleteFile(devicePath + "-shm");
            // Files the writer reports as no longer referenced are removed only after the new
            // database is on the device.
            foreach (string file in deletedFiles)
            {
                FileSystem.DeleteFile(file);
            }
            // The update and dirty flags are cleared only after every device write has finished;
            // an exception earlier leaves them set.
            foreach (LormeMex.Parsers.iTunesDB.Track track in tracks)
            {
                track.IsUpdate = false;
            }
            foreach (LormeMex.Parsers.iTunesDB.Playlist playlist in Playlists)
            {
                playlist.IsDirty = false;
            }
        }
        #endregion

        #region 其他
        /// <summary>
        /// 需要重新绑定显示的媒体类型（按位，见 ReBindListValueTool）
        /// </summary>
        public uint ReBindListValue { get; set; }

        private LormeMex.Parsers.iTunesDB.ITunesDB _iTunesDB;

        /// <summary>
        /// 设备的媒体数据库
        /// </summary>
        public LormeMex.Parsers.iTunesDB.ITunesDB ITunesDB
        {
            get
            {
                if (_iTunesDB == null)
                {
                    _iTunesDB = new LormeMex.Parsers.iTunesDB.ITunesDB(this);
                }
                return _iTunesDB;
            }
        }

        /// <summary>
        /// 设备信息没有读出时（数据库的签名需要设备的标识），不允许修改设备的数据库
        /// </summary>
        public void AssertIsWritable()
        {
            // Any error recorded while reading device info blocks database changes; the exception
            // carries the message key and the original error message.
            if (DeviceInfo.ReadException != null)
            {
                throw new LormeMex.Exceptions.OperationNotAllowedException("MSG_Device_Not_Writable", DeviceInfo.ReadException.Message);
            }
        }
        #endregion
    }
}
