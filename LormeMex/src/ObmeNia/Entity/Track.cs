/*
 * Describes one library item, such as a song, video, book or app package, as settable fields plus
 * values derived from them. Assigning Location is the one property with a side effect. When the
 * path is an existing file ending in .ipa, GetApplicationData extracts iTunesMetadata.plist from
 * the package into a new temp folder. It fills AppKey, AppName and AppVersion from that plist,
 * sets Size to the package length and deletes the extracted plist. FileSize, MediaTime, ToolTip,
 * IsBooks, IsMediaFile and VideoImg are recomputed on each read, and IsExist and ToolTip also
 * check the disk.
 */
using ObmeNia.LibraryWriteData;
using ObmeNia.Util;
using BriviTec;
using BriviTec.Plist;
using BriviTec.SysLog;
using BriviTec.Tool;
using System;
using System.Collections.Generic;
using System.IO;

namespace ObmeNia.Entity
{
    public class Track
    {
        private string _album = "";

        private byte[] _albumPersistentid;

        private string _appKey = "";

        private string _appName = "";

        private string _appVersion = "";

        private string _artist = "";

        private int _bitrate;

        private string _dateadded = "";

        private string _datemodified = "";

        private int _filefoldercount;

        private string _fileSize = "";

        private string _genre = "";

        private bool _isBooks;

        private bool _isVideo;

        private string _isVideoName;

        private string _ituneskeywords = "";

        private string _itunessubtitle = "";

        private string _kind = "";

        private int _lastplaydate;

        private int _libraryfoldercount;

        private string _localurl = "";

        private string _location = "";

        /// <summary>
        /// Public backing value for MediaType; any int is accepted, and MediaType casts it to
        /// ItlMediaType without checking that it names a member.
        /// </summary>
        public int _mediaTypeInt;

        private string _name = "";

        private string _persistentid = "";

        private int _playcount;

        /// <summary>
        /// Stays null until assigned; no list is created by default.
        /// </summary>
        private List<Playlist> playlistlist;

        private string _podcasturl = "";

        private int _rating;

        private int _samplerate;

        private int _size;

        private string _summary = "";

        private string _toolTip;

        private long _totaltime;

        private int _trackid;

        private string _tracktype = "";

        private string _url = "";

        private bool _videoImg;

        private short _year;

        public string Album
        {
            get
            {
                return this._album;
            }
            set
            {
                this._album = value;
            }
        }

        public byte[] AlbumPersistentid
        {
            get
            {
                return this._albumPersistentid;
            }
            set
            {
                this._albumPersistentid = value;
            }
        }

        public string AppKey
        {
            get
            {
                return this._appKey;
            }
            set
            {
                this._appKey = value;
            }
        }

        public string AppName
        {
            get
            {
                return this._appName;
            }
            set
            {
                this._appName = value;
            }
        }

        public string AppVersion
        {
            get
            {
                return this._appVersion;
            }
            set
            {
                this._appVersion = value;
            }
        }

        public string Artist
        {
            get
            {
                return this._artist;
            }
            set
            {
                this._artist = value;
            }
        }

        public int Bitrate
        {
            get
            {
                return this._bitrate;
            }
            set
            {
                this._bitrate = value;
            }
        }

        public string Dateadded
        {
            get
            {
                return this._dateadded;
            }
            set
            {
                this._dateadded = value;
            }
        }

        public string Datemodified
        {
            get
            {
                return this._datemodified;
            }
            set
            {
                this._datemodified = value;
            }
        }

        public int Filefoldercount
        {
            get
            {
                return this._filefoldercount;
            }
            set
            {
                this._filefoldercount = value;
            }
        }

        /// <summary>
        /// The text is computed from Size on every read, through CommonTools.GetFileSizeString with
        /// 1 as its second argument.
        /// </summary>
        public string FileSize
        {
            get
            {
                return CommonTools.GetFileSizeString(this._size, 1);
            }
            set
            {
                this._fileSize = value;
            }
        }

        public string Genre
        {
            get
            {
                return this._genre;
            }
            set
            {
                this._genre = value;
            }
        }

