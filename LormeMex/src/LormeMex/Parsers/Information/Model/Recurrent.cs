using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Recurrence rule of an event. The by-rule lists start empty, and Frequency, Key and
    /// RecordEntityName start as null.
    /// </summary>
    public class Recurrent
    {
        private string _frequency;
        /// <summary>
        /// 0 until set; the example above stores 2 for "every 2 weeks".
        /// </summary>
        private long _interval;
        private string _key;
        private string _recordEntityName;
        private DateTime _until;
        private string _cid;
        /// <summary>
        /// CID
        /// </summary>
        public string CID
        {
            get { return _cid; }
            set { _cid = value; }
        }
        
        /// <summary>
        /// Holds the keys of owning events.
        /// </summary>
        private List<string> _owner = new List<string>();
        private List<int> _bymonth = new List<int>();
        private List<int> _bydayfreq = new List<int>();
        private List<string> _bydaydays = new List<string>();
        private List<int> _bymonthday = new List<int>();
        private List<int> _bysetpos = new List<int>();

        /// <summary>
        /// Get or set the bysetpos of this recuurent,such as the 3rd month day in one month repeatting duration.
        /// </summary>
        public List<int> Bysetpos
        {
            get { return _bysetpos; }
            set { _bysetpos = value; }
        }
        /// <summary>
        /// Get or set the bymonthday of this recuurent.
        /// </summary>
        public List<int> Bymonthday
        {
            get { return _bymonthday; }
            set { _bymonthday = value; }
        }
        /// <summary>
        /// Get or set the bymonth of this recuurent,such as the 1st month in repeatting year duration.
        /// </summary>
        public List<int> Bymonth
        {
            get { return _bymonth; }
            set { _bymonth = value; }
        }
        /// <summary>
        /// Get or set the bydayfreq of this recurrent,such as the 2nd week in one month repeatting duration.
        /// </summary>
        public List<int> Bydayfreq
        {
            get { return _bydayfreq; }
            set { _bydayfreq = value; }
        }
        /// <summary>
        /// Get or set the bydaydays of this recurrent,such as every second Sunday,the 'Sunday' will store in this.
        /// </summary>
        public List<string> Bydaydays
        {
            get { return _bydaydays; }
            set { _bydaydays = value; }
        }
        /// <summary>
        /// Get or set frequency of this recurrent,which contains Daily,Weekly,Monthly,Yearly or Day.
        /// </summary>
        public string Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }
        /// <summary>
        /// Get or set the interval value of this recurrent,such as repeat every 2 weeks,2 will be stored to this.
        /// </summary>
        public long Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }
        /// <summary>
        /// Get or set the key of this recurrent.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// Get or set the owner of this recurrent,it must be an event.
        /// </summary>
        public List<string> Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        /// <summary>
        /// Get or set the record name of this recurrent.
        /// </summary>
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }
        /// <summary>
        /// Get or set the until value of this recurrent,which indicate a valid date to contain this recurrent.
        /// </summary>
        public DateTime Until
        {
            get { return _until; }
            set { _until = value; }
        }
    }
}
