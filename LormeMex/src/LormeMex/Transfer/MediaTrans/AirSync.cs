using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BriviTec.Plist;
using BriviTec.RegisterInfo;
using BriviTec.SysLog;
using IPhoneConnector;
using LormeMex.CommonEnum;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers.iTunesCDB.Sync;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Parsers.Photo;
using LormeMex.Transfer.Util.Photo;
using LormeMex.Util;

namespace LormeMex.Transfer.MediaTrans
{
    /// <summary>
    /// iOS 5 起的同步，经设备的 AirTraffic 服务（com.apple.atc）：
    /// 电脑把同步计划（媒体库的操作，及书籍时的书籍列表）经 AFC 写到设备，附上 Cig 库算出的签名，
    /// 再通知设备执行；设备要的媒体文件随后经 AFC 传过去。
    /// 消息为 {Command, Params}：HostInfo → SyncAllowed；RequestingSync → ReadyForSync（各类数据的锚点与本次的 Grappa）；
    /// MetadataSyncFinished → AssetManifest（要的文件，每个传完发 FileComplete）… → SyncFinished 或 SyncFailed。
    /// 短信数据库为 Message 类数据：写到设备时随同步计划放进设备的同步文件夹，取回时设备把它放在那里（SyncTypes 1 为写到设备，2 为取回）
    /// </summary>
    public class AirSync : AbstractProgress
    {
        public delegate void SyncFinishedHandler(IPod ipod);

        /// <summary>
        /// 同步会话结束（成功或失败）
        /// </summary>
        public event SyncFinishedHandler SyncFinishedEvent;

        public event InputPassCodeMessageHandler InputPassCodeMessageEvent;

        public delegate void ProgressValueHandler(long transVal, long totalsize);

        /// <summary>
        /// 文件传输的进度：已传的字节数与要传的总字节数
        /// </summary>
        public event ProgressValueHandler ProgressValueEvent;

        /// <summary>
        /// 设备允许同步，没有要求输入密码
        /// </summary>
        public Action YesPwd;

        private const string AirTrafficService = "com.apple.atc";
        private const string MediaDataclass = "Media";
        private const string BookDataclass = "Book";
        private const string MediaSyncFolder = "/iTunes_Control/Sync/Media";
        private const string BookSyncPlist = "/Books/Sync/Books.plist";
        private const string MusicFolder = "/iTunes_Control/Music";
        private const string MessageDataclass = "Message";
        private const string MessageSyncFolder = "/iTunes_Control/Sync/Message";
        private const string MessageDBName = "sms.db";

        /// <summary>
        /// SyncFailed 的错误码：设备已用密码锁定，须先解锁
        /// </summary>
        private const long DeviceLockedError = 12;

        private readonly IPod _pod;
        private readonly SyncCtrType _syncType;
        private readonly string _nodeName;
        private readonly List<Track> _tracks = new List<Track>();
        private readonly List<NewTrack> _newTracks = new List<NewTrack>();
        private readonly long _playlistId;
        private readonly string _filePath;
        private readonly bool _isRefreshMusic;
        private List<Track> _updateTracks = new List<Track>();
        private readonly List<Track> _addTracks = new List<Track>();
        private readonly List<Playlist> _playlists = new List<Playlist>();
        private List<object> _operations = new List<object>();
        private Dictionary<string, object> _books;
        private bool _isPrepared;
        private long _connection;

        /// <summary>
        /// 修改媒体的信息；isRefreshMusic 为 true 时同步后重新读取设备的媒体库，UpdsteTracks 为读到的媒体
        /// </summary>
        public AirSync(IPod ipod, List<Track> tracks, SyncCtrType syncType, string nodeName, bool isRefreshMusic)
            : this(ipod, tracks, syncType, nodeName)
        {
            _isRefreshMusic = isRefreshMusic;
        }

        /// <summary>
        /// 对给出的媒体同步（如删除）
        /// </summary>
        public AirSync(IPod ipod, List<Track> tracks, SyncCtrType syncType, string nodeName)
        {
            _pod = ipod;
            _syncType = syncType;
            _nodeName = nodeName;
            if (tracks != null)
            {
                _tracks.AddRange(tracks);
            }
        }

        /// <summary>
        /// 一次同步全部修改：删除的媒体、导入的文件，及本次会话中的播放列表与信息修改
        /// </summary>
        public AirSync(IPod ipod, List<Track> deleteTracks, List<NewTrack> newTracks, SyncCtrType syncType, string nodeName)
            : this(ipod, deleteTracks, syncType, nodeName)
        {
            if (newTracks != null)
            {
                _newTracks.AddRange(newTracks);
            }
        }

        /// <summary>
        /// 同步本次会话中的修改（如播放列表）
        /// </summary>
        public AirSync(IPod ipod, SyncCtrType syncType, Nodes node)
            : this(ipod, null, syncType, node.ToString())
        {
        }

        public AirSync(IPod ipod, SyncCtrType syncType, Nodes node, List<NewTrack> newTracks)
            : this(ipod, null, syncType, node.ToString())
        {
            if (newTracks != null)
            {
                _newTracks.AddRange(newTracks);
            }
        }

        /// <summary>
        /// 导入新的媒体；playlistId 不为 0 时同时加入该播放列表
        /// </summary>
        public AirSync(IPod ipod, SyncCtrType syncType, Nodes node, List<NewTrack> newTracks, long playlistId)
            : this(ipod, syncType, node, newTracks)
        {
            _playlistId = playlistId;
        }