        /// <summary>
        /// True for ItlMediaType.PDFBooks and ItlMediaType.Books only.
        /// </summary>
        public bool IsBooks
        {
            get
            {
                if (this.MediaType != ItlMediaType.PDFBooks && this.MediaType != ItlMediaType.Books)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks the disk on every read, so the answer can change between calls; an empty or null
        /// Location gives false.
        /// </summary>
        public bool IsExist
        {
            get
            {
                return File.Exists(this.Location);
            }
        }

        /// <summary>
        /// Only the text .ipa, found anywhere after the first character regardless of case, makes
        /// this false. C:\a.IPA gives index 4 and so false, while an empty Location, or one that
        /// begins with .ipa (index 0), still counts as a media file.
        /// </summary>
        public bool IsMediaFile
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Location) && this.Location.IndexOf(".ipa", StringComparison.InvariantCultureIgnoreCase) > 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsVideo
        {
            get
            {
                return this._isVideo;
            }
            set
            {
                this._isVideo = value;
            }
        }

        /// <summary>
        /// Empty unless IsVideo is true.
        /// </summary>
        public string IsVideoName
        {
            get
            {
                if (this.IsVideo)
                {
                    return "It's a vedio file";
                }
                return "";
            }
        }

        public string Ituneskeywords
        {
            get
            {
                return this._ituneskeywords;
            }
            set
            {
                this._ituneskeywords = value;
            }
        }

        public string Itunessubtitle
        {
            get
            {
                return this._itunessubtitle;
            }
            set
            {
                this._itunessubtitle = value;
            }
        }

        public string Kind
        {
            get
            {
                return this._kind;
            }
            set
            {
                this._kind = value;
            }
        }

        public int Lastplaydate
        {
            get
            {
                return this._lastplaydate;
            }
            set
            {
                this._lastplaydate = value;
            }
        }

        public int Libraryfoldercount
        {
            get
            {
                return this._libraryfoldercount;
            }
            set
            {
                this._libraryfoldercount = value;
            }
        }

        public string Localurl
        {
            get
            {
                return this._localurl;
            }
            set
            {
                this._localurl = value;
            }
        }

        /// <summary>
        /// Every assignment, even a repeat of the same path, reruns GetApplicationData, which may
        /// unzip from the package and overwrite AppKey, AppName, AppVersion and Size.
        /// </summary>
        public string Location
        {
            get
            {
                return this._location;
            }
            set
            {
                // The field must be stored before the call, because GetApplicationData reads
                // _location rather than taking a parameter.
                this._location = value;
                this.GetApplicationData();
            }
        }

        /// <summary>
        /// Formatted from Totaltime by UtilTool.GetTimeString on each read.
        /// </summary>
        public string MediaTime
        {
            get
            {
                return UtilTool.GetTimeString(this.Totaltime);
            }
        }

        public ItlMediaType MediaType
        {
            get
            {
                return (ItlMediaType)this._mediaTypeInt;
            }
            set
            {
                this._mediaTypeInt = (int)value;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Persistentid
        {
            get
            {
                return this._persistentid;
            }
            set
            {
                this._persistentid = value;
            }
        }

        public int Playcount
        {
            get
            {
                return this._playcount;
            }
            set
            {
                this._playcount = value;
            }
        }

        public List<Playlist> Playlistlist
        {
            get
            {
                return this.playlistlist;
            }
            set
            {
                this.playlistlist = value;
            }
        }

        public string Podcasturl
        {
            get
            {
                return this._podcasturl;
            }
            set
            {
                this._podcasturl = value;
            }
        }

        public int Rating
        {
            get
            {
                return this._rating;
            }
            set
            {
                this._rating = value;
            }
        }

        public int Samplerate
        {
            get
            {
                return this._samplerate;
            }
            set
            {
                this._samplerate = value;
            }
        }

        public int Size
        {
            get
            {
                return this._size;
            }
            set
            {
                this._size = value;
            }
        }

        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                this._summary = value;
            }
        }

        /// <summary>
        /// Rebuilt on each read from a title line and a size line. A video line is added when
        /// IsVideo is set, and a missing-file line when Location is not on disk; each added line
        /// starts with a newline and a space.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string str = "";
                str = str + string.Format(" Title: {0}\n Size:{1}", this.Name, this.FileSize);
                if (this.IsVideo)
                {
                    str = str + "\n " + this.IsVideoName;
                }
                if (!File.Exists(this.Location))
                {
                    str = string.Concat(str, "\n file doesn't exist!");
                }
                return str;
            }
        }

        public long Totaltime
        {
            get
            {
                return this._totaltime;
            }
            set
            {
                this._totaltime = value;
            }
        }

        public int Trackid
        {
            get
            {
                return this._trackid;
            }
            set
            {
                this._trackid = value;
            }
        }

