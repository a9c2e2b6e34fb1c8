/*
 * Wraps an ArtistList inside a list container whose header the caller has already read and passed
 * in. Read creates and parses the artist list. Write emits only that list, not the container
 * header. The section size is the one stored in that header rather than a recomputed value.
 */
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    internal class ArtistListContainer : BaseDatabaseElement
    {
        #region Private Fields

        private ArtistList _artistList;
        private ListContainerHeader _header;
        private byte[] _unk1;


        #endregion Private Fields

        #region Public Constructors

        public ArtistListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        internal override int GetSectionSize()
        {
            return _header.SectionSize;
        }

        #endregion Public Constructors

        #region Internal Methods

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._artistList = new ArtistList(iPod);
            this._artistList.Read(iPod, reader);
        }

        internal override void Write(BinaryWriter writer)
        {
            this._artistList.Write(writer);
        }

        #endregion Internal Methods
    }
}
