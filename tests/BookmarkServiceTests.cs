using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class BookmarkServiceTests
    {
        private const string Bookmarks = "com.apple.Bookmarks";
        private const string FolderEntity = "com.apple.bookmarks.Folder";
        private const string BookmarkEntity = "com.apple.bookmarks.Bookmark";
        private readonly ServiceFixture _service;

        public BookmarkServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Folder "1" holding bookmark "2"; bookmark "3" at the top.</summary>
        private static void SeedNewsFolder(DeviceSession session)
        {
            SyncStore.Seed(session, Bookmarks, 4, new Dictionary<string, object> {
                { "1", SyncStore.Rec(FolderEntity, "name", "News", "position", 0L) },
                { "2", SyncStore.Rec(BookmarkEntity, "name", "Paper", "url", "http://news.example/", "parent", new List<object> { "1" }, "position", 0L) },
                { "3", SyncStore.Rec(BookmarkEntity, "name", "Search", "url", "http://search.example/", "position", 1L) } });
        }

        private static Dictionary<string, object> AllMedia(string key, Dictionary<string, object> records)
        {
            return new Dictionary<string, object> { { "Command", "AllMedia" }, { key, records } };
        }

        [Fact]
        public void GetBookmarkListsBookmarksAndFoldersInRecordForm()
        {
            using (var session = new DeviceSession(_service, "00008030-BOOKMARK0001"))
            {
                SeedNewsFolder(session);

                var reply = session.Call("BookmarkService", new Dictionary<string, object> { { "Command", "GetBookmark" } }).Last();

                Assert.Equal("ok", reply["state"]);
                var records = (Dictionary<string, object>)reply["Trackslist"];
                Assert.Equal(new[] { "1", "2", "3" }, records.Keys.OrderBy(k => k));
                Assert.Equal(FolderEntity, ((Dictionary<string, object>)records["1"])[SyncStore.EntityName]);
                var paper = (Dictionary<string, object>)records["2"];
                Assert.Equal("http://news.example/", paper["url"]);
                Assert.Equal(new List<object> { "1" }, paper["parent"]);
            }
        }

        [Fact]
        public void AllMediaAddsAFolderAndABookmarkInsideIt()
        {
            using (var session = new DeviceSession(_service, "00008030-BOOKMARK0002"))
            {
                SeedNewsFolder(session);

                var replies = session.Call("BookmarkService", AllMedia("AddTracks", new Dictionary<string, object> {
                    { "pc-folder", SyncStore.Rec(FolderEntity, "name", "Work") },
                    { "pc-wiki", SyncStore.Rec(BookmarkEntity, "name", "Wiki", "url", "http://wiki.example/", "parent", new List<object> { "pc-folder" }) } }));

                Assert.Equal(new[] { "Wiki", "Work" }, replies.Where(r => "ProgressFileName".Equals(r["state"])).Select(r => (string)r["fileName"]).OrderBy(n => n));
                var added = (Dictionary<string, object>)replies.First(r => "AddTracks".Equals(r["state"]))["Trackslist"];
                Assert.DoesNotContain("pc-folder", added.Keys);
                Assert.Equal("ok", replies.Last()["state"]);
                var stored = SyncStore.Records(session, Bookmarks);
                Assert.Equal(5, stored.Count);
                string folderKey = stored.Single(r => "Work".Equals(((Dictionary<string, object>)r.Value)["name"])).Key;
                var wiki = stored.Values.Cast<Dictionary<string, object>>().Single(r => "Wiki".Equals(r["name"]));
                Assert.Equal(new List<object> { folderKey }, wiki["parent"]);
            }
        }

        [Fact]
        public void AllMediaEditChangesTheBookmark()
        {
            using (var session = new DeviceSession(_service, "00008030-BOOKMARK0003"))
            {
                SeedNewsFolder(session);

                var replies = session.Call("BookmarkService", AllMedia("EditTracks", new Dictionary<string, object> {
                    { "3", SyncStore.Rec(BookmarkEntity, "name", "Search", "url", "https://search.example/", "position", 1L) } }));

                Assert.NotNull(replies.First(r => "EditTracks".Equals(r["state"]))["Trackslist"]);
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal("https://search.example/", SyncStore.Record(session, Bookmarks, "3")["url"]);
                Assert.Equal(3, SyncStore.Records(session, Bookmarks).Count);
            }
        }

        [Fact]
        public void AllMediaDeleteRemovesAFolderWithWhatItHolds()
        {
            using (var session = new DeviceSession(_service, "00008030-BOOKMARK0004"))
            {
                SeedNewsFolder(session);

                var replies = session.Call("BookmarkService", AllMedia("DeleteTracks", new Dictionary<string, object> {
                    { "1", SyncStore.Rec(FolderEntity, "name", "News") } }));

                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(new[] { "3" }, SyncStore.Records(session, Bookmarks).Keys);
            }
        }
    }
}
