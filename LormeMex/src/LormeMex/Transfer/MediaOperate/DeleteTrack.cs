/*
 * Removes tracks from a device's database and, on devices marked IsAirSync, sends the deletions
 * through an AirSync DelFile transfer. For media types other than voice memos, InitProcedure
 * starts a sync, and DoProcedure removes each track in the inherited DelTracks list while counting
 * progress. SaveDataToDevice then either starts AirSync with a deletion list or saves the database
 * directly. Voice memos skip StartSync and per-track removal and pass DelTracks straight to
 * AirSync. On the AirSync path, completion comes from OnSyncFinishedEvent; on the direct path,
 * SaveDataToDevice raises it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LormeMex.Parsers.iTunesDB;
using LormeMex.CommonEnum;
using LormeMex.CPod;
using LormeMex.Transfer.MediaTrans;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    public class DeleteTrack : AbstractProcedure
    {
        private AirSync _airsync;
        private string MediaType;

        public DeleteTrack(IPod ipod, List<Track> deleteTrackList, string mediaType)
        {
            this.pod = ipod;
            this.DelTracks = deleteTrackList;
            MediaType = mediaType;
        }

        protected override void DoProcedure()
        {
            // Voice memos are detected by comparing the MediaType string with
            // Nodes.Category_VoiceMemos converted with ToString.
            if (MediaType != Nodes.Category_VoiceMemos.ToString())
            {
                base.currCount = 0;
                base.totalCount = base.DelTracks.Count;
            }

            if (MediaType != Nodes.Category_VoiceMemos.ToString())
            {
                foreach (Track track in base.DelTracks)
                {
                    if (threadBreak)
                        break;
                    this.RemoveTrack(track);
                    base.currCount++;
                    // After the third of ten tracks, the message arguments are (3, 10).
                    base.OnProcedureMessageEvent("MSG_Deleting", new object[] { base.currCount, base.totalCount });
                }
            }
            
            // A break skips SaveDataToDevice, so removals already made in memory are not saved
            // here, and only completion is raised.
            if (!threadBreak)
            {
                this.SaveDataToDevice();
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Completed");
            }
        }

        protected override bool InitProcedure()
        {
            LogMessager.WriteInfo("-------------------Delete Tracks------------------  ");

            base.OnProcedureMessageEvent("Preparing Data...");
            if (pod != null)
            {
                if (MediaType != Nodes.Category_VoiceMemos.ToString())
                    pod.StartSync();
            }
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            // This check runs after StartSync, so an empty list still starts a sync before
            // returning false.
            if (DelTracks == null || DelTracks.Count() == 0)
            {
                LogMessager.WriteInfo("Delete Tracks Is Null");
                threadBreak = true;
                return false;
            }
            return true;
        }

        private void OnSyncFinishedEvent(IPod ipod)
        {
            // When SaveDataToDevice assigned DelTracks to Session.DeletedTracks, both names refer
            // to one list, so this also empties the session list.
            base.DelTracks.Clear();
            this._airsync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
            OnProcedureCompeleteEvent("MSG_COM_Completed");
            LogMessager.WriteInfo("-------------------End Airsync Delete Tracks------------------  ");
        }

        private void RemoveTrack(Track track)
        {
            // Purchased tracks are not removed from pod.Tracks here; they are queued in
            // Session.DeletedTracks and reported as removed.
            if (track.IsPurchaseFile)
            {
                pod.Session.DeletedTracks.Add(track);
                base.OnRemoveCollectionEvent(track.DBId);
            }
            else
            {
                long id = 0;
                #region Add App store's Book Del Condition
                if (track.MediaType == LormeMex.Parsers.iTunesDB.MediaType.Books
                    || track.MediaType == LormeMex.Parsers.iTunesDB.MediaType.PDFBooks
                    || track.MediaType == LormeMex.Parsers.iTunesDB.MediaType.Ringtone)
                {
                    try
                    {
                        // An empty PersistentID falls back to DBId. A value that fails long.Parse,
                        // such as "abc", gives -1, and that track is skipped below.
                        id = (string.IsNullOrEmpty(track.PersistentID) ? track.DBId : long.Parse(track.PersistentID));   //版本低的设备没有PersistentID, 以DBId为准。
                    }
                    catch
                    {
                        id = -1;
                    }
                }
                else
                {
                    id = track.DBId;
                }
                #endregion

                if (id != -1)
                {
                    Track track2 = pod.Tracks.FindByDBId(id);
                    if (track2 != null)
                    {
                        if (pod.Tracks.Remove(track2))
                        {
                            // rebindSet records the media type of each track actually removed.
                            rebindSet.Add(track.MediaType);
                            base.OnRemoveCollectionEvent(track.DBId);
                        }
                        else
                        {
                            LogMessager.WriteInfo("Remove Track Is Error.");
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Not Find Track.");
                    }
                }
            }
        }

        private void SaveDataToDevice()
        {
            if (pod.DeviceInfo.IsAirSync)
            {
                List<Track> list = new List<Track>();

                if (MediaType != Nodes.Category_VoiceMemos.ToString())
                {
                    list = pod.Session.DeletedTracks;
                    // When no purchased tracks were queued, the whole DelTracks list becomes the
                    // session's deletion list. With three ordinary tracks, DeletedTracks is empty,
                    // so it is replaced by those three.
                    if (list.Count == 0 && DelTracks.Count > 0)
                    {
                        pod.Session.DeletedTracks = DelTracks;
                        list = DelTracks;
                    }

                    if ((list == null) || (list.Count == 0))
                    {
                        LogMessager.WriteInfo("Deleted Tracks Is Null.");
                        return;
                    }
                }
                else
                {
                    // For voice memos, DelTracks is used directly with no removal step and no
                    // empty check.
                    pod.Session.DeletedTracks = DelTracks;
                    list = DelTracks;
                }

                this._airsync = new AirSync(pod, list, SyncCtrType.DelFile, MediaType);
                this._airsync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
                if (this._airsync.PrepareData())
                {
                    this._airsync.StartTransfer();
                }
                else
                {
                    LogMessager.WriteInfo("AirSync Prepare Data Is Error.");
                }
            }
            else
            {
                base.OnProcedureMessageEvent("MSG_COM_Update_DataBase");
                pod.SaveChanges();
                LogMessager.WriteInfo("-------------------End Delete Tracks------------------  ");
                OnProcedureCompeleteEvent("MSG_COM_Completed");
            }
            // EndSync runs after either branch, but the empty-list return above skips it.
            pod.EndSync();
        }


    }
}
