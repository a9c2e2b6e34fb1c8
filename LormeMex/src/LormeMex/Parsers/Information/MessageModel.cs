/*
 * Carries one message row and its attachments as plain get/set properties, with no validation or
 * logic. Dates come in two independent forms, raw long values and separate text strings. Nothing
 * in the class keeps the two in step, so callers fill and read both sides themselves.
 */
using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.Information
{
    public class MessageModel
    {
        /// <summary>
        /// Both attachment holders start as null, not empty, so readers must null-check them before
        /// iterating or looking up keys; IsAttachments is a separate flag and is not derived from
        /// them.
        /// </summary>
        private Dictionary<string, object> _attachmentInfoDic;
        private List<AttachmentModel> _attachmentList;
        /// <summary>
        /// Nullable so that an unset group date can be told apart from DateTime.MinValue; it
        /// defaults to null.
        /// </summary>
        private DateTime? _groupMsgDate;
        private int _handleId;
        private bool _isAttachments;
        private bool _isDelivered;
        private bool _isFinished;
        private bool _isRead;
        private bool _isSent;
        private bool _isTextMedia;
        /// <summary>
        /// The long date fields default to 0 and are stored exactly as assigned, with no conversion
        /// or unit check here.
        /// </summary>
        private long _madridDateDelivered;
        private long _madridDateRead;
        private long _msgDate;
        /// <summary>
        /// The string fields start as empty strings rather than null, so a model that is never
        /// filled still yields "" for its text, subject and date text.
        /// </summary>
        private string _msgDateText = "";
        private long _msgReadDate;
        private string _msgReadDateText = "";
        private string _msgText = "";
        /// <summary>
        /// RowId and HandleId default to 0, and the class cannot tell 0 apart from a value that was
        /// never assigned.
        /// </summary>
        private int _rowId;
        private string _subject = "";

        public Dictionary<string, object> AttachmentInfoDic
        {
            get { return _attachmentInfoDic; }
            set { _attachmentInfoDic = value; }
        }

        public List<AttachmentModel> AttachmentList
        {
            get { return _attachmentList; }
            set { _attachmentList = value; }
        }

        public DateTime? GroupMsgDate
        {
            get { return _groupMsgDate; }
            set { _groupMsgDate = value; }
        }

        public int HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        public bool IsAttachments
        {
            get { return _isAttachments; }
            set { _isAttachments = value; }
        }

        public bool IsDelivered
        {
            get { return _isDelivered; }
            set { _isDelivered = value; }
        }

        public bool IsFinished
        {
            get { return _isFinished; }
            set { _isFinished = value; }
        }

        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        public bool IsSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }

        public bool IsTextMedia
        {
            get { return _isTextMedia; }
            set { _isTextMedia = value; }
        }

        public long MadridDateDelivered
        {
            get { return _madridDateDelivered; }
            set { _madridDateDelivered = value; }
        }

        public long MadridDateRead
        {
            get { return _madridDateRead; }
            set { _madridDateRead = value; }
        }

        public long MsgDate
        {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        public string MsgDateText
        {
            get { return _msgDateText; }
            set { _msgDateText = value; }
        }

        public long MsgReadDate
        {
            get { return _msgReadDate; }
            set { _msgReadDate = value; }
        }

        public string MsgReadDateText
        {
            get { return _msgReadDateText; }
            set { _msgReadDateText = value; }
        }

        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
    }
}
