/*
 * Represents one "mhii" artist record: a fixed header holding sort index, pid, type and default
 * track pid, followed by child MHOD records. Read takes the header fields in order, skips the rest
 * of the header and lets MHODFactory parse as many children as the record count says. Write
 * recomputes the section size, then writes the same fields in the same order, the unused header
 * bytes and each child. A new item starts with an 80-byte header and an empty child list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    public class ArtistListItem : BaseDatabaseElement
    {
        #region Protected Fields

        protected long _defaultTrackPid;
        protected bool _isDirty;
        protected long _pid;
        protected int _sortIndex;
        protected int _type;

        #endregion Protected Fields

        #region Private Fields

        private List<BaseMHODElement> _mhodList;

        #endregion Private Fields

        #region Public Constructors

        internal ArtistListItem()
        {
            this._mhodList = new List<BaseMHODElement>();
            this._identifier = "mhii".ToCharArray();
            // The 40 required bytes match the fields written before the unused bytes: 4
            // identifier, 4 header size, 4 section size, 4 record count, 4 sort index, 8 pid, 4
            // type and 8 default track pid.
            this._headerSize = 80;
            this._requiredHeaderSize = 40;
            // 80 - 40 leaves 40 zero bytes of padding, so a new item's header is written at its
            // full 80 bytes.
            this._unusedHeader = new byte[this._headerSize - this._requiredHeaderSize];
        }

        internal ArtistListItem(IPod iPod)
            : this()
        {
            this._iPod = iPod;
        }
        #endregion Public Constructors

        #region Public Properties

        public long DefaultTrackPid
        {
            get { return _defaultTrackPid; }
            set { _defaultTrackPid = value; }
        }

        public long Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        public int SortIndex
        {
            get { return _sortIndex; }
            set { _sortIndex = value; }
        }
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }
        #endregion Public Properties

        #region Internal Methods
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._identifier = reader.ReadChars(4);
            this._headerSize = reader.ReadInt32();
            this.ValidateHeader("mhii");
            // The size read here is kept only until Write replaces it with a recomputed value.
            this._sectionSize = reader.ReadInt32();
            int recordCount = reader.ReadInt32();
            this._sortIndex = reader.ReadInt32();
            this._pid = reader.ReadInt64();
            this._type = reader.ReadInt32();
            this._defaultTrackPid = reader.ReadInt64();
            this.ReadToHeaderEnd(reader);
            // recordCount is not stored; on write the count comes from the child list.
            for (int i = 0; i < recordCount; i++)
            {
                BaseMHODElement item = MHODFactory.ReadMHOD(iPod, reader);
                this._mhodList.Add(item);
            }
        }

        internal override int GetSectionSize()
        {
            // Example: an 80-byte header with MHODs of 40 and 56 bytes gives 176.
            int size = this._headerSize;
            foreach (BaseMHODElement current in this._mhodList)
            {
                size += current.GetSectionSize();
            }
            return size;
        }

        internal override void Write(BinaryWriter writer)
        {
            // Computed first so the size field matches the children that follow.
            this._sectionSize = this.GetSectionSize();
            writer.Write(this._identifier);
            writer.Write(this._headerSize);
            writer.Write(this._sectionSize);
            writer.Write(this._mhodList.Count);
            writer.Write(this._sortIndex);
            writer.Write(this._pid);
            writer.Write(this._type);
            writer.Write(this._defaultTrackPid);
            writer.Write(this._unusedHeader);
            for (int i = 0; i < this._mhodList.Count; i++)
            {
                this._mhodList[i].Write(writer);
            }
        }

        #endregion Internal Methods
    }
}
