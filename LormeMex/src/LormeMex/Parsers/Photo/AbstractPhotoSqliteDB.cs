/*
 * Reads photo albums and their photos from a SQLite photo library file into PhotoAlbum objects. A
 * subclass supplies the query through CreateAllAlbumSql. GetPhotoAlbumList opens a connection,
 * runs that query, folds its flat rows into albums and then closes the connection. The row layout
 * is a fixed contract: column 0 is the album key, 1 the album kind, 2 the album title and 3 to 15
 * the photo fields, with rows sorted by album key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Photo
{
    public abstract class AbstractPhotoSqliteDB
    {
        protected string _photoLibraryFile = "";
        /// <summary>
        /// Replaced by a new connection on every GetPhotoAlbumList call and closed at the end of
        /// that call.
        /// </summary>
        protected SqliteConnection _photoLibraryConnection;
        public AbstractPhotoSqliteDB(string dbPath)
        {
            _photoLibraryFile = dbPath;
        }
        private void closeDB()
        {
            _photoLibraryConnection.Close();
            _photoLibraryConnection.Dispose();
        }
        private void connectionDB()
        {
            _photoLibraryConnection = new SqliteConnection("Data Source=" + _photoLibraryFile + ";Version=3;");
            _photoLibraryConnection.Open();
        }
        /// <summary>
        /// Rows must follow the column layout read below and be sorted by album key, because
        /// grouping compares each row only with the row before it.
        /// </summary>
        protected abstract string CreateAllAlbumSql();
        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            connectionDB();
            List<PhotoAlbum> albumlist = new List<PhotoAlbum>();

            // Starts at -1 so that the first row opens a new album.
            int albumKey = -1;
            PhotoAlbum album = null;
            using (SqliteCommand dbCommand = new SqliteCommand(CreateAllAlbumSql(), _photoLibraryConnection))
            {
                using (var reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A new key closes the current album, so rows of one album that are not
                        // adjacent would produce that album twice.
                        if (albumKey != reader.GetInt32(0))
                        {
                            if (album != null)
                            {
                                albumlist.Add(album);
                            }
                            album = new PhotoAlbum();
                            album.Key = reader.GetInt32(0);
                            if (!reader.IsDBNull(2))
                            {
                                album.Title = reader.GetString(2);
                            }
                            // Kind 1000 maps to CameraRoll, 1504 maps to All, and any other kind
                            // maps to Others.
                            if (reader.GetInt32(1) == 1000)
                            {
                                album.Type = PhotoAlbumType.CameraRoll;
                            }
                            else if (reader.GetInt32(1) == 1504)
                            {
                                album.Type = PhotoAlbumType.All;
                            }
                            else
                            {
                                album.Type = PhotoAlbumType.Others;
                            }
                            albumKey = album.Key;
                        }
                        // A NULL filename marks an album row without a photo, as an outer join
                        // produces, so the album is kept but stays empty.
                        if (!reader.IsDBNull(11))
                        {
                            Photo photo = new Photo();
                            photo.setType(reader.GetInt32(3));
                            photo.Title = reader.GetString(4);
                            photo.CaptureTime = reader.GetDouble(5);
                            photo.Width = reader.GetInt32(6);
                            photo.Height = reader.GetInt32(7);
                            photo.ThumbnailIndex = reader.GetInt32(8);
                            photo.setOrientation(reader.GetInt32(9));
                            photo.Directory = reader.GetString(10);
                            photo.Filename = reader.GetString(11);
                            photo.Duration = reader.GetDouble(12);
                            photo.RecordModDate = reader.GetFloat(13);
                            photo.FileSize = reader.GetInt64(14);
                            photo.IsZDB = reader.GetBoolean(15);
                            album.AddPhoto(photo);
                        }
                    }
                    // The last album is only added here, and an empty result gives an empty list.
                    if (album != null)
                    {
                        albumlist.Add(album);
                    }
                }
            }
            closeDB();
            return albumlist;
        }
    }
}
