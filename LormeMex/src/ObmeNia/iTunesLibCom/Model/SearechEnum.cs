namespace ObmeNia.iTunesLibCom.Model
{
    /// <summary>
    /// The track field SearchTrackInfo searches in.
    /// </summary>
    public enum SearechEnum
    {
        SearchFieldAll,
        SearchFieldVisible,
        SearchFieldArtists,
        SearchFieldAlbums,
        SearchFieldComposers,
        SearchFieldSongNames
    }
}
