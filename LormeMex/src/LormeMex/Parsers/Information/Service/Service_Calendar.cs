using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using LormeMex.CommonEnum;
using BriviTec.SysLog;

namespace LormeMex.Parsers.Information.Service
{
    /// <summary>
    /// Reads, inserts, modifies and deletes calendar events over the device sync service, in the
    /// calendars domain. An event is a com.apple.calendars.Event record whose "calendar" names its
    /// calendar; its alarms and its recurrence are records of their own whose "owner" names the
    /// event. The same record form (record id → record) is what the service hands to the PC.
    /// </summary>
    public class Service_Calendar : MobieSyncBase, IServiceCalendar
    {
        private const string EventEntityName = "com.apple.calendars.Event";
        private const string AlarmEntityName = "com.apple.calendars.DisplayAlarm";
        private const string RecurrenceEntityName = "com.apple.calendars.Recurrence";

        /// <summary>
        /// Raised once per event while it is prepared for insertion, with its summary.
        /// </summary>
        public delegate void AddCalendarsHandler(string message);
        public event AddCalendarsHandler AddCalendarsEvent;

        public IPod devicePod
        {
            get { return ipod; }
            set { ipod = value; }
        }

        public bool CheckCalendarValid()
        {
            return IsICloudOpen(ServiceType.Calendars);
        }

        public object getCalendarObject()
        {
            return this;
        }

        /// <summary>
        /// Returns null when the sync service cannot be opened.
        /// </summary>
        public List<CalendarEvent> QueryCalendar()
        {
            Dictionary<string, object> records = SyncRecords.Query(this, ServiceParameter.CalendarsDomain);
            return records == null ? null : ConvertDictionaryToEventCalenders(records, true);
        }

        /// <summary>
        /// Copies a dictionary into string-keyed form, nested dictionaries and arrays included
        /// (arrays become List&lt;object&gt;), as the converters read records.
        /// </summary>
        public Dictionary<string, object> ObjectKeyDictToStringKeyDict(IDictionary dict)
        {
            return SyncRecords.ToStringKeyDict(dict);
        }

        /// <summary>
        /// One event per event record; with attachSubRecords the alarm and recurrence records are
        /// put on the events they name as owner, otherwise they are left out.
        /// </summary>
        public List<CalendarEvent> ConvertDictionaryToEventCalenders(Dictionary<string, object> recordDict, bool attachSubRecords)
        {
            Dictionary<string, CalendarEvent> events = new Dictionary<string, CalendarEvent>();
            if (recordDict == null)
            {
                return new List<CalendarEvent>();
            }
            foreach (KeyValuePair<string, object> pair in recordDict)
            {
                Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                if (SyncRecords.EntityName(record) == EventEntityName)
                {
                    events[pair.Key] = ToEvent(pair.Key, record);
                }
            }
            foreach (KeyValuePair<string, object> pair in attachSubRecords ? recordDict : new Dictionary<string, object>())
            {
                Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                string entityName = SyncRecords.EntityName(record);
                foreach (string owner in entityName == AlarmEntityName || entityName == RecurrenceEntityName ? SyncRecords.GetKeys(record, "owner") : new List<string>())
                {
                    if (!events.ContainsKey(owner))
                    {
                        continue;
                    }
                    if (entityName == AlarmEntityName)
                    {
                        DisplayAlarm alarm = new DisplayAlarm();
                        alarm.Key = pair.Key;
                        alarm.RecordEntityName = entityName;
                        alarm.Owner = SyncRecords.GetKeys(record, "owner");
                        alarm.Description = SyncRecords.GetString(record, "description");
                        alarm.TriggerDuration = record.ContainsKey("triggerduration") ? Convert.ToInt64(record["triggerduration"]) : 0;
                        events[owner].Alarms.Add(alarm);
                    }
                    else
                    {
                        events[owner].Recurrence = ToRecurrence(pair.Key, record);
                    }
                }
            }
            return events.Values.ToList();
        }

