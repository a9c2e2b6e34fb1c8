/*
 * Reads the visible rows of a SQLite bookmarks table into a flat list of Bookmark objects, using
 * the connection helpers inherited from SqliteBase. QueryBookmarks opens the connection, checks
 * that the table exists, turns each row into a Bookmark and then closes the connection. Each
 * Bookmark keeps its parent id and child count, so callers can rebuild the folder tree from the
 * list. The databasePath property reads and writes the inherited dbPath field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using BriviTec.SysLog;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_Bookmark : SqliteBase, IBackupBookmark
    {
        #region Public Method

        public List<Bookmark> QueryBookmarks()
        {
            // Stays null when the connection does not open, the table is missing or no row has
            // hidden==0. A returned list therefore always holds at least one bookmark.
            List<Bookmark> retList = null;
            if (this.OpenDBCon())
            {
                if (this.CheckTableExist("bookmarks"))
                {
                    string commandText = "select id,parent,type,title,url,order_index,num_children from bookmarks where hidden==0";
                    using (Mono.Data.Sqlite.SqliteCommand command = new Mono.Data.Sqlite.SqliteCommand(commandText, dbConnection))
                    {
                        using (Mono.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                retList = new List<Bookmark>();
                                while (reader.Read())
                                {
                                    Bookmark bookmark = new Bookmark()
                                    {
                                        ID = reader["id"] != null ? Convert.ToInt32(reader["id"]) : -1,
                                        Name = reader["title"] != null ? reader["title"].ToString() : "",
                                        Url = reader["url"] != null ? reader["url"].ToString() : ""
                                    };
                                    // A SQL NULL comes back as DBNull rather than null, and
                                    // DBNull's ToString() is empty. The IsNullOrEmpty test is what
                                    // skips NULL columns, leaving the property unset.
                                    if (reader["num_children"] != null && !string.IsNullOrEmpty(reader["num_children"].ToString()))
                                        bookmark.ChildrenCount = Convert.ToInt32(reader["num_children"].ToString());
                                    if (reader["parent"] != null && !string.IsNullOrEmpty(reader["parent"].ToString()))
                                        bookmark.Parent = Convert.ToInt32(reader["parent"].ToString());
                                    // Only a type of exactly 0 makes a plain bookmark. Any other
                                    // number, NULL or empty text makes IsFolder true, so type 1
                                    // gives a folder and type 0 does not. The && stops Convert
                                    // from running on empty values.
                                    if (reader["type"] != null && !string.IsNullOrEmpty(reader["type"].ToString()) && Convert.ToInt32(reader["type"]) == 0)
                                        bookmark.IsFolder = false;
                                    else
                                        bookmark.IsFolder = true;
                                    retList.Add(bookmark);
                                }
                            }
                        }
                    }
                }
                this.CloseDBCon();
            }

            return retList;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Exposes the inherited dbPath field so callers can set and read the database path.
        /// </summary>
        public string databasePath
        {
            get { return this.dbPath; }
            set { this.dbPath = value; }
        }

        #endregion
    }
}
