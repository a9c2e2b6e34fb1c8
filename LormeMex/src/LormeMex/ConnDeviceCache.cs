/*
 * Holds one connected device's base info, its connection type (-1 while unset) and a file system
 * object.
 */
using LormeMex.CPod;

namespace LormeMex
{
    public class ConnDeviceCache
    {
        // Fields
        public DeviceBaseInfo BaseInfo;
        public int ConnType = -1;
        public object fsObject;

    }
}
