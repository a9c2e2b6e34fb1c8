namespace LormeMex.Parsers.Information.Model
{
    /// <summary>
    /// Use for safari history item description.
    /// </summary>
    public class SafariHistory
    {      
        /// <summary>
        /// Kept as a raw double with no conversion here.
        /// </summary>
        private double _lastVisitDate;
        private string _title="";
        private string _url="";
        private int _visitCount;

        /// <summary>
        /// Get or set the last visited date.
        /// </summary>
        public double LastVisitDate
        {
            get { return _lastVisitDate; }
            set { _lastVisitDate = value; }
        }
        /// <summary>
        /// Get or set the title of web page.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// Get or set the url of web page.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        /// <summary>
        /// Get or set the visited count of web page.
        /// </summary>
        public int VisitCount
        {
            get { return _visitCount; }
            set { _visitCount = value; }
        }
    }
}
