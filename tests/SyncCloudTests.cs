using System.Collections.Generic;
using System.IO;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class SyncCloudTests
    {
        private readonly ServiceFixture _service;

        public SyncCloudTests(ServiceFixture service)
        {
            _service = service;
        }

        private static void SetDataSync(DeviceSession session, Dictionary<string, object> dataSync)
        {
            string path = Path.Combine(session.DeviceFolder, "lockdown.plist");
            var values = (Dictionary<string, object>)PListReadWrite.readPlist(path);
            ((Dictionary<string, object>)values["Domains"])["com.apple.mobile.data_sync"] = dataSync;
            PListReadWrite.writeXml(values, path);
        }

        private static Dictionary<string, object> FirstReply(DeviceSession session, string serviceName, Dictionary<string, object> request)
        {
            using (var client = session.Request(serviceName, request))
            {
                return client.Read();
            }
        }

        [Fact]
        public void DataClassesSyncedWithICloudAnswerCloudOpenAndOthersAreRead()
        {
            using (var session = new DeviceSession(_service, "00008030-CLOUD0000001"))
            {
                SetDataSync(session, new Dictionary<string, object> {
                    { "Notes", new Dictionary<string, object> { { "AccountNames", new List<object> { "iCloud" } } } },
                    { "Calendars", new Dictionary<string, object> { { "AccountNames", new List<object> { "Work" } }, { "Sources", new List<object> { "iCloud" } } } },
                    { "Bookmarks", new Dictionary<string, object> { { "AccountNames", new List<object> { "Work" } } } } });

                var notes = FirstReply(session, "NoteService", new Dictionary<string, object> { { "Command", "GetNote" }, { "ArtworkPath", Path.GetTempPath() } });
                Assert.Equal("cloudOpen", notes["state"]);
                Assert.False(notes.ContainsKey("Trackslist"));
                Assert.Equal("cloudOpen", FirstReply(session, "CalendarService", new Dictionary<string, object> { { "Command", "GetCalendar" } })["state"]);
                var bookmarks = FirstReply(session, "BookmarkService", new Dictionary<string, object> { { "Command", "GetBookmark" } });
                Assert.Equal("ok", bookmarks["state"]);
                Assert.Empty((Dictionary<string, object>)bookmarks["Trackslist"]);
            }
        }
    }
}
