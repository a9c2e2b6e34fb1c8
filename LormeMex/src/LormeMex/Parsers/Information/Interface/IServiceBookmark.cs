using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 设备上的 Safari 书签（同步服务）
    /// </summary>
    public interface IServiceBookmark
    {
        IPod devicePod { get; set; }

        /// <summary>
        /// true：书签已与 iCloud 同步
        /// </summary>
        bool CheckBookmarkValid();

        List<Bookmark> QueryBookmarks();

        object getBookmarkObject();

        bool InsertBookmarks(List<Bookmark> bookmarks);

        bool ModifyBookmarks(List<Bookmark> bookmarks);

        bool DeleteBookmarks(List<Bookmark> bookmarks);
    }
}
