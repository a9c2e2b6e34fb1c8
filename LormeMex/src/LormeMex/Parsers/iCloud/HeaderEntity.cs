namespace LormeMex.Parsers.iCloud
{
    /// <summary>
    /// Http头实体类
    /// </summary>
    public class HeaderEntity
    {
        /// <summary>
        /// One header name/value pair that the request helpers add through request.Headers.Add.
        /// </summary>
        private string _header;
        private string _value;

        public HeaderEntity(string header, string value)
        {
            this.Header = header;
            this.Value = value;
        }

        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }
        
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
