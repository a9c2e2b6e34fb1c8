/*
 * Exposes AppleMobileDeviceAPI.GetXmlFileData as a static call, returning its bytes directly.
 */
namespace IPhoneConnector
{
    public static class UtilityTool
    {
        public static byte[] GetXmlFileData(string path)
        {
            return AppleMobileDeviceAPI.GetXmlFileData(path);
        }
    }
}
