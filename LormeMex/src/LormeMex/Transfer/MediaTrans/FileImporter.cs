using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BriviTec.SysLog;
using LormeMex.CommonEnum;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Parsers.Photo;

namespace LormeMex.Transfer.MediaTrans
{
    /// <summary>
    /// 不经 AirTraffic 的导入（iOS 5 以前的设备）：文件经 AFC 放到 /iTunes_Control/Music/Fxx，
    /// 新媒体加入内存中的媒体库（及播放列表）后，整个媒体库由 IPod.SaveChanges 写回设备；
    /// 照片写到设备上照片的完整分辨率文件夹，每个相册一个文件夹
    /// </summary>
    public class FileImporter : AbstractProgress
    {
        private const string FullResolutionFolder = "/Photos/Full Resolution";

        private readonly IPod _pod;
        private readonly Nodes _node;
        private readonly List<NewTrack> _newTracks = new List<NewTrack>();
        private readonly Dictionary<string, List<NewTrack>> _playlists = new Dictionary<string, List<NewTrack>>();

        public FileImporter(IPod ipod, SyncCtrType syncType, Nodes node, List<NewTrack> newTracks)
        {
            _pod = ipod;
            _node = node;
            _newTracks.AddRange(newTracks);
        }

        /// <summary>
        /// 导入到播放列表：键为播放列表编号，或新播放列表的名称
        /// </summary>
        public FileImporter(IPod ipod, SyncCtrType syncType, Nodes node, Dictionary<string, List<NewTrack>> playlists)
        {
            _pod = ipod;
            _node = node;
            foreach (KeyValuePair<string, List<NewTrack>> playlist in playlists)
            {
                _playlists.Add(playlist.Key, playlist.Value);
                _newTracks.AddRange(playlist.Value.FindAll(t => !_newTracks.Contains(t)));
            }
        }

        /// <summary>
        /// 在工作线程上导入
        /// </summary>
        public override void startProgress()
        {
            Thread thread = new Thread(Import);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Import()
        {
            try
            {
                if (_node == Nodes.Category_Photos)
                {
                    ImportPhotos();
                    return;
                }
                OnFileProgressMessageEvent("ImportSync_id_1");
                List<Track> tracks = CreateTracks();
                OnTransferFileCountEvent(tracks.Count);
                OnStartProgressEvent();
                OnFileProgressMessageEvent("ImportSync_id_20");
                foreach (Track track in tracks)
                {
                    OnProgressFileNameEvent(Path.GetFileName(track.SrcFilePath));
                    _pod.FileSystem.CreateDirectory(track.FilePath.Substring(0, track.FilePath.LastIndexOf('/')));
                    _pod.FileSystem.CopyFileToDevice(track.SrcFilePath, track.FilePath);
                    track.FileIsExist = true;
                    _pod.Tracks.Add(track);
                    OnFileTotalProgressMessageEvent("ImportSync_File_Completed", track.Title);
                }
                foreach (KeyValuePair<string, List<NewTrack>> item in _playlists)
                {
                    long id;
                    Playlist playlist = long.TryParse(item.Key, out id) ? _pod.Playlists.GetPlaylistById(id) : _pod.Playlists.Add(item.Key);
                    if (playlist == null)
                    {
                        continue;
                    }
                    foreach (NewTrack newTrack in item.Value)
                    {
                        playlist.AddTrack(tracks[_newTracks.IndexOf(newTrack)]);
                    }
                }
                OnFileProgressMessageEvent("MSG_COM_Update_DataBase");
                _pod.SaveChanges();
                foreach (Track track in tracks)
                {
                    track.IsDirty = false;
                    OnTrackCreateCompletedEvent(track);
                }
                OnFileProgressCompleteEvent("MSG_COM_Completed");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(String.Format("FileImporter error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                OnFileErrorMessageEvent("ImportSync_Failed", ex.Message);
            }
        }

        private void ImportPhotos()
        {
            OnTransferFileCountEvent(_newTracks.Count);
            OnStartProgressEvent();
            foreach (NewTrack track in _newTracks)
            {
                if (!File.Exists(track.FilePath))
                {
                    OnFileErrorMessageEvent("MSG_COM_File_Not_Exist", track.FilePath);
                    return;
                }
                OnProgressFileNameEvent(Path.GetFileName(track.FilePath));
                string folder = FullResolutionFolder + "/" + (string.IsNullOrEmpty(track.Album) ? _node.ToString() : track.Album);
                _pod.FileSystem.CreateDirectory(folder);
                _pod.FileSystem.CopyFileToDevice(track.FilePath, folder + "/" + Path.GetFileName(track.FilePath));
                OnFileTotalProgressMessageEvent("ImportSync_File_Completed", track.Title);
                OnTrackCreateCompletedEvent(new PhotoModel() { PhotoPath = track.FilePath, AlbumTitle = track.Album });
            }
            OnFileProgressCompleteEvent("MSG_COM_Completed");
        }

        /// <summary>
        /// 要导入的文件做成新的媒体（同 AirSync），并记下文件大小与类型
        /// </summary>
        private List<Track> CreateTracks()
        {
            List<Track> tracks = AirSync.CreateTracks(_pod, _newTracks);
            foreach (Track track in tracks)
            {
                track._NewfileSize = track.FileSize;
                track.FileType = Path.GetExtension(track.SrcFilePath).TrimStart('.').ToUpperInvariant() + " file";
            }
            return tracks;
        }
    }
}
