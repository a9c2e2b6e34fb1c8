using System.Collections.Generic;
using System.IO;
using BriviTec.Plist;

namespace MacIosService.Tests
{
    /// <summary>
    /// The records a test device keeps for one sync data class: Sync/&lt;data class&gt;.plist in its folder.
    /// </summary>
    public static class SyncStore
    {
        public const string EntityName = "com.apple.syncservices.RecordEntityName";

        public static string PathOf(DeviceSession session, string dataClass)
        {
            return Path.Combine(session.DeviceFolder, "Sync", dataClass + ".plist");
        }

        public static void Seed(DeviceSession session, string dataClass, long nextId, Dictionary<string, object> records)
        {
            Directory.CreateDirectory(Path.Combine(session.DeviceFolder, "Sync"));
            PListReadWrite.writeXml(new Dictionary<string, object> { { "Anchor", "0" }, { "NextId", nextId }, { "Records", records } }, PathOf(session, dataClass));
        }

        public static Dictionary<string, object> Records(DeviceSession session, string dataClass)
        {
            return (Dictionary<string, object>)((Dictionary<string, object>)PListReadWrite.readPlist(PathOf(session, dataClass)))["Records"];
        }

        public static Dictionary<string, object> Record(DeviceSession session, string dataClass, string key)
        {
            return (Dictionary<string, object>)Records(session, dataClass)[key];
        }

        /// <summary>A record from name, value pairs.</summary>
        public static Dictionary<string, object> Rec(string entityName, params object[] fields)
        {
            var record = new Dictionary<string, object> { { EntityName, entityName } };
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                record[(string)fields[i]] = fields[i + 1];
            }
            return record;
        }
    }
}
