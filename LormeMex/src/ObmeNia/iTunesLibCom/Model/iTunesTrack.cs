/*
 * Plain track record; SearchTrackInfo fills only Artist, Album and Name, leaving Enabled false and
 * Genre null.
 */
namespace ObmeNia.iTunesLibCom.Model
{
    public class iTunesTrack
    {
        public string Album { get; set; }
        public string Artist { get; set; }
        public bool Enabled { get; set; }
        public string Genre { get; set; }
        public string Name { get; set; }
    }
}
