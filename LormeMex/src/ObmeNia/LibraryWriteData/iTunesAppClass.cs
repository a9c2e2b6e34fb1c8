/*
 * Drives iTunes through its COM interface to add audio files to the library and to build playlists
 * from device playlist data. One singleton keeps the iTunes application, main library playlist and
 * playlist collection in static fields; InitApp fills them only while the application handle is
 * null. ImportFilesToLibrary and ImportPlaylistToLibaray connect, or restart a vanished iTunes,
 * before starting; ImportFileToLibaray and ImportPlaylistToLibaray release every COM object and
 * null the handle when done. ImportFilesToLibrary matches new tracks to input files by MD5 or tags
 * and records their locations, which ImportPlaylistToLibaray then adds to playlists. Name lookups
 * read the cached collection, which UpdatePlaylists refreshes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ObmeNia.LibraryAnalyze;
using ObmeNia.Model.TableDicrible;
using System.Security.Cryptography;
using iTunesLib;
using Microsoft.Win32;
using System.Threading;
using ObmeNia.Util;
using BriviTec.SysLog;
using BriviTec.Plist;

namespace ObmeNia.LibraryWriteData
{
    /// <summary>
    /// itunes接口类
    /// </summary>
    public class iTunesAppClass
    {
        #region private

        /// <summary>
        /// Shared static state: the singleton plus the COM handles for the iTunes application, its
        /// main library playlist and its playlist collection. InitApp fills the handles and
        /// ClearAllMemoryObject releases them; callers then set itunesapp to null so the next
        /// InitApp reconnects instead of reusing released objects.
        /// </summary>
        private static iTunesAppClass _instence;
        private static iTunesApp itunesapp = null;
        private static IITLibraryPlaylist mainLibrary;
        private static IITPlaylistCollection Playlists;

        /// <summary>
        /// Raised by ImportFileToLibaray once per file with the path, the total file count and the
        /// 1-based position.
        /// </summary>
        public event ProssgerMessageHandler ProssgerMessageEvent;

        /// <summary>
        /// Raised by ImportPlaylistToLibaray once per playlist with arguments passed as name,
        /// 1-based position, total, so the handler's TotalCount parameter receives the position and
        /// CurrCount receives the total.
        /// </summary>
        public event ProssgerMessagePlaylistHandler ProssgerMessagePlaylistEvent;

        public event CopyFileProssgerHandler CopyFilePrssagerEvent;

        /// <summary>
        /// Raised when ImportFileToLibaray or ImportPlaylistToLibaray has finished and released the
        /// COM objects.
        /// </summary>
        public event FinshHandler FinshEvent;

        public PlaylistDiscrible pd;

        /// <summary>
        /// Private, so instances come only from getInstence.
        /// </summary>
        private iTunesAppClass()
        {
        }

        /// <summary>
        /// Fallback used when the AddFiles status can't account for every file: picks the library's
        /// file or CD tracks whose ModificationDate is no earlier than one second before time.
        /// Returns an empty list for null or empty input.
        /// </summary>
        private List<IITTrack> AddedFileByTime(List<IITTrack> alltracks, DateTime time)
        {
            var res = new List<IITTrack>();
            if (alltracks != null && alltracks.Count > 0)
            {
                LogMessager.WriteInfo(string.Format("all tracks in itunes'count is {0}", alltracks.Count()));
                // Example: with time 14:00:10, a track modified at 14:00:09 is kept and one
                // modified at 14:00:08 is not; tracks that are not IITFileOrCDTrack are dropped.
                var addedTracks = alltracks.Where(track => track is IITFileOrCDTrack && (track as IITFileOrCDTrack).ModificationDate >= time.AddSeconds(-1));
                if (addedTracks != null && addedTracks.Count() > 0)
                {
                    res = addedTracks.ToList();
                }
            }
            LogMessager.WriteInfo(string.Format("there is {0} tracks after time {1}", res.Count(), time.ToString()));
            return res;
        } //AddedFileByTime(List<IITTrack> alltracks, DateTime time)

        /// <summary>
        /// Decides whether a playlist named pn counts as present. Ordinary names need at least one
        /// match; for default playlists (callers pass IsSystemPlaylist) at least two same-named
        /// playlists are required, so a single match returns false and the callers create another
        /// playlist of that name.
        /// </summary>
        private bool CheckPlaylist(string pn, bool IsDefaultPlaylist)
        {
            var plarr = GetAllPlayList(pn);
            if (plarr == null)
            {
                return false;
            }
            if (IsDefaultPlaylist)
            {
                if (plarr.Count() <= 1)
                {
                    return false;
                }
                return true;
            }
            if (plarr.Count() <= 0)
            {
                return false;
            }
            return true;
        } //CheckPlaylist(string pn)

        /// <summary>
        /// Waits for pending finalizers, then fully releases the three static COM handles. The
        /// fields keep pointing at the released wrappers, so nothing may use them until InitApp
        /// runs again with itunesapp set to null.
        /// </summary>
        private static void ClearAllMemoryObject()
        {
            GC.WaitForPendingFinalizers();
            if (Playlists != null && System.Runtime.InteropServices.Marshal.IsComObject(Playlists))
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(Playlists);
            }
            if (mainLibrary != null && System.Runtime.InteropServices.Marshal.IsComObject(mainLibrary))
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mainLibrary);
            }
            if (itunesapp != null && System.Runtime.InteropServices.Marshal.IsComObject(itunesapp))
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(itunesapp);
            }
        }

        /// <summary>
        /// Same release for a single COM object, such as a playlist fetched for one operation; null
        /// or non-COM arguments are ignored.
        /// </summary>
        private static void ClearMemoryObject(object obj)
        {
            GC.WaitForPendingFinalizers();
            if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(obj);
            }
        }

        /// <summary>
        /// 关闭itunes进程
        /// </summary>
        public void CloseItunes()
        {
            // If Quit throws, the exception is swallowed before the release and nulling run, so
            // itunesapp stays set.
            if (itunesapp != null)
            {
                try
                {
                    itunesapp.Quit();
                    ClearAllMemoryObject();
                    itunesapp = null;
                }
                catch
                {
                }
            }
        }//closeItunes()

        /// <summary>
        /// Treats null and empty as equal, otherwise compares ordinally and case-sensitively: null
        /// against an empty string gives true, Abc against abc gives false.
        /// </summary>
        private bool compareStringEqual(string firstStr, string secondStr)
        {
            String first = String.IsNullOrEmpty(firstStr) ? "" : firstStr;
            String second = String.IsNullOrEmpty(secondStr) ? "" : secondStr;
            return first.Equals(second);
        } //compareStringEqual

        /// <summary>
        /// Requires itunesapp to be connected; the new playlist is not in the cached Playlists
        /// until UpdatePlaylists runs.
        /// </summary>
        private IITPlaylist CreatePlaylist(string plname)
        {
            var pl = itunesapp.CreatePlaylist(plname);

            return pl;
        }//CreatePlaylist(string plname)

        /// <summary>
        /// 向itunes添加播放列表
        /// </summary>
        /// <returns>
        /// <value>0：添加成功，1：添加播放列表，-1：返回错误</value>
        /// </returns>
        public int CreatePlaylistAndAddFiles(string plname, List<string> files, bool IsDefaultPlaylist, ref int playlistcount)
        {
            // Empty names and the literal ####!#### return -1 untouched. Otherwise a missing
            // playlist is created (1, with playlistcount raised by one only when creation returns
            // an object) or the highest-ID existing one is reused (0); a creation exception gives
            // -1 and nothing is added. The playlist object is released at the end.
            int resultarg = -1;
            if (!String.IsNullOrEmpty(plname) && plname != "####!####")
            {
                IITPlaylist pl = null;
                if (!CheckPlaylist(plname, IsDefaultPlaylist))
                {
                    try
                    {
                        pl = CreatePlaylist(plname);
                        if (pl != null)
                        {
                            playlistcount = playlistcount + 1;
                        }
                        resultarg = 1;
                    }
                    catch (Exception ex)
                    {
                        resultarg = -1;
                        LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
                else
                {
                    pl = GetPlayListByName(plname);
                    resultarg = 0;
                }
                if (pl != null)
                {
                    if (files != null && files.Count() > 0)
                    {
                        LogMessager.WriteDebug(String.Format("Playlist {0} add files, files count is {1}", pl.Name, files.Count));
                        var temp = new List<string>();
                        int count = 0;
                        // Sends paths in batches of 20: 45 files go as 20 and 20 inside the loop,
                        // then the remaining 5 after it.
                        foreach (var item in files)
                        {
                            temp.Add(item);
                            count++;
                            if (count >= 20)
                            {
                                // AddFiles takes its array by reference as an object, so the batch
                                // is boxed first. The cast to IITUserPlaylist throws for a
                                // playlist of another kind, and that exception leaves the method
                                // before the release below.
                                object tempitem = temp.ToArray();
                                ((IITUserPlaylist)pl).AddFiles(ref tempitem);
                                temp.Clear();
                                count = 0;
                            }
                        }
                        if (temp.Count() > 0)
                        {
                            object item = temp.ToArray();
                            ((IITUserPlaylist)pl).AddFiles(ref item);
                            temp.Clear();
                        }

                        LogMessager.WriteInfo(String.Format("Playlist {0} add files completed! ", pl.Name, files.Count));
                    }
                }
                else
                {
                    LogMessager.WriteInfo(String.Format("Playlist {0} not found", plname));
                }

                ClearMemoryObject(pl);
            }
            return resultarg;
        } //CreatePlaylistAndAddFiles(string plname, List<string> files)

        /// <summary>
        /// 向itunes添加播放列表
        /// </summary>
        /// <returns>
        /// <value>0：添加成功，1：添加播放列表，-1：返回错误</value>
        /// </returns>
        public int CreatePlaylistAndAddTracksFromItunes(string plname, List<IITTrack> tracks, bool IsDefaultPlaylist, ref int playlistcount)
        {
            // Same create-or-reuse rules and return codes as CreatePlaylistAndAddFiles, but adds
            // tracks already in iTunes one at a time with AddTrack instead of file paths in
            // batches.
            int resultarg = -1;
            if (!String.IsNullOrEmpty(plname) && plname != "####!####")
            {
                IITPlaylist pl = null;
                if (!CheckPlaylist(plname, IsDefaultPlaylist))
                {
                    try
                    {
                        pl = CreatePlaylist(plname);
                        if (pl != null)
                        {
                            playlistcount = playlistcount + 1;
                        }
                        resultarg = 1;
                    }
                    catch (Exception ex)
                    {
                        resultarg = -1;
                        LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
                else
                {
                    pl = GetPlayListByName(plname);
                    resultarg = 0;
                }
                if (pl != null)
                {
                    if (tracks != null && tracks.Count() > 0)
                    {
                        LogMessager.WriteDebug(String.Format("Playlist {0} add files, files count is {1}", pl.Name, tracks.Count));
                        foreach (var item in tracks)
                        {
                            object temparg = item;
                            ((IITUserPlaylist)pl).AddTrack(ref temparg);
                        }
                    }
                }
                else
                {
                    LogMessager.WriteDebug(String.Format("Playlist {0} not found", plname));
                }
                ClearMemoryObject(pl);
            }
            return resultarg;
        } //CreatePlaylistAndAddTracksFromItunes

        /// <summary>
        /// Collects the IDs of every cached playlist whose name equals pn exactly; returns an empty
        /// list, never null, when none match. Reads the static Playlists, so results reflect the
        /// last InitApp or UpdatePlaylists.
        /// </summary>
        public List<int> GetAllPlayList(string pn)
        {

            var result = new List<int>();

            foreach (IITPlaylist item in Playlists)
            {
                if (item.Name == pn)
                {
                    result.Add(item.playlistID);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the singleton on first use and calls InitApp on every call; InitApp reconnects
        /// only when itunesapp has been released and set to null, so this also restores the
        /// connection after an import method has dropped it.
        /// </summary>
        public static iTunesAppClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesAppClass();
                InitApp();
                return _instence;
            }
            else
            {
                InitApp();
            }
            return _instence;
        }

        /// <summary>
        /// Finds the iTunes media folder: reads the per-user My Music folder from the Shell Folders
        /// registry key, loads iTunes\iTunes Music Library.xml there as a plist and converts its
        /// Music Folder URL into a Windows path. Returns an empty string if the folder or XML file
        /// is missing; a missing registry key or value throws instead.
        /// </summary>
        public static string GetiTunesMusicFolder()
        {
            String lib = "";


            RegistryKey root = Registry.CurrentUser;

            RegistryKey key = OpenRegistryPath(root, @"\software\microsoft\windows\currentversion\explorer\shell folders");

            String musicDir = key.GetValue("My Music").ToString();



            if (Directory.Exists(musicDir))
            {

                lib = Path.Combine(musicDir, "iTunes\\iTunes Music Library.xml");

                if (File.Exists(lib))
                {

                    Dictionary<string, object> dic = (Dictionary<string, object>)PListReadWrite.readPlist(lib);

                    string music = dic["Music Folder"].ToString();

                    music = music.Replace("%20", " ").Remove(0, "file://localhost/".Length).Replace(@"/", @"\");

                    return music;
                }
            }

            return "";
        }

        /// <summary>
        /// Copies every track of the main library into a list. refreshMainLib calls InitApp, which
        /// does nothing while itunesapp is set, so it reconnects only after a release and does not
        /// refresh a live connection.
        /// </summary>
        List<IITTrack> GetMainLibTrackList(bool refreshMainLib)
        {
            if (refreshMainLib)
            {
                InitApp();
            }
            List<IITTrack> tracks = new List<IITTrack>();
            if (mainLibrary.Tracks != null & mainLibrary.Tracks.Count > 0)
            {
                foreach (IITTrack i in mainLibrary.Tracks)
                {
                    tracks.Add(i);
                }
            }
            return tracks;
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex characters (byte 0x0A becomes 0A), or an
        /// empty string when the file doesn't exist. ImportFilesToLibrary compares this with
        /// Md5Code using ordinal Equals, so stored codes must use the same uppercase form to match.
        /// </summary>
        private string GetMd5(string path)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
            FileStream get_file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
            get_md5.ComputeHash(get_file);
            get_file.Close();
            byte[] result = get_md5.Hash;
            StringBuilder return_Str = new StringBuilder();
            foreach (byte b in result)
            {
                return_Str.Append(String.Format("{0:X2}", b));
            }
            return return_Str.ToString();
        }

        /// <summary>
        /// 取自iTunesLib API读取接口
        /// </summary>
        /// <param name="plname"></param>
        /// <returns></returns>
        private IITPlaylist GetPlayListByName(string plname)
        {
            // When several playlists share the name, returns the one with the highest playlistID,
            // e.g. IDs 12 and 40 give 40; null when none match.
            var idlst = GetAllPlayList(plname);
            if (idlst == null || idlst.Count == 0)
            {
                return null;
            }
            int lastid = idlst.Max();

            foreach (IITPlaylist item in Playlists)
            {
                if (item.playlistID == lastid)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives an empty string for tracks without a file location and for any failure, including
        /// non-file tracks whose as-cast yields null; the caller then falls back to tag matching.
        /// </summary>
        string GetTrackFileMd5(IITTrack iittrack)
        {

            String fileMd5 = "";


            try
            {
                var track = iittrack as IITFileOrCDTrack;
                if (!String.IsNullOrEmpty(track.Location))
                {
                    fileMd5 = GetMd5(track.Location);
                }
            }
            catch
            {
                fileMd5 = "";
            }
            return fileMd5;
        }

        #region 核心 导入文件方法

        /// <summary>
        /// Adds all file paths to the main library in one AddFiles call, then works out which
        /// inputs became tracks. Each added track is matched to the first input whose Md5Code
        /// equals the track file's hash, or failing that whose artist, album and name match;
        /// matched inputs enter SuccessFileList once, optionally receive play count, rating and
        /// played date, and get the track location in DiscribleFile.MatchediTunesTrackPath.
        /// successcount is increased, not reset; time must not be later than the import start for
        /// the fallback scan to find new tracks.
        /// </summary>
        public void ImportFilesToLibrary(List<UnitFileEntity> files, bool containRatingAndPlayCount, ref int successcount, out List<UnitFileEntity> SuccessFileList, DateTime time)
        {
            SuccessFileList = new List<UnitFileEntity>();
            if (files != null && files.Count > 0)
            {
                LogMessager.WriteInfo(string.Format("the files ready to be transfered to itunes's counts are {0}", files.Count()));
                // Connects if there is no handle; if there is one but no iTunes process is
                // running, the stale handle is released and iTunes is restarted.
                if (itunesapp == null)
                {
                    InitApp();
                }
                else if (!UtilTool.ProcExsit("iTunes"))
                {
                    ReStartCom();
                }
                var paths = files.Select(f => { return f.FileaPth; }).ToArray();

                List<IITTrack> addedtracks;

                object p = paths;

                LogMessager.WriteInfo("Ready to add file into ituns.");

                IITOperationStatus aesult = null;
                if (mainLibrary != null && paths != null)
                {
                    // With mainLibrary null, aesult stays null and the method goes to the fallback
                    // scan below.
                    aesult = mainLibrary.AddFiles(ref p);
                }


                try
                {
                    // Refreshes the cached playlist collection after the import; a failure here is
                    // only logged.
                    UpdatePlaylists();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Update Playlist Exception:" + ex.Message);
                }


                // The returned tracks are used only if their count equals the input count; e.g. 10
                // files and 8 reported tracks switch to scanning the whole library by modification
                // time.
                if (aesult != null && aesult.Tracks.Count == files.Count())
                {
                    LogMessager.WriteInfo("OStatus is OK.");
                    addedtracks = new List<IITTrack>();
                    foreach (IITTrack item in aesult.Tracks)
                    {
                        addedtracks.Add(item);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("OStatus is Bad.");
                    addedtracks = AddedFileByTime(GetMainLibTrackList(true), time);
                }


                if (addedtracks != null && addedtracks.Count() > 0)
                {
                    LogMessager.WriteInfo(string.Format("itues new added tracks for compare is {0} files", addedtracks.Count()));

                    foreach (var addedtrack in addedtracks)
                    {
                        // Reads and hashes the whole track file for every added track.
                        var track = GetTrackFileMd5(addedtrack);
                        bool unfindcue = false;

                        if (!String.IsNullOrEmpty(track))
                        {
                            foreach (var file in files)
                            {
                                if (track.Equals(file.Md5Code))
                                {
                                    // The Contains check keeps each input listed once even if two
                                    // tracks match it; the location below is still overwritten by
                                    // the later track.
                                    if (!SuccessFileList.Contains(file))
                                    {
                                        SuccessFileList.Add(file);
                                        // The values are set a second time if the first attempt
                                        // throws; a second failure is only logged and the file
                                        // stays counted as a success.
                                        if (containRatingAndPlayCount)
                                        {
                                            try
                                            {
                                                addedtrack.PlayedCount = file.PlayedCount;
                                                addedtrack.Rating = file.Rating;
                                                addedtrack.PlayedDate = file.PlayedDate;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.WriteDebug(String.Format("Set palycount,rating error! StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                                try
                                                {
                                                    addedtrack.PlayedCount = file.PlayedCount;
                                                    addedtrack.Rating = file.Rating;
                                                    addedtrack.PlayedDate = file.PlayedDate;
                                                }
                                                catch (Exception xx)
                                                {
                                                    LogMessager.WriteDebug(String.Format("#2 Set palycount,rating error! StackTrace:{0}---Message:{1}", xx.StackTrace, xx.Message));
                                                }
                                            }

                                        }
                                    }
                                    // unfindcue set to true marks a hash match, which skips the
                                    // tag search for this track; break keeps only the first
                                    // matching input.
                                    unfindcue = true;
                                    if (addedtrack is IITFileOrCDTrack)
                                    {
                                        file.DiscribleFile.MatchediTunesTrackPath = (addedtrack as IITFileOrCDTrack).Location;
                                    }

                                    break;
                                }
                            }
                        }
                        // Tag fallback: artist, album and name must all be equal, with null
                        // matching empty and case mattering. The first input with the same three
                        // tags is taken even if its content differs, e.g. two files both tagged
                        // with empty artist, empty album and name Intro.
                        if (!unfindcue)
                        {
                            foreach (var file in files)
                            {
                                if (compareStringEqual(addedtrack.Artist, file.TrackArtist) && compareStringEqual(addedtrack.Album, file.TrackAlbum) && compareStringEqual(addedtrack.Name, file.TrackName))
                                {
                                    if (!SuccessFileList.Contains(file))
                                    {
                                        SuccessFileList.Add(file);
                                        if (containRatingAndPlayCount)
                                        {
                                            try
                                            {
                                                addedtrack.PlayedCount = file.PlayedCount;
                                                addedtrack.Rating = file.Rating;
                                                addedtrack.PlayedDate = file.PlayedDate;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.WriteDebug(String.Format("Set palycount,rating error! StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                                try
                                                {
                                                    addedtrack.PlayedCount = file.PlayedCount;
                                                    addedtrack.Rating = file.Rating;
                                                    addedtrack.PlayedDate = file.PlayedDate;
                                                }
                                                catch (Exception xx)
                                                {
                                                    LogMessager.WriteDebug(String.Format("#2 Set palycount,rating error! StackTrace:{0}---Message:{1}", xx.StackTrace, xx.Message));

                                                }
                                            }

                                        }
                                    }
                                    if (addedtrack is IITFileOrCDTrack)
                                    {
                                        file.DiscribleFile.MatchediTunesTrackPath = (addedtrack as IITFileOrCDTrack).Location;
                                    }
                                    break;
                                }
                            }
                        }
                    }


                }
                // Only distinct matched inputs count; with null or empty files the whole block is
                // skipped and successcount is unchanged.
                successcount = successcount + SuccessFileList.Count;

                LogMessager.WriteInfo(string.Format("Add File Completed,added {0} files", SuccessFileList.Count));
            }
        }//ImportFilesToLibrary(List<UnitFileEntity> files, bool containRatingAndPlayCount, ref int successcount, out List<UnitFileEntity> SuccessFileList, DateTime time)

        #endregion

        #region

        /// <summary>
        /// Adds each path with its own call, to the main library when plname is empty or else to
        /// the highest-ID playlist of that name (created if missing), raising ProssgerMessageEvent
        /// per file. It doesn't connect first, so the static handles must be live, e.g. from
        /// getInstence. Both events are raised directly, so handlers must be attached.
        /// </summary>
        public void ImportFileToLibaray(List<string> filepath, string plname)
        {
            int prosscount = 0;
            int TotalCount = filepath.Count();
            if (String.IsNullOrEmpty(plname))
            {
                if (filepath != null)
                {
                    foreach (var item in filepath)
                    {
                        prosscount++;
                        ProssgerMessageEvent(item, TotalCount, prosscount);
                        mainLibrary.AddFile(item);
                    }
                }

                UpdatePlaylists();

            }
            else
            {
                if (filepath != null)
                {
                    IITPlaylist pl = GetPlayListByName(plname);

                    if (pl == null)
                    {
                        pl = CreatePlaylist(plname);
                    }

                    foreach (var item in filepath)
                    {
                        prosscount++;
                        ProssgerMessageEvent(item, TotalCount, prosscount);
                        ((IITUserPlaylist)pl).AddFile(item);
                    }

                    ClearMemoryObject(pl);
                }
                UpdatePlaylists();
            }
            // Drops the connection on every completion; the next getInstence or import call
            // reconnects through InitApp.
            ClearAllMemoryObject();
            itunesapp = null;
            FinshEvent();
        }

        #endregion

        #region 
        //导入播放列表方法

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ExportPlaylist"></param>
        /// <param name="CopyFileList"></param>
        /// <param name="playlistcount">itunes新增播放列表数量</param>
        /// <returns></returns>
        public bool ImportPlaylistToLibaray(System.Collections.IList ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            // For each PlaylistDiscrible, selects the CopyFileList entries whose TrackID is in
            // Items and passes their MatchediTunesTrackPath values to CreatePlaylistAndAddFiles,
            // storing its 0, 1 or -1 in IsSuccess. Entries without a path are never added, so
            // paths must be filled first, as ImportFilesToLibrary does for each matched file's
            // DiscribleFile. Every ExportPlaylist element must be a PlaylistDiscrible with
            // non-null Items. Always returns true and releases the connection even when an
            // argument is null.
            if (ExportPlaylist != null && CopyFileList != null)
            {
                LogMessager.WriteInfo(String.Format("To add playlist to itunes,user selected {0} palylists and {1} tracks", ExportPlaylist.Count, CopyFileList.Count()));
                var notcontatiTunesPath = CopyFileList.Where(thefile => String.IsNullOrEmpty(thefile.MatchediTunesTrackPath));
                if (notcontatiTunesPath != null)
                {
                    LogMessager.WriteInfo(String.Format("The tracks has {0} items didnt include itunesfilepath.", notcontatiTunesPath.Count()));

                }
                if (itunesapp == null)
                {
                    InitApp();
                }
                else if (!UtilTool.ProcExsit("iTunes"))
                {
                    ReStartCom();
                } 

                List<ImportFileDiscrible> ittuntracks = new List<ImportFileDiscrible>();

                List<string> itunesplfilepath = new List<string>();
                int tempprosscount = 0;
                foreach (PlaylistDiscrible pd in ExportPlaylist)
                {
                    tempprosscount++;
                    ProssgerMessagePlaylistEvent(pd.PlaylistName, tempprosscount, ExportPlaylist.Count);
                    LogMessager.WriteInfo(String.Format("to operate playlist:{0}", pd.PlaylistName));

                    // itunesplfilepath is reused for every playlist, so it is emptied here;
                    // without that, paths from earlier playlists would be added to this one.
                    if (ittuntracks != null && ittuntracks.Count() > 0)
                    {
                        ittuntracks.Clear();
                    }
                    if (itunesplfilepath != null && itunesplfilepath.Count() > 0)
                    {
                        itunesplfilepath.Clear();
                    }

                    ittuntracks = CopyFileList.Where(fi => pd.Items.Contains(fi.TrackID)).ToList();

                    if (ittuntracks != null && ittuntracks.Count() > 0)
                    {
                        LogMessager.WriteInfo(String.Format("device's playlist[{0}] has {1} tracks", pd.PlaylistName, ittuntracks.Count()));

                        IITPlaylist iittplay = null;
                        // Takes the first playlist with this name in enumeration order to see
                        // which tracks it already holds; the add itself goes through
                        // GetPlayListByName, which picks the highest ID among same-named
                        // playlists.
                        foreach (IITPlaylist item in Playlists)
                        {
                            if (item.Name == pd.PlaylistName)
                            {
                                iittplay = item;
                                break;
                            }
                        }

                        if (iittplay != null)
                        {
                            LogMessager.WriteInfo(String.Format("itunes exist playlist[{0}]", pd.PlaylistName));
                            List<string> currplaylistTrackPath = new List<string>();
                            if (iittplay.Tracks != null && iittplay.Tracks.Count > 0)
                            {
                                foreach (var item in iittplay.Tracks)
                                {
                                    var theitem = item as IITFileOrCDTrack;

                                    if (theitem != null)
                                    {
                                        currplaylistTrackPath.Add(theitem.Location);
                                    }

                                }
                            }
                            LogMessager.WriteInfo(String.Format("itunes's playlist[{0}] has {1} tracks", pd.PlaylistName, currplaylistTrackPath.Count()));

                            // && binds tighter than ||, so an entry is added when it has a path
                            // and either IsExsit is false or the path is not already in the
                            // playlist. E.g. IsExsit true with the path present is skipped;
                            // IsExsit false is added even if present.
                            itunesplfilepath.AddRange(ittuntracks.Where(ifd => !String.IsNullOrEmpty(ifd.MatchediTunesTrackPath) && (ifd.IsExsit && !currplaylistTrackPath.Contains(ifd.MatchediTunesTrackPath) || !ifd.IsExsit)).Select(ifd => ifd.MatchediTunesTrackPath));
                        }
                        else
                        {
                            LogMessager.WriteInfo(String.Format("itunes doesn't exist playlist[{0}]", pd.PlaylistName));
                            // With no playlist of this name yet, every entry that has a path is
                            // added.
                            itunesplfilepath.AddRange(ittuntracks.Where(ifd => !String.IsNullOrEmpty(ifd.MatchediTunesTrackPath)).Select(ifd => ifd.MatchediTunesTrackPath));
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo(String.Format("playlist[{0}] isn't contain files", pd.PlaylistName));
                    }
                    LogMessager.WriteInfo(String.Format("PlaylistName:{0}, iTunesPLNeedAddedFilePath.count={1}", pd.PlaylistName, itunesplfilepath.Count()));
                    // Called even when the path list is empty, so a missing playlist is still
                    // created, with no tracks.
                    pd.IsSuccess = CreatePlaylistAndAddFiles(pd.PlaylistName, itunesplfilepath, pd.IsSystemPlaylist, ref playlistcount);

                    // Refreshes the cache so the next playlist's CheckPlaylist and
                    // GetPlayListByName see the one just created.
                    UpdatePlaylists();
                }
            }

            ClearAllMemoryObject();
            itunesapp = null;
            if (FinshEvent != null)
            {
                FinshEvent();
            }
            return true;
        }//ImportPlaylistToLibaray

        #endregion

        /// <summary>
        /// 初始化函数（仅仅作用于mainlibarary和playlist）
        /// </summary>
        private static void InitApp()
        {
            // Connects only while itunesapp is null: creates the iTunesApp COM object, then reads
            // the main library playlist and the library source's playlist collection. A failure at
            // any step releases the static handles and leaves itunesapp null, which callers treat
            // as not connected.
            if (itunesapp == null)
            {
                try
                {

                    itunesapp = new iTunesApp();
                }
                catch
                {
                    ClearAllMemoryObject();
                    itunesapp = null;
                }
                if (itunesapp != null)
                {
                    try
                    {
                        mainLibrary = itunesapp.LibraryPlaylist;

                    }
                    catch
                    {
                        ClearAllMemoryObject();

                        itunesapp = null;
                    }
                }
                if (itunesapp != null)
                {
                    try
                    {
                        Playlists = itunesapp.LibrarySource.Playlists;

                    }
                    catch
                    {
                        ClearAllMemoryObject();

                        itunesapp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the library file whose path UtilTool.GetiTunesLibraryItlFilePath gives, using
        /// ParseLibrary. If the file is missing, connects through getInstence and then checks for
        /// it up to 10 times one second apart, about 10 seconds in all; returns null if it still
        /// doesn't exist.
        /// </summary>
        private static Library LoadiTunesLib()
        {
            int count = 0;
            string path = UtilTool.GetiTunesLibraryItlFilePath();

            if (!File.Exists(path))
            {


                _instence = getInstence();
                for (int i = 0; i < 10; i++)
                {
                    count++;
                    if (File.Exists(path))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }


            if (!File.Exists(path))
            {
                return null;
            }

            FileInfo file = new FileInfo(path);
            ParseLibrary prparlib = new ParseLibrary();

            return prparlib.parse(file);
        }//LoadiTunesLib()

        /// <summary>
        /// Opens a registry path one subkey at a time, read-only. The first character (expected to
        /// be a backslash) is dropped and a trailing backslash appended so every segment ends in
        /// one: \software\microsoft becomes software\microsoft\ and opens software, then microsoft.
        /// A missing last segment returns null; a missing earlier one makes the next OpenSubKey
        /// call throw.
        /// </summary>
        private static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            s = s.Remove(0, 1) + @"\";

            while (s.IndexOf(@"\") != -1)
            {
                root = root.OpenSubKey(s.Substring(0, s.IndexOf(@"\")));
                s = s.Remove(0, s.IndexOf(@"\") + 1);
            }
            return root;
        }//OpenRegistryPath(RegistryKey root, string s)

        /// <summary>
        /// Releases and nulls the connection only if one exists, so repeated calls do nothing
        /// extra.
        /// </summary>
        public void ReleaseCom()
        {
            if (itunesapp != null)
            {
                ClearAllMemoryObject();
                itunesapp = null;
            }
        }

        /// <summary>
        /// 重启itunes进程
        /// </summary>
        private void ReStartCom()
        {
            // Used when a handle exists but no iTunes process runs: drops the handle, kills any
            // iTunes process, waits one second and reconnects through InitApp, which now sees
            // itunesapp as null.
            ReleaseCom();
            UtilTool.KillProc("iTunes");
            System.Threading.Thread.Sleep(1000);
            InitApp();
        }

        /// <summary>
        /// Re-reads the playlist collection so name lookups see playlists created since the last
        /// read; requires itunesapp to be non-null.
        /// </summary>
        private void UpdatePlaylists()
        {
            Playlists = itunesapp.LibrarySource.Playlists;
        }

        #endregion

        /// <summary>
        /// Progress handlers take a message, a total and a current count.
        /// </summary>
        public delegate void ProssgerMessageHandler(string Message, int TotalCount, int CurrCount);

        public delegate void ProssgerMessagePlaylistHandler(string Message, int TotalCount, int CurrCount);

        public delegate void CopyFileProssgerHandler(string Message, int TotalCount, int CurrCount);

        public delegate void FinshHandler();
    }
}
