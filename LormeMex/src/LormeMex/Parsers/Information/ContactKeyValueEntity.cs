/*
 * Holds one labelled value of a contact. ContactEntity keeps lists of this type for email
 * addresses, phone numbers, related names and URLs. Both constructors blank every string field,
 * and the second also sets the record entity name, so one class serves several entry kinds told
 * apart by that name and by ContactCategory.
 */
using LormeMex.CommonEnum;
using System;

namespace LormeMex.Parsers.Information
{
    public class ContactKeyValueEntity
    {
        /// <summary>
        /// No initializer, so the category holds the enum's zero value until set, unlike
        /// ContactIMEntity, which presets its category.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory;
        private string _contactKey;
        private string _key;
        private string _label;
        private string _recordEntityName;
        private string _type;
        private string _value;

        public ContactKeyValueEntity()
        {
            _contactKey = "";
            _key = "";
            _type = "";
            _label = "";
            _value = "";
            _recordEntityName = "";
        }

        /// <summary>
        /// Blanks every field first, then applies recordName, e.g. passing the phone-number entity
        /// name stored in ContactEntity. Passing null leaves RecordEntityName null.
        /// </summary>
        public ContactKeyValueEntity(string recordName)
        {
            _contactKey = "";
            _key = "";
            _type = "";
            _label = "";
            _value = "";
            _recordEntityName = "";

            RecordEntityName = recordName;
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

        /// <summary>
        /// Stored exactly as given, with no trimming, unlike the name setters in ContactEntity.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
