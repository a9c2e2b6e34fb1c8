/*
 * Holds one track's file-location record: the owning item id, base location and kind ids, location
 * and path strings, file size and a purchased flag, all as plain settable values with no checks.
 */
using LormeMex.DataTypes;

namespace LormeMex.ParsesSqlite
{
    internal class LocationsItem
    {
        private long _baseLocationID;
        private long _itemPid;
        private long _kindID;
        /// <summary>
        /// Location and Path start as empty strings, so a record that was never filled reads ""
        /// rather than null; the long ids start at 0.
        /// </summary>
        private string _location = "";
        private string _path = "";


        /// <summary>
        /// 位置ID
        /// </summary>
        public long BaseLocationID
        {
            get { return _baseLocationID; }
            set { _baseLocationID = value; }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public IPodTrackSize FileSize { get; set; }

        /// <summary>
        /// 是否购买
        /// </summary>
        public bool IsPurchased { get; set; }

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }


        /// <summary>
        /// 路径类型
        /// </summary>
        public long KindID
        {
            get { return _kindID; }
            set { _kindID = value; }
        }

        /// <summary>
        /// 地址
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
