using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class ContactSyncTests
    {
        private const string Contacts = "com.apple.Contacts";
        private const string ContactEntity = "com.apple.contacts.Contact";
        private const string PhoneEntity = "com.apple.contacts.Phone Number";
        private const string GroupEntity = "com.apple.contacts.Group";
        private static readonly DateTime Birthday = new DateTime(1990, 7, 8, 0, 0, 0, DateTimeKind.Utc);
        private static readonly byte[] Photo = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        private readonly ServiceFixture _service;

        public ContactSyncTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Anna "1" (photo) with phone "2" and mail "3"; Carl "4" with address "6"; group "5" of both.</summary>
        private static void SeedAnnaAndCarl(DeviceSession session)
        {
            SyncStore.Seed(session, Contacts, 7, new Dictionary<string, object> {
                { "1", SyncStore.Rec(ContactEntity, "first name", "Anna", "last name", "Berg", "company name", "Acme", "birthday", Birthday, "image", Photo) },
                { "2", SyncStore.Rec(PhoneEntity, "contact", new List<object> { "1" }, "type", "mobile", "value", "555-0101") },
                { "3", SyncStore.Rec("com.apple.contacts.Email Address", "contact", new List<object> { "1" }, "type", "work", "value", "anna@acme.example") },
                { "4", SyncStore.Rec(ContactEntity, "first name", "Carl") },
                { "5", SyncStore.Rec(GroupEntity, "name", "Friends", "members", new List<object> { "1", "4" }) },
                { "6", SyncStore.Rec("com.apple.contacts.Street Address", "contact", new List<object> { "4" }, "type", "home", "street", "1 Main St", "city", "Springfield") } });
        }

        private static Dictionary<string, object> Command(string command, string listKey, params Dictionary<string, object>[] items)
        {
            return new Dictionary<string, object> { { "Command", command }, { listKey, items.Cast<object>().ToList() } };
        }

        private static Dictionary<string, object> Group(params object[] fields)
        {
            var group = new Dictionary<string, object>();
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                group[(string)fields[i]] = fields[i + 1];
            }
            return group;
        }

        private static List<Dictionary<string, object>> ListOf(Dictionary<string, object> reply, string key)
        {
            return ((List<object>)reply[key]).Cast<Dictionary<string, object>>().ToList();
        }

        private static List<string> KeysOf(DeviceSession session, string entityName)
        {
            return SyncStore.Records(session, Contacts).Where(r => entityName.Equals(((Dictionary<string, object>)r.Value)[SyncStore.EntityName]))
                .Select(r => r.Key).OrderBy(k => k).ToList();
        }

        [Fact]
        public void GetContactsListSendsContactsWithTheirEntriesGroupsAndPhotoFiles()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00001"))
            {
                SeedAnnaAndCarl(session);
                string imgPath = Path.Combine(Path.GetTempPath(), "contact-photos-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(imgPath);

                var reply = session.Call("ContactsService", new Dictionary<string, object> { { "Command", "GetContactsList" }, { "ImgPath", imgPath } }).Last();

                var contacts = ListOf(reply, "Contactslist").OrderBy(c => (string)c["Key"]).ToList();
                Assert.Equal(new[] { "Anna", "Carl" }, contacts.Select(c => c["FirstName"]));
                var anna = contacts[0];
                Assert.Equal("Acme", anna["CompanyName"]);
                Assert.Equal(Birthday, ((DateTime)anna["Birthday"]).ToUniversalTime());
                var phone = ListOf(anna, "PhoneNumberList").Single();
                Assert.Equal("555-0101", phone["Value"]);
                Assert.Equal("2", phone["Key"]);
                Assert.Equal("1", phone["ContactKey"]);
                Assert.Equal("Contact_PhoneNumber", phone["ContactCategory"]);
                Assert.Equal("anna@acme.example", ListOf(anna, "EmailAddressList").Single()["Value"]);
                Assert.Equal(imgPath + "/1.png", anna["Image"]);
                Assert.Equal(Photo, File.ReadAllBytes(Path.Combine(imgPath, "1.png")));
                Assert.False(contacts[1].ContainsKey("Image"));
                Assert.Equal("Springfield", ListOf(contacts[1], "AddressLit").Single()["City"]);
                var group = ListOf(reply, "GroupList").Single();
                Assert.Equal("Friends", group["GroupName"]);
                Assert.Equal("5", group["GroupId"]);
                Assert.Equal(new List<object> { "1", "4" }, group["members"]);
                Assert.All(contacts, c => Assert.Equal("5", ((Dictionary<string, object>)c["GroupInfo"])["GroupId"]));
                Directory.Delete(imgPath, true);
            }
        }

        [Fact]
        public void GetContactsListListsAContactInTwoGroups()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00010"))
            {
                SyncStore.Seed(session, Contacts, 4, new Dictionary<string, object> {
                    { "1", SyncStore.Rec(ContactEntity, "first name", "Anna") },
                    { "2", SyncStore.Rec(GroupEntity, "name", "Friends", "members", new List<object> { "1" }) },
                    { "3", SyncStore.Rec(GroupEntity, "name", "Work", "members", new List<object> { "1" }) } });

                var reply = session.Call("ContactsService", new Dictionary<string, object> { { "Command", "GetContactsList" }, { "ImgPath", Path.GetTempPath() } }).Last();

                var anna = ListOf(reply, "Contactslist").Single();
                Assert.Equal("Anna", anna["FirstName"]);
                Assert.Contains(((Dictionary<string, object>)anna["GroupInfo"])["GroupId"], new object[] { "2", "3" });
                Assert.Equal(new[] { "2", "3" }, ListOf(reply, "GroupList").Select(g => (string)g["GroupId"]).OrderBy(k => k));
            }
        }

        [Fact]
        public void GetContactsListAnswersCloudOpenWhenContactsSyncWithICloud()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00002"))
            {
                SeedAnnaAndCarl(session);
                string path = Path.Combine(session.DeviceFolder, "lockdown.plist");
                var lockdown = (Dictionary<string, object>)PListReadWrite.readPlist(path);
                ((Dictionary<string, object>)lockdown["Domains"])["com.apple.mobile.data_sync"] = new Dictionary<string, object> {
                    { "Contacts", new Dictionary<string, object> { { "AccountNames", new List<object> { "iCloud" } } } } };
                PListReadWrite.writeXml(lockdown, path);

                using (var client = session.Request("ContactsService", new Dictionary<string, object> { { "Command", "GetContactsList" }, { "ImgPath", Path.GetTempPath() } }))
                {
                    var reply = client.Read();
                    Assert.Equal("cloudOpen", reply["state"]);
                    Assert.False(reply.ContainsKey("Contactslist"));
                }
            }
        }

        [Fact]
        public void AddGroupListStoresTheGroupUnderTheDevicesKey()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00003"))
            {
                SeedAnnaAndCarl(session);

                var reply = session.Call("ContactsService", Command("AddGroupList", "GroupList", Group("GroupName", "Work", "members", new List<object> { "1" }))).Last();

                Assert.Equal("ok", reply["state"]);
                var record = SyncStore.Record(session, Contacts, "7");
                Assert.Equal(GroupEntity, record[SyncStore.EntityName]);
                Assert.Equal("Work", record["name"]);
                Assert.Equal(new List<object> { "1" }, record["members"]);
            }
        }

        [Fact]
        public void UpdateGroupListRenamesTheGroupAndSetsItsMembers()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00004"))
            {
                SeedAnnaAndCarl(session);

                var reply = session.Call("ContactsService", Command("UpdateGroupList", "GroupList",
                    Group("GroupId", "5", "GroupName", "Best friends", "members", new List<object> { "4" }))).Last();

                Assert.Equal("ok", reply["state"]);
                var record = SyncStore.Record(session, Contacts, "5");
                Assert.Equal("Best friends", record["name"]);
                Assert.Equal(new List<object> { "4" }, record["members"]);
            }
        }

        [Fact]
        public void DeleteGroupListRemovesTheGroupAndKeepsItsMembers()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00005"))
            {
                SeedAnnaAndCarl(session);

                var reply = session.Call("ContactsService", Command("DeleteGroupList", "GroupList", Group("GroupId", "5"))).Last();

                Assert.Equal("ok", reply["state"]);
                Assert.Empty(KeysOf(session, GroupEntity));
                Assert.Equal(new[] { "1", "4" }, KeysOf(session, ContactEntity));
            }
        }

        [Fact]
        public void AddContactsListStoresTheContactWithItsEntriesAndPhotoAndSendsTheDevicesKeys()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00006"))
            {
                SeedAnnaAndCarl(session);
                string photo = Path.Combine(Path.GetTempPath(), "contact-photo-" + Guid.NewGuid().ToString("N") + ".png");
                File.WriteAllBytes(photo, Photo);

                var replies = session.Call("ContactsService", Command("AddContactsList", "Contactslist", new Dictionary<string, object> {
                    { "FirstName", "Dora" }, { "CID", "pc-7" }, { "Image", photo },
                    { "PhoneNumberList", new List<object> { new Dictionary<string, object> { { "Type", "mobile" }, { "Value", "555-0202" } } } } }));
                File.Delete(photo);

                Assert.Equal("Dora", replies.Single(r => "progress".Equals(r["state"]))["msg"]);
                var reply = replies.Last();
                Assert.Equal("ok", reply["state"]);
                var dora = ListOf(reply, "Contactslist").Single();
                Assert.Equal("pc-7", dora["CID"]);
                var stored = SyncStore.Record(session, Contacts, (string)dora["Key"]);
                Assert.Equal("Dora", stored["first name"]);
                Assert.Equal(Photo, stored["image"]);
                var phone = ListOf(dora, "PhoneNumberList").Single();
                Assert.Equal(dora["Key"], phone["ContactKey"]);
                var phoneRecord = SyncStore.Record(session, Contacts, (string)phone["Key"]);
                Assert.Equal("555-0202", phoneRecord["value"]);
                Assert.Equal(new List<object> { dora["Key"] }, phoneRecord["contact"]);
            }
        }

        [Fact]
        public void EditContactsListRewritesTheContactAndLeavesAnUnknownKeyOutOfTheReply()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00007"))
            {
                SeedAnnaAndCarl(session);

                var reply = session.Call("ContactsService", Command("EditContactsList", "Contactslist",
                    new Dictionary<string, object> { { "Key", "1" }, { "FirstName", "Anna" }, { "LastName", "Lind" },
                        { "PhoneNumberList", new List<object> { new Dictionary<string, object> { { "Key", "2" }, { "Type", "mobile" }, { "Value", "555-0999" } } } } },
                    new Dictionary<string, object> { { "Key", "42" }, { "FirstName", "Nobody" } })).Last();

                Assert.Equal("ok", reply["state"]);
                Assert.Equal(new List<object> { "1" }, reply["Contactslist"]);
                var record = SyncStore.Record(session, Contacts, "1");
                Assert.Equal("Lind", record["last name"]);
                Assert.False(record.ContainsKey("company name"));
                var entries = SyncStore.Records(session, Contacts).Values.Cast<Dictionary<string, object>>()
                    .Where(r => r.ContainsKey("contact") && new List<object> { "1" }.SequenceEqual((List<object>)r["contact"])).ToList();
                Assert.Equal("555-0999", entries.Single()["value"]);
                Assert.Equal(new[] { "1", "4" }, KeysOf(session, ContactEntity));
            }
        }

        [Fact]
        public void DeleteContactsListRemovesTheContactItsEntriesAndGroupMembership()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00008"))
            {
                SeedAnnaAndCarl(session);

                var reply = session.Call("ContactsService", Command("DeleteContactsList", "Contactslist", new Dictionary<string, object> { { "Key", "1" } })).Last();

                Assert.Equal("ok", reply["state"]);
                Assert.Equal(new List<object> { "1" }, reply["Contactslist"]);
                Assert.Equal(new[] { "4", "5", "6" }, SyncStore.Records(session, Contacts).Keys.OrderBy(k => k));
                Assert.Equal(new List<object> { "4" }, SyncStore.Record(session, Contacts, "5")["members"]);
            }
        }

        [Fact]
        public void AnEmptyContactListIsAnsweredWithAnErrorAndChangesNothing()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00009"))
            {
                SeedAnnaAndCarl(session);

                foreach (string command in new[] { "AddContactsList", "EditContactsList", "DeleteContactsList" })
                {
                    Assert.Equal("err", session.Call("ContactsService", Command(command, "Contactslist")).Last()["Command"]);
                }

                Assert.Equal(6, SyncStore.Records(session, Contacts).Count);
            }
        }
    }
}
