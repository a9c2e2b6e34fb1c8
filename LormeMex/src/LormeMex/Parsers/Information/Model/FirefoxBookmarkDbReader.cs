/*
 * Reads the bookmark tree from a SQLite database holding moz_bookmarks and moz_places tables. The
 * constructor stores only a connection string, which every query reuses. GetRootBookmarks lists
 * the titled folders under parent 1, and GetFolderBookmarks lists the direct children of any
 * folder id, so a caller can walk the tree by passing each returned Key back in. The two methods
 * handle failure differently: one returns the rows gathered so far, the other returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using System.Data;
using BriviTec.SysLog;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Reads bookmark folders and entries from a SQLite bookmark database. It opens a new
    /// connection for each call.
    /// </summary>
    public class FirefoxBookmarkDbReader
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards, so all calls use the same
        /// database.
        /// </summary>
        string _bookmarkConnStr = "";

        /// <summary>
        /// Initial a FirefoxBookmarkReader
        /// </summary>
        /// <param name="path">The path of the database.</param>
        public FirefoxBookmarkDbReader(string path)
        {
            // The path is concatenated directly into the connection string, so a path containing
            // ';' changes the connection settings.
            _bookmarkConnStr = @"Data Source=" + path + ";Version=3;";
        }
        /// <summary>
        /// Query for the specified folder's first-level bookmarks.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<FirefoxDBBookmark> GetFolderBookmarks(int id)
        {
            // Declared outside the try so the catch can return whatever was read before the error;
            // if the second query fails, only the child folders come back.
            List<FirefoxDBBookmark> folders = new List<FirefoxDBBookmark>();
            try
            {
                using (SqliteConnection conn = new SqliteConnection(_bookmarkConnStr))
                {
                    conn.Open();
                    //query for folders
                    using (SqliteCommand cmd = new SqliteCommand("select b.id,b.title from moz_bookmarks as b left join moz_places as p on b.fk=p.id where b.type=2 and b.parent=@id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", id);
                        using (SqliteDataReader sdr = cmd.ExecuteReader())
                        {
                            while (sdr.Read())
                            {
                                // Folder rows carry no Url, so it keeps the Note-free default of
                                // FirefoxDBBookmark.
                                FirefoxDBBookmark folder = new FirefoxDBBookmark();
                                folder.Key = sdr.GetInt32(0);
                                // A NULL title, or a NULL url from the left join, is read as an
                                // empty string.
                                folder.Name = sdr.IsDBNull(1) ? "" : sdr.GetString(1);
                                folder.IsFolder = true;

                                // All child folders are added before any entry, so the list is
                                // folders first, then entries, each group in the order SQLite
                                // returns them, since neither query sorts.
                                folders.Add(folder);
                            }
                        }
                    }
                    //query for bookmarks
                    using (SqliteCommand cmd = new SqliteCommand("select b.id,b.title,p.url from moz_bookmarks as b left join moz_places as p on b.fk=p.id where b.type=1 and b.parent=@id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", id);
                        using (SqliteDataReader sdr = cmd.ExecuteReader())
                        {
                            while (sdr.Read())
                            {
                                FirefoxDBBookmark bkmk = new FirefoxDBBookmark();
                                bkmk.Key = sdr.GetInt32(0);
                                bkmk.Name = sdr.IsDBNull(1) ? "" : sdr.GetString(1);
                                bkmk.IsFolder = false;
                                bkmk.Url = sdr.IsDBNull(2) ? "" : sdr.GetString(2);

                                folders.Add(bkmk);
                            }
                        }
                        // Returning here disposes the reader, command and connection in turn.
                        return folders;
                    }                    
                }
            }
            catch (SqliteException sqlEx)
            {
                // Only SqliteException is caught; other exception types reach the caller. Only the
                // stack trace is logged, not the error message.
                LogMessager.WriteInfo("read firefox bookmark sqlite error:" + sqlEx.StackTrace.ToString());
                return folders;
            }
        }

        /// <summary>
        /// Query for all root folders.
        /// </summary>
        /// <returns></returns>
        public List<FirefoxDBBookmark> GetRootBookmarks()
        {
            try
            {
                
                using (SqliteConnection conn = new SqliteConnection(_bookmarkConnStr))
                {
                    conn.Open();
                    //查询
                    using(SqliteCommand cmd = new SqliteCommand("select id,title from moz_bookmarks where type=2 and parent=1 and title is not null order by position", conn))
                    {
                        using (SqliteDataReader sdr = cmd.ExecuteReader())
                        {
                            List<FirefoxDBBookmark> folders = new List<FirefoxDBBookmark>();
                            while (sdr.Read())
                            {
                                FirefoxDBBookmark folder = new FirefoxDBBookmark();
                                folder.Key = sdr.GetInt32(0);
                                // The title is read by column name and converted with ToString,
                                // unlike the index-based reads in GetFolderBookmarks.
                                folder.Name = sdr["title"]==DBNull.Value ? "" : sdr["title"].ToString();
                                
                                folder.IsFolder = true;

                                // Empty titles are dropped as well as NULL ones.
                                if (!string.IsNullOrEmpty(folder.Name)) folders.Add(folder);
                            }
                               
                            return folders;
                        }                            
                    }                                              
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read firefox bookmark sqlite db error:" + ex.StackTrace.ToString());
                // Any exception yields null rather than an empty list, so callers must check for
                // null before using the result.
                return null;
            }
        }
    }
}
