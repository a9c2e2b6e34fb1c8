/*
 * Describes one instant-messaging account of a contact: service, user, label, type and
 * identifiers, plus a ContactKey kept alongside the entry's own Key. The category starts as
 * Contact_IM, and the constructor sets the IM record entity name, so a new instance is already
 * marked as an IM entry. Every string starts empty.
 */
using LormeMex;
using LormeMex.CommonEnum;
using System;

namespace LormeMex.Parsers.Information
{
    public class ContactIMEntity
    {
        /// <summary>
        /// Preset by the field initializer, so even a fresh instance reports the IM category. The
        /// setter can still change it.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory = ContactInfoCategoryEnum.Contact_IM;
        /// <summary>
        /// Each string is initialized to "", so reads never return null unless null is assigned
        /// later.
        /// </summary>
        private string _contactKey =
        "";
        private string _key =
        "";
        private string _label =
        "";
        private string _recordEntityName =
        "";
        private string _service =
        "";
        private string _type =
        "";
        private string _uID =
        "";
        private string _user =
        "";

        public ContactIMEntity()
        {
            // Same string as the IM entity name constant in ContactEntity.
            RecordEntityName = "com.apple.contacts.IM";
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

        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Kept apart from Key; setting one leaves the other unchanged.
        /// </summary>
        public string UID
        {
            get { return _uID; }
            set { _uID = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }
    }
}
