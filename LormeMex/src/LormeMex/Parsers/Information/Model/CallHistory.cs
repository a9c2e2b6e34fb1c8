using System;

namespace LormeMex.Parsers.Information.Model
{   
    /// <summary>
    /// Use for call history description.
    /// </summary>
    public class CallHistory
    {
        private string _address = "";
        /// <summary>
        /// -1 means no contact is linked.
        /// </summary>
        private int _contactID = -1;
        /// <summary>
        /// Kept as a raw double; it is not converted here.
        /// </summary>
        private double _date;
        private int _duration;
        private int _flags;
        private bool _isDeletedData;
        private string _name = "";
        private int _rowID;

        /// <summary>
        /// Get or set call's remote address.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// Get or set contactID in AddressBook's database.
        /// </summary>
        public int ContactID
        {
            get { return _contactID; }
            set { _contactID = value; }
        }
        /// <summary>
        /// Get or set date time of call.
        /// </summary>
        public double Date
        {
            get { return _date; }
            set { _date = value; }
        }
        /// <summary>
        /// Get or set duration of call.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        /// <summary>
        /// Get or set flags of call.
        /// </summary>
        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        /// <summary>
        /// Get or set if this data item is deleted flag,the default is false.
        /// </summary>
        public bool IsDeletedData
        {
            get { return _isDeletedData; }
            set { _isDeletedData = value; }
        }
        /// <summary>
        /// Get or set call key.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Get or set call's rowID in AddressBook's database.
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }
    }
}
