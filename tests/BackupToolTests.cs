using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BriviTec.Plist;
using GarbeVex;
using Mono.Data.Sqlite;
using VelraLixModel.Clone;
using Xunit;

namespace MacIosService.Tests
{
    public class BackupToolTests
    {
        private const string VoicemailPath = "Library/Voicemail/voicemail.db";
        private const string AddressBookPath = "Library/AddressBook/AddressBook.sqlitedb";
        private const string AddressBookImagesPath = "Library/AddressBook/AddressBookImages.sqlitedb";

        private static List<object[]> Rows(TestBackup backup, string path, string sql)
        {
            return TestBackup.Query(backup.PathOf("HomeDomain", path), sql);
        }

        private static void AssertManifestMatchesFile(TestBackup backup, string domain, string path)
        {
            string file = backup.PathOf(domain, path);
            var record = mbdb.ReadMBDB(Path.Combine(backup.Folder, "Manifest.mbdb")).Single(r => r.Domain == domain && r.Path == path);
            Assert.Equal(TestBackup.FileHash(file), record.DataHash);
            Assert.Equal(new FileInfo(file).Length, record.FileLength);
        }

        private static List<KeyValuePair<BackupDataBaseEnum, bool>> Clone(DBCloneTool tool, TestBackup source, TestBackup target)
        {
            var results = new List<KeyValuePair<BackupDataBaseEnum, bool>>();
            tool.CloneDataResultEvent += (db, ok) => results.Add(new KeyValuePair<BackupDataBaseEnum, bool>(db, ok));
            // The source is the newer system, so the selected databases go from source to target.
            tool.CopyDBWhileCloneData(new CloneBaseModel
            {
                SourceBackupPath = source.Folder, TargetBackupPath = target.Folder,
                SourceIOSVersion = "8.1", TargetIOSVersion = "7.1",
                SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.VoiceMail }
            });
            return results;
        }

        private static TestBackup TargetWithOneVoicemail()
        {
            var target = new TestBackup();
            target.AddDirectory("HomeDomain", "");
            target.AddFile("SystemPreferencesDomain", "SystemConfiguration/com.apple.mobilegestalt.plist",
                PListReadWrite.writeBinary(new Dictionary<string, object> { { "UserAssignedDeviceName", "Target Phone" } }));
            target.AddDatabase("HomeDomain", VoicemailPath, TestBackup.VoicemailSchema +
                "insert into voicemail(remote_uid, date, sender, callback_num, duration, flags) values(90, 300000000, '+15559999', '5559999', 5, 0);");
            target.WriteManifest();
            return target;
        }

        [Fact]
        public void CopyDBWhileCloneDataReplacesTheSelectedDatabaseAndRewritesTheTargetManifest()
        {
            var source = new TestBackup();
            source.AddDirectory("HomeDomain", "");
            source.AddDatabase("HomeDomain", VoicemailPath, TestBackup.VoicemailSchema +
                "insert into voicemail(remote_uid, date, sender, callback_num, duration, flags) values(11, 400000000, '+15550001', '5550001', 12, 2);" +
                "insert into voicemail(remote_uid, date, sender, callback_num, duration, flags) values(12, 400000100, '+15550002', '5550002', 30, 2);");
            source.WriteManifest();
            var target = TargetWithOneVoicemail();

            var tool = new DBCloneTool { sourceDeviceName = "Source Phone" };
            var results = Clone(tool, source, target);

            Assert.Equal(new[] { new KeyValuePair<BackupDataBaseEnum, bool>(BackupDataBaseEnum.VoiceMail, true) }, results);
            var rows = Rows(target, VoicemailPath, "select ROWID, remote_uid, sender from voicemail order by ROWID");
            Assert.Equal(new[] { "1 11 +15550001", "2 12 +15550002" }, rows.Select(r => string.Join(" ", r)));
            AssertManifestMatchesFile(target, "HomeDomain", VoicemailPath);
            // The target backup also takes the source device's name.
            var gestalt = (Dictionary<string, object>)PListReadWrite.readPlist(target.PathOf("SystemPreferencesDomain", "SystemConfiguration/com.apple.mobilegestalt.plist"));
            Assert.Equal("Source Phone", gestalt["UserAssignedDeviceName"]);
            AssertManifestMatchesFile(target, "SystemPreferencesDomain", "SystemConfiguration/com.apple.mobilegestalt.plist");
        }

