/*
 * Writes one "rths" record for a track. It holds start time, length in milliseconds, volume
 * adjustment, a file type code, a 256-byte ASCII path, bookmark time and flags, track and disc
 * numbers, and the track's DB id, padded with zero fields. The declared size is 0x174 bytes, the
 * same stride TrackListEntry uses to compute track offsets before any record is written.
 */
using System;
using System.IO;
using System.Text;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD.Shuffle3Gen
{
    class TrackEntry : BaseDatabaseElement
    {
        private int _entrySize;
        private string _fileName;
        private Track _track;

        public TrackEntry(Track track)
        {
            _track = track;
            _entrySize = 0x174;
            // TrimStart removes every leading slash before one is added, so "//a/b" and "a/b" both
            // become "/a/b".
            _fileName = "/" + track.FilePath.TrimStart('/');
        }

        /// <summary>
        /// Matches by substring. Any of AAC, MP4 or M4A, all upper or all lower case, gives 2, then
        /// WAV gives 4, and anything else gives 1. For example, "AAC audio file" gives 2 and "MPEG
        /// audio file" gives 1, while mixed case such as "Aac" matches neither list.
        /// </summary>
        private uint convetFiletype(string filetype)
        {
            string[] aacTypes = {"AAC", "MP4", "M4A", "aac", "mp4", "m4a"};
            string[] wavTypes = {"WAV", "wav"};
            foreach (string aacType in aacTypes)
            {
                if (filetype.Contains(aacType))
                {
                    return 2;
                }
            }
            foreach (string wavType in wavTypes)
            {
                if (filetype.Contains(wavType))
                {
                    return 4;
                }
            }
            return 1;
        }

        /// <summary>
        /// Backslashes become forward slashes. The ASCII bytes go into a zeroed 256-byte buffer, so
        /// shorter paths are zero-padded. Encoding.ASCII turns non-ASCII characters into '?', and a
        /// path over 256 bytes makes CopyTo throw.
        /// </summary>
        private byte[] GetSDFormatFileName()
        {
            _fileName = _fileName.Replace("\\", "/");
            byte[] array = new byte[0x100];
            Encoding.ASCII.GetBytes(_fileName).CopyTo(array, 0);
            return array;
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
            writer.Write("rths".ToCharArray());
            writer.Write(_entrySize);
            writer.Write(_track.StartTime);
            writer.Write(_track.Length.MilliSeconds);
            writer.Write(_track.VolumeAdjustment);
            writer.Write(convetFiletype(_track.FileType));
            writer.Write(GetSDFormatFileName());
            writer.Write(_track.BookmarkTime);
            writer.Write((byte) 0);
            writer.Write(_track.RememberPlaybackPosition);
            writer.Write((byte) 0);
            writer.Write((byte) 0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            // Track and disc numbers are cut to 16 bits here.
            writer.Write((short) _track.TrackNumber);
            writer.Write((short) _track.DiscNumber);
            writer.Write(0);
            writer.Write(0);
            writer.Write(_track.DBId);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        }
    }
}
