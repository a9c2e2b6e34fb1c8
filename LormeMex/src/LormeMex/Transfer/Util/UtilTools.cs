/*
 * Static helpers that find the installed iTunes folder and version, decrypt DES strings, detect a
 * 64-bit OS, and build NewTrack records. The install path, folder, version and OS bit width are
 * each looked up on first use and cached in static fields. As a result, reading iTunesFolder,
 * iTunesDllPath or iTunesVersion can trigger GetiTunesInstallPath, which in turn calls
 * IsOS_Of_64Bit. The AnalyCreateTrack overloads fill a NewTrack in one of two ways: they copy an
 * existing library record, or they open the media file with MediaTypeDll and read its tags.
 * CreateBlankTrack builds a NewTrack with empty tags. The media type then comes from
 * CheckMediaType (video flag plus extension) or from GetMediaType (an import entity's stored type
 * or the selected category node).
 */
using System;
using System.IO;
using System.Security;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Util;
using BriviTec.MediaInfo;
using LormeMex.Parsers;

using Microsoft.Win32;

namespace LormeMex.Transfer.Util
{
    /// <summary>
    /// Every member is static. The cached fields are shared across the process without locking, so
    /// concurrent first reads can each run the same lookup before one result is stored.
    /// </summary>
    public class UtilTools
    {
        #region 《Filed Define》

        public static string Extension = ""; 
        public static string ITUNESURL = "http://203.0.113.38:60/Default.aspx";
        /// <summary>
        /// Cache for GetiTunesInstallPath. It is filled only once an iTunes.exe has been confirmed
        /// in the folder, and it is reused only while that directory still exists.
        /// </summary>
        private static string itunesPath = string.Empty;       //iTunes.exe路径
        /// <summary>
        /// Stays null until iTunesVersion first resolves a value. After that it is reused for the
        /// life of the process.
        /// </summary>
        private static Version itunesVersion = null;
        /// <summary>
        /// Backing cache for iTunesFolder. Once non-empty it is never looked up again unless the
        /// setter replaces it.
        /// </summary>
        private static string itunesFolder = string.Empty;
        private static string newsiTunes = "";
        /// <summary>
        /// Holds the last processor AddressWidth read through WMI as text. While it is empty,
        /// IsOS_Of_64Bit repeats the query.
        /// </summary>
        private static string _osBits = ""; 

        #endregion

        #region 《 Constructor 》
        #endregion

        #region 《 Property 》

        /// <summary>
        /// Reading this can trigger the full install-path lookup through iTunesFolder. If no
        /// install is found, the path points into the program's fallback folder instead.
        /// </summary>
        public static string iTunesDllPath
        {
            get
            {
                return Path.Combine(UtilTools.iTunesFolder, "iTunes.dll");
            }
        }
        
        /// <summary>
        /// 程序自己的启动路径
        /// </summary>
        /// <returns>返回路径</returns>
        public static string GetLocation()
        {
            // Always ends with a backslash. The iTunesFolder fallback concatenates a folder name
            // directly onto this value and relies on that separator.
            return Application.StartupPath + "\\";
        }

        /// <summary>
        /// iTunes文件上级目录
        /// </summary>
        public static string iTunesFolder
        {
            // Resolution order: cached value, then the registry or shortcut lookup, then the
            // startup folder plus NtItunesDll. Whichever value is found first is cached, including
            // the fallback, so a later iTunes install is not noticed unless the setter is used.
            get
            {
                if (string.IsNullOrEmpty(itunesFolder))
                {
                    itunesFolder = GetiTunesInstallPath();
                    if (string.IsNullOrEmpty(itunesFolder))
                    {
                        itunesFolder = GetLocation() + "NtItunesDll\\";
                    }
                }
                return itunesFolder;
            }
            set { itunesFolder = value; }
        }

        /// <summary>
        /// iTunes版本号
        /// </summary>
        public static Version iTunesVersion
        {
            get
            {
                try
                {
                    if (itunesVersion == null)
                    {
                        string Itunes_file = Path.Combine(iTunesFolder, "iTunes.dll");
                        if (!File.Exists(Itunes_file))
                        {
                            itunesVersion = new Version("11.0.4.4");
                            return itunesVersion;
                        }

                        itunesVersion = new Version(FileVersionInfo.GetVersionInfo(Itunes_file).FileVersion);
                    }

                    return itunesVersion;
                }
                catch
                {
                    return new Version("11.0.4.4");
                }
            }
        }


