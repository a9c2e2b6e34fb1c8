/*
 * Handles requests from a client for one connected iOS device: each RendMessge call receives a
 * dictionary message, dispatches on its Command string and answers through SendData, usually
 * ending with Close. GetTracks lists the device's tracks through a shared IBookManager and writes
 * their artwork into a local folder. UpdteTracks, AddTracks and DeleteTracks hand the work to
 * AirSync or DeleteTrack and relay those objects' events to the client as progress messages.
 * ExportTracks copies items from the device into a local folder through copyEpub, with
 * CombineInsideFolder keeping target names inside that folder. The long-running commands block on
 * a ManualResetEvent that their completion or error handlers set. Conversion for AddTracks goes
 * through ConvertMediaFiles, which uses the shared PrepareImport and MediaConverter instances and
 * waits on its own event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriviTec.SysLog;
using System.Threading;
using System.IO;
using LormeMex;
using LormeMex.Parsers;
using LormeMex.Parsers.iTunesDB;
using System.Windows.Forms;
using LormeMex.CommonEnum;
using LormeMex.Transfer.MediaOperate;
using LormeMex.Transfer.MediaTrans;
using LormeMex.Converter.ConvertTools;
using LormeMex.Transfer.ResultData;
using LormeMex.Parsers.Recordings;
using VelraLix.Transfer.PrepareData;
using LormeMex.DataTypes;
using LormeMex.IPodDevice.FileSystems;
using BriviTec.Tool;

namespace MacIosService
{
    /// <summary>
    /// Each instance handles one message per RendMessge call, under a lock on the instance. The
    /// command names compared below, including the spelling UpdteTracks, are matched exactly as
    /// written.
    /// </summary>
    public class iBookService : ServiceBase
    {
        /// <summary>
        /// Shared by all instances and created on first use by GetIBookManager, so every service
        /// instance refreshes and reads the same manager's BookTracks.
        /// </summary>
        public static IBookManager _IBookManager;
        /// <summary>
        /// Returns the shared manager, creating it only when the static field is still null.
        /// </summary>
        public  static IBookManager GetIBookManager()
        {
            if (_IBookManager == null)
            {
                _IBookManager = new IBookManager();
            }

            return _IBookManager;
        }
        /// <summary>
        /// Set once per instance during field initialization, before the constructor body runs, so
        /// it refers to the same object as _IBookManager unless that static field is reassigned
        /// later.
        /// </summary>
        private IBookManager _iBookManager = GetIBookManager();
 
        /// <summary>
        /// Table from message ID to display text. It stays null until the first GetMessageText call
        /// builds it, and that call's contents are reused afterwards.
        /// </summary>
        Dictionary<string, string> msglist; 
        /// <summary>
        /// Tracks from the most recent GetTracks request. GetPhotoThumbnail reads artwork from this
        /// list by the same index the listing loop uses, so the list must be assigned before any
        /// thumbnail is written.
        /// </summary>
        List<Track> _sourceTracks = new List<Track>(); 
         
        public iBookService()
            : base() { }

        /// <summary>
        /// Reads one message and handles it completely before returning. The message must be a
        /// Dictionary&lt;string, object&gt; with a Command entry. A SystemException from any
        /// branch, such as a missing key, a failed parse or a bad cast, is logged, reported through
        /// SendErr and followed by Close.
        /// </summary>
        public override void RendMessge()
        {
            // Locking on the instance stops two calls on the same service from interleaving their
            // replies or overwriting _sourceTracks while thumbnails are being written from it.
            lock (this)
            {
                try
                {
                    // If Receive yields another type, or HastCommand rejects the message, nothing
                    // is sent and Close is not called.
                    Dictionary<string, object> msgObject = Receive() as Dictionary<string, object>;
                    if (msgObject != null && HastCommand(msgObject))
                    {
                        string msgName = msgObject["Command"].ToString();
                        // GetTracks sends the whole track list in a single reply, and writes each
                        // listed track's artwork into the folder the client named.
                        if (msgName == "GetTracks")
                        {
                            // ArtworkPath must be present. Without it, the lookup throws
                            // KeyNotFoundException, which the outer catch reports.
                            string _ArtworkPath = msgObject["ArtworkPath"].ToString(); 
                            Dictionary<object, object> msgBack = new Dictionary<object, object>();
                            msgBack.Add("Command", "GetTracks");
                            // Every reply in this class carries the device's
                            // SerialNumberForHashing under Udid, so the client can tell which
                            // device it belongs to.
                            msgBack.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            // The manager is bound to this device and reloaded on each request, so
                            // the listing reflects the device's current data and not the result of
                            // an earlier call.
                            _iBookManager.initIBookManager(device);
                            _iBookManager.RefreshBooksData();

                            List<object> childrenList = new List<object>();
                            // The list is attached before it is filled. Entries added in the loop
                            // still appear in the reply because the dictionary holds the same list
                            // object.
                            msgBack["Trackslist"] = childrenList;

                            _sourceTracks = _iBookManager.BookTracks; 

                            for (int i = 0; i < _sourceTracks.Count; i++)
                            {

                                // Voice memos are skipped before any entry is built, so
                                // GetPhotoThumbnail is never called for them. Their index is
                                // simply passed over.
                                if (_sourceTracks[i].MediaType == MediaType.VoiceMemo)
                                    continue;

                                Dictionary<object, object> childrenObject = new Dictionary<object, object>();
                                // FileIsExist is true only when a new size record exists and its
                                // NewByteCount is positive. A track with no record, or with a
                                // count of 0, is reported as not existing.
                                childrenObject.Add("FileIsExist", _sourceTracks[i]._NewfileSize != null && _sourceTracks[i]._NewfileSize.NewByteCount > 0);
                                if (!string.IsNullOrEmpty(_sourceTracks[i].FilePath))
                                {
                                    childrenObject.Add("FilePath", _sourceTracks[i].FilePath);
                                }
                                if (_sourceTracks[i]._NewfileSize != null)
                                {
                                    // Size details go out as a nested dictionary built by
                                    // ToIPodTrackSize. The key is left out when the track has no
                                    // size record.
                                    childrenObject.Add("IPodTrackSize", ToIPodTrackSize(_sourceTracks[i]._NewfileSize));
                                }
                                childrenObject.Add("IsShow", _sourceTracks[i].IsShow);
                                childrenObject.Add("PlayCount", _sourceTracks[i].PlayCount.ToString());
                                childrenObject.Add("IsPurchaseFile", _sourceTracks[i].IsPurchaseFile);
                                childrenObject.Add("PersistentID", _sourceTracks[i].PersistentID.ToString());
                                // String fields are added only when they contain text, so the
                                // receiver must treat an absent key as empty. Value-type fields
                                // further down are always present.
                                if (!string.IsNullOrEmpty(_sourceTracks[i].PackageHash))
                                {
                                    childrenObject.Add("PackageHash", _sourceTracks[i].PackageHash);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Album))
                                {
                                    childrenObject.Add("Album", _sourceTracks[i].Album);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].AlbumArtist))
                                {
                                    childrenObject.Add("AlbumArtist", _sourceTracks[i].AlbumArtist);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Artist))
                                {
                                    childrenObject.Add("Artist", _sourceTracks[i].Artist);
                                }
                                // ArtworkPath here is only the file name PersistentID.png,
                                // relative to the folder the client sent. GetPhotoThumbnail writes
                                // a file with the same name, for example 1234.png for PersistentID
                                // 1234.
                                if (!string.IsNullOrEmpty(_sourceTracks[i].PersistentID.ToString()))
                                {
                                    childrenObject.Add("ArtworkPath", _sourceTracks[i].PersistentID.ToString() + ".png");  
                                }
                                
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Comment))
                                {
                                    childrenObject.Add("Comment", _sourceTracks[i].Comment);
                                }
                                childrenObject.Add("AudioChannels", _sourceTracks[i].AudioChannels);
                                childrenObject.Add("Bitrate", _sourceTracks[i].Bitrate);
                                childrenObject.Add("BookmarkTime", _sourceTracks[i].BookmarkTime);
                                childrenObject.Add("BookSize", _sourceTracks[i].BookSize);
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Composer))
                                {
                                    childrenObject.Add("Composer", _sourceTracks[i].Composer);
                                }
                                // Dates are sent as the DateTime part of each track date property.
                                childrenObject.Add("DateAdded", _sourceTracks[i].DateAdded.DateTime);
                                childrenObject.Add("DateLastModified", _sourceTracks[i].DateLastModified.DateTime);
                                childrenObject.Add("DateLastPlayed", _sourceTracks[i].DateLastPlayed.DateTime);
                                childrenObject.Add("DBId", _sourceTracks[i].DBId);
                                if (!string.IsNullOrEmpty(_sourceTracks[i].DescriptionText))
                                {
                                    childrenObject.Add("DescriptionText", _sourceTracks[i].DescriptionText);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].DeviceArtworkPath))
                                {
                                    childrenObject.Add("DeviceArtworkPath", _sourceTracks[i].DeviceArtworkPath);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].FileType))
                                {
                                    childrenObject.Add("FileType", _sourceTracks[i].FileType);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Genre))
                                {
                                    childrenObject.Add("Genre", _sourceTracks[i].Genre);
                                }
                                if (!string.IsNullOrEmpty(_sourceTracks[i].GUID))
                                {
                                    childrenObject.Add("GUID", _sourceTracks[i].GUID);
                                }
                                childrenObject.Add("IsDirty", _sourceTracks[i].IsDirty);
                                // The media type goes out as its enum name. SampleRate, PlayCount,
                                // TotalDiscCount and Length go out as strings, while the other
                                // numbers keep their own types.
                                childrenObject.Add("MediaTypeName", _sourceTracks[i].MediaType.ToString());
                                childrenObject.Add("SampleRate", _sourceTracks[i].SampleRate.ToString());
                                // Playlist membership is flattened into a comma-separated string
                                // by GetPlaylistId. For example, a track in playlists 5 and 9 is
                                // sent as 5,9.
                                childrenObject.Add("PlaylistPids", GetPlaylistId(_sourceTracks[i].PlaylistPids));
                               
                                if (!string.IsNullOrEmpty(_sourceTracks[i].Title))
                                {
                                    childrenObject.Add("Title", _sourceTracks[i].Title);
                                }
                                // A null Length leaves the key out. Otherwise the key holds the
                                // string form of Length.
                                if (_sourceTracks[i].Length != null)
                                {
                                    childrenObject.Add("Length", _sourceTracks[i].Length.ToString());
                                }
                                childrenObject.Add("TotalDiscCount", _sourceTracks[i].TotalDiscCount.ToString());
                                childrenObject.Add("TrackNumber", _sourceTracks[i].TrackNumber);
                                childrenObject.Add("Year", _sourceTracks[i].Year);
                                childrenList.Add(childrenObject);

                                // Called after the track's entry has been added, using the loop
                                // index into _sourceTracks. A failure inside is swallowed and
                                // leaves no file, but the entry still names that file.
                                GetPhotoThumbnail(_ArtworkPath, i);
                            }

                            // Close follows only a successful send. When SendData reports failure,
                            // the method returns without closing.
                            if (SendData(msgBack))
                            {
                                Close();
                            }
                        }
                        else if (msgName == "UpdteTracks")
                        {
                            // UpdteTracks expects dbidlist, a list of dictionaries each holding
                            // DBId plus any fields to change, and nodes naming the category.
                            // Matching device tracks are edited in memory, and AirSync then writes
                            // them back. Each write command starts with a fixed 300 ms pause.
                            Thread.Sleep(300);
                            // Starts unsignaled. Completion, error or an empty transfer sets it in
                            // the handlers below, and the WaitOne further down blocks this thread
                            // until then.
                            ManualResetEvent ReceiveDataHandle = new ManualResetEvent(false);
                            List<object> dbidlist = msgObject["dbidlist"] as List<object>;
                            // ToNodes maps the name to a category. Any name it does not recognise
                            // becomes Category_Calendar.
                            Nodes node = ToNodes(msgObject["nodes"].ToString());
                            List<Track> trackList = new List<Track>();
                            // For each requested DBId the device tracks are scanned and the first
                            // match is updated in place, then the inner loop breaks.
                            for (int i = 0; i < dbidlist.Count(); i++)
                            {
                                for (int j = 0; j < device.Tracks.Count; j++)
                                {
                                    // The entry is cast on every inner pass. An entry that is not
                                    // a Dictionary<string, object> yields null and throws as soon
                                    // as DBId is read.
                                    Dictionary<string, object> trackobj = dbidlist[i] as Dictionary<string, object>;
                                    // DBId is parsed from the entry's string form, so a number and
                                    // a numeric string both work. A non-numeric value throws and
                                    // ends in the outer catch.
                                    if (long.Parse(trackobj["DBId"].ToString()) == device.Tracks[j].DBId)
                                    {
                                        // IsUpdate marks the track for the update sync. Each key
                                        // that is present overwrites the matching track field, and
                                        // fields whose keys are absent keep their current values.
                                        device.Tracks[j].IsUpdate = true;
                                        trackList.Add(device.Tracks[j]);
                                        if (trackobj.ContainsKey("Year"))
                                        {
                                           // Year must parse as an integer that fits in uint. For
                                           // example, "2011" works, while "-1" throws
                                           // OverflowException and ends the request in the outer
                                           // catch.
                                           uint  Year = uint.Parse(trackobj["Year"].ToString());
                                           device.Tracks[j].Year = Year;
                                        }
                                        if(trackobj.ContainsKey("Title"))
                                        {
                                           string Title = trackobj["Title"].ToString();
                                           device.Tracks[j].Title = Title;
                                        }
                                        if (trackobj.ContainsKey("Album"))
                                        {
                                            string Album = trackobj["Album"].ToString();
                                            device.Tracks[j].Album = Album;
                                        }
                                        
                                        if (trackobj.ContainsKey("Artist"))
                                        {
                                           string  Artist = trackobj["Artist"].ToString();
                                           device.Tracks[j].Artist = Artist;
                                        }
                                       if (trackobj.ContainsKey("AlbumArtist"))
                                        {
                                            string AlbumArtist = trackobj["AlbumArtist"].ToString();
                                            device.Tracks[j].AlbumArtist = AlbumArtist;
                                        }
                                        if (trackobj.ContainsKey("Comment"))
                                        {
                                            string Comment = trackobj["Comment"].ToString();
                                            device.Tracks[j].Comment = Comment;
                                        }
                                        if (trackobj.ContainsKey("Genre"))
                                        {
                                            string Genre = trackobj["Genre"].ToString();
                                            device.Tracks[j].Genre = Genre;
                                        }
                                        if (trackobj.ContainsKey("Composer"))
                                        {
                                            string Composer = trackobj["Composer"].ToString();
                                            device.Tracks[j].Composer = Composer;
                                        }
                                        // ArtworkPath is the last optional field, so when it is
                                        // absent the same break is taken early. When present, it
                                        // is copied onto the track as is.
                                        if(!trackobj.ContainsKey("ArtworkPath"))
                                        {
                                            break;
                                        }
                                        string isArtworkPath = trackobj["ArtworkPath"].ToString();
                                         device.Tracks[j].ArtworkPath = isArtworkPath;
                                        break;
                                    } 
                                }
                            }
                            // When no DBId matched a device track, nothing is sent and the method
                            // returns without waiting or closing.
                            if (trackList.Count > 0)
                            {
                                // The sync receives the edited tracks, the Update mode and the
                                // node name as a string. The trailing true is passed through
                                // unchanged.
                                AirSync _airsync = new AirSync(device, trackList, SyncCtrType.Update,
                                                               node.ToString(), true);
                                // Sync configuration errors send state SyncCigError. Only the two
                                // known codes add a msg; any other code sends no msg. Every code
                                // releases the wait.
                                _airsync.SyncCigErrorMsgEvent += (int errorCode) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "SyncCigError");

                                    if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                    {
                                        msgback.Add("msg", "Import failed, please make sure your network connection is working.");
                                    }
                                    else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                    {
                                        msgback.Add("msg", "Import failed, please contact us for a solution.");
                                    }
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                // _totalCount is shared by the TransferFileCount and
                                // FileTotalProgress handlers below, so each percentage is computed
                                // against the most recently announced total.
                                PrepareImport prepareImport = PrepareImport.getInstence();
                                int _totalCount = 0;
                                _airsync.TransferFileCountEvent += (double transCount) =>
                                {
                                    // The total adds pending conversions and app transfers to the
                                    // file count. For example, 5 files, 2 conversions and 0 apps
                                    // give 7. A total of 0 means nothing will transfer, so the
                                    // wait is released at once.
                                    _totalCount = (int)transCount + prepareImport.ConvertTracks.Count + prepareImport.TransApps.Count;
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "TransferFileCount");
                                    msgback.Add("TransCount", _totalCount);
                                    SendData(msgback);
                                    if (_totalCount == 0)
                                    {
                                        ReceiveDataHandle.Set();
                                    }
                                };
                                _airsync.CurrentTransferTypeEvent += (string typeName) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "CurrentTransferType");
                                    msgback.Add("Type", typeName.ToString());
                                    SendData(msgback);
                                };
                                // The start notice reuses state CurrentTransferType, but carries a
                                // fixed msg instead of a Type key.
                                _airsync.StartProgressEvent += () =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "CurrentTransferType");
                                    msgback.Add("msg", "Transferring Media");
                                    SendData(msgback);
                                };
                                // Each message ID and its arguments go through GetMessageText,
                                // which maps known IDs to display text and formats the arguments
                                // into it.
                                _airsync.FileProgressMessageEvent += (string messID, object[] parms) =>
                                {
                                    string msg = GetMessageText(messID, parms);
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "FileProgress");
                                    msgback.Add("msg", msg);
                                    SendData(msgback);
                                };
                                // A file error ends the whole operation: state off is sent with
                                // the resolved text, and the waiting thread is released.
                                _airsync.FileErrorMessageEvent += delegate(string messID, object[] parms)
                                {
                                    string msg = GetMessageText(messID, parms);
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("msg", msg);
                                    msgback.Add("state", "off");
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                // Counts FileTotalProgress events for this request only. It starts
                                // at 0 each time the command runs.
                                int _currCount = 0;
                                _airsync.FileTotalProgressMessageEvent += (string messID, object[] parms) =>
                                {
                                    _currCount++;

                                    // The percentage is rounded to four decimals. With _totalCount
                                    // 7, the third event gives 3 / 7 * 100 = 42.8571.
                                    double percent = Math.Round((double)_currCount / _totalCount * 100, 4);
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "FileTotalProgress");
                                    msgback.Add("num", percent);
                                    SendData(msgback);
                                };
                                // File names are relayed as they arrive. Like the per-file
                                // progress messages, they do not affect the wait.
                                _airsync.ProgressFileNameEvent += (string fileName) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "ProgressFileName");
                                    msgback.Add("fileName", fileName);
                                    SendData(msgback);
                                };
                                _airsync.TrackCreateCompletedEvent += delegate(object track)
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    // The state value is spelled FrackCreateCompleted. The title
                                    // comes from casting the event object to Track; any other
                                    // object type gives null and then an exception when Title is
                                    // read.
                                    msgback.Add("state", "FrackCreateCompleted");
                                    msgback.Add("Title", (track as Track).Title);
                                    SendData(msgback);
                                };
                                _airsync.FileProgressCompleteEvent += delegate(string messID, object[] parms)
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    // The reply lists the tracks the sync reports in UpdsteTracks,
                                    // built by GetTracksObj before the command keys are added. It
                                    // then ends the wait.
                                    GetTracksObj(msgback, _airsync.UpdsteTracks);
                                    msgback.Add("Command", "UpdteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "ok");
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                // StartTransfer runs only when PrepareData succeeds. Either way,
                                // the thread then waits until one of the releasing handlers above
                                // sets the event.
                                if (_airsync.PrepareData())
                                {
                                    _airsync.StartTransfer();
                                }
                                ReceiveDataHandle.WaitOne();
                                // Close runs only after the wait ends, once the last reply has
                                // been sent from a handler.
                                Close();
                            }
                        }
                        else if (msgName == "AddTracks")
                        {
                            // AddTracks expects nodes and path, a list of local files. Playid
                            // optionally imports the files into a playlist. ArtWorkpath optionally
                            // supplies a list of artwork files, used only when there is no
                            // playlist.
                            Thread.Sleep(300);
                            ManualResetEvent ReceiveDataHandle = new ManualResetEvent(false);
                            Nodes node = ToNodes(msgObject["nodes"].ToString());
                            long Playid = 0;
                            if(msgObject.ContainsKey("Playid"))
                            {
                                // The cast unboxes, so Playid must arrive as a boxed long. A boxed
                                // int or a string throws InvalidCastException and ends in the
                                // outer catch. A value of 0 means no playlist.
                                Playid = (long)msgObject["Playid"];
                            }
                            PrepareImport _prepareImport = PrepareImport.getInstence();
                            // The shared import preparer is set up for this device and node before
                            // any paths are queued.
                            _prepareImport.InitPrepareData(device, node);
                            // Each path entry is turned into text with ToString, so non-string
                            // entries are accepted in their string form.
                            object[] pathlist = (msgObject["path"] as List<object>).ToArray();
                            string[] _pathList = new string[pathlist.Length];
                            for (int i = 0; i < pathlist.Length; i++)
                            {
                                _pathList[i] = pathlist[i].ToString();
                            }
                            if (Playid != 0)
                            {
                              
                                // A playlist import keys the full path list by the playlist ID as
                                // text, for example "42" mapped to every given path.
                                Dictionary<string, List<string>> listDic = new Dictionary<string, List<string>>();
                                List<string> l_stringList = _pathList.ToList<string>();
                                listDic.Add(Playid.ToString(), l_stringList);
                                _prepareImport.PrepareImportPlaylist(listDic);

                            }
                            else
                            {
                               
                                // The key checked here is spelled ArtWorkpath. When it is present,
                                // its list is passed to PrepareImportTracks together with the
                                // paths.
                                if (!msgObject.ContainsKey("ArtWorkpath"))
                                {
                                    _prepareImport.PrepareImportTracks(_pathList);

                                }
                                else
                                {
                                    // Artwork entries are converted to strings the same way as the
                                    // paths, and the two arrays are passed side by side.
                                    object[] artworkpathlist = (msgObject["ArtWorkpath"] as List<object>).ToArray();
                                    string[] _artworkpathList = new string[artworkpathlist.Length];
                                    for (int i = 0; i < artworkpathlist.Length; i++)
                                    {
                                        _artworkpathList[i] = artworkpathlist[i].ToString();
                                    }
                                    _prepareImport.PrepareImportTracks(_pathList, _artworkpathList);

                                }
                            }
                         
                            // This constructor takes the prepared tracks and the playlist ID. The
                            // sync is started later with startProgress, without a PrepareData step
                            // here.
                            AirSync iProgress = new AirSync(device, SyncCtrType.Add, node, _prepareImport.PrepareTracks, Playid);
                            iProgress.SyncCigErrorMsgEvent += (int errorCode) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "AddTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "SyncCigError");

                                    if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                    {
                                        msgback.Add("msg", "Import failed, please make sure your network connection is working.");
                                    }
                                    else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                    {
                                        msgback.Add("msg", "Import failed, please contact us for a solution.");
                                    }
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                               // A second handle from getInstence, read only to count pending
                               // conversions and app transfers in the total.
                               PrepareImport prepareImport = PrepareImport.getInstence();
                            int _totalCount = 0;
                            iProgress.TransferFileCountEvent += (double transCount) =>
                            {
                                _totalCount = (int)transCount + prepareImport.ConvertTracks.Count + prepareImport.TransApps.Count;
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "TransferFileCount");
                                msgback.Add("TransCount", _totalCount);
                                SendData(msgback);
                                if (_totalCount == 0)
                                {
                                    ReceiveDataHandle.Set();
                                }
                            };
                            iProgress.CurrentTransferTypeEvent += (string typeName) =>
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "CurrentTransferType");
                                msgback.Add("Type", typeName.ToString());
                                SendData(msgback);
                            };
                            iProgress.StartProgressEvent += () =>
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "CurrentTransferType");
                                msgback.Add("msg", "Transferring Media");
                                SendData(msgback);
                            };
                            iProgress.FileProgressMessageEvent += (string messID, object[] parms) =>
                            {
                                string msg = GetMessageText(messID, parms);
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "FileProgress");
                                msgback.Add("msg", msg);
                                SendData(msgback);
                            };
                            iProgress.FileErrorMessageEvent += delegate(string messID, object[] parms)
                            {
                                string msg = GetMessageText(messID, parms);
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("msg", msg);
                                msgback.Add("state", "off");
                                SendData(msgback);
                                ReceiveDataHandle.Set();
                            };
                            int _currCount = 0;
                            iProgress.FileTotalProgressMessageEvent += (string messID, object[] parms) =>
                            {
                                _currCount++;
                                double percent = Math.Round((double)_currCount / _totalCount * 100, 4);
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "FileTotalProgress");
                                msgback.Add("num", percent);
                                SendData(msgback);
                            };
                            iProgress.ProgressFileNameEvent += (string fileName) =>
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "ProgressFileName");
                                msgback.Add("fileName", fileName);
                                SendData(msgback);
                            };
                            iProgress.TrackCreateCompletedEvent += delegate(object track)
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "AddTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "FrackCreateCompleted");
                                msgback.Add("Title", (track as Track).Title);
                                SendData(msgback);
                            };
                            // Runs when a transfer pass ends. Tracks from iProgress.AddTracks are
                            // listed into msgback, which is sent only in the final branch. Pending
                            // track and playlist lists are cleared so the next pass uses only what
                            // the conversion adds.
                            iProgress.FileProgressCompleteEvent += delegate(string messID, object[] parms)
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                GetTracksObj(msgback, iProgress.AddTracks);
                                _prepareImport.PrepareTracks.Clear();
                                _prepareImport.PreparePlaylists.Clear();
                                // While app transfers are pending, the handler returns without
                                // replying or releasing the wait. The request then stays open
                                // until another handler sets the event.
                                if (_prepareImport.TransApps.Count > 0)
                                {
                                    return;
                                }
                                // When conversions are pending, the converted files (now in
                                // PrepareTracks) are imported by the same sync, which comes back here when done.
                                if (_prepareImport.ConvertTracks.Count > 0)
                                {
                                    // ConvertMediaFiles blocks until conversion finishes. It sends
                                    // its own EncodeProgress and TransferComplete messages under
                                    // the AddTracks command.
                                    ConvertMediaFiles(false, "AddTracks");
                                    _prepareImport.ConvertTracks.Clear();
                                    iProgress.ImportConvertedTracks(_prepareImport.PrepareTracks);
                                }
                                else
                                {
                                    msgback.Add("Command", "AddTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "ok");
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                }
                            };
                            // startProgress begins the import. The completion and error handlers
                            // above decide when the wait below ends.
                            iProgress.startProgress();
                            ReceiveDataHandle.WaitOne();
                            Close();
                        }
                        else if (msgName == "DeleteTracks")
                        {
                            // DeleteTracks expects dbidlist as a comma-separated string of IDs,
                            // and nodes. For voice memos it also needs Pathlist, a comma-separated
                            // string of paths in the same order as the IDs.
                            Thread.Sleep(300);
                            ManualResetEvent ReceiveDataHandle = new ManualResetEvent(false);
                            // Splitting on commas keeps empty parts. An empty string or a trailing
                            // comma yields an empty entry, which fails to parse and reaches the
                            // outer catch.
                            string[] dbidlist = msgObject["dbidlist"].ToString().Split(',');
                            string[] Pathlist = null;
                            if (msgObject.ContainsKey("Pathlist"))
                            {
                                Pathlist = msgObject["Pathlist"].ToString().Split(',');
                            }
                            Nodes node = ToNodes(msgObject["nodes"].ToString());
                            List<Track> deleteTracks = new List<Track>();
                            // Voice memos are not looked up in device.Tracks. Placeholder tracks
                            // carry only the ID and the media type, and the recordings themselves
                            // are deleted directly before the DeleteTrack procedure runs.
                            if (node == Nodes.Category_VoiceMemos)
                            {
                                Dictionary<int, string> recordings = new Dictionary<int, string>();
                                for (int j = 0; j < dbidlist.Length; j++)
                                {
                                    deleteTracks.Add(new Track()
                                    {
                                        DBId = long.Parse(dbidlist[j]),
                                        MediaType = MediaType.VoiceMemo
                                    });
                                    // Recording IDs are keyed as int, so an ID beyond the int
                                    // range throws OverflowException. A repeated ID throws
                                    // ArgumentException from Dictionary.Add. Pathlist must exist
                                    // and hold an entry for every ID.
                                    recordings.Add(int.Parse(dbidlist[j]), Pathlist[j]);
                                }
                                RecordingFile.GetRecordingFile(device).DeleteRecording(device.iPhoneObject, recordings);
                            }
                            else
                            {
                                // Every matching device track is collected, with no break. An ID
                                // listed twice therefore adds the same track twice.
                                for (int i = 0; i < dbidlist.Length; i++)
                                {
                                    for (int j = 0; j < device.Tracks.Count; j++)
                                    {
                                        if (long.Parse(dbidlist[i]) == device.Tracks[j].DBId)
                                        {
                                            deleteTracks.Add(device.Tracks[j]);
                                        }
                                    }
                                }
                            }
                            // When nothing matched, a single reply with state off is sent and the
                            // method returns without waiting.
                            if (deleteTracks.Count <= 0)
                            {
                                Dictionary<object, object> msgback = new Dictionary<object, object>();
                                msgback.Add("Command", "DeleteTracks");
                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                msgback.Add("state", "off");
                                SendData(msgback);
                            }
                            else
                            {
                                // DeleteTrack receives the node as its name string. The error,
                                // product-limit and completion handlers each release the wait,
                                // while ProcedureMessage only reports progress.
                                DeleteTrack deleteProc = new DeleteTrack(device, deleteTracks, node.ToString());
                                // A procedure error ends the deletion with state off and the
                                // resolved message text.
                                deleteProc.ProcedureErrorEvent += (string messID, object[] parms) =>
                                {
                                    string msg = GetMessageText(messID, parms);
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "DeleteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "off");
                                    msgback.Add("msg", msg);
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                deleteProc.ProcedureMessageEvent += (string messID, object[] parms) =>
                                {
                                    string msg = GetMessageText(messID, parms);
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "DeleteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "ProcedureMessage");
                                    msgback.Add("msg", msg);
                                    SendData(msgback);
                                };
                                // A product-limit notice ends the deletion with a fixed error
                                // text. The pod and dialog name passed to the handler are not
                                // used.
                                deleteProc.ProductLimitShowEvent += (IPod pod, string shareDialogName) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "DeleteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "off");
                                    msgback.Add("msg", "Delete Track Error.");
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                // Completion sends state ok and releases the wait, after which
                                // Close runs.
                                deleteProc.ProcedureCompeleteEvent += (string messID, object[] parms) =>
                                {
                                    Dictionary<object, object> msgback = new Dictionary<object, object>();
                                    msgback.Add("Command", "DeleteTracks");
                                    msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    msgback.Add("state", "ok");
                                    SendData(msgback);
                                    ReceiveDataHandle.Set();
                                };
                                deleteProc.StartProcedure();
                                ReceiveDataHandle.WaitOne();
                                Close();
                            }
                        }
                        else if (msgName == "ExportTracks")
                        {
                            // ExportTracks expects source, a dictionary from export base name to a
                            // small inner dictionary, and destination, a local folder. In each
                            // inner dictionary, the first and last values hold the device path and
                            // the file length, in either order.
                            Dictionary<object, object> msgback = new Dictionary<object, object>();
                            msgback.Add("Command", "ExportTracks");
                            msgback["pathList"] = new List<object>();
                            msgback["DBId"] = new List<object>();

                            Dictionary<string, object> _exportHect = msgObject["source"] as Dictionary<string, object>;
                            string localpath = msgObject["destination"].ToString();

                            // Progress carries raw byte counts as strings. The handler is attached
                            // to device.FileSystem.FileCopyProgress only around each individual
                            // copy.
                            FileCopyProgressHandler fileCopyHect = new FileCopyProgressHandler((fileLength, bytesTransferred, byteCopy) =>
                            {
                                Dictionary<object, object> csgBack = new Dictionary<object, object>();
                                csgBack.Add("Command", "ExportTracks");
                                csgBack.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                csgBack.Add("byteCopy", byteCopy.ToString());
                                csgBack.Add("fileLength", fileLength.ToString());
                                csgBack.Add("state", "FileCopy");
                                SendData(csgBack);
                            });

                            foreach (KeyValuePair<string, object> _export in _exportHect)
                            {
                                Dictionary<string, object> _exports = _export.Value as Dictionary<string, object>;
                                // The target name is the key plus the extension of the first inner
                                // value. This existence check always uses the first value, even
                                // when the branch below takes the extension from the last one.
                                if (!File.Exists(CombineInsideFolder(localpath, _export.Key + Path.GetExtension(_exports.First().Value.ToString()))))
                                {
                                    string _LocalPath = "";
                                    device.FileSystem.FileCopyProgress += fileCopyHect;
                                    long length = 0;
                                    // When the last value parses as a positive number, it is the
                                    // length and the first value is the device path. Otherwise the
                                    // last value is the path and the first is parsed as the
                                    // length. For example, {path: a.epub, size: 1000} takes the
                                    // first branch.
                                    long.TryParse(_exports.Last().Value.ToString(), out length);
                                    if (length > 0)
                                    {
                                        _LocalPath = CombineInsideFolder(localpath, _export.Key + Path.GetExtension(_exports.First().Value.ToString()));
                                        copyEpub(_exports.First().Value.ToString(), _LocalPath, long.Parse(_exports.Last().Value.ToString()));
                                    }
                                    else
                                    {
                                        _LocalPath = CombineInsideFolder(localpath, _export.Key + Path.GetExtension(_exports.Last().Value.ToString()));
                                        copyEpub(_exports.Last().Value.ToString(), _LocalPath, long.Parse(_exports.First().Value.ToString()));
                                    }
                                    // The path and ID are recorded after the copy returns. The
                                    // DBId sent back is the key of the first inner entry.
                                    device.FileSystem.FileCopyProgress -= fileCopyHect;
                                    (msgback["pathList"] as List<object>).Add(_LocalPath);
                                    (msgback["DBId"] as List<object>).Add(_exports.First().Key);
                                }
                                else
                                {
                                    // When the name is taken, suffixes (0), (1) and so on are
                                    // tried until a free name is found. For key Book with .epub,
                                    // this gives Book(0).epub, then Book(1).epub. The loop has no
                                    // upper bound.
                                    for (int i = 0; ; i++)
                                    {
                                        string _LocalPath = "";
                                        long length = 0;
                                        long.TryParse(_exports.Last().Value.ToString(), out length);
                                        if (length > 0)
                                        {
                                            // The suffixed name takes its extension by the same
                                            // length test used for choosing the source path in
                                            // this iteration.
                                            _LocalPath = CombineInsideFolder(localpath, _export.Key + "(" + i + ")" + Path.GetExtension(_exports.First().Value.ToString()));
                                        }
                                        else
                                        {
                                            _LocalPath = CombineInsideFolder(localpath, _export.Key + "(" + i + ")" + Path.GetExtension(_exports.Last().Value.ToString()));
                                        }


                                        if (!File.Exists(_LocalPath))
                                        {
                                            // Here the path and ID are recorded before copying. A
                                            // copy failure sends state off with the exception
                                            // text, plus whatever was collected so far, and
                                            // returns after Close.
                                            try
                                            {
                                                (msgback["pathList"] as List<object>).Add(_LocalPath);
                                                (msgback["DBId"] as List<object>).Add(_exports.First().Key);
                                                device.FileSystem.FileCopyProgress += fileCopyHect;
                                                if (length > 0)
                                                {
                                                    copyEpub(_exports.First().Value.ToString(), _LocalPath, long.Parse(_exports.Last().Value.ToString()));
                                                }
                                                else
                                                {
                                                    copyEpub(_exports.Last().Value.ToString(), _LocalPath, long.Parse(_exports.First().Value.ToString()));
                                                }
                                                device.FileSystem.FileCopyProgress -= fileCopyHect;
                                                break;
                                            }
                                            catch (SystemException ex)
                                            {
                                                msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                msgback.Add("state", "off");
                                                msgback.Add("msg", ex.Message);
                                                SendData(msgback);
                                                Close();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // After all entries are handled, one final reply is sent with state ok
                            // and the collected pathList and DBId lists.
                            msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            msgback.Add("state", "ok");
                            SendData(msgback);
                            Close();
                        }
                        // Every handled command returns here or earlier, still inside the lock. A
                        // Command name that matches no branch also ends here, without any reply.
                        return;
                    }
                }
                catch (SystemException e)
                {
                    // Only SystemException-derived errors are caught. The text is logged with a
                    // RendMessge prefix, sent to the client through SendErr, and the service is
                    // closed.
                    LogMessager.WriteDebug("RendMessge" + e.Message);
                    SendErr(e.Message);
                    Close();
                }
            }
        }


        /// <summary>
        /// Returns the application's startup folder. It falls back to the AppDomain base directory
        /// when that is empty or throws, and returns an empty string if both fail.
        /// </summary>
        public string GetStartupPath()
        {
            string str = "";
            try
            {
                str = Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(str))
            {
                try
                {
                    str = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return str;
        }
        /// <summary>
        /// 检查是否需要启动转码程序
        /// </summary>
        /// <returns></returns>
        private bool CheckNeedConvert()
        {
            // Conversion is possible only when a file named exactly ffmpeg, with no extension,
            // sits in the startup folder.
            return File.Exists(Path.Combine(GetStartupPath(), "ffmpeg"));
        }
        /// <summary>
        /// 转码处理
        /// </summary>
        private void ConvertMediaFiles(bool isRingtone, string cmdname)
        {
            // Converts the files queued in PrepareImport.ConvertTracks and blocks until the
            // converter reports that all encoding has finished. isRingtone is passed to
            // ConvertMedia, and cmdname labels the progress messages.
            PrepareImport prepareImport = PrepareImport.getInstence();
            if (prepareImport.ConvertTracks != null && prepareImport.ConvertTracks.Count > 0)
            {
                // Without ffmpeg, each queued file's name is added to the failed results, and the
                // method returns without sending TransferComplete.
                if (!CheckNeedConvert())
                {

                    foreach (NewTrack track in prepareImport.ConvertTracks)
                    {
                        string filename = Path.GetFileName(track.FilePath);
                        ResultDataManager.getInstence().AddFailedToCollection(filename);
                    }
                    return;
                }
                MediaConverter converter = MediaConverter.getInstence();
                // One conversion description is requested per queued file, using the preparer's
                // support flags. The converter may still queue none, which is checked next.
                for (int i = 0; i < prepareImport.ConvertTracks.Count; i++)
                {
                    NewTrack track = prepareImport.ConvertTracks[i];
                    converter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert, prepareImport.SupportAudioConvert,
                        prepareImport.SupportVideo, prepareImport.SupportAudio);
                }
                if (converter.ConvertDescrQueue.Length > 0)
                {
                    converter.EncodeProgressEvent += delegate(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
                    {
                        // The progress text puts the file name and the percent into the format.
                        // For example, song.m4a at 42 gives Converting song.m4a 42%.
                        string m_sProcessFileName1 =FileName + " " + SingleProgressValue + "%";
                        string format = ("Converting {0}");
                        
  
                        Dictionary<object, object> msgback = new Dictionary<object, object>();
                        msgback.Add("Command", cmdname);
                        msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                        msgback.Add("state", "EncodeProgress");
                        msgback.Add("msg", string.Format(format, m_sProcessFileName1));
                        SendData(msgback);
                    };
                    converter.EncodeProgressMessageEvent += delegate(string fileName)
                    {
                        Dictionary<object, object> msgback = new Dictionary<object, object>();
                        msgback.Add("Command", cmdname);
                        msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                        msgback.Add("state", "EncodeProgressMessage");
                        msgback.Add("msg", fileName);
                        SendData(msgback);
                    };
                    converter.EncodePopupEvent += delegate(string messID, ErrorLevelEnum errLevel, object[] parms)
                    {
                        string msg = GetMessageText(messID, parms);
                        Dictionary<object, object> msgback = new Dictionary<object, object>();
                        msgback.Add("Command", cmdname);
                        msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                        msgback.Add("state", "EncodePopupEvent");
                        msgback.Add("msg", msg);
                        SendData(msgback);
                    };
                    // encoded is local to this call, so each conversion run waits on its own
                    // event.
                    ManualResetEvent encoded = new ManualResetEvent(false);
                    // This handler is the only place that sets encoded. TransferComplete here
                    // always uses AddTracks as the command, whatever cmdname was passed in.
                    converter.AllEncodeFinishedEvent += delegate(string messID, object[] parms)
                    {
                        MediaConverter converterFinished = MediaConverter.getInstence();

                        // When the conversion produced output, the shared PrepareImport is
                        // disposed and given the converted files with their artwork, to be
                        // imported next. Either way the client gets TransferComplete.
                        if (converterFinished.OutputPathList != null && converterFinished.OutputPathList.Count > 0)
                        {
                            PrepareImport _prepareImport = PrepareImport.getInstence();
                            // The artwork map is copied into a new dictionary before ReInit runs
                            // on the converter. The converted paths are queued after OnDispose, so
                            // they replace whatever was queued before.
                            _prepareImport.OnDispose();
                            _prepareImport.ConvertArtwork = new Dictionary<string, string>(converterFinished.ConvertArtwork);
                            _prepareImport.PrepareImportTracks(converterFinished.OutputPathList.ToArray());
                            converterFinished.ReInit();
                            TransferComplete(messID, parms, "AddTracks");
                        }
                        else
                        {
                            PrepareImport.getInstence().OnDispose();
                            converterFinished.ReInit();
                            TransferComplete(messID, parms, "AddTracks");
                        }
                        encoded.Set();
                    };
                    // Output goes into a Convert subfolder of the device's temporary folder, which
                    // is created when it does not exist.
                    string tempPath = CommonTools.GetProgramTempPath(device.DeviceInfo.SerialNumber);
                    tempPath = Path.Combine(tempPath, "Convert");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    try
                    {
                        // Old conversion thumbnails are cleared before converting. An exception in
                        // this block is logged and the wait is skipped, so the method returns
                        // without TransferComplete.
                        converter.CleanConvertThumbnail();
                        converter.ConvertMedia(tempPath, isRingtone);
                        encoded.WaitOne();
                    }
                   
                    catch (System.Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
                else
                {
                    // Nothing was queued for encoding, so completion is reported at once with the
                    // completed message ID and no arguments.
                    TransferComplete("MSG_COM_Transfer_Completed", null, "AddTracks");
                    return;
                }
            }
            else
            {
                TransferComplete("MSG_COM_Transfer_Completed", null, "AddTracks");

            }
        }
        /// <summary>
        /// Sends one TransferComplete reply under cmdname, with the text from GetMessageText. With
        /// null parms, an ID absent from the table is sent as the ID itself.
        /// </summary>
        private void TransferComplete(string messID, object[] parms, string cmdname)
        {
            string msg = GetMessageText(messID, parms);
            Dictionary<object, object> msgback = new Dictionary<object, object>();
            msgback.Add("Command", cmdname);
            msgback.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
            msgback.Add("state", "TransferComplete");
            msgback.Add("msg", msg);
            SendData(msgback);
           
        }
        /// <summary>
        /// Writes a Trackslist into the given reply, replacing any existing one. FileIsExist is
        /// always true, size comes from FileSize, and LocalPath plus the track's own ArtworkPath
        /// are included. IsShow, purchase, persistent ID, package hash and playlist fields are not.
        /// Any exception stops the loop silently, leaving the entries built so far.
        /// </summary>
        public void GetTracksObj(Dictionary<object, object> objValue1, List<Track> sourceTracks)
        {
            try
            {
                objValue1["Trackslist"] = new List<object>();
                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    Dictionary<object, object> childrenObject = new Dictionary<object, object>();
                    childrenObject.Add("FileIsExist", true);
                    if (!string.IsNullOrEmpty(sourceTracks[i].FilePath))
                    {
                        childrenObject.Add("FilePath", sourceTracks[i].FilePath);
                    }
                    if (sourceTracks[i].FileSize != null)
                    {
                        childrenObject.Add("IPodTrackSize", ToIPodTrackSize(sourceTracks[i].FileSize));
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Album))
                    {
                        childrenObject.Add("Album", sourceTracks[i].Album);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].AlbumArtist))
                    {
                        childrenObject.Add("AlbumArtist", sourceTracks[i].AlbumArtist);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Artist))
                    {
                        childrenObject.Add("Artist", sourceTracks[i].Artist);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].SrcFilePath))
                    {
                        childrenObject.Add("LocalPath", sourceTracks[i].SrcFilePath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].ArtworkPath))
                    {
                        childrenObject.Add("ArtworkPath", sourceTracks[i].ArtworkPath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Comment))
                    {
                        childrenObject.Add("Comment", sourceTracks[i].Comment);
                    }
                    childrenObject.Add("AudioChannels", sourceTracks[i].AudioChannels);
                    childrenObject.Add("Bitrate", sourceTracks[i].Bitrate);
                    childrenObject.Add("BookmarkTime", sourceTracks[i].BookmarkTime);
                    childrenObject.Add("BookSize", sourceTracks[i].BookSize);
                    if (!string.IsNullOrEmpty(sourceTracks[i].Composer))
                    {
                        childrenObject.Add("Composer", sourceTracks[i].Composer);
                    }
                    childrenObject.Add("DateAdded", sourceTracks[i].DateAdded.DateTime);
                    childrenObject.Add("DateLastModified", sourceTracks[i].DateLastModified.DateTime);
                    childrenObject.Add("DateLastPlayed", sourceTracks[i].DateLastPlayed.DateTime);
                    childrenObject.Add("DBId", sourceTracks[i].DBId);
                    if (!string.IsNullOrEmpty(sourceTracks[i].DescriptionText))
                    {
                        childrenObject.Add("DescriptionText", sourceTracks[i].DescriptionText);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].DeviceArtworkPath))
                    {
                        childrenObject.Add("DeviceArtworkPath", sourceTracks[i].DeviceArtworkPath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].FileType))
                    {
                        childrenObject.Add("FileType", sourceTracks[i].FileType);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Genre))
                    {
                        childrenObject.Add("Genre", sourceTracks[i].Genre);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].GUID))
                    {
                        childrenObject.Add("GUID", sourceTracks[i].GUID);
                    }
                    childrenObject.Add("IsDirty", sourceTracks[i].IsDirty);
                    childrenObject.Add("MediaTypeName", sourceTracks[i].MediaType.ToString());
                    childrenObject.Add("SampleRate", sourceTracks[i].SampleRate.ToString());
                    childrenObject.Add("PlayCount", sourceTracks[i].PlayCount.ToString());
                    if (!string.IsNullOrEmpty(sourceTracks[i].Title))
                    {
                        childrenObject.Add("Title", sourceTracks[i].Title);
                    }
                    if (sourceTracks[i].Length != null)
                    {
                        childrenObject.Add("Length", sourceTracks[i].Length.ToString());
                    }
                    childrenObject.Add("TotalDiscCount", sourceTracks[i].TotalDiscCount.ToString());
                    childrenObject.Add("TrackNumber", sourceTracks[i].TrackNumber);
                    childrenObject.Add("Year", sourceTracks[i].Year);
                    (objValue1["Trackslist"] as List<object>).Add(childrenObject);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Maps a message ID to display text and formats arguments into it. For example,
        /// ImportSync_id_20 with null parms gives Preparing Transfer.., and an ID not in the table
        /// is returned unchanged.
        /// </summary>
        public string GetMessageText(string message, params object[] parms)
        {
            // The raw ID is also written to standard output on every call.
            Console.WriteLine(message);
            if (msglist == null)
            {
                // Only these four IDs have display text. Any other ID falls through to itself.
                msglist = new Dictionary<string, string>();
                msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");
            }
            string msgText;
            // The formatting branch runs only with a non-null argument array and a non-empty ID. A
            // call with an empty array still takes this branch but skips string.Format.
            if (parms != null && !String.IsNullOrEmpty(message))
            {
                if (message == "MSG_COM_Transfer_Result")
                {
                    // MSG_COM_Transfer_Result is replaced by another ID string, not by display
                    // text.
                    msgText = "MSG_Transfer_Success";
                }
                else
                {
                    try
                    {
                        // A missing key throws KeyNotFoundException, which is caught so the ID
                        // itself becomes the text.
                        msgText = msglist[message];
                    }
                    catch
                    {
                        msgText = message;
                    }
                }
                // A table entry that is null or empty also falls back to the ID.
                if (string.IsNullOrEmpty(msgText))
                {
                    msgText = message;
                }
                if (parms.Length != 0)
                {
                    // Arguments fill numbered placeholders. Text without placeholders comes back
                    // unchanged, while a placeholder beyond the argument count throws
                    // FormatException to the caller.
                    msgText = string.Format(msgText, parms);
                }
            }
            else
            {
                // Without arguments, a null or empty ID is returned as it is. Any other ID returns
                // its table text, or the ID itself when not found.
                msgText = message;
                if (!String.IsNullOrEmpty(msgText))
                {
                    try
                    {
                        msgText = msglist[message];
                    }
                    catch
                    {
                        msgText = message;
                    }
                }
            }
            return msgText;
        }
        /// <summary>
        /// Translates a category name to Nodes by exact, case-sensitive comparison. Any name not
        /// listed, including null, returns Category_Calendar, the same result as the name
        /// Category_Calendar.
        /// </summary>
        private Nodes ToNodes(string s)
        {
            if (s == "Category_Playlist")
            {
                return Nodes.Category_Playlist;
            }
            if (s == "Category_AllMedia")
            {
                return Nodes.Category_AllMedia;
            }
            if (s == "Category_iBooks")
            {
                return Nodes.Category_iBooks;
            }
            if (s == "Category_Movies")
            {
                return Nodes.Category_Movies;
            }
            if (s == "Category_Music")
            {
                return Nodes.Category_Music;
            }
            if (s == "Category_MusicVideo")
            {
                return Nodes.Category_MusicVideo;
            }
            if (s == "Category_HomeVideo")
            {
                return Nodes.Category_HomeVideo;
            }
            if (s == "Category_PodCasts")
            {
                return Nodes.Category_PodCasts;
            }
            if (s == "Category_Ringtone")
            {
                return Nodes.Category_Ringtone;
            }
            if (s == "Category_TVShow")
            {
                return Nodes.Category_TVShow;
            }
            if (s == "Category_VoiceMemos")
            {
                return Nodes.Category_VoiceMemos;
            }
            if (s == "Category_Audiobook")
            {
                return Nodes.Category_Audiobook;
            }
            if (s == "Category_FileSystem")
            {
                return Nodes.Category_FileSystem;
            }
            if (s == "Category_Applications")
            {
                return Nodes.Category_Applications;
            }
            if (s == "Category_iTunesLib")
            {
                return Nodes.Category_iTunesLib;
            }
            if (s == "Category_iTunesU")
            {
                return Nodes.Category_iTunesU;
            }
            if (s == "Category_Storage")
            {
                return Nodes.Category_Storage;
            }
            if (s == "Category_Photos")
            {
                return Nodes.Category_Photos;
            }
            if (s == "Category_Bookmark")
            {
                return Nodes.Category_Bookmark;
            }
            if (s == "Category_Note")
            {
                return Nodes.Category_Note;
            }
            if (s == "Category_Contact")
            {
                return Nodes.Category_Contact;
            }
            else if (s == "Category_Calendar")
            {
                return Nodes.Category_Calendar;
            }

                return Nodes.Category_Calendar;
            
            
        }
        /// <summary>
        /// Joins the IDs with commas and no spaces. For example, [12, 34] gives 12,34 and an empty
        /// list gives an empty string. A null list throws.
        /// </summary>
        private string GetPlaylistId(List<long> list)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < list.Count; i++)
            {
                // The first ID is written without a leading comma, and each later one is prefixed
                // with a comma.
                if (i == 0)
                {
                    sb.Append(list[0].ToString());
                }
                else
                {
                    sb.Append("," + list[i].ToString());
                }

            }


            return sb.ToString();

        }

        /// <summary>
        /// Copies the four size values into a dictionary so they can be sent. A null input gives
        /// null.
        /// </summary>
        private object ToIPodTrackSize(IPodTrackSize size)
        {
            if (size != null)
            {
                return new Dictionary<object, object>()
                    {   
                        {"ByteCount",size.ByteCount},
                        {"NewByteCount",size.NewByteCount},
                        {"ReviseSize",size.ReviseSize},
                        {"TrackSizeMB",size.TrackSizeMB}
                    };
            }
            return null;
        }

        /// <summary>
        /// Writes the artwork bytes of _sourceTracks[i] into drpath as PersistentID.png and returns
        /// that path. It returns an empty string when there is no artwork or when any step throws.
        /// </summary>
        internal string GetPhotoThumbnail(string drpath, int i)
        {
            try
            {
                // Path.GetFileName keeps only the file-name part, so the file lands directly in
                // drpath.
                string path = Path.Combine(drpath, Path.GetFileName(_sourceTracks[i].PersistentID.ToString() + ".png"));
                if (File.Exists(path))
                {
                    // Any existing file is removed first, so a track whose artwork is now absent
                    // leaves no old image behind.
                    File.Delete(path);
                }
                // A null ArtworkByteData means there is no image. By this point the deletion above
                // has already run.
                byte[] data = _sourceTracks[i].ArtworkByteData; 
                if (data == null)
                {
                    return string.Empty;
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // File.Create replaces any existing file, and the bytes are written in a single
                // call.
                FileStream stream = File.Create(path);
                stream.Write(data, 0, data.Length);
                stream.Close();
                return path;
            }
            catch { }
            return string.Empty;
        }

       
        /// <summary>
        /// Combines the folder and name, rejecting names whose resolved full path falls outside the
        /// folder. For example, folder C:\out with ..\x.epub resolves to C:\x.epub, which does not
        /// start with C:\out\, so UnauthorizedAccessException is thrown. An empty folder means the
        /// current directory. The value returned is the unresolved combination.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string fileName)
        {
            string combined = Path.Combine(baseFolder, fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // A trailing separator is ensured so that C:\out is not accepted as a prefix of
            // C:\output\x.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The prefix comparison ignores letter case.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Export file name is outside the destination folder: " + fileName);
            }
            return combined;
        }

        /// <summary>
        /// Copies one item from the device to localPath. Paths ending in .epub, in any letter case,
        /// go to DeviceZipClass.CompressDeviceFolderFiles. Anything else is a plain file copy whose
        /// progress reaches the caller's FileCopyProgress handler.
        /// </summary>
        public void copyEpub(string epubPath, string localPath, long fileLength)
        {
            if (Path.GetExtension(epubPath).ToLower() == ".epub")
            {

                // A new DeviceZipClass is created for each export, bound to this device, and it
                // feeds the progress handler below.
                DeviceZipClass deviceZipClass = new DeviceZipClass(device);
                deviceZipClass.FileProcessValueEvent += delegate(double byteCopy)
                {
                    long totalByte = deviceZipClass.EpubFileCount;
                    Dictionary<object, object> csgBack1 = new Dictionary<object, object>();
                    csgBack1.Add("Command", "ExportTracks");
                    csgBack1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                    // Each progress event reports fileLength divided by EpubFileCount. With 20
                    // entries and a fileLength of 2000000, every event sends 100000.
                    csgBack1.Add("byteCopy", (1d / totalByte * fileLength).ToString());
                    csgBack1.Add("fileLength", fileLength.ToString());
                    csgBack1.Add("state", "FileCopy");
                    SendData(csgBack1);

                };
                deviceZipClass.CompressDeviceFolderFiles(epubPath, localPath);

 
            }
            else
            {
                // Plain copies report progress through device.FileSystem.FileCopyProgress, which
                // ExportTracks subscribes to around this call.
                device.FileSystem.CopyFileFromDevice(epubPath, localPath);
            }

        }

    }
}
