using System.Collections.Generic;
using LormeMex.DataTypes;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备媒体库中的一个媒体（歌曲、视频、铃声、书籍…）
    /// </summary>
    public class Track
    {
        private List<long> _playlistPids = new List<long>();
        private List<TrackArtwork> _artworkList = new List<TrackArtwork>();

        public Track()
        {
            DateAdded = IPodDateTime.FromTimeStamp2001(0);
            DateLastModified = IPodDateTime.FromTimeStamp2001(0);
            DateLastPlayed = IPodDateTime.FromTimeStamp2001(0);
            Rating = new IPodRating(0);
        }

        /// <summary>
        /// 媒体库中的编号（item_pid）
        /// </summary>
        public long DBId { get; set; }

        /// <summary>
        /// 数据库行号
        /// </summary>
        public long sqlID { get; set; }

        public string PersistentID { get; set; }

        /// <summary>
        /// 媒体库中的艺术家、专辑艺术家与专辑编号
        /// </summary>
        public long Item_artist_pid { get; set; }

        public long Album_artist_pid { get; set; }

        public long Album_pid { get; set; }

        /// <summary>
        /// 封面缓存编号
        /// </summary>
        public long Artworkcacheid { get; set; }

        public MediaType MediaType { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Artist { get; set; }

        public string SortArtist { get; set; }

        public string AlbumArtist { get; set; }

        public string Composer { get; set; }

        public string Genre { get; set; }

        public string Comment { get; set; }

        public string DescriptionText { get; set; }

        public string GUID { get; set; }

        public uint Year { get; set; }

        public uint TrackNumber { get; set; }

        public uint TotalDiscCount { get; set; }

        public uint DiscNumber { get; set; }

        /// <summary>
        /// 专辑的曲目数
        /// </summary>
        public uint AlbumTrackCount { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        public IPodRating Rating { get; set; }

        public uint Bitrate { get; set; }

        public uint SampleRate { get; set; }

        public uint AudioChannels { get; set; }

        public uint BookmarkTime { get; set; }

        public uint PlayCount { get; set; }

        public IPodTrackLength Length { get; set; }

        public IPodDateTime DateAdded { get; set; }

        public IPodDateTime DateLastModified { get; set; }

        public IPodDateTime DateLastPlayed { get; set; }

        /// <summary>
        /// 设备上的文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 电脑上的源文件（导入的媒体）
        /// </summary>
        public string SrcFilePath { get; set; }

        /// <summary>
        /// 电脑上用户选的原文件（转换后导入时 SrcFilePath 为转换出的文件）
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 文件类型说明（如 "MPEG audio file"）
        /// </summary>
        public string FileType { get; set; }

        /// <summary>
        /// 媒体库记录的大小
        /// </summary>
        public IPodTrackSize FileSize { get; set; }

        /// <summary>
        /// 设备上实际文件的大小（文件不存在为 0）
        /// </summary>
        public IPodTrackSize _NewfileSize { get; set; }

        public bool FileIsExist { get; set; }

        public bool IsShow { get; set; }

        public bool IsVideo { get; set; }

        public bool IsDirty { get; set; }

        public bool IsUpdate { get; set; }

        public bool IsPurchaseFile { get; set; }

        public long BookSize { get; set; }

        /// <summary>
        /// 电脑上的封面路径
        /// </summary>
        public string ArtworkPath { get; set; }

        /// <summary>
        /// 设备上的封面路径
        /// </summary>
        public string DeviceArtworkPath { get; set; }

        /// <summary>
        /// 封面图片数据（书籍）
        /// </summary>
        public byte[] ArtworkByteData { get; set; }

        public List<TrackArtwork> ArtworkList
        {
            get { return _artworkList; }
        }

        /// <summary>
        /// 包含此媒体的播放列表编号
        /// </summary>
        public List<long> PlaylistPids
        {
            get { return _playlistPids; }
        }

        /// <summary>
        /// 书籍的包校验值（Books.plist 的 Package Hash）
        /// </summary>
        public string PackageHash { get; set; }

        #region 其他
        /// <summary>
        /// 播放的起始位置（毫秒）
        /// </summary>
        public uint StartTime { get; set; }

        /// <summary>
        /// 音量调整（-100 至 100）
        /// </summary>
        public int VolumeAdjustment { get; set; }

        /// <summary>
        /// 是否记住播放位置（1 为是）
        /// </summary>
        public byte RememberPlaybackPosition { get; set; }
        #endregion
    }
}
