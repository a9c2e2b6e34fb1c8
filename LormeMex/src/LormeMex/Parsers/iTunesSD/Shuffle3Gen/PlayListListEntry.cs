/*
 * Writes the playlist section. It starts with an "hphs" header holding the playlist count and the
 * index of the first normal, podcast and audiobook playlist. An offset table follows, with one
 * absolute stream offset per playlist, and then each playlist's PlaylistEntry. The constructor
 * skips playlists with no tracks and counts each kind. Write relies on those counts and on each
 * entry's precomputed EntrySize to fill the table before any entry is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeMex.Databinding;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD.Shuffle3Gen
{
    class PlayListListEntry : BaseDatabaseElement
    {
        private int _audiobookscnt;
        private int _mastercnt;
        private int _normalcnt;
        private List<PlaylistEntry> _playlistEntrys = new List<PlaylistEntry>();
        private int _playlistcnt;
        private DataBoundList<Playlist> _pll;
        private int _podcastscnt;

        public PlayListListEntry(LormeMex.Parsers.iTunesDB.TrackList tl, DataBoundList<Playlist> pll)
        {
            _pll = pll;
            foreach (Playlist playlist in _pll)
            {
                if ((playlist.Tracks == null) || (playlist.Tracks.Count() == 0))
                {
                    continue;
                }
                _playlistcnt++;
                _playlistEntrys.Add(new PlaylistEntry(tl, playlist));
                if (playlist.IsMaster)
                {
                    _mastercnt++;
                }
                else if (playlist.IsPodcastPlaylist)
                {
                    _podcastscnt++;
                }
                else if (playlist.IsAudiobookPlaylist)
                {
                    _audiobookscnt++;
                }
            }
            // Normal playlists are whatever is left after the other kinds. For example, 5 written
            // playlists with 1 master, 1 podcast and 1 audiobook leave 2.
            _normalcnt = ((_playlistcnt - _podcastscnt) - _audiobookscnt) - _mastercnt;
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
            writer.Write("hphs".ToCharArray());
            writer.Write(0x1c);
            writer.Write((short) _playlistcnt);
            writer.Write((short) 0);
            // Each index field is 0xFFFF when that kind is absent. The values assume NewITunesSD's
            // order of master, normals, podcasts, audiobooks. With 1 master, 2 normals, 1 podcast
            // and 1 audiobook, the podcast index is 5-1-1 = 3, the normal index is 1 and the
            // audiobook index is 5-1 = 4.
            if (_podcastscnt > 0)
            {
                writer.Write((short) ((_playlistcnt - _podcastscnt) - _audiobookscnt));
            }
            else
            {
                writer.Write(new byte[] {0xff, 0xff});
            }
            if (_normalcnt > 0)
            {
                writer.Write((short) 1);
            }
            else
            {
                writer.Write(new byte[] {0xff, 0xff});
            }
            if (_audiobookscnt > 0)
            {
                writer.Write((short) (_playlistcnt - _audiobookscnt));
            }
            else
            {
                writer.Write(new byte[] {0xff, 0xff});
            }
            writer.Write((short) 0);
            // Offsets are absolute stream positions. The table starts here, so the first entry
            // begins 4 bytes per playlist later. For example, at position 1232 with 3 playlists it
            // starts at 1244, and each following offset adds the previous entry's EntrySize.
            long position = writer.BaseStream.Position;
            int offsetTableSize = _playlistcnt*4;
            int entryOffset = ((int) position) + offsetTableSize;
            foreach (PlaylistEntry entry in _playlistEntrys)
            {
                writer.Write(entryOffset);
                int entrySize = entry.EntrySize;
                entryOffset += entrySize;
            }
            foreach (PlaylistEntry playlistEntry in _playlistEntrys)
            {
                playlistEntry.Write(writer);
            }
        }
    }
}
