/*
 * Provides two comparers for sorting tracks. One orders by album, then track number, then title,
 * and the other puts the sort artist ahead of those same keys. Each key is compared only when all
 * earlier keys tie. Strings are compared with string.CompareTo, which is culture-sensitive.
 */
using System;
using System.Collections.Generic;
using LormeMex.Databinding;

namespace LormeMex.Parsers.iTunesDB
{
    internal class AlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            // Both x and y are null-coalesced, so a null value compares as an empty string.
            int result = (x.Album ?? string.Empty).CompareTo(y.Album ?? string.Empty);
            if (result != 0)
            {
                return result;
            }
            // Reached only when the albums compare equal, so track order applies within an album.
            result = x.TrackNumber.CompareTo(y.TrackNumber);
            if (result != 0)
            {
                return result;
            }
            return (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);
        }
    }

    internal class ArtistAlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            // The artist is compared first, so albums with the same name by different artists stay
            // apart.
            int result = (x.SortArtist ?? string.Empty).CompareTo(y.SortArtist ?? string.Empty);
            if (result != 0)
            {
                return result;
            }
            result = (x.Album ?? string.Empty).CompareTo(y.Album ?? string.Empty);
            if (result != 0)
            {
                return result;
            }
            result = x.TrackNumber.CompareTo(y.TrackNumber);
            if (result != 0)
            {
                return result;
            }
            return (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);
        }
    }
}
