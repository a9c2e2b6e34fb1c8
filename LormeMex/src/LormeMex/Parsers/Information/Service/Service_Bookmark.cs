using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using LormeMex.CommonEnum;

namespace LormeMex.Parsers.Information.Service
{
    /// <summary>
    /// Reads, inserts, modifies and deletes Safari bookmarks and bookmark folders over the device
    /// sync service, in the bookmarks domain. Each is a record whose "parent" names its folder and
    /// whose "position" orders it there. The same record form (record id → record) is what the
    /// service hands to the PC.
    /// </summary>
    public class Service_Bookmark : MobieSyncBase, IServiceBookmark
    {
        private const string FolderEntityName = "com.apple.bookmarks.Folder";
        private const string BookmarkEntityName = "com.apple.bookmarks.Bookmark";

        /// <summary>
        /// Raised once per bookmark while it is prepared for insertion, with its name.
        /// </summary>
        public delegate void AddBookmarksHandler(string message);
        public event AddBookmarksHandler AddBookmarksEvent;

        public IPod devicePod
        {
            get { return ipod; }
            set { ipod = value; }
        }

        public bool CheckBookmarkValid()
        {
            return IsICloudOpen(ServiceType.Bookmarks);
        }

        public object getBookmarkObject()
        {
            return this;
        }

        /// <summary>
        /// Returns null when the sync service cannot be opened.
        /// </summary>
        public List<Bookmark> QueryBookmarks()
        {
            Dictionary<string, object> records = SyncRecords.Query(this, ServiceParameter.BookmarkDomain);
            return records == null ? null : ConvertDictionaryToBookmarks(records);
        }

        /// <summary>
        /// Copies a dictionary into string-keyed form, nested dictionaries and arrays included
        /// (arrays become List&lt;object&gt;), as the converters read records.
        /// </summary>
        public Dictionary<string, object> ObjectKeyDictToStringKeyDict(IDictionary dict)
        {
            return SyncRecords.ToStringKeyDict(dict);
        }

        /// <summary>
        /// One bookmark or folder per record of those entities; other records are left out.
        /// </summary>
        public List<Bookmark> ConvertDictionaryToBookmarks(Dictionary<string, object> recordDict)
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            foreach (KeyValuePair<string, object> pair in recordDict ?? new Dictionary<string, object>())
            {
                Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                string entityName = SyncRecords.EntityName(record);
                if (entityName != FolderEntityName && entityName != BookmarkEntityName)
                {
                    continue;
                }
                Bookmark bookmark = new Bookmark();
                bookmark.IsFolder = entityName == FolderEntityName;
                bookmark.Key = pair.Key;
                bookmark.Name = SyncRecords.GetString(record, "name");
                bookmark.Url = SyncRecords.GetString(record, "url");
                bookmark.ParentKeys = SyncRecords.GetKeys(record, "parent");
                bookmark.Position = record.ContainsKey("position") ? Convert.ToInt64(record["position"]) : 0;
                int id;
                if (int.TryParse(pair.Key, out id))
                {
                    bookmark.ID = id;
                }
                if (bookmark.ParentKeys.Count > 0 && int.TryParse(bookmark.ParentKeys[0], out id))
                {
                    bookmark.Parent = id;
                }
                bookmarks.Add(bookmark);
            }
            return bookmarks;
        }

        /// <summary>
        /// The bookmarks and folders in record form, keyed by record id.
        /// </summary>
        public Dictionary<string, object> ConvertBookmarksToDictionary(List<Bookmark> bookmarks)
        {
            Dictionary<string, object> records = new Dictionary<string, object>();
            foreach (Bookmark bookmark in bookmarks)
            {
                Dictionary<string, object> record = new Dictionary<string, object>();
                record[SyncRecords.EntityNameKey] = bookmark.IsFolder ? FolderEntityName : BookmarkEntityName;
                SyncRecords.PutString(record, "name", bookmark.Name);
                if (!bookmark.IsFolder)
                {
                    SyncRecords.PutString(record, "url", bookmark.Url);
                }
                if (bookmark.ParentKeys.Count > 0)
                {
                    record["parent"] = bookmark.ParentKeys.Cast<object>().ToList();
                }
                record["position"] = bookmark.Position;
                records[bookmark.Key] = record;
            }
            return records;
        }

        /// <summary>
        /// Sends the bookmarks as new records and gives each the key the device reports for it. A
        /// parent that is itself one of the new folders is followed to its new key.
        /// </summary>
        public bool InsertBookmarks(List<Bookmark> bookmarks)
        {
            Dictionary<string, string> newKeys = new Dictionary<string, string>();
            foreach (Bookmark bookmark in bookmarks)
            {
                if (AddBookmarksEvent != null)
                {
                    AddBookmarksEvent(bookmark.Name);
                }
                string newKey = SyncRecords.NewKey();
                newKeys[bookmark.Key ?? ""] = newKey;
                bookmark.Key = newKey;
            }
            foreach (Bookmark bookmark in bookmarks)
            {
                bookmark.ParentKeys = bookmark.ParentKeys.Select(k => newKeys.ContainsKey(k) ? newKeys[k] : k).ToList();
            }
            Dictionary<string, object> remap = SyncRecords.Send(this, ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor, InformationOperationType.Insert, ConvertBookmarksToDictionary(bookmarks));
            if (remap == null)
            {
                return false;
            }
            foreach (Bookmark bookmark in bookmarks)
            {
                bookmark.Key = SyncRecords.Remap(remap, bookmark.Key);
                bookmark.ParentKeys = bookmark.ParentKeys.Select(k => SyncRecords.Remap(remap, k)).ToList();
            }
            return true;
        }

        /// <summary>
        /// Replaces the records under the bookmarks' keys.
        /// </summary>
        public bool ModifyBookmarks(List<Bookmark> bookmarks)
        {
            return SyncRecords.Send(this, ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor, InformationOperationType.Modify, ConvertBookmarksToDictionary(bookmarks)) != null;
        }

        /// <summary>
        /// Deletes the bookmarks by key; the device deletes what a deleted folder holds.
        /// </summary>
        public bool DeleteBookmarks(List<Bookmark> bookmarks)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (Bookmark bookmark in bookmarks)
            {
                changes[bookmark.Key] = SyncRecords.EmptyParameter;
            }
            return SyncRecords.Send(this, ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor, InformationOperationType.Delete, changes) != null;
        }
    }
}
