/*
 * Reads calendar entries from a SQLite database into CalendarEvent objects, choosing between two
 * table layouts by a major version number given as text. QueryCalendar asks CheckiosAbove4 for
 * that choice. It routes to QueryData4 for the event table, or to QueryDataAbove4 for the
 * calendaritem table, which joins location titles in from a location table. Callers set iosVersion
 * and databasePath before calling QueryCalendar. With an empty or unparsable version it returns
 * null without touching the database. Both readers open the inherited connection, build the list
 * only when rows exist and close the connection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using BriviTec.SysLog;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_Calendar : SqliteBase, IBackupCalendar
    {
        #region Properties
        private string _iosVersion;
        public string iosVersion
        {
            get { return _iosVersion; }
            set { _iosVersion = value; }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Returns true for a major version of 5 or higher, false below 5, and null when the
        /// version is empty or its first dot-separated part is not an integer. For example, "4.3.5"
        /// splits to "4" and gives false, "7.1" gives true, and "abc" makes int.Parse throw, which
        /// gives null.
        /// </summary>
        private bool? CheckiosAbove4()
        {
            if (string.IsNullOrEmpty(iosVersion))
                return null;
            try
            {
                // A version without dots yields a one-element array, so "6" still parses as major
                // version 6.
                string[] arr = iosVersion.Split(new char[] { '.' });
                if (int.Parse(arr[0].ToString()) < 5)
                    return false;
                else
                    return true;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// A null answer leads to null here, so an unset or malformed version never opens the
        /// database.
        /// </summary>
        public List<CalendarEvent> QueryCalendar()
        {
            bool? isAbove4 = CheckiosAbove4();
            if (isAbove4 == true)
                return QueryDataAbove4();
            else if (isAbove4 == false)
                return QueryData4();
            else
                return null;
        }

        /// <summary>
        /// Reads every row of the event table and reports each one as an event, never a reminder.
        /// Returns null when the connection fails, the table is missing or it is empty, so a
        /// returned list always holds at least one entry.
        /// </summary>
        public List<CalendarEvent> QueryData4()
        {
            List<CalendarEvent> retList = null;
            if (this.OpenDBCon())
            {
                if (this.CheckTableExist("event"))
                {
                    string commandText = "select rowid,summary,location,description,start_date,end_date,all_day,url from event";
                    using (Mono.Data.Sqlite.SqliteCommand command = new Mono.Data.Sqlite.SqliteCommand(commandText, dbConnection))
                    {
                        using (Mono.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                retList = new List<CalendarEvent>();
                                while (reader.Read())
                                {
                                    CalendarEvent calendarEvent = new CalendarEvent()
                                    {
                                        Summary = reader["summary"] != null ? reader["summary"].ToString() : "",
                                        Description = reader["description"] != null ? reader["description"].ToString() : "",
                                        Location = reader["location"] != null ? reader["location"].ToString() : "",
                                        Url = reader["url"] != null ? reader["url"].ToString() : ""
                                    };
                                    // Start and end times are kept as the raw doubles stored in
                                    // the database, with no conversion to DateTime. A NULL column
                                    // reads as DBNull, whose empty ToString() makes the check skip
                                    // it.
                                    if (reader["start_date"] != null && !string.IsNullOrEmpty(reader["start_date"].ToString()))
                                        calendarEvent.StartTime = Convert.ToDouble(reader["start_date"]);
                                    if (reader["end_date"] != null && !string.IsNullOrEmpty(reader["end_date"].ToString()))
                                        calendarEvent.EndTime = Convert.ToDouble(reader["end_date"]);
                                    // A non-zero all_day value sets AllDay to true; 0 or a missing
                                    // value sets it to false.
                                    if (reader["all_day"] != null && !string.IsNullOrEmpty(reader["all_day"].ToString()) && Convert.ToInt32(reader["all_day"]) != 0)
                                        calendarEvent.AllDay = true;
                                    else
                                        calendarEvent.AllDay = false;
                                    // The query reads no type column, so every row from this
                                    // layout is reported as a non-reminder.
                                    calendarEvent.IsReminder = false;
                                    retList.Add(calendarEvent);
                                }
                            }
                        }
                    }
                }
                this.CloseDBCon();
            }
            return retList;
        }

        /// <summary>
        /// Reads calendaritem rows, where entity_type separates reminders from events. The left
        /// join keeps items that have no location_id or no matching location row. Their title comes
        /// back NULL, and its DBNull ToString() turns Location into an empty string.
        /// </summary>
        public List<CalendarEvent> QueryDataAbove4()
        {
            List<CalendarEvent> retList = null;
            if (this.OpenDBCon())
            {
                if (this.CheckTableExist("calendaritem"))
                {
                    // The alias "l.title as location" lets the reader use the same "location"
                    // column name as QueryData4.
                    string commandText = "select ci.rowid,ci.summary,ci.description,ci.start_date,ci.end_date,ci.completion_date,ci.all_day,ci.url,ci.entity_type,l.title as location from calendaritem as ci left join location as l on ci.location_id=l.rowid";
                    using (Mono.Data.Sqlite.SqliteCommand command = new Mono.Data.Sqlite.SqliteCommand(commandText, dbConnection))
                    {
                        using (Mono.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                retList = new List<CalendarEvent>();
                                while (reader.Read())
                                {
                                    CalendarEvent calendarEvent = new CalendarEvent()
                                    {
                                        Summary = reader["summary"] != null ? reader["summary"].ToString() : "",
                                        Description = reader["Description"] != null ? reader["Description"].ToString() : "",
                                        Location = reader["location"] != null ? reader["location"].ToString() : "",
                                        Url = reader["url"] != null ? reader["url"].ToString() : ""

                                    };
                                    if (reader["start_date"] != null && !string.IsNullOrEmpty(reader["start_date"].ToString()))
                                        calendarEvent.StartTime = Convert.ToDouble(reader["start_date"]);
                                    if (reader["end_date"] != null && !string.IsNullOrEmpty(reader["end_date"].ToString()))
                                        calendarEvent.EndTime = Convert.ToDouble(reader["end_date"]);
                                    if (reader["all_day"] != null && !string.IsNullOrEmpty(reader["all_day"].ToString()) && Convert.ToInt32(reader["all_day"]) != 0)
                                        calendarEvent.AllDay = true;
                                    else
                                        calendarEvent.AllDay = false;
                                    // Only entity_type 3 marks a reminder. For example, 3 gives
                                    // IsReminder true, while 2, NULL or empty text gives false.
                                    if (reader["entity_type"] != null && !string.IsNullOrEmpty(reader["entity_type"].ToString()) && Convert.ToInt32(reader["entity_type"]) == 3)
                                        calendarEvent.IsReminder = true;
                                    else
                                        calendarEvent.IsReminder = false;
                                    retList.Add(calendarEvent);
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
        /// Exposes the inherited dbPath field so callers can set and read the calendar database
        /// path.
        /// </summary>
        public string databasePath
        {
            get { return this.dbPath; }
            set { this.dbPath = value; }
        }
        #endregion
    }
}
