/*
 * Holds one contact record as a plain data object: name, company, job and note strings, a nullable
 * birthday, optional image bytes or an image path, and one list for each kind of multi-valued
 * detail (addresses, dates, email addresses, IM accounts, phone numbers, related names and URLs).
 * Each list starts empty and most strings start as empty strings, so a parser can fill in fields
 * and append entries without creating anything first. Only the first, middle and last name setters
 * change their input, trimming it; every other property stores exactly what it is given. The
 * constructor stamps a contact record entity name, and each child entry type carries its own
 * record entity name.
 */
using LormeMex;
using LormeMex.CommonEnum;
using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.Information
{
    public class ContactEntity
    {
        /// <summary>
        /// Nullable, so a contact with no birthday is kept apart from any real date rather than
        /// falling back to DateTime.MinValue.
        /// </summary>
        private DateTime? _birthday;
        /// <summary>
        /// Each list is created here, so getters return an empty list until entries are added. A
        /// setter can still swap in a different list or null.
        /// </summary>
        private List<ContactAddressEntity> _addressList = new List<ContactAddressEntity>();
        private byte[] _image;
        private int _rowID;
        /// <summary>
        /// The record entity names of the child entry kinds. The IM value matches the name
        /// ContactIMEntity sets in its constructor.
        /// </summary>
        private const string DATE_ENTITY_NAME = "com.apple.contacts.Date";
        private const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";
        private const string IM_ENTITY_NAME = "com.apple.contacts.IM";
        private const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";
        private const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";
        private const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";
        private const string URL_ENTITY_NAME = "com.apple.contacts.Url";
        /// <summary>
        /// String fields default to "" rather than null, so reading a field that was never set
        /// gives an empty string.
        /// </summary>
        private string _companyName = "";
        private List<ContactDateEntity> _dateList = new List<ContactDateEntity>();
        private string _department = "";
        /// <summary>
        /// A public field rather than a property, left null until something assigns it.
        /// </summary>
        public GroupInfo GInfo;
        private string _displayAsCompany = "";
        private List<ContactKeyValueEntity> _emailAddressList = new List<ContactKeyValueEntity>();
        private string _firstName = "";
        private string _firstNameYomi = "";
        /// <summary>
        /// Unlike the other strings this has no initializer and is null until set, as is _image;
        /// either one, both or neither may be present.
        /// </summary>
        private string _imagepath;
        private List<ContactIMEntity> _imList = new List<ContactIMEntity>();
        private string _jobTitle = "";
        private string _key = "";
        private string _cid = "";
        private string _lastName = "";
        private string _lastNameYomi = "";
        private string _middleName = "";
        private string _nickname = "";
        private string _notes = "";
        private List<ContactKeyValueEntity> _phoneNumberList = new List<ContactKeyValueEntity>();
        private string _recordEntityName = "";
        private List<ContactKeyValueEntity> _relatedNameList = new List<ContactKeyValueEntity>();
        private string _suffix = "";
        private string _title = "";
        private List<ContactKeyValueEntity> _urlList = new List<ContactKeyValueEntity>();

        public ContactEntity()
        {
            // Goes through the property, so a caller can later overwrite this name through the
            // public setter.
            RecordEntityName = "com.apple.contacts.Contact";
        }

        /// <summary>
        /// The setter replaces the whole list instance. Any reference taken earlier from the getter
        /// keeps pointing to the old list.
        /// </summary>
        public List<ContactAddressEntity> AddressLit
        {
            get { return _addressList; }
            set { _addressList = value; }
        }

        public DateTime? Birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        public List<ContactDateEntity> DateList
        {
            get { return _dateList; }
            set { _dateList = value; }
        }

        public string Department
        {
            get { return _department; }
            set { _department = value; }
        }

        public string DisplayAsCompany
        {
            get { return _displayAsCompany; }
            set { _displayAsCompany = value; }
        }

        public List<ContactKeyValueEntity> EmailAddressList
        {
            get { return _emailAddressList; }
            set { _emailAddressList = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            // Trims leading and trailing whitespace, so "  Ann " is stored as "Ann". A null value
            // skips the Trim and is stored as null, so the getter can then return null despite the
            // "" default.
            set
            {
                _firstName = value;
                if (_firstName != null)
                {
                    _firstName = _firstName.Trim();
                }
            }
        }

        /// <summary>
        /// Stored as given, without the trimming FirstName applies.
        /// </summary>
        public string FirstNameYomi
        {
            get { return _firstNameYomi; }
            set { _firstNameYomi = value; }
        }

        public string ImagePath
        {
            get { return _imagepath; }
            set { _imagepath = value; }
        }

        public byte[] Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public List<ContactIMEntity> IMList
        {
            get { return _imList; }
            set { _imList = value; }
        }

        public string JobTitle
        {
            get { return _jobTitle; }
            set { _jobTitle = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            // Same trimming as FirstName: " Lee" becomes "Lee", and null stays null.
            set
            {
                _lastName = value;
                if (_lastName != null)
                {
                    _lastName = _lastName.Trim();
                }
            }
        }

        public string LastNameYomi
        {
            get { return _lastNameYomi; }
            set { _lastNameYomi = value; }
        }

        public string MiddleName
        {
            get { return _middleName; }
            // Same trimming as FirstName, with null stored unchanged.
            set
            {
                _middleName = value;
                if (_middleName != null)
                {
                    _middleName = _middleName.Trim();
                }
            }
        }

        public string Nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        public List<ContactKeyValueEntity> PhoneNumberList
        {
            get { return _phoneNumberList; }
            set { _phoneNumberList = value; }
        }

        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }

        public List<ContactKeyValueEntity> RelatedNameList
        {
            get { return _relatedNameList; }
            set { _relatedNameList = value; }
        }

        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public List<ContactKeyValueEntity> UrlList
        {
            get { return _urlList; }
            set { _urlList = value; }
        }

        /// <summary>
        /// Held separately from Key; both start empty and neither is derived from the other.
        /// </summary>
        public string CID
        {
            get { return _cid; }
            set { _cid = value; }
        }
    }
}
