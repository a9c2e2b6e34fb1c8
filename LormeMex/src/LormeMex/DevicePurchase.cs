using System.Collections.Generic;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex
{
    /// <summary>
    /// 在设备上购买、存放在 /Purchases 下的媒体
    /// </summary>
    public class DevicePurchase
    {
        public DevicePurchase(List<Track> purchasesTracks)
        {
            PurchasesTracks = purchasesTracks;
        }

        public List<Track> PurchasesTracks { get; private set; }
    }
}
