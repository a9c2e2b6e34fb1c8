using LormeMex.CommonEnum;
using System;

namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// One postal address of a contact. It is always in the Contact_StreetAddress category, and
    /// every string field starts empty rather than null.
    /// </summary>
    public class ContactAddressEntity
    {
        private ContactInfoCategoryEnum _contactCategory = ContactInfoCategoryEnum.Contact_StreetAddress;
        private string _contactKey = "";
        private string _key = "";
        private string _label = "";
        private string _recordEntityName = "";
        private string _type = "";
        private string _city = "";
        private string _country = "";
        private string _countryCode = "";
        private string _postalCode = "";
        private string _state = "";
        private string _street = "";
        private string _uID = "";

        public ContactAddressEntity()
        {
            RecordEntityName = "com.apple.contacts.Street Address";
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

        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        public string PostalCode
        {
            get { return _postalCode; }
            set { _postalCode = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string Street
        {
            get { return _street; }
            set { _street = value; }
        }

        public string UID
        {
            get { return _uID; }
            set { _uID = value; }
        }
    }
}
