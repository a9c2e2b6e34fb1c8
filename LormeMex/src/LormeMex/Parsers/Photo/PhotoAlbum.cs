using System.Collections.Generic;

namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// iOS 4/5 照片数据库读出的相册类型：kind 1000 相机胶卷，1504 全部照片，其他
    /// </summary>
    public enum PhotoAlbumType
    {
        CameraRoll,
        All,
        Others
    }

    /// <summary>
    /// iOS 4/5 照片数据库读出的一个相册及其照片
    /// </summary>
    public class PhotoAlbum
    {
        private readonly List<Photo> _photos = new List<Photo>();

        public int Key { get; set; }

        public string Title { get; set; }

        public PhotoAlbumType Type { get; set; }

        public List<Photo> Photos
        {
            get { return _photos; }
        }

        public void AddPhoto(Photo photo)
        {
            _photos.Add(photo);
        }
    }
}
