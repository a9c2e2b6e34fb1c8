using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex.CPod;
using LormeMex.CommonEnum;
using LormeMex.Parsers.Information;
using LormeMex.Parsers.Information.Factory;
using LormeMex.Parsers.Information.Service;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// ContactsService is still left out of the build (its SyncSms needs AirSync), so the contact
    /// jobs are driven through InformationFactory's reader on the running program's device.
    /// </summary>
    [Collection("Service")]
    public class ContactSyncTests
    {
        private const string Contacts = "com.apple.Contacts";
        private const string ContactEntity = "com.apple.contacts.Contact";
        private const string PhoneEntity = "com.apple.contacts.Phone Number";
        private const string GroupEntity = "com.apple.contacts.Group";
        private static readonly DateTime Birthday = new DateTime(1990, 7, 8, 0, 0, 0, DateTimeKind.Utc);
        private readonly ServiceFixture _service;

        public ContactSyncTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Anna "1" with phone "2" and mail "3"; Carl "4" with address "6"; group "5" of both.</summary>
        private static void SeedAnnaAndCarl(DeviceSession session)
        {
            SyncStore.Seed(session, Contacts, 7, new Dictionary<string, object> {
                { "1", SyncStore.Rec(ContactEntity, "first name", "Anna", "last name", "Berg", "company name", "Acme", "birthday", Birthday) },
                { "2", SyncStore.Rec(PhoneEntity, "contact", new List<object> { "1" }, "type", "mobile", "value", "555-0101") },
                { "3", SyncStore.Rec("com.apple.contacts.Email Address", "contact", new List<object> { "1" }, "type", "work", "value", "anna@acme.example") },
                { "4", SyncStore.Rec(ContactEntity, "first name", "Carl") },
                { "5", SyncStore.Rec(GroupEntity, "name", "Friends", "members", new List<object> { "1", "4" }) },
                { "6", SyncStore.Rec("com.apple.contacts.Street Address", "contact", new List<object> { "4" }, "type", "home", "street", "1 Main St", "city", "Springfield") } });
        }

        private static Service_Contact ContactReader(DeviceSession session)
        {
            var lockdown = (Dictionary<string, object>)PListReadWrite.readPlist(Path.Combine(session.DeviceFolder, "lockdown.plist"));
            var reader = (Service_Contact)InformationFactory.CreateServiceContact();
            reader.devicePod = CIPodManager.getInstence().GetCIPodByKey((string)lockdown["SerialNumber"]);
            return reader;
        }

        private static List<Dictionary<string, object>> OfEntity(DeviceSession session, string entityName)
        {
            return SyncStore.Records(session, Contacts).Values.Cast<Dictionary<string, object>>().Where(r => entityName.Equals(r[SyncStore.EntityName])).ToList();
        }

        [Fact]
        public void QueryContactsReadsContactsTheirEntriesAndGroups()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00001"))
            {
                SeedAnnaAndCarl(session);
                var reader = ContactReader(session);

                var contacts = reader.QueryContacts().OrderBy(c => c.Key).ToList();

                Assert.Equal(new[] { "Anna", "Carl" }, contacts.Select(c => c.FirstName));
                Assert.Equal("Acme", contacts[0].CompanyName);
                Assert.Equal(Birthday, contacts[0].Birthday.Value.ToUniversalTime());
                var phone = contacts[0].PhoneNumberList.Single();
                Assert.Equal("555-0101", phone.Value);
                Assert.Equal(ContactInfoCategoryEnum.Contact_PhoneNumber, phone.ContactCategory);
                Assert.Equal("1", phone.ContactKey);
                Assert.Equal("anna@acme.example", contacts[0].EmailAddressList.Single().Value);
                Assert.Equal("Springfield", contacts[1].AddressLit.Single().City);
                Assert.Equal("Friends", reader.GroupList.Single().GroupName);
                Assert.Equal(new List<object> { "1", "4" }, reader.GroupList.Single().members);
            }
        }

        [Fact]
        public void InsertContactsStoresTheContactWithItsEntriesUnderTheDevicesKey()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00002"))
            {
                SeedAnnaAndCarl(session);
                var reader = ContactReader(session);
                var names = new List<string>();
                reader.AddContactEvent += names.Add;
                var dora = new LormeMex.Parsers.Information.ContactEntity { FirstName = "Dora", CID = "pc-7" };
                dora.PhoneNumberList.Add(new ContactKeyValueEntity(PhoneEntity) { Type = "mobile", Value = "555-0202" });

                var added = reader.InsertContacts(new List<LormeMex.Parsers.Information.ContactEntity> { dora }).Single();

                Assert.Equal(new[] { "Dora" }, names);
                Assert.Equal("pc-7", added.CID);
                Assert.Equal("Dora", SyncStore.Record(session, Contacts, added.Key)["first name"]);
                var phone = SyncStore.Record(session, Contacts, added.PhoneNumberList.Single().Key);
                Assert.Equal("555-0202", phone["value"]);
                Assert.Equal(new List<object> { added.Key }, phone["contact"]);
            }
        }

        [Fact]
        public void ModifyContactsReplacesTheEntriesAndRefusesAnUnknownKey()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00003"))
            {
                SeedAnnaAndCarl(session);
                var reader = ContactReader(session);
                var anna = new LormeMex.Parsers.Information.ContactEntity { Key = "1", FirstName = "Anna", LastName = "Lind" };
                anna.PhoneNumberList.Add(new ContactKeyValueEntity(PhoneEntity) { Key = "2", Type = "mobile", Value = "555-0999" });

                Assert.True(reader.ModifyContacts(new List<LormeMex.Parsers.Information.ContactEntity> { anna }));
                Assert.False(reader.ModifyContacts(new List<LormeMex.Parsers.Information.ContactEntity> { new LormeMex.Parsers.Information.ContactEntity { Key = "42", FirstName = "Nobody" } }));

                var record = SyncStore.Record(session, Contacts, "1");
                Assert.Equal("Lind", record["last name"]);
                Assert.False(record.ContainsKey("company name"));
                var entries = SyncStore.Records(session, Contacts).Values.Cast<Dictionary<string, object>>()
                    .Where(r => r.ContainsKey("contact") && new List<object> { "1" }.SequenceEqual((List<object>)r["contact"])).ToList();
                Assert.Equal("555-0999", entries.Single()["value"]);
                Assert.Equal(2, OfEntity(session, ContactEntity).Count);
            }
        }

        [Fact]
        public void DeleteContactsRemovesTheirEntriesAndGroupMemberships()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00004"))
            {
                SeedAnnaAndCarl(session);
                var reader = ContactReader(session);

                Assert.True(reader.DeleteContacts(new List<LormeMex.Parsers.Information.ContactEntity> { new LormeMex.Parsers.Information.ContactEntity { Key = "1" } }));

                Assert.Equal(new[] { "4", "5", "6" }, SyncStore.Records(session, Contacts).Keys.OrderBy(k => k));
                Assert.Equal(new List<object> { "4" }, SyncStore.Record(session, Contacts, "5")["members"]);
            }
        }

        [Fact]
        public void InsertGroupStoresTheGroupUnderTheDevicesKey()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00005"))
            {
                SeedAnnaAndCarl(session);
                var work = new GroupInfo { GroupName = "Work" };
                work.members.Add("1");

                var added = ContactReader(session).InsertGroup(new List<GroupInfo> { work }).Single();

                Assert.Equal("7", added.GroupId);
                var record = SyncStore.Record(session, Contacts, "7");
                Assert.Equal("Work", record["name"]);
                Assert.Equal(new List<object> { "1" }, record["members"]);
            }
        }

        [Fact]
        public void UpdateGroupRenamesTheGroupAndSetsItsMembers()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00006"))
            {
                SeedAnnaAndCarl(session);
                var friends = new GroupInfo { GroupId = "5", GroupName = "Best friends" };
                friends.members.Add("4");

                Assert.True(ContactReader(session).UpdateGroup(new List<GroupInfo> { friends }));

                var record = SyncStore.Record(session, Contacts, "5");
                Assert.Equal("Best friends", record["name"]);
                Assert.Equal(new List<object> { "4" }, record["members"]);
            }
        }

        [Fact]
        public void DeleteGroupKeepsItsMembers()
        {
            using (var session = new DeviceSession(_service, "00008030-CONTACT00007"))
            {
                SeedAnnaAndCarl(session);

                Assert.True(ContactReader(session).DeleteGroup(new List<GroupInfo> { new GroupInfo { GroupId = "5" } }));

                Assert.Empty(OfEntity(session, GroupEntity));
                Assert.Equal(2, OfEntity(session, ContactEntity).Count);
            }
        }
    }
}
