using System.Collections.Generic;
using System.IO;
using BriviTec.SysLog;
using BriviTec.Tool;
using LormeMex;
using LormeMex.CommonEnum;
using LormeMex.Converter.ConvertTools;
using LormeMex.Converter.MediaEntity;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Transfer.Entity;
using LormeMex.Transfer.ResultData;
using LormeMex.Transfer.Util;

namespace VelraLix.Transfer.PrepareData
{
    /// <summary>
    /// 导入前的准备：电脑上的文件读出标签，按分类分成可直接导入的（PrepareTracks）、要先转换的（ConvertTracks）与应用（TransApps）；
    /// 分类不支持、也不能转换的文件跳过
    /// </summary>
    public class PrepareImport
    {
        private static PrepareImport _instence = null;
        private IPod _pod;
        private Nodes _node;
        private string _supportFiles = "";

        private PrepareImport()
        {
            PrepareTracks = new List<NewTrack>();
            PreparePlaylists = new Dictionary<string, List<NewTrack>>();
            ConvertTracks = new List<NewTrack>();
            TransApps = new List<string>();
            ConvertArtwork = new Dictionary<string, string>();
        }

        public static PrepareImport getInstence()
        {
            if (_instence == null)
            {
                _instence = new PrepareImport();
            }
            return _instence;
        }

        /// <summary>
        /// 可直接导入设备的媒体
        /// </summary>
        public List<NewTrack> PrepareTracks { get; private set; }

        /// <summary>
        /// 播放列表（编号或名称）及要导入其中的媒体
        /// </summary>
        public Dictionary<string, List<NewTrack>> PreparePlaylists { get; private set; }

        /// <summary>
        /// 设备不能直接播放、要先转换的媒体
        /// </summary>
        public List<NewTrack> ConvertTracks { get; private set; }

        /// <summary>
        /// 应用安装包
        /// </summary>
        public List<string> TransApps { get; private set; }

        /// <summary>
        /// 转换出的媒体及其封面（导入转换出的媒体时作为封面）
        /// </summary>
        public Dictionary<string, string> ConvertArtwork { get; set; }

        public bool SupportVideo { get; private set; }

        public bool SupportAudio { get; private set; }

        public bool SupportVideoConvert { get; private set; }

        public bool SupportAudioConvert { get; private set; }

        /// <summary>
        /// 为设备的一个分类准备：清空上次的内容，读取分类支持的文件与设备的播放能力（转换前须载入）
        /// </summary>
        public void InitPrepareData(IPod pod, Nodes node)
        {
            OnDispose();
            _pod = pod;
            _node = node;
            MediaConverter converter = MediaConverter.getInstence();
            converter.LoadDeviceSupportEntity(pod);
            converter.ReInit();
            DeviceEntity device = new DeviceEntity(pod.DeviceInfo.Family);
            bool supportVideo, supportAudio;
            _supportFiles = CommonTools.GetSupportFile(node.ToString(), out supportVideo, out supportAudio, device.IsSupportH264 || device.IsSupportMPEG4);
            SupportVideo = supportVideo;
            SupportAudio = supportAudio;
            SupportVideoConvert = supportVideo;
            SupportAudioConvert = supportAudio;
        }

        public void PrepareImportTracks(string[] paths)
        {
            PrepareImportTracks(paths, null, null);
        }

        public void PrepareImportTracks(string[] paths, string[] artworkPaths)
        {
            PrepareImportTracks(paths, artworkPaths, null);
        }

