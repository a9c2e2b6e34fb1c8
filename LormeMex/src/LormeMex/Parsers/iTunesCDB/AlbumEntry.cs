/*
 * Extends Entry with an artist id and a representative pid.
 */
namespace LormeMex.Parsers.iTunesCDB
{
    internal class AlbumEntry : Entry
    {
        public long ArtistId { get; set; }

        public long RepresentativePid { get; set; }
    }
}
