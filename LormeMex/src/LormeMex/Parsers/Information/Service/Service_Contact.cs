using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.CommonEnum;
using BriviTec.SysLog;

namespace LormeMex.Parsers.Information.Service
{
    /// <summary>
    /// Reads, inserts, modifies and deletes contacts and contact groups over the device sync
    /// service, in the contacts domain. A contact is a com.apple.contacts.Contact record; each of
    /// its phone numbers, mail addresses, IMs, addresses, dates, related names and URLs is a record
    /// of its own whose "contact" names the contact; a group record lists its "members".
    /// </summary>
    public class Service_Contact : MobieSyncBase, IServiceContact
    {
        private const string ContactEntityName = "com.apple.contacts.Contact";
        private const string GroupEntityName = "com.apple.contacts.Group";
        private const string PhoneEntityName = "com.apple.contacts.Phone Number";
        private const string EmailEntityName = "com.apple.contacts.Email Address";
        private const string UrlEntityName = "com.apple.contacts.URL";
        private const string RelatedNameEntityName = "com.apple.contacts.Related Name";
        private const string IMEntityName = "com.apple.contacts.IM";
        private const string AddressEntityName = "com.apple.contacts.Street Address";
        private const string DateEntityName = "com.apple.contacts.Date";

        private List<GroupInfo> _groupList = new List<GroupInfo>();

        /// <summary>
        /// Raised once per contact while it is prepared for insertion, with its display name.
        /// </summary>
        public delegate void AddContactHandler(string msg);
        public event AddContactHandler AddContactEvent;

        public IPod devicePod
        {
            get { return ipod; }
            set { ipod = value; }
        }

        /// <summary>
        /// The groups read by the last QueryContacts.
        /// </summary>
        public List<GroupInfo> GroupList
        {
            get { return _groupList; }
        }

        public bool CheckIsIcloudOpen()
        {
            return IsICloudOpen(ServiceType.Contacts);
        }

        public object getContactObject()
        {
            return this;
        }

        /// <summary>
        /// Returns null when the sync service cannot be opened.
        /// </summary>
        public List<ContactEntity> QueryContacts()
        {
            Dictionary<string, object> records = SyncRecords.Query(this, ServiceParameter.ContactDomain);
            if (records == null)
            {
                return null;
            }
            Dictionary<string, ContactEntity> contacts = new Dictionary<string, ContactEntity>();
            _groupList = new List<GroupInfo>();
            foreach (KeyValuePair<string, object> pair in records)
            {
                Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                string entityName = SyncRecords.EntityName(record);
                if (entityName == ContactEntityName)
                {
                    contacts[pair.Key] = ToContact(pair.Key, record);
                }
                else if (entityName == GroupEntityName)
                {
                    GroupInfo group = new GroupInfo();
                    group.GroupId = pair.Key;
                    group.GroupName = SyncRecords.GetString(record, "name");
                    group.members.AddRange(SyncRecords.GetKeys(record, "members"));
                    _groupList.Add(group);
                }
            }
            foreach (KeyValuePair<string, object> pair in records)
            {
                Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                string entityName = SyncRecords.EntityName(record);
                foreach (string contactKey in record == null ? new List<string>() : SyncRecords.GetKeys(record, "contact"))
                {
                    if (contacts.ContainsKey(contactKey))
                    {
                        AddEntry(contacts[contactKey], pair.Key, entityName, record);
                    }
                }
            }
            return contacts.Values.ToList();
        }