        /// <summary>
        /// 文件同步：filePath 为电脑上要写到设备的文件
        /// </summary>
        public AirSync(IPod ipod, SyncCtrType syncType, Nodes node, List<NewTrack> newTracks, string filePath)
            : this(ipod, syncType, node, newTracks)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// 已修改信息的媒体
        /// </summary>
        public List<Track> UpdsteTracks
        {
            get { return _updateTracks; }
        }

        /// <summary>
        /// 导入的媒体
        /// </summary>
        public List<Track> AddTracks
        {
            get { return _addTracks; }
        }

        #region 准备
        /// <summary>
        /// 取得同步签名库，并做出同步计划
        /// </summary>
        public bool PrepareData()
        {
            OnFileProgressMessageEvent("ImportSync_id_1");
            if (!CheckCig())
            {
                Finish();
                return false;
            }
            try
            {
                switch (_syncType)
                {
                    case SyncCtrType.SyncAll:
                    case SyncCtrType.EmptyAndSyncFileToPC:
                        break;
                    case SyncCtrType.SyncFileToIpod:
                        if (!File.Exists(_filePath))
                        {
                            throw new FileNotFoundException("File not exist:" + _filePath);
                        }
                        break;
                    case SyncCtrType.All:
                        // 计划在 NewstartProgress 时做出：调用者此后还会把新媒体加进播放列表、把改过的媒体加进 AddTracks
                        if (!IsPhotoSync)
                        {
                            _addTracks.AddRange(CreateTracks());
                        }
                        break;
                    default:
                        CreateSyncPlan();
                        break;
                }
                _isPrepared = true;
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(String.Format("AirSync prepare data error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                OnFileErrorMessageEvent("ImportSync_Prepare_Failed");
                Finish();
                return false;
            }
        }

        /// <summary>
        /// 同步签名库 Cig.dll 在程序目录中；没有时从服务器下载
        /// </summary>
        private bool CheckCig()
        {
            string cigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cig.dll");
            if (File.Exists(cigPath))
            {
                return true;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(SoftwareInfo.DefCigPath + "Cig.dll", cigPath);
                }
                SoftwareInfo.IsDownloadCig = true;
            }
            catch (WebException ex)
            {
                LogMessager.WriteInfo("Download Cig failed:" + ex.Message);
                OnSyncCigErrorMsgEvent(SyncCigError.SyncCigError_Download_Failed);
                return false;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Download Cig exception:" + ex.Message);
                OnSyncCigErrorMsgEvent(SyncCigError.SyncCigError_Download_Exception);
                return false;
            }
            return true;
        }

        private void CreateSyncPlan()
        {
            if (IsPhotoSync)
            {
                CreatePhotoPlan();
                return;
            }
            List<Track> updates = new List<Track>();
            List<Track> deletes = new List<Track>();
            List<Track> adds = new List<Track>();
            switch (_syncType)
            {
                case SyncCtrType.Update:
                    updates.AddRange(_tracks);
                    break;
                case SyncCtrType.Add:
                    _addTracks.AddRange(CreateTracks());
                    adds.AddRange(_addTracks);
                    break;
                case SyncCtrType.DelFile:
                    deletes.AddRange(_tracks);
                    break;
                case SyncCtrType.Playlists:
                    deletes.AddRange(_pod.Session.DeletedTracks);
                    break;
                case SyncCtrType.All:
                    updates.AddRange(_pod.Tracks.FindAll(t => t.IsUpdate));
                    updates.AddRange(_addTracks.FindAll(t => !t.IsDirty && t.IsUpdate && !updates.Contains(t)));
                    adds.AddRange(_addTracks.FindAll(t => t.IsDirty));
                    deletes.AddRange(_tracks);
                    deletes.AddRange(_pod.Session.DeletedTracks);
                    break;
            }
            if (_nodeName == Nodes.Category_VoiceMemos.ToString())
            {
                // 录音以录音库中的编号给出，只有媒体库中同编号的录音才从媒体库删除
                deletes = deletes.FindAll(t => _pod.Tracks.Find(d => d.DBId == t.DBId && d.MediaType == MediaType.VoiceMemo) != null);
            }
            if (_syncType == SyncCtrType.Playlists || _syncType == SyncCtrType.All || _playlistId != 0)
            {
                _playlists.AddRange(_pod.Playlists.FindAll(p => p.IsDirty));
                Playlist target = _pod.Playlists.GetPlaylistById(_playlistId);
                if (_playlistId != 0 && target != null)
                {
                    foreach (Track track in adds)
                    {
                        target.AddTrack(track);
                    }
                    if (!_playlists.Contains(target))
                    {
                        _playlists.Add(target);
                    }
                }
            }
            _updateTracks = updates;

            SqliteTable_5 table = OpenDeviceLibrary(updates.Count > 0 || adds.Count > 0 || _playlists.Count > 0, adds);
            try
            {
                List<Track> dirtyTracks = new List<Track>(updates);
                dirtyTracks.AddRange(adds);
                if (table != null && dirtyTracks.Count > 0)
                {
                    table.DirtyTracks = dirtyTracks;
                    table.GetInfoFromDirtyTracks();
                }
                foreach (Track track in updates)
                {
                    Dictionary<string, object> operation = TrackOperation("update_track", track);
                    AddArtwork(operation, track);
                    _operations.Add(operation);
                }
                foreach (Track track in adds)
                {
                    Dictionary<string, object> operation = TrackOperation("insert_track", track);
                    Dictionary<string, object> location = new Dictionary<string, object>();
                    location.Add("kind", Path.GetExtension(track.FilePath).TrimStart('.').ToUpperInvariant() + " file");
                    operation.Add("location", location);
                    AddImportValues(operation, track);
                    _operations.Add(operation);
                }
                List<long> deleted = new List<long>();
                foreach (Track track in deletes)
                {
                    if (!deleted.Contains(track.DBId))
                    {
                        deleted.Add(track.DBId);
                        _operations.Add(PidOperation("delete_track", track.DBId));
                    }
                }
                foreach (Playlist playlist in _playlists)
                {
                    bool exist = table != null && table.IsExistPlaylist(playlist);
                    Dictionary<string, object> operation = PidOperation(exist ? "update_playlist" : "insert_playlist", playlist.Id);
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    values.Add("name", playlist.Name);
                    operation.Add("playlist", values);
                    List<object> items = new List<object>();
                    foreach (Track track in playlist.Tracks)
                    {
                        items.Add(track.DBId);
                    }
                    operation.Add("playlist_items", items);
                    _operations.Add(operation);
                }
                if (_syncType == SyncCtrType.Playlists || _syncType == SyncCtrType.All)
                {
                    foreach (Playlist playlist in _pod.Session.DeletedPlaylists)
                    {
                        _operations.Add(PidOperation("delete_playlist", playlist.Id));
                    }
                }
            }
            finally
            {
                if (table != null)
                {
                    table.CloseDB();
                }
            }
            CreateBookPlist();
        }

        /// <summary>
        /// 取设备的媒体库到本机，给新的、改过的媒体分配艺术家、专辑编号；设备上没有媒体库时为 null
        /// </summary>
        private SqliteTable_5 OpenDeviceLibrary(bool isNeed, List<Track> adds)
        {
            if (!isNeed)
            {
                return null;
            }
            _pod.MediaDBPath = null;
            new ExtractDeviceDBFiles(_pod, ExtractType.MediaLibrary).StartExtract();
            if (string.IsNullOrEmpty(_pod.MediaDBPath))
            {
                return null;
            }
            SqliteTable_5 table = new SqliteTable_5(_pod);
            table.TargetDB = _pod.MediaDBPath;
            if (adds.Count > 0 && table.OpenDataBase())
            {
                // 新媒体的编号接在设备上最大的编号之后（GetMaxTrackDBID 会关闭数据库）
                long nextId = Math.Max(table.GetMaxTrackDBID() + 1, adds[0].DBId);
                foreach (Track track in adds)
                {
                    track.DBId = nextId++;
                    track.PersistentID = track.DBId.ToString();
                }
            }
            return table.OpenDataBase() ? table : null;
        }

        /// <summary>
        /// 要导入的文件做成新的媒体：设备上的路径为 /iTunes_Control/Music/Fxx/ 下的随机文件名
        /// </summary>
        private List<Track> CreateTracks()
        {
            return CreateTracks(_pod, _newTracks);
        }

        /// <summary>
        /// 新媒体的编号接在设备上（含购买项目）最大的编号之后；FileImporter 也用它
        /// </summary>
        internal static List<Track> CreateTracks(IPod pod, List<NewTrack> newTracks)
        {
            List<Track> tracks = new List<Track>();
            Random random = new Random();
            long nextId = 1;
            foreach (Track track in pod.Tracks.BindingList)
            {
                nextId = Math.Max(nextId, track.DBId + 1);
            }
            foreach (Track track in pod.Purchase.PurchasesTracks)
            {
                nextId = Math.Max(nextId, track.DBId + 1);
            }
            foreach (NewTrack newTrack in newTracks)
            {
                Track track = new Track();
                track.DBId = nextId++;
                track.PersistentID = track.DBId.ToString();
                track.Title = string.IsNullOrEmpty(newTrack.Title) ? Path.GetFileNameWithoutExtension(newTrack.FilePath) : newTrack.Title;
                track.Artist = newTrack.Artist;
                track.Album = newTrack.Album;
                track.AlbumArtist = newTrack.AlbumArtist;
                track.Genre = newTrack.Genre;
                track.Composer = newTrack.Composer;
                track.Comment = newTrack.Comments;
                track.Year = newTrack.Year;
                track.TrackNumber = newTrack.TrackNumber;
                track.Length = new LormeMex.DataTypes.IPodTrackLength(newTrack.Length);
                track.MediaType = newTrack.DBMediaType;
                track.IsVideo = (newTrack.DBMediaType & MediaType.Video) != 0;
                track.IsShow = true;
                track.IsDirty = true;
                track.SrcFilePath = newTrack.FilePath;
                track.FileSize = new LormeMex.DataTypes.IPodTrackSize(new FileInfo(newTrack.FilePath).Length);
                track.FilePath = string.Format("{0}/F{1:00}/{2}{3}", MusicFolder, random.Next(50), RandomName(random), Path.GetExtension(newTrack.FilePath).ToLowerInvariant());
                SetImportDetails(track, newTrack);
                tracks.Add(track);
            }
            return tracks;
        }

        private static string RandomName(Random random)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            StringBuilder name = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                name.Append(letters[random.Next(letters.Length)]);
            }
            return name.ToString();
        }

