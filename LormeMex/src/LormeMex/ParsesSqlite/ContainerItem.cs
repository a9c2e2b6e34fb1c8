namespace LormeMex.ParsesSqlite
{
    //IPOD中媒体类型数据关联表
    //CREATE TABLE container_item (
    //    container_item_pid INTEGER PRIMARY KEY AUTOINCREMENT,
    //    container_pid INTEGER,   
    //    item_pid INTEGER, ---------存放iTunesDB.Track对象的唯一ID值，或者是DBId值
    //    position INTEGER);
    internal class ContainerItem
    {
        private long _containerPid;
        /// <summary>
        /// Per the table comment, this is the Track's unique ID or its DBId.
        /// </summary>
        private long _itemPid;

        /// <summary>
        /// 关联CollectionMenu.PidIndex,iPodMenu.playlistPidIndex,listViewManagerList[icon].CollectionMenu.PidIndex ,playlistPidIndex 
        /// </summary>
        public long ContainerPid
        {
            get { return _containerPid; }
            set { _containerPid = value; }
        }

        /// <summary>
        /// 关联iTunesDB.Track的DBID
        /// </summary>
        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }
    }
}
