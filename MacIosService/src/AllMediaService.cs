/*
 * Handles one "AllMedia" request for a connected device. It reads a dictionary message and applies
 * the playlist and track edits straight to the device's libraries. It then gathers the files to
 * import and the tracks to delete, runs one AirSync transfer, and blocks until that transfer
 * reports completion or an error. Progress, file names, errors and the final track list go back to
 * the requester as dictionaries tagged with Command, Udid and state. The PrepareImport object from
 * getInstence carries the prepared tracks from message parsing into the transfer, and the
 * completion handler clears its prepared tracks and playlists.
 */
using System;
using System.Collections.Generic;
using VelraLix.Transfer.PrepareData;
using LormeMex;
using LormeMex.CommonEnum;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Parsers.Photo;
using LormeMex.Transfer.MediaTrans;
using System.Threading;
using Timer = System.Threading.Timer;

using SysLog = BriviTec.SysLog;
using System.Runtime.CompilerServices;
using LormeMex.Parsers.iTunesCDB.Sync;

namespace MacIosService
{
    /// <summary>
    /// Serves the AllMedia command. The only state it keeps between calls is the lazily built
    /// message-text table. Everything else in a request lives in locals of RendMessge, in the
    /// closures it registers on the AirSync object, or in the objects returned by
    /// PrepareImport.getInstence and PhotoOperateInfo.getInstence.
    /// </summary>
    public class AllMediaService : ServiceBase
    {
        /// <summary>
        /// Cache from message key to English display text. It stays null until the first
        /// GetMessageText call fills it, and the same table is reused on later calls.
        /// </summary>
        Dictionary<string, string> msglist;
        /// <summary>
        /// 构造函数
        /// </summary>
        public AllMediaService()
        {
        }

