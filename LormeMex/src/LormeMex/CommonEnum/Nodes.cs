namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 客户端的分类节点；名称即客户端发送的分类字符串
    /// </summary>
    public enum Nodes
    {
        Category_Playlist,
        Category_AllMedia,
        Category_iBooks,
        Category_Movies,
        Category_Music,
        Category_MusicVideo,
        Category_HomeVideo,
        Category_PodCasts,
        Category_Ringtone,
        Category_TVShow,
        Category_VoiceMemos,
        Category_Audiobook,
        Category_FileSystem,
        Category_Applications,
        Category_iTunesLib,
        Category_iTunesU,
        Category_Storage,
        Category_Photos,
        Category_Bookmark,
        Category_Note,
        Category_Contact,
        Category_Calendar,
        Category_Voicemail,
        App,
        ConstantSms
    }
}
