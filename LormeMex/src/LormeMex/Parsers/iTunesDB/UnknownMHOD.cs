/*
 * Keeps the body of an MHOD record of an unrecognised type as raw bytes. Read takes section size
 * minus header size, and both must already be set. Write emits the base header followed by those
 * bytes unchanged.
 */
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    internal class UnknownMHOD : BaseMHODElement
    {
        #region Private Fields

        private byte[] _byteData;

        #endregion Private Fields

        internal override int GetSectionSize()
        {
            return _headerSize + _byteData.Length;
        }

        #region Internal Methods

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            _byteData = reader.ReadBytes(_sectionSize - _headerSize);
        }

        internal override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_byteData);
        }

        #endregion Internal Methods
    }
}
