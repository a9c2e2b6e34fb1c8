using System.Collections.Generic;

namespace BriviTec.KeygenKey
{
    /// <summary>
    /// Known licence codes: product name -> licence type name -> codes.
    /// </summary>
    public static class AppLicenseKey
    {
        /// <summary>
        /// No licence lists are present in this build, so the table is empty and no code matches.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<string>>> GetAppLicenseKey()
        {
            return new Dictionary<string, Dictionary<string, List<string>>>();
        }
    }
}
