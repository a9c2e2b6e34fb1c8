/*
 * Stores a text record with a position value, two unlabelled integers and optional trailing bytes.
 * Read starts at the body, so the record's header fields must already be set. The body holds four
 * 32-bit values, then the text as UTF-16 little-endian bytes, then any bytes the section size
 * still covers. Write emits the base header and then the body in the same order. GetSectionSize
 * adds up the same parts, so the size matches what is written.
 */
using System.IO;
using System.Text;

namespace LormeMex.Parsers.iTunesDB
{
    internal class NewMHOD : StringMHOD
    {
        #region Protected Fields

        protected int _position;

        #endregion Protected Fields

        #region Private Fields

        private int _dataLength;
        private string _data;
        private int _unknown1;
        private int _unknown2;
        private byte[] _trailingData;

        #endregion Private Fields

        #region Public Properties

        public override string Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        public int Position
        {
            get
            {
                return this._position;
            }
            set
            {
                this._position = value;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public NewMHOD()
        {
            // A new record starts with position 1, empty text and _unknown1 set to 1.
            this._position = 1;
            this._dataLength = 0;
            this._data = string.Empty;
            this._unknown1 = 1;
        }

        public NewMHOD(int type)
            : this()
        {
            this._type = type;
        }

        #endregion Public Constructors

        #region Internal Methods

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            // _sectionSize and _headerSize are not read here; they must already hold this record's
            // values before the call.
            this._position = reader.ReadInt32();
            this._dataLength = reader.ReadInt32();
            this._unknown1 = reader.ReadInt32();
            this._unknown2 = reader.ReadInt32();
            // _dataLength counts bytes, two per UTF-16 code unit.
            byte[] textBytes = reader.ReadBytes(this._dataLength);
            this._data = System.Text.Encoding.Unicode.GetString(textBytes);
            // Any part of the section beyond the header, the 16 bytes of integers and the text is
            // kept raw. Example: section 60, header 24 and 10 text bytes give 60 - (10 + 24 + 16)
            // = 10 trailing bytes; a result of zero or less reads nothing.
            int trailingLength = this._sectionSize - (this._dataLength + this._headerSize + 16);
            if (trailingLength > 0)
            {
                this._trailingData = reader.ReadBytes(trailingLength);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            byte[] textBytes = new byte[0];
            if (this._data != null)
            {
                textBytes = System.Text.Encoding.Unicode.GetBytes(this._data);
            }
            writer.Write(this._position);
            // The length written is the byte count of the encoded text, not its character count;
            // null text is written as zero bytes.
            writer.Write(textBytes.Length);
            writer.Write(this._unknown1);
            writer.Write(this._unknown2);
            writer.Write(textBytes);
            if (this._trailingData != null)
            {
                writer.Write(this._trailingData);
            }
        }

        internal override int GetSectionSize()
        {
            int size = this._headerSize;
            if (this._data != null)
            {
                size += System.Text.Encoding.Unicode.GetByteCount(this._data);
            }
            // The 16 bytes are the four integers written before the text. Example: "abc" with a
            // 24-byte header gives 24 + 6 + 16 = 46.
            size += 16;
            if (this._trailingData != null)
            {
                size += this._trailingData.GetLength(0);
            }
            return size;
        }

        #endregion Internal Methods
    }
}
