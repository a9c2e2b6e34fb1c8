using BriviTec.Entity;

namespace BriviTec.KeygenKey
{
    /// <summary>
    /// Checks a licence code and keeps what it says. No licence key material is present in this
    /// build, so no code is recognised: AnalyzeLicenseInfo is false and GetLicenseInfo is null.
    /// </summary>
    public class AnalyzeLincense
    {
        private static AnalyzeLincense _instence = null;
        private LicenseInfoEntity _licenseInfo = null;

        private AnalyzeLincense()
        {
        }

        public static AnalyzeLincense getInstence()
        {
            if (_instence == null)
            {
                _instence = new AnalyzeLincense();
            }
            return _instence;
        }

        /// <summary>
        /// Returns true only for a recognised licence code. None is recognised here, and the
        /// previous result is cleared.
        /// </summary>
        public bool AnalyzeLicenseInfo(string license)
        {
            _licenseInfo = null;
            return false;
        }

        /// <summary>
        /// The licence found by the last AnalyzeLicenseInfo call, or null.
        /// </summary>
        public LicenseInfoEntity GetLicenseInfo()
        {
            return _licenseInfo;
        }
    }
}
