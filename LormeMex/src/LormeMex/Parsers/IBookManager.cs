using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BriviTec.Plist;
using BriviTec.SysLog;
using IPhoneConnector;
using LormeMex.DataTypes;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Transfer.Util;

namespace LormeMex.Parsers
{
    /// <summary>
    /// 设备上的书籍：/Books/Books.plist 与 /Books/Purchases/Purchases.plist 中的书，
    /// 以及媒体库中的 Books、PDFBooks；封面取自 /Books/Thumbnails/&lt;Persistent ID&gt;.png
    /// </summary>
    public class IBookManager
    {
        private const string PurchasesPlist = "/Books/Purchases/Purchases.plist";
        private IPod _iPod;
        private List<Track> _bookTracks = new List<Track>();

        public List<Track> BookTracks
        {
            get { return _bookTracks; }
        }

        public void initIBookManager(IPod pod)
        {
            _iPod = pod;
        }

        /// <summary>
        /// 重新读取设备上的书籍
        /// </summary>
        public void RefreshBooksData()
        {
            List<Track> books = new List<Track>();
            using (iBookPlistParse parse = new iBookPlistParse())
            {
                AddBooks(books, parse.ParsePlist(_iPod), "/Books", false);
            }
            if (_iPod.FileSystem.FileExists(PurchasesPlist))
            {
                string localPath = Path.Combine(_iPod.Session.TempFilesPath, "Purchases.plist");
                _iPod.FileSystem.CopyFileFromDevice(PurchasesPlist, localPath);
                AddBooks(books, PListReadWrite.readPlist(localPath) as Dictionary<string, object>, "/Books/Purchases", true);
                File.Delete(localPath);
            }
            foreach (Track track in _iPod.Tracks.BindingList)
            {
                if ((track.MediaType == MediaType.Books || track.MediaType == MediaType.PDFBooks)
                    && books.Find(b => b.PersistentID == track.PersistentID) == null)
                {
                    books.Add(track);
                }
            }
            _bookTracks = books;
        }

        private void AddBooks(List<Track> books, Dictionary<string, object> plist, string folder, bool purchased)
        {
            List<object> items = plist != null && plist.ContainsKey("Books") ? plist["Books"] as List<object> : null;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                Dictionary<string, object> book = item as Dictionary<string, object>;
                if (book == null)
                {
                    continue;
                }
                Track track = new Track();
                track.PersistentID = GetValue(book, "Persistent ID") ?? "";
                track.DBId = ParsePersistentID(track.PersistentID);
                track.Title = GetValue(book, "Name");
                track.Artist = GetValue(book, "Artist");
                track.Album = GetValue(book, "Album");
                track.Genre = GetValue(book, "Genre");
                track.PackageHash = GetValue(book, "Package Hash");
                string path = GetValue(book, "Path");
                if (!string.IsNullOrEmpty(path))
                {
                    track.FilePath = path.StartsWith("/") ? path : folder + "/" + path;
                }
                string extension = GetValue(book, "Extension") ?? Path.GetExtension(path ?? "").TrimStart('.');
                track.MediaType = string.Equals(extension, "pdf", StringComparison.OrdinalIgnoreCase) ? MediaType.PDFBooks : MediaType.Books;
                track.IsPurchaseFile = purchased || (path != null && path.Contains("Purchases"));
                // 书架上列出的书都显示
                track.IsShow = true;
                track.BookSize = track.FilePath == null ? 0 : GetItemSize(track.FilePath);
                track.FileIsExist = track.BookSize > 0;
                track._NewfileSize = new IPodTrackSize(track.BookSize);
                track.FileSize = track._NewfileSize;
                track.FileType = extension;
                track.ArtworkByteData = ReadThumbnail(track.PersistentID);
                books.Add(track);
            }
        }

        private static string GetValue(Dictionary<string, object> book, string key)
        {
            return book.ContainsKey(key) && book[key] != null ? book[key].ToString() : null;
        }

        /// <summary>
        /// Persistent ID 为十进制或十六进制文本
        /// </summary>
        private static long ParsePersistentID(string persistentID)
        {
            long dbId;
            ulong hex;
            if (long.TryParse(persistentID, out dbId))
            {
                return dbId;
            }
            if (ulong.TryParse(persistentID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
            {
                return (long)hex;
            }
            return 0;
        }

        /// <summary>
        /// 文件的大小；以文件夹存放的 .epub 为其中全部文件之和；不存在为 0
        /// </summary>
        private long GetItemSize(string path)
        {
            IPhoneFileInfo info = _iPod.iPhoneObject.GetFileInfo(path);
            if (info == null)
            {
                return 0;
            }
            if (info.Type == FileType.File)
            {
                return info.Size;
            }
            long size = 0;
            foreach (IPhoneFileInfo item in _iPod.iPhoneObject.GetItemsInDirectory(path, DirectoryItems.All))
            {
                size += GetItemSize(item.Path);
            }
            return size;
        }

        private byte[] ReadThumbnail(string persistentID)
        {
            string path = "/Books/Thumbnails/" + persistentID + ".png";
            if (persistentID.Length == 0 || persistentID.IndexOfAny(new[] { '/', '\\' }) >= 0 || !_iPod.FileSystem.FileExists(path))
            {
                return null;
            }
            try
            {
                using (IPhoneFile file = new IPhoneFile(_iPod.iPhoneObject, path, OpenMode.Read))
                using (MemoryStream buffer = new MemoryStream())
                {
                    file.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("Read book thumbnail error:" + ex.Message);
                return null;
            }
        }
    }
}
