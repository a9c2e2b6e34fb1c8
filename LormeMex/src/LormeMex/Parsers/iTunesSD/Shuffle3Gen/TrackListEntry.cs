/*
 * Writes the track section: an "hths" header, a table of absolute offsets to every track record,
 * then one TrackEntry per track in the list's order. Each record is taken to be 0x174 bytes, so
 * the constructor computes every offset and the section's TotalSize before anything is written.
 * NewITunesSD uses TotalSize to place the playlist section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD.Shuffle3Gen
{
    class TrackListEntry : BaseDatabaseElement
    {
        private int _entrySize;
        private int _fixedSize;
        private int _totalSize;
        private int _trackcnt;
        private LormeMex.Parsers.iTunesDB.TrackList _tracklist;
        private byte[] _trackOffsets;
        private int _trackOffsetSize;

        public TrackListEntry(LormeMex.Parsers.iTunesDB.TrackList tl)
        {
            _tracklist = tl;
            _trackcnt = _tracklist.Count;
            _trackOffsetSize = _trackcnt*4;
            _fixedSize = 20;
            _entrySize = _fixedSize + _trackOffsetSize;
            _trackOffsets = new byte[_trackOffsetSize];
            // Offsets assume the section starts right after the 0x40-byte header, so the first
            // record sits at 0x40 + 20 + 4n. For example, 3 tracks put the records at 96, 468 and
            // 840.
            int firstTrackOffset = 0x40 + _entrySize;
            for (int i = 0; i < _trackcnt; i++)
            {
                BitConverter.GetBytes(firstTrackOffset + (i*0x174)).CopyTo(_trackOffsets, i*4);
            }
            _totalSize = _entrySize + (_trackcnt*0x174);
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
            // The header is 20 bytes, the magic plus four ints, which matches _fixedSize and so
            // the offsets computed above.
            writer.Write("hths".ToCharArray());
            writer.Write(_entrySize);
            writer.Write(_trackcnt);
            writer.Write(0);
            writer.Write(0);
            writer.Write(_trackOffsets);
            foreach (Track track in _tracklist)
            {
                new TrackEntry(track).Write(writer);
            }
        }

        public int TotalSize
        {
            get
            {
                return _totalSize;
            }
            set
            {
                _totalSize = value;
            }
        }
    }
}
