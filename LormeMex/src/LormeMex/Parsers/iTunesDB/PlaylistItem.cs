namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 播放列表中的一项：一个媒体，或播客列表中一个节目的分组项
    /// </summary>
    public class PlaylistItem
    {
        private readonly long _trackId;

        public PlaylistItem(long trackId)
        {
            _trackId = trackId;
        }

        internal static PlaylistItem CreatePodcastGroup(int groupId, long groupDBId)
        {
            PlaylistItem group = new PlaylistItem(0);
            group.IsPodcastGroup = true;
            group.GroupId = groupId;
            group.GroupDBId = groupDBId;
            return group;
        }

        public bool IsPodcastGroup { get; private set; }

        /// <summary>
        /// 分组项的编号；各集以 PodcastGroupParentId 指向它
        /// </summary>
        public int GroupId { get; private set; }

        /// <summary>
        /// 分组项在媒体库中的编号（节目的专辑编号）
        /// </summary>
        public long GroupDBId { get; private set; }

        public int PodcastGroupParentId { get; set; }

        /// <summary>
        /// 项目的媒体（ResolveTrack 之后）
        /// </summary>
        public Track Track { get; private set; }

        /// <summary>
        /// 从设备的媒体列表中找出项目的媒体
        /// </summary>
        public void ResolveTrack(IPod iPod)
        {
            Track = iPod.Tracks.FindByDBId(_trackId);
        }
    }
}
