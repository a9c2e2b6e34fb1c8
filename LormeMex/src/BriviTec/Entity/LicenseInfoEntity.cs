using BriviTec.Enum;

namespace BriviTec.Entity
{
    /// <summary>
    /// What an analysed licence code says.
    /// </summary>
    public class LicenseInfoEntity
    {
        public string ProductName { get; set; }
        public int AllowActivateDeviceNum { get; set; }
        public bool CheckiTunesIOSTimeLimit { get; set; }
        public string FinallyActivationTimeLimit { get; set; }
        public VerifyEnum VerifyMode { get; set; }
    }
}
