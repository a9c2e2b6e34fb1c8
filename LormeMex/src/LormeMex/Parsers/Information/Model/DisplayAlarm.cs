using System.Collections.Generic;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Model of an alarm attached to an event. Key and CID start as null; Description and
    /// RecordEntityName start empty.
    /// </summary>
    public class DisplayAlarm
    {   
        private string _description="";
        private string _key;
        /// <summary>
        /// Holds the keys of the owning events; nothing here checks that they are events.
        /// </summary>
        private List<string> _owner = new List<string>();
        private string _recordEntityName="";
        private long _triggerDuration;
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
        /// Get or set alarm's description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Get or set alarm autokey.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// Get or set owner of this alarm,it must be an event.
        /// </summary>
        public List<string> Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        /// <summary>
        /// Get or set alarm's recordName.
        /// </summary>
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }
        /// <summary>
        /// Get or set alarm's trigger duration.
        /// </summary>
        public long TriggerDuration
        {
            get { return _triggerDuration; }
            set { _triggerDuration = value; }
        }
    }
}