        /// <summary>
        /// Sends the contacts with their entries as new records and gives each contact and entry
        /// the key the device reports for it.
        /// </summary>
        public List<ContactEntity> InsertContacts(List<ContactEntity> contacts)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (ContactEntity contact in contacts)
            {
                if (AddContactEvent != null)
                {
                    AddContactEvent(DisplayName(contact));
                }
                contact.Key = SyncRecords.NewKey();
                AddContactRecords(changes, contact);
            }
            Dictionary<string, object> remap = SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Insert, changes);
            if (remap != null)
            {
                foreach (ContactEntity contact in contacts)
                {
                    contact.Key = SyncRecords.Remap(remap, contact.Key);
                    foreach (ContactKeyValueEntity entry in contact.PhoneNumberList.Concat(contact.EmailAddressList).Concat(contact.UrlList).Concat(contact.RelatedNameList))
                    {
                        entry.Key = SyncRecords.Remap(remap, entry.Key);
                        entry.ContactKey = contact.Key;
                    }
                    foreach (ContactIMEntity entry in contact.IMList)
                    {
                        entry.Key = SyncRecords.Remap(remap, entry.Key);
                        entry.ContactKey = contact.Key;
                    }
                    foreach (ContactAddressEntity entry in contact.AddressLit)
                    {
                        entry.Key = SyncRecords.Remap(remap, entry.Key);
                        entry.ContactKey = contact.Key;
                    }
                    foreach (ContactDateEntity entry in contact.DateList)
                    {
                        entry.Key = SyncRecords.Remap(remap, entry.Key);
                        entry.ContactKey = contact.Key;
                    }
                }
            }
            return contacts;
        }

        /// <summary>
        /// Rewrites contacts that are on the device: the contact record is replaced, its old entries
        /// are deleted and the given entries are sent as new ones. False when a contact is not on the
        /// device or the service cannot be used.
        /// </summary>
        public bool ModifyContacts(List<ContactEntity> contacts)
        {
            Dictionary<string, object> records = SyncRecords.Query(this, ServiceParameter.ContactDomain);
            if (records == null)
            {
                return false;
            }
            bool allFound = true;
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (ContactEntity contact in contacts)
            {
                if (string.IsNullOrEmpty(contact.Key) || SyncRecords.EntityName(records.ContainsKey(contact.Key) ? records[contact.Key] : null) != ContactEntityName)
                {
                    LogMessager.WriteInfo("Modify Contact, no contact with key: " + contact.Key);
                    allFound = false;
                    continue;
                }
                foreach (KeyValuePair<string, object> pair in records)
                {
                    Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                    if (record != null && SyncRecords.GetKeys(record, "contact").Contains(contact.Key))
                    {
                        changes[pair.Key] = SyncRecords.EmptyParameter;
                    }
                }
                AddContactRecords(changes, contact);
            }
            if (changes.Count == 0)
            {
                return false;
            }
            return SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Modify, changes) != null && allFound;
        }

        /// <summary>
        /// Deletes the contacts by key; the device deletes their entries with them.
        /// </summary>
        public bool DeleteContacts(List<ContactEntity> contacts)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (ContactEntity contact in contacts)
            {
                changes[contact.Key] = SyncRecords.EmptyParameter;
            }
            return SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Delete, changes) != null;
        }

        /// <summary>
        /// Sends the groups as new records; each group gets the key the device reports for it.
        /// </summary>
        public List<GroupInfo> InsertGroup(List<GroupInfo> groups)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (GroupInfo group in groups)
            {
                group.GroupId = SyncRecords.NewKey();
                changes[group.GroupId] = ToGroupRecord(group);
            }
            Dictionary<string, object> remap = SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Insert, changes);
            if (remap != null)
            {
                foreach (GroupInfo group in groups)
                {
                    group.GroupId = SyncRecords.Remap(remap, group.GroupId);
                }
            }
            return groups;
        }

        /// <summary>
        /// Replaces the name and members of the groups, by GroupId.
        /// </summary>
        public bool UpdateGroup(List<GroupInfo> groups)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (GroupInfo group in groups)
            {
                changes[group.GroupId] = ToGroupRecord(group);
            }
            return SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Modify, changes) != null;
        }

        public bool DeleteGroup(List<GroupInfo> groups)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (GroupInfo group in groups)
            {
                changes[group.GroupId] = SyncRecords.EmptyParameter;
            }
            return SyncRecords.Send(this, ServiceParameter.ContactDomain, ServiceParameter.ContactAnchor, InformationOperationType.Delete, changes) != null;
        }

        private static string DisplayName(ContactEntity contact)
        {
            string name = ((contact.FirstName ?? "") + " " + (contact.LastName ?? "")).Trim();
            return name.Length > 0 ? name : contact.CompanyName;
        }

        private static Dictionary<string, object> ToGroupRecord(GroupInfo group)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            record[SyncRecords.EntityNameKey] = GroupEntityName;
            SyncRecords.PutString(record, "name", group.GroupName);
            record["members"] = group.members.Select(m => (object)m.ToString()).ToList();
            return record;
        }

        private static ContactEntity ToContact(string key, Dictionary<string, object> record)
        {
            ContactEntity contact = new ContactEntity();
            contact.Key = key;
            int rowId;
            if (int.TryParse(key, out rowId))
            {
                contact.RowID = rowId;
            }
            contact.FirstName = SyncRecords.GetString(record, "first name");
            contact.LastName = SyncRecords.GetString(record, "last name");
            contact.MiddleName = SyncRecords.GetString(record, "middle name");
            contact.FirstNameYomi = SyncRecords.GetString(record, "first name yomi");
            contact.LastNameYomi = SyncRecords.GetString(record, "last name yomi");
            contact.Nickname = SyncRecords.GetString(record, "nickname");
            contact.Title = SyncRecords.GetString(record, "title");
            contact.Suffix = SyncRecords.GetString(record, "suffix");
            contact.CompanyName = SyncRecords.GetString(record, "company name");
            contact.Department = SyncRecords.GetString(record, "department");
            contact.JobTitle = SyncRecords.GetString(record, "job title");
            contact.Notes = SyncRecords.GetString(record, "notes");
            contact.DisplayAsCompany = SyncRecords.GetString(record, "display as company");
            if (record.ContainsKey("birthday") && record["birthday"] is DateTime)
            {
                contact.Birthday = (DateTime)record["birthday"];
            }
            contact.Image = record.ContainsKey("image") ? record["image"] as byte[] : null;
            return contact;
        }

        /// <summary>
        /// Files one entry record under its contact's list, by the record's entity name.
        /// </summary>
        private static void AddEntry(ContactEntity contact, string key, string entityName, Dictionary<string, object> record)
        {
            string type = SyncRecords.GetString(record, "type");
            string label = SyncRecords.GetString(record, "label");
            switch (entityName)
            {
                case PhoneEntityName:
                    contact.PhoneNumberList.Add(ToKeyValue(contact, key, entityName, ContactInfoCategoryEnum.Contact_PhoneNumber, record));
                    break;
                case EmailEntityName:
                    contact.EmailAddressList.Add(ToKeyValue(contact, key, entityName, ContactInfoCategoryEnum.Contact_EmailAddressNumber, record));
                    break;
                case UrlEntityName:
                    contact.UrlList.Add(ToKeyValue(contact, key, entityName, ContactInfoCategoryEnum.Contact_URL, record));
                    break;
                case RelatedNameEntityName:
                    contact.RelatedNameList.Add(ToKeyValue(contact, key, entityName, ContactInfoCategoryEnum.Contact_RelatedName, record));
                    break;
                case IMEntityName:
                    ContactIMEntity im = new ContactIMEntity();
                    im.ContactKey = contact.Key;
                    im.Key = key;
                    im.Type = type;
                    im.Label = label;
                    im.User = SyncRecords.GetString(record, "user");
                    im.Service = SyncRecords.GetString(record, "service");
                    contact.IMList.Add(im);
                    break;
                case AddressEntityName:
                    ContactAddressEntity address = new ContactAddressEntity();
                    address.ContactKey = contact.Key;
                    address.Key = key;
                    address.Type = type;
                    address.Label = label;
                    address.Street = SyncRecords.GetString(record, "street");
                    address.City = SyncRecords.GetString(record, "city");
                    address.State = SyncRecords.GetString(record, "state");
                    address.PostalCode = SyncRecords.GetString(record, "postal code");
                    address.Country = SyncRecords.GetString(record, "country");
                    address.CountryCode = SyncRecords.GetString(record, "country code");
                    contact.AddressLit.Add(address);
                    break;
                case DateEntityName:
                    ContactDateEntity date = new ContactDateEntity();
                    date.ContactKey = contact.Key;
                    date.Key = key;
                    date.Type = type;
                    date.Label = label;
                    if (record.ContainsKey("value") && record["value"] is DateTime)
                    {
                        date.Value = (DateTime)record["value"];
                    }
                    contact.DateList.Add(date);
                    break;
            }
        }

        private static ContactKeyValueEntity ToKeyValue(ContactEntity contact, string key, string entityName, ContactInfoCategoryEnum category, Dictionary<string, object> record)
        {
            ContactKeyValueEntity entry = new ContactKeyValueEntity(entityName);
            entry.ContactCategory = category;
            entry.ContactKey = contact.Key;
            entry.Key = key;
            entry.Type = SyncRecords.GetString(record, "type");
            entry.Label = SyncRecords.GetString(record, "label");
            entry.Value = SyncRecords.GetString(record, "value");
            return entry;
        }

        /// <summary>
        /// Adds the contact record under contact.Key and every entry as a new record (new key)
        /// owned by it.
        /// </summary>
        private static void AddContactRecords(Dictionary<string, object> changes, ContactEntity contact)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            record[SyncRecords.EntityNameKey] = ContactEntityName;
            SyncRecords.PutString(record, "first name", contact.FirstName);
            SyncRecords.PutString(record, "last name", contact.LastName);
            SyncRecords.PutString(record, "middle name", contact.MiddleName);
            SyncRecords.PutString(record, "first name yomi", contact.FirstNameYomi);
            SyncRecords.PutString(record, "last name yomi", contact.LastNameYomi);
            SyncRecords.PutString(record, "nickname", contact.Nickname);
            SyncRecords.PutString(record, "title", contact.Title);
            SyncRecords.PutString(record, "suffix", contact.Suffix);
            SyncRecords.PutString(record, "company name", contact.CompanyName);
            SyncRecords.PutString(record, "department", contact.Department);
            SyncRecords.PutString(record, "job title", contact.JobTitle);
            SyncRecords.PutString(record, "notes", contact.Notes);
            SyncRecords.PutString(record, "display as company", contact.DisplayAsCompany);
            if (contact.Birthday.HasValue)
            {
                record["birthday"] = contact.Birthday.Value;
            }
            // A photo comes as bytes from the device, or as a file on the PC named by ImagePath.
            if (contact.Image != null)
            {
                record["image"] = contact.Image;
            }
            else if (!string.IsNullOrEmpty(contact.ImagePath) && File.Exists(contact.ImagePath))
            {
                record["image"] = File.ReadAllBytes(contact.ImagePath);
            }
            changes[contact.Key] = record;

            foreach (ContactKeyValueEntity entry in contact.PhoneNumberList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, PhoneEntityName, entry.Type, entry.Label, "value", entry.Value);
            }
            foreach (ContactKeyValueEntity entry in contact.EmailAddressList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, EmailEntityName, entry.Type, entry.Label, "value", entry.Value);
            }
            foreach (ContactKeyValueEntity entry in contact.UrlList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, UrlEntityName, entry.Type, entry.Label, "value", entry.Value);
            }
            foreach (ContactKeyValueEntity entry in contact.RelatedNameList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, RelatedNameEntityName, entry.Type, entry.Label, "value", entry.Value);
            }
            foreach (ContactIMEntity entry in contact.IMList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, IMEntityName, entry.Type, entry.Label, "user", entry.User, "service", entry.Service);
            }
            foreach (ContactAddressEntity entry in contact.AddressLit)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, AddressEntityName, entry.Type, entry.Label, "street", entry.Street, "city", entry.City,
                    "state", entry.State, "postal code", entry.PostalCode, "country", entry.Country, "country code", entry.CountryCode);
            }
            foreach (ContactDateEntity entry in contact.DateList)
            {
                entry.Key = AddEntryRecord(changes, contact.Key, DateEntityName, entry.Type, entry.Label);
                if (entry.Value.HasValue)
                {
                    ((Dictionary<string, object>)changes[entry.Key])["value"] = entry.Value.Value;
                }
            }
        }

        /// <summary>
        /// Adds one entry record under a new key; fields come as name, value pairs.
        /// </summary>
        private static string AddEntryRecord(Dictionary<string, object> changes, string contactKey, string entityName, string type, string label, params string[] fields)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            record[SyncRecords.EntityNameKey] = entityName;
            record["contact"] = new List<object> { contactKey };
            SyncRecords.PutString(record, "type", type);
            SyncRecords.PutString(record, "label", label);
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                SyncRecords.PutString(record, fields[i], fields[i + 1]);
            }
            string key = SyncRecords.NewKey();
            changes[key] = record;
            return key;
        }
    }
}
