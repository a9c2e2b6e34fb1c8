using System.Collections.Generic;
using System.Linq;
using LormeMex.Exceptions;
using LormeMex.ParsesSqlite;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备上的播放列表；新建、删除记在设备会话中，由同步写到设备
    /// </summary>
    public class PlaylistList : List<Playlist>
    {
        private readonly IPodSession _session;

        public PlaylistList(IPodSession session)
        {
            _session = session;
        }

        /// <summary>
        /// 按编号查找，没有时为 null
        /// </summary>
        public Playlist GetPlaylistById(long id)
        {
            return Find(p => p.Id == id);
        }

        /// <summary>
        /// 新建一个空的播放列表，编号接在已有的及本次会话中删除的编号之后（删除的编号同步时还要用）
        /// </summary>
        public Playlist Add(string name)
        {
            long id = 1;
            foreach (Playlist item in this.Concat(_session.DeletedPlaylists))
            {
                if (item.Id >= id)
                {
                    id = item.Id + 1;
                }
            }
            PlaylistFromSqlite row = new PlaylistFromSqlite();
            row.DBID = id;
            row.Name = name;
            row.IsDirty = true;
            Playlist playlist = new Playlist(row, true, new List<Track>());
            Add(playlist);
            return playlist;
        }

        /// <summary>
        /// 删除播放列表；只有用户的播放列表可以删除。deleteTracks 为 true 时其中的媒体也从设备删除
        /// </summary>
        public void Remove(Playlist playlist, bool deleteTracks)
        {
            if (playlist == null)
            {
                throw new OperationNotAllowedException("MSG_Playlist_Not_Exist");
            }
            if (!playlist.IsUserDefinedPlaylist)
            {
                throw new OperationNotAllowedException("MSG_Playlist_Delete_Not_Allowed", playlist.Name);
            }
            Remove(playlist);
            _session.DeletedPlaylists.Add(playlist);
            if (deleteTracks)
            {
                _session.DeletedTracks.AddRange(playlist.Tracks);
            }
        }

        #region 其他
        /// <summary>
        /// 按名称查找，没有时为 null
        /// </summary>
        public Playlist GetPlaylistByName(string name)
        {
            return Find(p => p.Name == name);
        }

        /// <summary>
        /// 以给定的编号新建一个空的播放列表
        /// </summary>
        public Playlist Add(long id, string name)
        {
            Playlist playlist = Add(name);
            playlist.Id = id;
            return playlist;
        }
        #endregion
    }
}