        private static Dictionary<string, object> PidOperation(string operationName, long pid)
        {
            Dictionary<string, object> operation = new Dictionary<string, object>();
            operation.Add("operation", operationName);
            operation.Add("pid", pid);
            return operation;
        }

        private static Dictionary<string, object> TrackOperation(string operationName, Track track)
        {
            Dictionary<string, object> operation = PidOperation(operationName, track.DBId);
            Dictionary<string, object> item = new Dictionary<string, object>();
            item.Add("title", track.Title ?? "");
            item.Add("artist", track.Artist ?? "");
            item.Add("album", track.Album ?? "");
            item.Add("album_artist", track.AlbumArtist ?? "");
            item.Add("genre", track.Genre ?? "");
            item.Add("composer", track.Composer ?? "");
            item.Add("comment", track.Comment ?? "");
            item.Add("year", (long)track.Year);
            item.Add("item_artist_pid", track.Item_artist_pid);
            item.Add("album_artist_pid", track.Album_artist_pid);
            item.Add("album_pid", track.Album_pid);
            if (operationName == "insert_track")
            {
                item.Add("media_type", (long)track.MediaType);
                item.Add("track_number", (long)track.TrackNumber);
                item.Add("total_time_ms", (long)track.Length.MilliSeconds);
                item.Add("file_size", track.FileSize.NewByteCount);
            }
            operation.Add("item", item);
            return operation;
        }

