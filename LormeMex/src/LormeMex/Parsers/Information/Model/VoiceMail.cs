using System;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Model of one voicemail entry. The string fields start empty rather than null.
    /// </summary>
    public class VoiceMail
    {
        private string _fileName = "";
        private string _filePath = "";
        private string _flags = "";
        private string _remoteUid = "";
        private string _sender = "";
        private string _token = "";
        private int _callbackNum;
        /// <summary>
        /// Date, Duration, Expiration and TrashedDate are kept as raw doubles; nothing here
        /// converts them or fixes their units.
        /// </summary>
        private double _date;
        private double _duration;
        private double _expiration;
        private long _fileSize;       
        private double _trashedDate;
        /// <summary>
        /// Get or set Call Back Num of this voice mail.
        /// </summary>
        public int CallbackNum
        {
            get { return _callbackNum; }
            set { _callbackNum = value; }
        }
        /// <summary>
        /// Get or set date for this voice mail.
        /// </summary>
        public double Date
        {
            get { return _date; }
            set { _date = value; }
        }
        /// <summary>
        /// 获取或设置音频长度
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        /// <summary>
        /// Get or set expiration of this voice mail.
        /// </summary>
        public double Expiration
        {
            get { return _expiration; }
            set { _expiration = value; }
        }       
        /// <summary>
        /// Get or set voice mail audio file name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// Get or set voice mail audio file path.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        /// <summary>
        /// Get file size of voice mail audio file.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
        /// <summary>
        /// Get or set flags of this voice mail.
        /// </summary>
        public string Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        /// <summary>
        /// Get or set remote uid of this voice mail.
        /// </summary>
        public string RemoteUid
        {
            get { return _remoteUid; }
            set { _remoteUid = value; }
        }
        /// <summary>
        /// Get or set sender of this voice mail.
        /// </summary>
        public string Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }
        /// <summary>
        /// Get or set token of this voice mail.
        /// </summary>
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }
        /// <summary>
        /// Get or set trashed date of this voice mail.
        /// </summary>
        public double TrashedDate
        {
            get { return _trashedDate; }
            set { _trashedDate = value; }
        }
    }
}
