namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 客户端的分类节点
    /// </summary>
    public enum Nodes
    {
        Category_AllMedia,
        Category_Music,
        Category_Movies,
        Category_MusicVideo,
        Category_HomeVideo,
        Category_TVShow,
        Category_PodCasts,
        Category_iTunesU,
        Category_Audiobook,
        Category_Ringtone,
        Category_VoiceMemos,
        Category_iBooks,
        Category_Playlist,
        Category_Photos,
        Category_Applications,
        Category_FileSystem,
        Category_Storage,
        Category_iTunesLib,
        Category_Contact,
        Category_Calendar,
        Category_Note,
        Category_Bookmark
    }
}
