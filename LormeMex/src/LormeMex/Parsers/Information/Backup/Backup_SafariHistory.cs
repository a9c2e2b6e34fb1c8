/*
 * Reads Safari browsing history from one of two sources, chosen by QuerySafariHistory's flag; both
 * are located by dbPath. QueryDataFromDb opens the base connection and makes one entry per row of
 * history_visits joined to history_items. QueryDataFromPlist parses a property list and makes one
 * entry per dictionary under WebHistoryDates. Dates are kept as raw numbers and not converted. The
 * database path returns an empty list when nothing can be read, while the plist path returns null
 * only for an empty or missing path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriviTec.SysLog;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using Mono.Data.Sqlite;
using BriviTec.Plist;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_SafariHistory : SqliteBase, IBackupSafariHistory
    {
        /// <summary>
        /// 从数据库文件查询
        /// </summary>
        /// <returns></returns>
        private List<SafariHistory> QueryDataFromDb()
        {
            // Created up front, so a failed open still returns an empty list rather than null.
            List<SafariHistory> modelList = new List<SafariHistory>();
            if (OpenDBCon())
            {
               
                // The query starts from history_visits, so a URL appears once per visit, each time
                // with the same visit_count. A visit without a matching history_items row gets
                // NULL url and visit_count, and the count then falls back to 0.
                string sql = "select a.url,a.visit_count, b.visit_time,b.title from history_visits as b left join history_items as a on b.history_item=a.id";
                using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                {
                    using (SqliteDataReader dataReader = command.ExecuteReader())
                    {
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                // LastVisitDate is read by position: column 2 of the select list
                                // is b.visit_time.
                                LormeMex.Parsers.Information.Model.SafariHistory model = new LormeMex.Parsers.Information.Model.SafariHistory()
                                {
                                    VisitCount = dataReader["visit_count"] != null && dataReader["visit_count"] != DBNull.Value ? Convert.ToInt32(dataReader["visit_count"]) : 0,
                                    Url = dataReader["url"] != null ? dataReader["url"].ToString() : "",
                                    Title = dataReader["title"] != null ? dataReader["title"].ToString() : "",
                                    LastVisitDate = dataReader.GetDouble(2),
                                };
                                modelList.Add(model);
                            }
                        }
                    }
                }
            }

            LogMessager.WriteInfo("---------Query SafariHistory Datas end----------");
            return modelList;
        }

        /// <summary>
        /// 从plist文件查询
        /// </summary>
        /// <returns></returns>
        public List<SafariHistory> QueryDataFromPlist()
        {
            List<SafariHistory> modelList = new List<SafariHistory>();
            // An empty or missing path returns null, while the other failures in this method
            // return an empty list.
            if(string.IsNullOrEmpty(this.dbPath))
            {
                return null;
            }
            if(!System.IO.File.Exists(this.dbPath))
            {
                return null;
            }

            Dictionary<string, object> rootDic=null;
            try
            {
                // A parse error, or a root that is not a dictionary and fails the cast, is logged
                // and treated as no history.
                object obj = PListReadWrite.readPlist(IPhoneConnector.UtilityTool.GetXmlFileData(this.dbPath));
                if(obj!=null)
                {
                    rootDic=(Dictionary<string,object>)obj;
                }
            }
            catch
            {
                LogMessager.WriteInfo("Read SafariHistory Files Error.");
                rootDic = null;
            }
            if (rootDic != null && rootDic.Count > 0)
            {
                if (rootDic.ContainsKey("WebHistoryDates") && rootDic["WebHistoryDates"] != null)
                {
                    // A value that is not a list also becomes null here, and it is logged as if it
                    // were empty.
                    List<object> childList = rootDic["WebHistoryDates"] as List<object>;
                    if (childList != null && childList.Count > 0)
                    {
                        foreach (var item in childList)
                        {
                            // Entries that are not dictionaries are skipped without a log message.
                            Dictionary<string, object> innerDic = item as Dictionary<string, object>;
                            if (innerDic != null && childList.Count > 0)
                            {
                                LormeMex.Parsers.Information.Model.SafariHistory model=new SafariHistory();
                                //URL
                                var firstItem = innerDic.First();
                                if (firstItem.Value != null)
                                {
                                    model.Url = firstItem.Value.ToString();
                                }
                                //title
                                if (innerDic.ContainsKey("title"))
                                {
                                    if (innerDic["title"] != null)
                                    {
                                        model.Title = innerDic["title"].ToString();
                                    }
                                }
                                //visitCount
                                if (innerDic.ContainsKey("visitCount"))
                                {
                                    if (innerDic["visitCount"] != null)
                                    {
                                        // Convert.ToInt32 accepts both numbers and numeric text;
                                        // for example, "3" gives 3.
                                        model.VisitCount = Convert.ToInt32(innerDic["visitCount"]);
                                    }
                                }
                                //lastVisitedDate
                                if (innerDic.ContainsKey("lastVisitedDate"))
                                {
                                    if (innerDic["lastVisitedDate"] != null)
                                    {
                                        model.LastVisitDate = Convert.ToDouble(innerDic["lastVisitedDate"]);
                                    }
                                }
                                
                                // Added even when none of the keys were present, with the unset
                                // fields left at their defaults.
                                modelList.Add(model);
                            }
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("SafariHistory WebHistoryDates Is Null.");
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Not Found WebHistoryDates Key.");
                }
            }

            LogMessager.WriteInfo("---------Query SafariHistory Datas end----------");
            return modelList;
        }

        /// <summary>
        /// 查询Safari历史记录。如果为备份的设备的历史记录，那么应该是Plist格式存储。
        /// </summary>
        /// <returns></returns>
        public List<LormeMex.Parsers.Information.Model.SafariHistory> QuerySafariHistory(bool fromDababase)
        {
            // True reads SQLite and false reads the plist; both use the same databasePath.
            if (fromDababase)
            {
                return QueryDataFromDb();
            }
            else
            {
                return QueryDataFromPlist();
            }
        }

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
