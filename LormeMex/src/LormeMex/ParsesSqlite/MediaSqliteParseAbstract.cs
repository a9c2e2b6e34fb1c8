/*
 * Abstract base for code that reads a media library from SQLite into two in-memory lists, one of
 * PlaylistFromSqlite and one of TrackFromSqlite, alongside a protected IPod reference. Subclasses
 * supply the database work: opening and closing, querying, deleting playlists or tracks by pid,
 * merging similar entries, updating locations and saving. Callers read or replace the lists
 * through the two properties.
 */
namespace LormeMex.ParsesSqlite
{
    using System.Collections.Generic;

    public abstract class MediaSqliteParseAbstract
    {
        protected IPod _iPod;
        /// <summary>
        /// Both lists start empty, so the properties are non-null before a subclass fills them; the
        /// setters can replace them with any reference, including null.
        /// </summary>
        protected List<PlaylistFromSqlite> _playlistList = new List<PlaylistFromSqlite>();
        protected List<TrackFromSqlite> _trackList = new List<TrackFromSqlite>();

        protected MediaSqliteParseAbstract()
        {
        }

        public abstract bool CleanPlaylist(Dictionary<object, System.Array> SimilarPlaylist);
        public abstract bool CleanTrack(Dictionary<object, System.Array> SimilarTrack);
        public abstract void CloseDB();
        public abstract bool DeletePlaylistByPid(long pid);
        public abstract bool DeleteTrackByPid(long pid, string filePath);
        public abstract void OpenDB();
        public abstract void QueryMediaLibrary();
        public abstract bool Save();
        public abstract void UpdateLocationsCbk();

        public List<PlaylistFromSqlite> PlaylistList
        {
            get
            {
                return this._playlistList;
            }
            set
            {
                this._playlistList = value;
            }
        }

        public List<TrackFromSqlite> TrackList
        {
            get
            {
                return this._trackList;
            }
            set
            {
                this._trackList = value;
            }
        }
    }
}
