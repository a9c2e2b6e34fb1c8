using System;
using System.Collections.Generic;
using LormeMex.Databinding;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// Orders by album, then track number, then title, using culture-sensitive string comparison.
    /// </summary>
    internal class AlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            // Only x is null-coalesced. A null y compares as smaller, since string.CompareTo(null)
            // returns a positive value.
            int result = (x.Album ?? string.Empty).CompareTo(y.Album);
            if (result != 0)
            {
                return result;
            }
            result = x.TrackNumber.CompareTo(y.TrackNumber);
            if (result != 0)
            {
                return result;
            }
            return (x.Title ?? string.Empty).CompareTo(y.Title);
        }
    }

    /// <summary>
    /// Same as AlbumTrackTitleComparer, with SortArtist compared first.
    /// </summary>
    internal class ArtistAlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            int result = (x.SortArtist ?? string.Empty).CompareTo(y.SortArtist);
            if (result != 0)
            {
                return result;
            }
            result = (x.Album ?? string.Empty).CompareTo(y.Album);
            if (result != 0)
            {
                return result;
            }
            result = x.TrackNumber.CompareTo(y.TrackNumber);
            if (result != 0)
            {
                return result;
            }
            return (x.Title ?? string.Empty).CompareTo(y.Title);
        }
    }
}
