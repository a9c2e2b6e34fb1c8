namespace LormeMex.Parsers.SyncPlaylist
{
    /// <summary>
    /// iOS 4 设备：设备上做的播放列表与更早的系统一样记在 iTunes 文件夹的 OnTheGoPlaylist 文件中
    /// </summary>
    class SyncPlaylistToCDB_BelowIOS5 : SnycPlaylistToCDB_BelowIOS4
    {
        public SyncPlaylistToCDB_BelowIOS5(IPod iPod)
            : base(iPod)
        {
        }
    }
}
