/*
 * Imports on-the-go playlist changes from an older iOS device into the in-memory playlist
 * collection. StartSync finds each OnTheGoPlaylist plist in the device's iTunes folder, records
 * its path and passes it to SnycPlaylist. SnycPlaylist copies the file to the session temp folder,
 * reads it as a plist dictionary, and then creates, refills or deletes one playlist. CleanUp
 * should follow StartSync, because it deletes the recorded files from the device.
 */
using LormeMex.Parsers.iTunesDB;
using BriviTec.Plist;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.IO;

namespace LormeMex.Parsers.SyncPlaylist
{
    class SnycPlaylistToCDB_BelowIOS4:ISyncPlaylistToCDB
    {


        #region Instance Variable
        /// <summary>
        /// Device whose file system, playlists and tracks every method here reads or changes.
        /// </summary>
        protected IPod _iPod;
        #endregion

        public SnycPlaylistToCDB_BelowIOS4(IPod iPod)
        {
            _iPod = iPod;
        }
        /// <summary>
        /// Device paths recorded by StartSync, in processing order; they are recorded before each
        /// file is read.
        /// </summary>
        protected List<string> filePaths = new List<string>();
        /// <summary>
        /// Deletes each recorded path from the device; the list is not emptied, so it deletes
        /// nothing if StartSync has not run.
        /// </summary>
        public void CleanUp()
        {
            foreach (string path in filePaths)
            {
                _iPod.FileSystem.DeleteFile(path);
            }
        }
        /// <summary>
        /// Reads a copy in temp storage rather than the device file; a path that does not exist is
        /// skipped without error.
        /// </summary>
        private void SnycPlaylist(string fileName,string path)
        {
            if (_iPod.FileSystem.FileExists(path))
            {
                string temFilePath = Path.Combine(_iPod.Session.TempFilesPath, fileName);
                _iPod.FileSystem.CopyFileFromDevice(path, temFilePath);
                Dictionary<string, object> dictionary = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(temFilePath);
                string playlistName = "";
                if (dictionary.ContainsKey("name"))
                {
                    playlistName = (string)dictionary["name"];
                    // Entries named SYNC_MARKER change no playlist.
                    if (!"SYNC_MARKER".Equals(playlistName))
                    {
                        // The dictionary must hold playlistPersistentID as an integer value, or
                        // the cast fails.
                        Int64 playlistDBId = (Int64)dictionary["playlistPersistentID"];
                        List<Object> lstTrackdbid = null;
                        if (dictionary.ContainsKey("trackPersistentIDs") && dictionary["trackPersistentIDs"] != null)
                            lstTrackdbid = (List<Object>)dictionary["trackPersistentIDs"];
                        // Playlists are matched by name, so an existing one keeps its own ID and
                        // has its contents replaced, while a new one takes the file's ID.
                        Playlist playlist = _iPod.Playlists.GetPlaylistByName(playlistName);
                        if (playlist == null)
                        {
                            playlist = _iPod.Playlists.Add(playlistDBId, playlistName);
                        }
                        else
                        {
                            playlist.RemoveAllItems();
                        }
                        if (lstTrackdbid != null)
                        {
                            foreach (var x in lstTrackdbid)
                            {
                                // Track IDs with no matching track are skipped, so the playlist
                                // can end up shorter than the list.
                                Track track = _iPod.Tracks.FindByDBId((Int64)x);
                                if (track != null)
                                    playlist.AddTrack(track);
                            }
                        }
                    }
                }
                else if (dictionary.ContainsKey("playlistDeleted"))
                {
                    bool deleted = (bool)dictionary["playlistDeleted"];
                    Int64 playlistDBId = (Int64)dictionary["playlistPersistentID"];
                    if (deleted)
                    {
                        Playlist playlist = _iPod.Playlists.GetPlaylistById(playlistDBId);
                        if (playlist != null)
                        {
                            _iPod.Playlists.Remove(playlist, false);
                        }
                    }
                }
            }
        }
        #region ISyncPlaylistToCDB implementation
        public void StartSync()
        {
            
            if (_iPod.FileSystem.GetProvider() != null)
            {
                // The provider must be an IPhone for this cast to succeed.
                foreach (IPhoneFileInfo iPhoneFile in ((IPhone)_iPod.FileSystem.GetProvider()).GetItemsInDirectory(_iPod.FileSystem.ITunesFolderPath, DirectoryItems.Files))
                {
                    // LastIndexOf returns -1 only when "cig" is absent, so OnTheGoPlaylist_0.plist
                    // passes but any name containing "cig" is skipped.
                    if (iPhoneFile.Name.StartsWith("OnTheGoPlaylist_") && iPhoneFile.Name.LastIndexOf("cig") < 0)
                    {
                        filePaths.Add(iPhoneFile.Path);
                        SnycPlaylist(iPhoneFile.Name, iPhoneFile.Path);
                    }
                }

                // The unnumbered file is handled after all numbered ones.
                if (_iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist")))
                {
                    string test = Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist");
                    filePaths.Add(test);
                    SnycPlaylist("OnTheGoPlaylist.plist", test);
                }
            }
        }
        #endregion
    }
}
