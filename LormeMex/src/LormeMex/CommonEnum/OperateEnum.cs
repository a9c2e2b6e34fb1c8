namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 播放列表的操作
    /// </summary>
    public enum OperateEnum
    {
        AddPlaylist,
        UpdatePlaylist,
        DelPlaylist,
        AddTrackToPlaylist,
        RemoveTrackToPlaylist
    }
}
