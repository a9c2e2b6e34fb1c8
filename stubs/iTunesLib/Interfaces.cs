// Stand-in for the iTunes COM library (Interop.iTunesLib). iTunes is a host program that cannot run
// here; these are the iTunesLib types the project calls, with the members it calls. iTunesApp.cs
// holds an iTunes that keeps its library in memory.
using System;
using System.Collections;

namespace iTunesLib
{
    public enum ITPlaylistSearchField
    {
        ITPlaylistSearchFieldAll = 0,
        ITPlaylistSearchFieldVisible = 1,
        ITPlaylistSearchFieldArtists = 2,
        ITPlaylistSearchFieldAlbums = 3,
        ITPlaylistSearchFieldComposers = 4,
        ITPlaylistSearchFieldSongNames = 5
    }

    public interface IITTrack
    {
        string Name { get; set; }
        string Album { get; set; }
        string Artist { get; set; }
        int PlayedCount { get; set; }
        int Rating { get; set; }
        DateTime PlayedDate { get; set; }
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        DateTime ModificationDate { get; }
    }

    /// <summary>Tracks in order; the indexer is 1-based, as in iTunes, and gives null outside 1..Count.</summary>
    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public interface IITOperationStatus
    {
        IITTrackCollection Tracks { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; set; }
        /// <summary>1-based position among the source's playlists.</summary>
        int Index { get; }
        int playlistID { get; }
        IITTrackCollection Tracks { get; }
        /// <summary>Tracks whose searched fields contain searchText, ignoring case; null when none match.</summary>
        IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields);
    }

    public interface IITLibraryPlaylist : IITPlaylist
    {
        /// <summary>Adds a file to the library; null when nothing was added (missing, or already in the library).</summary>
        IITOperationStatus AddFile(string filePath);
        /// <summary>filePaths is an array of paths; null when nothing was added.</summary>
        IITOperationStatus AddFiles(ref object filePaths);
    }

    public interface IITUserPlaylist : IITPlaylist
    {
        /// <summary>Adds the file to the library when it is not there yet, and its track to this playlist.</summary>
        IITTrack AddFile(string filePath);
        IITOperationStatus AddFiles(ref object filePaths);
        IITTrack AddTrack(ref object iTrackToAdd);
    }

    public interface IITPlaylistCollection : IEnumerable
    {
    }

    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
    }

    public interface IITBrowserWindow
    {
        bool Minimized { get; set; }
        bool Maximized { get; set; }
        bool Zoomed { get; set; }
        bool Visible { get; set; }
    }
}
