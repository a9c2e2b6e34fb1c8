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
    /// 不经 AirTraffic 的导入（iOS 5 以前的设备）：照片经 AFC 写到设备上照片的完整分辨率文件夹，每个相册一个文件夹
    /// </summary>
    public class FileImporter : AbstractProgress
    {
        private const string FullResolutionFolder = "/Photos/Full Resolution";

        private readonly IPod _pod;
        private readonly SyncCtrType _syncType;
        private readonly Nodes _node;
        private readonly List<NewTrack> _newTracks = new List<NewTrack>();

        public FileImporter(IPod ipod, SyncCtrType syncType, Nodes node, List<NewTrack> newTracks)
        {
            _pod = ipod;
            _syncType = syncType;
            _node = node;
            if (newTracks != null)
            {
                _newTracks.AddRange(newTracks);
            }
        }

        /// <summary>
        /// 各列表的照片一并导入
        /// </summary>
        public FileImporter(IPod ipod, SyncCtrType syncType, Nodes node, Dictionary<string, List<NewTrack>> playlists)
            : this(ipod, syncType, node, (List<NewTrack>)null)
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
            LogMessager.WriteInfo(string.Format("FileImporter: {0} {1} files to {2}.", _syncType, _newTracks.Count, _node));
            OnTransferFileCountEvent(_newTracks.Count);
            OnStartProgressEvent();
            try
            {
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
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("FileImporter error: " + ex.Message);
                OnFileErrorMessageEvent("ImportSync_Failed", ex.Message);
                return;
            }
            OnFileProgressCompleteEvent("MSG_COM_Completed");
        }
    }
}
