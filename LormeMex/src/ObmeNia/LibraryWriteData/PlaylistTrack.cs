/*
 * Pairs a music file path with a playlist name; both properties start as empty strings rather than
 * null, so they are null only if a caller assigns null.
 */
namespace ObmeNia.LibraryWriteData
{
    public class PlaylistTrack
    {
        private string _musicpath = "";

        /// <summary>
        /// 音乐路径
        /// </summary>
        public string Musicpath
        {
            get { return _musicpath; }
            set { _musicpath = value; }
        }

        private string _playlistname = "";

        /// <summary>
        /// 列表名称
        /// </summary>
        public string Playlistname
        {
            get { return _playlistname; }
            set { _playlistname = value; }
        }
    }
}
