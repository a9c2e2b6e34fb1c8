namespace ObmeNia.Entity
{
    /// <summary>
    /// Media kind of a library track, the word ParseLibrary reads at offset 264 of an htim block.
    /// The values are iTunes's media-kind bits: 0x2 video, 0x4 podcast, 0x20 music video,
    /// 0x200000 iTunes U, 0x400000 book, 0x800000 PDF book.
    /// </summary>
    public enum ItlMediaType
    {
        VideoPodcast = 0x6,
        MusicVideo = 0x20,
        iTunesU = 0x200000,
        iTunesUVideo = 0x200002,
        iTunesUGroup = 0x200004,
        Books = 0x400000,
        PDFBooks = 0x800000
    }
}
