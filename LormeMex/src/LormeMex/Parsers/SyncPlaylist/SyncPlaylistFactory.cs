/*
 * Chooses the playlist sync class for a device: air-sync first, then iOS version, otherwise null.
 */
using System;

namespace LormeMex.Parsers.SyncPlaylist
{
    public class SyncPlaylistFactory
    {
        public static ISyncPlaylistToCDB GetSyncInstance(IPod _iPod)
        {
            if (_iPod != null)
            {
                if (_iPod.DeviceInfo.IsAirSync)
                {
                    return (new SyncPlaylistToCDB_AboveIOS5(_iPod));
                }
                else if (_iPod.DeviceInfo.IsIosDevice)
                {
                    // Example: "3.1.3" gives BelowIOS4 and "4.2" gives BelowIOS5; an unparsable
                    // version string throws.
                    if (new Version(_iPod.DeviceInfo.Version) < new Version("4.0"))
                        return (new SnycPlaylistToCDB_BelowIOS4(_iPod));
                    else
                        return (new SyncPlaylistToCDB_BelowIOS5(_iPod));
                }
            }
            return null;
        }

    }
}
