using System.Collections.Generic;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备上的播放列表
    /// </summary>
    public class PlaylistList : List<Playlist>
    {
    }
}
