namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 媒体类型；数值即设备数据库中的 media_type 值（按位），名称为发给客户端的 MediaTypeName
    /// </summary>
    public enum MediaType
    {
        AudioAndVideo = 0x0,
        Audio = 0x1,
        Video = 0x2,
        Podcast = 0x4,
        VideoPodcast = 0x6,
        Audiobook = 0x8,
        MusicVideo = 0x20,
        TVShow = 0x40,
        TVAndMusic = 0x60,
        HomeVideo = 0x2000,
        Ringtone = 0x4000,
        VoiceMemo = 0x100000,
        iTunesU = 0x200000,
        iTunesUGroup = 0x200001,
        iTunesUVideo = 0x200002,
        Books = 0x400000,
        PDFBooks = 0x800000,
        App = 0x1000000,
        Photo = 0x2000000
    }
}
