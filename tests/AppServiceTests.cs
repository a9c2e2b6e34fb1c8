using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class AppServiceTests
    {
        private readonly ServiceFixture _service;

        public AppServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>An .ipa on the PC: Payload/&lt;name&gt;.app with its Info.plist and icon.</summary>
        private static string MakeIpa(string folder, string identifier, string name)
        {
            string ipa = Path.Combine(folder, name + ".ipa");
            using (ZipArchive zip = ZipFile.Open(ipa, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("Payload/" + name + ".app/Info.plist").Open()))
                {
                    writer.Write(PListReadWrite.writeXml(new Dictionary<string, object> {
                        { "CFBundleIdentifier", identifier }, { "CFBundleDisplayName", name }, { "CFBundleShortVersionString", "1.2" },
                        { "UIFileSharingEnabled", true } }));
                }
                using (Stream icon = zip.CreateEntry("Payload/" + name + ".app/Icon.png").Open())
                {
                    icon.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, 0, 4);
                }
            }
            return ipa;
        }

        private static List<Dictionary<string, object>> Apps(DeviceSession session)
        {
            return ((List<object>)session.Call("AppService", new Dictionary<string, object> { { "Command", "GetApp" } }).Last()["Trackslist"])
                .Cast<Dictionary<string, object>>().ToList();
        }

        [Fact]
        public void AppServiceInstallsListsExportsShowsIconsAndUninstalls()
        {
            using (var session = new DeviceSession(_service, "00008030-APPS00000001"))
            {
                string pc = Path.Combine(Path.GetTempPath(), "maciosservice-apps-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(pc);
                string reader = MakeIpa(pc, "com.example.reader", "Reader");

                var add = session.Call("AppService", new Dictionary<string, object> { { "Command", "AddApps" }, { "path", new List<object> { reader } } });
                Assert.Equal("Reader", add[0]["fileName"]);
                Assert.Equal(new List<object> { reader }, (List<object>)add.Last()["Trackslist"]);
                Assert.False(File.Exists(Path.Combine(session.DeviceFolder, "Media", "PublicStaging", "Reader.ipa")));

                var app = Apps(session).Single();
                Assert.Equal("com.example.reader", app["AppKey"]);
                Assert.Equal("Reader", app["Title"]);
                Assert.Equal("1.2", app["AppVersion"]);
                Assert.Equal(true, app["UIFileSharingEnabled"]);
                long bundleSize = new DirectoryInfo(Path.Combine(session.DeviceFolder, "Applications", "com.example.reader", "Reader.app"))
                    .GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                Assert.Equal(bundleSize, ((Dictionary<string, object>)app["IPodTrackSize"])["ByteCount"]);

                File.WriteAllText(Path.Combine(session.DeviceFolder, "Applications", "com.example.reader", "Documents", "saved.txt"), "data");
                var export = session.Call("AppService", new Dictionary<string, object> {
                    { "Command", "ExportApp" }, { "destination", pc }, { "source", new List<object> { "com.example.reader" } } }).Last();
                string zip = Path.Combine(pc, "com.example.reader.zip");
                Assert.Equal(new List<object> { zip }, (List<object>)export["pathList"]);
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    Assert.Contains(archive.Entries, e => e.FullName == "Reader.app/Info.plist");
                    Assert.DoesNotContain(archive.Entries, e => e.FullName.StartsWith("Documents/"));
                }

                string icons = Path.Combine(pc, "icons");
                Directory.CreateDirectory(icons);
                var art = session.Call("AppService", new Dictionary<string, object> {
                    { "Command", "GetTracksArtwork" }, { "ArtworkPath", icons }, { "dbid", new List<object> { "com.example.reader" } } }).Last();
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(Path.Combine(icons, "com.example.reader")));
                Assert.Equal(Path.Combine(icons, "com.example.reader"), ((Dictionary<string, object>)art["ArtworkList"])["com.example.reader"]);

                session.Call("AppService", new Dictionary<string, object> { { "Command", "DeleteApp" }, { "nodes", "Category_Applications" },
                    { "DeleteApps", new List<object> { new Dictionary<string, object> { { "AppKey", "com.example.reader" }, { "Title", "Reader" } } } } });
                Assert.Empty(Apps(session));
            }
        }

        [Fact]
        public void AllMediaInstallsAndUninstallsInOneBatch()
        {
            using (var session = new DeviceSession(_service, "00008030-APPBATCH0001"))
            {
                string pc = Path.Combine(Path.GetTempPath(), "maciosservice-apps-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(pc);
                session.Call("AppService", new Dictionary<string, object> { { "Command", "AddApps" }, { "path", new List<object> { MakeIpa(pc, "com.example.old", "Old") } } });

                var replies = session.Call("AppService", new Dictionary<string, object> { { "Command", "AllMedia" },
                    { "AddTracks", new List<object> { new Dictionary<string, object> { { "LocalPath", MakeIpa(pc, "com.example.new", "New") }, { "Title", "New" } } } },
                    { "DeleteTracks", new List<object> { new Dictionary<string, object> { { "AppKey", "com.example.old" }, { "Title", "Old" } } } } });
                Assert.Contains(replies, r => "FileTotalProgress".Equals(AgentClient.Get(r, "state")));
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(new[] { "com.example.new" }, Apps(session).Select(a => (string)a["AppKey"]).ToArray());
            }
        }
            [Fact]
        public void AppInfoToolsReadsHomeScreenNamesAndIcons()
        {
            using (var session = new DeviceSession(_service, "00008030-APPINFO00001"))
            {
                string container = Path.Combine(session.DeviceFolder, "Applications", "com.example.maps");
                Directory.CreateDirectory(Path.Combine(container, "Maps.app"));
                File.WriteAllBytes(Path.Combine(container, "Maps.app", "Icon.png"), new byte[] { 1, 2, 3 });
                PListReadWrite.writeXml(new Dictionary<string, object> { { "CFBundleDisplayName", "Maps" } }, Path.Combine(container, "Info.plist"));
                var tools = new DorlaNo.Parsers.Application.AppInfoTools(session.Pod);

                Assert.False(tools.CheckInstalliBooksApp());
                Assert.Equal("Maps", tools.GetAppDisplayName("com.example.maps"));
                Assert.Equal(new byte[] { 1, 2, 3 }, tools.ReadImportAppIconData("com.example.maps"));
                Assert.Null(tools.ReadImportAppIconData("com.example.none"));

                Directory.CreateDirectory(Path.Combine(session.DeviceFolder, "Applications", "com.apple.iBooks"));
                tools.GetDeskTopAppNames(true);
                Assert.True(tools.CheckInstalliBooksApp());
            }
        }
}
}