        /// <summary>
        /// 书籍的同步列表：删除时去掉要删除的书，修改时写入修改后的信息
        /// </summary>
        private void CreateBookPlist()
        {
            if (_nodeName != Nodes.Category_iBooks.ToString())
            {
                return;
            }
            if (_syncType == SyncCtrType.DelFile)
            {
                _books = new SyncBookPlistBuilder(_pod, _tracks).LoadBookDataToDictionary();
            }
            else if (_syncType == SyncCtrType.Add || _syncType == SyncCtrType.All)
            {
                _books = CreateImportBookPlist();
            }
            else if (_syncType == SyncCtrType.Update)
            {
                _books = new SyncBookPlistBuilder(_pod).LoadBookDataToDictionary();
                foreach (object item in (List<object>)_books["Books"])
                {
                    Dictionary<string, object> book = item as Dictionary<string, object>;
                    string pid = book != null && book.ContainsKey("Persistent ID") && book["Persistent ID"] != null ? book["Persistent ID"].ToString() : null;
                    Track track = pid == null ? null : _updateTracks.Find(t => t.DBId.ToString() == pid || t.PersistentID == pid);
                    if (track != null)
                    {
                        book["Name"] = track.Title ?? "";
                        book["Artist"] = track.Artist ?? "";
                        book["Album"] = track.Album ?? "";
                        book["Genre"] = track.Genre ?? "";
                    }
                }
            }
        }
        #endregion

