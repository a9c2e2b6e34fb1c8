using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class FileServiceTests
    {
        private readonly ServiceFixture _service;

        public FileServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private static List<object> Titles(Dictionary<string, object> reply)
        {
            return ((List<object>)reply["FlieList"]).Select(x => ((Dictionary<string, object>)x)["Title"]).ToList();
        }

        [Fact]
        public void FileSystemServiceUploadsListsExportsRenamesAndDeletes()
        {
            using (var session = new DeviceSession(_service, "00008030-FILES00000001"))
            {
                string pc = ServiceFixture.NewPcFolder();
                File.WriteAllText(Path.Combine(pc, "note.txt"), "hello phone");
                Directory.CreateDirectory(Path.Combine(pc, "album"));
                File.WriteAllBytes(Path.Combine(pc, "album", "a.bin"), new byte[700 * 1024]);

                var upload = session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "CopyFilesToIPhone" }, { "CurrentPath", "/general_storage" },
                    { "PathList", new List<object> { Path.Combine(pc, "note.txt"), Path.Combine(pc, "album"), Path.Combine(pc, "note.txt") } } });
                Assert.Equal("FileSize", upload[0]["state"]);
                Assert.Equal((long)(11 + 700 * 1024 + 11), upload[0]["FileSize"]);
                Assert.Equal(4, upload.Count(r => "FileCopy".Equals(r["state"])));
                Assert.Equal(new List<object> { "/general_storage/note.txt", "/general_storage/album", "/general_storage/note (1).txt" },
                    (List<object>)upload.Last()["OkPath"]);
                Assert.Equal("hello phone", File.ReadAllText(Path.Combine(session.DeviceFolder, "Media", "general_storage", "note (1).txt")));

                var list = session.Call("FileSystemService", new Dictionary<string, object> { { "Command", "GetUFilelist" } }).Last();
                Assert.Equal(new List<object> { "album", "note (1).txt", "note.txt" }, Titles(list).OrderBy(x => x).ToList());
                var note = ((List<object>)list["FlieList"]).Cast<Dictionary<string, object>>().First(x => "note.txt".Equals(x["Title"]));
                Assert.Equal("11", note["ItemSize"]);
                Assert.Equal(false, note["IsFolder"]);

                string export = ServiceFixture.NewPcFolder();
                var folderExport = session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "ExportFolder" }, { "destination", export },
                    { "File", new List<object> { "/general_storage/note.txt" } }, { "Folder", new List<object> { "/general_storage/album" } } });
                Assert.Equal((11 + 700 * 1024).ToString(), folderExport[0]["FileSize"]);
                Assert.Equal("ok", folderExport.Last()["state"]);
                Assert.Equal("hello phone", File.ReadAllText(Path.Combine(export, "note.txt")));
                Assert.Equal(700 * 1024, new FileInfo(Path.Combine(export, "album", "a.bin")).Length);

                var fileExport = session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "ExportFile" }, { "destination", export }, { "PathList", new List<object> { "/general_storage/note (1).txt" } } });
                Assert.Contains(fileExport, r => "FileNum".Equals(AgentClient.Get(r, "state")) && "/general_storage/note (1).txt".Equals(r["FileName"]));
                Assert.True(File.Exists(Path.Combine(export, "note (1).txt")));

                Assert.Equal("ok", session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "RenameFile" }, { "FilePath", "/general_storage/note.txt" }, { "NewPath", "/general_storage/renamed.txt" } }).Last()["state"]);
                Assert.Equal("off", session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "RenameFile" }, { "FilePath", "/general_storage/renamed.txt" }, { "NewPath", "/general_storage/album" } }).Last()["state"]);
                // A rename or a copy that fails on the device is answered err, not ok.
                Assert.Equal("err", session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "RenameFile" }, { "FilePath", "/general_storage/missing.txt" }, { "NewPath", "/general_storage/x.txt" } }).Last()["Command"]);
                Assert.Equal("err", session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "CopyFilesToIPhone" }, { "CurrentPath", "/general_storage/nofolder" },
                    { "PathList", new List<object> { Path.Combine(pc, "note.txt") } } }).Last()["Command"]);
                Assert.Equal("ok", session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "CreateFolder" }, { "FolderName", "/general_storage/new" } }).Last()["state"]);
                session.Call("FileSystemService", new Dictionary<string, object> {
                    { "Command", "DeleteFile" }, { "PathList", new List<object> { "/general_storage/album", "/general_storage/note (1).txt" } } });

                list = session.Call("FileSystemService", new Dictionary<string, object> { { "Command", "GetUFilelist" } }).Last();
                Assert.Equal(new List<object> { "new", "renamed.txt" }, Titles(list).OrderBy(x => x).ToList());
            }
        }

        [Fact]
        public void AllFileSystemServiceListsFromTheRootAndExports()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLFS0000001"))
            {
                Directory.CreateDirectory(Path.Combine(session.DeviceFolder, "Media", "DCIM", "100APPLE"));
                File.WriteAllText(Path.Combine(session.DeviceFolder, "Media", "DCIM", "100APPLE", "IMG_0001.JPG"), "jpeg");

                var list = session.Call("AllFileSystemService", new Dictionary<string, object> { { "Command", "GetUFilelist" } }).Last();
                Assert.Contains("DCIM", Titles(list));

                string export = ServiceFixture.NewPcFolder();
                var replies = session.Call("AllFileSystemService", new Dictionary<string, object> {
                    { "Command", "ExportFolder" }, { "destination", export }, { "File", new List<object>() }, { "Folder", new List<object> { "/DCIM" } } });
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal("jpeg", File.ReadAllText(Path.Combine(export, "DCIM", "100APPLE", "IMG_0001.JPG")));
            }
        }

        [Fact]
        public void AppDocumentsServiceWorksInsideTheAppsDocuments()
        {
            using (var session = new DeviceSession(_service, "00008030-APPDOC000001"))
            {
                string documents = Path.Combine(session.DeviceFolder, "Applications", "com.example.reader", "Documents");
                Directory.CreateDirectory(documents);
                File.WriteAllText(Path.Combine(documents, "book.pdf"), "pdf");
                string pc = ServiceFixture.NewPcFolder();
                File.WriteAllText(Path.Combine(pc, "upload.txt"), "up");

                var list = session.Call("AppDocumentsService", new Dictionary<string, object> {
                    { "Command", "GetFilelist" }, { "AppKey", "com.example.reader" } }).Last();
                Assert.Equal(new List<object> { "book.pdf" }, Titles(list));

                session.Call("AppDocumentsService", new Dictionary<string, object> {
                    { "Command", "CopyFilesToIPhone" }, { "AppKey", "com.example.reader" }, { "PathList", new List<object> { Path.Combine(pc, "upload.txt") } } });
                Assert.Equal("up", File.ReadAllText(Path.Combine(documents, "upload.txt")));

                var missing = session.Call("AppDocumentsService", new Dictionary<string, object> {
                    { "Command", "GetFilelist" }, { "AppKey", "com.example.missing" } }).Last();
                Assert.Empty((List<object>)missing["FlieList"]);
            }
        }

        [Fact]
        public void SetDeviceNameRenamesTheDevice()
        {
            using (var session = new DeviceSession(_service, "00008030-NAME00000001"))
            {
                Assert.Equal("ok", session.Call("DeviceConfigService", new Dictionary<string, object> {
                    { "Command", "SetDeviceName" }, { "Name", "Renamed Phone" } }).Last()["state"]);
                var lockdown = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(Path.Combine(session.DeviceFolder, "lockdown.plist"));
                Assert.Equal("Renamed Phone", lockdown["DeviceName"]);
                Assert.Equal("off", session.Call("DeviceConfigService", new Dictionary<string, object> {
                    { "Command", "SetDeviceName" }, { "Name", "" } }).Last()["state"]);
            }
        }
    }
}