        /// <summary>
        /// Maps a media-type name from the message to a MediaType by comparing it with each
        /// case-sensitive name in turn. Because every if is checked and none returns early, the
        /// last match wins, and any string that matches no branch keeps the VoiceMemo default.
        /// </summary>
        MediaType ToMediaType(string s)
        {
            // Default result for unmatched input, so an unknown or misspelt MediaTypeName silently
            // becomes VoiceMemo instead of raising an error.
            MediaType ret = MediaType.VoiceMemo;
            if (s == " App")
                ret = MediaType.App;
            if (s == "Audio")
                ret = MediaType.Audio;
            if (s == "AudioAndVideo")
                ret = MediaType.AudioAndVideo;
            if (s == "Audiobook")
                ret = MediaType.Audiobook;
            if (s == "Books")
                ret = MediaType.Books;
            if (s == "HomeVideo")
                ret = MediaType.HomeVideo;
            if (s == "iTunesU")
                ret = MediaType.iTunesU;
            if (s == "iTunesUGroup")
                ret = MediaType.iTunesUGroup;
            if (s == "iTunesUVideo")
                ret = MediaType.iTunesUVideo;
            if (s == "MusicVideo")
                ret = MediaType.MusicVideo;
            if (s == "PDFBooks")
                ret = MediaType.PDFBooks;
            if (s == "Photo")
                ret = MediaType.Photo;
            if (s == "Podcast")
                ret = MediaType.Podcast;
            if (s == "Ringtone")
                ret = MediaType.Ringtone;
            if (s == "TVAndMusic")
                ret = MediaType.TVAndMusic;
            if (s == "TVShow")
                ret = MediaType.TVShow;
            if (s == "Video")
                ret = MediaType.Video;
            if (s == "VideoPodcast")
                ret = MediaType.VideoPodcast;
            if (s == "VoiceMemo")
                ret = MediaType.VoiceMemo;
            return ret;
        }
        /// <summary>
        /// Maps a node name from the message to a Nodes value in the same way as ToMediaType:
        /// case-sensitive exact comparisons, none of which return early. For example
        /// "Category_Music" gives Category_Music, while "category_music" or an empty string falls
        /// through to the default.
        /// </summary>
        Nodes ToNodes(string s)
        {
            // Unmatched names fall back to Category_Calendar. An unrecognised node therefore
            // reaches the later branches as Calendar, which takes the plain-path import and the
            // comma-separated delete branch.
            Nodes ret = Nodes.Category_Calendar;
            if (s == "Category_Playlist")
                ret = Nodes.Category_Playlist;
            if (s == "Category_AllMedia")
                ret = Nodes.Category_AllMedia;
            if (s == "Category_iBooks")
                ret = Nodes.Category_iBooks;
            if (s == "Category_Movies")
                ret = Nodes.Category_Movies;
            if (s == "Category_Music")
                ret = Nodes.Category_Music;
            if (s == "Category_MusicVideo")
                ret = Nodes.Category_MusicVideo;
            if (s == "Category_HomeVideo")
                ret = Nodes.Category_HomeVideo;
            if (s == "Category_PodCasts")
                ret = Nodes.Category_PodCasts;
            if (s == "Category_Ringtone")
                ret = Nodes.Category_Ringtone;
            if (s == "Category_TVShow")
                ret = Nodes.Category_TVShow;
            if (s == "Category_VoiceMemos")
                ret = Nodes.Category_VoiceMemos;
            if (s == "Category_Audiobook")
                ret = Nodes.Category_Audiobook;
            if (s == "Category_FileSystem")
                ret = Nodes.Category_FileSystem;
            if (s == "Category_Applications")
                ret = Nodes.Category_Applications;
            if (s == "Category_iTunesLib")
                ret = Nodes.Category_iTunesLib;
            if (s == "Category_iTunesU")
                ret = Nodes.Category_iTunesU;
            if (s == "Category_Storage")
                ret = Nodes.Category_Storage;
            if (s == "Category_Photos")
                ret = Nodes.Category_Photos;
            if (s == "Category_Bookmark")
                ret = Nodes.Category_Bookmark;
            if (s == "Category_Note")
                ret = Nodes.Category_Note;
            if (s == "Category_Contact")
                ret = Nodes.Category_Contact;
            if (s == "Category_Calendar")
                ret = Nodes.Category_Calendar;
            return ret;
        }
        /// <summary>
        /// 接收消息
        /// </summary>
        public override void RendMessge()
        {
            // Serialises requests on this instance. The whole request runs inside the lock,
            // including the final WaitOne on the transfer, so a second message on the same
            // instance waits until the first transfer signals its handle.
            lock(this)
            {
                try
                {
                    // Any payload that is not a string-keyed dictionary becomes null, is logged as
                    // empty, and is ignored without a reply.
                    Dictionary<string, object> reMessges = Receive() as Dictionary<string, object>;
                    SysLog.LogMessager.WriteInfo("AllMedia :" + (reMessges == null ? "空" : "非空"));
                    if (reMessges != null && HastCommand(reMessges))
                    {
                        // Only the AllMedia command is acted on. Other command names are logged
                        // and then dropped without any reply.
                        string cmdName = reMessges["Command"].ToString();
                        SysLog.LogMessager.WriteInfo("cmd :" + cmdName);
                        if (cmdName == "AllMedia")
                        {
                            #region 导入开始
                            AirSync newAirSync;
                            List<string> paths = new List<string>();
                            // Holds the import preparation state for the node. Its PrepareTracks,
                            // ConvertTracks and TransApps lists are read later by the transfer and
                            // by the progress handlers.
                            PrepareImport prepareImport = PrepareImport.getInstence();
                            /// <summary>
                            /// 节点
                            /// </summary>
                            Nodes nodes = ToNodes(reMessges["nodes"].ToString());
                            // Must run before any PrepareImportTracks call on this object so that
                            // tracks are prepared for the requested node.
                            prepareImport.InitPrepareData(device, nodes);
                            // Starts unsignalled. The error, completion and SyncCig-error handlers
                            // below set it, and the WaitOne at the end of the request releases
                            // only after one of them does.
                            ManualResetEvent handel = new ManualResetEvent(false);

                            /*更新列表数据*/
                            #region 更新plist即新建服务列表
                            Dictionary<string, object> playListDic = null;
                            // Each key of AddUpdatePlaylist names a playlist, either by numeric id
                            // or by a new name, and each value lists track entries. Here only the
                            // entries that do not parse to a nonzero long are collected, as file
                            // paths to import. For example, ["42", "D:\\a.mp3"] keeps only
                            // "D:\\a.mp3". Creating the playlists and linking their tracks is
                            // deferred until after PrepareData.
                            if (reMessges.ContainsKey("AddUpdatePlaylist"))
                            {
                                playListDic = reMessges["AddUpdatePlaylist"] as Dictionary<string, object>;
                                foreach (var item in playListDic)
                                {
                                    List<object> trackIdList = item.Value as List<object>;
                                    if (trackIdList != null)
                                    {
                                        foreach (var trackid in trackIdList)
                                        {
                                            long id = 0;
                                            long.TryParse(trackid.ToString(), out id);
                                            // TryParse leaves id at 0 for any non-numeric text, so
                                            // every path string passes the first test, and the
                                            // FindAll check keeps a path that appears under
                                            // several playlists to one entry.
                                            if (id == 0 && paths.FindAll(ar => ar == trackid.ToString()).Count <= 0)
                                                paths.Add(trackid.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion 新建plist

                            #region 删除播放列表
                            // DeletePlayIdlist is one comma-separated string of playlist ids.
                            // long.Parse throws on an empty or non-numeric segment, and the outer
                            // catch turns that into an error reply. Ids with no matching playlist
                            // are skipped.
                            if (reMessges.ContainsKey("DeletePlayIdlist"))
                            {
                                var playids = reMessges["DeletePlayIdlist"].ToString().Split(',');
                                foreach (var playid in playids)
                                {
                                    var playist = device.Playlists.GetPlaylistById(long.Parse(playid));
                                    if (playist != null)
                                    {
                                        device.Playlists.Remove(playist, false);
                                    }
                                }
                            }
                            #endregion 删除播放列表

                            #region 删除列表中曲目
                            // Maps a playlist id to a list of track DBIds to take out of that
                            // playlist. Unknown playlists and unknown tracks are skipped. Each
                            // value is read as a list of objects.
                            if (reMessges.ContainsKey("RemoveTrackToPlaylist"))
                            {
                                var RemoveTrackToPlaylist = reMessges["RemoveTrackToPlaylist"] as Dictionary<string, object>;
                                foreach (var playitem in RemoveTrackToPlaylist)
                                {
                                    Playlist playlist = device.Playlists.GetPlaylistById(long.Parse(playitem.Key.ToString()));
                                    if (playlist != null)
                                    {
                                        var trackIds = playitem.Value as List<object>;
                                        for (int i = 0; i < trackIds.Count; i++)
                                        {
                                            Track track = device.Tracks.FindByDBId(long.Parse(trackIds[i].ToString()));
                                            if (track != null)
                                                playlist.RemoveTrack(track);
                                        }
                                    }
                                }
                            }
                            #endregion 删除列表中曲目

                            #region 添加曲目到列表
                            // Same shape as RemoveTrackToPlaylist, but adds each found track to
                            // the playlist. Because removals run first, a track named in both
                            // messages ends up in the playlist.
                            if (reMessges.ContainsKey("AddTrackToPlaylist"))
                            {
                                var AddTrackToPlaylist = reMessges["AddTrackToPlaylist"] as Dictionary<string, object>;
                                foreach (var playitem in AddTrackToPlaylist)
                                {
                                    Playlist playlist = device.Playlists.GetPlaylistById(long.Parse(playitem.Key.ToString()));
                                    if (playlist != null)
                                    {
                                        var trackIds = playitem.Value as List<object>;
                                        for (int i = 0; i < trackIds.Count; i++)
                                        {
                                            Track track = device.Tracks.FindByDBId(long.Parse(trackIds[i].ToString()));
                                            if (track != null)
                                                playlist.AddTrack(track);
                                        }
                                    }
                                }
                            }
                            #endregion 添加曲目到列表

                            #region 更新列表名称
                            List<Track> updteTracks = null;
                            // Maps a playlist id to its new name. The value's ToString becomes the
                            // name, and missing playlists are skipped.
                            if (reMessges.ContainsKey("UpdatePlaylist"))
                            {
                                var playlists = reMessges["UpdatePlaylist"] as Dictionary<string, object>;
                                foreach (var item in playlists)
                                {
                                    Playlist playlist = device.Playlists.GetPlaylistById(long.Parse(item.Key.ToString()));
                                    if (playlist != null)
                                    {
                                        playlist.Name = item.Value.ToString();
                                    }
                                }
                            }

                            #endregion 更新列表名称

                            #region 更新歌曲信息
                            updteTracks = new List<Track>();

                            // Maps a track DBId to a dictionary of changed fields, and only the
                            // keys present are written. Each track found is marked IsUpdate and
                            // collected in updteTracks. Those tracks are appended to the
                            // transfer's AddTracks just before NewstartProgress, so the edits
                            // travel with the same transfer.
                            if (reMessges.ContainsKey("UpdteTracks"))
                            {
                                var traks = reMessges["UpdteTracks"] as Dictionary<string, object>;
                                foreach (var item in traks)
                                {
                                    Track track = device.Tracks.FindByDBId(long.Parse(item.Key.ToString()));
                                    if (track != null)
                                    {
                                        var obj = item.Value as Dictionary<string, object>;
                                        // The flag is set as soon as the track is found, before
                                        // any field is applied, so a track with an empty change
                                        // dictionary is still sent as updated.
                                        track.IsUpdate = true;
                                        if (obj.ContainsKey("Year"))
                                        {
                                            // Year must be numeric text that fits a uint. Any
                                            // other text throws and aborts the whole request
                                            // through the outer catch.
                                            var year = uint.Parse(obj["Year"].ToString());
                                            track.Year = year;
                                        }
                                        if (obj.ContainsKey("Title"))
                                        {
                                            var title = obj["Title"].ToString();
                                            track.Title = title;
                                        }
                                        if (obj.ContainsKey("Album"))
                                        {
                                            var album = obj["Album"].ToString();
                                            track.Album = album;
                                        }
                                        if (obj.ContainsKey("Artist"))
                                        {
                                            var artist = obj["Artist"].ToString();
                                            track.Artist = artist;
                                        }
                                        if (obj.ContainsKey("Composer"))
                                        {
                                            var composer = obj["Composer"].ToString();
                                            track.Composer = composer;
                                        }
                                        if (obj.ContainsKey("Comment"))
                                        {
                                            var comment = obj["Comment"].ToString();
                                            track.Comment = comment;
                                        }
                                        if (obj.ContainsKey("AlbumArtist"))
                                        {
                                            var albumartist = obj["AlbumArtist"].ToString();
                                            track.AlbumArtist = albumartist;
                                        }
                                        updteTracks.Add(track);
                                    }
                                }
                            }
                            #endregion 更新歌曲信息
                            #endregion 更新列表数据

                            #region 添加文件
                            // AddTracks lists the new files to bring onto the device. Its element
                            // shape depends on the node: dictionaries for Movies, iBooks and
                            // Audiobook, plain path strings for every other node.
                            if (reMessges.ContainsKey("AddTracks"))
                            {
                                var troksInfo = reMessges["AddTracks"] as List<object>;
                                // These three nodes need artwork and a media type per file, so
                                // they are prepared here in one call. Every other node is prepared
                                // later with paths only.
                                if (nodes == Nodes.Category_Movies ||
                                    nodes == Nodes.Category_iBooks ||
                                    nodes == Nodes.Category_Audiobook)
                                {
                                    List<MediaType> vts = new List<MediaType>();
                                    List<string> artworkPath = new List<string>();
                                    foreach (var item in troksInfo)
                                    {
                                        Dictionary<string, object> obj = item as Dictionary<string, object>;
                                        // LocalPath, ArtworkPath and MediaTypeName are read by
                                        // indexer, so all three keys must be present or the
                                        // request fails. The artwork and media-type lists are
                                        // filled in step with each other for every element.
                                        paths.Add(obj["LocalPath"].ToString());
                                        SysLog.LogMessager.WriteInfo(obj["LocalPath"].ToString());
                                        artworkPath.Add(obj["ArtworkPath"].ToString());
                                        vts.Add(ToMediaType(obj["MediaTypeName"].ToString()));
                                    }
                                    // Passes paths together with the artwork list and the
                                    // media-type list. paths may already hold entries collected
                                    // from AddUpdatePlaylist before these file entries.
                                    prepareImport.PrepareImportTracks(paths.ToArray(), artworkPath.ToArray(), vts);
                                }
                                else
                                {
                                    // Plain path strings are added only when non-empty and not
                                    // already collected, so a file named both in a playlist and in
                                    // AddTracks is imported once.
                                    foreach (var item in troksInfo)
                                    {
                                        if (!string.IsNullOrEmpty(item.ToString()) && paths.FindAll(ar => ar == item.ToString()).Count <= 0)
                                        {
                                            SysLog.LogMessager.WriteInfo(item.ToString());
                                            paths.Add(item.ToString());
                                        }
                                    }
                                }
                            }

                            #endregion 添加文件

                            #region 删除文件
                            //1.获取服务端发过来的文件,确定要删除的文件对象
                            List<Track> deltracks = new List<Track>();
                            // Deletes for every node except iBooks and Ringtone. DeleteTracks is
                            // then a comma-separated string of DBIds, for example "12,,57", where
                            // the empty middle segment is skipped.
                            if (nodes != Nodes.Category_iBooks && nodes != Nodes.Category_Ringtone)
                            {
                                if (reMessges.ContainsKey("DeleteTracks"))
                                {
                                    var delTracksIds = reMessges["DeleteTracks"].ToString().Split(',');
                                    foreach (var delTrackid in delTracksIds)
                                    {
                                        if (!String.IsNullOrEmpty(delTrackid))
                                        {
                                            Track track = device.Tracks.FindByDBId(long.Parse(delTrackid));
                                            if (track != null)
                                            {
                                                deltracks.Add(track);
                                                // The track leaves the device library at once, and
                                                // the same object is kept in deltracks so that the
                                                // AirSync built later receives it as a deleted
                                                // track.
                                                device.Tracks.Remove(track);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (nodes == Nodes.Category_Ringtone)
                            {
                                if (reMessges.ContainsKey("DeleteTracks"))
                                {
                                    // For ringtones DeleteTracks is a list of dictionaries, each
                                    // describing one ringtone by DBId and optional tag fields.
                                    var trackInfolist = reMessges["DeleteTracks"] as List<object>;
                                    foreach (var item in trackInfolist)
                                    {
                                        Dictionary<string, object> oj = item as Dictionary<string, object>;
                                        // A null DBId becomes an empty string, and TryParse then
                                        // yields 0. The key itself must exist, because the indexer
                                        // throws on a missing key.
                                        string dbidStr = oj["DBId"] == null ? "" : oj["DBId"].ToString();
                                        // Placeholder used only when no library track has this
                                        // DBId. It records the message's description of the
                                        // ringtone so that deltracks still has an entry for it.
                                        Track nTrack = new Track();
                                        long id = 0;
                                        long.TryParse(dbidStr, out id);
                                        nTrack.DBId = id;
                                        Track track = device.Tracks.FindByDBId(id);
                                        // A known track is removed from the library just as in the
                                        // DBId-string branch, and the placeholder is discarded.
                                        if (track != null)
                                        {
                                            deltracks.Add(track);
                                            device.Tracks.Remove(track);
                                        }
                                        else
                                        {
                                            // Each tag is copied only when its key is present, and
                                            // a null value is stored as an empty string rather
                                            // than left unset.
                                            if (oj.ContainsKey("Album"))
                                            {
                                                nTrack.Album = oj["Album"] == null ? "" : oj["Album"].ToString();
                                            }
                                            if (oj.ContainsKey("Artist"))
                                            {
                                                nTrack.Artist = oj["Artist"] == null ? "" : oj["Artist"].ToString();
                                            }
                                            if (oj.ContainsKey("Genre"))
                                            {
                                                nTrack.Genre = oj["Genre"] == null ? "" : oj["Genre"].ToString();
                                            }
                                            if (oj.ContainsKey("Title"))
                                            {
                                                nTrack.Title = oj["Title"] == null ? "" : oj["Title"].ToString();
                                            }

                                            if (oj.ContainsKey("IsPurchaseFile"))
                                            {
                                                nTrack.IsPurchaseFile = oj["IsPurchaseFile"] == null ? false : bool.Parse(oj["IsPurchaseFile"].ToString());
                                            }

                                            if (oj.ContainsKey("FilePath"))
                                            {
                                                // The media type and the existence flag are set only
                                                // when FilePath is supplied. Without that key the
                                                // placeholder keeps its default media type and
                                                // existence flag.
                                                nTrack.MediaType = MediaType.Ringtone;
                                                nTrack.FilePath = oj["FilePath"] == null ? "" : oj["FilePath"].ToString();
                                                // FileIsExist records whether the path given in the
                                                // message is still present on the device at the time
                                                // of the request.
                                                if (!device.FileSystem.FileExists(nTrack.FilePath))
                                                {
                                                    nTrack.FileIsExist = false;
                                                }
                                                else
                                                {
                                                    nTrack.FileIsExist = true;
                                                }
                                            }
                                            nTrack.IsVideo = false;
                                            // BookSize is read by indexer, so every entry must
                                            // carry it, even for ringtones. A null value gives 0,
                                            // and any other value must be numeric text.
                                            nTrack.BookSize = oj["BookSize"] == null ? 0 : long.Parse(oj["BookSize"].ToString());
                                            // Unmatched ringtones are still added to deltracks,
                                            // carrying the identifying fields from the message.
                                            deltracks.Add(nTrack);
                                        }
                                    }
                                }
                            }
                            else if (reMessges.ContainsKey("DeleteTracks"))
                            {
                                // Only iBooks reaches this branch, because the first branch covers
                                // every node except iBooks and Ringtone and the second covers
                                // Ringtone. Each element describes a book by PersistentID plus
                                // optional tags.
                                var trackInfolist = reMessges["DeleteTracks"] as List<object>;
                                foreach (var item in trackInfolist)
                                {
                                    Dictionary<string, object> oj = item as Dictionary<string, object>;
                                    string filePath = "";
                                    // The PersistentID doubles as the DBId lookup key here. A null
                                    // value becomes "", which parses to 0.
                                    string PersistentID = oj["PersistentID"] == null ? "" : oj["PersistentID"].ToString();
                                    Track nTrack = new Track() { PersistentID = PersistentID };
                                    long id = 0;
                                    long.TryParse(PersistentID, out id);
                                    nTrack.DBId = id;
                                    Track track = device.Tracks.FindByDBId(id);
                                    // A zero id is never treated as a library match, even if the
                                    // library returns a track for DBId 0, so books without a
                                    // usable id always take the placeholder path.
                                    if (track != null && id != 0)
                                    {
                                        deltracks.Add(track);
                                        device.Tracks.Remove(track);
                                        // A matched book also loses its cover thumbnail file on
                                        // the device, looked up by the track's PersistentID or,
                                        // failing that, its DBId.
                                        RemoveKPDFArtworkImage(track);
                                    }
                                    else
                                    {
                                        if (oj.ContainsKey("Album"))
                                        {
                                            nTrack.Album = oj["Album"] == null ? "" : oj["Album"].ToString();
                                        }
                                        if (oj.ContainsKey("Artist"))
                                        {
                                            nTrack.Artist = oj["Artist"] == null ? "" : oj["Artist"].ToString();
                                        }
                                        if (oj.ContainsKey("Genre"))
                                        {
                                            nTrack.Genre = oj["Genre"] == null ? "" : oj["Genre"].ToString();
                                        }
                                        if (oj.ContainsKey("Title"))
                                        {
                                            nTrack.Title = oj["Title"] == null ? "" : oj["Title"].ToString();
                                        }

                                        if (oj.ContainsKey("IsPurchaseFile"))
                                        {
                                            nTrack.IsPurchaseFile = oj["IsPurchaseFile"] == null ? false : bool.Parse(oj["IsPurchaseFile"].ToString());
                                        }

                                        if (oj.ContainsKey("FilePath"))
                                        {
                                            // The purchase flag read just above decides which
                                            // device folder the relative path is rebased into.
                                            bool IsPurchaseFile = nTrack.IsPurchaseFile;
                                            filePath = oj["FilePath"] == null ? "" : oj["FilePath"].ToString();

                                            if (IsPurchaseFile == true)
                                            {
                                                // Turns a backslash-relative path into a device
                                                // path. For example "Books\\Purchases\\a.epub"
                                                // becomes "/Books/Purchases/a.epub", and in the
                                                // non-purchase case "Books\\b.pdf" becomes
                                                // "/Books/b.pdf". Only the leading folder separators
                                                // are rewritten.
                                                filePath = "/Books/Purchases/" + filePath.Replace("Books\\Purchases\\", "");
                                                nTrack.IsPurchaseFile = IsPurchaseFile;
                                            }
                                            else
                                                filePath = "/Books/" + filePath.Replace("Books\\", "");
                                        }
                                        // The extension picks the media type and how existence is
                                        // checked. PDFs are single files, while other books are
                                        // checked as directories. A missing FilePath key leaves
                                        // filePath empty, so the entry is treated as a non-PDF
                                        // book.
                                        if (filePath.ToLower().EndsWith(".pdf"))
                                        {
                                            nTrack.MediaType = MediaType.PDFBooks;
                                            if (!device.FileSystem.FileExists(filePath))
                                            {
                                                nTrack.FileIsExist = false;
                                            }
                                            else
                                            {
                                                nTrack.FileIsExist = true;
                                            }
                                        }
                                        else
                                        {
                                            nTrack.MediaType = MediaType.Books;
                                            // Non-PDF books are tested with DirectoryExists, so a
                                            // book stored as a single file on the device would be
                                            // reported as missing.
                                            if (!device.FileSystem.DirectoryExists(filePath))
                                            {
                                                nTrack.FileIsExist = false;
                                            }
                                            else
                                            {
                                                nTrack.FileIsExist = true;
                                            }
                                        }
                                        nTrack.PersistentID = PersistentID;
                                        nTrack.FilePath = filePath;
                                        nTrack.IsVideo = false;
                                        nTrack.BookSize = oj["BookSize"] == null ? 0 : long.Parse(oj["BookSize"].ToString());
                                        deltracks.Add(nTrack);
                                        // The thumbnail delete also runs for placeholders. It uses
                                        // the PersistentID from the message, or the parsed DBId
                                        // when the PersistentID is empty.
                                        RemoveKPDFArtworkImage(nTrack);
                                    }
                                }
                            }
                            #endregion 删除文件

                            #region 处理库文件夹
                            // Prepares the collected paths for every node not already handled.
                            // Movies, iBooks and Audiobook were prepared with artwork above, and
                            // Photos are prepared album by album below. For these nodes paths
                            // holds both the playlist-referenced files and the AddTracks strings.
                            if (nodes != Nodes.Category_Movies &&
                                nodes != Nodes.Category_iBooks &&
                                nodes != Nodes.Category_Audiobook &&
                                nodes != Nodes.Category_Photos)
                            {
                                prepareImport.PrepareImportTracks(paths.ToArray());
                            }
                            #endregion 处理库文件夹

                            #region 照片上传
                            if (reMessges.ContainsKey("PhotosAddPaths"))
                            {
                                // Hands the raw list of photo source paths to the helper object.
                                // This runs independently of the Photos album list below.
                                PhotoImageSyncPathHelper.getInstence().Paths = reMessges["PhotosAddPaths"] as List<object>;
                            }

                            /*处理相册*/
                            if (reMessges.ContainsKey("Photos"))
                            {
                                // Collects the prepared photo tracks from every album that adds
                                // photos. This list replaces PrepareTracks as the transfer's
                                // input.
                                List<NewTrack> photoTracks = new List<NewTrack>();
                                PrepareImport prepareImport2 = PrepareImport.getInstence();
                                PhotoOperateInfo photoOperateInfo = PhotoOperateInfo.getInstence();
                                // Clears the photo operation state from any earlier request before
                                // this request's albums are queued on it.
                                photoOperateInfo.SyncPhotoList.Clear();
                                photoOperateInfo.ReleaseData();
                                foreach (var item in reMessges["Photos"] as List<object>)
                                {
                                    Dictionary<string, object> albumInfo = item as Dictionary<string, object>;
                                    // AlbumKey, AlbumTitle, IsDelete and Photolist are all read by
                                    // indexer and parsed, so each album entry must carry them.
                                    int albumkey = int.Parse(albumInfo["AlbumKey"].ToString());
                                    photoOperateInfo.AlbumKey = albumkey;
                                    photoOperateInfo.AlbumName = albumInfo["AlbumTitle"].ToString();
                                    // An album key of -1000 marks an album to create. The same
                                    // parsed key is also stored as AlbumKey.
                                    photoOperateInfo.IsCreateAlbums = int.Parse(albumInfo["AlbumKey"].ToString()) == -1000;
                                    // When IsDelete is true, every photo in Photolist is queued
                                    // for removal from this album by its Key, and FilePath is not
                                    // read.
                                    if (bool.Parse(albumInfo["IsDelete"].ToString()))
                                    {
                                        var deleteid = albumInfo["Photolist"] as List<object>;
                                        List<int> keys = new List<int>();
                                        foreach (var deleteitem in deleteid)
                                        {
                                            // Each photo entry must have a numeric Key. The keys
                                            // are queued in list order.
                                            int key = int.Parse((deleteitem as Dictionary<string, object>)["Key"].ToString());
                                            keys.Add(key);
                                        }
                                        photoOperateInfo.AddRemovePhotos(keys, albumkey);
                                    }
                                    else
                                    {
                                        List<object> photolist = albumInfo["Photolist"] as List<object>;
                                        
                                        // Re-initialises preparation for Photos on each album
                                        // before that album's files are prepared, so each album
                                        // starts from a fresh Photos setup.
                                        prepareImport2.InitPrepareData(device, Nodes.Category_Photos);
                                        List<string> addphotolist = new List<string>();
                                        List<int> delphotolist = new List<int>();
                                        foreach (var photo in photolist)
                                        {
                                            Dictionary<string, object> photoitem = photo as Dictionary<string, object>;
                                            string FilePath = photoitem["FilePath"].ToString();
                                            int key = int.Parse(photoitem["Key"].ToString());
                                            // IsAdd selects whether a photo contributes its
                                            // FilePath to the import list or its Key to the
                                            // removal list, so a single album can both add and
                                            // remove photos.
                                            if (bool.Parse(photoitem["IsAdd"].ToString())) //是添加
                                                addphotolist.Add(FilePath);
                                            else
                                                delphotolist.Add(key);
                                        }
                                        prepareImport2.PrepareImportTracks(addphotolist.ToArray());
                                        // Copies what this album's preparation produced into
                                        // photoTracks before the next album re-initialises
                                        // preparation.
                                        photoTracks.AddRange(prepareImport2.PrepareTracks);
                                        if (delphotolist.Count > 0)
                                        {
                                            // Removals found inside a non-delete album are queued
                                            // with the fixed key -999999 instead of the album's
                                            // own key.
                                            photoOperateInfo.AddRemovePhotos(delphotolist, -999999);
                                        }
                                    }

                                }
                                // The photo transfer receives no deleted tracks and is labelled
                                // with the Photos node, whatever node the message named.
                                newAirSync = new AirSync(device, null, photoTracks, SyncCtrType.All, Nodes.Category_Photos.ToString());
                                
                            }
                            else
                                newAirSync = new AirSync(device, deltracks, prepareImport.PrepareTracks, SyncCtrType.All, nodes.ToString());
                            #endregion 照片上传

                            // Sends one FrackCreateCompleted message per created item. The item is
                            // read as a Track for ordinary nodes and as a PhotoModel for Photos,
                            // and its title or album title is included.
                            newAirSync.TrackCreateCompletedEvent += track =>
                                                                    {
                                                                        var dto = new Dictionary<object, object>
                                                                                  {
                                                                                      {"Command", "AllMedia"},
                                                                                      {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                      { "state", "FrackCreateCompleted"}
                                                                                  };
                                                                        // The choice uses the requested node, which must
                                                                        // agree with the kind of item the transfer reports,
                                                                        // or the cast yields null.
                                                                        if (nodes != Nodes.Category_Photos)
                                                                        {
                                                                            dto.Add("Title", (track as Track).Title);
                                                                            
                                                                        }
                                                                        else
                                                                        {
                                                                            dto.Add("Title", (track as PhotoModel).AlbumTitle);
                                                                        }
                                                                        SendData(dto);
                                                                    };
                            // Forwards the transfer's raw progress values as strings under
                            // transVal and totalsize without rescaling them.
                            newAirSync.ProgressValueEvent += (transVal, totalsize) =>
                                                             {
                                                                 var dto = new Dictionary<object, object>
                                                                           {
                                                                               {"Command", "AllMedia"},
                                                                               {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                               { "state", "FrackTransConnt"},
                                                                               {"transVal",transVal.ToString()},
                                                                               {"totalsize",totalsize.ToString()}
                                                                           };
                                                                 SendData(dto);
                                                             };
                            // Translates an error key into text, sends it with state "off", and
                            // normally ends the wait.
                            AbstractProgress.FileErrorMessageHandler err = (messID, parms) =>
                                                                           {
                                                                               string msg = GetMessageText(messID, parms);
                                                                               var dto = new Dictionary<object, object>
                                                                                         {
                                                                                             {"Command", "AllMedia"},
                                                                                             {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                             { "msg", msg},
                                                                                             {"state","off"}
                                                                                         };
                                                                               this.SendData(dto);
                                                                               // A missing-file error is reported but does not
                                                                               // release the wait, so the transfer can go on and
                                                                               // finish through another handler.
                                                                               if (msg != "MSG_COM_File_Not_Exist")
                                                                                   handel.Set();
                                                                           };
                            newAirSync.FileErrorMessageEvent += err;
                            // Both counters are shared by the closures below. The count handler
                            // sets the total, and each file-progress event adds one to the
                            // finished count.
                            int _transFinishCount = 0;
                            int _transCounttotal = 0;
                            AbstractProgress.TransferFileCountHandler furhandler = (transCount) =>
                                                                                   {
                                                                                       // The transfer's own file count is widened by the
                                                                                       // files being converted and the apps being
                                                                                       // transferred. For example, 8 files, 1 conversion
                                                                                       // and 1 app give a total of 10.
                                                                                       _transCounttotal = (int)transCount + prepareImport.ConvertTracks.Count + prepareImport.TransApps.Count;
                                                                                       var dto = new Dictionary<object, object>
                                                                                                 {
                                                                                                     {"Command", "AllMedia"},
                                                                                                     {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                                     { "state", "TransferFileCount"},
                                                                                                     {"TransCount",_transCounttotal}
                                                                                                 };
                                                                                       this.SendData(dto);
                                                                                   };
                            newAirSync.TransferFileCountEvent += furhandler;
                            
                            // Reports the name of the file currently being transferred so that the
                            // requester can display it.
                            newAirSync.ProgressFileNameEvent += fileName =>
                                                                {
                                                                    var dto = new Dictionary<object, object>
                                                                              {
                                                                                  {"Command", "AllMedia"},
                                                                                  {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                  { "state", "ProgressFileName"},
                                                                                  {"fileName",fileName}
                                                                              };
                                                                    SendData(dto);
                                                                };

                            // Turns completed files into a whole-transfer percentage, using the
                            // total set by TransferFileCountEvent.
                            newAirSync.FileTotalProgressMessageEvent += (messID, parms) =>
                                                                         {
                                                                             _transFinishCount++;
                                                                             // Computed in double and truncated to uint. For
                                                                             // example, 3 finished files out of a total of 10
                                                                             // gives 3/10*100 = 30.
                                                                             uint prs = (uint)((double)_transFinishCount / _transCounttotal * 100);
                                                                             var dto = new Dictionary<object, object>
                                                                                       {
                                                                                           {"Command", "AllMedia"},
                                                                                           {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                           { "state", "FileTotalProgress"},
                                                                                           {"num",prs.ToString()}
                                                                                       };
                                                                             SendData(dto);
                                                                         };
                            // On completion, flattens the transfer's AddTracks into the reply and
                            // then clears the prepared tracks and playlists.
                            newAirSync.FileProgressCompleteEvent += (messID, parms) =>                                                                
                                                                    {
                                                                 
												                         Dictionary<object,object> dto0 = new Dictionary<object,object>();
                                                                         GetTracksObj(dto0, newAirSync.AddTracks);
                                                                         prepareImport.PrepareTracks.Clear();
                                                                         prepareImport.PreparePlaylists.Clear();
                                                                         // When apps are being transferred, this returns
                                                                         // before sending "ok" and without setting the
                                                                         // handle. The request then keeps waiting for another
                                                                         // handler to release it.
                                                                         if (prepareImport.TransApps.Count>0)
                                                                         {
                                                                             return;
                                                                         }
                                                                         dto0.Add("Command", "AllMedia");
                                                                         dto0.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                                         dto0.Add("state", "ok");
                                                                         SendData(dto0);
                                                                         // Releases the WaitOne in RendMessge, which then
                                                                         // closes the service.
                                                                         handel.Set();
                                                                     };
                            // Reports a SyncCig failure as state SyncCigError and always ends the
                            // wait.
                            AbstractProgress.SyncCigErrorMsgHandler syncCigErrorMsgEvent = (errorCode) =>
                                                                                           {
                                                                                               var data = new Dictionary<object, object>()
                                                                                                          {
                                                                                                              {"Command","AllMedia"},
                                                                                                              {"Udid", device.DeviceInfo.SerialNumberForHashing},
                                                                                                              {"state","SyncCigError"}
                                                                                                          };
                                                                                               // Only the download-failed and download-exception
                                                                                               // codes attach a msg text. Any other code is sent
                                                                                               // with the state alone.
                                                                                               if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                                                                               {

                                                                                                   data.Add("msg", "Import failed, please make sure your network connection is working.");


                                                                                               }
                                                                                               else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                                                                               {

                                                                                                   data.Add("msg", "Import failed, please contact us for a solution.");
                                                                                               }

                                                                                               this.SendData(data);
                                                                                               handel.Set();
                                                                                           };
                            newAirSync.SyncCigErrorMsgEvent += syncCigErrorMsgEvent;
                            // Runs before the playlists are created below. AddUpdatePlaylist
                            // entries that are paths are later matched against
                            // newAirSync.AddTracks, so they can link only tracks present in that
                            // list at this point.
                            newAirSync.PrepareData();

                            #region *** 发送命令***
                            /*新建playlist*/
                            if (reMessges.ContainsKey("AddUpdatePlaylist"))
                            {
                                // Creates or reuses each playlist named in AddUpdatePlaylist and
                                // links its tracks. This loop reads the same dictionary that was
                                // scanned for file paths at the start.
                                foreach (var item in playListDic)
                                {
                                    long playListId = 0;
                                    long.TryParse(item.Key.ToString(), out playListId);
                                    Playlist playlist = null;
                                    // A numeric key is first looked up as an existing playlist id.
                                    // A name, or an id that is not found, creates a new playlist
                                    // titled with the key text. For example "Road Trip" parses to
                                    // 0 and gives Add("Road Trip"), while an unknown "77" gives
                                    // Add("77").
                                    if (playListId != 0)
                                        playlist = device.Playlists.GetPlaylistById(playListId);
                                    if (playlist == null)
                                        playlist = device.Playlists.Add(item.Key.ToString());
                                    if (playlist != null)
                                    {
                                        List<object> trackIdList = item.Value as List<object>;
                                        if (trackIdList != null)
                                        {
                                            foreach (var trackid in trackIdList)
                                            {
                                                long id = 0;
                                                long.TryParse(trackid.ToString(), out id);
                                                // Non-numeric entries are source paths. They are
                                                // linked by matching SrcFilePath against the
                                                // transfer's new tracks, and every match is added.
                                                if (id == 0)
                                                {
                                                    for (int j = 0; j < newAirSync.AddTracks.Count; j++)
                                                    {
                                                        if (trackid.ToString() == newAirSync.AddTracks[j].SrcFilePath)
                                                            playlist.AddTrack(newAirSync.AddTracks[j]);
                                                    }
                                                }
                                                else
                                                {
                                                    // Numeric entries name existing library tracks, and
                                                    // unknown DBIds are skipped.
                                                    Track track = device.Tracks.FindByDBId(id);
                                                    if (track != null)
                                                    {
                                                        playlist.AddTrack(track);
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            // Appends the metadata-edited tracks so that they go out with the
                            // transfer as well.
                            if (updteTracks != null)
                            {
                                newAirSync.AddTracks.AddRange(updteTracks);
                            }
                            // Starts the transfer after every event handler is attached and the
                            // playlists are built, so no early event is missed.
                            newAirSync.NewstartProgress();
                            // Blocks this thread, while it still holds the lock, until the error,
                            // completion or SyncCig-error handler sets the handle.
                            handel.WaitOne();
                            #endregion

                            // Closes the service after the transfer has signalled. Only the
                            // AllMedia path reaches this call, and other commands leave the
                            // service open.
                            this.Close();
                            
                        }
                    }
                }
                catch (SystemException se)
                {
                    // Any SystemException from the steps above ends the request. This includes
                    // parse failures, missing dictionary keys and null dereferences. The message
                    // is logged and sent back through SendErr, and the service is closed.
                    SysLog.LogMessager.WriteDebug("RendMessge" + se.Message);
                    SendErr(se.Message);
                    this.Close();
                }
            }
            
        }
        /// <summary>
        /// Converts a track size to a reply dictionary with its byte count, revised size and size
        /// in megabytes. A null size gives null.
        /// </summary>
        private object ToIPodTrackSize(LormeMex.DataTypes.IPodTrackSize size)
        {
            if (size != null)
            {

                return new Dictionary<object, object>()
                             {
                                 {"ByteCount",size.ByteCount},
                                 {"ReviseSize",size.ReviseSize},
                                 {"TrackSizeMB",size.TrackSizeMB}
                             };
            }
            return null;
        }
        /// <summary>
        /// Writes a fresh Trackslist into the dictionary, replacing any earlier one, with one
        /// dictionary per source track. Optional text fields are added only when non-empty, so
        /// consumers must treat those keys as optional.
        /// </summary>
        public void GetTracksObj(Dictionary<object, object> objValue1, List<Track> sourceTracks)
        {
            try
            {
                // Assigned before the loop, so an exception midway still leaves the entries built
                // so far in the reply. The empty catch below discards that exception silently.
                objValue1["Trackslist"] = new List<Object>();
                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    var tracks = new Dictionary<object, object>();
                    // FileIsExist is written as true for every entry, whatever state the track is
                    // in.
                    tracks.Add("FileIsExist", true);
                    if (!String.IsNullOrEmpty(sourceTracks[i].FilePath))
                    {
                        tracks.Add("FilePath", sourceTracks[i].FilePath);
                    }
                    if (sourceTracks[i].FileSize != null)
                    {
                        tracks.Add("IPodTrackSize", ToIPodTrackSize(sourceTracks[i].FileSize));
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].Album))
                    {
                        tracks.Add("Album", sourceTracks[i].Album);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].AlbumArtist))
                    {
                        tracks.Add("AlbumArtist", sourceTracks[i].AlbumArtist);
                    }

                    if (!String.IsNullOrEmpty(sourceTracks[i].Artist))
                    {
                        tracks.Add("Artist", sourceTracks[i].Artist);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].SrcFilePath))
                    {
                        tracks.Add("LocalPath", sourceTracks[i].SrcFilePath);
                    }

                    if (!String.IsNullOrEmpty(sourceTracks[i].PackageHash))
                    {
                        tracks.Add("PackageHash", sourceTracks[i].PackageHash);
                    }

                    // The track's LocalPath, when set, replaces the SrcFilePath stored under the
                    // same LocalPath key a few lines earlier. For example, a source of "D:\\a.mp3"
                    // with a LocalPath of "E:\\a.mp3" reports "E:\\a.mp3".
                    if (!string.IsNullOrEmpty(sourceTracks[i].LocalPath) && sourceTracks[i].LocalPath.Length > 0)
                    {
                        if (tracks.ContainsKey("LocalPath"))
                        {
                            tracks.Remove("LocalPath"); 
                        }
                        tracks.Add("LocalPath", sourceTracks[i].LocalPath);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].ArtworkPath))
                    {
                        tracks.Add("ArtworkPath", sourceTracks[i].ArtworkPath);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].Comment))
                    {
                        tracks.Add("Comment", sourceTracks[i].Comment);
                    }
                    tracks.Add("AudioChannels", sourceTracks[i].AudioChannels);
                    tracks.Add("Bitrate", sourceTracks[i].Bitrate);
                    tracks.Add("BookmarkTime", sourceTracks[i].BookmarkTime);
                    tracks.Add("BookSize", sourceTracks[i].BookSize);
                    if (!String.IsNullOrEmpty(sourceTracks[i].Composer))
                    {
                        tracks.Add("Composer", sourceTracks[i].Composer);
                    }
                    // The three date fields are sent as their DateTime values.
                    tracks.Add("DateAdded", sourceTracks[i].DateAdded.DateTime);
                    tracks.Add("DateLastModified", sourceTracks[i].DateLastModified.DateTime);
                    tracks.Add("DateLastPlayed", sourceTracks[i].DateLastPlayed.DateTime);
                    tracks.Add("DBId", sourceTracks[i].DBId);
                    if (!String.IsNullOrEmpty(sourceTracks[i].DescriptionText))
                    {
                        tracks.Add("DescriptionText", sourceTracks[i].DescriptionText);
                    }

                    if (!String.IsNullOrEmpty(sourceTracks[i].DeviceArtworkPath))
                    {
                        tracks.Add("DeviceArtworkPath", sourceTracks[i].DeviceArtworkPath);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].FileType))
                    {
                        tracks.Add("FileType", sourceTracks[i].FileType);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].Genre))
                    {
                        tracks.Add("Genre", sourceTracks[i].Genre);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].GUID))
                    {
                        tracks.Add("GUID", sourceTracks[i].GUID);
                    }
                    tracks.Add("IsDirty", sourceTracks[i].IsDirty);
                    // The media type, sample rate and play count are sent as strings. Numeric
                    // fields such as Bitrate and Year keep their native types.
                    tracks.Add("MediaTypeName", sourceTracks[i].MediaType.ToString());
                    tracks.Add("SampleRate", sourceTracks[i].SampleRate.ToString());
                    tracks.Add("PlayCount", sourceTracks[i].PlayCount.ToString());
                    if (!String.IsNullOrEmpty(sourceTracks[i].Title))
                    {
                        tracks.Add("Title", sourceTracks[i].Title);
                    }
                    if (sourceTracks[i].Length != null)
                    {
                        tracks.Add("Length", sourceTracks[i].Length.ToString());
                    }
                    tracks.Add("TotalDiscCount", sourceTracks[i].TotalDiscCount.ToString());
                    tracks.Add("TrackNumber", sourceTracks[i].TrackNumber);

                    tracks.Add("Year", sourceTracks[i].Year);
                    (objValue1["Trackslist"] as List<Object>).Add(tracks);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Resolves a message key to display text. The key is used as the text when the table has
        /// no entry, and any parameters are formatted into the result. It is used by the error
        /// handler, whose result also drives the missing-file test there.
        /// </summary>
        public string GetMessageText(string message, params object[] parms)
        {
            Console.WriteLine(message);
            // Built on first use. The table covers only the preparing, transfer and
            // database-update keys, and every other key falls through as its own text.
            if (msglist == null)
            {
                msglist = new Dictionary<string, string>();
                msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");
                
            }
            string mg;
            // With the params syntax, parms is an empty array rather than null when no arguments
            // are passed, so callers with a non-empty key normally take this branch.
            if (parms != null && !string.IsNullOrEmpty(message))
            {
                // The transfer-result key maps to a fixed result key and is not looked up in the
                // table.
                if (message == "MSG_COM_Transfer_Result") //传输结果
                    mg = "MSG_Transfer_Success";
                else
                {
                    // A missing key makes the indexer throw KeyNotFoundException, and the catch
                    // falls back to the key itself.
                    try
                    {
                        mg = msglist[message];
                    }
                    catch
                    {
                        mg = message;
                    }
                }
                if (string.IsNullOrEmpty(mg))
                    mg = message;
                // Formatting happens only when arguments were supplied, so braces in a text looked
                // up with no arguments are left as they are. For example, "Copied {0}" with parms
                // {"3"} gives "Copied 3".
                if (parms.Length > 0)
                    mg = string.Format(mg, parms);
            }
            else
            {
                // Reached for a null or empty key, or when parms is explicitly null. A non-empty
                // key is looked up the same way, and its text is returned without formatting.
                mg = message;
                if (!string.IsNullOrEmpty(mg))
                {
                    try
                    {
                        mg = msglist[message];
                    }
                    catch
                    {
                        mg = message;
                    }
                }
            }
            return mg;
        }
        /// <summary>
        /// Deletes a book's cover thumbnail under the device's /Books/Thumbnails folder, named
        /// after the book's PersistentID or, when that is empty, its DBId. It does nothing when
        /// neither id is usable or the file is absent.
        /// </summary>
        public void RemoveKPDFArtworkImage(Track bookTrack)
        {
            if (bookTrack == null)
                return;
            string thumbNailN = "/Books/Thumbnails/";
            if (bookTrack.PersistentID != null && bookTrack.PersistentID.Length > 0)
            {
                // A PersistentID containing a slash or backslash is rejected, so the built name
                // cannot reach outside the thumbnail folder.
                if (bookTrack.PersistentID.IndexOfAny(new[] { '/', '\\' }) >= 0)
                    return;
                thumbNailN += bookTrack.PersistentID + ".png";
            }
            else if (bookTrack.DBId != 0)
            {
                // Fallback name from the numeric id. For example, DBId 123 gives
                // "/Books/Thumbnails/123.png".
                thumbNailN += bookTrack.DBId + ".png";
            }
            else
                return;

            // Deletes only when the file exists, so asking for a thumbnail that was never created
            // is a quiet no-op.
            if (!device.FileSystem.FileExists(thumbNailN))
                return;
            device.FileSystem.DeleteFile(thumbNailN);
        }
    }
}