        #region 传输
        /// <summary>
        /// 在工作线程上开始同步（须先 PrepareData）
        /// </summary>
        public void StartTransfer()
        {
            Thread thread = new Thread(RunSync);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 准备数据并开始同步
        /// </summary>
        public override void startProgress()
        {
            if (_isPrepared || PrepareData())
            {
                StartTransfer();
            }
        }

        /// <summary>
        /// 做出同步计划并开始同步（须先 PrepareData）
        /// </summary>
        public void NewstartProgress()
        {
            if (!_isPrepared)
            {
                return;
            }
            try
            {
                CreateSyncPlan();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(String.Format("AirSync prepare data error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                OnFileErrorMessageEvent("ImportSync_Prepare_Failed");
                Finish();
                return;
            }
            StartTransfer();
        }

        private void RunSync()
        {
            try
            {
                SyncWithDevice();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(String.Format("AirSync error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                OnFileErrorMessageEvent("ImportSync_Failed", ex.Message);
            }
            finally
            {
                if (_connection != 0)
                {
                    AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_connection));
                    _connection = 0;
                }
                Finish();
            }
        }

        private void SyncWithDevice()
        {
            bool hasMedia = _operations.Count > 0;
            bool hasBooks = _books != null;
            bool hasFile = _syncType == SyncCtrType.SyncFileToIpod || _syncType == SyncCtrType.EmptyAndSyncFileToPC;
            if (_syncType != SyncCtrType.SyncAll && !hasMedia && !hasBooks && !hasFile && _photoPlan == null)
            {
                LogMessager.WriteInfo("AirSync: nothing to sync.");
                OnFileProgressCompleteEvent("MSG_COM_Completed");
                return;
            }
            if (!_pod.iPhoneObject.StartService(AirTrafficService, ref _connection))
            {
                throw new IOException("Start service failed: " + AirTrafficService);
            }
            string command;
            SendMessage("HostInfo", CreateHostInfo());
            Dictionary<string, object> parms = ReadMessage(out command);
            if (command == "SyncFailed" && GetLong(parms, "ErrorCode") == DeviceLockedError && InputPassCodeMessageEvent != null)
            {
                InputPassCodeMessageEvent(_pod);
                return;
            }
            CheckCommand(command, "SyncAllowed", parms);
            if (_syncType == SyncCtrType.SyncAll)
            {
                if (YesPwd != null)
                {
                    YesPwd();
                }
                OnFileProgressCompleteEvent("MSG_COM_Completed");
                return;
            }

            List<object> dataclasses = new List<object>();
            if (hasMedia)
            {
                dataclasses.Add(MediaDataclass);
            }
            if (hasBooks)
            {
                dataclasses.Add(BookDataclass);
            }
            if (hasFile)
            {
                dataclasses.Add(GetFileDataclass());
            }
            if (_photoPlan != null)
            {
                dataclasses.Add(PhotoDataclass);
            }
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("Dataclasses", dataclasses);
            request.Add("HostInfo", CreateHostInfo());
            SendMessage("RequestingSync", request);
            OnFileProgressMessageEvent("ImportSync_id_2");
            parms = ReadMessage(out command);
            CheckCommand(command, "ReadyForSync", parms);
            Dictionary<string, object> anchors = parms["DataclassAnchors"] as Dictionary<string, object>;
            byte[] grappa = parms["Grappa"] as byte[];

            Dictionary<string, object> newAnchors = new Dictionary<string, object>();
            Dictionary<string, object> syncTypes = new Dictionary<string, object>();
            foreach (string dataclass in dataclasses)
            {
                long anchor = GetLong(anchors, dataclass) + 1;
                newAnchors.Add(dataclass, anchor);
                syncTypes.Add(dataclass, _syncType == SyncCtrType.EmptyAndSyncFileToPC ? 2L : 1L);
                if (dataclass == MessageDataclass)
                {
                    if (_syncType == SyncCtrType.SyncFileToIpod)
                    {
                        PushFile(anchor, grappa);
                    }
                }
                else if (dataclass == MediaDataclass)
                {
                    Dictionary<string, object> plan = new Dictionary<string, object>();
                    plan.Add("revision", anchor);
                    plan.Add("timestamp", DateTime.Now);
                    plan.Add("operations", _operations);
                    WriteSyncPlan(string.Format("{0}/Sync_{1:D8}.plist", MediaSyncFolder, anchor), plan, grappa);
                }
                else if (dataclass == PhotoDataclass)
                {
                    WriteSyncPlan(PhotoSyncPlist, _photoPlan, grappa);
                }
                else
                {
                    WriteSyncPlan(BookSyncPlist, _books, grappa);
                }
            }
            request = new Dictionary<string, object>();
            request.Add("SyncTypes", syncTypes);
            request.Add("DataclassAnchors", newAnchors);
            SendMessage("MetadataSyncFinished", request);

            while (true)
            {
                parms = ReadMessage(out command);
                if (command == "AssetManifest" && IsPhotoSync)
                {
                    TransferPhotoAssets(parms);
                }
                else if (command == "AssetManifest")
                {
                    TransferAssets(parms);
                }
                else if (command == "SyncFinished")
                {
                    break;
                }
                else if (command != "Ping")
                {
                    CheckCommand(command, "SyncFinished", parms);
                }
            }
            if (_syncType == SyncCtrType.EmptyAndSyncFileToPC)
            {
                PullFile();
            }
            AfterSync();
            OnFileProgressCompleteEvent("MSG_COM_Completed");
        }

        /// <summary>
        /// 设备要的媒体文件经 AFC 传过去，每个传完通知设备
        /// </summary>
        private void TransferAssets(Dictionary<string, object> parms)
        {
            Dictionary<string, object> manifest = parms["AssetManifest"] as Dictionary<string, object>;
            List<object> assets = manifest != null && manifest.ContainsKey(MediaDataclass) ? manifest[MediaDataclass] as List<object> : new List<object>();
            OnTransferFileCountEvent(assets.Count);
            OnStartProgressEvent();
            OnFileProgressMessageEvent("ImportSync_id_20");
            long totalSize = 0;
            long doneSize = 0;
            foreach (Track track in _addTracks.FindAll(t => t.IsDirty))
            {
                totalSize += track.FileSize.NewByteCount;
            }
            FileCopyProgressHandler progress = (fileLength, bytesTransferred, byteCopy) =>
            {
                doneSize += byteCopy;
                if (ProgressValueEvent != null)
                {
                    ProgressValueEvent(doneSize, totalSize);
                }
            };
            _pod.FileSystem.FileCopyProgress += progress;
            try
            {
                foreach (object asset in assets)
                {
                    TransferAsset(asset as Dictionary<string, object>);
                }
            }
            finally
            {
                _pod.FileSystem.FileCopyProgress -= progress;
            }
        }

        private void TransferAsset(Dictionary<string, object> asset)
        {
            long pid = GetLong(asset, "AssetID");
            Track track = _addTracks.Find(t => t.DBId == pid);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply.Add("AssetID", pid);
            reply.Add("Dataclass", MediaDataclass);
            if (track == null)
            {
                SendMessage("FileError", reply);
                return;
            }
            OnProgressFileNameEvent(Path.GetFileName(track.SrcFilePath));
            _pod.FileSystem.CreateDirectory(track.FilePath.Substring(0, track.FilePath.LastIndexOf('/')));
            _pod.FileSystem.CopyFileToDevice(track.SrcFilePath, track.FilePath);
            track.FileIsExist = true;
            reply.Add("AssetPath", track.FilePath);
            SendMessage("FileComplete", reply);
            OnFileTotalProgressMessageEvent("ImportSync_File_Completed", track.Title);
            OnTrackCreateCompletedEvent(track);
        }

        /// <summary>
        /// 同步后：修改已写到设备；需要时重新读取设备的媒体库
        /// </summary>
        private void AfterSync()
        {
            foreach (Track track in _updateTracks)
            {
                track.IsUpdate = false;
            }
            foreach (Track track in _addTracks)
            {
                track.IsDirty = false;
            }
            foreach (Playlist playlist in _playlists)
            {
                playlist.IsDirty = false;
            }
            if (_syncType == SyncCtrType.All)
            {
                // 会话中的删除已同步；All 不经 StartSync、EndSync
                _pod.EndSync();
            }
            if (_isRefreshMusic)
            {
                _pod.RefreshMusic();
                List<Track> tracks = new List<Track>();
                foreach (Track track in _updateTracks)
                {
                    Track refreshed = _pod.Tracks.FindByDBId(track.DBId);
                    tracks.Add(refreshed ?? track);
                }
                _updateTracks = tracks;
            }
        }

        /// <summary>
        /// 同步计划写到设备，附上签名（.cig）
        /// </summary>
        private void WriteSyncPlan(string devicePath, object plan, byte[] grappa)
        {
            byte[] data = PListReadWrite.writeBinary(plan);
            byte[] cig = CalculateCig(grappa, data);
            string localPath = Path.Combine(_pod.Session.TempFilesPath, Path.GetFileName(devicePath));
            File.WriteAllBytes(localPath, data);
            File.WriteAllBytes(localPath + ".cig", cig);
            _pod.FileSystem.CreateDirectory(devicePath.Substring(0, devicePath.LastIndexOf('/')));
            _pod.FileSystem.CopyFileToDevice(localPath, devicePath);
            _pod.FileSystem.CopyFileToDevice(localPath + ".cig", devicePath + ".cig");
            File.Delete(localPath);
            File.Delete(localPath + ".cig");
        }

        /// <summary>
        /// 同步签名；iTunes 对应版本的偏移由隐藏的配置给出，读不到时为 0
        /// </summary>
        private static byte[] CalculateCig(byte[] grappa, byte[] data)
        {
            return Cig.CigCalculator.Calculate(grappa, data, SoftwareInfo.iTunesCigOffset);
        }

        private Dictionary<string, object> CreateHostInfo()
        {
            Dictionary<string, object> hostInfo = new Dictionary<string, object>();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                hostInfo.Add("LibraryID", BitConverter.ToString(hash, 0, 8).Replace("-", ""));
            }
            hostInfo.Add("SyncHostName", Environment.MachineName);
            hostInfo.Add("Version", IPhoneConnectionListener.GetiTunesVersion());
            return hostInfo;
        }

        private void SendMessage(string command, Dictionary<string, object> parms)
        {
            Dictionary<string, object> message = new Dictionary<string, object>();
            message.Add("Command", command);
            message.Add("Params", parms);
            if (!IPhone.SendPlist(_connection, message))
            {
                throw new IOException("Send message failed: " + command);
            }
        }

        private Dictionary<string, object> ReadMessage(out string command)
        {
            Dictionary<string, object> message = IPhone.ReceivePlist(_connection) as Dictionary<string, object>;
            if (message == null || !message.ContainsKey("Command"))
            {
                throw new IOException("The device closed the sync connection.");
            }
            command = message["Command"].ToString();
            Dictionary<string, object> parms = message.ContainsKey("Params") ? message["Params"] as Dictionary<string, object> : null;
            return parms ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// 设备的回复不是所等的消息时（如 SyncFailed）结束同步
        /// </summary>
        private static void CheckCommand(string command, string expected, Dictionary<string, object> parms)
        {
            if (command != expected)
            {
                string reason = parms.ContainsKey("ErrorDescription") ? parms["ErrorDescription"].ToString() : "";
                throw new IOException(string.Format("{0} ({1}): {2}", command, GetLong(parms, "ErrorCode"), reason));
            }
        }

        private static long GetLong(Dictionary<string, object> values, string key)
        {
            return values != null && values.ContainsKey(key) ? Convert.ToInt64(values[key]) : 0;
        }
        #endregion

        #region 导入
        private const string BooksFolder = "/Books";
        private const string ArtworkFolder = "/iTunes_Control/iTunes/Artwork/Originals";

        /// <summary>
        /// 导入的媒体在设备上的其他信息：封面、音频参数、碟数；书籍放在 /Books 下
        /// </summary>
        private static void SetImportDetails(Track track, NewTrack newTrack)
        {
            track.ArtworkPath = newTrack.ArtworkFile;
            track.Bitrate = newTrack.Bitrate;
            track.SampleRate = (uint)Math.Max(newTrack.SampleRate, 0);
            track.AudioChannels = (uint)Math.Max(newTrack.AudioChannels, 0);
            track.TotalDiscCount = newTrack.TotalDiscCount;
            track.IsVideo |= newTrack.IsVideo == true;
            if (track.MediaType == MediaType.Books || track.MediaType == MediaType.PDFBooks)
            {
                track.FilePath = BooksFolder + track.FilePath.Substring(track.FilePath.LastIndexOf('/'));
            }
        }

        /// <summary>
        /// 新媒体的插入操作附上音频参数与封面
        /// </summary>
        private void AddImportValues(Dictionary<string, object> operation, Track track)
        {
            Dictionary<string, object> item = (Dictionary<string, object>)operation["item"];
            item.Add("bit_rate", (long)track.Bitrate);
            item.Add("sample_rate", (long)track.SampleRate);
            item.Add("disc_count", (long)track.TotalDiscCount);
            AddArtwork(operation, track);
        }

        /// <summary>
        /// 媒体的封面（电脑上的图片）：经 AFC 放到设备的封面目录（文件名为内容的 SHA-1），操作中写明
        /// </summary>
        private void AddArtwork(Dictionary<string, object> operation, Track track)
        {
            if (string.IsNullOrEmpty(track.ArtworkPath) || !File.Exists(track.ArtworkPath))
            {
                return;
            }
            string hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(track.ArtworkPath))).Replace("-", "").ToLowerInvariant();
            }
            string relativePath = hash.Substring(0, 2) + "/" + hash.Substring(2) + Path.GetExtension(track.ArtworkPath).ToLowerInvariant();
            _pod.FileSystem.CreateDirectory(ArtworkFolder + "/" + hash.Substring(0, 2));
            _pod.FileSystem.CopyFileToDevice(track.ArtworkPath, ArtworkFolder + "/" + relativePath);
            Dictionary<string, object> artwork = new Dictionary<string, object>();
            artwork.Add("artwork_token", hash);
            artwork.Add("relative_path", relativePath);
            operation.Add("artwork", artwork);
        }

