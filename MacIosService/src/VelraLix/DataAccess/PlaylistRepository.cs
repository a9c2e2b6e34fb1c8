using LormeMex;
using LormeMex.Databinding;
using LormeMex.Parsers.iTunesDB;

namespace VelraLix.DataAccess
{
    /// <summary>
    /// 设备上的播放列表，每次初始化时从设备重新读取
    /// </summary>
    public class PlaylistRepository
    {
        private readonly DataBoundList<Playlist> _playlistData = new DataBoundList<Playlist>();

        public static PlaylistRepository CreateInstence()
        {
            return new PlaylistRepository();
        }

        public DataBoundList<Playlist> PlaylistData
        {
            get { return _playlistData; }
        }

        public void InitPlaylistRepository(IPod ipod)
        {
            ipod.RefreshMusic();
            _playlistData.Clear();
            foreach (Playlist playlist in ipod.Playlists)
            {
                _playlistData.Add(playlist);
            }
        }
    }
}
