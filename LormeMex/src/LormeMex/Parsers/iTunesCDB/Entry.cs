/*
 * Holds the state of one catalog entry: its Id, its display Value, artwork cache and pid
 * references, flags for which kinds of media it has, and unknown and dirty markers. The shown code
 * only stores these values through auto-properties and does no checks, so any value can be set.
 */
namespace LormeMex.Parsers.iTunesCDB
{
    internal class Entry
    {
        public bool HasMovies
        {
            get;
            set;
        }

        public bool HasMusic
        {
            get;
            set;
        }

        public bool HasMusicVideos
        {
            get;
            set;
        }

        public bool HasSongs
        {
            get;
            set;
        }

        public long Id
        {
            get;
            set;
        }

        public bool IsUnknown
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get;
            set;
        }

        public long ArtworkCacheId
        {
            get;
            set;
        }

        public long ArtworkPid
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }
    }
}
