using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.SysLog;
using IPhoneConnector;
using LormeMex.Entity;
using LormeMex.Util;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 设备的照片库：/PhotoData/Photos.sqlite 中的相册 (ZGENERICALBUM) 与照片 (ZGENERICASSET)，
    /// 照片文件为 /&lt;ZDIRECTORY&gt;/&lt;ZFILENAME&gt;，缩略图在 /PhotoData/Thumbnails/V2/&lt;照片路径&gt;/ 下
    /// </summary>
    public class PhotoManager
    {
        private const string ThumbnailFolder = "/PhotoData/Thumbnails/V2";
        /// <summary>
        /// 读取的照片列；日期列按秒数读出
        /// </summary>
        private static readonly string[] AssetColumns = { "Z_PK", "ZKIND", "ZKINDSUBTYPE", "ZSAVEDASSETTYPE", "ZHASADJUSTMENTS", "ZDIRECTORY", "ZFILENAME",
            "ZUUID", "ZAVALANCHEUUID", "ZDURATION", "ZORIGINALFILENAME", "ZORIGINALFILESIZE" };
        private const string DateColumn = "ZDATECREATED";

        private IPod _ipod;
        /// <summary>
        /// 照片记录（列名 → 值），按拍摄时间排序
        /// </summary>
        private List<Dictionary<string, object>> _assets = new List<Dictionary<string, object>>();
        /// <summary>
        /// 相册 Z_PK → 相册中照片的 Z_PK
        /// </summary>
        private Dictionary<int, List<int>> _albumAssets = new Dictionary<int, List<int>>();
        private List<NewPhotoAlbum> _photoAlbumList = new List<NewPhotoAlbum>();
        private List<NewPhoto> _allPhotos = new List<NewPhoto>();

        /// <summary>
        /// 设备数据库中的相册
        /// </summary>
        public List<NewPhotoAlbum> PhotoAlbumList
        {
            get { return _photoAlbumList; }
        }

        /// <summary>
        /// 已读出的相册照片
        /// </summary>
        public List<NewPhoto> AllPhotos
        {
            get { return _allPhotos; }
        }

        /// <summary>
        /// 清空已读取的照片数据
        /// </summary>
        public void OnDisposable()
        {
            _ipod = null;
            _assets.Clear();
            _albumAssets.Clear();
            _photoAlbumList.Clear();
            _allPhotos.Clear();
        }

        /// <summary>
        /// 把设备的照片数据库拷到电脑，读出相册、照片及相册中的照片
        /// </summary>
        public void LoadDevicePhotoData(IPod ipod)
        {
            _ipod = ipod;
            ExtractDeviceDBFiles extract = new ExtractDeviceDBFiles(ipod, ExtractType.PhotoData);
            extract.StartExtract();
            if (string.IsNullOrEmpty(extract.NativeDbPath))
            {
                LogMessager.WriteInfo("The device has no photo library.");
                return;
            }
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + extract.NativeDbPath + ";Version=3;"))
            {
                connection.Open();
                ReadAssets(connection);
                ReadAlbums(connection);
                ReadAlbumAssets(connection);
            }
            LogMessager.WriteInfo(string.Format("Photo library: {0} albums, {1} photos.", _photoAlbumList.Count, _assets.Count));
        }

        private void ReadAssets(SqliteConnection connection)
        {
            List<string> assetColumns = GetColumns(connection, "ZGENERICASSET");
            List<string> extraColumns = GetColumns(connection, "ZADDITIONALASSETATTRIBUTES");
            // 各 iOS 版本的列不同：取照片表或附加属性表中有的列，都没有的为 null
            List<string> select = new List<string>();
            foreach (string column in AssetColumns.Concat(new string[] { DateColumn }))
            {
                string source = assetColumns.Contains(column) ? "a." + column : extraColumns.Contains(column) ? "b." + column : "null";
                if (column == DateColumn && source != "null")
                {
                    source = "cast(" + source + " as real)";
                }
                select.Add(source + " as " + column);
            }
            string sql = "select " + string.Join(",", select.ToArray())
                + " from ZGENERICASSET a left join ZADDITIONALASSETATTRIBUTES b on a.ZADDITIONALATTRIBUTES = b.Z_PK"
                + " where a.ZDIRECTORY is not null and a.ZFILENAME is not null order by a.ZDATECREATED, a.Z_PK";
            using (SqliteCommand cmd = new SqliteCommand(sql, connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    _assets.Add(row);
                }
            }
        }

        private void ReadAlbums(SqliteConnection connection)
        {
            using (SqliteCommand cmd = new SqliteCommand("select Z_PK, ZKIND, ZTITLE, ZUUID from ZGENERICALBUM order by Z_PK", connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    NewPhotoAlbum album = new NewPhotoAlbum();
                    album.Key = Convert.ToInt32(reader.GetValue(0));
                    album.AlbumKind = reader.IsDBNull(1) ? 0 : Convert.ToInt32(reader.GetValue(1));
                    album.Title = reader.IsDBNull(2) ? null : reader.GetString(2);
                    album.Uuid = ToGuid(reader.IsDBNull(3) ? null : reader.GetValue(3));
                    album.AlbumType = ToAlbumType(album.AlbumKind);
                    // 1550、1552 是电脑同步到设备的相册
                    album.IsDeviceAlbum = album.AlbumKind != 1550 && album.AlbumKind != 1552;
                    _photoAlbumList.Add(album);
                }
            }
        }

        /// <summary>
        /// 相册与照片的关联表 Z_nASSETS（表名随数据库版本变化）：含 ALBUMS 列与 ASSETS 列（不含 FOK）的表
        /// </summary>
        private void ReadAlbumAssets(SqliteConnection connection)
        {
            List<string> tables = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("select name from sqlite_master where type = 'table' and (name like 'Z__ASSETS' or name like 'Z___ASSETS')", connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(reader.GetString(0));
                }
            }
            foreach (string table in tables)
            {
                List<string> columns = GetColumns(connection, table);
                string albumColumn = columns.Find(c => c.Contains("ALBUMS"));
                string assetColumn = columns.Find(c => c.Contains("ASSETS") && !c.Contains("FOK"));
                if (albumColumn == null || assetColumn == null)
                {
                    continue;
                }
                using (SqliteCommand cmd = new SqliteCommand("select " + albumColumn + ", " + assetColumn + " from " + table, connection))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0) || reader.IsDBNull(1))
                        {
                            continue;
                        }
                        int albumKey = Convert.ToInt32(reader.GetValue(0));
                        if (!_albumAssets.ContainsKey(albumKey))
                        {
                            _albumAssets.Add(albumKey, new List<int>());
                        }
                        _albumAssets[albumKey].Add(Convert.ToInt32(reader.GetValue(1)));
                    }
                }
                return;
            }
        }

        private static List<string> GetColumns(SqliteConnection connection, string table)
        {
            List<string> columns = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA table_info('" + table + "')", connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader["name"].ToString());
                }
            }
            return columns;
        }

        /// <summary>
        /// ZKIND：1000 相机胶卷，1552 照片图库，1505 我的照片流，2 共享相册，1550 普通相册
        /// </summary>
        private static AlbumTypeEnum ToAlbumType(int kind)
        {
            switch (kind)
            {
                case 1000:
                    return AlbumTypeEnum.CameraRoll;
                case 1552:
                    return AlbumTypeEnum.PhotoLibrary;
                case 1505:
                    return AlbumTypeEnum.PhotoStream;
                case 2:
                    return AlbumTypeEnum.PhotoShare;
                case 1550:
                    return AlbumTypeEnum.CustomerAlbum;
                default:
                    return AlbumTypeEnum.Other;
            }
        }

        private static Guid ToGuid(object value)
        {
            byte[] bytes = value as byte[];
            if (bytes != null && bytes.Length == 16)
            {
                return new Guid(bytes);
            }
            Guid guid;
            return value != null && Guid.TryParse(value.ToString(), out guid) ? guid : Guid.Empty;
        }

        private static long ToLong(object value)
        {
            return value == null ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// 由照片记录生成发给客户端的照片；album 为照片所在的相册（可为 null）
        /// </summary>
        private NewPhoto CreatePhoto(Dictionary<string, object> row, NewPhotoAlbum album)
        {
            NewPhoto photo = new NewPhoto();
            photo.Key = (int)ToLong(row["Z_PK"]);
            if (album != null)
            {
                photo.AlbumKey = album.Key;
                photo.AlbumTitle = album.Title;
            }
            photo.Directory = row["ZDIRECTORY"].ToString();
            // 文件名为 .mov 的是视频
            photo.FileName = row["ZFILENAME"].ToString();
            photo.FilePath = "/" + photo.Directory.Trim('/') + "/" + photo.FileName;
            photo.ThumbnailImageDirectory = ThumbnailFolder + photo.FilePath;
            photo.zoriginalfilename = row["ZORIGINALFILENAME"] as string;
            // 子类型 1 为全景照片
            photo.KindSubtype = (int)ToLong(row["ZKINDSUBTYPE"]);
            if (ToLong(row["ZKIND"]) == 1)
            {
                photo.IsVideo = true;
                photo.AlbumType = AlbumTypeEnum.Video;
            }
            // ZSAVEDASSETTYPE：256 电脑同步的照片，2 云照片
            photo.assettype = ToLong(row["ZSAVEDASSETTYPE"]);
            photo.IsICloudPhoto = photo.assettype == 2;
            photo.IsEdit = ToLong(row["ZHASADJUSTMENTS"]) != 0;
            photo.ZDURATION = row["ZDURATION"] == null ? 0 : Convert.ToDouble(row["ZDURATION"]);
            photo.FileSize = ToLong(row["ZORIGINALFILESIZE"]);
            photo.ZAVALANCHEUUID = row["ZAVALANCHEUUID"] as string;
            photo.Uuid = ToGuid(row["ZUUID"]);
            object created = row[DateColumn];
            photo.HasTime = created != null;
            if (photo.HasTime)
            {
                // 2001-01-01 起的秒数；显示为设备所在时区的时间
                photo.CreateDate = Convert.ToDecimal(created);
                photo.CreateTime = Helpers.GetDateTimeFromTimeStamp2001((uint)Convert.ToDouble(created))
                    .AddSeconds(_ipod.DeviceInfo.TimeZoneOffsetFromUTC).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return photo;
        }

        /// <summary>
        /// 相册中的照片（按拍摄时间）；不在设备数据库中的相册没有照片
        /// </summary>
        public List<NewPhoto> GetPhotoInfoByAlbum(NewPhotoAlbum album)
        {
            List<NewPhoto> photos = new List<NewPhoto>();
            List<int> keys;
            if (_albumAssets.TryGetValue(album.Key, out keys))
            {
                foreach (Dictionary<string, object> row in _assets)
                {
                    if (keys.Contains((int)ToLong(row["Z_PK"])))
                    {
                        photos.Add(CreatePhoto(row, album));
                    }
                }
            }
            album.VideoCount = photos.Count(p => p.IsVideo);
            return photos;
        }

        /// <summary>
        /// 设备上某一类的照片：Live 实况照片，Gif 动图，Padder 屏幕快照，PLVideo 全部视频，PLPhoto 全部照片，
        /// 其他类型按照片的 AlbumType（Video、Panoramas）
        /// </summary>
        public List<NewPhoto> GetPhotoInfoByAlbumType(AlbumTypeEnum albumType)
        {
            List<NewPhoto> photos = new List<NewPhoto>();
            foreach (Dictionary<string, object> row in _assets)
            {
                NewPhoto photo = CreatePhoto(row, null);
                bool isType;
                switch (albumType)
                {
                    case AlbumTypeEnum.Live:
                        isType = photo.KindSubtype == 2;
                        break;
                    case AlbumTypeEnum.Gif:
                        isType = Path.GetExtension(photo.FileName).ToLower() == ".gif";
                        break;
                    case AlbumTypeEnum.Padder:
                        isType = photo.KindSubtype == 10;
                        break;
                    case AlbumTypeEnum.PLVideo:
                        isType = photo.IsVideo;
                        break;
                    case AlbumTypeEnum.PLPhoto:
                        isType = !photo.IsVideo;
                        break;
                    default:
                        isType = photo.AlbumType == albumType;
                        break;
                }
                if (isType)
                {
                    photos.Add(photo);
                }
            }
            return photos;
        }

        /// <summary>
        /// 连拍：ZAVALANCHEUUID 相同的照片各成一个相册
        /// </summary>
        public List<NewPhotoAlbum> GetPhotoBurstsAlbums()
        {
            List<NewPhotoAlbum> albums = new List<NewPhotoAlbum>();
            List<NewPhoto> photos = _assets.Select(row => CreatePhoto(row, null)).Where(p => !string.IsNullOrEmpty(p.ZAVALANCHEUUID)).ToList();
            foreach (IGrouping<string, NewPhoto> burst in photos.GroupBy(p => p.ZAVALANCHEUUID))
            {
                NewPhotoAlbum album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.PhotoBursts, IsDeviceAlbum = true, isRead = true };
                album.Uuid = ToGuid(burst.Key);
                album.PhotoList = burst.ToList();
                albums.Add(album);
            }
            return albums;
        }

        /// <summary>
        /// 全景照片（iOS 6 起才有）：album 为 null 时为设备上全部的全景照片；version 为 iOS 主版本号
        /// </summary>
        public List<NewPhoto> GetPhotoPanoramasInfo(NewPhotoAlbum album, string version)
        {
            int major;
            if (int.TryParse(version, out major) && major < 6)
            {
                return new List<NewPhoto>();
            }
            if (album == null)
            {
                return GetPhotoInfoByAlbumType(AlbumTypeEnum.Panoramas);
            }
            return GetPhotoInfoByAlbum(album).FindAll(p => p.AlbumType == AlbumTypeEnum.Panoramas);
        }

        /// <summary>
        /// 相册中照片的 Key；Key 为 -999 的分类相册按其类型取照片；未知的相册为空
        /// </summary>
        public List<int> GetPhotoKeysByAlbum(int key, AlbumTypeEnum albumType)
        {
            List<int> keys;
            if (_albumAssets.TryGetValue(key, out keys))
            {
                return new List<int>(keys);
            }
            if (key == -999)
            {
                return GetPhotoInfoByAlbumType(albumType).Select(p => p.Key).ToList();
            }
            return new List<int>();
        }

        /// <summary>
        /// 设备删除照片后，从已读取的数据中去掉这张照片
        /// </summary>
        public void DeletePhotos(int photoKey)
        {
            _assets.RemoveAll(row => ToLong(row["Z_PK"]) == photoKey);
            foreach (List<int> keys in _albumAssets.Values)
            {
                keys.RemoveAll(k => k == photoKey);
            }
            _allPhotos.RemoveAll(p => p.Key == photoKey);
            foreach (NewPhotoAlbum album in _photoAlbumList)
            {
                if (album.PhotoList != null)
                {
                    album.PhotoList.RemoveAll(p => p.Key == photoKey);
                }
            }
        }

        /// <summary>
        /// 照片的缩略图数据：缩略图文件夹中最小的（isLarge 为 true 时最大的）文件；isOriginal 为 true 时为照片文件本身。
        /// 没有缩略图时为 null
        /// </summary>
        public byte[] GetPhotoThumbnailData(string filePath, string thumbnailImageDirectory, bool isOriginal, bool isLarge = false)
        {
            if (isOriginal)
            {
                return ReadDeviceFile(filePath);
            }
            List<FileInfoEntity> files = _ipod.FileSystem.GetAllFiles(thumbnailImageDirectory);
            if (files == null || files.Count == 0)
            {
                LogMessager.WriteInfo("No thumbnail for " + filePath);
                return null;
            }
            files = files.OrderBy(f => f.FileSize).ToList();
            return ReadDeviceFile((isLarge ? files.Last() : files.First()).FilePath);
        }

        private byte[] ReadDeviceFile(string devicePath)
        {
            using (IPhoneFile file = new IPhoneFile(_ipod.iPhoneObject, devicePath, OpenMode.Read))
            {
                byte[] data = new byte[file.Length];
                int read = 0;
                int count;
                while (read < data.Length && (count = file.Read(data, read, data.Length - read)) > 0)
                {
                    read += count;
                }
                return data;
            }
        }
    }
}