        /// <summary>
        /// The events, their alarms and their recurrences in record form, keyed by record id.
        /// </summary>
        public Dictionary<string, object> ConvertCalendarEventToDictionary(List<CalendarEvent> events)
        {
            Dictionary<string, object> records = new Dictionary<string, object>();
            foreach (CalendarEvent calendarEvent in events)
            {
                Dictionary<string, object> record = new Dictionary<string, object>();
                record[SyncRecords.EntityNameKey] = EventEntityName;
                SyncRecords.PutString(record, "summary", calendarEvent.Summary);
                record["start date"] = calendarEvent.TimeStarted;
                record["end date"] = calendarEvent.TimeEnded;
                record["all day"] = calendarEvent.AllDay;
                record["calendar"] = calendarEvent.CalendarBelong.Cast<object>().ToList();
                SyncRecords.PutString(record, "location", calendarEvent.Location);
                SyncRecords.PutString(record, "description", calendarEvent.Description);
                SyncRecords.PutString(record, "url", calendarEvent.Url);
                SyncRecords.PutString(record, "time zone", calendarEvent.TimeZoneString);
                if (calendarEvent.ExceptionDates.Count > 0)
                {
                    record["exception dates"] = calendarEvent.ExceptionDates.Cast<object>().ToList();
                }
                records[calendarEvent.Key] = record;
                foreach (DisplayAlarm alarm in calendarEvent.Alarms)
                {
                    Dictionary<string, object> alarmRecord = new Dictionary<string, object>();
                    alarmRecord[SyncRecords.EntityNameKey] = AlarmEntityName;
                    alarmRecord["owner"] = new List<object> { calendarEvent.Key };
                    alarmRecord["triggerduration"] = alarm.TriggerDuration;
                    SyncRecords.PutString(alarmRecord, "description", alarm.Description);
                    records[alarm.Key] = alarmRecord;
                }
                Recurrent recurrence = calendarEvent.Recurrence;
                if (recurrence != null)
                {
                    Dictionary<string, object> recurrenceRecord = new Dictionary<string, object>();
                    recurrenceRecord[SyncRecords.EntityNameKey] = RecurrenceEntityName;
                    recurrenceRecord["owner"] = new List<object> { calendarEvent.Key };
                    SyncRecords.PutString(recurrenceRecord, "frequency", recurrence.Frequency);
                    recurrenceRecord["interval"] = recurrence.Interval;
                    if (recurrence.Until != DateTime.MinValue)
                    {
                        recurrenceRecord["until"] = recurrence.Until;
                    }
                    recurrenceRecord["bymonth"] = recurrence.Bymonth.Select(n => (object)(long)n).ToList();
                    recurrenceRecord["bymonthday"] = recurrence.Bymonthday.Select(n => (object)(long)n).ToList();
                    recurrenceRecord["bysetpos"] = recurrence.Bysetpos.Select(n => (object)(long)n).ToList();
                    recurrenceRecord["bydayfreq"] = recurrence.Bydayfreq.Select(n => (object)(long)n).ToList();
                    recurrenceRecord["bydaydays"] = recurrence.Bydaydays.Cast<object>().ToList();
                    records[recurrence.Key] = recurrenceRecord;
                }
            }
            return records;
        }

        /// <summary>
        /// Sends the events (with their alarms and recurrences) as new records and gives each the
        /// key the device reports for it.
        /// </summary>
        public bool InsertCalendars(List<CalendarEvent> events)
        {
            foreach (CalendarEvent calendarEvent in events)
            {
                if (AddCalendarsEvent != null)
                {
                    AddCalendarsEvent(calendarEvent.Summary);
                }
                calendarEvent.Key = SyncRecords.NewKey();
                NewSubRecordKeys(calendarEvent);
            }
            Dictionary<string, object> remap = SyncRecords.Send(this, ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor, InformationOperationType.Insert, ConvertCalendarEventToDictionary(events));
            if (remap == null)
            {
                return false;
            }
            foreach (CalendarEvent calendarEvent in events)
            {
                RemapKeys(calendarEvent, remap);
            }
            return true;
        }

        /// <summary>
        /// Rewrites events that are on the device: the event record is replaced and its alarms and
        /// recurrence are replaced by the given ones. A calendarKey moves the events into that
        /// calendar; null keeps their own. False when an event is not on the device or the service
        /// cannot be used.
        /// </summary>
        public bool ModifyCalendars(List<CalendarEvent> events, string calendarKey)
        {
            Dictionary<string, object> records = SyncRecords.Query(this, ServiceParameter.CalendarsDomain);
            if (records == null)
            {
                return false;
            }
            List<CalendarEvent> found = new List<CalendarEvent>();
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (CalendarEvent calendarEvent in events)
            {
                if (SyncRecords.EntityName(records.ContainsKey(calendarEvent.Key) ? records[calendarEvent.Key] : null) != EventEntityName)
                {
                    LogMessager.WriteInfo("Modify Calendar, no event with key: " + calendarEvent.Key);
                    continue;
                }
                foreach (KeyValuePair<string, object> pair in records)
                {
                    Dictionary<string, object> record = pair.Value as Dictionary<string, object>;
                    if (record != null && SyncRecords.GetKeys(record, "owner").Contains(calendarEvent.Key))
                    {
                        changes[pair.Key] = SyncRecords.EmptyParameter;
                    }
                }
                if (calendarKey != null)
                {
                    calendarEvent.CalendarBelong = new List<string> { calendarKey };
                }
                NewSubRecordKeys(calendarEvent);
                found.Add(calendarEvent);
            }
            foreach (KeyValuePair<string, object> pair in ConvertCalendarEventToDictionary(found))
            {
                changes[pair.Key] = pair.Value;
            }
            if (changes.Count == 0)
            {
                return false;
            }
            Dictionary<string, object> remap = SyncRecords.Send(this, ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor, InformationOperationType.Modify, changes);
            if (remap == null)
            {
                return false;
            }
            foreach (CalendarEvent calendarEvent in found)
            {
                RemapKeys(calendarEvent, remap);
            }
            return found.Count == events.Count;
        }

