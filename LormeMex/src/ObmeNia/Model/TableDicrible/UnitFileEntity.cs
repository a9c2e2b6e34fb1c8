using System;

namespace ObmeNia.Model.TableDicrible
{
    /// <summary>
    /// One file to import into iTunes: its local path, the MD5 of its content (32 upper-case hex
    /// digits), the tags it is matched by, the play data to copy onto the iTunes track, and the
    /// description that receives the matched track's path.
    /// </summary>
    public class UnitFileEntity
    {
        public ImportFileDiscrible DiscribleFile
        {
            get;
            set;
        }

        public string FileaPth
        {
            get;
            set;
        }

        public string Md5Code
        {
            get;
            set;
        }

        public int PlayedCount
        {
            get;
            set;
        }

        public DateTime PlayedDate
        {
            get;
            set;
        }

        public int Rating
        {
            get;
            set;
        }

        public string TrackAlbum
        {
            get;
            set;
        }

        public string TrackArtist
        {
            get;
            set;
        }

        public string TrackName
        {
            get;
            set;
        }
    }
}