        [Fact]
        public void CopyDBWhileCloneDataReportsFailureWhenTheSourceBackupLacksTheDatabase()
        {
            var source = new TestBackup();
            source.AddDirectory("HomeDomain", "");
            source.WriteManifest();
            var target = TargetWithOneVoicemail();

            var results = Clone(new DBCloneTool(), source, target);

            Assert.Equal(new[] { new KeyValuePair<BackupDataBaseEnum, bool>(BackupDataBaseEnum.VoiceMail, false) }, results);
        }

        [Fact]
        public void UpdateCameraRollBackupDataSwapsInTheOtherBackupsCameraRoll()
        {
            // The camera roll's record comes first in the manifest.
            var source = new TestBackup();
            source.AddDirectory("CameraRollDomain", "");
            string oldPhoto = source.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", new byte[] { 1, 1, 1 });
            source.WriteManifest();
            var target = new TestBackup();
            target.AddDirectory("CameraRollDomain", "");
            target.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0006.JPG", new byte[] { 6, 6 });
            target.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0005.JPG", new byte[] { 5 });
            target.WriteManifest();

            new DBCloneTool().UpdateCameraRollBackupData(source.Folder, target.Folder, (int)OturnDeviceEnum.DeviceRestoreToMoreThanFourFourDevice, true);

            var records = mbdb.ReadMBDB(Path.Combine(source.Folder, "Manifest.mbdb"));
            Assert.Equal(new[] { "CameraRollDomain-", "CameraRollDomain-Media/DCIM/100APPLE/IMG_0005.JPG", "CameraRollDomain-Media/DCIM/100APPLE/IMG_0006.JPG" },
                records.Select(r => r.Domain + "-" + r.Path));
            Assert.False(File.Exists(Path.Combine(source.Folder, oldPhoto)));
            Assert.Equal(new byte[] { 6, 6 }, File.ReadAllBytes(source.PathOf("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0006.JPG")));
        }

