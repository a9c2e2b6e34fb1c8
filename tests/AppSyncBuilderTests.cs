using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex.Parsers.Application;
using LormeMex.Parsers.Model;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class AppSyncBuilderTests
    {
        private readonly ServiceFixture _service;

        public AppSyncBuilderTests(ServiceFixture service)
        {
            _service = service;
        }

        private static Dictionary<string, object> Icon(string id, string name)
        {
            return new Dictionary<string, object> { { "displayIdentifier", id }, { "displayName", name } };
        }

        [Fact]
        public void AppSyncPlistIconLayoutAndAppFilesAreWritten()
        {
            using (var session = new DeviceSession(_service, "00008030-APPSYNC00001"))
            {
                string pc = Path.Combine(Path.GetTempPath(), "maciosservice-appsync-" + Guid.NewGuid().ToString("N"));
                string cache = Path.Combine(pc, "cache");
                Directory.CreateDirectory(cache);
                File.WriteAllBytes(Path.Combine(cache, "Reader.ipa"), new byte[] { 7, 8 });
                Directory.CreateDirectory(Path.Combine(session.DeviceFolder, "Applications", "com.example.maps"));
                var apps = new List<AppSyncModel> { new AppSyncModel { Identifier = "com.example.reader", AppName = "Reader", AppVersion = "1.2", AppCachePath = cache } };
                string syncPath = Path.Combine(pc, "ApplicationSync.plist");
                string iconPath = Path.Combine(pc, "IconState.plist");
                SyncAppBuilder builder = SyncAppBuilder.getInstence();

                // The layout comes from the device when none is set.
                builder.SbIconStatePath = "";
                Assert.True(builder.CreateAppSyncPlist(session.Pod, apps, syncPath, iconPath));
                var record = (Dictionary<string, object>)Assert.Single((List<object>)PListReadWrite.readPlist(syncPath));
                Assert.Equal(new object[] { "com.example.reader", "Reader", "Install", "1.2" },
                    new object[] { record["identifier"], record["name"], record["operation"], record["version"] });
                var pages = (List<object>)PListReadWrite.readPlist(iconPath);
                Assert.Equal("com.example.maps", ((Dictionary<string, object>)((List<object>)pages.Last()).Single())["bundleIdentifier"]);
                Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(Path.Combine(session.DeviceFolder, "Media", "PublicStaging", "ApplicationSync", "com.example.reader", "Reader.ipa")));

                // A row of up to four icons takes the apps; a fuller one gets a new row after it.
                string layout = Path.Combine(pc, "layout.plist");
                PListReadWrite.writeBinary(new List<object> { new List<object> { new List<object> { Icon("a", "A") } } }, layout);
                builder.SbIconStatePath = layout;
                Assert.True(builder.CreateAppSyncPlist(session.Pod, apps, syncPath, iconPath));
                var rows = (List<object>)((List<object>)PListReadWrite.readPlist(iconPath)).Single();
                Assert.Equal(new object[] { "a", "com.example.reader" }, ((List<object>)rows.Single()).Select(i => ((Dictionary<string, object>)i)["displayIdentifier"]));

                PListReadWrite.writeBinary(new List<object> { new List<object> { Enumerable.Range(0, 5).Select(i => (object)Icon("x" + i, "X")).ToList() } }, layout);
                Assert.True(builder.CreateAppSyncPlist(session.Pod, apps, syncPath, iconPath));
                rows = (List<object>)((List<object>)PListReadWrite.readPlist(iconPath)).Single();
                Assert.Equal(2, rows.Count);
                Assert.Equal("Reader", ((Dictionary<string, object>)((List<object>)rows[1]).Single())["displayName"]);

                // A layout fetched from this device is not used for the next device.
                builder.SbIconStatePath = "";
                Assert.True(builder.CreateAppSyncPlist(session.Pod, apps, syncPath, iconPath));
            }
            using (var second = new DeviceSession(_service, "00008030-APPSYNC00002"))
            {
                Directory.CreateDirectory(Path.Combine(second.DeviceFolder, "Applications", "com.example.second"));
                string pc = ServiceFixture.NewPcFolder(), iconPath = Path.Combine(pc, "IconState.plist");
                SyncAppBuilder builder = SyncAppBuilder.getInstence();
                Assert.True(builder.CreateAppSyncPlist(second.Pod, new List<AppSyncModel>(), Path.Combine(pc, "ApplicationSync.plist"), iconPath));
                var pages = (List<object>)PListReadWrite.readPlist(iconPath);
                Assert.Equal("com.example.second", ((Dictionary<string, object>)((List<object>)pages.Last()).Single())["bundleIdentifier"]);
                builder.SbIconStatePath = "";
            }
        }
    }
}
