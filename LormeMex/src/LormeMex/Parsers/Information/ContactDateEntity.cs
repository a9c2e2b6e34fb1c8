using LormeMex.CommonEnum;
using System;

namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// One date of a contact (anniversary and the like). It is always in the Contact_Date
    /// category; Value stays null until a date is set.
    /// </summary>
    public class ContactDateEntity
    {
        private ContactInfoCategoryEnum _contactCategory = ContactInfoCategoryEnum.Contact_Date;
        private string _contactKey = "";
        private string _key = "";
        private string _label = "";
        private string _recordEntityName = "";
        private string _type = "";
        private DateTime? _value;

        public ContactDateEntity()
        {
            RecordEntityName = "com.apple.contacts.Date";
        }

        public ContactInfoCategoryEnum ContactCategory
        {
            get { return _contactCategory; }
            set { _contactCategory = value; }
        }

        public string ContactKey
        {
            get { return _contactKey; }
            set { _contactKey = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public DateTime? Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
