using LormeMex.DataTypes;

namespace LormeMex.ParsesSqlite
{
    //CREATE TABLE item_stats (
    //    PRIMARY KEY (item_pid),
    //------------------关联主键
    //    FOREIGN KEY(item_pid) REFERENCES item(item_pid) ON DELETE CASCADE
    //    play_count_user INTEGER,
    //    has_been_played INTEGER,   
    //    date_played INTEGER,
    //    bookmark_time_ms INTEGER,
    //    date_skipped INTEGER,
    //    skip_count_user INTEGER,
    //    play_count_recent INTEGER,
    //    recent_bookmarkable INTEGER, not used
    //    user_rating INTEGER); 
    //----------------PLAYCOUNT
    internal class DynamicItem
    {
        /// <summary>
        /// The name says milliseconds, but the value is held as an IPodDateTime.
        /// </summary>
        private IPodDateTime _bookmarkTimeMS;
        private IPodDateTime _dateSkipped;
        /// <summary>
        /// has_been_played is stored as an INTEGER column but is kept here as a bool.
        /// </summary>
        private bool _hasBeenPlayed;
        /// <summary>
        /// This is both the primary key and a foreign key to item. Deleting the item deletes this
        /// row through the cascade.
        /// </summary>
        private long _itemPid;
        private int _playCountRecent;
        private int _playCountUser;
        private int _skipCountUser;
        /// <summary>
        /// user_rating is kept as the raw integer from the column.
        /// </summary>
        private int _userRating;
        private IPodDateTime datePlayed;


        /// <summary>
        /// 书签时间
        /// </summary>
        public IPodDateTime BookmarkTimeMS
        {
            get { return _bookmarkTimeMS; }
            set { _bookmarkTimeMS = value; }
        }


        /// <summary>
        /// 播放时间
        /// </summary>
        public IPodDateTime DatePlayed
        {
            get { return datePlayed; }
            set { datePlayed = value; }
        }

        /// <summary>
        /// 跳过时间
        /// </summary>
        public IPodDateTime DateSkipped
        {
            get { return _dateSkipped; }
            set { _dateSkipped = value; }
        }



        public bool HasBeenPlayed
        {
            get { return _hasBeenPlayed; }
            set { _hasBeenPlayed = value; }
        }

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        /// <summary>
        /// 最近播放
        /// </summary>
        public int PlayCountRecent
        {
            get { return _playCountRecent; }
            set { _playCountRecent = value; }
        }

        /// <summary>
        /// 用户播放
        /// </summary>
        public int PlayCountUser
        {
            get { return _playCountUser; }
            set { _playCountUser = value; }
        }

        /// <summary>
        /// 跳过次数
        /// </summary>
        public int SkipCountUser
        {
            get { return _skipCountUser; }
            set { _skipCountUser = value; }
        }


        /// <summary>
        /// 用户评价
        /// </summary>
        public int UserRating
        {
            get { return _userRating; }
            set { _userRating = value; }
        }
    }
}