        /// <summary>
        /// 导入书籍时的书籍列表：设备上的书（一次同步全部修改时去掉删除的书）加上新书（路径相对于 /Books）
        /// </summary>
        private Dictionary<string, object> CreateImportBookPlist()
        {
            Dictionary<string, object> books = (_tracks.Count > 0 ? new SyncBookPlistBuilder(_pod, _tracks) : new SyncBookPlistBuilder(_pod)).LoadBookDataToDictionary();
            List<object> items = (List<object>)books["Books"];
            foreach (Track track in _addTracks.FindAll(t => t.IsDirty))
            {
                bool isPdf = track.MediaType == MediaType.PDFBooks;
                Dictionary<string, object> book = new Dictionary<string, object>();
                book.Add("Name", track.Title ?? "");
                book.Add("Artist", track.Artist ?? "");
                book.Add("Album", track.Album ?? "");
                book.Add("Genre", track.Genre ?? "");
                book.Add("Persistent ID", track.DBId.ToString());
                book.Add("Path", track.FilePath.Substring(BooksFolder.Length + 1));
                book.Add("Extension", isPdf ? "pdf" : "epub");
                book.Add("Kind", isPdf ? "unknown" : "ebook");
                book.Add("MIME Type", isPdf ? "application/pdf" : "application/epub+zip");
                book.Add("Package Hash", BriviTec.Tool.CommonTools.GetFileMd5(File.ReadAllBytes(track.SrcFilePath)));
                items.Add(book);
            }
            return books;
        }

