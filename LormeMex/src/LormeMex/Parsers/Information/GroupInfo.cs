/*
 * Holds one contact group: a record entity name fixed by the constructor, a group name and id, and
 * an untyped member list that starts empty.
 */
using System.Collections.Generic;

namespace LormeMex.Parsers.Information
{
    public class GroupInfo
    {
        private string _recordEntityName;

        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }

        public string GroupName;

        public string GroupId;

        public List<object> members = new List<object>();

        public GroupInfo()
        {
            _recordEntityName = "com.apple.contacts.Group";
        }
    }
}
