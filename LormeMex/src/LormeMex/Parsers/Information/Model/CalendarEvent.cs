using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Model of one calendar event. Times are held both as doubles and as DateTime values, and
    /// nothing keeps the two pairs in step.
    /// </summary>
    public class CalendarEvent
    {
        /// <summary>
        /// The lists start empty rather than null, so callers can add to them straight away.
        /// </summary>
        private List<DisplayAlarm> _alarms = new List<DisplayAlarm>();
        private bool _allDay;
        private List<string> _calendarBelong = new List<string>();
        private string _description="";
        private double _endTime;
        private List<DateTime> _exceptionDates = new List<DateTime>();
        private string _frequency = "";
        private bool _isReminder;
        private string _key="";
        private string _location="";
        private string _recordEntityName="";
        /// <summary>
        /// Recurrence stays null until it is set, so check it before use.
        /// </summary>
        private Recurrent _recurrent;
        private double _startTime;
        private string _summary="";
        private DateTime _timeEnded;
        private DateTime _timeStarted;
        /// <summary>
        /// TimeZoneString, CID and the DateTime fields have no initial value other than their type
        /// defaults.
        /// </summary>
        private string _timeZoneString;
        private string _url="";
        private List<string> _mainEvent = new List<string>();
        private DateTime _originalDate;
        private string _cid;
        /// <summary>
        /// Kept as a long; the unit is not fixed by this class.
        /// </summary>
        private long _floatingOffset;
        /// <summary>
        /// 浮动的偏移量
        /// </summary>
        public long FloatingOffset
        {
            get { return _floatingOffset; }
            set { _floatingOffset = value; }
        }
        /// <summary>
        /// ID
        /// </summary>
        public string CID
        {
            get { return _cid; }
            set { _cid = value; }
        }
        /// <summary>
        /// 原始日期
        /// </summary>
        public DateTime OriginalDate
        {
            get { return _originalDate; }
            set { _originalDate = value; }
        }
        /// <summary>
        /// 主事件
        /// </summary>
        public List<string> MainEvent
        {
            get { return _mainEvent; }
            set { _mainEvent = value; }
        }
        /// <summary>
        /// Get or set time zone string of this event.
        /// </summary>
        public string TimeZoneString
        {
            get { return _timeZoneString; }
            set { _timeZoneString = value; }
        }
        /// <summary>
        /// Get or set alarms of this event.
        /// </summary>
        public List<DisplayAlarm> Alarms
        {
            get { return _alarms; }
            set { _alarms = value; }
        }

        /// <summary>
        /// Indicates whether allday is activated or not.
        /// </summary>
        public bool AllDay
        {
            get { return _allDay; }
            set { _allDay = value; }
        }

        /// <summary>
        /// Get or set which Calendar this event belongs.
        /// </summary>
        public List<string> CalendarBelong
        {
            get { return _calendarBelong; }
            set { _calendarBelong = value; }
        }
        /// <summary>
        /// Get or set description of this event.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Get or set event's End time,as Delphi's tdatetime format in Utc.
        /// </summary>
        public double EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }
        /// <summary>
        /// Get or set time exceptions of this event.
        /// </summary>
        public List<DateTime> ExceptionDates
        {
            get { return _exceptionDates; }
            set { _exceptionDates = value; }
        }
        /// <summary>
        /// Get or set frequency of this event.
        /// </summary>
        public string Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }
        /// <summary>
        /// Get or set whether this event has alarm function.
        /// </summary>
        public bool IsReminder
        {
            get { return _isReminder; }
            set { _isReminder = value; }
        }
        /// <summary>
        /// Get or set key of this event,createing a new one will lead to the corresponding alarm's disappearance.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        
        /// <summary>
        /// Get or set location of this event.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }
        /// <summary>
        /// Get or set entity name of this event.
        /// </summary>
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }
        /// <summary>
        /// Get or set recurrence of this event.
        /// </summary>
        public Recurrent Recurrence
        {
            get { return _recurrent; }
            set { _recurrent = value; }
        }
        /// <summary>
        /// Get or set start time of this event,as Delphi's tdatetime format in Utc.
        /// </summary>
        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
        /// <summary>
        /// Get or set summary of this event.
        /// </summary>
        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }
        /// <summary>
        /// Get or set event's end time,as DateTime format in current time zone.
        /// </summary>
        public DateTime TimeEnded
        {
            get { return _timeEnded; }
            set { _timeEnded = value; }
        }       
        /// <summary>
        /// Get or set event's start time,as DateTime format in current time zone.
        /// </summary>
        public DateTime TimeStarted
        {
            get { return _timeStarted; }
            set { _timeStarted = value; }
        }
        /// <summary>
        /// Get or set url of this event.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
