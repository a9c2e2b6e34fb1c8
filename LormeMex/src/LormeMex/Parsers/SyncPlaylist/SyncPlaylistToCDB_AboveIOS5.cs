namespace LormeMex.Parsers.SyncPlaylist
{
    /// <summary>
    /// 无线同步 (AirSync) 的设备：读 iTunes 文件夹中的 OnTheGoPlaylist 文件；把播放列表直接存在媒体库中的设备不留这些文件，
    /// 媒体库不变
    /// </summary>
    class SyncPlaylistToCDB_AboveIOS5 : SnycPlaylistToCDB_BelowIOS4
    {
        public SyncPlaylistToCDB_AboveIOS5(IPod iPod)
            : base(iPod)
        {
        }
    }
}