        public static string NewsiTunes
        {
            // Rewrites the backing field on every read, so the field always ends up holding the
            // same constant ceiling version.
            get
            {
                newsiTunes = "11.3.0.54";
                return newsiTunes;
            }        
        }

        public static string iTunesVersionString
        {
            get
            {
                /*
                    * 1. 以前支持的最新是11.1.5.5，用户先升级到11.2.2.2后，版本等于11.2.2.2， 为了防止出错，默认设置11.0.4.4 。
                    * 2. 服务器这边现在更新到11.3.0.54 ，再设置  newsiTunes = "11.3.0.54"。 服务器那边没更新到11.3.0.54之前，若设置了11.3.0.54则会出现找不到设备的问题
                    * */
                if (iTunesVersion <= new Version(NewsiTunes))
                {
                    // ToString(4) requires the Version to carry all four components. That holds
                    // for the constant fallbacks and for four-part file versions.
                    return iTunesVersion.ToString(4);
                }
                else
                {
                    return "11.0.4.4";
                }
            }
        }

        /// <summary>
        /// Tries three sources in turn: the registry (which key depends on OS bitness), then the
        /// all-users Programs shortcut, then nothing. The result is the folder that holds
        /// iTunes.exe, or an empty string. Exceptions are swallowed, and whatever path was found so
        /// far is returned.
        /// </summary>
        public static string GetiTunesInstallPath()
        {
            //缓存
            if (Directory.Exists(itunesPath))
            {
                // Directory.Exists is false for the initial empty cache, so the first call always
                // falls through to the registry.
                return itunesPath;
            }

            //从注册表获取
            string iTunesPath = string.Empty;

            try
            {
                // On 64-bit Windows the 32-bit registry view under Wow6432Node is read. The stored
                // value is a full path to the executable, so the containing directory is taken
                // from it.
                if (IsOS_Of_64Bit())
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Apple Computer, Inc.\iPod\RegisteredApps\4");
                    if (key != null)
                    {
                        object obj = key.GetValue("path");
                        if (obj != null)
                        {
                            string path = obj.ToString();
                            if (path.Contains("iTunes.exe") && System.IO.File.Exists(path))
                            {
                                iTunesPath = Path.GetDirectoryName(path);
                            }
                        }
                    }
                }
                else
                {
                    // On other systems, every Uninstall entry whose DisplayName starts with
                    // "iTunes" (ignoring case) is scanned. The loop does not stop at a match, so
                    // the last matching entry's InstallLocation wins.
                    string folderKeys = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

                    //    HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\iTunes\DisplayName    =      "iTunes"
                    //    HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\iTunes\DisplayName    =      "iTunes 10.6"
            
                    RegistryKey parent_key = Registry.LocalMachine.OpenSubKey(folderKeys);

                    if (parent_key != null)
                    {
                        string[] sub_keys = parent_key.GetSubKeyNames();

                        foreach (string subkey_name in sub_keys)
                        {
                            // TrimEnd only strips a trailing backslash. The doubled backslashes
                            // inside the verbatim string are passed to the registry API unchanged.
                            RegistryKey subkey = Registry.LocalMachine.OpenSubKey(folderKeys.TrimEnd('\\') + "\\" + subkey_name);
                            if (subkey != null)
                            {
                                object obj = subkey.GetValue("DisplayName");
                                if (obj != null && obj.ToString().Trim().StartsWith("iTunes", StringComparison.OrdinalIgnoreCase))
                                {
                                    obj = subkey.GetValue("InstallLocation");
                                    if (obj != null)
                                    {
                                        iTunesPath = obj.ToString();
                                    }
                                }
                            }
                        }
                    }
                }


                //从安装目录或快捷链接获取
                string itunesFile = Path.Combine(iTunesPath, "iTunes.exe");
                // A missing registry result or a folder without iTunes.exe falls back to the
                // Programs-menu shortcut. If there is no usable shortcut target, the method
                // returns empty at once.
                if (iTunesPath.Length == 0 || !System.IO.File.Exists(itunesFile))
                {
                    LinkInfo info = SystemFolder.GetShortcutLink(CSIDL_Folder.CSIDL_COMMON_PROGRAMS, @"iTunes\iTunes.lnk");
                    if (info != null && System.IO.File.Exists(info.TargetPath))
                    {
                        iTunesPath = Path.GetDirectoryName(info.TargetPath);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                // The cache is set only when this existence check passes. itunesFile was built
                // from the registry folder before any shortcut fallback.
                if (System.IO.File.Exists(itunesFile))
                {
                    itunesPath = iTunesPath;
                }
            }
            catch (Exception)
            { 
            
            }

            return iTunesPath;
        }

        /// <summary>
        /// Calls the three-argument overload with the class's fixed key and IV strings.
        /// </summary>
        public static string DESString(string encryptString)
        {
            return DESString(encryptString, "DES_KEY_PLACEHOLDER", "DES_IV_PLACEHOLDER");
        }
        /// <summary>
        /// Base64 input is decrypted with DES in the CryptoServiceProvider's default mode and
        /// padding. Any failure returns the input unchanged, so callers cannot tell plain text from
        /// text that failed to decrypt.
        /// </summary>
        public static string DESString(string decryptString, string pKey, string iKey)
        {
            try
            {
                // The key is padded with spaces or cut to exactly 8 characters before encoding.
                // For example, "abc" becomes "abc" plus five spaces, and "abcdefghij" becomes
                // "abcdefgh". Non-ASCII characters would encode to more than 8 bytes.
                byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                // The IV is not padded. Unless it encodes to the 8 bytes DES requires,
                // CreateDecryptor throws and the catch returns the input string.
                byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }

        /// <summary>
        /// 判断操作系统是否是64位
        /// </summary>
        /// <returns></returns>
        public static bool IsOS_Of_64Bit()
        {
            // Queries Win32_Processor through WMI on the local machine and keeps the last
            // processor's AddressWidth. A failed query returns false and leaves the cache empty,
            // so the next call queries again.
            try
            {
                if (string.IsNullOrEmpty(_osBits))
                {
                    ConnectionOptions conn = new ConnectionOptions();
                    ManagementScope scope = new ManagementScope(@"\\localhost", conn);
                    ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
                    var searcher = new ManagementObjectSearcher(scope, query);
                    foreach (var processor in searcher.Get())
                    {
                        _osBits = processor["AddressWidth"].ToString();
                    }
                }

                return _osBits == "64";//32位系统一定为32
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 从sqlite曲目生成NewTrack
        /// </summary>
        /// <param name="track"></param>
        /// <param name="containRatingAndPlayCount"></param>
        /// <returns></returns>
        /// 
        public static NewTrack AnalyCreateTrack(LormeMex.ParsesSqlite.TrackFromSqlite track, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = Path.Combine(track.Path, track.Location).Replace("/", @"\");
            newTrack.Album = track.Album;
            newTrack.Artist = track.Artist;
            newTrack.Bitrate = track.Bitrate;
            newTrack.Genre = track.Genre;
            newTrack.Length = track.TrackLength.MilliSeconds;
            newTrack.TrackNumber = track.TrackNumber;
            newTrack.AlbumArtist = track.AlbumArtist;
            newTrack.Composer = track.Composer;
            newTrack.Year = track.Year;
            newTrack.Comments = track.Comment;
            newTrack.DiscNumber = track.DiscNumber;
            newTrack.TotalDiscCount = track.DiscCount;
            newTrack.AlbumTrackCount = track.TrackCount;
            newTrack.Title = track.Title;

            // The video flag comes from a case-insensitive substring test on Kind. For example,
            // "MPEG-4 video file" yields true.
            newTrack.IsVideo = track.Kind.ToLower().Contains("video");
            newTrack.SampleRate = (int)track.SampleRate;
            // When the flag is false, play count, rating and last-played time are zeroed so device
            // history is not carried over.
            if (containRatingAndPlayCount)
            {
                newTrack.PlayCount = track.PlayCountUser;
                newTrack.Rating = track.UserRating;
                newTrack.LastPlayedInt = track.DatePlayed.TimeStamp;
            }
            else
            {
                newTrack.PlayCount = 0;
                newTrack.Rating = 0;
                newTrack.LastPlayedInt = 0;
            }
            newTrack.AudioChannels = 0;//输入sqlite的音色
            // The media type is taken directly as a numeric cast of the stored media kind, and no
            // extension rules are applied.
            newTrack.DBMediaType = (MediaType)track.Mediakind; 
            newTrack.ArtworkFile = "";
            return newTrack;

        }

        /// <summary>
        /// 分析媒体文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        /// 
        public static NewTrack AnalyCreateTrack(string filePath)
        {
            NewTrack newTrack = new NewTrack();
            MediaTypeDll MediaFile = new MediaTypeDll();
            // If the library reports an empty version string, the method returns null before
            // opening anything. Callers must handle that null.
            if (MediaFile.Option("Info_Version", "").Length == 0)
                return null;
            MediaFile.Option("Info_Parameters");
            MediaFile.Option("Info_Codecs");

            MediaFile.Open(filePath);
            newTrack.FilePath = MediaFile.Get(StreamKind.General, 0, "CompleteName");
            newTrack.Album = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album"));
            newTrack.Artist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Performer"));
            // Empty values become "0" before conversion. The bitrate is divided by 1000, so
            // "320000" is stored as 320. A value that is not a plain unsigned number makes Convert
            // throw out of the method.
            newTrack.Bitrate = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "BitRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
            newTrack.Genre = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Genre"));
            newTrack.Length = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Duration")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Duration"));
            newTrack.TrackNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position"));
            newTrack.AlbumArtist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album/Performer"));
            newTrack.Composer = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Composer"));
            try
            {
                // Strips "UTC" and keeps only the year. For example, "UTC 2009-05-12" parses to
                // 2009. Any value that DateTime.Parse rejects leaves Year at 0.
                newTrack.Year = Convert.ToUInt32((DateTime.Parse(MediaFile.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", ""))).Year.ToString());
            }
            catch
            {
                newTrack.Year = 0;
            }
            newTrack.Comments = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Comment"));
            newTrack.DiscNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position"));
            newTrack.TotalDiscCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position_Total"));
            newTrack.AlbumTrackCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position_Total"));
            newTrack.Title = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Title"));

            // When the library cannot classify the file, the video flag falls back to the
            // file-extension test.
            if (MediaFile.MediaKind == MediaTypes.Unknown)
             {
                //fix bug: HiFi FLAC 文件的MediaKind返回值永远是Unknown
                newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            }
            else
            {
                // MediaKind is tested as a bit flag, so a file that reports both audio and video
                // still counts as video.
                newTrack.IsVideo = (MediaFile.MediaKind & MediaTypes.Video) == MediaTypes.Video;
            }
            if (string.IsNullOrEmpty(newTrack.Title))
            {
                // If the library's CompleteName is empty, the caller's path is used instead. For
                // example, "D:\Music\song.mp3" gives the title "song".
                var name = Path.GetFileName(string.IsNullOrEmpty(newTrack.FilePath) ? filePath : newTrack.FilePath);
                newTrack.Title = Path.GetFileNameWithoutExtension(name);
            }

            newTrack.SampleRate = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "SamplingRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "SamplingRate"));
            newTrack.AudioChannels = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "Channels")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "Channels"));
            // Needs IsVideo to be set first, since CheckMediaType reads IsVideo.Value.
            CheckMediaType(ref newTrack);//匹配mediaType
            MediaFile.Close();
            return newTrack;
        }

        /// <summary>
        /// 分析导入文件并匹配媒体类型
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="selectNode"></param>
        /// <returns></returns>
        /// 
        public static NewTrack AnalyCreateTrack(LormeMex.Transfer.Entity.TrackImportEntity entity, ref LormeMex.CommonEnum.Nodes selectNode)
        {
            NewTrack newTrack = new NewTrack();
            MediaTypeDll MediaFile = new MediaTypeDll();
            if (MediaFile.Option("Info_Version", "").Length == 0)
                return null;
            MediaFile.Option("Info_Parameters");
            MediaFile.Option("Info_Codecs");

            MediaFile.Open(entity.FilePath);
            newTrack.FilePath = MediaFile.Get(StreamKind.General, 0, "CompleteName");
            newTrack.Album = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album"));
            newTrack.Artist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Performer"));
            newTrack.Bitrate = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "BitRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
            newTrack.Genre = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Genre"));
            newTrack.Length = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Duration")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Duration"));

            newTrack.TrackNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position"));
            newTrack.AlbumArtist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album/Performer"));
            newTrack.Composer = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Composer"));
            try
            {
                newTrack.Year = Convert.ToUInt32((DateTime.Parse(MediaFile.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", ""))).Year.ToString());
            }
            catch
            {
                newTrack.Year = 0;
            }
            newTrack.Comments = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Comment"));
            newTrack.DiscNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position"));
            newTrack.TotalDiscCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position_Total"));
            newTrack.AlbumTrackCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position_Total"));
            newTrack.Title = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Title"));

            if (MediaFile.MediaKind == MediaTypes.Unknown)
            {
                //fix bug: HiFi FLAC 文件的MediaKind返回值永远是Unknown
                newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            }
            else
            {
                newTrack.IsVideo = (MediaFile.MediaKind & MediaTypes.Video) == MediaTypes.Video;
            }
            if (string.IsNullOrEmpty(newTrack.Title))
            {
                // Unlike the path overload, this fallback uses CompleteName only, so FileInfo is
                // built from whatever the library reported.
                var name = (new FileInfo(newTrack.FilePath)).Name;
                newTrack.Title = Path.GetFileNameWithoutExtension(name);
            }

            newTrack.SampleRate = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "SamplingRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "SamplingRate"));
            newTrack.AudioChannels = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "Channels")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "Channels"));

            // GetMediaType prefers the entity's stored type and consults the node only when that
            // type is not positive.
            GetMediaType(entity, ref newTrack, ref selectNode);//匹配mediaType

            MediaFile.Close();
            return newTrack;
        }

        /// <summary>
        /// Copies an existing iTunesDB track field for field, keeping its own audio channel count
        /// and media type. Nothing is read from disk.
        /// </summary>
        public static NewTrack AnalyCreateTrack(LormeMex.Parsers.iTunesDB.Track track, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = track.FilePath;
            newTrack.Album = track.Album;
            newTrack.Artist = track.Artist;
            newTrack.Bitrate = track.Bitrate;
            newTrack.Genre = track.Genre;
            newTrack.Length = track.Length.MilliSeconds;
            newTrack.TrackNumber = track.TrackNumber;
            newTrack.AlbumArtist = track.AlbumArtist;
            newTrack.Composer = track.Composer;
            newTrack.Year = track.Year;
            newTrack.Comments = track.Comment;
            newTrack.DiscNumber = track.DiscNumber;
            newTrack.TotalDiscCount = track.TotalDiscCount;
            newTrack.AlbumTrackCount = track.AlbumTrackCount;
            newTrack.Title = track.Title;

            newTrack.IsVideo = track.IsVideo;
            newTrack.SampleRate = (int)track.SampleRate;
            if (containRatingAndPlayCount)
            {
                newTrack.PlayCount = track.PlayCount;
                newTrack.Rating = track.Rating.Ratingnum;
                newTrack.LastPlayedInt = track.DateLastPlayed.TimeStamp;
            }
            else
            {
                newTrack.PlayCount = 0;
                newTrack.Rating = 0;
                newTrack.LastPlayedInt = 0;
            }
            newTrack.AudioChannels = track.AudioChannels;
            newTrack.DBMediaType = track.MediaType; 
            newTrack.ArtworkFile = "";
            return newTrack;
        }

        /// <summary>
        /// Reads tags from the file at the entity's Location. Play history and media type come from
        /// the entity rather than the file.
        /// </summary>
        public static NewTrack AnalyCreateTrack(ObmeNia.Entity.Track entity, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();
            MediaTypeDll MediaFile = new MediaTypeDll();
            if (MediaFile.Option("Info_Version", "").Length == 0)
                return null;
            MediaFile.Option("Info_Parameters");
            MediaFile.Option("Info_Codecs");
           
            MediaFile.Open(entity.Location);//xml
            newTrack.FilePath = MediaFile.Get(StreamKind.General, 0, "CompleteName");
            newTrack.Album = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album"));
            newTrack.Artist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Performer"));
            newTrack.Bitrate = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "BitRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
            newTrack.Genre = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Genre"));
            newTrack.Length = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Duration")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Duration"));
            newTrack.TrackNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position"));
            newTrack.AlbumArtist = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Album/Performer"));
            newTrack.Composer = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Composer"));

