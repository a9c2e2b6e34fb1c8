using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class NoteServiceTests
    {
        private const string Notes = "com.apple.Notes";
        private const string NoteEntity = "com.apple.notes.Note";
        private static readonly DateTime Created = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        private readonly ServiceFixture _service;

        public NoteServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private static void SeedTwoNotes(DeviceSession session)
        {
            SyncStore.Seed(session, Notes, 3, new Dictionary<string, object> {
                { "1", SyncStore.Rec(NoteEntity, "subject", "Shopping", "content", "milk, eggs", "contentType", "text/plain", "author", "me", "dateCreated", Created, "dateModified", Created) },
                { "2", SyncStore.Rec(NoteEntity, "subject", "Ideas", "content", "a boat", "dateCreated", Created, "dateModified", Created) } });
        }

        private static Dictionary<string, object> AllMedia(string key, List<object> notes)
        {
            return new Dictionary<string, object> { { "Command", "AllMedia" }, { key, notes } };
        }

        [Fact]
        public void GetNoteListsTheNotesOnTheDevice()
        {
            using (var session = new DeviceSession(_service, "00008030-NOTE00000001"))
            {
                SeedTwoNotes(session);

                var reply = session.Call("NoteService", new Dictionary<string, object> { { "Command", "GetNote" }, { "ArtworkPath", Path.GetTempPath() } }).Last();

                Assert.Equal("ok", reply["state"]);
                var notes = ((List<object>)reply["Trackslist"]).Cast<Dictionary<string, object>>().OrderBy(n => (string)n["NoteKey"]).ToList();
                Assert.Equal(new[] { "1", "2" }, notes.Select(n => n["NoteKey"]));
                Assert.Equal("Shopping", notes[0]["Title"]);
                Assert.Equal("milk, eggs", notes[0]["Content"]);
                Assert.Equal("me", notes[0]["Author"]);
                Assert.Equal(Created, ((DateTime)notes[0]["DateCreated"]).ToUniversalTime());
            }
        }

        [Fact]
        public void AllMediaAddsNotesUnderTheKeysTheDeviceGives()
        {
            using (var session = new DeviceSession(_service, "00008030-NOTE00000002"))
            {
                SeedTwoNotes(session);

                var replies = session.Call("NoteService", AllMedia("AddTracks", new List<object> {
                    new Dictionary<string, object> { { "Title", "Trip" }, { "Content", "pack the tent" }, { "ContentType", "text/plain" } } }));

                Assert.Equal("Trip", replies.First(r => "ProgressFileName".Equals(r["state"]))["fileName"]);
                var added = (Dictionary<string, object>)((List<object>)replies.First(r => "AddTracks".Equals(r["state"]))["Trackslist"]).Single();
                Assert.Equal("3", added["NoteKey"]);
                Assert.Equal("ok", replies.Last()["state"]);
                var record = SyncStore.Record(session, Notes, "3");
                Assert.Equal("Trip", record["subject"]);
                Assert.Equal("pack the tent", record["content"]);
                Assert.Equal(3, SyncStore.Records(session, Notes).Count);
            }
        }

        [Fact]
        public void AllMediaEditKeepsTheDateTheNoteWasCreated()
        {
            using (var session = new DeviceSession(_service, "00008030-NOTE00000003"))
            {
                SeedTwoNotes(session);
                var note = session.Call("NoteService", new Dictionary<string, object> { { "Command", "GetNote" }, { "ArtworkPath", Path.GetTempPath() } })
                    .Last()["Trackslist"] as List<object>;
                var shopping = ((Dictionary<string, object>)note.Cast<Dictionary<string, object>>().First(n => "1".Equals(n["NoteKey"])));
                shopping["Content"] = "milk, eggs, bread";

                var replies = session.Call("NoteService", AllMedia("EditTracks", new List<object> { shopping }));

                Assert.Equal("ok", replies.Last()["state"]);
                var record = SyncStore.Record(session, Notes, "1");
                Assert.Equal("milk, eggs, bread", record["content"]);
                Assert.Equal(Created, ((DateTime)record["dateCreated"]).ToUniversalTime());
                Assert.Equal(2, SyncStore.Records(session, Notes).Count);
            }
        }

        [Fact]
        public void AllMediaDeleteRemovesTheNoteAndPassesOverAnUnknownKey()
        {
            using (var session = new DeviceSession(_service, "00008030-NOTE00000004"))
            {
                SeedTwoNotes(session);

                var replies = session.Call("NoteService", AllMedia("DeleteTracks", new List<object> {
                    new Dictionary<string, object> { { "NoteKey", "1" } }, new Dictionary<string, object> { { "NoteKey", "99" } } }));

                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(new[] { "2" }, SyncStore.Records(session, Notes).Keys);
            }
        }
    }
}
