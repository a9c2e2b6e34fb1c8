using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex;
using LormeMex.CPod;
using LormeMex.Parsers.Information;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// MessageManager: the messages of a plugged-in device read from the backup that DeviceBackUp makes through
    /// the device's backup service, from a backup already in the backup folder (with attachments), from a given
    /// backup's files; a backup the device refuses.
    /// </summary>
    [Collection("Service")]
    public class MessageManagerTests
    {
        /// <summary>The sms.db tables MessageManager reads on iOS 6 and later.</summary>
        private const string SmsSchema =
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, chat_identifier TEXT, service_name TEXT);" +
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT, service TEXT);" +
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, text TEXT, handle_id INTEGER, subject TEXT, date INTEGER, date_read INTEGER, is_delivered INTEGER, is_finished INTEGER, cache_has_attachments INTEGER, is_read INTEGER, is_sent INTEGER);" +
            "CREATE TABLE chat_message_join (chat_id INTEGER, message_id INTEGER);" +
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, created_date INTEGER, start_date INTEGER, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER, is_outgoing INTEGER);" +
            "CREATE TABLE message_attachment_join (message_id INTEGER, attachment_id INTEGER);";

        private const string FullTextSchema = "CREATE TABLE ABPersonFullTextSearch_content (docid INTEGER PRIMARY KEY, c0First TEXT, c1Last TEXT, c2Middle TEXT, c15Phone TEXT);";

        private readonly ServiceFixture _service;

        public MessageManagerTests(ServiceFixture service)
        {
            _service = service;
        }

        private static string DeviceFile(DeviceSession session, string path)
        {
            string file = Path.Combine(session.DeviceFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }

        [Fact]
        public void MessageManagerBacksUpTheDeviceAndReadsItsChatsWithContactNames()
        {
            using (var session = new DeviceSession(_service, "00008030-MSGBACKUP001"))
            {
                string backupRoot = ListenIphoneService.GetBackupFolderPath();
                try
                {
                    TestBackup.RunSql(DeviceFile(session, "Library/SMS/sms.db"), SmsSchema +
                        "insert into chat(guid, chat_identifier, service_name) values('SMS;-;+15550001', '+15550001', 'SMS'), ('SMS;-;+15550777', '+15550777', 'SMS');" +
                        "insert into message(text, handle_id, date, date_read, is_delivered, is_finished, cache_has_attachments, is_read, is_sent) values" +
                        "('Hi Ada', 1, 500, 510, 1, 1, 0, 1, 0), ('Hello back', 1, 600, 0, 1, 1, 0, 0, 1), ('Who is this?', 2, 700, 0, 1, 1, 0, 0, 0);" +
                        "insert into chat_message_join values(1, 1), (1, 2), (2, 3);");
                    TestBackup.RunSql(DeviceFile(session, "Library/AddressBook/AddressBook.sqlitedb"), FullTextSchema +
                        "insert into ABPersonFullTextSearch_content values(4, 'Ada', 'Lovelace', null, '+15550001 15550001');");
                    TestBackup.RunSql(DeviceFile(session, "Library/AddressBook/AddressBookImages.sqlitedb"), TestBackup.AddressBookImagesSchema +
                        "insert into ABThumbnailImage(record_id, format, data) values(4, 0, x'FFD8FF01');");
                    var manager = new MessageManager(session.Pod, backupRoot);
                    var completed = new List<bool>();
                    var progress = new List<string>();
                    manager.BackupCompleteEvent += ok => completed.Add(ok);
                    manager.ExtractMessageDataEvent += (id, parms) => progress.Add(id);

                    manager.BackupDeviceData();
                    Assert.Equal(new[] { true }, completed);
                    Assert.Contains("Message_id_3", progress);

                    Assert.Equal(0, manager.GetDeviceMessageInfo(false));
                    var chats = manager.SMSContactList;
                    Assert.Equal(new[] { "+15550777", "Ada Lovelace" }, chats.Select(c => c.ContactName));
                    Assert.Equal(new[] { "Hello back", "Hi Ada" }, chats[1].MsgModelList.Select(m => m.MsgText));
                    Assert.Equal(new[] { true, false }, chats[1].MsgModelList.Select(m => m.IsSent));
                    Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0x01 }, chats[1].ImageBytes);
                }
                finally
                {
                    string backup = Path.Combine(backupRoot, session.Udid);
                    if (Directory.Exists(backup))
                    {
                        Directory.Delete(backup, true);
                    }
                }
            }
        }

        [Fact]
        public void MessageManagerReadsAttachmentsFromTheBackupInTheBackupFolder()
        {
            using (var session = new DeviceSession(_service, "00008030-MSGATTACH001"))
            {
                const string attachmentPath = "Library/SMS/Attachments/ab/11/AT-1234-ABCD/photo.jpg";
                var backup = new TestBackup();
                backup.AddDatabase("HomeDomain", "Library/SMS/sms.db", SmsSchema +
                    "insert into chat(guid, chat_identifier, service_name) values('iMessage;-;ada@example.com', 'ada@example.com', 'iMessage');" +
                    "insert into message(text, handle_id, date, date_read, is_delivered, is_finished, cache_has_attachments, is_read, is_sent) values('￼', 1, 900, 0, 1, 1, 1, 0, 1);" +
                    "insert into chat_message_join values(1, 1);" +
                    "insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) values" +
                    "('AT-1234-ABCD', 900, 0, '~/" + attachmentPath + "', 'public.jpeg', 'image/jpeg', 5, 1);" +
                    "insert into message_attachment_join values(1, 1);");
                backup.AddFile("MediaDomain", attachmentPath, new byte[] { 1, 2, 3, 4, 5 });
                backup.WriteManifest();
                PListReadWrite.writeXml(new Dictionary<string, object> { { "Date", DateTime.Now }, { "IsEncrypted", false },
                    { "Lockdown", new Dictionary<string, object> { { "ProductVersion", "14.8" } } } }, Path.Combine(backup.Folder, "Manifest.plist"));
                string backupRoot = Path.Combine(Path.GetTempPath(), "maciosservice-backups-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(backupRoot);
                Directory.Move(backup.Folder, Path.Combine(backupRoot, session.Udid));
                var manager = new MessageManager(session.Pod, backupRoot);
                manager.ExtractMessageDataEvent += (id, parms) => { };

                Assert.Equal(0, manager.GetDeviceMessageInfo(false));
                var message = manager.SMSContactList.Single().MsgModelList.Single();
                Assert.False(message.IsTextMedia);
                var attachment = message.AttachmentList.Single();
                Assert.Equal(AttachmentType.Image, attachment.AttachmentType);
                Assert.False(attachment.IsFile);
                var detail = attachment.AttachDetailList.Single();
                Assert.Equal(new object[] { "photo.jpg", true, 5L, TestBackup.Key("MediaDomain", attachmentPath) },
                    new object[] { detail.FileName, detail.IsImageFile, detail.FileSize, detail.BackFileName });
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(detail.AttachFilePath));
            }
        }

        [Fact]
        public void MessageManagerReadsTheGivenFilesOfAnIos5BackupWithContactNamesAndPhotos()
        {
            var backup = new TestBackup();
            string sms = backup.AddDatabase("HomeDomain", "Library/SMS/sms.db",
                "CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT);" +
                "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, text TEXT, subject TEXT, date INTEGER, flags INTEGER, group_id INTEGER, madrid_attachmentInfo BLOB, madrid_date_read INTEGER, madrid_date_delivered INTEGER);" +
                "insert into group_member(group_id, address) values(1, '+15550001'), (2, '+15550777');" +
                "insert into message(text, date, flags, group_id, madrid_date_read, madrid_date_delivered) values" +
                "('Hi Ada', 1300000000, 2, 1, 0, 0), ('See you', 1300000600, 3, 2, 0, 0);");
            string contacts = backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", TestBackup.AddressBookSchema +
                "insert into ABPerson(First, Last) values('Ada', 'Lovelace');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value) values(1, 1, 3, 0, 1, '+15550001');");
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb", TestBackup.AddressBookImagesSchema +
                "insert into ABThumbnailImage(record_id, format, data) values(1, 0, x'89504E47');");
            backup.WriteManifest();
            PListReadWrite.writeXml(new Dictionary<string, object> { { "Lockdown", new Dictionary<string, object> { { "ProductVersion", "5.1.1" } } } },
                Path.Combine(backup.Folder, "Manifest.plist"));
            var manager = new MessageManager(backup.PathOf("HomeDomain", "Library/SMS/sms.db"), backup.PathOf("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb"), backup.Folder);
            manager.ExtractMessageDataEvent += (id, parms) => { };

            Assert.Equal(0, manager.GetDeviceMessageInfo(false));
            var chats = manager.SMSContactList;
            Assert.Equal(new[] { "+15550777", "Ada Lovelace" }, chats.Select(c => c.ContactName));
            Assert.Equal(new object[] { "See you", true, false }, new object[] { chats[0].MsgModelList.Single().MsgText, chats[0].MsgModelList.Single().IsSent, chats[0].MsgModelList.Single().IsRead });
            Assert.True(chats[1].MsgModelList.Single().IsRead);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, chats[1].ImageBytes);
        }

        [Fact]
        public void MessageManagerReportsABackupTheLockedDeviceRefuses()
        {
            using (var session = new DeviceSession(_service, "00008030-MSGLOCKED001"))
            {
                TestBackup.RunSql(DeviceFile(session, "Library/SMS/sms.db"), SmsSchema);
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "PasscodeLocked", true);
                var manager = new MessageManager(session.Pod, ListenIphoneService.GetBackupFolderPath());
                var completed = new List<bool>();
                var errors = new List<object[]>();
                manager.BackupCompleteEvent += ok => completed.Add(ok);
                manager.ExtractMessageDataEvent += (id, parms) =>
                {
                    if (id == "Message_id_2")
                    {
                        errors.Add(parms);
                    }
                };

                manager.BackupDeviceData();

                Assert.Equal(new[] { false }, completed);
                Assert.Equal(new object[] { 208L, "The device is locked with a passcode." }, errors.Single());
                Assert.False(Directory.Exists(Path.Combine(ListenIphoneService.GetBackupFolderPath(), session.Udid)));
            }
        }
    }
}