        public string Tracktype
        {
            get
            {
                return this._tracktype;
            }
            set
            {
                this._tracktype = value;
            }
        }

        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }

        /// <summary>
        /// True only when IsVideo is set and MediaType is iTunesUGroup, iTunesU, iTunesUVideo,
        /// VideoPodcast or MusicVideo; every other type returns false whatever IsVideo says.
        /// </summary>
        public bool VideoImg
        {
            get
            {
                if (this.MediaType != ItlMediaType.iTunesUGroup && this.MediaType != ItlMediaType.iTunesU && this.MediaType != ItlMediaType.iTunesUVideo && this.MediaType != ItlMediaType.VideoPodcast && this.MediaType != ItlMediaType.MusicVideo)
                {
                    return false;
                }
                return this.IsVideo;
            }
        }

        public short Year
        {
            get
            {
                return this._year;
            }
            set
            {
                this._year = value;
            }
        }

        public Track()
        {
        }

        /// <summary>
        /// Reads app metadata from the package at _location, returning without changes when the
        /// path is empty, missing on disk, or does not end in .ipa. This EndsWith is
        /// case-sensitive, so a path ending in .IPA is not read, although IsMediaFile treats it as
        /// an app. Failures in extraction, sizing or parsing are logged, not thrown.
        /// </summary>
        private void GetApplicationData()
        {
            if (string.IsNullOrEmpty(this._location))
            {
                return;
            }
            if (!File.Exists(this._location))
            {
                return;
            }
            if (!this._location.EndsWith(".ipa"))
            {
                return;
            }
            // A hyphen-free GUID names a fresh temp folder on every call, so reading several
            // packages never shares one extraction folder.
            string programTempPath = CommonTools.GetProgramTempPath(Guid.NewGuid().ToString().Replace("-", ""));
            if (!programTempPath.EndsWith("\\"))
            {
                programTempPath = string.Concat(programTempPath, "\\");
            }
            string str = Path.Combine(programTempPath, "AppMetadata");
            string str1 = "";
            int num = 0;
            try
            {
                // Extracts only iTunesMetadata.plist into the AppMetadata folder; the returned
                // path is checked with File.Exists below, so an empty or missing result ends the
                // method.
                str1 = ZipClass.UnZipExtractMetadata(this._location, "iTunesMetadata.plist", str, "");
            }
            catch (Exception exception)
            {
                // num changes only when extraction throws, which is how the check below tells a
                // thrown extraction from one that returned.
                num = -1;
                LogMessager.WriteInfo(string.Concat("Un Make Zip Single File iTunesMetadata.plist is Error. Exception:", exception.Message));
            }
            if (num != 0)
            {
                LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Error.");
                return;
            }
            if (!File.Exists(str1))
            {
                LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Not Exist");
                return;
            }
            FileInfo fileInfo = null;
            try
            {
                fileInfo = new FileInfo(str1);
                // Size here is the package's length, or 0 for an empty plist, and a length above
                // int.MaxValue would not fit this cast.
                this.Size = (fileInfo.Length > 0 ? (int)new FileInfo(this._location).Length : 0);
            }
            catch (Exception exception1)
            {
                // Any failure reading either length sets Size to 0.
                this.Size = 0;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception1.StackTrace, exception1.Message), LogMessager.LogMessageType.Error);
            }
            // An empty or unreadable plist stops here, before parsing, and the extracted file is
            // left in place. The plist's own length decides this, not the package's.
            if (fileInfo == null || fileInfo.Length <= 0)
            {
                return;
            }
            Dictionary<string, object> item = null;
            try
            {
                // A plist root that is not a dictionary makes the cast throw; the catch then
                // leaves item null, so no app field changes.
                item = (Dictionary<string, object>)PListReadWrite.readPlist(str1);
            }
            catch (Exception exception2)
            {
                item = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception2.StackTrace, exception2.Message), LogMessager.LogMessageType.Error);
            }
            // An empty dictionary leaves AppKey, AppName and AppVersion as they were, and so does
            // a missing key for each field.
            if (item != null && item.Count > 0)
            {
                if (item.ContainsKey("softwareVersionBundleId"))
                {
                    this.AppKey = (item["softwareVersionBundleId"] != null ? item["softwareVersionBundleId"].ToString() : "");
                }
                // playlistName wins whenever the key exists, even with an empty value; itemName is
                // read only when playlistName is absent.
                if (item.ContainsKey("playlistName"))
                {
                    this.AppName = (item["playlistName"] != null ? item["playlistName"].ToString() : "");
                }
                else if (item.ContainsKey("itemName"))
                {
                    this.AppName = (item["itemName"] != null ? item["itemName"].ToString() : "");
                }
                // The short version is kept when System.Version can parse it, which needs two to
                // four numeric parts. 1.2.3 is kept, while 5 or 1.2 beta throws and is replaced by
                // bundleVersion when that key exists, or else kept as it is.
                if (item.ContainsKey("bundleShortVersionString"))
                {
                    this.AppVersion = (item["bundleShortVersionString"] != null ? item["bundleShortVersionString"].ToString() : "");
                    try
                    {
                        // The parsed Version is not kept; the constructor call only tests the
                        // format.
                        Version version = new Version(this.AppVersion);
                    }
                    catch
                    {
                        if (item.ContainsKey("bundleVersion"))
                        {
                            this.AppVersion = (item["bundleVersion"] != null ? item["bundleVersion"].ToString() : "");
                        }
                    }
                }
                else if (item.ContainsKey("bundleVersion"))
                {
                    this.AppVersion = (item["bundleVersion"] != null ? item["bundleVersion"].ToString() : "");
                }
            }
            // The extracted plist is deleted whether or not parsing succeeded; a failed delete is
            // only logged.
            try
            {
                File.Delete(str1);
            }
            catch (Exception exception3)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception3.StackTrace, exception3.Message), LogMessager.LogMessageType.Error);
            }
        }
    }
}
