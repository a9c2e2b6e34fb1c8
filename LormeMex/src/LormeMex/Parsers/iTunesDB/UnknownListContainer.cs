/*
 * Keeps the body of an unrecognised list container as raw bytes so it can be written back
 * unchanged. The body length comes from the container header passed in: section size minus header
 * size, e.g. 100 - 20 = 80 bytes. Write emits only those bytes.
 */
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    internal class UnknownListContainer : BaseDatabaseElement
    {
        #region Private Fields

        private ListContainerHeader _header;
        private byte[] _unk1;

        #endregion Private Fields

        #region Public Constructors

        public UnknownListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        #endregion Public Constructors

        internal override int GetSectionSize()
        {
            return _header.SectionSize;
        }

        #region Internal Methods

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            int bodyLength = _header.SectionSize - _header.HeaderSize;
            _unk1 = reader.ReadBytes(bodyLength);
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_unk1);
        }

        #endregion Internal Methods
    }
}
