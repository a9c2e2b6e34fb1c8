namespace IPhoneConnector
{
    /// <summary>
    /// Holds the paths of one installed app's icon, name and metadata plist.
    /// </summary>
    public class AppRootPath
    {
        /// <summary>
        /// /Appicon
        /// </summary>
        public  string AppArtwork { get; set; }
        /// <summary>
        /// /Appname
        /// </summary>
        public  string AppName { get; set; }
        /// <summary>
        /// iTunesMetadata.plist
        /// </summary>
        public  string AppPlist { get; set; }
    }
}