        /// <summary>
        /// 分拣文件：artworkPaths 为各文件的封面（可为空），mediaTypes 为各文件在媒体库中的类型（为 null 时由分类与文件决定）
        /// </summary>
        public void PrepareImportTracks(string[] paths, string[] artworkPaths, List<MediaType> mediaTypes)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                string extension = Path.GetExtension(path).ToLowerInvariant();
                bool supported = _supportFiles.Contains("*" + extension + ";");
                if (!File.Exists(path))
                {
                    Skip(path, "file not found");
                    continue;
                }
                if (extension == ".ipa" && supported)
                {
                    TransApps.Add(path);
                    continue;
                }
                NewTrack track = CreateTrack(path, mediaTypes != null && i < mediaTypes.Count ? mediaTypes[i] : 0);
                string artwork = artworkPaths != null && i < artworkPaths.Length ? artworkPaths[i] : null;
                if (string.IsNullOrEmpty(artwork) || !File.Exists(artwork))
                {
                    ConvertArtwork.TryGetValue(path, out artwork);
                }
                track.ArtworkFile = artwork ?? "";
                if (supported)
                {
                    if (MediaConverter.getInstence().CheckDeviceConvert(_pod, path, SupportVideoConvert, SupportAudioConvert, SupportVideo, SupportAudio) == 0)
                    {
                        ConvertTracks.Add(track);
                    }
                    else
                    {
                        PrepareTracks.Add(track);
                        if (_node == Nodes.Category_Photos)
                        {
                            // 照片排入照片同步队列中当前的相册（PhotoOperateInfo.AlbumKey、AlbumName）
                            LormeMex.Parsers.Photo.PhotoOperateInfo info = LormeMex.Parsers.Photo.PhotoOperateInfo.getInstence();
                            info.AddSyncPhotos(info.AlbumKey, info.AlbumName, new LormeMex.Parsers.Photo.PhotoModel() { PhotoPath = path, AlbumTitle = info.AlbumName });
                        }
                    }
                }
                else if (track.Length > 0 && (track.IsVideo == true ? SupportVideoConvert : SupportAudioConvert))
                {
                    // 分类不支持的格式，但是媒体：转换成设备的格式再导入
                    ConvertTracks.Add(track);
                }
                else
                {
                    Skip(path, "not supported by " + _node);
                }
            }
        }

        /// <summary>
        /// 要导入播放列表的文件
        /// </summary>
        public void PrepareImportPlaylist(Dictionary<string, List<string>> playlists)
        {
            foreach (KeyValuePair<string, List<string>> playlist in playlists)
            {
                int start = PrepareTracks.Count;
                PrepareImportTracks(playlist.Value.ToArray());
                PreparePlaylists[playlist.Key] = PrepareTracks.GetRange(start, PrepareTracks.Count - start);
            }
        }

        /// <summary>
        /// 清空准备的内容
        /// </summary>
        public void OnDispose()
        {
            PrepareTracks.Clear();
            PreparePlaylists.Clear();
            ConvertTracks.Clear();
            TransApps.Clear();
            ConvertArtwork = new Dictionary<string, string>();
        }

        #region 照片
        /// <summary>
        /// 有要导入播放列表的媒体
        /// </summary>
        public bool PreparePlaylist
        {
            get { return PreparePlaylists.Count > 0; }
        }

        /// <summary>
        /// 要导入相册的一张照片：排入照片同步队列（PhotoOperateInfo），同步时放入该相册（albumKey 为 -1000 时新建相册）
        /// </summary>
        public NewTrack CreatePhotoTrack(string path, string albumTitle, int albumKey)
        {
            NewTrack track = new NewTrack();
            track.FilePath = path;
            track.Title = Path.GetFileNameWithoutExtension(path);
            track.Album = albumTitle;
            track.DBMediaType = MediaType.Photo;
            LormeMex.Parsers.Photo.PhotoOperateInfo.getInstence().AddSyncPhotos(albumKey, albumTitle, new LormeMex.Parsers.Photo.PhotoModel() { PhotoPath = path, AlbumTitle = albumTitle });
            return track;
        }
        #endregion

        /// <summary>
        /// 文件的标签与类型：给出类型时用它，否则由分类决定；读不了标签时只有文件名
        /// </summary>
        private NewTrack CreateTrack(string path, MediaType mediaType)
        {
            TrackImportEntity entity = new TrackImportEntity();
            entity.FilePath = path;
            entity.MediaTypeInt = (int)mediaType;
            entity.IsContainMediaType = mediaType != 0;
            Nodes node = _node;
            NewTrack track = null;
            try
            {
                track = UtilTools.AnalyCreateTrack(entity, ref node);
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Read the tags of {0} error: {1}", path, ex.Message));
            }
            if (track == null)
            {
                track = UtilTools.CreateBlankTrack(ref entity, ref node);
            }
            track.FilePath = path;
            if (mediaType == 0)
            {
                // 书籍、家庭视频、照片的类型由分类决定
                switch (_node)
                {
                    case Nodes.Category_iBooks:
                        track.DBMediaType = Path.GetExtension(path).ToLowerInvariant() == ".pdf" ? MediaType.PDFBooks : MediaType.Books;
                        break;
                    case Nodes.Category_HomeVideo:
                        track.DBMediaType = MediaType.HomeVideo;
                        break;
                    case Nodes.Category_Photos:
                        track.DBMediaType = MediaType.Photo;
                        break;
                }
            }
            return track;
        }

        private static void Skip(string path, string reason)
        {
            LogMessager.WriteInfo(string.Format("Skip import of {0}: {1}", path, reason));
            ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(path), reason);
        }
    }
}
