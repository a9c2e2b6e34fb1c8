/*
 * Models one album record in the binary track database, tagged "mhia", as a fixed header followed
 * by a list of MHOD child elements. Read fills the header fields and then reads as many children
 * through MHODFactory as the header's count gives. Write recomputes the section size with
 * GetSectionSize and writes the same fields in the same order, followed by each child. The written
 * child count and section size both come from the child list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LormeMex.Parsers.iTunesCDB;

namespace LormeMex.Parsers.iTunesDB
{
    public class AlbumListItem : BaseDatabaseElement
    {
        protected long _defaultTrackPid;
        protected bool _isDirty;
        protected long _pid;
        protected int _sortIndex;
        protected int _type;

        private List<BaseMHODElement> _childSections;

        internal AlbumListItem()
        {
            this._childSections = new List<BaseMHODElement>();
            this._identifier = "mhia".ToCharArray();
            this._headerSize = 0x58;
            this._requiredHeaderSize = 40;
            // The header is 0x58 = 88 bytes; Write emits 40 bytes of named fields, so 48 bytes of
            // padding follow them.
            this._unusedHeader = new byte[this._headerSize - this._requiredHeaderSize];
        }

        internal AlbumListItem(IPod iPod)
            : this()
        {
            this._iPod = iPod;
        }

        /// <summary>
        /// Returns the first child that is a UnicodeMHOD of the given type, or null when none
        /// matches.
        /// </summary>
        private UnicodeMHOD GetUnicodeChild(int type)
        {
            for (int i = 0; i < this._childSections.Count; i++)
            {
                if (this._childSections[i] is UnicodeMHOD && (this._childSections[i].Type == type))
                {
                    return (UnicodeMHOD)this._childSections[i];
                }
            }
            return null;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._identifier = reader.ReadChars(4);
            this._headerSize = reader.ReadInt32();
            base.ValidateHeader("mhia");
            this._sectionSize = reader.ReadInt32();
            // The count is used only for the loop below; on Write the list's Count takes its
            // place.
            int childCount = reader.ReadInt32();
            this._sortIndex = reader.ReadInt32();
            this._pid = reader.ReadInt64();
            this._type = reader.ReadInt32();
            this._defaultTrackPid = reader.ReadInt64();
            base.ReadToHeaderEnd(reader);
            // A count of zero leaves the list empty.
            for (int i = 0; i < childCount; i++)
            {
                BaseMHODElement item = MHODFactory.ReadMHOD(iPod, reader);
                this._childSections.Add(item);
            }
        }

        internal override int GetSectionSize()
        {
            // For example, an 88-byte header with children of 40 and 60 bytes gives 188.
            int size = this._headerSize;
            foreach (BaseMHODElement element in this._childSections)
            {
                size += element.GetSectionSize();
            }
            return size;
        }

        internal override void Write(BinaryWriter writer)
        {
            // This is recomputed before writing so the stored size matches the current children.
            this._sectionSize = this.GetSectionSize();
            writer.Write(this._identifier);
            writer.Write(this._headerSize);
            writer.Write(this._sectionSize);
            writer.Write(this._childSections.Count);
            writer.Write(this._sortIndex);
            writer.Write(this._pid);
            writer.Write(this._type);
            writer.Write(this._defaultTrackPid);
            // This fills the header from the 40 bytes written above out to the header size.
            writer.Write(this._unusedHeader);
            for (int i = 0; i < this._childSections.Count; i++)
            {
                _childSections[i].Write(writer);
            }
        }

        public long DefaultTrackPid
        {
            get { return this._defaultTrackPid; }
            set { this._defaultTrackPid = value; }
        }

        public long Pid
        {
            get { return this._pid; }
            set { this._pid = value; }
        }

        public int SortIndex
        {
            get { return this._sortIndex; }
            set { this._sortIndex = value; }
        }

        public int Type
        {
            get { return this._type; }
            set { this._type = value; }
        }
    }
}
