using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex.Parsers.Information;
using LormeMex.Parsers.Information.Backup;
using LormeMex.Parsers.Information.Factory;
using Xunit;

namespace MacIosService.Tests
{
    public class BackupReaderTests
    {
        private static string Database(string domain, string path, string sql)
        {
            var backup = new TestBackup();
            backup.AddDatabase(domain, path, sql);
            return backup.PathOf(domain, path);
        }

        [Fact]
        public void BackupContactReadsPeopleWithLabelledValuesAddressesAndPhotos()
        {
            var backup = new TestBackup();
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", TestBackup.AddressBookSchema +
                "insert into ABMultiValueLabel(value) values('_$!<Home>!$_');" +
                "insert into ABMultiValueLabel(value) values('_$!<Mobile>!$_');" +
                "insert into ABMultiValueEntryKey(value) values('Country');" +
                "insert into ABMultiValueEntryKey(value) values('Street');" +
                "insert into ABMultiValueEntryKey(value) values('ZIP');" +
                "insert into ABMultiValueEntryKey(value) values('City');" +
                "insert into ABPerson(First, Last, Organization) values('Ada', 'Lovelace', 'Analytical Engines');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value) values(1, 1, 3, 0, 2, '+44 20 1234');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value) values(2, 1, 5, 1, 1, null);" +
                "insert into ABMultiValueEntry(parent_id, key, value) values(2, 2, '12 St James''s Square');" +
                "insert into ABMultiValueEntry(parent_id, key, value) values(2, 4, 'London');");
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb", TestBackup.AddressBookImagesSchema +
                "insert into ABFullSizeImage(record_id, crop_x, crop_y, crop_width, data) values(1, 0, 0, 10, x'FFD8FFE0');");

