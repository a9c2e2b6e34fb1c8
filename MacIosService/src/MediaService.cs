/*
 * Serves media requests for one connected device. RendMessge reads a single command dictionary,
 * runs the matching branch and sends its answer as dictionaries through SendData, usually closing
 * the connection afterwards. Listing commands build track, playlist, ringtone or voice-memo lists
 * and reply once. Editing commands start a procedure or sync object, forward each of its callbacks
 * as a reply, and block on a ManualResetEvent until an error or completion callback releases them.
 * GetTracks needs Verify to refresh _sourceTracks first, and AddTracks shares the PrepareImport
 * singleton with ConvertMediaFiles, which reloads it with converted files. The static _thread and
 * lock o are shared by every instance, so a GetPlaylist request can stop an artwork copy that
 * SevaFile started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

using LormeMex;
using LormeMex.Databinding;
using LormeMex.DataTypes;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Transfer.MediaOperate;
using LormeMex.Transfer.MediaTrans;
using LormeMex.Parsers.Recordings;
using LormeMex.Transfer.ResultData;
using LormeMex.IPodDevice.FileSystems;

using BriviTec.Tool;
using BriviTec.SysLog;
using BriviTec.Plist;

using LormeMex.CommonEnum;

using LormeMex.Converter.ConvertTools;
using VelraLix.Transfer.PrepareData;
using VelraLix.DataAccess;
using VelraLixEncryptor;

namespace MacIosService
{
    /// <summary>
    /// Handles one request per connection from the desktop app. Each reply carries the command
    /// name, the device's "Udid" and, for most commands, a "state" of "ok", "off" or a progress
    /// name.
    /// </summary>
    public class MediaService : ServiceBase
    {          
        /// <summary>
        /// Worker thread started by SevaFile. Setting it to null under lock o tells a running copy
        /// loop to stop, and lets the next SevaFile call start a new one.
        /// </summary>
        public static Thread _thread;
        /// <summary>
        /// Table that maps message ids to English text. It stays null until GetMessageText first
        /// runs, and is then built once and reused by every later call on this instance.
        /// </summary>
        private Dictionary<string, string> msglist;
        /// <summary>
        /// Snapshot of the device's library tracks plus purchased tracks, rebuilt on every
        /// "GetTracks" request by Verify.
        /// </summary>
        private List<Track> _sourceTracks = new List<Track>();
        /// <summary>
        /// The SevaFile worker sets this to false when it finds _thread cleared and leaves its copy
        /// loop early.
        /// </summary>
        private bool issevafile = true;
        /// <summary>
        /// Local copy of the device's plain ringtone plist. CopyRingtonePlistToTempleFolder sets
        /// this path and the GetRingtone branch reads it, so that method must run first in each
        /// GetRingtone request.
        /// </summary>
        string ringtonePlistPcPath = string.Empty;
        /// <summary>
        /// Local copy of the purchased ringtone plist. It is set together with ringtonePlistPcPath
        /// and is read after it, so that purchased ringtones are appended to the plain ones.
        /// </summary>
        string purchasedRingtonePlistPcPath = string.Empty;
        /// <summary>
        /// Created on first use by ConvertRingtoneDictionaryToTrack and kept for the life of this
        /// service. Its SourceTracks supply DBIds for ringtones found in the plists.
        /// </summary>
        TrackRepository trackRepositroy;
        /// <summary>
        /// Device and connection state live in ServiceBase; this constructor sets nothing.
        /// </summary>
        public MediaService()
        {
        }

        /// <summary>
        /// check device media file exist on device.
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        private bool VerifyMediaDBIsExist(IPod ipod)
        {
            // Presence of this one database file on the device is the only check made.
            bool isExist = false;
            // The path is given from the device file system root, the same form the ringtone plist
            // checks use.
            if (ipod.FileSystem.FileExists("/iTunes_Control/iTunes/iTunesCDB"))
            {
                isExist = true;
            }
            return isExist;
        }
      

        /// <summary>
        /// 流程
        /// </summary>
        private void Verify()
        {          
            // A failed refresh is ignored, so the snapshot below is still rebuilt from whatever
            // the device object already holds.
            try
            {
                // Only exceptions derived from SystemException are absorbed here. Any other
                // exception type leaves Verify and skips the InitDeviceMediaData call below, so
                // GetTracks then fails through RendMessge.
                device.RefreshMusic();
            }
            catch (System.SystemException ex)
            {
            }
            // Runs after the refresh so the snapshot reflects the refreshed library.
            InitDeviceMediaData(device);
        }

            /// <summary>
            /// Initialze media data.
            /// </summary>
            /// <param name="ipod"></param>
        public void InitDeviceMediaData(IPod ipod)
        {
            // Every exception in this block is swallowed. _sourceTracks then keeps whatever was
            // assigned before the failure: the old snapshot, or the new library list without
            // purchases.
            try
            {
                // Checks the service's own device field, not the parameter; both are used below.
                if (device == null)
                {
                    // Logged only. RendMessge reads device.DeviceInfo right after Verify, so the
                    // GetTracks request still fails when the device is null.
                    LogMessager.WriteInfo("device ipod object is null.");
                    // Returns without touching _sourceTracks, so the previous snapshot stays in
                    // place.
                    return;
                }
                // The list is replaced only when Tracks is present, so a null Tracks keeps the
                // previous snapshot.
                if (ipod.Tracks != null)
                {
                    // ToList builds a new List, so appending purchases below does not change the
                    // device's own binding list.
                    _sourceTracks = ipod.Tracks.BindingList.ToList();
                }

                // The null test uses the parameter, but the next line reads the service's device
                // field. The two are the same object when Verify is the caller.
                if (ipod.Purchase != null)
                {
                    // PurchasesTracks may be null. The check below handles that as well as an
                    // empty list.
                    List<Track> purchases = device.Purchase.PurchasesTracks;
                    // Purchased tracks are appended after library tracks; a track present in both
                    // lists appears twice.
                    if (purchases != null && purchases.Count() > 0)
                    {
                        _sourceTracks.AddRange(purchases);
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }
               
        /// <summary>
        /// pc接受命令
        /// </summary>
        public override void RendMessge()
        {
            // Serialises commands on this instance. Long commands hold the lock until their
            // ManualResetEvent is set, so the next request waits for the whole transfer to finish.
            lock (this)
            {
                // Every branch runs inside this one try, so a missing key, a failed parse or a bad
                // cast in any command ends in the single SendErr reply at the bottom.
                try
                {
                    // Receive returns the decoded request. Only a string-keyed dictionary is
                    // accepted below.
                    var recvmsg = Receive();
                    // Anything other than a string-keyed dictionary with a command is ignored
                    // without a reply.
                    Dictionary<string, object> dic = recvmsg as Dictionary<string, object>;
                    // HastCommand is checked before "Command" is read, so the indexer on the next
                    // line does not throw for a request that has no command.
                    if (dic != null && HastCommand(dic))
                    {
                        // The chain below compares command names exactly and with case. A name
                        // that matches no branch falls through them all, sends nothing and leaves
                        // the connection open.
                        string cmdname = dic["Command"].ToString();

                        #region 第二个连接GetTracks
                        if (cmdname == "GetTracks")
                        {
                            // Must run before the list is built: it refreshes the device and then
                            // replaces _sourceTracks, which the loop below reads.
                            Verify();
                            // Read but not used here; a missing key still throws and ends in the
                            // SendErr path below.
                            string artworkPath = dic["ArtworkPath"].ToString();
                            // The reply holds Command, Udid and Trackslist. No "state" key is
                            // added for this command, so the app sees success only as the presence
                            // of the list.
                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                            objValue1.Add("Command", "GetTracks");
                            // Every reply in this class uses SerialNumberForHashing as its Udid
                            // value.
                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // The list is stored in the reply before the loop fills it. The loop
                            // adds to the same object, so the reply holds every entry.
                            List<object> list = new List<object>();
                            objValue1["Trackslist"] = list;
                            // Iterates the snapshot made by Verify. This includes purchased tracks
                            // appended after the library tracks, so a track found in both lists is
                            // sent twice.
                            for (int i = 0; i < _sourceTracks.Count; i++)
                            {
                                // Voice memos are left out of the track list; "GetVoiceMemos"
                                // reports them separately.
                                if (_sourceTracks[i].MediaType != MediaType.VoiceMemo)
                                {
                                    Dictionary<object, object> dictrack = new Dictionary<object, object>();
                                    // The existence flag is derived from the size record and not
                                    // from a file check on the device. A track with no
                                    // _NewfileSize, or with NewByteCount 0, reports false.
                                    dictrack.Add("FileIsExist", _sourceTracks[i]._NewfileSize != null && _sourceTracks[i]._NewfileSize.NewByteCount > 0);
                                    // Optional text fields are added only when they are non-empty,
                                    // so a missing key stands for an empty or null value.
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].FilePath))
                                    {
                                        dictrack.Add("FilePath", _sourceTracks[i].FilePath);
                                    }
                                    if (_sourceTracks[i]._NewfileSize != null)
                                    {
                                        // The size goes out as the nested four-field dictionary
                                        // built by ToIPodTrackSize.
                                        dictrack.Add("IPodTrackSize", ToIPodTrackSize(_sourceTracks[i]._NewfileSize));
                                    }
                                    // Hidden tracks are included here with IsShow false. Unlike
                                    // GetPlaylist, this list does not filter on IsShow.
                                    dictrack.Add("IsShow", _sourceTracks[i].IsShow);
                                    // PlayCount, SampleRate and TotalDiscCount are sent as
                                    // strings, while Bitrate, TrackNumber and Year keep their
                                    // native types.
                                    dictrack.Add("PlayCount", _sourceTracks[i].PlayCount.ToString());
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Album))
                                    {
                                        dictrack.Add("Album", _sourceTracks[i].Album);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].AlbumArtist))
                                    {
                                        dictrack.Add("AlbumArtist", _sourceTracks[i].AlbumArtist);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Artist))
                                    {
                                        dictrack.Add("Artist", _sourceTracks[i].Artist);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].ArtworkPath))
                                    {
                                        dictrack.Add("ArtworkPath", _sourceTracks[i].ArtworkPath);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Comment))
                                    {
                                        dictrack.Add("Comment", _sourceTracks[i].Comment);
                                    }

                                    // Numeric and flag fields are always added, even when they are
                                    // zero or false.
                                    dictrack.Add("AudioChannels", _sourceTracks[i].AudioChannels);
                                    dictrack.Add("Bitrate", _sourceTracks[i].Bitrate);
                                    dictrack.Add("BookmarkTime", _sourceTracks[i].BookmarkTime);
                                    dictrack.Add("BookSize", _sourceTracks[i].BookSize);
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Composer))
                                    {
                                        dictrack.Add("Composer", _sourceTracks[i].Composer);
                                    }
                                    // Each date goes out as the DateTime taken from the field's
                                    // DateTime property.
                                    dictrack.Add("DateAdded", _sourceTracks[i].DateAdded.DateTime);
                                    dictrack.Add("DateLastModified", _sourceTracks[i].DateLastModified.DateTime);
                                    dictrack.Add("DateLastPlayed", _sourceTracks[i].DateLastPlayed.DateTime);
                                    // A non-zero DBId is preferred. A track without one but with a
                                    // file path sends its sqlID under the same key. A track with
                                    // neither sends no DBId at all.
                                    if (_sourceTracks[i].DBId != 0)
                                    {
                                        dictrack.Add("DBId", _sourceTracks[i].DBId);
                                    }
                                    else if (_sourceTracks[i].FilePath != null && _sourceTracks[i].FilePath.Length > 0)
                                    {
                                        dictrack.Add("DBId", _sourceTracks[i].sqlID);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].DescriptionText))
                                    {
                                        dictrack.Add("DescriptionText", _sourceTracks[i].DescriptionText);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].DeviceArtworkPath))
                                    {
                                        dictrack.Add("DeviceArtworkPath", _sourceTracks[i].DeviceArtworkPath);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].FileType))
                                    {
                                        dictrack.Add("FileType", _sourceTracks[i].FileType);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Genre))
                                    {
                                        dictrack.Add("Genre", _sourceTracks[i].Genre);
                                    }
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].GUID))
                                    {
                                        dictrack.Add("GUID", _sourceTracks[i].GUID);
                                    }
                                    dictrack.Add("IsDirty", _sourceTracks[i].IsDirty);
                                    // MediaTypeName is the enum member name that ToString
                                    // produces, so renaming an enum member changes what the app
                                    // receives.
                                    dictrack.Add("MediaTypeName", _sourceTracks[i].MediaType.ToString());
                                    // SampleRate is sent as its ToString text, not as a number.
                                    dictrack.Add("SampleRate", _sourceTracks[i].SampleRate.ToString());
                                    // Playlist ids go out as one comma-joined string, for example
                                    // "12,40".
                                    dictrack.Add("PlaylistPids", GetPlaylistId(_sourceTracks[i].PlaylistPids));
                                    if (!string.IsNullOrEmpty(_sourceTracks[i].Title))
                                    {
                                        dictrack.Add("Title", _sourceTracks[i].Title);
                                    }
                                    // Length is sent as the length type's ToString text, and only
                                    // when it is set.
                                    if (_sourceTracks[i].Length != null)
                                    {
                                        dictrack.Add("Length", _sourceTracks[i].Length.ToString());
                                    }
                                    dictrack.Add("TotalDiscCount", _sourceTracks[i].TotalDiscCount.ToString());
                                    dictrack.Add("TrackNumber", _sourceTracks[i].TrackNumber);
                                    dictrack.Add("Year", _sourceTracks[i].Year);
                                    // Only tracks that pass the voice-memo check reach this Add,
                                    // so the list can be shorter than _sourceTracks.
                                    list.Add(dictrack);
                                }
                            }
                            // The connection is closed only when the send reports success.
                            if (SendData(objValue1))
                            {
                                // When SendData returns false the connection is left open, and the
                                // branch ends without another reply.
                                Close();
                            }
                        }
                        #endregion

                        #region 第二个连接GetTracksArtwork
                        else if (cmdname == "GetTracksArtwork")
                        {
                            // The reply carries ArtworkList, a dictionary keyed by the DBId text
                            // with the artwork file name as the value. It is filled only for ids
                            // whose artwork copy succeeded.
                            Dictionary<object, object> objvalue1 = new Dictionary<object, object>();
                            objvalue1.Add("Command", "GetTracksArtwork");
                            objvalue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            // This dictionary is placed in the reply before the loops add entries
                            // to it, so the entries appear in the sent reply.
                            Dictionary<Object, object> objValue = new Dictionary<object, object>();
                            objvalue1["ArtworkList"] = objValue;

                            // The app sends ids as a list of objects. Each one is parsed via its
                            // string form, so "42" and a boxed 42 both work.
                            List<object> dbidlist = dic["dbid"] as List<object>;

                            // If "dbid" is missing, the indexer throws. If it is not a list, as
                            // yields null and Count() throws. Either way the request ends in
                            // SendErr before any artwork is copied.
                            long[] dbids = new long[dbidlist.Count()];
                            for (int i = 0; i < dbidlist.Count(); i++)
                            {
                                // All ids are parsed before any copy starts, so one non-numeric
                                // entry aborts the whole request and no files are written.
                                dbids[i] = long.Parse(dbidlist[i].ToString());
                            }
                            // The local folder that receives the artwork copies. A missing key
                            // throws at this point, after the ids were parsed.
                            string artworkpath = dic["ArtworkPath"].ToString();

                            for (int i = 0; i < dbids.Length; i++)
                            {
                                // The search runs on device.Tracks as it is now. This branch does
                                // not call Verify first.
                                for (int j = 0; j < device.Tracks.Count; j++)
                                {
                                    // Linear search over all device tracks for each requested id.
                                    // The break below stops at the first match.
                                    if (device.Tracks[j].DBId == dbids[i])
                                    {
                                        // A track with an empty ArtworkList adds nothing to the
                                        // reply, and its id is simply absent.
                                        if (device.Tracks[j].ArtworkList.Count > 0)
                                        {
                                            // Each track's copy has its own try, so a failed copy
                                            // skips only that id and the loop goes on with the
                                            // next one.
                                            try
                                            {
                                                // Preferred artwork format type, chosen by whether
                                                // the track is video. The value is matched as a
                                                // string against FormatType.
                                                string formatVal = "";
                                                if (device.Tracks[j].IsVideo == false)
                                                {
                                                    formatVal = "320389912";
                                                }
                                                else
                                                {
                                                    formatVal = "268500717";
                                                }
                                                // Find returns null when no entry has the preferred
                                                // FormatType, and that null starts the fallback
                                                // below.
                                                var art = device.Tracks[j].ArtworkList.Find(f => f.FormatType == formatVal);
                                                // Fallback order: the preferred format, then the
                                                // first artwork entry, then the first entry whose
                                                // file exists on the device. If none exists, the
                                                // first entry is kept and the copy below fails into
                                                // the empty catch.
                                                if (art == null)
                                                {
                                                    art = device.Tracks[j].ArtworkList[0];
                                                    // The first entry is kept when its path is set and
                                                    // the file exists on the device. Otherwise the
                                                    // entries are searched in list order.
                                                    if (string.IsNullOrEmpty(art.FilePath) || !device.FileSystem.FileExists(art.FilePath))
                                                    {
                                                        foreach (var item in device.Tracks[j].ArtworkList)
                                                        {
                                                            if (!string.IsNullOrEmpty(item.FilePath) && device.FileSystem.FileExists(item.FilePath))
                                                            {
                                                                art = item;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                // Only the device file name is kept. Two tracks
                                                // whose artwork shares a file name map to the same
                                                // local path, and the later copy replaces the
                                                // earlier one.
                                                var name = Path.GetFileName(art.FilePath);
                                                var path = Path.Combine(artworkpath, name);
                                                // An existing local copy is removed so
                                                // CopyFileFromDevice writes a fresh file.
                                                if (File.Exists(path))
                                                {
                                                    File.Delete(path);
                                                }
                                                // Copies from the device path to the local folder. A
                                                // failure skips the Add below, so that id is not
                                                // reported.
                                                device.FileSystem.CopyFileFromDevice(art.FilePath, path);
                                                // Reply maps the DBId string to the artwork file
                                                // name only, not the full local path.
                                                objValue.Add(dbids[i].ToString(), name);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        // Stops scanning once the matching track is found, even
                                        // when it had no artwork.
                                        break;
                                    }
                                }
                            }
                            // The reply is always "ok". Ids that failed or had no artwork are
                            // simply missing from ArtworkList.
                            objvalue1.Add("state", "ok");
                            // Same closing rule as GetTracks: Close runs only when SendData
                            // returns true.
                            if (SendData(objvalue1))
                            {
                                Close();
                            }
                        }
                        #endregion

                        #region 第二个连接GetPlaylist
                        else if (cmdname == "GetPlaylist")
                        {
                            // Reading this key first means a request without "ArtworkPath" fails
                            // through SendErr before the playlists are loaded.
                            string artworkpath = dic["ArtworkPath"].ToString();

                            // Reloaded from the device for each request, so the reply reflects the
                            // current playlists.
                            PlaylistRepository playlistRepository = PlaylistRepository.CreateInstence();
                            playlistRepository.InitPlaylistRepository(device);
                            // PlaylistData is read just after loading, so it reflects the device
                            // at the moment of this request.
                            DataBoundList<Playlist> playlists = playlistRepository.PlaylistData;
                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                            objValue1.Add("Command", "GetPlaylist");
                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            List<object> templist = new List<object>();
                            List<string> thumbs = new List<string>();
                            objValue1["Playlist"] = templist;

                            for (int i = 0; i < playlists.Count; i++)
                            {
                                // One dictionary per playlist. Name is left out when empty, while
                                // every flag and Id are always present.
                                Dictionary<object, object> dic1 = new Dictionary<object, object>();
                                if (!string.IsNullOrEmpty(playlists[i].Name))
                                {
                                    dic1.Add("Name", playlists[i].Name);
                                }
                                // Playlist flags are sent as given. The app uses them to tell
                                // master, smart, podcast and other playlist kinds apart.
                                dic1.Add("IsShow", playlists[i].IsShow);
                                dic1.Add("IsUserDefinedPlaylist", playlists[i].IsUserDefinedPlaylist);
                                dic1.Add("IsAudiobookPlaylist", playlists[i].IsAudiobookPlaylist);
                                dic1.Add("IsiTunesUPlaylist", playlists[i].IsiTunesUPlaylist);
                                dic1.Add("IsPodcastPlaylist", playlists[i].IsPodcastPlaylist);
                                dic1.Add("IsSmartPlaylist", playlists[i].IsSmartPlaylist);
                                dic1.Add("IsVoiceMemoPlaylist", playlists[i].IsVoiceMemoPlaylist);
                                dic1.Add("IsMaster", playlists[i].IsMaster);
                                dic1.Add("Id", playlists[i].Id);
                                List<object> ill = new List<object>();
                                dic1["Trackslist"] = ill;
                                // Tracks come from each playlist object, so a track in several
                                // playlists is sent once under each of them.
                                foreach (var track in playlists[i].Tracks)
                                {
                                    // Playlist members are sent only if they are visible and not
                                    // voice memos, unlike "GetTracks", which also sends hidden
                                    // tracks.
                                    if (track.MediaType != MediaType.VoiceMemo && track.IsShow)
                                    {
                                        Dictionary<object, object> dictrack = new Dictionary<object, object>();
                                        // Each entry is built with the same field rules as a
                                        // GetTracks entry. The fields are added in a different
                                        // order, which has no effect on a dictionary.
                                        dictrack.Add("FileIsExist", track._NewfileSize != null && track._NewfileSize.NewByteCount > 0);
                                        if (!string.IsNullOrEmpty(track.FilePath))
                                        {
                                            dictrack.Add("FilePath", track.FilePath);
                                        }
                                        if (track._NewfileSize != null)
                                        {
                                            dictrack.Add("IPodTrackSize", ToIPodTrackSize(track._NewfileSize));
                                        }
                                        if (!string.IsNullOrEmpty(track.Album))
                                        {
                                            dictrack.Add("Album", track.Album);
                                        }
                                        if (!string.IsNullOrEmpty(track.AlbumArtist))
                                        {
                                            dictrack.Add("AlbumArtist", track.AlbumArtist);
                                        }
                                        if (!string.IsNullOrEmpty(track.Artist))
                                        {
                                            dictrack.Add("Artist", track.Artist);
                                        }
                                        // PlayCount is sent as a string, as in GetTracks.
                                        dictrack.Add("PlayCount", track.PlayCount.ToString());
                                        if (!string.IsNullOrEmpty(track.ArtworkPath))
                                        {
                                            dictrack.Add("ArtworkPath", track.ArtworkPath);
                                        }

                                        if (!string.IsNullOrEmpty(track.Comment))
                                        {
                                            dictrack.Add("Comment", track.Comment);
                                        }

                                        dictrack.Add("AudioChannels", track.AudioChannels);
                                        dictrack.Add("IsShow", track.IsShow);
                                        dictrack.Add("Bitrate", track.Bitrate);
                                        dictrack.Add("BookmarkTime", track.BookmarkTime);
                                        dictrack.Add("BookSize", track.BookSize);
                                        if (!string.IsNullOrEmpty(track.Composer))
                                        {
                                            dictrack.Add("Composer", track.Composer);
                                        }
                                        dictrack.Add("DateAdded", track.DateAdded.DateTime);
                                        dictrack.Add("DateLastModified", track.DateLastModified.DateTime);
                                        dictrack.Add("DateLastPlayed", track.DateLastPlayed.DateTime);
                                        // DBId is sent as is here, with no sqlID fallback as in
                                        // "GetTracks".
                                        dictrack.Add("DBId", track.DBId);
                                        if (!string.IsNullOrEmpty(track.DescriptionText))
                                        {
                                            dictrack.Add("DescriptionText", track.DescriptionText);
                                        }
                                        if (!string.IsNullOrEmpty(track.DeviceArtworkPath))
                                        {
                                            dictrack.Add("DeviceArtworkPath", track.DeviceArtworkPath);
                                        }
                                        if (!string.IsNullOrEmpty(track.FileType))
                                        {
                                            dictrack.Add("FileType", track.FileType);
                                        }
                                        if (!string.IsNullOrEmpty(track.Genre))
                                        {
                                            dictrack.Add("Genre", track.Genre);
                                        }
                                        if (!string.IsNullOrEmpty(track.GUID))
                                        {
                                            dictrack.Add("GUID", track.GUID);
                                        }
                                        dictrack.Add("IsDirty", track.IsDirty);
                                        dictrack.Add("MediaTypeName", track.MediaType.ToString());
                                        dictrack.Add("SampleRate", track.SampleRate.ToString());
                                        dictrack.Add("PlaylistPids", GetPlaylistId(track.PlaylistPids));
                                        if (!string.IsNullOrEmpty(track.Title))
                                        {
                                            dictrack.Add("Title", track.Title);
                                        }
                                        if (track.Length != null)
                                        {
                                            dictrack.Add("Length", track.Length.ToString());
                                        }
                                        dictrack.Add("TotalDiscCount", track.TotalDiscCount.ToString());
                                        dictrack.Add("TrackNumber", track.TrackNumber);
                                        dictrack.Add("Year", track.Year);
                                        // Sets the artwork file name under "ArtworkPath",
                                        // replacing the track's own ArtworkPath if it was added
                                        // above.
                                        if (track.ArtworkList.Count > 0)
                                        {
                                            // Only the first artwork entry is used. Unlike
                                            // GetTracksArtwork, this takes no preferred format and
                                            // makes no existence check.
                                            string artname = Path.GetFileName(track.ArtworkList[0].FilePath);
                                            dictrack["ArtworkPath"] = artname;
                                        }
                                        ill.Add(dictrack);
                                    }
                                }
                                // A playlist is added even when none of its tracks passed the
                                // filter, in which case its Trackslist is empty.
                                templist.Add(dic1);
                            }                          
                            // Clearing _thread under the shared lock makes any running SevaFile
                            // copy loop stop at its next file.
                            lock (o)
                            {
                                _thread = null;
                            }
                            // Sent only after _thread was cleared, and closed only when SendData
                            // returns true.
                            if (SendData(objValue1))
                            {
                                Close();
                            }
                        }
                        #endregion

                        #region 添加播放列表
                        else if (cmdname == "AddPlaylist")
                        {
                            // Each editing branch starts with this fixed 300 ms pause, taken while
                            // the instance lock is held.
                            Thread.Sleep(300);
                            // Blocks this request thread until an error or completion callback
                            // sets it, so the connection is closed only after the procedure ends.
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // addName is the new playlist name. A missing key throws here, before
                            // the procedure is created.
                            string name = dic["addName"].ToString();
                            //开始添加播放列表
                            PlaylistOperate procedure = new PlaylistOperate(device, name);
                            // The product-limit prompt is swallowed; it neither replies nor
                            // releases the wait.
                            AbstractProcedure.ProductLimitShowHandle ProductLimitshow = delegate(IPod pod, string shareDialogName)
                            {
                            };//do nothing

                            // Progress messages are forwarded as "ProcedureMessage" replies. They
                            // do not release the wait, so the request stays open until error or
                            // completion.
                            AbstractProcedure.ProcedureMessageHandler ProcedureMessage = delegate(string messID, Object[] parms)
                            {
                                // GetMessageText turns the id and its parameters into display
                                // text, or returns the id itself when no text is known.
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProcedureMessage");
                                objValue.Add("msg", str);
                                // Callbacks ignore the SendData result, so a failed send neither
                                // stops the procedure nor releases the wait.
                                SendData(objValue);
                            };

                            // Declared first as null so the completion delegate can refer to
                            // itself and unsubscribe.
                            AbstractProcedure.ProcedureCompeleteHandler ProcedureCompelete = null;

                            // An error reply carries state "off" and the formatted message. Unlike
                            // completion, this handler detaches no event handlers.
                            AbstractProcedure.ProcedureErrorHandler ProcedureError = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                objValue.Add("msg", str);
                                SendData(objValue);
                                // An error also releases the wait, so "off" replies end the
                                // request just like "ok".
                                manualResetEvent.Set();
                            };
                            // All handlers are attached before StartProcedure, so events raised
                            // during start are not missed.
                            procedure.ProductLimitShowEvent += ProductLimitshow;
                            procedure.ProcedureMessageEvent += ProcedureMessage;
                            procedure.ProcedureErrorEvent += ProcedureError;

                            ProcedureCompelete = delegate(string messID, Object[] parms)
                            {
                                // Detaches every handler, so the procedure holds no references to
                                // this request after completion.
                                procedure.ProductLimitShowEvent -= ProductLimitshow;
                                procedure.ProcedureMessageEvent -= ProcedureMessage;
                                procedure.ProcedureErrorEvent -= ProcedureError;
                                procedure.ProcedureCompeleteEvent -= ProcedureCompelete;
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                // The "ok" reply is sent before Set, so it leaves before the
                                // waiting thread runs Close.
                                objValue.Add("state", "ok");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };

                            procedure.ProcedureCompeleteEvent += ProcedureCompelete;

                            // The wait below covers events raised either during this call or
                            // later. A Set that happens before WaitOne leaves the event signalled,
                            // so WaitOne returns at once.
                            procedure.StartProcedure();
                            // If the procedure raises neither error nor completion, this waits
                            // forever while holding the instance lock.
                            manualResetEvent.WaitOne();
                            // Close runs after the final "ok" or "off" reply has been sent by a
                            // handler.
                            Close();

                        }
                        #endregion

                        #region 删除播放列表
                        else if (cmdname == "DelPlaylist")
                        {
                            Thread.Sleep(300);
                            // Released by the error or completion handler below, like in
                            // AddPlaylist.
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // Ids parsed from the request. The list is passed on as parsed,
                            // duplicates included.
                            List<long> playid = new List<long>();
                            // Playlist ids arrive as one comma-separated string, for example
                            // "3,7". An empty or non-numeric part makes long.Parse throw into the
                            // SendErr path.
                            string[] arrplayid = dic["PlayIdlist"].ToString().Split(',');
                            for (int i = 0; i < arrplayid.Length; i++)
                            {
                                // For example, "3,7" yields 3 and 7. Whitespace around a part is
                                // accepted by long.Parse, but an empty part is not.
                                playid.Add(long.Parse(arrplayid[i]));
                            }
                            //开始删除播放列表
                            PlaylistOperate procedure = new PlaylistOperate(device, playid, false);
                            // Product-limit prompts are ignored here as well. They send no reply
                            // and do not release the wait.
                            AbstractProcedure.ProductLimitShowHandle ProductLimitshow = delegate(IPod pod, string shareDialogName)
                            {
                            };//do nothing

                            // Forwards each intermediate message with state "ProcedureMessage" and
                            // the DelPlaylist command name.
                            AbstractProcedure.ProcedureMessageHandler ProcedureMessage = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "DelPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProcedureMessage");
                                objValue.Add("msg", str);
                                SendData(objValue);

                            };

                            AbstractProcedure.ProcedureCompeleteHandler ProcedureCompelete = null;

                            // Failure reply "off" with the formatted message. It ends the wait
                            // like completion does.
                            AbstractProcedure.ProcedureErrorHandler ProcedureError = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "DelPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };
                            procedure.ProductLimitShowEvent += ProductLimitshow;
                            procedure.ProcedureMessageEvent += ProcedureMessage;
                            procedure.ProcedureErrorEvent += ProcedureError;

                            // Completion detaches all four handlers, replies "ok" with the
                            // formatted message, and then releases the wait.
                            ProcedureCompelete = delegate(string messID, Object[] parms)
                            {
                                procedure.ProductLimitShowEvent -= ProductLimitshow;
                                procedure.ProcedureMessageEvent -= ProcedureMessage;
                                procedure.ProcedureErrorEvent -= ProcedureError;
                                procedure.ProcedureCompeleteEvent -= ProcedureCompelete;
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "DelPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                objValue.Add("msg", str);
                                SendData(objValue);
                                manualResetEvent.Set();
                            };

                            procedure.ProcedureCompeleteEvent += ProcedureCompelete;

                            procedure.StartProcedure();
                            // Blocks this request, still holding the instance lock, until one of
                            // the handlers above calls Set.
                            manualResetEvent.WaitOne();
                            Close();
                        }
                        #endregion

                        #region 播放列表移除歌曲
                        else if (cmdname == "RemoveTrackToPlaylist")
                        {
                            Thread.Sleep(300);
                            // Released only by the error or completion callbacks of the procedure
                            // built below.
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // Track ids arrive comma-separated. Each is matched against every
                            // device track, and a DBId shared by several tracks adds them all.
                            string[] dbidList = dic["dbidlist"].ToString().Split(',');
                            // Collected in the order of the id list, and in device order for
                            // tracks that share an id.
                            List<Track> tracklist = new List<Track>();
                            for (int i = 0; i < dbidList.Length; i++)
                            {
                                for (int j = 0; j < device.Tracks.Count; j++)
                                {
                                    // The id text is parsed again for each device track. A
                                    // non-numeric id throws at its first comparison, unless the
                                    // device has no tracks at all.
                                    if (long.Parse(dbidList[i]) == device.Tracks[j].DBId)
                                    {
                                        tracklist.Add(device.Tracks[j]);
                                    }
                                }
                            }
                            // Nothing matched, so the reply is "off" and the request returns
                            // without Close.
                            if (tracklist.Count <= 0)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "RemoveTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                SendData(objValue);
                                // Returning inside the lock still releases it, because the lock
                                // statement exits on return.
                                return;
                            }
                            // "PlayIdlist" holds a single id here, unlike "DelPlaylist".
                            long playlistId = long.Parse(dic["PlayIdlist"].ToString());
                            // OperateEnum.Remove selects removal; the same constructor without it
                            // adds (see "AddTrackToPlaylist").
                            PlaylistOperate procedure = new PlaylistOperate(device, tracklist, playlistId, OperateEnum.RemoveTrackToPlaylist);
                            // The product-limit prompt is ignored, as in the other playlist
                            // branches.
                            AbstractProcedure.ProductLimitShowHandle ProductLimitshow = delegate(IPod pod, string shareDialogName)
                            {
                            };//do nothing

                            // Intermediate messages are forwarded with the RemoveTrackToPlaylist
                            // command name.
                            AbstractProcedure.ProcedureMessageHandler ProcedureMessage = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "RemoveTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProcedureMessage");
                                objValue.Add("msg", str);
                                SendData(objValue);
                            };

                            AbstractProcedure.ProcedureCompeleteHandler ProcedureCompelete = null;

                            // Failure reply "off" that also releases the wait.
                            AbstractProcedure.ProcedureErrorHandler ProcedureError = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "RemoveTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                objValue.Add("msg", str);
                                SendData(objValue);
                                manualResetEvent.Set();
                            };
                            procedure.ProductLimitShowEvent += ProductLimitshow;
                            procedure.ProcedureMessageEvent += ProcedureMessage;
                            procedure.ProcedureErrorEvent += ProcedureError;

                            // Completion detaches its handlers and replies "ok" before releasing
                            // the wait.
                            ProcedureCompelete = delegate(string messID, Object[] parms)
                            {
                                procedure.ProductLimitShowEvent -= ProductLimitshow;
                                procedure.ProcedureMessageEvent -= ProcedureMessage;
                                procedure.ProcedureErrorEvent -= ProcedureError;
                                procedure.ProcedureCompeleteEvent -= ProcedureCompelete;
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "RemoveTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                objValue.Add("msg", str);
                                SendData(objValue);
                                manualResetEvent.Set();
                            };
                            procedure.ProcedureCompeleteEvent += ProcedureCompelete;

                            procedure.StartProcedure();
                            manualResetEvent.WaitOne();
                            // Closes only after the procedure has reported an error or completion.
                            Close();
                        }
                        #endregion

                        #region 播放列表添加歌曲
                        else if (cmdname == "AddTrackToPlaylist")
                        {
                            Thread.Sleep(300);
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // Same comma-separated id format and matching rules as removal, so one
                            // id can select several tracks that share it.
                            string[] dbidList = dic["dbidlist"].ToString().Split(',');
                            List<Track> tracklist = new List<Track>();
                            for (int i = 0; i < dbidList.Length; i++)
                            {
                                for (int j = 0; j < device.Tracks.Count; j++)
                                {
                                    if (long.Parse(dbidList[i]) == device.Tracks[j].DBId)
                                    {
                                        tracklist.Add(device.Tracks[j]);
                                    }
                                }
                            }
                            // Same empty-match rule as removal: reply "off" and return without
                            // closing.
                            if (tracklist.Count <= 0)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                SendData(objValue);
                                return;
                            }
                            // One playlist id is expected. A list such as "3,7" fails long.Parse
                            // and goes to SendErr.
                            long playlistId = long.Parse(dic["PlayIdlist"].ToString());
                            // No OperateEnum argument, so this constructs the add operation.
                            PlaylistOperate procedure = new PlaylistOperate(device, tracklist, playlistId);
                            // Product-limit prompts are ignored here too.
                            AbstractProcedure.ProductLimitShowHandle ProductLimitshow = delegate(IPod pod, string shareDialogName)
                            {
                            };//do nothing

                            AbstractProcedure.ProcedureMessageHandler ProcedureMessage = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProcedureMessage");
                                objValue.Add("msg", str);
                                SendData(objValue);

                            };

                            AbstractProcedure.ProcedureCompeleteHandler ProcedureCompelete = null;

                            AbstractProcedure.ProcedureErrorHandler ProcedureError = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };
                            procedure.ProductLimitShowEvent += ProductLimitshow;
                            procedure.ProcedureMessageEvent += ProcedureMessage;
                            procedure.ProcedureErrorEvent += ProcedureError;

                            // Completion detaches every handler, then sends "ok" with the
                            // formatted message and releases the wait.
                            ProcedureCompelete = delegate(string messID, Object[] parms)
                            {
                                procedure.ProductLimitShowEvent -= ProductLimitshow;
                                procedure.ProcedureMessageEvent -= ProcedureMessage;
                                procedure.ProcedureErrorEvent -= ProcedureError;
                                procedure.ProcedureCompeleteEvent -= ProcedureCompelete;

                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTrackToPlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };
                            procedure.ProcedureCompeleteEvent += ProcedureCompelete;

                            procedure.StartProcedure();
                            // Waits until the add procedure reports an error or completion.
                            manualResetEvent.WaitOne();
                            Close();
                        }
                        #endregion

                        #region 修改播放列表
                        else if (cmdname == "UpdatePlaylist")
                        {
                            Thread.Sleep(300);
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // UpdateName is passed on as given, including an empty string.
                            string updatename = dic["UpdateName"].ToString();
                            // The singular key "PlayId" is used here. It must parse as a long, or
                            // the request ends in SendErr.
                            long playlistId = long.Parse(dic["PlayId"].ToString());
                            // Constructor taking an id and a name performs the rename.
                            PlaylistOperate procedure = new PlaylistOperate(device, playlistId, updatename);
                            // Product-limit prompts are ignored for renames as well.
                            AbstractProcedure.ProductLimitShowHandle ProductLimitshow = delegate(IPod pod, string shareDialogName)
                            {
                            };//do nothing

                            AbstractProcedure.ProcedureMessageHandler ProcedureMessage = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "UpdatePlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProcedureMessage");
                                objValue.Add("msg", str);
                                SendData(objValue);

                            };

                            AbstractProcedure.ProcedureCompeleteHandler ProcedureCompelete = null;

                            AbstractProcedure.ProcedureErrorHandler ProcedureError = delegate(string messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "UpdatePlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };
                            procedure.ProductLimitShowEvent += ProductLimitshow;
                            procedure.ProcedureMessageEvent += ProcedureMessage;
                            procedure.ProcedureErrorEvent += ProcedureError;

                            // Completion detaches its handlers, then replies "ok" and releases the
                            // wait.
                            ProcedureCompelete = delegate(string messID, Object[] parms)
                            {
                                procedure.ProductLimitShowEvent -= ProductLimitshow;
                                procedure.ProcedureMessageEvent -= ProcedureMessage;
                                procedure.ProcedureErrorEvent -= ProcedureError;
                                procedure.ProcedureCompeleteEvent -= ProcedureCompelete;
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "UpdatePlaylist");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                objValue.Add("msg", str);
                                SendData(objValue);

                                manualResetEvent.Set();
                            };
                            procedure.ProcedureCompeleteEvent += ProcedureCompelete;

                            procedure.StartProcedure();
                            manualResetEvent.WaitOne();
                            Close();
                        }
                        #endregion

                        else if (cmdname == "GetRingtone")
                        {
                            // Refreshes the local copies of both ringtone plists before reading
                            // them.
                            CopyRingtonePlistToTempleFolder();

                            // Starts empty, so purchased ringtones can still be returned when the
                            // plain plist is missing or cannot be read.
                            List<Track> arrRingtone = new List<Track>();
                            // A missing or unreadable plist is only logged, and the reply then
                            // contains whichever list was read.
                            if (File.Exists(ringtonePlistPcPath))
                            {
                                object resultObj = null;
                                try
                                {
                                    // readPlist returns the parsed root object. Only a
                                    // string-keyed dictionary root is used below, and any other
                                    // root is logged and skipped.
                                    resultObj = PListReadWrite.readPlist(ringtonePlistPcPath);
                                }
                                catch (IOException ex)
                                {
                                    // Only IOException is caught. Other parse failures propagate
                                    // to the outer handler, which sends an error.
                                    resultObj = null;
                                    LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + ex.ToString());
                                }

                                // The type test also rejects null, so a failed read falls to the
                                // log line below.
                                if (resultObj != null && resultObj is Dictionary<string, object>)
                                {
                                    Dictionary<string, object> plistDic = resultObj as Dictionary<string, object>;
                                    // Replaces the list. The purchased list below is appended to
                                    // it.
                                    arrRingtone = ConvertRingtoneDictionaryToTrack(plistDic);
                                }
                                else
                                {
                                    LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("ringtone plist not exist.");
                            }

                            // The purchased plist is read the same way, and its ringtones are
                            // appended after the plain ones.
                            if (File.Exists(purchasedRingtonePlistPcPath))
                            {
                                object resultObj = null;
                                try
                                {
                                    resultObj = PListReadWrite.readPlist(purchasedRingtonePlistPcPath);
                                }
                                catch (IOException ex)
                                {
                                    resultObj = null;
                                    LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + ex.ToString());
                                }

                                if (resultObj != null && resultObj is Dictionary<string, object>)
                                {
                                    Dictionary<string, object> plistDic = resultObj as Dictionary<string, object>;
                                    if (plistDic != null)
                                    {
                                        arrRingtone.AddRange(ConvertRingtoneDictionaryToTrack(plistDic));
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("ringtone plist not exist.");
                            }

                            // The reply holds Command, Udid and Trackslist. Like GetTracks, it
                            // carries no "state" key.
                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                            objValue1.Add("Command", "GetRingtone");
                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // The list is read back with a cast in the loop instead of being kept
                            // in a local variable.
                            objValue1["Trackslist"] = new List<object>();

                            for (int i = 0; i < arrRingtone.Count; i++)
                            {
                                Dictionary<object, object> objDic = new Dictionary<object, object>();
                                // Ringtones use FileIsExist and FileSize as read in
                                // ConvertRingtoneDictionaryToTrack, not _NewfileSize as for
                                // library tracks.
                                objDic.Add("FileIsExist", arrRingtone[i].FileIsExist);
                                if (!string.IsNullOrEmpty(arrRingtone[i].FilePath))
                                {
                                    objDic.Add("FilePath", arrRingtone[i].FilePath);
                                }
                                // FileSize is always set for entries that
                                // ConvertRingtoneDictionaryToTrack returns, since a track is added
                                // there only after FileSize is assigned.
                                if (arrRingtone[i].FileSize != null)
                                {
                                    objDic.Add("IPodTrackSize", ToIPodTrackSize(arrRingtone[i].FileSize));
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].Album))
                                {
                                    objDic.Add("Album", arrRingtone[i].Album);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].AlbumArtist))
                                {
                                    objDic.Add("AlbumArtist", arrRingtone[i].AlbumArtist);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].Artist))
                                {
                                    objDic.Add("Artist", arrRingtone[i].Artist);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].ArtworkPath))
                                {
                                    objDic.Add("ArtworkPath", arrRingtone[i].ArtworkPath);
                                }
                                objDic.Add("AudioChannels", arrRingtone[i].AudioChannels);
                                objDic.Add("Bitrate", arrRingtone[i].Bitrate);
                                objDic.Add("BookmarkTime", arrRingtone[i].BookmarkTime);
                                objDic.Add("BookSize", arrRingtone[i].BookSize);
                                if (!string.IsNullOrEmpty(arrRingtone[i].Composer))
                                {
                                    objDic.Add("Composer", arrRingtone[i].Composer);
                                }
                                objDic.Add("DateAdded", arrRingtone[i].DateAdded.DateTime);
                                objDic.Add("DateLastModified", arrRingtone[i].DateLastModified.DateTime);
                                objDic.Add("DateLastPlayed", arrRingtone[i].DateLastPlayed.DateTime);
                                // DBId is sent even when it is 0. That happens when neither a
                                // library match nor a numeric PersistentID supplied one.
                                objDic.Add("DBId", arrRingtone[i].DBId);
                                if (!string.IsNullOrEmpty(arrRingtone[i].DescriptionText))
                                {
                                    objDic.Add("DescriptionText", arrRingtone[i].DescriptionText);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].DeviceArtworkPath))
                                {
                                    objDic.Add("DeviceArtworkPath", arrRingtone[i].DeviceArtworkPath);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].FileType))
                                {
                                    objDic.Add("FileType", arrRingtone[i].FileType);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].Genre))
                                {
                                    objDic.Add("Genre", arrRingtone[i].Genre);
                                }
                                if (!string.IsNullOrEmpty(arrRingtone[i].GUID))
                                {
                                    objDic.Add("GUID", arrRingtone[i].GUID);
                                }
                                objDic.Add("IsDirty", arrRingtone[i].IsDirty);
                                objDic.Add("MediaTypeName", arrRingtone[i].MediaType.ToString());
                                objDic.Add("SampleRate", arrRingtone[i].SampleRate.ToString());
                                objDic.Add("PlayCount", arrRingtone[i].PlayCount.ToString());
                                if (!string.IsNullOrEmpty(arrRingtone[i].Title))
                                {
                                    objDic.Add("Title", arrRingtone[i].Title);
                                }
                                if (arrRingtone[i].Length != null)
                                {
                                    objDic.Add("Length", arrRingtone[i].Length.ToString());
                                }
                                objDic.Add("TotalDiscCount", arrRingtone[i].TotalDiscCount.ToString());
                                objDic.Add("TrackNumber", arrRingtone[i].TrackNumber);
                                objDic.Add("Year", arrRingtone[i].Year);
                                (objValue1["Trackslist"] as List<object>).Add(objDic);
                            }
                            // Closed only when the send succeeds, as for the other list commands.
                            if (SendData(objValue1))
                            {
                                // Closes only when the send reports success, as in the other list
                                // commands.
                                Close();
                            }

                        }
                        #region 编辑音乐信息
                        else if (cmdname == "UpdteTracks")
                        {
                            Thread.Sleep(300);
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // Each entry is a dictionary with "DBId" plus only the fields to
                            // change; absent keys leave the device values untouched.
                            List<object> dbidlist = dic["dbidlist"] as List<object>;
                            // An unknown category name becomes Calendar through ToNodes, and that
                            // value is passed to the sync unchanged.
                            Nodes nodes = ToNodes(dic["nodes"].ToString());
                            // The edited tracks, in request order. Each request entry adds at most
                            // one track because of the break below.
                            List<Track> trackslist = new List<Track>();
                            // "dbidlist" must be a list of dictionaries here, unlike the
                            // comma-separated string that the playlist and delete branches use.
                            for (int i = 0; i < dbidlist.Count(); i++)
                            {
                                for (int j = 0; j < device.Tracks.Count; j++)
                                {
                                    // The cast is repeated for every device track. An entry that
                                    // is not a dictionary gives null, and the indexer on the next
                                    // line then throws into SendErr.
                                    Dictionary<string, object> dic1 = dbidlist[i] as Dictionary<string, object>;
                                    // A missing "DBId" key or a non-numeric value throws, which
                                    // ends the whole edit before any sync starts.
                                    if (long.Parse(dic1["DBId"].ToString()) == device.Tracks[j].DBId)
                                    {
                                        // Changes are applied to the device's track objects in
                                        // memory before the sync writes them.
                                        device.Tracks[j].IsUpdate = true;
                                        // IsUpdate is set before the track is listed. The sync
                                        // receives tracks that already carry the new values.
                                        trackslist.Add(device.Tracks[j]);
                                        if (dic1.ContainsKey("Year"))
                                        {
                                            // Year must parse as an unsigned int; a negative or
                                            // non-numeric value throws into SendErr.
                                            uint year = uint.Parse(dic1["Year"].ToString());
                                            device.Tracks[j].Year = year;
                                        }
                                        if (dic1.ContainsKey("Title"))
                                        {
                                            // ToString is used, so a non-string value is stored as
                                            // its text, for example a number sent as a title.
                                            string title = dic1["Title"].ToString();
                                            device.Tracks[j].Title = title;
                                        }
                                        if (dic1.ContainsKey("Album"))
                                        {
                                            string album = dic1["Album"].ToString();
                                            device.Tracks[j].Album = album;
                                        }
                                        if (dic1.ContainsKey("Artist"))
                                        {
                                            string Artist = dic1["Artist"].ToString();
                                            device.Tracks[j].Artist = Artist;
                                        }
                                        if (dic1.ContainsKey("AlbumArtist"))
                                        {
                                            string AlbumArtist = dic1["AlbumArtist"].ToString();
                                            device.Tracks[j].AlbumArtist = AlbumArtist;
                                        }
                                        if (dic1.ContainsKey("Comment"))
                                        {
                                            string comment = dic1["Comment"].ToString();
                                            device.Tracks[j].Comment = comment;
                                        }
                                        if (dic1.ContainsKey("Genre"))
                                        {
                                            string genre = dic1["Genre"].ToString();
                                            device.Tracks[j].Genre = genre;
                                        }
                                        if (dic1.ContainsKey("Composer"))
                                        {
                                            string Composer = dic1["Composer"].ToString();
                                            device.Tracks[j].Composer = Composer;
                                        }
                                        if (dic1.ContainsKey("ArtworkPath"))
                                        {
                                            string ArtworkPath = dic1["ArtworkPath"].ToString();
                                            // ArtworkPath is applied like the text fields and
                                            // passed to the sync together with them.
                                            device.Tracks[j].ArtworkPath = ArtworkPath;
                                        }
                                        // Only the first track with this DBId is edited.
                                        break;
                                    }
                                }
                            }

                            // With no matching tracks nothing is sent and the connection stays
                            // open.
                            if (trackslist.Count > 0)
                            {
                                // The edited tracks go to AirSync in Update mode, together with
                                // the category name from "nodes".
                                AirSync _airsync = new AirSync(device, trackslist, SyncCtrType.Update, nodes.ToString(), true);                              
                                // A download failure reported by the sync ends the request with
                                // "SyncCigError" and releases the wait.
                                AbstractProgress.SyncCigErrorMsgHandler CigErrorMsg = delegate(int errorCode)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "SyncCigError");
                                    // -2 and -1 get specific messages. Any other code sends the
                                    // state with no "msg".
                                    if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                    {
                                        objValue.Add("msg", "Import failed, please make sure your network connection is working.");
                                    }
                                    else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                    {
                                        objValue.Add("msg", "Import failed, please contact us for a solution.");
                                    }
                                    SendData(objValue);
                                    manualResetEvent.Set();

                                };
                                _airsync.SyncCigErrorMsgEvent += CigErrorMsg;
                          
                                // The shared importer is read here only for its pending conversion
                                // and app counts, which are added to the total below.
                                PrepareImport prepareImporter = PrepareImport.getInstence();
                                // Written by the count handler and read by the progress handler.
                                // If a progress event arrives while it is still 0, the division
                                // yields Infinity.
                                int _totalCount = 0;
                                // The total counts transfers plus pending conversions and app
                                // transfers, for example 10 + 2 + 0 = 12. A total of 0 releases
                                // the wait at once, since no further progress will come.
                                AbstractProgress.TransferFileCountHandler TransferFileCount = (transCount) =>
                                {
                                    _totalCount = (int)transCount + prepareImporter.ConvertTracks.Count+prepareImporter.TransApps.Count;
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "TransferFileCount");
                                    objValue.Add("TransCount",_totalCount);
                                    SendData(objValue);
                                    if (_totalCount ==0)
                                    {
                                        manualResetEvent.Set();
                                    }
                                };
                                _airsync.TransferFileCountEvent += TransferFileCount;

                                // Forwards the sync's current phase name under the "Type" key.
                                AbstractProgress.CurrentTransferTypeHandler CurrentTransferType = delegate(String typeName)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "CurrentTransferType");
                                    objValue.Add("Type", typeName.ToString());
                                    SendData(objValue);
                                };
                                _airsync.CurrentTransferTypeEvent += CurrentTransferType;

                                // Shares the "CurrentTransferType" state with the handler above,
                                // but carries a fixed "msg" instead of a "Type" key.
                                AbstractProgress.StartProgressHandler StartProgress = delegate()
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "CurrentTransferType");
                                    objValue.Add("msg", "Transferring Media");
                                    SendData(objValue);
                                };
                                _airsync.StartProgressEvent += StartProgress;

                                // Per-file text formatted by GetMessageText. It does not advance
                                // the percentage counter.
                                AbstractProgress.FileProgressMessageHandler FileProgressMessage = delegate(String messID, Object[] parms)
                                {
                                    string str = GetMessageText(messID, parms);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "FileProgress");
                                    objValue.Add("msg", str);
                                    SendData(objValue);
                                };
                                _airsync.FileProgressMessageEvent += FileProgressMessage;

                                // The first file error releases the wait, so the connection closes
                                // after it, even if other files were still pending.
                                AbstractProgress.FileErrorMessageHandler FileErrorMessage = delegate(String messID, Object[] parms)
                                {
                                    string str = GetMessageText(messID, parms);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("msg", str);
                                    objValue.Add("state", "off");
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                };
                                _airsync.FileErrorMessageEvent += FileErrorMessage;

                                // Per-request counter shared by the closure. Each total-progress
                                // event advances it by one.
                                int _currCount = 0;//current progress file index
                                AbstractProgress.FileTotalProgressMessageHandler FileTotalProgressMessage = delegate(String messID, Object[] parms)
                                {
                                    // Counts total-progress events for this request only. It
                                    // starts at 0 and is never reset.
                                    _currCount++;
                                    // Percentage of files done, rounded to 4 places. For example,
                                    // 3 of 12 gives 25.0.
                                    double percent = Math.Round((double)_currCount / _totalCount * 100, 4);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "FileTotalProgress");
                                    objValue.Add("num", percent);
                                    SendData(objValue);
                                };
                                _airsync.FileTotalProgressMessageEvent += FileTotalProgressMessage;


                                // Reports the name of the file now being transferred.
                                AbstractProgress.ProgressFileNameHandler ProgressFileName = delegate(string fileName)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "ProgressFileName");
                                    objValue.Add("fileName", fileName);
                                    SendData(objValue);
                                };
                                _airsync.ProgressFileNameEvent += ProgressFileName;

                                // The event object is cast with as. Only its Title is sent.
                                AbstractProgress.TrackCreateCompletedHandler TrackCreateCompletedMessage = delegate(Object track)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    // The state string "FrackCreateCompleted" is what the app
                                    // matches on.
                                    objValue.Add("state", "FrackCreateCompleted");
                                    objValue.Add("Title", (track as Track).Title);
                                    SendData(objValue);
                                };
                                _airsync.TrackCreateCompletedEvent += TrackCreateCompletedMessage;

                                // The final handler fills Trackslist before adding Command, Udid
                                // and "ok" to the same reply dictionary.
                                AbstractProgress.FileProgressCompleteHandle FileProgressCompleted = delegate(String messID, Object[] parms)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    // The reply lists the tracks the sync reports as updated.
                                    GetTracksObj(objValue, _airsync.UpdsteTracks);
                                    objValue.Add("Command", "UpdteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    // "ok" is sent before Set, so it leaves before Close runs on
                                    // the waiting thread.
                                    objValue.Add("state", "ok");
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                };
                                _airsync.FileProgressCompleteEvent += FileProgressCompleted;

                                // Transfer starts only if preparation succeeds. Otherwise the wait
                                // below depends on a callback raised during preparation.
                                if (_airsync.PrepareData())
                                {
                                    // StartTransfer is called only after every handler above has
                                    // been attached.
                                    _airsync.StartTransfer();
                                }

                                manualResetEvent.WaitOne();
                                Close();
                            }
                        }
                        #endregion

                        #region 添加歌曲
                        else if (cmdname == "AddTracks")
                        {
                            Thread.Sleep(300);
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);                           
                            // The category from "nodes" is handed to both the importer and the
                            // sync.
                            Nodes nodes = ToNodes(dic["nodes"].ToString());
                            // 0 means plain import. Any other value sends every path into that
                            // playlist.
                            long playlistId = 0;

                            #region 修改参数
                            // The cast needs a boxed long; an int-typed value throws
                            // InvalidCastException. A 0 or absent id means plain import.
                            if (dic.ContainsKey("Playid")) { playlistId = (long)dic["Playid"];}
                            PrepareImport prepareImporter = PrepareImport.getInstence();
                            // The shared importer is re-initialised for this device and category
                            // before paths are queued.
                            prepareImporter.InitPrepareData(device, nodes);
                            // "path" must be a list. When it is missing or has another type, the
                            // indexer, the cast or ToArray throws into SendErr.
                            object[] pathlist = (dic["path"] as List<object>).ToArray();
                            string[] pathlist1 = new string[pathlist.Length];
                            for (int i = 0; i < pathlist.Length; i++)
                            {
                                // Each path item is used through its string form.
                                pathlist1[i] = pathlist[i].ToString();
                            }
                            // With a playlist id, every path goes into that playlist and any
                            // "ArtWorkpath" list is not used.
                            if (playlistId != 0)
                            {
                                // Playlist import takes a map from the playlist id text to file
                                // paths. This branch adds one playlist, for example "42" mapped to
                                // all request paths.
                                Dictionary<string, List<string>> playlists = new Dictionary<string, List<string>>();
                                List<string> strList = pathlist1.ToList();
                                playlists.Add(playlistId.ToString(), strList);
                                prepareImporter.PrepareImportPlaylist(playlists);
                            }
                            else
                            {
                                if (!dic.ContainsKey("ArtWorkpath"))
                                {
                                    // Without artwork paths, the plain overload is used with the
                                    // file paths alone.
                                    prepareImporter.PrepareImportTracks(pathlist1);
                                }
                                else
                                {
                                    // The artwork list is converted to strings the same way as the
                                    // file paths.
                                    object[] artPathlist = (dic["ArtWorkpath"] as List<object>).ToArray();
                                    string[] artPathlist1 = new string[artPathlist.Length];
                                    for (int i = 0; i < artPathlist.Length; i++)
                                    {
                                        artPathlist1[i] = artPathlist[i].ToString();
                                    }
                                    // Artwork paths are passed alongside the file paths.
                                    prepareImporter.PrepareImportTracks(pathlist1, artPathlist1);
                                }
                            }
                            #endregion
                            // The sync takes the importer's prepared tracks as they are at this
                            // point, plus the playlist id (0 for a plain import).
                            AirSync iProgress = new AirSync(device, SyncCtrType.Add, nodes, prepareImporter.PrepareTracks, playlistId);
                            // Download failures end the import with "SyncCigError" and release the
                            // wait, as in UpdteTracks.
                            AbstractProgress.SyncCigErrorMsgHandler CigErrorMsg = delegate(int errorCode)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "SyncCigError");
                                if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                {
                                    objValue.Add("msg", "Import failed, please make sure your network connection is working.");
                                }
                                else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                {
                                    objValue.Add("msg", "Import failed, please contact us for a solution.");
                                }
                                SendData(objValue);
                                manualResetEvent.Set();
                            };
                            iProgress.SyncCigErrorMsgEvent += CigErrorMsg;

                            // Same singleton as prepareImporter; its counts feed the progress
                            // total.
                            PrepareImport instence = PrepareImport.getInstence();
                            // The total used for the percentages. It stays 0 until the count event
                            // arrives.
                            int _totalCount = 0;
                            // A total of 0 means no files, conversions or app transfers are
                            // pending, so the wait is released right after the count reply.
                            iProgress.TransferFileCountEvent += (transCount) =>
                            {
                                _totalCount = (int)transCount + instence.ConvertTracks.Count + instence.TransApps.Count;
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "TransferFileCount");
                                objValue.Add("TransCount", _totalCount);
                                SendData(objValue);
                                if (_totalCount == 0)
                                {
                                    manualResetEvent.Set();
                                }
                            };

                            // Forwards the sync's phase name as "Type".
                            iProgress.CurrentTransferTypeEvent += delegate(String typeName)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "CurrentTransferType");
                                objValue.Add("Type", typeName.ToString());
                                SendData(objValue);
                            };

                            // Start of transfer, sent under the same state as the phase name but
                            // with a fixed "msg".
                            iProgress.StartProgressEvent += delegate()
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "CurrentTransferType");
                                objValue.Add("msg", "Transferring Media");
                                SendData(objValue);
                            };

                            iProgress.FileProgressMessageEvent += delegate(String messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "FileProgress");
                                objValue.Add("msg", str);
                                SendData(objValue);
                            };

                            // Any single file error replies "off" and releases the wait, so the
                            // connection closes after it.
                            iProgress.FileErrorMessageEvent += delegate(String messID, Object[] parms)
                            {
                                string str = GetMessageText(messID, parms);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("msg", str);
                                objValue.Add("state", "off");
                                SendData(objValue);
                                manualResetEvent.Set();
                            };

                            int _currCount = 0;//current progress file index
                            // Each event counts one finished item against _totalCount. For
                            // example, the third event out of 12 sends 25.
                            iProgress.FileTotalProgressMessageEvent += delegate(String messID, Object[] parms)
                            {
                                _currCount++;

                                double percent = Math.Round((double)_currCount / _totalCount * 100, 4);
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "FileTotalProgress");
                                objValue.Add("num", percent);
                                SendData(objValue);
                            };

                            iProgress.ProgressFileNameEvent += delegate(string fileName)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ProgressFileName");
                                objValue.Add("fileName", fileName);
                                SendData(objValue);
                            };

                            // Sends the Title of each track the sync reports as created.
                            iProgress.TrackCreateCompletedEvent += delegate(Object track)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "AddTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "FrackCreateCompleted");
                                objValue.Add("Title", (track as Track).Title);
                                SendData(objValue);
                            };

                            // Can run more than once: after the first round, and again after
                            // converted files are imported through ImportConvertedTracks.
                            iProgress.FileProgressCompleteEvent += delegate(String messID, Object[] parms)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                // The track list is built on every path, even on those that send
                                // no reply.
                                GetTracksObj(objValue, iProgress.AddTracks);
                                // Prepared lists are cleared so the next import on the shared
                                // importer starts empty.
                                prepareImporter.PrepareTracks.Clear();
                                prepareImporter.PreparePlaylists.Clear();

                                // While app transfers are pending, returns without a reply or
                                // releasing the wait.
                                if (instence.TransApps.Count > 0)
                                {
                                    return;
                                }

                                // Conversions run after the transfer. The wait is then released
                                // only by a "off" file error or a zero count, not by conversion
                                // end.
                                if (instence.ConvertTracks.Count > 0)
                                {
                                    //convert
                                    ConvertMediaFiles(false, "AddTracks");
                                    // The converted files (now in PrepareTracks) are imported by the same sync, which comes back here when done.
                                    instence.ConvertTracks.Clear();
                                    iProgress.ImportConvertedTracks(instence.PrepareTracks);
                                }
                                else
                                {
                                    //end
                                    objValue.Add("Command", "AddTracks");
                                    // The final reply is reached only when no app transfers and no
                                    // conversions remain, and it carries Trackslist from the
                                    // sync's AddTracks.
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "ok");
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                }
                            };
                            // startProgress begins the add. All handlers must be attached before
                            // this call.
                            iProgress.startProgress();

                            manualResetEvent.WaitOne();
                            // Closes once a handler has released the wait with "ok", "off",
                            // "SyncCigError" or a zero count.
                            Close();
                        }
                        #endregion

                        #region 删除歌曲
                        else if (cmdname == "DeleteTracks")
                        {
                            Thread.Sleep(300);
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            // Ids arrive comma-separated, for example "4,9". A bad part throws
                            // into SendErr.
                            string[] dbidlist = dic["dbidlist"].ToString().Split(',');                           
                            string[] pathlist = null;
                            // "Pathlist" is optional for most categories but required for voice
                            // memos, where it is indexed in step with the ids.
                            if (dic.ContainsKey("Pathlist"))
                            {
                                pathlist = dic["Pathlist"].ToString().Split(',');
                            }
                            // The category decides between the recording path and the library path
                            // below, and it is passed to DeleteTrack as text.
                            Nodes nodes =ToNodes(dic["nodes"].ToString());
                            List<Track> tracks = new List<Track>();
                            // Voice memos are deleted through the recordings database first, then
                            // passed to DeleteTrack as minimal Memo tracks.
                            if (nodes == Nodes.Category_VoiceMemos)
                            {
                                // Maps each recording id to its path for DeleteRecording. A
                                // repeated id makes Add throw ArgumentException before anything is
                                // deleted.
                                Dictionary<int, string> keyvlaue = new Dictionary<int, string>();
                                for (int i = 0; i < dbidlist.Length; i++)
                                {
                                    // Only DBId and MediaType are filled in for these memo tracks.
                                    tracks.Add(new Track()
                                    {
                                        DBId = long.Parse(dbidlist[i]),
                                        MediaType = MediaType.VoiceMemo
                                    });
                                    // Needs "Pathlist" with at least as many entries as ids, in
                                    // the same order. Ids are parsed as int here, so values above
                                    // int.MaxValue throw.
                                    keyvlaue.Add(int.Parse(dbidlist[i]), pathlist[i]);
                                }
                                // Recordings are removed before DeleteTrack runs, so they stay
                                // removed even if the later step fails.
                                RecordingFile.GetRecordingFile(device).DeleteRecording(device.iPhoneObject, keyvlaue);
                            }
                            else 
                            {
                                // Other categories match the ids against device.Tracks, and every
                                // track with a matching DBId is added.
                                for (int i = 0; i < dbidlist.Length; i++)
                                {
                                    for (int j = 0; j < device.Tracks.Count; j++)
                                    {

                                        if (long.Parse(dbidlist[i]) == device.Tracks[j].DBId)
                                        {
                                            tracks.Add(device.Tracks[j]);
                                        }
                                    }
                                }
                            }
                            // With no tracks the reply is "off" and the connection is left open.
                            if (tracks.Count <= 0)
                            {
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "DeleteTracks");
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "off");
                                SendData(objValue);
                            }
                            else
                            {
                                // DeleteTrack receives the tracks and the category name produced
                                // by nodes.ToString().
                                DeleteTrack procedure = new DeleteTrack(device, tracks, nodes.ToString());
                                // Failure reply "off" with the formatted message, which also
                                // releases the wait.
                                procedure.ProcedureErrorEvent += delegate(string messID, Object[] parms)
                                {
                                    string str = GetMessageText(messID, parms);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "DeleteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "off");
                                    objValue.Add("msg", str);
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                };

                                // Intermediate messages are forwarded without releasing the wait.
                                procedure.ProcedureMessageEvent += delegate(string messID, Object[] parms)
                                {
                                    string str = GetMessageText(messID, parms);
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "DeleteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "ProcedureMessage");
                                    objValue.Add("msg", str);
                                    SendData(objValue);
                                };

                                // A product-limit prompt counts as a failed delete and releases
                                // the wait.
                                procedure.ProductLimitShowEvent += delegate(IPod pod, string shareDialogName)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "DeleteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "off");
                                    objValue.Add("msg", "Delete Track Error.");
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                };

                                // The success reply carries no "msg", unlike the playlist
                                // procedures.
                                procedure.ProcedureCompeleteEvent += delegate(string messID, Object[] parms)
                                {
                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "DeleteTracks");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "ok");
                                    SendData(objValue);
                                    manualResetEvent.Set();
                                };
                                // Handlers are attached before the start, so every event reaches
                                // this request.
                                procedure.StartProcedure();
                                manualResetEvent.WaitOne();
                                Close();
                            }
                        }
                        #endregion

                        #region 拷贝歌曲
                        else if (cmdname == "ExportTracks")
                        {
                            //ExportTracks
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            // The reply keeps three lists in step: pathList holds every local file
                            // written, drmList the subset from purchases paths, and DBId one id
                            // per written file.
                            objValue.Add("Command", "ExportTracks");
                            // Lists are assigned with the indexer, so the error path can still add
                            // Udid and state without a duplicate-key clash.
                            objValue["pathList"] = new List<object>();
                            objValue["drmList"] = new List<object>();
                            objValue["DBId"] = new List<object>();
                            // Used only to pick the encryption model number through GetModleType.
                            Nodes nodes = ToNodes(dic["nodes"].ToString());
                            // Outer keys of "source" become the base names of the output files,
                            // and each value is a dictionary whose first entry describes the file.
                            Dictionary<string, object> dicpath = dic["source"] as Dictionary<string, object>;
                            // Every output file is placed in this folder through CombineInFolder.
                            string destination = dic["destination"].ToString();
                            // The temporary encryption request comes from the app for music sync
                            // to the computer.
                            bool isTempEncrypt = false;//add for music sync to computer.
                            if (dic.ContainsKey("isTempEncrypt"))
                            {
                                // The value must be a boxed bool; any other type throws
                                // InvalidCastException into SendErr.
                                isTempEncrypt = (bool)dic["isTempEncrypt"];
                            }
                            // Progress replies send byteCopy and fileLength as strings.
                            // bytesTransferred is not sent.
                            FileCopyProgressHandler ProgressMessage = delegate(long fileLength, long bytesTransferred, int byteCopy)
                            {
                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                objValue1.Add("Command", "ExportTracks");
                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue1.Add("byteCopy", byteCopy.ToString());
                                objValue1.Add("fileLength", fileLength.ToString());
                                objValue1.Add("state", "FileCopy");
                                SendData(objValue1);
                            };

                            // The same number goes to the encryption check and to the encrypted
                            // copy. Categories without a mapping give 0.
                            int modleType = GetModleType(nodes);
                            // Shared encryption settings, read here for the enabled flag and the
                            // per-model state.
                            DMEncryDataInitializer initEncrypt = DMEncryDataInitializer.getInstence();
                            bool needEncrypt = false;
                            // Encrypted naming applies only if encryption is enabled, the category
                            // is enabled for it, and the app asked for it.
                            if (initEncrypt.isEncrypt && initEncrypt.GetStateWithModel(modleType)
                                && isTempEncrypt)
                            {
                                needEncrypt = true;
                            }
                            // Files are handled in dictionary order. An error during a numbered
                            // copy stops the loop and sends the partial lists.
                            foreach (KeyValuePair<string, object> item in dicpath)
                            {
                                Dictionary<string, object> dictrack = item.Value as Dictionary<string, object>;
                                // The first entry of each source dictionary is taken: its key is
                                // the DBId reported back and its value is the device path. A value
                                // beginning with "purchases" marks the file as DRM.
                                string filetype = dictrack.First().Value.ToString().ToLower();
                                // CombineInFolder throws if the key would place the file outside
                                // the destination folder.
                                string tempdesti = CombineInFolder(destination, item.Key + Path.GetExtension(dictrack.First().Value.ToString()));
                                // Stays as the plain name unless encryption applies, in which case
                                // the encrypted name is tested instead.
                                string filePath = tempdesti;
                                // Encrypted output is checked under the ".velralix" name, so
                                // existence tests match what the encrypted copy produces.
                                if(needEncrypt){
                                    filePath= tempdesti+".velralix";
                                }
                                // An existing file is never overwritten. A clash moves on to a
                                // numbered name instead.
                                if (!File.Exists(filePath))
                                {
                                    string desfile = CombineInFolder(destination, item.Key + Path.GetExtension(dictrack.First().Value.ToString()));
                                    // The progress handler is attached only around each copy, so
                                    // this request's replies cover its own copies.
                                    device.FileSystem.FileCopyProgress += ProgressMessage;
                                    // The copy follows needEncrypt, as the name check above does.
                                    if (needEncrypt)
                                    {
                                        device.FileSystem.CopyFileFromDeviceWithEncrypt(dictrack.First().Value.ToString(), desfile, modleType);
                                    }
                                    else
                                    {
                                        device.FileSystem.CopyFileFromDevice(dictrack.First().Value.ToString(), desfile);
                                    }
                                    device.FileSystem.FileCopyProgress -= ProgressMessage;
                                    (objValue["pathList"] as List<object>).Add(desfile);
                                    // filetype was lowered first, so a path such as
                                    // "Purchases/a.m4a" also counts as DRM.
                                    if (filetype.StartsWith("purchases"))
                                    {
                                        (objValue["drmList"] as List<object>).Add(desfile);
                                    }
                                    (objValue["DBId"] as List<object>).Add(dictrack.FirstOrDefault().Key);
                                }
                                else
                                {
                                    // Finds the first free numbered name: key(0).ext, then
                                    // key(1).ext, and so on, with no upper bound.
                                    for (int i = 0; ; i++)
                                    {
                                        string destinations = CombineInFolder(destination, item.Key + "(" + i + ")" + Path.GetExtension(dictrack.First().Value.ToString()));
                                        string filePaths = destinations;
                                        // When encrypting, the existence test uses the ".velralix"
                                        // name, so a plain file with the same stem does not block
                                        // a numbered name.
                                        if (needEncrypt)
                                        {
                                            filePaths = destinations + ".velralix";
                                        }
                                        if (!File.Exists(filePaths))
                                        {
                                            // The lists are appended before the copy, so in the
                                            // "off" reply a failed file still appears in pathList.
                                            try
                                            {
                                                (objValue["pathList"] as List<object>).Add(destinations);
                                                if (filetype.StartsWith("purchases"))
                                                {
                                                    (objValue["drmList"] as List<object>).Add(destinations);
                                                }
                                                (objValue["DBId"] as List<object>).Add(dictrack.FirstOrDefault().Key);
                                                // Attached just for this copy and removed after it.
                                                device.FileSystem.FileCopyProgress += ProgressMessage;
                                                if (needEncrypt)
                                                {
                                                    device.FileSystem.CopyFileFromDeviceWithEncrypt(dictrack.First().Value.ToString(), destinations, modleType);
                                                }
                                                else
                                                {
                                                    device.FileSystem.CopyFileFromDevice(dictrack.First().Value.ToString(), destinations);
                                                }
                                                device.FileSystem.FileCopyProgress -= ProgressMessage;
                                                break;
                                            }
                                            catch (SystemException ex)
                                            {
                                                // Sends the partial lists with "off" and stops
                                                // processing the remaining files.
                                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                objValue.Add("state", "off");
                                                objValue.Add("msg", ex.Message);
                                                SendData(objValue);
                                                Close();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // Added at the end because the error path adds the same keys; adding
                            // them twice would throw.
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // Udid and state are added only here or in the error path, never both,
                            // because Add throws on a duplicate key.
                            objValue.Add("state", "ok");                       
                            SendData(objValue);
                            // Closed after the final reply, whatever SendData returns.
                            Close();
                        }
                        #endregion

                        #region 拷贝歌曲
                        else if (cmdname == "ExportTracks1")
                        {
                            //ExportTracks
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            // Same flow as ExportTracks, without category or encryption. Name
                            // checks use only the plain file name.
                            objValue.Add("Command", "ExportTracks1");
                            objValue["pathList"] = new List<object>();
                            objValue["drmList"] = new List<object>();
                            objValue["DBId"] = new List<object>();
                            // Same "source" layout as ExportTracks: outer keys name the files, and
                            // each inner first entry gives the DBId and the device path.
                            Dictionary<string, object> dicpath = dic["source"] as Dictionary<string, object>;
                            string path = dic["destination"].ToString();
                            FileCopyProgressHandler ProgressMessage = delegate(long fileLength, long bytesTransferred, int byteCopy)
                            {
                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                objValue1.Add("Command", "ExportTracks1");
                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                objValue1.Add("byteCopy", byteCopy.ToString());
                                objValue1.Add("fileLength", fileLength.ToString());
                                objValue1.Add("state", "FileCopy");
                                SendData(objValue1);
                            };

                            // Files are processed in dictionary order, and an existing file name
                            // is never overwritten.
                            foreach (KeyValuePair<string, object> item in dicpath)
                            {


                                Dictionary<string, object> dictrack = item.Value as Dictionary<string, object>;
                                string filetype = dictrack.First().Value.ToString().ToLower();
                                // CombineInFolder also throws here if the key would leave the
                                // destination folder.
                                if (!File.Exists(CombineInFolder(path, item.Key + Path.GetExtension(dictrack.First().Value.ToString()))))
                                {

                                    string desfile = CombineInFolder(path, item.Key + Path.GetExtension(dictrack.First().Value.ToString()));
                                    device.FileSystem.FileCopyProgress += ProgressMessage;
                                    
                                    device.FileSystem.CopyFileFromDevice(dictrack.First().Value.ToString(), desfile);
                                    device.FileSystem.FileCopyProgress -= ProgressMessage;
                                    (objValue["pathList"] as List<object>).Add(desfile);

                                    if (filetype.StartsWith("purchases"))
                                    {
                                        (objValue["drmList"] as List<object>).Add(desfile);
                                    }
                                    (objValue["DBId"] as List<object>).Add(dictrack.FirstOrDefault().Key);
                                }
                                else
                                {
                                    // Same numbered search as ExportTracks, trying key(0), then
                                    // key(1), and so on until a free name is found.
                                    for (int i = 0; ; i++)
                                    {

                                        if (!File.Exists(CombineInFolder(path, item.Key+ "(" + i + ")" + Path.GetExtension(dictrack.First().Value.ToString()))))
                                        {
                                            // The lists are filled before the copy, so a failed
                                            // file is still listed in the "off" reply.
                                            try
                                            {

                                                (objValue["pathList"] as List<object>).Add(CombineInFolder(path,  item.Key+"("+i+")"+Path.GetExtension(dictrack.First().Value.ToString())));
                                                if (filetype.StartsWith("purchases"))
                                                {
                                                    (objValue["drmList"] as List<object>).Add(CombineInFolder(path,  item.Key + "(" + i + ")" + Path.GetExtension(dictrack.First().Value.ToString())));
                                                }

                                                (objValue["DBId"] as List<object>).Add(dictrack.FirstOrDefault().Key);
                                                device.FileSystem.FileCopyProgress += ProgressMessage;
                                                device.FileSystem.CopyFileFromDevice(dictrack.First().Value.ToString(), CombineInFolder(path, item.Key + "(" + i + ")" + Path.GetExtension(dictrack.First().Value.ToString())));
                                                device.FileSystem.FileCopyProgress -= ProgressMessage;
                                                break;
                                            }
                                            catch (SystemException ex)
                                            {
                                                // The error reply sends the partial lists, "off" and
                                                // the exception message, then returns without
                                                // handling the remaining files.
                                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                objValue.Add("state", "off");
                                                objValue.Add("msg", ex.Message);
                                                SendData(objValue);
                                                Close();
                                                return;
                                            }
                                        }

                                    }

                                }
                            }
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);                            
                            objValue.Add("state", "ok");
                            SendData(objValue);
                            // Closed after the final "ok" reply.
                            Close();
                        }
                        #endregion

                        #region 获取voice memos信息.
                        else if (cmdname == "GetVoiceMemos")
                        {
                            // Voice memos come from the recordings database, not from the track
                            // snapshot used by GetTracks.
                            Dictionary<Object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", "GetVoiceMemos");
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // Gets the recordings accessor for this device. CheckRecordingDB then
                            // tells whether its database can be used.
                            RecordingFile recordfile = RecordingFile.GetRecordingFile(device);
                            // A missing recordings database gives "off" with no memo list.
                            if (!recordfile.CheckRecordingDB())
                            {
                                objValue.Add("state", "off");
                                if (SendData(objValue))
                                {
                                    Close();
                                }
                            }
                            else
                            {
                                // The empty list is placed in the reply first, so the reply
                                // carries the key even when no entries are read.
                                List<object> VoiceMemos = new List<object>();
                                objValue.Add("VoiceMemos", VoiceMemos);
                                // A null result still sends "ok"-less success with an empty
                                // VoiceMemos list.
                                List<RecordingEntry> tlist = recordfile.GetRecordingFile(true);
                                if (tlist != null)
                                {
                                    for (int i = 0; i < tlist.Count; i++)
                                    {
                                        // Each recording is flattened by GetDicRec.
                                        VoiceMemos.Add(GetDicRec(tlist[i]));
                                    }
                                }
                                if (SendData(objValue))
                                {
                                    Close();
                                }
                            }
                        }
                        #endregion
                    }
                }
                catch (SystemException ex)
                {
                    // Failures in any command end up here. The app gets SendErr and the connection
                    // closes, even after partial replies.
                    LogMessager.WriteDebug("RendMessge" + ex.Message);
                    // Only SystemException types reach this handler. Any other exception leaves
                    // RendMessge with the lock released and no reply sent.
                    SendErr(ex.Message);
                    Close();
                }
            }
        }

        #region 获取部分函数

        /// <summary>
        /// 获取录音信息
        /// </summary>
        /// <param name="Entry"></param>
        /// <returns></returns>
        private Dictionary<object, object> GetDicRec(RecordingEntry Entry)
        {
            // Empty string fields are left out. Numeric fields are always sent.
            Dictionary<object, object> objDic = new Dictionary<object, object>();          

            // Empty or null Name is left out. The other text fields follow the same rule.
            if (!string.IsNullOrEmpty(Entry.Name))
            {
                objDic.Add("Name", Entry.Name);
            }
            if (!string.IsNullOrEmpty(Entry.Path))
            {
                objDic.Add("Path", Entry.Path);
            }
            // Pid and Recorded are always sent, whatever their values.
            objDic.Add("Pid", Entry.Pid);
            objDic.Add("Recorded", Entry.Recorded);
            // Size and Time are text values, sent next to the always-present Sizelength and
            // Timelength.
            if (!string.IsNullOrEmpty(Entry.Recordingkey))
            {
                objDic.Add("Recordingkey", Entry.Recordingkey);
            }
            if (!string.IsNullOrEmpty(Entry.Size))
            {
                objDic.Add("Size", Entry.Size);
            }
            objDic.Add("Sizelength", Entry.Sizelength);
            if (!string.IsNullOrEmpty(Entry.Time))
            {
                objDic.Add("Time", Entry.Time);
            }
            objDic.Add("Timelength", Entry.Timelength);
            objDic.Add("Z_PK", Entry.Z_PK);
            return objDic;
        }

        /// <summary>
        /// 功能说明:提取专辑封面
        /// </summary>
        private void SevaFile(List<string> list, string ArtworkPath)
        {
            // Starts at most one copy thread. A call while one runs is ignored, along with its
            // list.
            lock (o)
            {
                // After a run ends, the thread never clears _thread itself, so a new copy can
                // start only after GetPlaylist sets it to null.
                if (_thread == null)
                {
                    // The thread reads list, ArtworkPath and the device field from the caller
                    // while it runs.
                    _thread = new Thread((ar) =>
                    {
                        try
                        {
                            // list.Count is read on every pass, so the loop sees the list's
                            // current length.
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Re-checked per file so clearing _thread (see "GetPlaylist")
                                // stops the loop between copies.
                                if (_thread != null)
                                {
                                    // Each artwork lands in ArtworkPath under its device file
                                    // name, replacing any earlier local file with that name.
                                    string path = Path.Combine(ArtworkPath, Path.GetFileName(list[i]));
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                    // A copy failure jumps to the empty catch and ends the loop.
                                    // Files already copied stay in place.
                                    device.FileSystem.CopyFileFromDevice(list[i], path);
                                }
                                else
                                {
                                    issevafile = false;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    });
                    // A background thread does not keep the process alive at exit.
                    _thread.IsBackground = true;
                    // Started inside lock o, so two callers cannot both see _thread as null and
                    // start two threads.
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// 铃声信息
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public List<Track> ConvertRingtoneDictionaryToTrack(Dictionary<string, object> dict)
        {          
            // Built lazily once and reused, so later calls match against the first snapshot of the
            // library.
            if (trackRepositroy == null)
            {
                // Built from the service's device field, so it reflects the device as it was at
                // first use.
                trackRepositroy = new TrackRepository();
                trackRepositroy.InitDeviceMediaData(device);
            }
            List<Track> tracks = null;
            // If SourceTracks is null, tracks stays null and no DBId lookups happen below.
            if (trackRepositroy.SourceTracks != null)
            {
                // Only library ringtones whose file exists are used to look up DBIds.
                tracks = trackRepositroy.SourceTracks.FindAll(p => p.MediaType == MediaType.Ringtone && p.FileIsExist).ToList();
            }
            // Result list. Only ringtones whose file exists on the device and whose size fits in
            // uint are added.
            List<Track> temptracks = new List<Track>();

            // Indexing throws KeyNotFoundException if the plist has no "Ringtones" key; only a
            // null value is tolerated.
            Dictionary<string, object> ringtonesDic = dict["Ringtones"] == null ? null : (Dictionary<string, object>)dict["Ringtones"];
            if (ringtonesDic != null)
            {
                // Each key is the ringtone's file name on the device and is used to build its path
                // below.
                foreach (string key in ringtonesDic.Keys)
                {
                    // A value that is not a dictionary throws InvalidCastException and aborts the
                    // whole conversion.
                    Dictionary<string, object> attributes = (Dictionary<string, object>)ringtonesDic[key];

                    // A null entry is skipped and adds nothing to the result.
                    if (attributes != null)
                    {
                        Track track = new Track();
                        foreach (KeyValuePair<string, object> item in attributes)
                        {

                            // Keys are compared case-insensitively. Unknown keys are ignored.
                            if (item.Key.ToLower() == "album")
                            {
                                // The text fields use a direct cast, so a non-string value throws
                                // InvalidCastException.
                                track.Album = item.Value != null ? (string)item.Value : "";
                            }
                            else if (item.Key.ToLower() == "artist")
                            {
                                track.Artist = item.Value != null ? (string)item.Value : "";
                            }
                            else if (item.Key.ToLower() == "guid")
                            {
                                track.GUID = item.Value != null ? (string)item.Value : "";
                            }
                            else if (item.Key.ToLower() == "genre")
                            {
                                track.Genre = item.Value != null ? (string)item.Value : "";
                            }
                            else if (item.Key.ToLower() == "name")
                            {
                                track.Title = item.Value != null ? (string)item.Value : "";
                            }
                            else if (item.Key.ToLower() == "pid")
                            {
                                // pid is kept as text through ToString, so numeric plist values
                                // work; DBId parsing below reads it back.
                                track.PersistentID = item.Value != null ? item.Value.ToString() : "";
                            }
                            else if (item.Key.ToLower() == "purchased")
                            {
                                // A non-bool value here throws InvalidCastException.
                                track.IsPurchaseFile = item.Value != null && (bool)item.Value;
                                if (!track.IsPurchaseFile)
                                {
                                    // Plist keys are file names: plain ringtones live in the
                                    // ringtone folder, purchased ones under Purchases.
                                    track.FilePath = "/iTunes_Control/Ringtones/" + key;
                                }
                                else
                                {
                                    track.FilePath = "/Purchases/" + key;
                                }
                            }
                            else if (item.Key.ToLower() == "total time")
                            {
                                // A failed conversion is logged, and the track keeps its default
                                // Length.
                                try
                                {
                                    // Values outside the uint range throw and are logged, leaving
                                    // Length unset.
                                    uint loca = Convert.ToUInt32(item.Value);
                                    track.Length = new IPodTrackLength(loca);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("convert ringtone error:" + ex.ToString());
                                }
                            }

                        }

                        // The purchased flag cannot be read from the plain ringtone plist, so a
                        // missing "Purchased" key means a plain ringtone.
                        if (!attributes.ContainsKey("Purchased"))//这里区分ringtone and purchasedringtone，不能从ringtone的plist的area获取到purcase信息。
                        {
                            track.FilePath = "/iTunes_Control/Ringtones/" + key;
                        }

                        // Matched by containment of the library file path, so the first library
                        // ringtone whose path is a substring wins.
                        Track sourceTrack = tracks != null ? tracks.Find(p => track.FilePath.Contains(p.FilePath)) : null;
                        if (sourceTrack != null)
                        {
                            track.DBId = sourceTrack.DBId;
                        }
                        // Fall back to the persistent id when no library match gave a DBId.
                        // Non-numeric ids leave DBId at 0.
                        if (track.DBId == 0)
                        {
                            try
                            {
                                if (track.PersistentID != string.Empty)
                                { 
                                    track.DBId = long.Parse(track.PersistentID); 
                                }
                            }
                            catch { }
                        }
                        // Every entry is marked Ringtone, whatever the plist contains.
                        track.MediaType = MediaType.Ringtone;

                        // Device separators are normalised to "/" before the existence check.
                        string fileaddress = device.DriveLetter + track.FilePath.Replace("\\", "/");
                        if (device.FileSystem.FileExists(fileaddress))
                        {
                            track.FileIsExist = true;
                            // GetFileLength returns a long, which the conversion below narrows to
                            // uint.
                            long len = device.FileSystem.GetFileLength(fileaddress);
                            try
                            {
                                // Files of 4294967296 bytes or more overflow uint and are left out
                                // of the result.
                                uint size = Convert.ToUInt32(len);
                                track.FileSize = new IPodTrackSize(size);
                                // Added only after the size conversion succeeds.
                                temptracks.Add(track);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("convert ringtone size fail:" + ex.ToString());
                            }
                        }
                        else
                        {
                            // Missing files are marked but not added, so the result holds only
                            // ringtones present on the device.
                            track.FileIsExist = false;
                        }
                    }                   
                }
            }
            // Returns an empty list when the plist has a null "Ringtones" value or no usable
            // entries.
            return temptracks;
        }

        /// <summary>
        /// Get the temp folder path for ringtone plist files.
        /// </summary>
        private string GetTempFilePath()
        {
            // The folder label is the device serial number when a device is set.
            string lableName;
            if (device == null)
            {
                // Without a device, a random folder name (GUID without dashes) is used, so each
                // call gets a different folder.
                lableName = Guid.NewGuid().ToString();
                lableName = lableName.Replace("-", "");
            }
            else
            {
                // SerialNumber names the folder, not SerialNumberForHashing, which the replies use
                // as Udid.
                lableName = device.DeviceInfo.SerialNumber;
            }
            // CommonTools returns the program temp folder for this label, and RingtoneTemp is
            // placed under it.
            string programTempPath = CommonTools.GetProgramTempPath(lableName);
            programTempPath = Path.Combine(programTempPath, "RingtoneTemp");
            if (!Directory.Exists(programTempPath))
            {
                Directory.CreateDirectory(programTempPath);
            }
            return programTempPath;
        }

        /// <summary>
        /// ringtone data
        /// </summary>
        public void CopyRingtonePlistToTempleFolder()
        {
            // Both paths are set before any copy, so GetRingtone always has paths to test
            // afterwards.
            string path = GetTempFilePath();
            ringtonePlistPcPath = Path.Combine(path, "Ringtones.plist");
            purchasedRingtonePlistPcPath = Path.Combine(path, "PurchasedRingtone.plist");
            //copy Ringtones.plist file to temporary to read ringtone information
            try
            {
                // The plain ringtone plist lives in the media control folder, while purchased
                // ringtones have their own plist under Purchases.
                if (device.FileSystem.FileExists("/iTunes_Control/iTunes/Ringtones.plist"))
                {
                    // The old copy is removed first so the copy never appends to or mixes with a
                    // stale file.
                    if (File.Exists(ringtonePlistPcPath))
                    {
                        File.Delete(ringtonePlistPcPath);
                    }
                    // GetTempFilePath already created this folder; the check recreates it if it
                    // has been removed since.
                    if (!Directory.Exists(Path.GetDirectoryName(ringtonePlistPcPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(ringtonePlistPcPath));
                    }
                    device.FileSystem.CopyFileFromDevice("/iTunes_Control/iTunes/Ringtones.plist", ringtonePlistPcPath);
                }

                // Checked after the plain plist, so an IOException during the first copy leaves
                // this one uncopied.
                if (device.FileSystem.FileExists("/Purchases/Ringtones.plist"))
                {
                    if (File.Exists(purchasedRingtonePlistPcPath))
                    {
                        File.Delete(purchasedRingtonePlistPcPath);
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(purchasedRingtonePlistPcPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(purchasedRingtonePlistPcPath));
                    }
                    device.FileSystem.CopyFileFromDevice("/Purchases/Ringtones.plist", purchasedRingtonePlistPcPath);
                }
            }
            catch (IOException ex)
            {
                // Only IOException is caught. A failure on the first plist also skips the
                // purchased one.
                LogMessager.WriteInfo("Copy ringtone plist error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Tries Application.StartupPath, then the AppDomain base directory. Returns "" if both
        /// fail.
        /// </summary>
        public string GetStartupPath()
        {
            string path = "";
            try
            {
                // The Windows Forms startup folder is tried first.
                path = Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    // This fallback is used only when the first value is empty or the first call
                    // threw.
                    path = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            // Returns "" when both lookups fail, and CheckNeedConvert then looks for "ffmpeg"
            // relative to the current directory.
            return path;
        }

        /// <summary>
        /// Conversion is possible only when a file named exactly "ffmpeg" sits beside the program.
        /// </summary>
        private bool CheckNeedConvert()
        {
            //using external executable named ffmpeg to convert media file.
            return System.IO.File.Exists(System.IO.Path.Combine(GetStartupPath(), "ffmpeg"));
        }

        /// <summary>
        /// 转换文件
        /// </summary>
        /// <param name="isRingtone"></param>
        private void ConvertMediaFiles(bool isRingtone,string cmdname)
        {

            // This is the same shared importer that AddTracks filled. Its pending conversions are
            // read here and reset in the finish handler.
            PrepareImport prepareImport = PrepareImport.getInstence();
            if (prepareImport.ConvertTracks != null && prepareImport.ConvertTracks.Count > 0)
            {
                // Assigned only when the converter file is present.
                MediaConverter converter;
                // Without the converter, every pending file is recorded as failed and no
                // TransferComplete is sent.
                if (CheckNeedConvert())
                {
                    // MediaConverter is a shared instance, and ReInit in the finish handler resets
                    // it for the next run.
                    converter = MediaConverter.getInstence();

                    // One conversion description is requested per pending file.
                    for (int i = 0; i < prepareImport.ConvertTracks.Count; i++)
                    {
                        NewTrack track = prepareImport.ConvertTracks[i];
                        // The importer's support flags are passed with each file path.
                        converter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert,
                            prepareImport.SupportAudioConvert, prepareImport.SupportVideo, prepareImport.SupportAudio);
                    }

                    // If no conversion descriptions were queued, the transfer is reported complete
                    // at once.
                    if (converter.ConvertDescrQueue.Length > 0)
                    {
                        //Register encode event.
                        converter.EncodeProgressEvent += (FileName, CurrItemDateTime, CurrItemTotalDateTime, CurrDateTime, TotalDateTime, SingleProgressValue, TotalProgressValue) =>
                        {
                            // For example, "song.mp3" at 40 is sent as "Converting song.mp3 40%".
                            string name = FileName + " " + SingleProgressValue + "%";
                            string msgMediaName = "Converting {0}";
                            
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", cmdname);
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "EncodeProgress");           
                            objValue.Add("msg", string.Format(msgMediaName,name));
                            SendData(objValue);

                        };
                        // The converter's per-file message is forwarded as it is, without
                        // GetMessageText.
                        converter.EncodeProgressMessageEvent += (fileName) =>
                        {
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", cmdname);
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "EncodeProgressMessage");
                            objValue.Add("msg", fileName);
                            SendData(objValue);
                        };
                        // Popup events are formatted and forwarded. errLevel is not sent.
                        converter.EncodePopupEvent += (messID, errLevel, parms) =>
                        {
                            string str = GetMessageText(messID, parms);
                            Dictionary<object, object> objValue = new Dictionary<object, object>();
                            objValue.Add("Command", cmdname);
                            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            objValue.Add("state", "EncodePopupEvent");
                            objValue.Add("msg", str);
                            SendData(objValue);
                        };

                        // Lets this method block until the converter reports that all encodes have
                        // finished.
                        ManualResetEvent encoded = new ManualResetEvent(false);
                        // Runs once every queued conversion is done, whether or not any output
                        // files exist.
                        converter.AllEncodeFinishedEvent += (messID, parms) =>
                        {                           
                            MediaConverter cvter = MediaConverter.getInstence();
                            // When outputs exist, the importer is reset and given the converted
                            // files with their artwork, to be imported next. Either way the result
                            // is sent as TransferComplete.
                            if (cvter.OutputPathList != null && cvter.OutputPathList.Count > 0)
                            {
                                PrepareImport prepare = PrepareImport.getInstence();
                                // OnDispose clears the importer before it is reloaded with the
                                // converted outputs.
                                prepare.OnDispose();
                                // A new dictionary copies the entries, so the later ReInit on the
                                // converter does not clear the importer's artwork map.
                                prepare.ConvertArtwork = new Dictionary<string, string>(cvter.ConvertArtwork);
                                // The outputs become the importer's prepared tracks, which
                                // AddTracks then passes to ImportConvertedTracks.
                                prepare.PrepareImportTracks(cvter.OutputPathList.ToArray());
                                // ReInit runs only after the outputs and the artwork map were
                                // taken over by the importer.
                                cvter.ReInit();
                                TransferComplete(messID, parms, cmdname);
                            }
                            else
                            {
                                // Without outputs, the importer is still cleared, so AddTracks
                                // imports nothing further.
                                PrepareImport.getInstence().OnDispose();                              
                                cvter.ReInit();
                                TransferComplete(messID, parms, cmdname);                             
                            }
                            // Set after TransferComplete, so that reply is sent before
                            // ConvertMediaFiles returns.
                            encoded.Set();
                        };
                        // Converted files go into a "Convert" folder under the device's temp path,
                        // created if missing.
                        string programTempPath =BriviTec.Tool.CommonTools.GetProgramTempPath(device.DeviceInfo.SerialNumber);
                        programTempPath = Path.Combine(programTempPath, "Convert");
                        if (!Directory.Exists(programTempPath))
                        {
                            Directory.CreateDirectory(programTempPath);
                        }
                        try
                        {
                            // Thumbnails left from an earlier run are cleared before converting.
                            converter.CleanConvertThumbnail();
                            // Outputs go to the Convert folder. isRingtone is passed through, and
                            // AddTracks passes false.
                            converter.ConvertMedia(programTempPath, isRingtone);                            
                            // If ConvertMedia throws, this wait is skipped and the catch below
                            // logs the error.
                            encoded.WaitOne();
                        }
                        catch (Exception err)
                        {
                            // Conversion errors are only logged; the app gets no reply for them.
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",err.StackTrace,err.Message), LogMessager.LogMessageType.Error);
                        }
                    }
                    else
                    {
                        TransferComplete("MSG_COM_Transfer_Completed", null,cmdname);
                        return;
                    }
                }
                else
                {
                    foreach (NewTrack item in prepareImport.ConvertTracks)
                    {
                        String temp = Path.GetFileName(item.FilePath);
                        // Only the file name is recorded as failed, not the full path.
                        ResultDataManager.getInstence().AddFailedToCollection(temp);
                    }
                }
            }
            else
            {
                // With nothing to convert, the transfer is reported complete right away.
                TransferComplete("MSG_COM_Transfer_Completed", null, cmdname);
            }
        }
        #endregion

        #region conveter

        /// <summary>
        /// 转换完成
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void TransferComplete(String messID, Object[] parms, string cmdname)
        {
            // Sends "TransferComplete" but does not release any request wait.
            string str = GetMessageText(messID, parms);
            // The reply uses the caller's command name, so the app sees it under the request that
            // started the conversion.
            Dictionary<object, object> objValue = new Dictionary<object, object>();
            objValue.Add("Command", cmdname);
            objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
            // "TransferComplete" is a progress state. The final "ok" or "off" for the request is
            // sent elsewhere.
            objValue.Add("state", "TransferComplete");
            objValue.Add("msg", str);
            SendData(objValue);
        }
        #endregion

        #region MessageText
        /// <summary>
        /// Maps a message id to English text and formats it with parms. Unknown ids are returned
        /// unchanged, for example "X" becomes "X".
        /// </summary>
        public string GetMessageText(String message, params Object[] parms)
        {
            // Writes every id to the console as well.
            Console.WriteLine(message);
            // Built once per service instance on first use, then shared by every later call.
            if (msglist == null)
            {
                msglist = new Dictionary<string, string>();
                msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");
            }
            string str;
            // Formatting applies only when parms is non-null and non-empty. The text must then
            // have matching {n} slots, or string.Format throws.
            if (parms != null && !string.IsNullOrEmpty(message))
            {
                if (message == "MSG_COM_Transfer_Result")
                {
                    // The result id is replaced by another id string, not by display text.
                    str = "MSG_Transfer_Success";
                }
                else
                {
                    try
                    {
                        // A missing id throws KeyNotFoundException, which is caught so that the id
                        // itself is used as the text.
                        str = msglist[message];
                    }
                    catch
                    {
                        str = message;
                    }
                }
                // Falls back to the id if the table entry is empty.
                if (string.IsNullOrEmpty(str))
                {
                    str = message;
                }
                // The id itself can be the format. For example, an unknown "Copied {0}" with parms
                // ["a.mp3"] becomes "Copied a.mp3".
                if (parms.Length > 0)
                {
                    str = string.Format(str, parms);
                }
            }
            else
            {
                // Null or empty ids are returned as they are.
                str = message;
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        // With null parms the text is looked up but never formatted, so any {n}
                        // slots remain literal.
                        str = msglist[message];
                    }
                    catch
                    {
                        str = message;
                    }
                }
            }
            return str;
        }
        #endregion


        /// <summary>
        /// Shared lock guarding _thread across all instances.
        /// </summary>
        public static Object o = new Object();
        /// <summary>
        /// Fills objValue1 with a "Trackslist" built from sourceTracks, using the same fields as
        /// the GetTracks list plus "LocalPath". It writes into the caller's dictionary and returns
        /// nothing. Any exception is swallowed, so a failure midway leaves the entries built so
        /// far, and a null sourceTracks leaves an empty list.
        /// </summary>
        public void GetTracksObj(Dictionary<object, object> objValue1, List<Track> sourceTracks)
        {
            try
            {
                // The indexer replaces any earlier Trackslist instead of throwing on a duplicate
                // key.
                objValue1["Trackslist"] = new List<object>();
                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    Dictionary<object, object> dictrack = new Dictionary<object, object>();
                    // Always true here; the tracks come from a just-finished sync.
                    dictrack.Add("FileIsExist", true);
                    // Optional text fields follow the same rule as in GetTracks: they are added
                    // only when non-empty.
                    if (!string.IsNullOrEmpty(sourceTracks[i].FilePath))
                    {
                        dictrack.Add("FilePath", sourceTracks[i].FilePath);
                    }
                    // Sizes come from FileSize here, not from _NewfileSize as in GetTracks.
                    if (sourceTracks[i].FileSize != null)
                    {
                        dictrack.Add("IPodTrackSize", ToIPodTrackSize(sourceTracks[i].FileSize));
                    }

                    if (!string.IsNullOrEmpty(sourceTracks[i].Album))
                    {
                        dictrack.Add("Album", sourceTracks[i].Album);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].AlbumArtist))
                    {
                        dictrack.Add("AlbumArtist", sourceTracks[i].AlbumArtist);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Artist))
                    {
                        dictrack.Add("Artist", sourceTracks[i].Artist);
                    }
                    // The PC source path is sent as "LocalPath", which the other track lists do
                    // not include.
                    if (!string.IsNullOrEmpty(sourceTracks[i].SrcFilePath))
                    {
                        dictrack.Add("LocalPath", sourceTracks[i].SrcFilePath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].ArtworkPath))
                    {
                        dictrack.Add("ArtworkPath", sourceTracks[i].ArtworkPath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Comment))
                    {
                        dictrack.Add("Comment", sourceTracks[i].Comment);
                    }
                    dictrack.Add("AudioChannels", sourceTracks[i].AudioChannels);
                    dictrack.Add("Bitrate", sourceTracks[i].Bitrate);
                    dictrack.Add("BookmarkTime", sourceTracks[i].BookmarkTime);
                    dictrack.Add("BookSize", sourceTracks[i].BookSize);
                    if (!string.IsNullOrEmpty(sourceTracks[i].Composer))
                    {
                        dictrack.Add("Composer", sourceTracks[i].Composer);
                    }
                    dictrack.Add("DateAdded", sourceTracks[i].DateAdded.DateTime);
                    dictrack.Add("DateLastModified", sourceTracks[i].DateLastModified.DateTime);
                    dictrack.Add("DateLastPlayed", sourceTracks[i].DateLastPlayed.DateTime);
                    // DBId is sent as it is, with no sqlID fallback.
                    dictrack.Add("DBId", sourceTracks[i].DBId);
                    if (!string.IsNullOrEmpty(sourceTracks[i].DescriptionText))
                    {
                        dictrack.Add("DescriptionText", sourceTracks[i].DescriptionText);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].DeviceArtworkPath))
                    {
                        dictrack.Add("DeviceArtworkPath", sourceTracks[i].DeviceArtworkPath);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].FileType))
                    {
                        dictrack.Add("FileType", sourceTracks[i].FileType);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Genre))
                    {
                        dictrack.Add("Genre", sourceTracks[i].Genre);
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].GUID))
                    {
                        dictrack.Add("GUID", sourceTracks[i].GUID);
                    }
                    dictrack.Add("IsDirty", sourceTracks[i].IsDirty);
                    dictrack.Add("MediaTypeName", sourceTracks[i].MediaType.ToString());
                    dictrack.Add("SampleRate", sourceTracks[i].SampleRate.ToString());
                    // PlayCount is sent as a string, matching the other track lists.
                    dictrack.Add("PlayCount", sourceTracks[i].PlayCount.ToString());
                    if (!string.IsNullOrEmpty(sourceTracks[i].Title))
                    {
                        dictrack.Add("Title", sourceTracks[i].Title);
                    }
                    if (sourceTracks[i].Length != null)
                    {
                        dictrack.Add("Length", sourceTracks[i].Length.ToString());
                    }
                    dictrack.Add("TotalDiscCount", sourceTracks[i].TotalDiscCount.ToString());
                    dictrack.Add("TrackNumber", sourceTracks[i].TrackNumber);
                    dictrack.Add("Year", sourceTracks[i].Year);

                    (objValue1["Trackslist"] as List<object>).Add(dictrack);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Joins ids with commas, for example [5, 9] gives "5,9" and an empty list gives "".
        /// </summary>
        private string GetPlaylistId(List<long> list)
        {
            // A null list throws NullReferenceException at Count, and the caller's handler sees
            // it.
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                // No comma goes before the first id, so [5] gives "5".
                if (i == 0)
                {

                    stb.Append(list[i].ToString());
                }
                else
                {
                    stb.Append("," + list[i].ToString());
                }
            }
            // Returns "" for an empty list.
            return stb.ToString();
        }

        /// <summary>
        /// Maps the app's category names to Nodes. An unknown name falls through to Calendar.
        /// </summary>
        private Nodes ToNodes(string s)
        {
            // The comparison is exact and case-sensitive, so "category_music" falls through to
            // Calendar.
            if (s == "Category_Playlist")
            {
                return Nodes.Category_Playlist;
            }
            else if (s == "Category_AllMedia")
            {
                return Nodes.Category_AllMedia;
            }
            else if (s == "Category_iBooks")
            {
                return Nodes.Category_iBooks;
            }
            else if (s == "Category_Movies")
            {
                return Nodes.Category_Movies;
            }
            else if (s == "Category_Music")
            {
                return Nodes.Category_Music;
            }
            else if (s == "Category_MusicVideo")
            {
                return Nodes.Category_MusicVideo;
            }
            else if (s == "Category_HomeVideo")
            {
                return Nodes.Category_HomeVideo;
            }
            else if (s == "Category_PodCasts")
            {
                return Nodes.Category_PodCasts;
            }
            else if (s == "Category_Ringtone")
            {
                return Nodes.Category_Ringtone;
            }
            else if (s == "Category_TVShow")
            {
                return Nodes.Category_TVShow;
            }
            else if (s == "Category_VoiceMemos")
            {
                return Nodes.Category_VoiceMemos;
            }
            else if (s == "Category_Audiobook")
            {
                return Nodes.Category_Audiobook;
            }
            else if (s == "Category_FileSystem")
            {
                return Nodes.Category_FileSystem;
            }
            else if (s == "Category_Applications")
            {
                return Nodes.Category_Applications;
            }
            else if (s == "Category_iTunesLib")
            {
                return Nodes.Category_iTunesLib;
            }
            else if (s == "Category_iTunesU")
            {
                return Nodes.Category_iTunesU;
            }
            else if (s == "Category_Storage")
            {
                return Nodes.Category_Storage;
            }
            else if (s == "Category_Photos")
            {
                return Nodes.Category_Photos;
            }
            else if (s == "Category_Bookmark")
            {
                return Nodes.Category_Bookmark;
            }
            else if (s == "Category_Note")
            {
                return Nodes.Category_Note;
            }
            else if (s == "Category_Contact")
            {
                return Nodes.Category_Contact;
            }
            else if (s == "Category_Calendar")
            {
                return Nodes.Category_Calendar;
            }
            // Any unmatched name, null included, returns Calendar.
            return Nodes.Category_Calendar;
        }

        /// <summary>
        /// Sends the size fields as a plain dictionary. Null gives null.
        /// </summary>
        private object ToIPodTrackSize(IPodTrackSize size)
        {
            if (size != null)
            {
                // The keys match the size object's property names one for one.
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
        /// Categories not listed here give 0.
        /// </summary>
        private int GetModleType(Nodes node)
        {
            // The default 0 covers every category not listed, for example Category_MusicVideo.
            int result = 0;
            if (node == Nodes.Category_Movies)
            {
                result = 2;
            }
            else if (node == Nodes.Category_Music)
            {
                result = 1;
            }
            else if (node == Nodes.Category_PodCasts)
            {
                result = 5;
            }
            else if (node == Nodes.Category_iTunesU)
            {
                result = 6;
            }
            else if (node == Nodes.Category_Ringtone)
            {
                result = 9;
            }
            else if(node==Nodes.Category_Audiobook)
            {
                result = 8;
            }
            // The caller passes this number to both the encryption check and the encrypted copy.
            return result;
        }

        /// <summary>
        /// Joins folder and file name, and refuses names that resolve outside the folder. For
        /// example, folder "C:\out" with "..\a.mp3" resolves to "C:\a.mp3" and throws.
        /// </summary>
        private static string CombineInFolder(string folder, string fileName)
        {
            // The path is combined before the check, so the returned value keeps the caller's form
            // and is not the resolved full path.
            string combined = Path.Combine(folder, fileName);
            // A separator is appended so "C:\out2\a" does not pass as inside "C:\out". An empty
            // folder means the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments and a rooted fileName, so the check compares real
            // locations.
            string full = Path.GetFullPath(combined);
            // The comparison ignores case, matching Windows paths.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Export file name leaves the destination folder: " + fileName);
            }
            // The unresolved combined path is returned. It resolves to the location that was just
            // checked.
            return combined;
        }
       


    }
}
