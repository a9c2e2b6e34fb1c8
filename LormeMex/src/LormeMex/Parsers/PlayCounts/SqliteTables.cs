using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts
{
    /// <summary>
    /// 读取设备播放次数、评分的数据库：子类把设备上的数据库拷到本地并打开
    /// </summary>
    public abstract class SqliteTables
    {
        protected IPod _iPod;
        /// <summary>
        /// iOS 5 起的 MediaLibrary.sqlitedb
        /// </summary>
        protected SqliteConnection _mediaLibraryConnection;
        /// <summary>
        /// iOS 5 以前的 Dynamic.itdb
        /// </summary>
        protected SqliteConnection _dynamicConnection;

        protected SqliteTables(IPod pod)
        {
            _iPod = pod;
        }

        public abstract List<Entry> GetPlayCoutsAndRating();

        /// <summary>
        /// 关闭打开的数据库
        /// </summary>
        public void Close()
        {
            if (_mediaLibraryConnection != null)
            {
                _mediaLibraryConnection.Close();
                _mediaLibraryConnection = null;
            }
            if (_dynamicConnection != null)
            {
                _dynamicConnection.Close();
                _dynamicConnection = null;
            }
        }
    }
}
