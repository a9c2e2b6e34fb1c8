namespace IPhoneConnector
{
    /// <summary>
    /// Simple record for values read from an app's metadata plist; all fields are plain strings
    /// with no parsing.
    /// </summary>
    public class AppPlistInfo
    {
        //The app apple id
        public  string AppleID { get; set; }
        public  string Copyright { get; set; }
        //Date and time of the purchase
        public  string PurchaseDate { get; set; }
    }
}
