using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LormeMex.CommonEnum;
using BriviTec.SysLog;
using BriviTec.Plist;

namespace LormeMex.Parsers.Information.Service
{
    /// <summary>
    /// The record exchange shared by the sync-service readers, done the way Service_Note does it:
    /// read every record of a domain, or send one set of changes. Records are keyed by record id;
    /// a change whose value is the empty-parameter marker deletes that record.
    /// </summary>
    internal static class SyncRecords
    {
        public const string EntityNameKey = "com.apple.syncservices.RecordEntityName";
        public const string EmptyParameter = "___EmptyParameterString___";

        /// <summary>
        /// All records of the domain; null when the sync service cannot be opened.
        /// </summary>
        public static Dictionary<string, object> Query(MobieSyncBase sync, string domain)
        {
            Dictionary<string, object> records = null;
            if (sync.OpenMobileSync())
            {
                List<object> reply = sync.StartQuerySession(domain);
                records = sync.GetDictionaryFromReply(reply) ?? new Dictionary<string, object>();
                do
                {
                    reply = sync.SendMessageGetReply(sync.mobieSync.SendMsg, true);
                } while (reply != null && reply[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges");
                sync.EndSession(domain);
            }
            else
            {
                LogMessager.WriteInfo("Open " + domain + " Mobile Sycn Service Is Error.");
            }
            sync.CloseMobileSync();
            return records;
        }

        /// <summary>
        /// Sends the changes in a session of the given kind and returns the map from the sent keys
        /// of new records to the keys the device gave them; null when the service cannot be opened
        /// or the device does not answer.
        /// </summary>
        public static Dictionary<string, object> Send(MobieSyncBase sync, string domain, string anchor, InformationOperationType operationType, Dictionary<string, object> changes)
        {
            List<object> reply = null;
            if (sync.OpenMobileSync())
            {
                switch (operationType)
                {
                    case InformationOperationType.Insert:
                        sync.InsertSession(domain, anchor);
                        break;
                    case InformationOperationType.Modify:
                        sync.ModifySession(domain, anchor);
                        break;
                    case InformationOperationType.Delete:
                        sync.DeleteSession(domain, anchor);
                        break;
                }
                List<object> message = new List<object> { "SDMessageProcessChanges", domain, changes, false, EmptyParameter };
                reply = sync.SendMessageGetReply(PListReadWrite.writeXml(message), true);
                sync.EndSession(domain);
            }
            else
            {
                LogMessager.WriteInfo("Open " + domain + " Mobile Sycn Service Is Error.");
            }
            sync.CloseMobileSync();
            return reply == null ? null : sync.GetDictionaryFromReply(reply) ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// The key the device gave a record sent as new; other keys stay as they are.
        /// </summary>
        public static string Remap(Dictionary<string, object> remap, string key)
        {
            return remap.ContainsKey(key) ? remap[key].ToString() : key;
        }

        /// <summary>
        /// Copies a dictionary with string keys; nested dictionaries likewise, and arrays and lists
        /// become List&lt;object&gt;.
        /// </summary>
        public static Dictionary<string, object> ToStringKeyDict(IDictionary dict)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (dict != null)
            {
                foreach (DictionaryEntry entry in dict)
                {
                    result[entry.Key.ToString()] = ToStringKeyValue(entry.Value);
                }
            }
            return result;
        }

        private static object ToStringKeyValue(object value)
        {
            if (value is IDictionary)
            {
                return ToStringKeyDict((IDictionary)value);
            }
            if (value is IList && !(value is byte[]))
            {
                return ((IList)value).Cast<object>().Select(ToStringKeyValue).ToList();
            }
            return value;
        }

        /// <summary>
        /// A key for a record the host sends as new; the device replaces it with its own.
        /// </summary>
        public static string NewKey()
        {
            return Guid.NewGuid().ToString().ToUpper();
        }

        public static string EntityName(object record)
        {
            Dictionary<string, object> fields = record as Dictionary<string, object>;
            return fields != null && fields.ContainsKey(EntityNameKey) ? fields[EntityNameKey] as string : null;
        }

        public static string GetString(Dictionary<string, object> record, string name)
        {
            return record.ContainsKey(name) && record[name] != null ? record[name].ToString() : "";
        }

        /// <summary>
        /// The record ids of a relationship field (an array of ids); empty when absent.
        /// </summary>
        public static List<string> GetKeys(Dictionary<string, object> record, string name)
        {
            List<object> keys = record.ContainsKey(name) ? record[name] as List<object> : null;
            return keys == null ? new List<string>() : keys.Select(k => k.ToString()).ToList();
        }

        /// <summary>
        /// Adds a string field only when it has text, the way the device leaves empty fields out.
        /// </summary>
        public static void PutString(Dictionary<string, object> record, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                record[name] = value;
            }
        }
    }
}
