/*
 * Wraps the TrackList of a list container whose header the caller has already read. Read builds
 * and parses a new TrackList, GetTrackList hands it out, and Write emits only that list. The size
 * is the container's header size plus the list's own computed size, so it follows changes to the
 * tracks.
 */
using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    internal class TrackListContainer : BaseDatabaseElement
    {
        #region Private Fields

        private TrackList _childSection;
        private ListContainerHeader _header;

        #endregion Private Fields

        #region Public Constructors

        public TrackListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        #endregion Public Constructors

        internal override int GetSectionSize()
        {
            return _header.HeaderSize + _childSection.GetSectionSize();
        }

        #region Internal Methods

        /// <summary>
        /// Returns null until Read has run.
        /// </summary>
        internal TrackList GetTrackList() => _childSection;

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _childSection = new TrackList();
            _childSection.Read(iPod, reader);
        }

        internal override void Write(BinaryWriter writer)
        {
            _childSection.Write(writer);
        }

        #endregion Internal Methods
    }
}
