namespace ObmeNia.Model.TableDicrible
{
    /// <summary>
    /// A device file on its way into iTunes: its track id on the device, whether it was already in
    /// the library, and the path of the iTunes track it was matched with after the import.
    /// </summary>
    public class ImportFileDiscrible
    {
        public bool IsExsit
        {
            get;
            set;
        }

        public string MatchediTunesTrackPath
        {
            get;
            set;
        }

        public int TrackID
        {
            get;
            set;
        }
    }
}
