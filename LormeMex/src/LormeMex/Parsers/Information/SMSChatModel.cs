/*
 * Holds one chat conversation as plain get/set properties without logic: the contact's name parts,
 * image and handle, plus the messages that belong to the chat.
 */
using System.Collections.Generic;

namespace LormeMex.Parsers.Information
{
    public class SMSChatModel
    {
        private string _chatGuid = "";
        /// <summary>
        /// ChatIdentifier has no initializer and starts as null, unlike the other text fields,
        /// which start as empty strings.
        /// </summary>
        private string _chatIdentifier;
        /// <summary>
        /// The image URI and bytes start as null, so an absent contact picture reads as null, not
        /// as empty.
        /// </summary>
        private string _contactImageUri = null;
        private string _contactName = "";
        private string _firstName = "";
        private string _handleId = "";
        private string _handleService = "";
        private byte[] _imageBytes = null;
        private bool _isDeleteData;
        private string _lastName = "";
        /// <summary>
        /// Starts at 0 and is stored as a raw long, with no conversion here.
        /// </summary>
        private long _lastMsgDate;
        private string _middName = "";
        /// <summary>
        /// The message list starts empty, so callers can Add to it without a null check unless the
        /// setter has been given null.
        /// </summary>
        private List<MessageModel> _msgModelList = new List<MessageModel>();
        /// <summary>
        /// Starts at -1 rather than 0, so a model whose RowId was never assigned can be told apart
        /// from one given row 0.
        /// </summary>
        private int _rowId = -1;

        public string ChatGuid
        {
            get { return _chatGuid; }
            set { _chatGuid = value; }
        }

        public string ChatIdentifier
        {
            get { return _chatIdentifier; }
            set { _chatIdentifier = value; }
        }

        public string ContactImageUri
        {
            get { return _contactImageUri; }
            set { _contactImageUri = value; }
        }

        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        public string HandleService
        {
            get { return _handleService; }
            set { _handleService = value; }
        }

        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { _imageBytes = value; }
        }

        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        public long LastMsgDate
        {
            get { return _lastMsgDate; }
            set { _lastMsgDate = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string MiddName
        {
            get { return _middName; }
            set { _middName = value; }
        }

        public List<MessageModel> MsgModelList
        {
            get { return _msgModelList; }
            set { _msgModelList = value; }
        }

        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }
    }
}
