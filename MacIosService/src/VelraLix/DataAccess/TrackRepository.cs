using System.Collections.Generic;
using System.Linq;
using LormeMex;
using LormeMex.Parsers.iTunesDB;

namespace VelraLix.DataAccess
{
    /// <summary>
    /// 设备上的全部媒体：媒体库中的媒体及购买的媒体，初始化时从设备重新读取
    /// </summary>
    public class TrackRepository
    {
        public List<Track> SourceTracks { get; private set; }

        public void InitDeviceMediaData(IPod ipod)
        {
            ipod.RefreshMusic();
            List<Track> tracks = ipod.Tracks.BindingList.ToList();
            tracks.AddRange(ipod.Purchase.PurchasesTracks);
            SourceTracks = tracks;
        }
    }
}
