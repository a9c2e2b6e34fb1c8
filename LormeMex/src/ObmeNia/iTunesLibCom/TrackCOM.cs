/*
 * Adds files to the iTunes library, searches its tracks and closes iTunes through the COM
 * application object itApp from the base class. The add and search methods call InitiTunesInstence
 * first, while CloseiTunesApp quits iTunes and clears itApp. The three AddFileToiTunesLib
 * overloads share one result rule: true when LibraryPlaylist.AddFile returned a status object,
 * false when it returned null, when an exception was logged or, in the four-argument overload,
 * when LibraryPlaylist is null. SearchTrackInfo maps the caller's search kind onto an iTunes
 * search field and copies matching tracks into plain iTunesTrack records.
 */
using ObmeNia.iTunesLibCom.Model;
using BriviTec.SysLog;
using iTunesLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeNia.iTunesLibCom
{
    /// <summary>
    /// iTunes 操作
    /// </summary>
    public class TrackCOM : iTunesLibCOM
    {
        public TrackCOM()
        {
            InitiTunesInstence();
        }

        public bool AddFileToiTunesLib(string filePath)
        {
            InitiTunesInstence();
            IITOperationStatus completeStatus = null;
            try
            {
                // AddFile's status is the only success signal; an error while editing the returned
                // tracks also clears it, so that call returns false.
                completeStatus = itApp.LibraryPlaylist.AddFile(filePath);
                
                foreach (IITTrack itrack in completeStatus.Tracks)
                {
                    itrack.Album = "fdsfdsffdsf";//这里可以任意修改
                }
            }
            catch (Exception exp)
            {
                completeStatus = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.Error);
            }
            if (completeStatus != null)
                return true;
            else
                return false;
        }
        public bool AddFileToiTunesLib(string filePath, AddFileEnum fileEnum)
        {
            InitiTunesInstence();
            IITOperationStatus completeStatus = null;
            try
            {
                // Any exception is logged and treated like a null status.
                completeStatus = itApp.LibraryPlaylist.AddFile(filePath);//操作状态 
            }
            catch (Exception exp)
            {
                completeStatus = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.Error);
            }
           
            // A non-null status is the only path to true; every other path ends in false.
            if (completeStatus != null)//这种状态表示添加了文件
                return true;

            /*这种状态是itunes已经添加的歌曲，pdimcodecinfo并不会返回数据*/

            //这里面并不会给iTunesTrack赋值，我们项目中可以尽量读取iTunes中的歌曲
            IITTrackCollection trackCollections = itApp.LibraryPlaylist.Tracks;
            //这因该是最后添加到的位置
            if (trackCollections != null && trackCollections.Count > 0)
            {
                int TrackCount = trackCollections.Count;
                IITTrack track = trackCollections[TrackCount - 1];
            }
            return false;
        }
        /// <summary>
        /// 添加歌曲到iTunes
        /// </summary>
        /// <param name="filePath">filePath</param>
        /// <param name="Album">专辑名</param>
        /// <param name="Artist">艺术家</param>
        /// <returns></returns>
        public bool AddFileToiTunesLib(string filePath,string Album,string Artist,int playCount)
        {
            InitiTunesInstence();
            IITOperationStatus completeStatus = null;
            try
            {
                // Checked first so a missing library playlist is logged and returns false before
                // AddFile is attempted.
                if (itApp.LibraryPlaylist == null)
                {
                    LogMessager.WriteInfo("Library Playlist Is Null.");
                    return false;
                }
              
                completeStatus = itApp.LibraryPlaylist.AddFile(filePath);

                // A status with no tracks still counts as success; only the metadata step is
                // skipped.
                if (completeStatus != null && completeStatus.Tracks != null)
                {
                    IITTrackCollection iTTracks = completeStatus.Tracks;

                    if (iTTracks != null && iTTracks.Count > 0)
                    {
                        foreach (IITTrack it in iTTracks)//遍历了
                        {
                            if (it != null)
                            {
                                // Album and Artist are filled only when empty or null, and
                                // PlayedCount only when zero, so values iTunes already holds win:
                                // a track with album "X" keeps it, while one with no album gets
                                // the Album argument.
                                if (string.IsNullOrEmpty(it.Album))//设置专辑
                                {
                                    it.Album = Album;
                                }
                                if (string.IsNullOrEmpty(it.Artist))
                                {
                                    it.Artist = Artist;
                                }
                                if (it.PlayedCount == 0)
                                {
                                    it.PlayedCount = playCount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                completeStatus = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.Error);
            }
            if (completeStatus != null)//这种状态表示添加了文件
                return true;
            else
                return false;
        }

        /// <summary>
        /// Does nothing when itApp is already null; otherwise iTunes is told to quit and the
        /// reference is dropped, so a second call is a no-op.
        /// </summary>
        public void CloseiTunesApp()
        {
            if (itApp != null)
            {
                itApp.Quit();
                itApp = null;
            }
        }

        public List<iTunesTrack> SearchTrackInfo(string searchText, SearechEnum searchType)
        {
            InitiTunesInstence();
            // Artists is the fallback, so an enum value without a case below searches by artist.
            ITPlaylistSearchField SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;

            switch (searchType)
            {
                case SearechEnum.SearchFieldAll:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
                    break;

                case SearechEnum.SearchFieldVisible:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldVisible;
                    break;

                case SearechEnum.SearchFieldArtists:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
                    break;

                case SearechEnum.SearchFieldAlbums:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldAlbums;
                    break;

                case SearechEnum.SearchFieldComposers:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldComposers;
                    break;

                case SearechEnum.SearchFieldSongNames:
                    SrearchField = ITPlaylistSearchField.ITPlaylistSearchFieldSongNames;
                    break;

                default:
                    break;
            }

            List<iTunesTrack> listRet = new List<iTunesTrack>();

            IEnumerable<IITTrack> searchResults = null;
            // An empty or null searchText lists every library track with a non-empty artist and
            // ignores the search field; otherwise iTunes' own Search runs on the chosen field.
            try
            {
                //如果说搜索文本为Null，直接拿iTunes资料库中的数据
                if (string.IsNullOrEmpty(searchText))
                {
                    // The ?. only guards LibraryPlaylist; the Where is lazy, so the Artist test
                    // runs later, when the results are counted and enumerated outside this try.
                    searchResults = itApp.LibraryPlaylist?.Tracks.Cast<IITTrack>()
                        .Where(t => !string.IsNullOrEmpty(t.Artist));
                }
                else
                {
                    var result = itApp.LibraryPlaylist.Search(searchText, SrearchField);
                    searchResults = result?.Cast<IITTrack>();
                }
            }
            catch
            {
                // Failures are logged and leave searchResults null, so the caller gets an empty
                // list rather than an exception.
                LogMessager.WriteInfo("Search iTunes Track Is Error.");
            }
            // Count() and the foreach each enumerate the results, so the track collection is
            // walked twice.
            if (searchResults != null && searchResults.Count() > 0)
            {
                foreach (IITTrack track in searchResults)
                {
                    iTunesTrack newTrack = new iTunesTrack()
                    {
                        Artist = track.Artist,
                        Album = track.Album,
                        Name = track.Name,
                    };
                    listRet.Add(newTrack);
                }
                searchResults = null;
            }
            return listRet;
        }

        /// <summary>
        /// Sends the same minimise request as PlaylistCOM's override to the base window control.
        /// </summary>
        public override bool SetiTunesWindowMinmized()
        {
            return base.ControliTunesBrowserWindow(WindowType.Minimized, true);
        }
    }
}