            var reader = (Backup_Contact)InformationFactory.CreateBackupContact();
            reader.databasePath = backup.PathOf("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
            reader.ImageDataPath = backup.PathOf("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb");
            ContactEntity ada = reader.QueryContacts().Single();

            Assert.Equal("Ada", ada.FirstName);
            Assert.Equal("Analytical Engines", ada.CompanyName);
            Assert.Equal("Mobile +44 20 1234", ada.PhoneNumberList.Select(p => p.Type + " " + p.Value).Single());
            var address = ada.AddressLit.Single();
            Assert.Equal(new[] { "Home", "12 St James's Square", "London" }, new[] { address.Type, address.Street, address.City });
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, ada.Image);
        }

        [Fact]
        public void BackupNoteReadsNotesWithTheirBodies()
        {
            string db = Database("HomeDomain", "Library/Notes/notes.sqlite",
                "CREATE TABLE ZNOTE (Z_PK INTEGER PRIMARY KEY, ZAUTHOR VARCHAR, ZTITLE VARCHAR, ZCREATIONDATE TIMESTAMP, ZMODIFICATIONDATE TIMESTAMP);" +
                "CREATE TABLE ZNOTEBODY (Z_PK INTEGER PRIMARY KEY, ZOWNER INTEGER, ZCONTENT VARCHAR);" +
                "insert into ZNOTE values(1, 'me', 'Shopping', 400000000, 400000500);" +
                "insert into ZNOTEBODY values(1, 1, 'milk, bread');");

            var reader = (Backup_Note)InformationFactory.CreateBackupNote();
            reader.databasePath = db;
            var note = reader.QueryNotes().Single();

            Assert.Equal(new[] { "me", "Shopping", "milk, bread" }, new[] { note.Author, note.Subject, note.Content });
            Assert.Equal(400000000, note.CreatedDate);
            Assert.Equal(400000500, note.ModifiedDate);
        }

        [Fact]
        public void BackupCallHistoryReadsCallsAndNamesThemFromTheAddressBook()
        {
            string calls = Database("WirelessDomain", "Library/CallHistory/call_history.db",
                "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER);" +
                "insert into call(address, date, duration, flags, id) values('+15550001', 1400000000, 65, 5, 1);" +
                "insert into call(address, date, duration, flags, id) values('+15550777', 1400000100, 0, 4, -1);");
            string contacts = Database("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb",
                "CREATE TABLE ABPersonFullTextSearch_content (docid INTEGER PRIMARY KEY, c0First TEXT, c1Last TEXT, c2Middle TEXT, c15Phone TEXT);" +
                "insert into ABPersonFullTextSearch_content values(1, 'Ada', 'Lovelace', null, '+15550001 15550001');");

            var reader = (Backup_CallHistory)InformationFactory.CreateBackupCallHistory();
            reader.databasePath = calls;
            reader.contactDataPath = contacts;
            var list = reader.QueryCallHistory("7");

            Assert.Equal(new[] { "Ada Lovelace +15550001 65", "+15550777 +15550777 0" }, list.Select(c => c.Name + " " + c.Address + " " + c.Duration));
            Assert.Equal(1400000000, list[0].Date);
        }

        [Fact]
        public void BackupCalendarReadsEventsAndRemindersWithTheirPlaces()
        {
            string db = Database("HomeDomain", "Library/Calendar/Calendar.sqlitedb",
                "CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, description TEXT, start_date REAL, end_date REAL, completion_date REAL, all_day INTEGER, url TEXT, entity_type INTEGER, location_id INTEGER);" +
                "CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT);" +
                "insert into Location(title) values('Office');" +
                "insert into CalendarItem(summary, start_date, end_date, all_day, entity_type, location_id) values('Standup', 400000000, 400001024, 0, 2, 1);" +
                "insert into CalendarItem(summary, start_date, end_date, all_day, entity_type, location_id) values('Holiday', 400086400, 400172800, 1, 2, null);" +
                "insert into CalendarItem(summary, all_day, entity_type) values('Call mum', 0, 3);");

            var reader = (Backup_Calendar)InformationFactory.CreateBackupCalendar();
            reader.databasePath = db;
            reader.iosVersion = "7.1";
            var events = reader.QueryCalendar();

            Assert.Equal(new[] { "Standup Office False False", "Holiday  True False", "Call mum  False True" },
                events.Select(e => e.Summary + " " + e.Location + " " + e.AllDay + " " + e.IsReminder));
            Assert.Equal(400001024, events[0].EndTime);
        }

        [Fact]
        public void BackupBookmarkReadsTheVisibleBookmarksAndFolders()
        {
            string db = Database("HomeDomain", "Library/Safari/Bookmarks.db",
                "CREATE TABLE bookmarks (id INTEGER PRIMARY KEY AUTOINCREMENT, special_id INTEGER, parent INTEGER, type INTEGER, title TEXT, url TEXT, num_children INTEGER, hidden INTEGER, order_index INTEGER);" +
                "insert into bookmarks(parent, type, title, url, num_children, hidden, order_index) values(0, 1, 'Root', null, 1, 1, 0);" +
                "insert into bookmarks(parent, type, title, url, num_children, hidden, order_index) values(0, 1, 'Work', null, 1, 0, 1);" +
                "insert into bookmarks(parent, type, title, url, num_children, hidden, order_index) values(2, 0, 'Docs', 'https://example.org/docs', 0, 0, 0);");

            var reader = (Backup_Bookmark)InformationFactory.CreateBackupBookmark();
            reader.databasePath = db;
            var bookmarks = reader.QueryBookmarks();

            Assert.Equal(new[] { "2 0 Work True ", "3 2 Docs False https://example.org/docs" },
                bookmarks.Select(b => b.ID + " " + b.Parent + " " + b.Name + " " + b.IsFolder + " " + b.Url));
        }

        [Fact]
        public void BackupSafariHistoryReadsTheDatabaseAndTheOlderHistoryPlist()
        {
            string db = Database("HomeDomain", "Library/Safari/History.db",
                "CREATE TABLE history_items (id INTEGER PRIMARY KEY AUTOINCREMENT, url TEXT, visit_count INTEGER);" +
                "CREATE TABLE history_visits (id INTEGER PRIMARY KEY AUTOINCREMENT, history_item INTEGER, visit_time REAL, title TEXT);" +
                "insert into history_items(url, visit_count) values('https://example.org/', 3);" +
                "insert into history_visits(history_item, visit_time, title) values(1, 400000000.5, 'Example');");
            var backup = new TestBackup();
            string plist = Path.Combine(backup.Folder, "History.plist");
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "WebHistoryDates", new List<object> {
                new Dictionary<string, object> { { "", "https://example.com/" }, { "title", "Old" }, { "visitCount", 2 }, { "lastVisitedDate", "300000000.0" } } } } }, plist);

            var reader = (Backup_SafariHistory)InformationFactory.CreateBackupSafariHistory();
            reader.databasePath = db;
            var fromDb = reader.QuerySafariHistory(true).Single();
            reader.databasePath = plist;
            var fromPlist = reader.QuerySafariHistory(false).Single();

            Assert.Equal("https://example.org/ Example 3 400000000.5", fromDb.Url + " " + fromDb.Title + " " + fromDb.VisitCount + " " + fromDb.LastVisitDate);
            Assert.Equal("https://example.com/ Old 2 300000000", fromPlist.Url + " " + fromPlist.Title + " " + fromPlist.VisitCount + " " + fromPlist.LastVisitDate);
        }

        [Fact]
        public void BackupVoiceMailReadsMessagesWithTheirAudioFileNames()
        {
            string db = Database("HomeDomain", "Library/Voicemail/voicemail.db", TestBackup.VoicemailSchema +
                "insert into voicemail(remote_uid, date, sender, callback_num, duration, flags) values(11, 400000000, '+15550001', '5550001', 12, 2);");

            var mail = new Backup_VoiceMail { databasePath = db }.QueryVoicemail().Single();

            Assert.Equal("+15550001 11 11.amr 5550001 12", mail.Sender + " " + mail.RemoteUid + " " + mail.FileName + " " + mail.CallbackNum + " " + mail.Duration);
        }

        private static TestBackup VoicemailBackup(bool withDatabaseFile)
        {
            var backup = new TestBackup();
            backup.AddDirectory("HomeDomain", "");
            backup.AddDatabase("HomeDomain", "Library/Voicemail/voicemail.db", TestBackup.VoicemailSchema +
                "insert into voicemail(remote_uid, date, sender, duration) values(11, 400000000, '+15550001', 12);" +
                "insert into voicemail(remote_uid, date, sender, duration) values(1, 400000100, '+15550002', 30);");
            backup.AddFile("HomeDomain", "Library/Voicemail/11.amr", new byte[] { 0x23, 0x21, 0x41, 0x4D, 0x52 });
            backup.WriteManifest();
            if (!withDatabaseFile)
            {
                File.Delete(backup.PathOf("HomeDomain", "Library/Voicemail/voicemail.db"));
            }
            return backup;
        }

        [Fact]
        public void VoiceMailManagerReadsABackupAndFindsEachMessagesAudio()
        {
            var backup = VoicemailBackup(true);

            var manager = (VoiceMailManager)InformationFactory.CreateVoiceMail();
            manager.BackupDevicePath = backup.Folder;
            var mails = manager.GetVoicemail(1);

            // Voicemail 1 has no audio: 11.amr is 11's.
            Assert.Equal(new[] { "+15550001 11 5", "+15550002 1 0" }, mails.Select(m => m.Sender + " " + m.RemoteUid + " " + m.FileSize));
            Assert.Equal(backup.PathOf("HomeDomain", "Library/Voicemail/11.amr"), mails[0].FilePath);
            Assert.Equal("", mails[1].FilePath);
        }

        [Fact]
        public void VoiceMailManagerGivesNothingWhenTheBackupLacksTheDatabaseFile()
        {
            var manager = new VoiceMailManager { BackupDevicePath = VoicemailBackup(true).Folder };
            Assert.Equal(2, manager.GetVoicemail(1).Count);

            // The same manager on a backup without it: the first backup's messages are not given again.
            manager.BackupDevicePath = VoicemailBackup(false).Folder;
            Assert.Null(manager.GetVoicemail(1));
        }
    }
}
