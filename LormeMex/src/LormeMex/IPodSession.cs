using System.Collections.Generic;
using BriviTec.Tool;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex
{
    /// <summary>
    /// 已加载设备的会话：本机临时文件夹等
    /// </summary>
    public class IPodSession
    {
        private readonly string _serialNumber;

        public IPodSession(string serialNumber)
        {
            _serialNumber = serialNumber;
        }

        /// <summary>
        /// 本设备的临时文件夹（Sessions\&lt;序列号&gt;，不存在时创建）
        /// </summary>
        public string TempFilesPath
        {
            get { return CommonTools.GetProgramTempPath(_serialNumber); }
        }

        /// <summary>
        /// 本次同步会话中删除的媒体
        /// </summary>
        public List<Track> DeletedTracks { get; set; } = new List<Track>();

        /// <summary>
        /// 本次同步会话中删除的播放列表
        /// </summary>
        public List<Playlist> DeletedPlaylists { get; private set; } = new List<Playlist>();
    }
}
