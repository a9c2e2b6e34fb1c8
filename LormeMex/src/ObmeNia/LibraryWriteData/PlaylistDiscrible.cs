/*
 * Mutable record for one playlist to import: its name and ID, the track IDs it holds, whether it
 * is a system playlist, and an integer result code stored after import.
 */
using System.Collections.Generic;

namespace ObmeNia.LibraryWriteData
{
    public class PlaylistDiscrible
    {

        public int IsSuccess
        {
            get;
            set;
        }

        public bool IsSystemPlaylist
        {
            get;
            set;
        }



        public List<int> Items
        {
            get;
            set;
        }

        public long PlaylistID
        {
            get;
            set;
        }

        public string PlaylistName
        {
            get;
            set;
        }





    }
}
