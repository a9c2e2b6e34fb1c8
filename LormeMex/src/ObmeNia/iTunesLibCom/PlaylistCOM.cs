/*
 * Finds, creates and fills iTunes playlists through the COM application object itApp from the base
 * class. The constructor calls InitiTunesInstence. CheckPlayListIsExist, CreatePlayList and
 * FindPlaylist call it again before use, while AddTrackToPlaylist and SearchPlaylist rely on itApp
 * already being set. AddTrackToPlaylist remembers the last playlist it resolved in _currPlaylist,
 * so repeated adds to the same name skip the library scan.
 */
using ObmeNia.iTunesLibCom.Model;
using iTunesLib;
using System;
using System.Linq;

namespace ObmeNia.iTunesLibCom
{
    public class PlaylistCOM : iTunesLibCOM
    {
        /// <summary>
        /// Last playlist resolved by AddTrackToPlaylist; a null result from SearchPlaylist is
        /// stored too, so the next call searches again.
        /// </summary>
        private IITPlaylist _currPlaylist;

        public PlaylistCOM()
        {
            InitiTunesInstence();
        }

        /// <summary>
        /// The cached playlist is reused only while its name matches; if no playlist has that name
        /// it returns false.
        /// </summary>
        public bool AddTrackToPlaylist(string filePath, PlaylistModel playlistItem)
        {
            //1:判断播放列表是否为null，是否和当前的播放列表相同
            if (playlistItem == null)
                return false;

            if (_currPlaylist == null)
            {
                //搜索当前播放列表
                _currPlaylist = SearchPlaylist(playlistItem.Name);
            }
            //首先判断已经存在的playlist
            else if (_currPlaylist.Name == playlistItem.Name)
            {
                //无需处理
            }
            else
            {
                _currPlaylist = SearchPlaylist(playlistItem.Name);
            }


            if (_currPlaylist == null)
                return false;

            //2:添加文件
            IITTrack filetrack = ((IITUserPlaylist)_currPlaylist).AddFile(filePath);
            if (filetrack != null)
                return true;
            else
                return false;
        }

        public bool CheckPlayListIsExist(string playlistName)
        {
            InitiTunesInstence();
            IITPlaylistCollection playlistColletions = itApp.LibrarySource.Playlists;
            if (playlistColletions == null)
            {
                return false;
            }
            else
            {
                IITPlaylist searchPlaylist = null;
                // The loop runs to the end and keeps the last match, though any match is enough
                // for the result.
                foreach (IITPlaylist playlist in playlistColletions)
                {
                    if (playlist.Name == playlistName)
                    {
                        searchPlaylist = playlist;
                    }
                }

                return (searchPlaylist != null);
            }
        }

        public PlaylistModel CreatePlayList(string playlistName)
        {
            PlaylistModel iTunesPlayList = null;
            InitiTunesInstence();
            // A null result gives a null model; otherwise only Index, Name and PlaylistID are
            // copied.
            var itPlay = (IITPlaylist)itApp.CreatePlaylist(playlistName);
            if (itPlay != null)
            {
                iTunesPlayList = new PlaylistModel()
                {
                    Index = itPlay.Index,
                    Name = itPlay.Name,
                    PlaylistID = itPlay.playlistID
                };
            }
            return iTunesPlayList;
        }

        public PlaylistModel FindPlaylist(String playlistName)
        {
            PlaylistModel itunesPlayList = new PlaylistModel();
            InitiTunesInstence();
            IITPlaylistCollection playList = itApp.LibrarySource.Playlists;
            if (playList == null)
            {
                return null;
            }
            else
            {
                IITPlaylist searchPlaylist = null;
                // When several playlists share the name, the last one in the collection is
                // returned, unlike SearchPlaylist, which stops at the first.
                foreach (IITPlaylist playlist in playList)
                {
                    if (playlist.Name == playlistName)
                    {
                        searchPlaylist = playlist;
                    }
                }

                if (searchPlaylist == null)
                    return null;

                itunesPlayList.Index = searchPlaylist.Index;
                itunesPlayList.Name = searchPlaylist.Name;
                itunesPlayList.PlaylistID = searchPlaylist.playlistID;
                return itunesPlayList;
            }
        }

        /// <summary>
        /// Returns the first playlist whose name matches exactly, or null when the collection is
        /// null or nothing matches.
        /// </summary>
        private IITPlaylist SearchPlaylist(String playlistName)
        {
            IITPlaylistCollection playList = itApp.LibrarySource.Playlists;
            if (playList == null)
                return null;
            foreach (IITPlaylist it in playList)
            {
                if (it.Name == playlistName)
                    return it;
            }
            return null;
        }

        /// <summary>
        /// Delegates to the base window control, asking for the browser window to be minimised.
        /// </summary>
        public override bool SetiTunesWindowMinmized()
        {
            return base.ControliTunesBrowserWindow(WindowType.Minimized, true);
        }
    }
}
