namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// The category playlists of the library, by their distinguished kind. ParseLibrary keys each
    /// hpim block with that kind, so WriteData finds the category playlist that receives the new
    /// tracks by this value.
    /// </summary>
    public enum iTunesType
    {
        Movies = 2,
        TVShows = 3,
        Music = 4,
        Audiobooks = 5,
        Podcasts = 10
    }
}
