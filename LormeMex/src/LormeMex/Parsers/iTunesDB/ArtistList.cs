/*
 * Holds the artist records of an "mhli" section. Read runs the base read, validates the header
 * against "mhli", reads the item count from the header, skips the rest of the header and parses
 * that many ArtistListItem records. Write emits identifier, header size, current count, the unused
 * header bytes and then each item. Items are reached by index and counted through Count. The
 * constructor creates the list empty so Read can append to it.
 */
using System.Collections.Generic;
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    public class ArtistList : BaseDatabaseElement
    {
        #region Private Fields

        private bool _isDirty = false;
        private List<ArtistListItem> _items;

        #endregion Private Fields

        #region Public Constructors

        internal ArtistList()
        {
            this._requiredHeaderSize = 12;
            this._items = new List<ArtistListItem>();
        }

        internal ArtistList(IPod iPod)
            : this()
        {
            this._iPod = iPod;
        }

        #endregion Public Constructors

        #region Public Properties

        public int Count
        {
            get
            {
                return this._items.Count;
            }
        }
        /// <summary>
        /// The index must lie between 0 and Count - 1; any other value throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public ArtistListItem this[int index]
        {
            get
            {
                return this._items[index];
            }
        }

        #endregion Public Properties

        #region Internal Methods
        internal bool IsDirty()
        {
            return this._isDirty;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            // base.Read runs before any field of this section is read.
            base.Read(iPod, reader);
            this._identifier = reader.ReadChars(4);
            this._headerSize = reader.ReadInt32();
            this.ValidateHeader("mhli");
            int itemCount = reader.ReadInt32();
            this.ReadToHeaderEnd(reader);
            // Each item is parsed by ArtistListItem.Read, which reads its header and its child
            // records before the next item starts.
            for (int i = 0; i < itemCount; i++)
            {
                ArtistListItem artistListItem = new ArtistListItem();
                artistListItem.Read(iPod, reader);
                this._items.Add(artistListItem);
            }
        }

        internal override int GetSectionSize()
        {
            return 0;
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_identifier);
            writer.Write(_headerSize);
            // The count is taken from the list at write time.
            writer.Write(this._items.Count);
            writer.Write(this._unusedHeader);
            for (int i = 0; i < this._items.Count; i++)
            {
                this._items[i].Write(writer);
            }
        }

        #endregion Internal Methods
    }
}
