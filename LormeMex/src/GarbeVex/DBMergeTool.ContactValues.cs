using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace GarbeVex
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// 备份中各数据库的文件名（SHA1(域-路径)），与 DBCloneTool 的相同
        /// </summary>
        private const string BOOKMARK_DB_NAME = "d1f062e2da26192a6625d968274bfda8d07821e4";
        private const string CALENDAR_DB_NAME = "2041457d5fe04d39d0ab481178355df6781e6858";
        private const string CONTACT_DB_NAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        private const string CONTACT_HEADER_DB_NAME = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        private const string MESSAGE_DB_NAME = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        private const string NEW_CALLHISTORY_DB_NAME = "5a4935c78a5255723f707230a451d79c540d2741";
        private const string NOTE_DB_NAME = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        private const string OLD_CALLHISTORY_DB_NAME = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        private const string VOICE_DB_NAME = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";

        /// <summary>
        /// Adds the path, then each parent path found by cutting at the last '/', while the last
        /// slash is past index 16 and the parent is not yet in the list.
        /// </summary>
        private static void GetUniquePath(List<string> uniquePathDict, string filePath)
        {
            uniquePathDict.Add(filePath);
            int ind = filePath.LastIndexOf('/');
            if (ind > 16)
            {
                filePath = filePath.Substring(0, ind);
                if (!uniquePathDict.Contains(filePath))
                {
                    GetUniquePath(uniquePathDict, filePath);
                }
            }
        }

        /// <summary>
        /// 合并 ABMultiValueEntryKey：同值的键沿用目标中的，否则插入；返回 源ROWID-目标ROWID
        /// </summary>
        private static Dictionary<int, int> InsertABMutiValueEntryKeyTable(SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            return InsertABValueTable("ABMultiValueEntryKey", sourceCmd, targetCmd);
        }

        /// <summary>
        /// 合并 ABMultiValueLabel：同值的标签沿用目标中的，否则插入；返回 源ROWID-目标ROWID
        /// </summary>
        private static Dictionary<int, int> InsertABMutiValueLableTable(SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            return InsertABValueTable("ABMultiValueLabel", sourceCmd, targetCmd);
        }

        private static Dictionary<int, int> InsertABValueTable(string tableName, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            Dictionary<int, int> sourceTargetIDs = new Dictionary<int, int>();
            sourceCmd.CommandText = "SELECT ROWID, value FROM " + tableName + ";";
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.CommandText = "select ROWID from " + tableName + " where value=@value";
                    targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                    object targetID = targetCmd.ExecuteScalar();
                    if (targetID == null)
                    {
                        targetCmd.CommandText = "insert into " + tableName + "(value) values(@value)";
                        targetCmd.ExecuteNonQuery();
                        targetCmd.CommandText = "select last_insert_rowid()";
                        targetID = targetCmd.ExecuteScalar();
                    }
                    sourceTargetIDs.Add(Convert.ToInt32(reader["ROWID"]), Convert.ToInt32(targetID));
                }
            }
            return sourceTargetIDs;
        }

        /// <summary>
        /// 把源 ABMultiValue 中 UID 已映射的各项的 ABMultiValueEntry 插入目标，parent_id 与 key 换成目标中的 ID
        /// </summary>
        private static void InsertABMutiValueEntryTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> multiValueIDs, Dictionary<int, int> entryKeyIDs)
        {
            foreach (var item in multiValueIDs)
            {
                sourceCmd.CommandText = "SELECT parent_id, key, value FROM ABMultiValueEntry where parent_id=@parent_id;";
                sourceCmd.Parameters.AddWithValue("@parent_id", item.Key);
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.CommandText = "insert into ABMultiValueEntry(parent_id, key, value) values(@parent_id, @key, @value)";
                        targetCmd.Parameters.AddWithValue("@parent_id", item.Value);
                        int sourceKey = Convert.ToInt32(reader["key"]);
                        targetCmd.Parameters.AddWithValue("@key", entryKeyIDs.ContainsKey(sourceKey) ? entryKeyIDs[sourceKey] : sourceKey);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 插入源联系人 key 的 ABPerson 记录（由目标生成新 ROWID），返回新 ROWID；源中没有该联系人时返回 -1。
        /// 7、8 版多出 guid 与 PhonemeData 两列
        /// </summary>
        private static int InsertABPersonTable(int key, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string columns = "First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName";
            if (minIosVersion == "7" || minIosVersion == "8")
            {
                columns += ", guid, PhonemeData";
            }
            string[] columnNames = columns.Split(new string[] { ", " }, StringSplitOptions.None);

            int personID = -1;
            sourceCmd.CommandText = "SELECT " + columns + " FROM ABPerson where ROWID=@ROWID;";
            sourceCmd.Parameters.AddWithValue("@ROWID", key);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    targetCmd.CommandText = "insert into ABPerson(" + columns + ") values(@" + string.Join(", @", columnNames) + ")";
                    foreach (string column in columnNames)
                    {
                        targetCmd.Parameters.AddWithValue("@" + column, reader[column]);
                    }
                    targetCmd.ExecuteNonQuery();
                    targetCmd.CommandText = "select last_insert_rowid()";
                    personID = Convert.ToInt32(targetCmd.ExecuteScalar());
                }
            }
            return personID;
        }

        /// <summary>
        /// 插入源联系人 key 的 ABMultiValue 记录，record_id 换成 personID，label 换成目标中的标签 ID；
        /// 返回 源UID-目标UID
        /// </summary>
        private static Dictionary<int, int> InsertABMutiValueTable(int key, int personID, Dictionary<int, int> labelIDs, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            Dictionary<int, int> sourceTargetIDs = new Dictionary<int, int>();
            bool hasGuid = minIosVersion == "7" || minIosVersion == "8";
            sourceCmd.CommandText = "SELECT UID, property, identifier, label, value" + (hasGuid ? ", guid" : "") + " FROM ABMultiValue where record_id=@record_id;";
            sourceCmd.Parameters.AddWithValue("@record_id", key);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.CommandText = hasGuid
                        ? "insert into ABMultiValue(record_id, property, identifier, label, value, guid) values(@record_id, @property, @identifier, @label, @value, @guid)"
                        : "insert into ABMultiValue(record_id, property, identifier, label, value) values(@record_id, @property, @identifier, @label, @value)";
                    targetCmd.Parameters.AddWithValue("@record_id", personID);
                    targetCmd.Parameters.AddWithValue("@property", reader["property"]);
                    targetCmd.Parameters.AddWithValue("@identifier", reader["identifier"]);
                    object label = reader["label"];
                    if (label != DBNull.Value && labelIDs.ContainsKey(Convert.ToInt32(label)))
                    {
                        label = labelIDs[Convert.ToInt32(label)];
                    }
                    targetCmd.Parameters.AddWithValue("@label", label);
                    targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                    if (hasGuid)
                    {
                        targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                    }
                    targetCmd.ExecuteNonQuery();
                    targetCmd.CommandText = "select last_insert_rowid()";
                    sourceTargetIDs.Add(Convert.ToInt32(reader["UID"]), Convert.ToInt32(targetCmd.ExecuteScalar()));
                }
            }
            return sourceTargetIDs;
        }

        /// <summary>
        /// 复制源日历项 item 的提醒（Alarm）到目标日历项 newItemID；日期列非空时按 REAL 写入
        /// </summary>
        private static void InsertAlarmRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            sourceCmd.CommandText = "SELECT trigger_date, trigger_interval, type, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.CommandText = @"insert into Alarm(trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values(@trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id)";
                    targetCmd.Parameters.AddWithValue("@trigger_date", DBNull.Value == reader.GetValue(0) ? reader.GetValue(0) : reader.GetDouble(0));
                    targetCmd.Parameters.AddWithValue("@trigger_interval", reader["trigger_interval"]);
                    targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                    targetCmd.Parameters.AddWithValue("@proximity", reader["proximity"]);
                    targetCmd.Parameters.AddWithValue("@disabled", reader["disabled"]);
                    targetCmd.Parameters.AddWithValue("@location_id", reader["location_id"]);
                    targetCmd.Parameters.AddWithValue("@acknowledgedDate", DBNull.Value == reader.GetValue(11) ? reader.GetValue(11) : reader.GetDouble(11));
                    targetCmd.Parameters.AddWithValue("@default_alarm", reader["default_alarm"]);
                    targetCmd.Parameters.AddWithValue("@orig_alarm_id", reader["orig_alarm_id"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
    }
}
