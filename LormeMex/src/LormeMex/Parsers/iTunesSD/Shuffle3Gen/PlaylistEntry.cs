/*
 * Writes one "lphs" playlist record: sizes, counts, the playlist id, a type code and the sorted
 * indexes of its tracks in the track section. Which tracks are included depends on the kind.
 * Podcast playlists keep podcast and video podcast tracks, and audiobook playlists keep audiobook
 * tracks. All other playlists keep only tracks of neither kind. The constructor precomputes the
 * counts and EntrySize so that PlayListListEntry can build its offset table before any record is
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD.Shuffle3Gen
{
    class PlaylistEntry : BaseDatabaseElement
    {
        private int _audiobookTrackcnt;
        private int _entrySize;
        private int _normalcnt;
        private Playlist _pl;
        private int _podcastTrackcnt;
        private LormeMex.Parsers.iTunesDB.TrackList _tl;
        private int _totalcnt;
        private int _trackcnt;

        public PlaylistEntry(LormeMex.Parsers.iTunesDB.TrackList tl, Playlist pl)
        {
            _tl = tl;
            _pl = pl;
            _podcastTrackcnt =
                        _pl.Tracks.Count(
                            p => (p.MediaType == MediaType.Podcast || p.MediaType == MediaType.VideoPodcast));
            _audiobookTrackcnt =
                        _pl.Tracks.Count(
                            p => (p.MediaType == MediaType.Audiobook));
            _trackcnt = _pl.Tracks.Count();
            // _totalcnt is the number of indexes Write emits. _normalcnt holds the tracks of other
            // kinds for podcast and audiobook playlists, and equals _totalcnt otherwise. For
            // example, a podcast playlist of 5 tracks, 4 of them podcasts, gives total 4 and
            // normal 1.
            if (_pl.IsPodcastPlaylist)
            {
                _totalcnt = _podcastTrackcnt;
                _normalcnt = _trackcnt - _podcastTrackcnt;
            }
            else if (_pl.IsAudiobookPlaylist)
            {
                _totalcnt = _audiobookTrackcnt;
                _normalcnt = _trackcnt - _audiobookTrackcnt;
            }
            else
            {
                _totalcnt = (_trackcnt - _podcastTrackcnt) - _audiobookTrackcnt;
                _normalcnt = _totalcnt;
            }
            // The record is a fixed 0x2c bytes plus one int per included track. For example, 4
            // tracks give 44 + 16 = 60.
            _entrySize = 0x2c + (_totalcnt*4);
        }

        internal override int GetSectionSize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override void Write(BinaryWriter writer)
        {
            // Type codes are master 1, normal 2, podcast 3 and audiobook 4. The master test comes
            // first, so it wins over the other flags.
            uint playlistType;
            if (_pl.IsMaster)
            {
                playlistType = 1;
            }
            else if (_pl.IsPodcastPlaylist)
            {
                playlistType = 3;
            }
            else if (_pl.IsAudiobookPlaylist)
            {
                playlistType = 4;
            }
            else
            {
                playlistType = 2;
            }
            writer.Write("lphs".ToCharArray());
            writer.Write(_entrySize);
            writer.Write(_totalcnt);
            writer.Write(_normalcnt);
            if (_pl.IsMaster)
            {
                // The master record writes an 8-byte zero in place of its playlist id.
                writer.Write((long) 0L);
            }
            else
            {
                writer.Write(_pl.Id);
            }
            writer.Write(playlistType);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            var list = new List<int>();
            foreach (Track track in _pl.Tracks)
            {
                // Skips tracks that do not belong to this playlist's kind. The rules mirror the
                // constructor's counts, so the number of indexes written matches _totalcnt and the
                // size in _entrySize.
                if (!(((_pl.IsPodcastPlaylist && ((track.MediaType == MediaType.Podcast) || (track.MediaType == MediaType.VideoPodcast))) || (_pl.IsAudiobookPlaylist && (track.MediaType == MediaType.Audiobook))) || (((!_pl.IsPodcastPlaylist && !_pl.IsAudiobookPlaylist) && (track.MediaType != MediaType.Podcast)) && ((track.MediaType != MediaType.VideoPodcast) && (track.MediaType != MediaType.Audiobook)))))
                {
                    continue;
                }
                // The index is the track's position in the TrackList that TrackListEntry writes in
                // the same order.
                int trackIndex = _tl.GetTrackIndex(track);
                list.Add(trackIndex);
            }
            // Indexes are written in ascending order, not in the playlist's own track order.
            list.Sort();
            foreach (int index in list)
            {
                writer.Write(index);
            }
        }

        public int EntrySize
        {
            get
            {
                return _entrySize;
            }
            set
            {
                _entrySize = value;
            }
        }

        public Playlist Playlist
        {
            get
            {
                return _pl;
            }
        }
    }
}
