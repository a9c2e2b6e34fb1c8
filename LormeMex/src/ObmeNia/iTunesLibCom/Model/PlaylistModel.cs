/*
 * Plain holder for one playlist's index, name, id, kind, track count and COM playlist object.
 * CreatePlayList and FindPlaylist fill only Index, Name and PlaylistID; PlayKind and TrackCount
 * stay 0 and ItPlayList stays null there.
 */
using iTunesLib;
using System;

namespace ObmeNia.iTunesLibCom.Model
{
    /// <summary>
    /// iTunes 播放列表
    /// </summary>
    public class PlaylistModel
    {
        string _name = "";

        int _index;
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        /// <summary>
        /// Holds the COM playlist reference as given; nothing in this class reads it.
        /// </summary>
        IITPlaylist _itPlayList;
        public IITPlaylist ItPlayList
        {
            get { return _itPlayList; }
            set { _itPlayList = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        int _playKind;
        public int PlayKind
        {
            get { return _playKind; }
            set { _playKind = value; }
        }
        int _playlistID;
        public int PlaylistID
        {
            get { return _playlistID; }
            set { _playlistID = value; }
        }
        int _trackCount;
        public int TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }
    }
}