        /// <summary>
        /// 本次导入完成后接着导入转换出的媒体（在 FileProgressCompleteEvent 中调用；没有时直接完成）：
        /// 本次同步结束后以同一对象再同步一次，事件照旧，AddTracks 中包括两次导入的媒体
        /// </summary>
        public void ImportConvertedTracks(List<NewTrack> newTracks)
        {
            List<NewTrack> tracks = new List<NewTrack>(newTracks);
            SyncFinishedHandler next = null;
            next = ipod =>
            {
                SyncFinishedEvent -= next;
                List<Track> imported = new List<Track>(_addTracks);
                _addTracks.Clear();
                _newTracks.Clear();
                _newTracks.AddRange(tracks);
                _operations = new List<object>();
                _playlists.Clear();
                _books = null;
                try
                {
                    CreateSyncPlan();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(String.Format("AirSync prepare data error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                    _addTracks.InsertRange(0, imported);
                    OnFileErrorMessageEvent("ImportSync_Prepare_Failed");
                    return;
                }
                _addTracks.InsertRange(0, imported);
                StartTransfer();
            };
            SyncFinishedEvent += next;
        }
        #endregion

        #region 文件同步
        /// <summary>
        /// 文件同步的数据类别：短信数据库为 Message
        /// </summary>
        private string GetFileDataclass()
        {
            if (_nodeName != Nodes.ConstantSms.ToString())
            {
                throw new NotSupportedException("No file sync for " + _nodeName);
            }
            return MessageDataclass;
        }

        /// <summary>
        /// 电脑上的数据库经 AFC 放到设备的同步文件夹，同步计划（附签名）指明设备用它替换自己的数据库
        /// </summary>
        private void PushFile(long anchor, byte[] grappa)
        {
            OnTransferFileCountEvent(1);
            OnStartProgressEvent();
            OnProgressFileNameEvent(Path.GetFileName(_filePath));
            _pod.FileSystem.CreateDirectory(MessageSyncFolder);
            _pod.FileSystem.CopyFileToDevice(_filePath, MessageSyncFolder + "/" + MessageDBName);
            Dictionary<string, object> plan = new Dictionary<string, object>();
            plan.Add("revision", anchor);
            plan.Add("file", MessageDBName);
            WriteSyncPlan(string.Format("{0}/Sync_{1:D8}.plist", MessageSyncFolder, anchor), plan, grappa);
            OnFileTotalProgressMessageEvent("ImportSync_File_Completed", Path.GetFileName(_filePath));
        }

        /// <summary>
        /// 设备把它的数据库放到同步文件夹后，取到电脑（会话临时文件夹中，先清空旧的副本）
        /// </summary>
        private void PullFile()
        {
            string devicePath = MessageSyncFolder + "/" + MessageDBName;
            string localPath = Path.Combine(_pod.Session.TempFilesPath, MessageDBName);
            foreach (string path in new string[] { localPath, localPath + "-wal", localPath + "-shm" })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            _pod.FileSystem.CopyFileFromDevice(devicePath, localPath);
            _pod.FileSystem.DeleteFile(devicePath);
        }
        #endregion

        #region 照片
        private const string PhotoDataclass = "Photo";
        private const string PhotoSyncPlist = "/Photos/Sync/PhotosFolder.plist";
        private const string PhotoAssetFolder = "/Photos/Sync/Assets";

        /// <summary>
        /// 照片库的同步计划（SyncPhotoPlistBuilder 做出的 PhotosFolder.plist）
        /// </summary>
        private Dictionary<string, object> _photoPlan;

        /// <summary>
        /// 本次导入的照片，AssetId 为设备上的编号
        /// </summary>
        private readonly List<PhotoModel> _photos = new List<PhotoModel>();

        /// <summary>
        /// 导入相册的照片；各列表的照片一并导入
        /// </summary>
        public AirSync(IPod ipod, SyncCtrType syncType, Nodes node, Dictionary<string, List<NewTrack>> playlists)
            : this(ipod, null, syncType, node.ToString())
        {
            if (playlists != null)
            {
                foreach (List<NewTrack> tracks in playlists.Values)
                {
                    _newTracks.AddRange(tracks);
                }
            }
        }

        /// <summary>
        /// 为 true 时停止传输照片
        /// </summary>
        public bool ThreadBreak { get; set; }

        /// <summary>
        /// 照片从另一台设备来时为那台设备；照片从电脑来时为 null
        /// </summary>
        public IPod sourcePod { get; set; }

        /// <summary>
        /// 照片从另一台设备（sourcePod）读取
        /// </summary>
        public bool IsToDevice
        {
            get { return sourcePod != null; }
        }

        private bool IsPhotoSync
        {
            get { return _nodeName == Nodes.Category_Photos.ToString(); }
        }

        /// <summary>
        /// 照片的同步计划：设备照片库的完整列表，去掉排队删除的照片（PhotoOperateInfo），加上本次导入的照片。
        /// 导入的照片在照片队列中（所在的相册）；没有排队的放入队列当前的相册
        /// </summary>
        private void CreatePhotoPlan()
        {
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            foreach (PhotoSyncModel album in info.SyncPhotoList)
            {
                album.PhotoLists.RemoveAll(p => !_newTracks.Exists(t => t.FilePath == p.PhotoPath));
            }
            info.SyncPhotoList.RemoveAll(a => a.PhotoLists.Count == 0);
            foreach (NewTrack track in _newTracks)
            {
                if (!info.SyncPhotoList.Exists(a => a.PhotoLists.Exists(p => p.PhotoPath == track.FilePath)))
                {
                    info.AddSyncPhotos(info.AlbumKey, info.AlbumName, new PhotoModel() { PhotoPath = track.FilePath, AlbumTitle = info.AlbumName });
                }
            }
            foreach (PhotoSyncModel album in info.SyncPhotoList)
            {
                _photos.AddRange(album.PhotoLists);
            }
            string localPath = Path.Combine(_pod.Session.TempFilesPath, Path.GetFileName(PhotoSyncPlist));
            if (!new SyncPhotoPlistBuilder(_pod, _photos.Count > 0).CreatePlistHeadAndContent(localPath))
            {
                throw new InvalidDataException("The photo sync plist was not made.");
            }
            _photoPlan = PListReadWrite.readPlist(localPath) as Dictionary<string, object>;
            File.Delete(localPath);
        }

        /// <summary>
        /// 设备要的照片经 AFC 传过去，每张传完通知设备
        /// </summary>
        private void TransferPhotoAssets(Dictionary<string, object> parms)
        {
            Dictionary<string, object> manifest = parms["AssetManifest"] as Dictionary<string, object>;
            List<object> assets = manifest != null && manifest.ContainsKey(PhotoDataclass) ? manifest[PhotoDataclass] as List<object> : new List<object>();
            OnTransferFileCountEvent(assets.Count);
            OnStartProgressEvent();
            OnFileProgressMessageEvent("ImportSync_id_20");
            foreach (object asset in assets)
            {
                TransferPhotoAsset(asset as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// 电脑上已做好缩略图的照片写成 airlock 文件（照片与缩略图），其他的照片原样写到设备
        /// </summary>
        private void TransferPhotoAsset(Dictionary<string, object> asset)
        {
            string assetId = asset["AssetID"].ToString();
            PhotoModel photo = _photos.Find(p => p.AssetId == assetId);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply.Add("AssetID", assetId);
            reply.Add("Dataclass", PhotoDataclass);
            if (photo == null || ThreadBreak)
            {
                SendMessage("FileError", reply);
                return;
            }
            OnProgressFileNameEvent(Path.GetFileName(photo.PhotoPath));
            _pod.FileSystem.CreateDirectory(PhotoAssetFolder);
            string devicePath = PhotoAssetFolder + "/" + assetId;
            AbstractPhotoThmb airlock = CreateAirlock(photo);
            bool written = File.Exists(photo.PhotoPath);
            if (written && airlock != null)
            {
                devicePath += ".that";
                written = airlock.CreateSyncImage(devicePath);
            }
            else if (written)
            {
                devicePath += Path.GetExtension(photo.PhotoPath);
                _pod.FileSystem.CopyFileToDevice(photo.PhotoPath, devicePath);
            }
            if (!written)
            {
                LogMessager.WriteInfo("Photo not written to the device: " + photo.PhotoPath);
                SendMessage("FileError", reply);
                OnFileErrorMessageEvent("MSG_COM_File_Not_Exist", photo.PhotoPath);
                return;
            }
            reply.Add("AssetPath", devicePath);
            SendMessage("FileComplete", reply);
            OnFileTotalProgressMessageEvent("ImportSync_File_Completed", Path.GetFileName(photo.PhotoPath));
            OnTrackCreateCompletedEvent(photo);
        }

        /// <summary>
        /// 照片的缩略图由电脑做好（PhotoImageSyncPathHelper）时的 airlock 文件：iPad 1 与其他 iPad 的格式不同，iPhone、iPod 为两张缩略图的格式
        /// </summary>
        private AbstractPhotoThmb CreateAirlock(PhotoModel photo)
        {
            PhotoImageSyncPathHelper helper = PhotoImageSyncPathHelper.getInstence();
            if (helper.Paths == null || helper.getImagePaths(photo.PhotoPath)[0] == null)
            {
                return null;
            }
            AbstractPhotoThmb airlock = new PhotoSpecialAirlock(photo.PhotoPath, _pod, photo.AssetId, this);
            if (airlock.CheckDeviceType() != DeviceType.iPad)
            {
                return airlock;
            }
            if (_pod.DeviceInfo.Family == IPodFamily.iPad_1)
            {
                return new PhotoSpecialAirlock_ipad1(photo.PhotoPath, _pod, photo.AssetId, this);
            }
            return new PhotoSpecialAirlock_ipad2(photo.PhotoPath, _pod, photo.AssetId, this);
        }

        /// <summary>
        /// 同步结束：本次的照片从照片队列中去掉
        /// </summary>
        private void ReleasePhotos()
        {
            if (_photos.Count == 0)
            {
                return;
            }
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            foreach (PhotoSyncModel album in info.SyncPhotoList)
            {
                album.PhotoLists.RemoveAll(p => _photos.Contains(p));
            }
            info.SyncPhotoList.RemoveAll(a => a.PhotoLists.Count == 0);
        }
        #endregion

        private void Finish()
        {
            ReleasePhotos();
            if (SyncFinishedEvent != null)
            {
                SyncFinishedEvent(_pod);
            }
        }
    }
}
