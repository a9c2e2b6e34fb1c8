using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 发给客户端的一个相册
    /// </summary>
    public class NewPhotoAlbum
    {
        /// <summary>
        /// 相册的 Z_PK；不是读自设备数据库的相册为 -999
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// 相册的 ZKIND
        /// </summary>
        public int AlbumKind { get; set; }

        public AlbumTypeEnum AlbumType { get; set; }

        public string Title { get; set; }

        public Guid Uuid { get; set; }

        /// <summary>
        /// 是否为设备上建的相册（不是电脑同步过去的相册）
        /// </summary>
        public bool IsDeviceAlbum { get; set; }

        /// <summary>
        /// PhotoList 已有照片，不必再从设备数据读取
        /// </summary>
        public bool isRead { get; set; }

        public List<NewPhoto> PhotoList { get; set; }

        /// <summary>
        /// 相册中的视频数
        /// </summary>
        public int VideoCount { get; set; }
    }
}
