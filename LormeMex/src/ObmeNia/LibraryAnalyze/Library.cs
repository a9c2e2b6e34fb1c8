using System;
using System.Collections.Generic;
using ObmeNia.Entity;

namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// A parsed iTunes library: the file header with the decoded body, and what ParseLibrary read
    /// from it.
    /// </summary>
    public class Library
    {
        /// <summary>
        /// The header; hdr.fileData is the decoded body the block offsets refer to.
        /// </summary>
        public Hdfm hdr;
        /// <summary>
        /// The text after the last block, read as Latin-1.
        /// </summary>
        public String path;
        public List<Playlist> playlists;
        public List<Podcast> podcasts;
        /// <summary>
        /// Tracks that have a location.
        /// </summary>
        public List<Track> tracks;
        public List<Artwork> artwork;

        public Library(Hdfm hdr, String path, List<Playlist> playlists, List<Podcast> podcasts, List<Track> tracks, List<Artwork> artwork)
        {
            this.hdr = hdr;
            this.path = path;
            this.playlists = playlists;
            this.podcasts = podcasts;
            this.tracks = tracks;
            this.artwork = artwork;
        }
    }
}
