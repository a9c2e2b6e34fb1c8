using LormeMex.Parsers.iTunesDB;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB {
    class SqliteTables_Above3 : SqliteTables
    {
        public SqliteTables_Above3(IPod iPod) : base(iPod)
        {
        }
        protected override SqliteCommand CreateDeleteItemCommand()
        {
            return new SqliteCommand("delete from item where pid=@pid;delete from item_to_container where item_pid=@pid;delete from avformat_info where item_pid=@pid;delete from video_characteristics where item_pid=@pid;delete from video_info where item_pid=@pid", _libraryConnection);
        }
    }
}
