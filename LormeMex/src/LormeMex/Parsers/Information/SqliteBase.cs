/*
 * Gives derived readers one SQLite connection held in a protected field. They set dbPath, call
 * OpenDBCon, query through dbConnection and then call CloseDBCon. The class also offers a table
 * lookup in sqlite_master and a conversion from seconds since a fixed 2001 base to DateTime.
 */
using System;
using System.IO;
using System.Text;
using BriviTec.SysLog;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// Sqlite Base
    /// </summary>
    public class SqliteBase
    {
        /// <summary>
        /// dbConnection
        /// </summary>
        protected SqliteConnection dbConnection = null;

        /// <summary>
        /// dbPath
        /// </summary>
        protected string dbPath;

        /// <summary>
        /// Check Table Exist
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected bool CheckTableExist(string tableName)
        {
            // With no open connection the result is false, and nothing is logged.
            if (dbConnection == null)
            {
                return false;
            }
            bool exist = false;
            // LIKE with % on both sides matches any table whose name contains tableName, ignoring
            // case for ASCII, so "message" is also satisfied by "chat_message_join".
            StringBuilder commandTxt = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");
            using (SqliteCommand dbSqliteCommand = new SqliteCommand(commandTxt.ToString(), dbConnection))
            {
                dbSqliteCommand.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                // ExecuteScalar gives null when no row matches, so any match at all yields true.
                if (dbSqliteCommand.ExecuteScalar() != null)
                {
                    exist = true;
                }
            }
            LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}",tableName,exist));
            return exist;
        }

        /// <summary>
        /// Close Database Connection
        /// </summary>
        protected void CloseDBCon()
        {
            if (dbConnection != null)
            {
                dbConnection.Close();
                // The field is not set back to null, so OpenDBCon must run again before any
                // further query.
                dbConnection.Dispose();
            }
        }

        /// <summary>
        /// Get DateTime From TimeStamp 2001
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        protected DateTime GetDateTimeFromTimeStamp2001(double timestamp)
        {
            // The base is 2001-01-01 08:00 with unspecified Kind. For example, 86400.5 seconds
            // gives 2001-01-02 08:00:00.5, and negative values fall before the base.
            DateTime timestamp19700101 = new DateTime(2001, 1, 1, 8, 0, 0);
            return timestamp19700101.AddSeconds(timestamp);
        }

        /// <summary>
        /// Open Database Connection
        /// </summary>
        /// <returns></returns>
        protected bool OpenDBCon()
        {
            // A null, empty or missing path gives false before any connection is attempted.
            if (string.IsNullOrEmpty(dbPath))
            {
                return false;
            }
            if (!File.Exists(dbPath))
            {
                return false;
            }
            try
            {
                dbConnection = new SqliteConnection("Data Source=" + dbPath + ";Version=3;");
                dbConnection.Open();
                return true;
            }
            catch
            {                
                LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + dbPath);
                dbConnection.Dispose();
                dbConnection = null;
                return false;
            }
        }
    }    
}
