/*
 * Holds the album records of an "mhla" section and moves them between a binary stream and memory.
 * Read validates the header against "mhla", takes the item count from the header, skips to the
 * header's end and parses that many AlbumListItem records back to back. Write emits the header
 * with the live item count, followed by each item in list order. GetSectionSize adds the stored
 * header size to the children's current sizes, so it follows removals. Remove needs the iPod given
 * to the constructor and sets the dirty flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeMex.Parsers.iTunesDB
{
    public class AlbumList : BaseDatabaseElement
    {
        #region Private Fields

        private     bool _isDirty;
        private List<AlbumListItem> _items;

        #endregion Private Fields

        internal AlbumList()
        {
            _items             = new List<AlbumListItem>();
            _requiredHeaderSize = 12;
        }

        internal override int GetSectionSize()
        {
            // Example: a 12-byte header with two items of 40 and 52 bytes gives 104.
            return _headerSize + _items.Sum(i => i.GetSectionSize());
        }

        internal AlbumList(IPod iPod) : this()
        {
            _iPod = iPod;
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public IEnumerator<AlbumListItem> GetEnumerator()
        {
            // Items come back in list order; calling Remove while enumerating makes the next step
            // throw InvalidOperationException, as List enumeration does.
            foreach (AlbumListItem albumListItem in _items)
            {
                yield return albumListItem;
            }
            yield break;
        }

        internal AlbumListItem GetAlbumByPid(long pid)
        {
            // Linear scan that returns the first item whose Pid matches, or null when none does.
            foreach (AlbumListItem albumListItem in _items)
            {
                if (albumListItem.Pid == pid)
                {
                    return albumListItem;
                }
            }
            return null;
        }

        internal bool IsDirty()
        {
            return _isDirty;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhla");
            // The count is read before ReadToHeaderEnd, so it lies inside the header; the loop
            // then reads exactly that many items directly after the header.
            int itemCount = reader.ReadInt32();
            ReadToHeaderEnd(reader);
            for (int i = 0; i < itemCount; i++)
            {
                AlbumListItem albumListItem = new AlbumListItem();
                albumListItem.Read(iPod, reader);
                _items.Add(albumListItem);
            }
        }

        public bool Remove(AlbumListItem item)
        {
            _iPod.AssertIsWritable();
            // Returns true whether or not List.Remove found the item, and the flag is set in both
            // cases.
            _items.Remove(item);
            _isDirty = true;
            return true;
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_identifier);
            writer.Write(_headerSize);
            // The count comes from the list at write time rather than from the value read, so
            // removed items are not counted.
            writer.Write(_items.Count);
            writer.Write(_unusedHeader);
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Write(writer);
            }
        }
    }
}