        /// <summary>
        /// Deletes the events by key; the device deletes their alarms and recurrences with them.
        /// </summary>
        public bool DeleteCalendars(List<CalendarEvent> events)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            foreach (CalendarEvent calendarEvent in events)
            {
                changes[calendarEvent.Key] = SyncRecords.EmptyParameter;
            }
            return SyncRecords.Send(this, ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor, InformationOperationType.Delete, changes) != null;
        }

        /// <summary>
        /// Gives the event, its alarms and its recurrence the keys the device reported for them.
        /// </summary>
        private static void RemapKeys(CalendarEvent calendarEvent, Dictionary<string, object> remap)
        {
            calendarEvent.Key = SyncRecords.Remap(remap, calendarEvent.Key);
            foreach (DisplayAlarm alarm in calendarEvent.Alarms)
            {
                alarm.Key = SyncRecords.Remap(remap, alarm.Key);
                alarm.Owner = new List<string> { calendarEvent.Key };
            }
            if (calendarEvent.Recurrence != null)
            {
                calendarEvent.Recurrence.Key = SyncRecords.Remap(remap, calendarEvent.Recurrence.Key);
                calendarEvent.Recurrence.Owner = new List<string> { calendarEvent.Key };
            }
        }

        /// <summary>
        /// Alarms and the recurrence are sent as new records, owned by the event's current key.
        /// </summary>
        private static void NewSubRecordKeys(CalendarEvent calendarEvent)
        {
            foreach (DisplayAlarm alarm in calendarEvent.Alarms)
            {
                alarm.Key = SyncRecords.NewKey();
            }
            if (calendarEvent.Recurrence != null)
            {
                calendarEvent.Recurrence.Key = SyncRecords.NewKey();
            }
        }

        private static CalendarEvent ToEvent(string key, Dictionary<string, object> record)
        {
            CalendarEvent calendarEvent = new CalendarEvent();
            calendarEvent.Key = key;
            calendarEvent.RecordEntityName = EventEntityName;
            calendarEvent.Summary = SyncRecords.GetString(record, "summary");
            if (record.ContainsKey("start date") && record["start date"] is DateTime)
            {
                calendarEvent.TimeStarted = (DateTime)record["start date"];
            }
            if (record.ContainsKey("end date") && record["end date"] is DateTime)
            {
                calendarEvent.TimeEnded = (DateTime)record["end date"];
            }
            calendarEvent.AllDay = record.ContainsKey("all day") && true.Equals(record["all day"]);
            calendarEvent.CalendarBelong = SyncRecords.GetKeys(record, "calendar");
            calendarEvent.Location = SyncRecords.GetString(record, "location");
            calendarEvent.Description = SyncRecords.GetString(record, "description");
            calendarEvent.Url = SyncRecords.GetString(record, "url");
            calendarEvent.TimeZoneString = SyncRecords.GetString(record, "time zone");
            List<object> exceptionDates = record.ContainsKey("exception dates") ? record["exception dates"] as List<object> : null;
            if (exceptionDates != null)
            {
                calendarEvent.ExceptionDates = exceptionDates.OfType<DateTime>().ToList();
            }
            return calendarEvent;
        }

        private static Recurrent ToRecurrence(string key, Dictionary<string, object> record)
        {
            Recurrent recurrence = new Recurrent();
            recurrence.Key = key;
            recurrence.RecordEntityName = RecurrenceEntityName;
            recurrence.Owner = SyncRecords.GetKeys(record, "owner");
            recurrence.Frequency = SyncRecords.GetString(record, "frequency");
            recurrence.Interval = record.ContainsKey("interval") ? Convert.ToInt64(record["interval"]) : 0;
            if (record.ContainsKey("until") && record["until"] is DateTime)
            {
                recurrence.Until = (DateTime)record["until"];
            }
            recurrence.Bymonth = Numbers(record, "bymonth");
            recurrence.Bymonthday = Numbers(record, "bymonthday");
            recurrence.Bysetpos = Numbers(record, "bysetpos");
            recurrence.Bydayfreq = Numbers(record, "bydayfreq");
            recurrence.Bydaydays = SyncRecords.GetKeys(record, "bydaydays");
            return recurrence;
        }

        private static List<int> Numbers(Dictionary<string, object> record, string name)
        {
            List<object> values = record.ContainsKey(name) ? record[name] as List<object> : null;
            return values == null ? new List<int>() : values.Select(v => Convert.ToInt32(v)).ToList();
        }
    }
}
