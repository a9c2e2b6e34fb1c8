/*
 * Holds the fields of one photo or video entry, mostly as plain get/set properties with no
 * validation. Two setters also change other state: FileName marks .mov files as video, and
 * KindSubtype 1 sets the album type to Panoramas. The order in which properties are set therefore
 * decides the final AlbumType.
 */
using System;

namespace LormeMex.Parsers.Photo
{
    public class NewPhoto
    {
        private int _albumKey;
        private string _albumTitle;
        private AlbumTypeEnum _albumType;
        private decimal _createDate;
        /// <summary>
        /// Unlike the other string fields, this one starts as an empty string rather than null.
        /// </summary>
        private string _createTime = "";
        private string _directory;
        private string _fileName;
        private string _filePath;
        private long _fileSize;
        private byte[] _imageBytes;
        public bool IsEdit;
        private bool _isVideo;
        private int _key;
        private int _kindSubtype;
        private long _originalHeigth;
        private long _originalWidth;
        private PhotoTypeEnum _photoType;
        public bool HasTime;
        private string _thumbnailImageDirectory;
        private Guid _uuid;
        /// <summary>
        /// A public field that the assettype property also reads and writes, so both reach the same
        /// value.
        /// </summary>
        public long _assettype;
        private string _zoriginalfilename;
        public double ZDURATION = 0;

        #region Property

        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        public string AlbumTitle
        {
            get { return _albumTitle; }
            set { _albumTitle = value; }
        }

        /// <summary>
        /// The FileName and KindSubtype setters also write this value, and a direct assignment made
        /// after them overrides what they set.
        /// </summary>
        public AlbumTypeEnum AlbumType
        {
            get { return _albumType; }
            set { _albumType = value; }
        }

        public decimal CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        public string CreateTime
        {
            get { return _createTime; }
            set { _createTime = value; }
        }

        public string Directory
        {
            get { return _directory; }
            set { _directory = value; }
        }

        /// <summary>
        /// A name ending in .mov in any letter case, such as IMG_1.MOV, sets AlbumType to Video and
        /// IsVideo to true. Any other name leaves both unchanged, so a later non-.mov name does not
        /// clear them.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                if (!string.IsNullOrEmpty(_fileName) && _fileName.ToLower().EndsWith(".mov"))
                {
                    AlbumType = AlbumTypeEnum.Video;
                    IsVideo = true;
                }
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { _imageBytes = value; }
        }

        public bool IsVideo
        {
            get { return _isVideo; }
            set { _isVideo = value; }
        }

        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// A value of 1 sets AlbumType to Panoramas, overwriting Video if FileName was set first,
        /// while IsVideo stays true. Other values leave AlbumType as it is.
        /// </summary>
        public int KindSubtype
        {
            get { return _kindSubtype; }
            set
            {
                _kindSubtype = value;
                if (_kindSubtype == 1)
                {
                    AlbumType = AlbumTypeEnum.Panoramas;
                }
            }
        }

        public long OriginalHeigth
        {
            get { return _originalHeigth; }
            set { _originalHeigth = value; }
        }

        public long OriginalWidth
        {
            get { return _originalWidth; }
            set { _originalWidth = value; }
        }

        public PhotoTypeEnum PhotoType
        {
            get { return _photoType; }
            set { _photoType = value; }
        }

        public string ThumbnailImageDirectory
        {
            get { return _thumbnailImageDirectory; }
            set { _thumbnailImageDirectory = value; }
        }

        public Guid Uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        public long assettype
        {
            get { return _assettype; }
            set { _assettype = value; }
        }

        public string zoriginalfilename
        {
            get { return _zoriginalfilename; }
            set { _zoriginalfilename = value; }
        }

        public  string ZAVALANCHEUUID
        {
            get;
            set;
        }

        public bool IsICloudPhoto
        {
            get;
            set;
        }

        #endregion Property
    }
}
