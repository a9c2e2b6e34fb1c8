using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// A bookmark or folder,include its children.
    /// </summary>
    public class Bookmark
    {
        /// <summary>
        /// Parent and ID start at -1 to mean "not set". Position keeps the default of 0 here, and
        /// IsFolder stays false while RecordEntityName stays null.
        /// </summary>
        public Bookmark() 
        {
            _key = "";
            _url = "";
            _name = "";
            _parentKeys = new List<string>();
            _parent = -1;
            _id = -1;
            _childrenKeys = new List<string>();
            _children = new List<Bookmark>();
            
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one sets Position to 100. It assigns the
        /// backing field directly, so RecordEntityName is not derived from isFolder.
        /// </summary>
        public Bookmark(bool isFolder)
        {
            _key = "";
            _url = "";
            _name = "";
            _parentKeys = new List<string>();
            _parent = -1;
            _id = -1;
            _childrenKeys = new List<string>();
            _children = new List<Bookmark>();
            
            _position = 100;
            _isFolder = isFolder;
        }
        /// <summary>
        /// Returns 32 uppercase hex characters from 16 random non-zero bytes, split into groups of
        /// 8-4-4-4-12 by dashes placed at 8, 13, 18 and 23.
        /// </summary>
        public static string GetBookmarkKey()
        {
            string reStr = "";
            byte[] b = new byte[16];

            new RNGCryptoServiceProvider().GetNonZeroBytes(b);
            reStr = BitConverter.ToString(b).Replace("-", "");

            // Each inserted dash moves the later positions along by one, which is why the step is
            // 5 and not 4.
            for (int pos = 8; pos <= 8 + 5 * 3; pos += 5)
            {
                reStr = reStr.Insert(pos, "-");
            }

            return reStr;
        }
        #region property
        /// <summary>
        /// Childrens of this folder.
        /// </summary>
        public List<Bookmark> Children
        {
            get { return _children; }
            set { _children = value; }
        }
        /// <summary>
        /// Childrens' count of this folder.
        /// </summary>
        public int ChildrenCount
        {
            get { return _childrenCount; }
            set { _childrenCount = value; }
        }
        /// <summary>
        /// Childrens keys of this folder,use to get the childrens collection.
        /// </summary>
        public List<string> ChildrenKeys
        {
            get { return _childrenKeys; }
            set { _childrenKeys = value; }
        }
        /// <summary>
        /// ID of self bookmark or folder.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Indicate whether it is a folder.
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
            // Setting this also sets RecordEntityName to the folder or bookmark entity name.
            // Assign RecordEntityName after IsFolder if a different value is needed.
            set 
            {
                _isFolder = value; 
                if (_isFolder) _recordEntityName = "com.apple.bookmarks.Folder";
                else _recordEntityName = "com.apple.bookmarks.Bookmark";
            }
        }
        /// <summary>
        /// Key of self folder or bookmark,use to set the children of a parent.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// Bookmark's title.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Parent folder ID.
        /// </summary>
        public int Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        /// <summary>
        /// Parent keys of this folder,use to get the parent folder.
        /// </summary>
        public List<string> ParentKeys
        {
            get { return _parentKeys; }
            set { _parentKeys = value; }
        }
        /// <summary>
        /// Position of self folder or bookmark,use to sort the bookmarks.
        /// </summary>
        public long Position
        {
            get { return _position; }
            set { _position = value; }
        }
        /// <summary>
        /// Entity name of record.
        /// </summary>
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set { _recordEntityName = value; }
        }
        /// <summary>
        /// Url of bookmark,null if it is a folder.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        /// <summary>
        /// bid
        /// </summary>
        public string BID
        {
            get { return _bid; }
            set { _bid = value; }
        }
        #endregion
        #region private field
        private List<Bookmark> _children;
        private int _childrenCount;
        private List<string> _childrenKeys;
        private int _id;
        private bool _isFolder;
        private string _key;
        private string _name;
        private int _parent;
        private List<string> _parentKeys;
        private long _position;
        private string _recordEntityName;
        private string _url;
        private string _bid;
        #endregion
    }
}
