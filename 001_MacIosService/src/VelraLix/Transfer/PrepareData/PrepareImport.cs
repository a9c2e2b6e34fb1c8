using System.Collections.Generic;
using System.IO;
using BriviTec.Tool;
using LormeMex;
using LormeMex.CommonEnum;
using LormeMex.Converter.ConvertTools;
using LormeMex.Parsers.iTunesDB;

namespace VelraLix.Transfer.PrepareData
{
    /// <summary>
    /// 导入前的准备：电脑上的文件按分类分成可直接导入的（PrepareTracks）、要先转换的（ConvertTracks）与应用（TransApps）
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
        /// 转换出的媒体及其封面
        /// </summary>
        public Dictionary<string, string> ConvertArtwork { get; set; }

        public bool SupportVideo { get; private set; }

        public bool SupportAudio { get; private set; }

        public bool SupportVideoConvert { get; private set; }

        public bool SupportAudioConvert { get; private set; }

        /// <summary>
        /// 为设备的一个分类准备：清空上次的内容，读取分类支持的文件与设备的播放能力
        /// </summary>
        public void InitPrepareData(IPod pod, Nodes node)
        {
            OnDispose();
            _pod = pod;
            _node = node;
            bool supportVideo, supportAudio;
            _supportFiles = CommonTools.GetSupportFile(node.ToString(), out supportVideo, out supportAudio, true);
            SupportVideo = supportVideo;
            SupportAudio = supportAudio;
            SupportVideoConvert = supportVideo;
            SupportAudioConvert = supportAudio;
            MediaConverter converter = MediaConverter.getInstence();
            converter.LoadDeviceSupportEntity(pod);
            converter.ReInit();
        }

        public void PrepareImportTracks(string[] paths)
        {
            PrepareImportTracks(paths, null);
        }

        /// <summary>
        /// 分拣文件：分类不支持的格式、设备放不了的媒体要先转换
        /// </summary>
        public void PrepareImportTracks(string[] paths, string[] artworkPaths)
        {
            foreach (string path in paths)
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".ipa")
                {
                    TransApps.Add(path);
                    continue;
                }
                NewTrack track = new NewTrack();
                track.FilePath = path;
                track.Title = Path.GetFileNameWithoutExtension(path);
                track.DBMediaType = GetMediaType(extension);
                bool supported = _supportFiles.Contains("*" + extension + ";");
                if (supported && MediaConverter.getInstence().CheckDeviceConvert(_pod, path, SupportVideoConvert, SupportAudioConvert, SupportVideo, SupportAudio) != 0)
                {
                    PrepareTracks.Add(track);
                }
                else
                {
                    ConvertTracks.Add(track);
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
        /// 媒体在设备媒体库中的类型，由分类及文件格式决定
        /// </summary>
        private MediaType GetMediaType(string extension)
        {
            bool isVideo = extension == ".mp4" || extension == ".m4v" || extension == ".mov";
            switch (_node)
            {
                case Nodes.Category_Movies:
                    return MediaType.Video;
                case Nodes.Category_MusicVideo:
                    return MediaType.MusicVideo;
                case Nodes.Category_TVShow:
                    return MediaType.TVShow;
                case Nodes.Category_HomeVideo:
                    return MediaType.HomeVideo;
                case Nodes.Category_PodCasts:
                    return isVideo ? MediaType.VideoPodcast : MediaType.Podcast;
                case Nodes.Category_Ringtone:
                    return MediaType.Ringtone;
                case Nodes.Category_Audiobook:
                    return MediaType.Audiobook;
                case Nodes.Category_iTunesU:
                    return isVideo ? MediaType.iTunesUVideo : MediaType.iTunesU;
                case Nodes.Category_VoiceMemos:
                    return MediaType.VoiceMemo;
                case Nodes.Category_iBooks:
                    return extension == ".pdf" ? MediaType.PDFBooks : MediaType.Books;
                default:
                    return isVideo ? MediaType.Video : MediaType.Audio;
            }
        }
    }
}
