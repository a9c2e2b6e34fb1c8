namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Use for bookmark in firefox database.Simply include only key,name and isFolder in this version.
    /// </summary>
    public class FirefoxDBBookmark
    {
        bool _isFolder;
        int _key;
        string _name;
        string _url;
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// If it is a bookmark,the url will have a value,else null.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
