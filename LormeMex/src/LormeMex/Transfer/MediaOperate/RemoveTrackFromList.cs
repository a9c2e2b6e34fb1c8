/*
 * Removes a list of tracks from one playlist on a device found by key through CIPodManager.
 * InitProcedure starts a sync when the device exists and marks a null or empty list to stop.
 * DoProcedure looks up the playlist, removes each track, and raises a remove-collection event and
 * a progress message for each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.iTunesDB;
using LormeMex.CPod;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    public class RemoveTrackFromList : AbstractProcedure
    {
        #region [Fields]

        private List<Track> DeleteTrackList;

        private Int64 PlaylistID;

        #endregion [Fields]


        #region [Constructors]

        public RemoveTrackFromList(string identify, List<Track> deleteTrackList, Int64 playlistID)
        {
            // The lookup may yield null, in which case InitProcedure raises completion with
            // MSG_COM_Detect_Data and returns false.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);

            DeleteTrackList = deleteTrackList;
            PlaylistID = playlistID;
        }
        #endregion


        #region [Methods]
        protected override void DoProcedure()
        {
            if (!threadBreak)
            {
                int trackCount = 0;
                // A playlist id of 0 is treated as no playlist and stops the run.
                if (PlaylistID == 0)
                {
                    threadBreak = true;
                }
                if (!threadBreak)
                {
                    int track_count = DeleteTrackList.Count;                    
                    LogMessager.WriteInfo(String.Format("Ready to remove {0} tracks from playlist whose id is {1}", track_count, PlaylistID));
                    Playlist playlist = pod.Playlists.GetPlaylistById(PlaylistID);
                    if (playlist == null)
                    {
                        LogMessager.WriteInfo(String.Format("Playlist is not exist,the id is {0}", PlaylistID));
                        threadBreak = true;
                    }
                    // When the playlist was not found, threadBreak is already set, so the first
                    // iteration returns before RemoveTrack is called.
                    foreach (Track track in DeleteTrackList)
                    {
                        trackCount++;
                        if (threadBreak)
                        {
                            return;
                        }
                        string title = track.Title;
                        playlist.RemoveTrack(track);
                        // Each removal is followed by an event carrying the track's DBId, then an
                        // MSG_Deleting message with no arguments.
                        base.OnRemoveCollectionEvent(track.DBId);
                        this.OnProcedureMessageEvent("MSG_Deleting", null);
                    }
                }
            }
        }

        protected override bool InitProcedure()
        {
            if (pod != null)
            {
                pod.StartSync();
            }
            else
            {
                this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }
            // StartSync has already run by the time an empty list is found, and the method still
            // returns true with threadBreak set.
            if (this.DeleteTrackList == null || this.DeleteTrackList.Count() == 0)
            {
                threadBreak = true;
            }

            return true;
        }

        #endregion [Methods]
    }
}
