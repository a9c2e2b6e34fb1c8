/*
 * Reads notes from an SQLite database, one Note per row of znote left-joined with znotebody on
 * z_pk = zowner. Because of the left join, a note without a body row is still returned. Null comes
 * back when the database cannot be opened, or when znote is missing or has no rows. After a
 * successful open, the connection is closed on every path.
 */
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_Note : SqliteBase, IBackupNote
    {
        /// <summary>
        /// 查询备忘录
        /// </summary>
        /// <returns></returns>
        public List<LormeMex.Parsers.Information.Model.Note> QueryNotes()
        {
            List<LormeMex.Parsers.Information.Model.Note> modelList = null;
            if (OpenDBCon())
            {
                if (CheckTableExist("znote"))
                {
                    //注意兼容性,在IOS5.0的备忘录表结构和6.0的不同。
                    string sql = "select n.z_pk,n.zauthor,n.ztitle,n.zcreationdate,n.zmodificationdate,b.zcontent from znote as n left join znotebody as b on n.z_pk=b.zowner";
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                // Created only when rows exist, so an empty znote table gives
                                // null.
                                modelList = new List<Model.Note>();
                                while (dataReader.Read())
                                {
                                    // Author, title and content go through ToString, while
                                    // CreatedDate and ModifiedDate are read by position, 3 and 4
                                    // in the select list. The column order in sql must therefore
                                    // stay as written.
                                    LormeMex.Parsers.Information.Model.Note model = new LormeMex.Parsers.Information.Model.Note()
                                    {
                                        Author = dataReader["zauthor"] != null ? dataReader["zauthor"].ToString() : "",
                                        Content = dataReader["zcontent"] != null ? dataReader["zcontent"].ToString() : "",
                                        Subject = dataReader["ztitle"] != null ? dataReader["ztitle"].ToString() : "",

                                        CreatedDate = dataReader.GetDouble(3),
                                        ModifiedDate = dataReader.GetDouble(4),
                                    };
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }
                CloseDBCon();
            }
            return modelList;
        }

        /// <summary>
        /// Forwards to the base class field dbPath and must be set before QueryNotes.
        /// </summary>
        public string databasePath
        {
            get
            {
                return dbPath;
            }
            set
            {
                dbPath = value;
            }
        }
    }
}
