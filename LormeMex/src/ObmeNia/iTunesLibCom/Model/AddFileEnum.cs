namespace ObmeNia.iTunesLibCom.Model
{
    /// <summary>
    /// The kind of file handed to TrackCOM.AddFileToiTunesLib, which takes it but reads no value
    /// of it.
    /// </summary>
    public enum AddFileEnum
    {
    }
}
