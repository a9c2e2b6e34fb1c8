// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays the device side of com.apple.mobilesync (DeviceLink + SyncServices
// messages) over the records kept in the device folder, one file per data class: Sync/<data class>.plist =
// { Anchor, NextId, Records: { record id: record } }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        /// <summary>
        /// mobilesync. The device speaks first (its DeviceLink version), then answers each host message:
        /// DLVersionsOk → DLMessageDeviceReady; SDMessageSyncDataClassWithDevice → SyncDataClassWithComputer
        /// (slow sync unless the host holds the device's current anchor); GetAllRecords / GetChanges → one
        /// ProcessChanges batch (all records, none on a fast sync) that waits for the host's acknowledgement,
        /// answered by DeviceReadyToReceiveChanges; ProcessChanges from the host → the records are stored
        /// (unknown ids are new records and get device ids, the empty-parameter marker deletes) and
        /// RemapRecordIdentifiers answers; FinishSessionOnDevice → DeviceFinishedSession; pings get no answer.
        /// Deleting a record deletes the records it owns (contact, owner, calendar, parent) and drops its id
        /// from other relationships (group members).
        /// </summary>
        internal sealed class MobileSyncService : PlistService
        {
            private const string EmptyParameter = "___EmptyParameterString___";
            private static readonly string[] OwnerFields = { "contact", "owner", "calendar", "parent" };
            private static readonly object StoreLock = new object();
            private readonly string folder;
            private string dataClass;
            private bool fastSync;
            private bool waitingForAcknowledge;

            public MobileSyncService(string deviceFolder)
            {
                folder = Path.Combine(deviceFolder, "Sync");
            }

            public override void Start()
            {
                Send(new NSArray(new NSString("DLMessageVersionExchange"), new NSNumber(300), new NSNumber(100)));
                base.Start();
            }

            protected override void Handle(NSObject message)
            {
                NSArray request = message as NSArray;
                string command = request != null && request.Count > 0 ? request[0].ToString() : null;
                switch (command)
                {
                    case "DLMessageVersionExchange":
                        if (request.Count > 1 && request[1].ToString() == "DLVersionsOk")
                        {
                            Send(new NSArray(new NSString("DLMessageDeviceReady")));
                        }
                        break;
                    case "SDMessageSyncDataClassWithDevice":
                        dataClass = Path.GetFileName(request[1].ToString());
                        string anchor;
                        lock (StoreLock) anchor = Load()["Anchor"].ToString();
                        fastSync = request.Count > 2 && request[2].ToString() == anchor;
                        Send(new NSArray(new NSString("SDMessageSyncDataClassWithComputer"), new NSString(dataClass), new NSString(anchor),
                            request.Count > 3 ? request[3] : new NSString(EmptyParameter), new NSString(fastSync ? "SDSyncTypeFast" : "SDSyncTypeSlow"), new NSNumber(106)));
                        break;
                    case "SDMessageGetAllRecordsFromDevice":
                    case "SDMessageGetChangesFromDevice":
                        NSObject records;
                        lock (StoreLock) records = command == "SDMessageGetChangesFromDevice" && fastSync ? new NSDictionary() : Load()["Records"];
                        Send(new NSArray(new NSString("SDMessageProcessChanges"), new NSString(dataClass), records, new NSNumber(false)));
                        waitingForAcknowledge = true;
                        break;
                    case "SDMessageAcknowledgeChangesFromDevice":
                        if (waitingForAcknowledge)
                        {
                            waitingForAcknowledge = false;
                            Send(new NSArray(new NSString("SDMessageDeviceReadyToReceiveChanges")));
                        }
                        break;
                    case "SDMessageProcessChanges":
                        NSDictionary remap = Apply(request[2] as NSDictionary ?? new NSDictionary());
                        Send(new NSArray(new NSString("SDMessageRemapRecordIdentifiers"), new NSString(dataClass),
                            remap.Count > 0 ? (NSObject)remap : new NSString(EmptyParameter)));
                        break;
                    case "SDMessageFinishSessionOnDevice":
                        Send(new NSArray(new NSString("SDMessageDeviceFinishedSession"), new NSString(dataClass)));
                        break;
                    case "DLMessageDisconnect":
                        Connection.ToDevice.Close();
                        break;
                }
            }

            /// <summary>Stores one set of changes; gives the new device id of each record the device did not know.</summary>
            private NSDictionary Apply(NSDictionary changes)
            {
                NSDictionary remap = new NSDictionary();
                lock (StoreLock)
                {
                    NSDictionary store = Load();
                    NSDictionary records = (NSDictionary)store["Records"];
                    long nextId = ((NSNumber)store["NextId"]).ToLong();
                    foreach (KeyValuePair<string, NSObject> change in changes)
                    {
                        if (change.Value is NSDictionary && !records.ContainsKey(change.Key))
                        {
                            remap[change.Key] = new NSString((nextId++).ToString());
                        }
                    }
                    List<string> deleted = new List<string>();
                    foreach (KeyValuePair<string, NSObject> change in changes)
                    {
                        NSDictionary record = change.Value as NSDictionary;
                        if (record == null)
                        {
                            if (records.ContainsKey(change.Key)) deleted.Add(change.Key);
                            continue;
                        }
                        // Relationships may name other new records of the same batch by their host ids.
                        foreach (string field in record.Keys.ToList())
                        {
                            if (record[field] is NSArray ids)
                            {
                                record[field] = new NSArray(ids.Select(id => id is NSString && remap.ContainsKey(id.ToString()) ? remap[id.ToString()] : id).ToArray());
                            }
                        }
                        records[remap.ContainsKey(change.Key) ? remap[change.Key].ToString() : change.Key] = record;
                    }
                    Delete(records, deleted);
                    store["NextId"] = new NSNumber(nextId);
                    store["Anchor"] = new NSString((long.Parse(store["Anchor"].ToString()) + 1).ToString());
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(StorePath, store.ToXmlPropertyList());
                }
                return remap;
            }

            private static void Delete(NSDictionary records, List<string> keys)
            {
                while (keys.Count > 0)
                {
                    foreach (string key in keys) records.Remove(key);
                    List<string> owned = new List<string>();
                    foreach (KeyValuePair<string, NSObject> pair in records)
                    {
                        NSDictionary record = pair.Value as NSDictionary;
                        foreach (string field in record == null ? new List<string>() : record.Keys.ToList())
                        {
                            NSArray ids = record[field] as NSArray;
                            if (ids == null) continue;
                            NSObject[] kept = ids.Where(id => !(id is NSString && keys.Contains(id.ToString()))).ToArray();
                            if (kept.Length == ids.Count) continue;
                            if (kept.Length == 0 && OwnerFields.Contains(field)) owned.Add(pair.Key);
                            else record[field] = new NSArray(kept);
                        }
                    }
                    keys = owned.Distinct().ToList();
                }
            }

            private string StorePath => Path.Combine(folder, dataClass + ".plist");

            private NSDictionary Load()
            {
                NSDictionary store = File.Exists(StorePath) ? PropertyListParser.Parse(File.ReadAllBytes(StorePath)) as NSDictionary : null;
                if (store == null)
                {
                    store = new NSDictionary();
                    store["Anchor"] = new NSString("0");
                    store["NextId"] = new NSNumber(1);
                    store["Records"] = new NSDictionary();
                }
                return store;
            }
        }
    }
}
