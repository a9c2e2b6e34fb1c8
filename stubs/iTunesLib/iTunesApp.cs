// Stand-in for the iTunes COM library (Interop.iTunesLib): the running iTunes. Every iTunesApp
// reaches the same library, which lives in memory for the life of the process: tracks are files
// added by path (a file is in the library at most once), the library playlist holds every track,
// user playlists hold tracks in the order added. A track's name is its file name without extension;
// its modification date is the file's. The library folder is the one named by the environment
// variable ITUNESLIB_FOLDER, else "iTunes" in the user's music folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public class iTunesApp
    {
        private bool quit;

        public IITLibraryPlaylist LibraryPlaylist
        {
            get { Running(); return Library.Main; }
        }

        public IITSource LibrarySource
        {
            get { Running(); return new Source(); }
        }

        public IITBrowserWindow BrowserWindow
        {
            get { Running(); return Library.Window; }
        }

        public string LibraryXMLPath
        {
            get
            {
                Running();
                string folder = Environment.GetEnvironmentVariable("ITUNESLIB_FOLDER");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
                }
                return Path.Combine(folder, "iTunes Music Library.xml");
            }
        }

        /// <summary>Always makes a new user playlist, even when one has that name.</summary>
        public IITPlaylist CreatePlaylist(string playlistName)
        {
            Running();
            UserPlaylist playlist = new UserPlaylist(Library.NextId(), playlistName);
            Library.Playlists.Add(playlist);
            return playlist;
        }

        /// <summary>iTunes quits; this object is disconnected. The library stays for the next iTunesApp.</summary>
        public void Quit()
        {
            Running();
            quit = true;
        }

        private void Running()
        {
            if (quit)
            {
                throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
            }
        }
    }

    internal static class Library
    {
        internal static readonly List<Track> Tracks = new List<Track>();
        internal static readonly List<Playlist> Playlists = new List<Playlist>();
        internal static readonly LibraryPlaylist Main;
        internal static readonly BrowserWindow Window = new BrowserWindow();
        private static int lastId;

        static Library()
        {
            Main = new LibraryPlaylist(NextId());
            Playlists.Add(Main);
        }

        internal static int NextId()
        {
            return ++lastId;
        }

        internal static Track Find(string filePath)
        {
            string location = Path.GetFullPath(filePath);
            return Tracks.FirstOrDefault(t => t.Location == location);
        }

        /// <summary>The new track of a file, or null when the file is missing or already in the library.</summary>
        internal static Track Import(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath) || Find(filePath) != null)
            {
                return null;
            }
            Track track = new Track(NextId(), Path.GetFullPath(filePath));
            Tracks.Add(track);
            return track;
        }

        /// <summary>The paths of a COM array argument.</summary>
        internal static IEnumerable<string> Paths(object filePaths)
        {
            IEnumerable items = filePaths as IEnumerable;
            if (items == null || filePaths is string)
            {
                throw new ArgumentException("An array of file paths is expected.", "filePaths");
            }
            return items.Cast<object>().Where(p => p != null).Select(p => p.ToString());
        }

        internal static IITOperationStatus Status(List<Track> tracks)
        {
            return tracks.Count == 0 ? null : new OperationStatus(tracks);
        }
    }

    internal class Track : IITFileOrCDTrack
    {
        internal readonly int Id;

        internal Track(int id, string location)
        {
            Id = id;
            Location = location;
            Name = Path.GetFileNameWithoutExtension(location);
            Album = "";
            Artist = "";
        }

        public string Name { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public int PlayedCount { get; set; }
        public int Rating { get; set; }
        public DateTime PlayedDate { get; set; }
        public string Location { get; private set; }

        public DateTime ModificationDate
        {
            get { return File.GetLastWriteTime(Location); }
        }
    }

    internal class TrackCollection : IITTrackCollection
    {
        private readonly List<Track> tracks;

        internal TrackCollection(IEnumerable<Track> tracks)
        {
            this.tracks = tracks.ToList();
        }

        public int Count
        {
            get { return tracks.Count; }
        }

        public IITTrack this[int index]
        {
            get { return index >= 1 && index <= tracks.Count ? tracks[index - 1] : null; }
        }

        public IEnumerator GetEnumerator()
        {
            return tracks.GetEnumerator();
        }
    }

    internal class OperationStatus : IITOperationStatus
    {
        private readonly List<Track> tracks;

        internal OperationStatus(List<Track> tracks)
        {
            this.tracks = tracks;
        }

        public IITTrackCollection Tracks
        {
            get { return new TrackCollection(tracks); }
        }
    }

    internal abstract class Playlist : IITPlaylist
    {
        private readonly int id;

        protected Playlist(int id, string name)
        {
            this.id = id;
            Name = name;
        }

        public string Name { get; set; }

        public int Index
        {
            get { return Library.Playlists.IndexOf(this) + 1; }
        }

        public int playlistID
        {
            get { return id; }
        }

        public IITTrackCollection Tracks
        {
            get { return new TrackCollection(Items); }
        }

        protected abstract IEnumerable<Track> Items { get; }

        public IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields)
        {
            string text = searchText ?? "";
            List<Track> found = Items.Where(t => Fields(t, searchFields).Any(f => f != null && f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            return found.Count == 0 ? null : new TrackCollection(found);
        }

        /// <summary>The fields a search looks in; the stand-in keeps no composers.</summary>
        private static string[] Fields(Track t, ITPlaylistSearchField searchFields)
        {
            switch (searchFields)
            {
                case ITPlaylistSearchField.ITPlaylistSearchFieldArtists:
                    return new[] { t.Artist };
                case ITPlaylistSearchField.ITPlaylistSearchFieldAlbums:
                    return new[] { t.Album };
                case ITPlaylistSearchField.ITPlaylistSearchFieldSongNames:
                    return new[] { t.Name };
                case ITPlaylistSearchField.ITPlaylistSearchFieldComposers:
                    return new string[0];
                default:
                    return new[] { t.Name, t.Artist, t.Album };
            }
        }
    }

    internal class LibraryPlaylist : Playlist, IITLibraryPlaylist
    {
        internal LibraryPlaylist(int id)
            : base(id, "Library")
        {
        }

        protected override IEnumerable<Track> Items
        {
            get { return Library.Tracks; }
        }

        public IITOperationStatus AddFile(string filePath)
        {
            Track track = Library.Import(filePath);
            return Library.Status(track == null ? new List<Track>() : new List<Track> { track });
        }

        public IITOperationStatus AddFiles(ref object filePaths)
        {
            return Library.Status(Library.Paths(filePaths).Select(Library.Import).Where(t => t != null).ToList());
        }
    }

    internal class UserPlaylist : Playlist, IITUserPlaylist
    {
        private readonly List<Track> items = new List<Track>();

        internal UserPlaylist(int id, string name)
            : base(id, name)
        {
        }

        protected override IEnumerable<Track> Items
        {
            get { return items; }
        }

        public IITTrack AddFile(string filePath)
        {
            Track track = Library.Import(filePath);
            if (track == null && !string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                track = Library.Find(filePath);
            }
            if (track != null)
            {
                items.Add(track);
            }
            return track;
        }

        public IITOperationStatus AddFiles(ref object filePaths)
        {
            return Library.Status(Library.Paths(filePaths).Select(AddFile).Where(t => t != null).Cast<Track>().ToList());
        }

        public IITTrack AddTrack(ref object iTrackToAdd)
        {
            Track track = iTrackToAdd as Track;
            if (track == null || !Library.Tracks.Contains(track))
            {
                throw new ArgumentException("Not a track of this library.", "iTrackToAdd");
            }
            items.Add(track);
            return track;
        }
    }

    internal class Source : IITSource
    {
        public IITPlaylistCollection Playlists
        {
            get { return new PlaylistCollection(); }
        }
    }

    internal class PlaylistCollection : IITPlaylistCollection
    {
        private readonly List<Playlist> playlists = Library.Playlists.ToList();

        public IEnumerator GetEnumerator()
        {
            return playlists.GetEnumerator();
        }
    }

    internal class BrowserWindow : IITBrowserWindow
    {
        public bool Minimized { get; set; }
        public bool Maximized { get; set; }
        public bool Zoomed { get; set; }
        public bool Visible { get; set; } = true;
    }
}
