/*
 * Adds a list of tracks to one playlist on a device found by key. The constructor looks up the
 * device through CIPodManager and keeps the track list and playlist id. InitProcedure starts a
 * sync on that device, or reports a detection failure, and sets threadBreak when there is nothing
 * to add. DoProcedure then finds the playlist and adds the device's own copy of each given track.
 * The threadBreak flag is checked before the loop and once per track, so a break stops the work
 * between tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.CPod;
using LormeMex.Parsers.iTunesDB;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    public class AddTrackToList : AbstractProcedure
    {
        private long PlaylistID;
        private List<Track> TrackList;

        public AddTrackToList(string identify, List<Track> trackList, long playlistID)
        {
            // pod is null when no device matches the key; InitProcedure reports that case and
            // returns false.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            TrackList = trackList;
            PlaylistID = playlistID;
        }

        protected override void DoProcedure()
        {
            if (threadBreak)
                return;

            int count = TrackList.Count;
            base.OnProcedureMessageEvent("MSG_wait");
            // An unknown id gives a null playlist, which the else branch only logs.
            Playlist playlist = pod.Playlists.GetPlaylistById(PlaylistID);
            LogMessager.WriteInfo(string.Format("Ready to add {0} tracks to playlist, playlist's id is {1}", count, PlaylistID));
            if (playlist != null)
            {
                foreach (Track track in TrackList)
                {
                    base.OnProcedureMessageEvent("MSG_AddPlayList", new object[] { track.Title });
                    if (threadBreak)
                        return;

                    string Title = track.Title;
                    // Each given track is looked up again by DBId in the device's own collection,
                    // so the playlist receives the instance that collection holds. Ids with no
                    // match are skipped without a message.
                    Track track2 = pod.Tracks.FindByDBId(track.DBId);
                    if (track2 != null)
                    {
                        playlist.AddTrack(track2);
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo(string.Format("Playlist is not exist,the id is {0}", PlaylistID.ToString()));
            }
        }

        protected override bool InitProcedure()
        {
            // StartSync runs before the list and id checks below, so it runs even when there is
            // nothing to add.
            if (pod != null)
                pod.StartSync();
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            // A null or empty list, or playlist id 0, sets threadBreak but still returns true;
            // DoProcedure then returns at its first check.
            if (TrackList == null || TrackList.Count() == 0 || PlaylistID == 0)
            {
                threadBreak = true;
            }

            return true;
        }
    }
}
