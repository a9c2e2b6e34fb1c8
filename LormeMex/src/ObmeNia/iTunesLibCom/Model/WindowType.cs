namespace ObmeNia.iTunesLibCom.Model
{
    /// <summary>
    /// The state of the iTunes browser window that ControliTunesBrowserWindow sets.
    /// </summary>
    public enum WindowType
    {
        Minimized,
        Maximized,
        Zoomed,
        Visible
    }
}
