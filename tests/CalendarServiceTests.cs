using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class CalendarServiceTests
    {
        private const string Calendars = "com.apple.Calendars";
        private const string EventEntity = "com.apple.calendars.Event";
        private const string AlarmEntity = "com.apple.calendars.DisplayAlarm";
        private static readonly DateTime Start = new DateTime(2022, 5, 6, 9, 0, 0, DateTimeKind.Utc);
        private readonly ServiceFixture _service;

        public CalendarServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Calendar "1", event "2" in it, alarm "3" of the event.</summary>
        private static void SeedDentist(DeviceSession session)
        {
            SyncStore.Seed(session, Calendars, 4, new Dictionary<string, object> {
                { "1", SyncStore.Rec("com.apple.calendars.Calendar", "title", "Home") },
                { "2", SyncStore.Rec(EventEntity, "summary", "Dentist", "start date", Start, "end date", Start.AddHours(1), "all day", false,
                    "calendar", new List<object> { "1" }, "location", "Main St") },
                { "3", SyncStore.Rec(AlarmEntity, "owner", new List<object> { "2" }, "triggerduration", -900L) } });
        }

        private static Dictionary<string, object> AllMedia(string key, Dictionary<string, object> records)
        {
            return new Dictionary<string, object> { { "Command", "AllMedia" }, { key, records } };
        }

        [Fact]
        public void GetCalendarListsEventsWithTheirAlarmsInRecordForm()
        {
            using (var session = new DeviceSession(_service, "00008030-CALENDAR0001"))
            {
                SeedDentist(session);

                var reply = session.Call("CalendarService", new Dictionary<string, object> { { "Command", "GetCalendar" } }).Last();

                Assert.Equal("ok", reply["state"]);
                var records = (Dictionary<string, object>)reply["Trackslist"];
                Assert.Equal(new[] { "2", "3" }, records.Keys.OrderBy(k => k));
                var dentist = (Dictionary<string, object>)records["2"];
                Assert.Equal("Dentist", dentist["summary"]);
                Assert.Equal(Start, ((DateTime)dentist["start date"]).ToUniversalTime());
                Assert.Equal(new List<object> { "1" }, dentist["calendar"]);
                var alarm = (Dictionary<string, object>)records["3"];
                Assert.Equal(new List<object> { "2" }, alarm["owner"]);
                Assert.Equal(-900L, alarm["triggerduration"]);
            }
        }

        [Fact]
        public void AllMediaAddsAnEventWithItsAlarmUnderTheDevicesKeys()
        {
            using (var session = new DeviceSession(_service, "00008030-CALENDAR0002"))
            {
                SeedDentist(session);

                var replies = session.Call("CalendarService", AllMedia("AddTracks", new Dictionary<string, object> {
                    { "pc-event", SyncStore.Rec(EventEntity, "summary", "Party", "start date", Start.AddDays(1), "end date", Start.AddDays(1).AddHours(3),
                        "calendar", new List<object> { "1" }) },
                    { "pc-alarm", SyncStore.Rec(AlarmEntity, "owner", new List<object> { "pc-event" }, "triggerduration", -600L) } }));

                Assert.Equal("Party", replies.First(r => "ProgressFileName".Equals(r["state"]))["fileName"]);
                var added = (Dictionary<string, object>)replies.First(r => "AddTracks".Equals(r["state"]))["Trackslist"];
                string eventKey = added.Single(r => EventEntity.Equals(((Dictionary<string, object>)r.Value)[SyncStore.EntityName])).Key;
                Assert.Equal("ok", replies.Last()["state"]);
                var stored = SyncStore.Records(session, Calendars);
                Assert.Equal(5, stored.Count);
                Assert.Equal("Party", ((Dictionary<string, object>)stored[eventKey])["summary"]);
                var alarm = stored.Values.Cast<Dictionary<string, object>>().Single(r => AlarmEntity.Equals(r[SyncStore.EntityName]) && (-600L).Equals(r["triggerduration"]));
                Assert.Equal(new List<object> { eventKey }, alarm["owner"]);
            }
        }

        [Fact]
        public void AllMediaEditRewritesTheEventAndReplacesItsAlarms()
        {
            using (var session = new DeviceSession(_service, "00008030-CALENDAR0003"))
            {
                SeedDentist(session);

                var replies = session.Call("CalendarService", AllMedia("EditTracks", new Dictionary<string, object> {
                    { "2", SyncStore.Rec(EventEntity, "summary", "Dentist (moved)", "start date", Start.AddDays(2), "end date", Start.AddDays(2).AddHours(1),
                        "calendar", new List<object> { "1" }) },
                    { "3", SyncStore.Rec(AlarmEntity, "owner", new List<object> { "2" }, "triggerduration", -1800L) } }));

                Assert.NotNull(replies.First(r => "EditTracks".Equals(r["state"]))["Trackslist"]);
                Assert.Equal("ok", replies.Last()["state"]);
                var stored = SyncStore.Records(session, Calendars);
                var dentist = (Dictionary<string, object>)stored["2"];
                Assert.Equal("Dentist (moved)", dentist["summary"]);
                Assert.Equal(Start.AddDays(2), ((DateTime)dentist["start date"]).ToUniversalTime());
                var alarms = stored.Values.Cast<Dictionary<string, object>>().Where(r => AlarmEntity.Equals(r[SyncStore.EntityName])).ToList();
                Assert.Equal(-1800L, alarms.Single()["triggerduration"]);
                Assert.Equal(new List<object> { "2" }, alarms.Single()["owner"]);
            }
        }

        [Fact]
        public void AllMediaDeleteRemovesTheEventWithItsAlarm()
        {
            using (var session = new DeviceSession(_service, "00008030-CALENDAR0004"))
            {
                SeedDentist(session);

                var replies = session.Call("CalendarService", AllMedia("DeleteTracks", new Dictionary<string, object> {
                    { "2", SyncStore.Rec(EventEntity, "summary", "Dentist") } }));

                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(new[] { "1" }, SyncStore.Records(session, Calendars).Keys);
            }
        }
    }
}