            try
            {
                newTrack.Year = Convert.ToUInt32((DateTime.Parse(MediaFile.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", ""))).Year.ToString());
            }
            catch
            {
                newTrack.Year = 0;
            }

            newTrack.Comments = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Comment"));
            newTrack.DiscNumber = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position"));
            newTrack.TotalDiscCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Part/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Part/Position_Total"));
            newTrack.AlbumTrackCount = Convert.ToUInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.General, 0, "Track/Position_Total")) ? "0" : MediaFile.Get(StreamKind.General, 0, "Track/Position_Total"));
            newTrack.Title = Helpers.CheckEncode(MediaFile.Get(StreamKind.General, 0, "Title"));

            if (MediaFile.MediaKind == MediaTypes.Unknown)
            {
                //fix bug: HiFi FLAC 文件的MediaKind返回值永远是Unknown
                newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            }
            else
            {
                newTrack.IsVideo = (MediaFile.MediaKind & MediaTypes.Video) == MediaTypes.Video;
            }

            if (string.IsNullOrEmpty(newTrack.Title))
            {
                var name = (new FileInfo(newTrack.FilePath)).Name;
                newTrack.Title = Path.GetFileNameWithoutExtension(name);
            }

            newTrack.SampleRate = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "SamplingRate")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "SamplingRate"));

            if (containRatingAndPlayCount)
            {
                newTrack.PlayCount = entity.Playcount;
                newTrack.Rating = entity.Rating;
                // The entity's last-play value is narrowed to uint by a plain cast with no range
                // check.
                newTrack.LastPlayedInt = (uint)entity.Lastplaydate;
            }
            else
            {
                newTrack.PlayCount = 0;
                newTrack.Rating = 0;
                newTrack.LastPlayedInt = 0;
            }
            newTrack.AudioChannels = Convert.ToInt32(string.IsNullOrEmpty(MediaFile.Get(StreamKind.Audio, 0, "Channels")) ? "0" : MediaFile.Get(StreamKind.Audio, 0, "Channels"));

            // The media type is a direct cast of the entity's stored value. The extension and
            // category rules are not used here.
            newTrack.DBMediaType = (MediaType)entity.MediaType;//匹配mediaType

            MediaFile.Close();
            return newTrack;
        }
        #endregion

        #region 《Method Define》
        /// <summary>
        /// Builds a track with empty tags for files whose tags are not read. Only the video flag,
        /// the title and the media type are derived, all from the path. For example,
        /// "C:\a\book.m4b" gets the title "book" and type Audiobook.
        /// </summary>
        public static NewTrack CreateBlankTrack(string filePath)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = filePath;
            newTrack.Album = "";
            newTrack.Artist = "";
            newTrack.Bitrate = 0;
            newTrack.Genre = "";
            newTrack.Length = 0;
            newTrack.TrackNumber = 0;
            newTrack.AlbumArtist = "";
            newTrack.Composer = "";
            newTrack.Year = 0;
            newTrack.Comments = "";
            newTrack.DiscNumber = 0;
            newTrack.TotalDiscCount = 0;
            newTrack.AlbumTrackCount = 0;
            newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            newTrack.Title = Path.GetFileNameWithoutExtension(filePath);
            newTrack.SampleRate = 0;
            newTrack.AudioChannels = 0;
            CheckMediaType(ref newTrack);//匹配mediaType
            return newTrack;
        }

        /// <summary>
        /// Seeds Random with the current millisecond (0 to 999), so calls landing in the same
        /// millisecond value produce the same ID.
        /// </summary>
        public static string GenerateRandomID()
        {
            string result = "";
            result = new Random(DateTime.Now.Millisecond).Next().ToString();
            // Next() can return up to ten digits, so the result is normalised to eight characters.
            // For example, 1987654321 becomes "19876543" and 123456 becomes "00123456".
            if (result.Length > 8)
            {
                return result.Substring(0, 8);
            }
            else
            {
                return string.Format("{0:D8}", Convert.ToInt32(result));
            }
        }

        #endregion

        #region "Private Function"

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, each clause checks for null on its own, so a
        /// null path returns false. Only .m4v, .mp4, .mov and .wmv count as video, compared
        /// case-insensitively.
        /// </summary>
        private static bool IsVideoFile(string FilePath)
        {
            if (FilePath != null && FilePath.EndsWith(".m4v", StringComparison.InvariantCultureIgnoreCase) ||
                     FilePath != null && FilePath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase) ||
                     FilePath != null && FilePath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase) ||
                     FilePath != null && FilePath.EndsWith(".wmv", StringComparison.InvariantCultureIgnoreCase))//通过文件后缀名称判断
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the last 116 bytes of the file as UTF-8 and looks for a "voicememo" marker or a
        /// trailing zero-digit pattern. A file shorter than 116 bytes makes Seek throw, and that
        /// exception is not caught here.
        /// </summary>
        private static bool CheckMediaM4aIsRecording(string path)
        {
            bool result = false;
            FileStream fs = System.IO.File.Open(path, FileMode.Open, FileAccess.ReadWrite);
            fs.Seek(-116, SeekOrigin.End);
            BinaryReader br = new BinaryReader(fs);
            byte[] b = br.ReadBytes(116);//再向前推116字节
            br.Close();
            fs.Close();
            string s = Encoding.UTF8.GetString(b);
            if (string.IsNullOrEmpty(s))
            {
                return result;
            }
            else
            {
                s = s.ToLower();
                if (s.Contains("voicememo") || s.EndsWith("00000000 00000000"))
                {
                    return true;
                }
                else
                {
                    return result;
                }

            }
        }

        private static void CheckMediaType(ref NewTrack newTrack)
        {
            // The video flag sets the base type, and the extension checks below can then override
            // it. For example, "clip.mp4" stays Video, while "tone.m4r" becomes Ringtone even if
            // it was flagged as video.
            newTrack.DBMediaType = newTrack.IsVideo.Value ? MediaType.Video : MediaType.Audio;
            //  audiobook/m4b/music/m4a
            if (newTrack.FilePath.EndsWith(".m4b", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = MediaType.Audiobook;
            }
            else if (newTrack.FilePath.EndsWith(".m4r", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = MediaType.Ringtone;
            }
        }

        private static void CheckMediaType(ref NewTrack newTrack, ref CommonEnum.Nodes nodeType)
        {
            // Maps the selected category node to a media type. Podcasts and iTunesU are split by
            // the video flag. AllMedia and unlisted nodes fall back to the flag-and-extension
            // rules.
            switch (nodeType)
            {
                case CommonEnum.Nodes.Category_AllMedia:
                    {
                        CheckMediaType(ref newTrack);//匹配mediaType
                        break;
                    }
                case CommonEnum.Nodes.Category_Movies:
                    {
                        newTrack.DBMediaType = MediaType.Video;
                        break;
                    }
                case CommonEnum.Nodes.Category_Music:
                    {
                        newTrack.DBMediaType = MediaType.Audio;
                        break;
                    }
                case CommonEnum.Nodes.Category_MusicVideo:
                    {
                        newTrack.DBMediaType = MediaType.MusicVideo;
                        break;
                    }
                case CommonEnum.Nodes.Category_PodCasts:
                    {
                        newTrack.DBMediaType = newTrack.IsVideo.Value ? MediaType.VideoPodcast : MediaType.Podcast;
                        break;
                    }
                case CommonEnum.Nodes.Category_Ringtone:
                    {
                        newTrack.DBMediaType = MediaType.Ringtone;
                        break;
                    }
                case CommonEnum.Nodes.Category_TVShow:
                    {
                        newTrack.DBMediaType = MediaType.TVShow;
                        break;
                    }
                case CommonEnum.Nodes.Category_VoiceMemos:
                    {
                        newTrack.DBMediaType = MediaType.VoiceMemo;
                        break;
                    }
                case CommonEnum.Nodes.Category_Audiobook:
                    {
                        newTrack.DBMediaType = MediaType.Audiobook;
                        break;
                    }
                // For these three nodes, DBMediaType keeps whatever value the track already had.
                case CommonEnum.Nodes.Category_FileSystem:
                case CommonEnum.Nodes.Category_Applications:
                case CommonEnum.Nodes.Category_iTunesLib:
                    {
                        break;
                    }
                case CommonEnum.Nodes.Category_iTunesU:
                    {
                        newTrack.DBMediaType = newTrack.IsVideo.Value ? MediaType.iTunesUVideo : MediaType.iTunesU;
                        break;
                    }
                default:
                    {
                        CheckMediaType(ref newTrack);//匹配mediaType
                        break;
                    }
            }
        }

        private static void GetMediaType(LormeMex.Transfer.Entity.TrackImportEntity entityInfo, ref NewTrack newTrack, ref CommonEnum.Nodes selectNode)
        {
            // Only a positive stored type is trusted. Zero or a negative value defers to the
            // category node.
            if (entityInfo.MediaTypeInt > 0)
            {
                newTrack.DBMediaType = (MediaType)entityInfo.MediaTypeInt;//获取音视频类型
                //检察是否是iTunesU视频/正常处理，否则会为Unknown类型
                if (newTrack.DBMediaType == MediaType.iTunesUGroup)
                {
                    newTrack.DBMediaType = MediaType.iTunesU;
                }
            }
            else
            {
                CheckMediaType(ref newTrack, ref selectNode);//匹配mediaType
            }

        }

        /// <summary>
        /// Builds a track from the entity's own fields without opening the file. Length is taken
        /// from the entity's Size value, and the title comes from the Location's file name.
        /// </summary>
        public static NewTrack CreateBlankTrack(ref ObmeNia.Entity.Track entityInfo)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = entityInfo.Location;
            newTrack.Album = entityInfo.Album;
            newTrack.Artist = entityInfo.Artist;
            newTrack.Bitrate = (uint)entityInfo.Bitrate;
            newTrack.Genre = entityInfo.Genre;
            newTrack.Length = (uint)entityInfo.Size;
            newTrack.TrackNumber = 0;
            newTrack.AlbumArtist = "";
            newTrack.Composer = "";
            newTrack.Year =(uint)entityInfo.Year;
            newTrack.Comments = "";
            newTrack.DiscNumber = 0;
            newTrack.TotalDiscCount = 0;
            newTrack.AlbumTrackCount = 0;
            newTrack.IsVideo = entityInfo.IsVideo;
            newTrack.Title = Path.GetFileNameWithoutExtension(entityInfo.Location);
            newTrack.SampleRate = entityInfo.Samplerate;
            newTrack.AudioChannels = 0;
            newTrack.DBMediaType = (MediaType)entityInfo.MediaType;
            return newTrack;
        }

        /// <summary>
        /// 生成空白曲目并匹配媒体类型
        /// </summary>
        /// <param name="entityInfo"></param>
        /// <param name="selectNode"></param>
        /// <returns></returns>
        /// 
        public static NewTrack CreateBlankTrack(ref LormeMex.Transfer.Entity.TrackImportEntity entityInfo, ref CommonEnum.Nodes selectNode)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = entityInfo.FilePath;
            newTrack.Album = "";
            newTrack.Artist = "";
            newTrack.Bitrate = 0;
            newTrack.Genre = "";
            newTrack.Length = 0;
            newTrack.TrackNumber = 0;
            newTrack.AlbumArtist = "";
            newTrack.Composer = "";
            newTrack.Year = 0;
            newTrack.Comments = "";
            newTrack.DiscNumber = 0;
            newTrack.TotalDiscCount = 0;
            newTrack.AlbumTrackCount = 0;
            newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            newTrack.Title = Path.GetFileNameWithoutExtension(entityInfo.FilePath);
            newTrack.SampleRate = 0;
            newTrack.AudioChannels = 0;
            GetMediaType(entityInfo, ref newTrack, ref selectNode);//匹配mediaType
            return newTrack;
        }

        /// <summary>
        /// A file is usable only if it exists and is non-empty. A zero-length file is deleted as a
        /// side effect before false is returned.
        /// </summary>
        static bool CheckFileEffective(string filepath)
        {
            FileInfo fi = new FileInfo(filepath);
            if (fi.Exists)
            {
                if (fi.Length > 0)
                    return true;
                else
                {
                    fi.Delete();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 初始化配置文件
        /// </summary>
        /// <param name="tempPath"></param>
        /// <param name="IniSourcePath"></param>
        /// <param name="CigPath"></param>
        /// <returns>是否成功获取</returns>
        public static bool InitResource(string tempPath, out string IniSourcePath, out string CigPath)
        {
            // Extracts the embedded Config.ini into tempPath through iTunesAPI.LoadResource. The
            // method's result reflects only that file; CigPath is computed but its existence is
            // never checked.
            IniSourcePath = LormeMex.Transfer.Util.iTunesAPI.LoadResource(tempPath, "TestDEMO.LormeMex.Lib.Config.ini", "Config.ini");
            CigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cig.dll");
            return CheckFileEffective(IniSourcePath);
        }

        public static string InitResourceiTunesCDB(string tempPath)
        {
            // Returns the extracted file's path only when CheckFileEffective confirms it is
            // non-empty. Otherwise it returns an empty string.
            string iTunesCDBPath = LormeMex.Transfer.Util.iTunesAPI.LoadResource(tempPath, "TestDEMO.LormeMex.Lib.iTunesCDB", "iTunesCDB");
            if (CheckFileEffective(iTunesCDBPath))
                return iTunesCDBPath;
            return "";
        }

        /// <summary>
        /// Returns true when the file does not exist, with offset left at 0. Otherwise it reads the
        /// key through GetPrivateProfileString (up to 255 characters), DES-decrypts it with
        /// DESEncode, and parses the result as an int.
        /// </summary>
        public static bool GetIniValue(string filePath, string Section, string keyStr, out int offset)
        {
            bool value = true;
            offset = 0;
            string key = string.Empty;
            if (System.IO.File.Exists(filePath))
            {
                StringBuilder temp = new StringBuilder(255);

                LormeMex.Transfer.Util.iTunesAPI.GetPrivateProfileString(Section, keyStr, null, temp, 255, filePath);
                key = temp.ToString();
                try
                {
                    // An empty value marks the result false, but decryption and parsing are still
                    // attempted. Any exception also yields false, and offset changes only if the
                    // conversion succeeds.
                    if (string.IsNullOrEmpty(key))
                    {
                        value = false;
                    }
                    offset = Convert.ToInt32(DESEncode.DesDecrypt(key));
                }
                catch
                {
                    value = false;
                }
            }
            return value;
        }
        #endregion

        #region 《 Life-Cycle Event 》
        #endregion
    }
}