        private static void Run(string step, params object[] args)
        {
            typeof(DBCloneTool).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new DBCloneTool(), args);
        }

        [Fact]
        public void CalendarAlarmsAndItemsAreCopiedWithTheirDates()
        {
            const string alarm = "CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY, trigger_date REAL, trigger_interval INTEGER, type INTEGER, owner_id INTEGER, external_id TEXT, " +
                "external_mod_tag TEXT, external_id_tag TEXT, external_rep BLOB, UUID TEXT, proximity INTEGER, disabled INTEGER, location_id INTEGER, acknowledgedDate REAL, " +
                "default_alarm INTEGER, orig_alarm_id INTEGER);";
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            TestBackup.RunSql(source, alarm + "insert into Alarm (ROWID, trigger_date, location_id, acknowledgedDate) values (1, 100.5, 7, 200.5);");
            TestBackup.RunSql(target, alarm);
            // Version 6 CalendarItem tables have no participation_status_modified_date.
            string item = "CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY, " + string.Join(", ", ("summary location_id description start_date start_tz end_date all_day " +
                "calendar_id orig_item_id orig_date organizer_id self_attendee_id status invitation_status availability privacy_level url last_modified sequence_num " +
                "birthday_id modified_properties external_tracking_status external_id external_mod_tag unique_identifier external_schedule_id external_rep response_comment " +
                "hidden has_recurrences has_attendees UUID entity_type priority due_date due_tz due_all_day completion_date creation_date conference display_order " +
                "created_by_id modified_by_id shared_item_created_date shared_item_created_tz shared_item_modified_date shared_item_modified_tz " +
                "invitation_changed_properties default_alarm_removed phantom_master").Split(' ')) + ");";
            TestBackup.RunSql(source, item + "insert into CalendarItem (ROWID, summary, start_date) values (3, 'Standup', 400000000.5);");
            TestBackup.RunSql(target, item + "insert into CalendarItem (ROWID, summary) values (1, 'Old');");
            using (var sourceConn = new SqliteConnection("Data Source=" + source + ";Version=3;"))
            using (var targetConn = new SqliteConnection("Data Source=" + target + ";Version=3;"))
            {
                sourceConn.Open();
                targetConn.Open();
                Run("TransAlarmTable", new SqliteCommand(sourceConn), new SqliteCommand(targetConn), "8");
                Run("TransCalendarItemTable", new SqliteCommand(sourceConn), new SqliteCommand(targetConn), "6");
            }
            Assert.Equal("100.5 7 200.5", TestBackup.Query(target, "select trigger_date || ' ' || location_id || ' ' || acknowledgedDate from Alarm").Single()[0]);
            Assert.Equal("3 Standup 400000000.5", TestBackup.Query(target, "select ROWID || ' ' || summary || ' ' || start_date from CalendarItem").Single()[0]);
        }

        [Fact]
        public void MessageAttachmentsTheTargetLacksAreCopiedAndRecorded()
        {
            const string photo = "Library/SMS/Attachments/ab/photo.jpg";
            var source = new TestBackup();
            source.AddFile("MediaDomain", photo, new byte[] { 4, 2 });
            source.WriteManifest();
            var target = new TestBackup();
            target.AddDirectory("HomeDomain", "");
            target.WriteManifest();

            Run("TransferAttachmentFiles", new List<string> { "~/" + photo }, source.Folder, target.Folder);

            Assert.Equal(new byte[] { 4, 2 }, File.ReadAllBytes(target.PathOf("MediaDomain", photo)));
            AssertManifestMatchesFile(target, "MediaDomain", photo);
        }

        [Fact]
        public void MergeDBRecordsAddsTheSourceContactsWithTheirLabelsEntriesAndPhotos()
        {
            var source = new TestBackup();
            source.AddDirectory("HomeDomain", "");
            source.AddDatabase("HomeDomain", AddressBookPath, TestBackup.AddressBookSchema +
                "insert into ABMultiValueLabel(value) values('_$!<Home>!$_');" +
                "insert into ABMultiValueLabel(value) values('_$!<Mobile>!$_');" +
                "insert into ABMultiValueEntryKey(value) values('Street');" +
                "insert into ABMultiValueEntryKey(value) values('City');" +
                "insert into ABPerson(First, Last, guid) values('Ada', 'Lovelace', 'g-ada');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value, guid) values(7, 1, 3, 0, 2, '+44 20 1234', 'mv-1');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value, guid) values(8, 1, 5, 1, 1, null, 'mv-2');" +
                "insert into ABMultiValueEntry(parent_id, key, value) values(8, 1, '12 St James''s Square');" +
                "insert into ABMultiValueEntry(parent_id, key, value) values(8, 2, 'London');");
            source.AddDatabase("HomeDomain", AddressBookImagesPath, TestBackup.AddressBookImagesSchema +
                "insert into ABFullSizeImage(record_id, crop_x, crop_y, crop_width, data) values(1, 0, 0, 10, x'FFD8FFE0');");
            source.WriteManifest();
            var target = new TestBackup();
            target.AddDirectory("HomeDomain", "");
            target.AddDatabase("HomeDomain", AddressBookPath, TestBackup.AddressBookSchema +
                "insert into ABMultiValueLabel(value) values('_$!<Mobile>!$_');" +
                "insert into ABMultiValueEntryKey(value) values('City');" +
                "insert into ABPerson(First, Last, guid) values('Grace', 'Hopper', 'g-grace');" +
                "insert into ABMultiValue(UID, record_id, property, identifier, label, value, guid) values(1, 1, 3, 0, 1, '+1 555 0100', 'mv-3');");
            target.AddDatabase("HomeDomain", AddressBookImagesPath, TestBackup.AddressBookImagesSchema);
            target.WriteManifest();

            DBMergeTool.MergeDBRecords(new List<int>(), source.Folder, target.Folder, "7.1", "7.0", BackupDataBaseEnum.Contact);

            Assert.Equal(new[] { "1 Grace", "2 Ada" }, Rows(target, AddressBookPath, "select ROWID, First from ABPerson order by ROWID").Select(r => string.Join(" ", r)));
            Assert.Equal(new[] { "1 _$!<Mobile>!$_ +1 555 0100", "2 _$!<Home>!$_ ", "2 _$!<Mobile>!$_ +44 20 1234" },
                Rows(target, AddressBookPath, "select mv.record_id, l.value, mv.value from ABMultiValue mv join ABMultiValueLabel l on l.ROWID = mv.label")
                    .Select(r => string.Join(" ", r)).OrderBy(s => s));
            Assert.Equal(new[] { "City London", "Street 12 St James's Square" },
                Rows(target, AddressBookPath, "select k.value, e.value from ABMultiValueEntry e join ABMultiValueEntryKey k on k.ROWID = e.key join ABMultiValue mv on mv.UID = e.parent_id where mv.record_id = 2")
                    .Select(r => string.Join(" ", r)).OrderBy(s => s));
            Assert.Equal(new[] { "2" }, Rows(target, AddressBookImagesPath, "select record_id from ABFullSizeImage").Select(r => r[0].ToString()));
            AssertManifestMatchesFile(target, "HomeDomain", AddressBookPath);
            AssertManifestMatchesFile(target, "HomeDomain", AddressBookImagesPath);
        }
    }
}
