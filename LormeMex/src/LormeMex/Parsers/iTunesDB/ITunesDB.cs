namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备的媒体数据库
    /// </summary>
    public class ITunesDB
    {
        public ITunesDB(IPod iPod)
        {
            DatabaseRoot = new DatabaseRoot(iPod);
        }

        public DatabaseRoot DatabaseRoot { get; private set; }
    }

    /// <summary>
    /// 媒体数据库的根：设备的播放列表
    /// </summary>
    public class DatabaseRoot
    {
        private readonly IPod _iPod;

        public DatabaseRoot(IPod iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// 播客按节目分组的播放列表（见 Playlist.Items）
        /// </summary>
        public PlaylistList GetPlaylistListV2()
        {
            return _iPod.Playlists;
        }
    }
}
