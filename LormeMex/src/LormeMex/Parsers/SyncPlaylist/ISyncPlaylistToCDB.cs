namespace LormeMex.Parsers.SyncPlaylist
{
    /// <summary>
    /// 把设备上新建、修改、删除的播放列表并入媒体库
    /// </summary>
    public interface ISyncPlaylistToCDB
    {
        /// <summary>
        /// 读出设备上播放列表的变化并应用到 IPod.Playlists
        /// </summary>
        void StartSync();

        /// <summary>
        /// 变化保存之后，删除设备上记录这些变化的文件
        /// </summary>
        void CleanUp();
    }
}
