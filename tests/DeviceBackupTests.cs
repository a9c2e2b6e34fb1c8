using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex;
using LormeMex.CPod;
using LormeMex.Util;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class DeviceBackupTests
    {
        private readonly ServiceFixture _service;

        public DeviceBackupTests(ServiceFixture service)
        {
            _service = service;
        }

        private static string ITunesFolder(DeviceSession session)
        {
            string folder = Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "iTunes");
            Directory.CreateDirectory(Path.Combine(folder, "iTunes Library.itlp"));
            return folder;
        }

        [Fact]
        public void DBFileBackUpBacksUpListsAndRestoresTheMediaDatabases()
        {
            using (var session = new DeviceSession(_service, "00008030-DBBACKUP0001"))
            {
                string itunes = ITunesFolder(session);
                File.WriteAllText(Path.Combine(itunes, "MediaLibrary.sqlitedb"), "library v1");
                File.WriteAllText(Path.Combine(itunes, "iTunesCDB"), "cdb v1");
                File.WriteAllText(Path.Combine(itunes, "ArtworkDB"), "");
                File.WriteAllText(Path.Combine(itunes, "iTunes Library.itlp", "Library.itdb"), "itdb v1");
                IPod ipod = session.Pod;

                DBFileBackUp.getInstence().BackupDBFile(ipod);

                string name = DateTime.Now.ToString("yyyy-MM-dd") + "-original";
                Assert.Equal(new[] { name }, DBFileBackUp.getInstence().GetAllBackupFolderName(ipod).Select(f => f.FileName));
                string copy = Path.Combine(itunes, "Backup", name, "iTunes_Control", "iTunes");
                Assert.Equal("library v1", File.ReadAllText(Path.Combine(copy, "MediaLibrary.sqlitedb")));
                Assert.Equal("itdb v1", File.ReadAllText(Path.Combine(copy, "iTunes Library.itlp", "Library.itdb")));
                Assert.False(File.Exists(Path.Combine(copy, "ArtworkDB")));

                File.WriteAllText(Path.Combine(itunes, "MediaLibrary.sqlitedb"), "library v2 broken");
                File.WriteAllText(Path.Combine(itunes, "iTunes Library.itlp", "Library.itdb"), "itdb v2 broken");
                Assert.True(DBFileBackUp.getInstence().RestoreBackupFile(ipod, DBFileBackUp.getInstence().GetAllBackupFolderName(ipod).Single()));

                Assert.Equal("library v1", File.ReadAllText(Path.Combine(itunes, "MediaLibrary.sqlitedb")));
                Assert.Equal("itdb v1", File.ReadAllText(Path.Combine(itunes, "iTunes Library.itlp", "Library.itdb")));
            }
        }

        [Fact]
        public void DBFileBackUpKeepsOnlyTheThreeNewestDatedBackups()
        {
            using (var session = new DeviceSession(_service, "00008030-DBBACKUP0002"))
            {
                string itunes = ITunesFolder(session);
                File.WriteAllText(Path.Combine(itunes, "iTunesCDB"), "cdb");
                foreach (string day in new[] { "2020-01-01-original", "2021-03-01", "2021-02-01", "2021-01-01", "2020-12-01" })
                {
                    Directory.CreateDirectory(Path.Combine(itunes, "Backup", day));
                }

                DBFileBackUp.getInstence().BackupDBFile(session.Pod);

                Assert.Equal(new[] { "2020-01-01-original", "2021-02-01", "2021-03-01", DateTime.Now.ToString("yyyy-MM-dd") },
                    Directory.GetDirectories(Path.Combine(itunes, "Backup")).Select(Path.GetFileName).OrderBy(x => x));
            }
        }

        [Fact]
        public void ExtractDeviceDBFilesCopiesTheDatabasesOrNotesThatTheMediaLibraryIsMissing()
        {
            using (var session = new DeviceSession(_service, "00008030-EXTRACTDB001"))
            {
                string itunes = ITunesFolder(session);
                File.WriteAllText(Path.Combine(itunes, "MediaLibrary.sqlitedb"), "library");
                File.WriteAllText(Path.Combine(itunes, "MediaLibrary.sqlitedb-wal"), "wal");
                IPod ipod = session.Pod;

                new ExtractDeviceDBFiles(ipod, ExtractType.MediaLibrary).StartExtract();

                Assert.True(ExtractDeviceDBFiles.IsDeviceMediaLibraryExist[ipod.DeviceInfo.SerialNumber]);
                Assert.Equal("library", File.ReadAllText(ipod.MediaDBPath));
                Assert.Equal("wal", File.ReadAllText(ipod.MediaDBPath + "-wal"));

                MediaDevice.WriteDeviceFile(session, "/Books/Sync/Database/OutstandingAssets_4.sqlite", new byte[] { 4 });
                var books = new ExtractDeviceDBFiles(ipod, ExtractType.Books);
                books.StartExtract();
                Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(books.NativeDbPath));

                File.Delete(Path.Combine(itunes, "MediaLibrary.sqlitedb"));
                ipod.MediaDBPath = null;
                new ExtractDeviceDBFiles(ipod, ExtractType.MediaLibrary).StartExtract();

                Assert.False(ExtractDeviceDBFiles.IsDeviceMediaLibraryExist[ipod.DeviceInfo.SerialNumber]);
                Assert.Null(ipod.MediaDBPath);
            }
        }

        [Fact]
        public void BackUpServiceNewInfoPlistMakesTheBackupThisDevices()
        {
            using (var session = new DeviceSession(_service, "00008030-INFOPLIST001", "Backup Phone"))
            {
                var backup = new TestBackup();
                var apps = new Dictionary<string, object> { { "com.example.app", new Dictionary<string, object> { { "ApplicationSINF", new byte[] { 1, 2 } } } } };
                PListReadWrite.writeXml(new Dictionary<string, object> { { "Device Name", "Old Phone" }, { "Target Identifier", "OLD" }, { "Applications", apps } },
                    Path.Combine(backup.Folder, "Info.plist"));

                var reply = session.Call("BackUpService", new Dictionary<string, object> { { "Command", "NewInfoPlist" }, { "BackupPath", backup.Folder } }).Last();

                Assert.Equal("ok", reply["state"]);
                var info = (Dictionary<string, object>)PListReadWrite.readPlist(Path.Combine(backup.Folder, "Info.plist"));
                Assert.Equal("Backup Phone", info["Device Name"]);
                Assert.Equal(session.Udid, info["Target Identifier"]);
                Assert.Equal("14.8", info["Product Version"]);
                Assert.Contains("com.example.app", ((Dictionary<string, object>)info["Applications"]).Keys);

                reply = session.Call("BackUpService", new Dictionary<string, object> { { "Command", "NewInfoPlist" }, { "BackupPath", Path.Combine(backup.Folder, "missing") } }).Last();
                Assert.Equal("fail", reply["state"]);
            }
        }

        [Fact]
        public void BackUpServiceRecoveryAppPutsAndRemovesTheRestoreApplicationsPlist()
        {
            using (var session = new DeviceSession(_service, "00008030-RECOVERY0001"))
            {
                var backup = new TestBackup();
                var apps = new Dictionary<string, object> { { "com.example.app", new Dictionary<string, object> { { "ApplicationSINF", new byte[] { 1, 2 } } } } };
                PListReadWrite.writeXml(new Dictionary<string, object> { { "Applications", apps } }, Path.Combine(backup.Folder, "Info.plist"));
                string onDevice = Path.Combine(session.DeviceFolder, "Media", "iTunesRestore", "RestoreApplications.plist");

                var reply = session.Call("BackUpService", new Dictionary<string, object> {
                    { "Command", "RecoveryApp" }, { "isRecoverApp", true }, { "BackupPath", backup.Folder }, { "Path", Path.Combine(backup.Folder, "restore") } }).Last();

                Assert.Equal("ok", reply["state"]);
                var restore = (Dictionary<string, object>)PListReadWrite.readPlist(onDevice);
                Assert.Equal(new byte[] { 1, 2 }, ((Dictionary<string, object>)restore["com.example.app"])["ApplicationSINF"]);

                reply = session.Call("BackUpService", new Dictionary<string, object> {
                    { "Command", "RecoveryApp" }, { "isRecoverApp", false }, { "BackupPath", backup.Folder }, { "Path", "" } }).Last();
                Assert.Equal("ok", reply["state"]);
                Assert.False(File.Exists(onDevice));

                // A copy to the device that fails answers fail.
                Directory.CreateDirectory(onDevice);
                reply = session.Call("BackUpService", new Dictionary<string, object> {
                    { "Command", "RecoveryApp" }, { "isRecoverApp", true }, { "BackupPath", backup.Folder }, { "Path", Path.Combine(backup.Folder, "restore") } }).Last();
                Assert.Equal("fail", reply["state"]);
            }
        }
    }
}
