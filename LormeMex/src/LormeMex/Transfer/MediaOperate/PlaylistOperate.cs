/*
 * Runs one playlist change on a device as a procedure, and the constructor used fixes the
 * operation (add, rename, delete playlists, add tracks or remove tracks) and its inputs.
 * InitProcedure logs the start, checks the device and the inputs for that operation, looks up the
 * target playlist into _playlistItem for rename and track changes, and starts a sync. DoProcedure
 * applies the change to the in-memory collections and then either saves and ends the sync or
 * reports the error and ends the sync. Saving goes through an AirSync transfer when the device
 * uses AirSync and through SaveChanges otherwise.
 */
using System;
using System.Collections.Generic;
using LormeMex.Transfer.MediaTrans;
using LormeMex.Parsers.iTunesDB;
using BriviTec.SysLog;
using LormeMex.Exceptions;
using LormeMex.CommonEnum;

namespace LormeMex.Transfer.MediaOperate
{
    /// <summary>
    /// 播放列表操作类
    /// </summary>
    public class PlaylistOperate : AbstractProcedure
    {
        #region 属性

        /// <summary>
        /// Set only on the AirSync save path, and kept so that OnSyncFinishedEvent can detach the
        /// same handlers.
        /// </summary>
        private AirSync _airsync;

        bool _isDelTracks = false;

        OperateEnum _operateType;

        /// <summary>
        /// Playlist id for rename and track operations; it stays 0 unless a constructor sets it.
        /// </summary>
        long _playlistID = 0;

        List<long> _playlistIDList = new List<long>();
        /// <summary>
        /// Filled by InitProcedure for rename, add-track and remove-track, and InitProcedure
        /// returns false when the lookup fails, so DoProcedure relies on it being set.
        /// </summary>
        Playlist _playlistItem;

        string _playlistName = "";

        List<Track> _tracks;

        #endregion

        /// <summary>
        /// 构造函数重载
        /// </summary>
        /// <param name="playlistName"></param>
        /// <param name="pod"></param>
        public PlaylistOperate(IPod ipod, string playlistName)
        {
            // Add-playlist needs only the name, and InitProcedure rejects a null or empty one.
            pod = ipod;
            _operateType = OperateEnum.AddPlaylist;
            this._playlistName = playlistName;
        }

        /// <summary>
        /// 构造函数重载
        /// </summary>
        /// <param name="playListID"></param>
        /// <param name="tracks"></param>
        /// <param name="pod"></param>
        public PlaylistOperate(IPod ipod, List<Track> tracks, long playListID)
        {
            // Add-track mode: later, a track is added only if it has a non-zero DBId that is found
            // on the device.
            _operateType = OperateEnum.AddTrackToPlaylist;
            pod = ipod;
            this._playlistID = playListID;
            _tracks = tracks;
        }

        /// <summary>
        /// 构造函数重载
        /// </summary>
        /// <param name="tracks"></param>
        /// <param name="playListID"></param>
        /// <param name="pod"></param>
        /// <param name="_operateType"></param>
        public PlaylistOperate(IPod ipod, List<Track> tracks, long playListID, OperateEnum operateType)
        {
            // Lets the caller choose the operation, and it is the only way to get
            // RemoveTrackToPlaylist, which no other constructor sets.
            this._operateType = operateType;
            pod = ipod;
            this._playlistID = playListID;
            _tracks = tracks;
        }

        /// <summary>
        /// 构造函数重载
        /// </summary>
        /// <param name="playListIDs"></param>
        /// <param name="IsDelTracks"></param>
        /// <param name="pod"></param>
        public PlaylistOperate(IPod ipod, List<long> playListIDs, bool isDelTracks)
        {
            pod = ipod;
            _operateType = OperateEnum.DelPlaylist;
            // The list is kept by reference, so DoProcedure later iterates the caller's own list.
            _playlistIDList = playListIDs;
            this._isDelTracks = isDelTracks;
        }

        /// <summary>
        /// 构造函数重载
        /// </summary>
        /// <param name="playlistID"></param>
        /// <param name="playlistName"></param>
        /// <param name="pod"></param>
        public PlaylistOperate(IPod ipod, long playlistID, string playlistName)
        {
            // Rename mode: InitProcedure resolves playlistID to a playlist, and DoProcedure
            // assigns the new name to it.
            pod = ipod;
            _playlistID = playlistID;
            _playlistName = playlistName;
            _operateType = OperateEnum.UpdatePlaylist;
        }



        /// <summary>
        /// 错误消息处理，AirSync
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        void airsync_FileErrorMessageEvent(string messID, params object[] parms)
        {
            // AirSync errors are forwarded as ordinary procedure messages, not through
            // OnProcedureErrorEvent.
            OnProcedureMessageEvent(messID, parms);
        }

        /// <summary>
        /// 回调消息函数
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        void airsync_FileProgressMessageEvent(string messID, params object[] parms)
        {
            OnProcedureMessageEvent(messID, parms);
        }

        /// <summary>
        /// 执行方法
        /// </summary>
        protected override void DoProcedure()
        {
            // When threadBreak is already set, nothing is changed, saved or ended here.
            if (this.threadBreak)
            {
                LogMessager.WriteInfo("Thread Stop.");
                return;
            }
            // isSave stays true unless one of the catches runs, and it decides between saving and
            // only ending the sync.
            bool isSave = true;

            try
            {
                switch (_operateType)
                {
                    case OperateEnum.AddPlaylist:
                        this.OnProcedureMessageEvent("MSG_Adding", null);
                        // Adds the playlist by name only; it reaches the device through
                        // SaveDataToDevice.
                        pod.Playlists.Add(_playlistName);
                        break;
                    case OperateEnum.UpdatePlaylist:
                        this.OnProcedureMessageEvent("MSG_Rename", null);
                        _playlistItem.Name = _playlistName;
                        break;
                    case OperateEnum.DelPlaylist:
                        this.currCount = 0;
                        // Progress is reported per id as current and total, so three ids give (1,
                        // 3), (2, 3), (3, 3); _isDelTracks is passed through to Remove for each
                        // playlist.
                        this.totalCount = _playlistIDList.Count;
                        foreach (long pl in _playlistIDList)
                        {
                            this.currCount++;
                            this.OnProcedureMessageEvent("MSG_Deleting", this.currCount, this.totalCount);
                            //根据文件化ID获取到指定的Playlist
                            Playlist playlist = pod.Playlists.GetPlaylistById(pl);
                            pod.Playlists.Remove(playlist, _isDelTracks);
                        }
                        break;
                    case OperateEnum.AddTrackToPlaylist:
                        foreach (Track tck in _tracks)
                        {
                            currCount++;
                            OnProcedureMessageEvent("MSG_AddPlayList", tck.Title);
                            //判断指定的Track是否在指定的pod的LiteDbID.
                            if (tck.DBId != 0 && pod.Tracks.FindByDBId(tck.DBId) != null)
                            {
                                // Reached only for a track with a non-zero DBId that FindByDBId
                                // finds; any other track is skipped after its message has already
                                // been sent.
                                _playlistItem.AddTrack(tck);
                            }
                        }
                        break;
                    case OperateEnum.RemoveTrackToPlaylist:
                        foreach (Track tck in _tracks)
                        {
                            currCount++;
                            OnProcedureMessageEvent("MSG_RemovePlaylist", tck.Title);
                            //判断指定的Track是否在指定的pod的LiteDbID.
                            if (tck.DBId != 0 && pod.Tracks.FindByDBId(tck.DBId) != null)
                            {
                                // Uses the same filter as adding: a track with DBId 0 or one not
                                // found on the device is passed over.
                                _playlistItem.RemoveTrack(tck);
                            }
                        }
                        break;
                }
            }
            catch (OperationNotAllowedException onaEx)
            {
                // OperationNotAllowedException supplies its own message id and arguments to the
                // error event. This catch must stay before the general one, since C# rejects a
                // catch that an earlier catch already covers.
                isSave = false;
                String msgID = onaEx.MessageId;
                object[] msgPara = onaEx.MsgParas;
                this.OnProcedureErrorEvent(msgID, msgPara);
                LogMessager.WriteInfo(String.Format("ex Message:{0},StackTrace:{1}", onaEx.Message, onaEx.StackTrace));
            }
            catch (Exception ex)
            {
                // Any other failure is reported with a fixed unknown-error id and logged with its
                // stack trace.
                isSave = false;
                this.OnProcedureErrorEvent("MSG_SystemError_Unknown_Error", null);
                LogMessager.WriteInfo(String.Format("ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
            }

            threadBreak = isSave;

            // On success SaveDataToDevice saves the changes and ends the sync; on failure only the
            // sync is ended and the in-memory edits are not saved.
            if (isSave)
            {
                SaveDataToDevice();
            }
            else
            {
                pod.EndSync();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        protected override bool InitProcedure()
        {
            // The start line is logged before any check, so a rejected run still logs Start but no
            // End.
            WritePlaylistOperateLog(true);
            if (pod == null)
            {
                LogMessager.WriteInfo("Playlist Operate is error. pod object is null.");
                // A missing device is the only failure here that raises the completion event; the
                // other failures only log and set threadBreak.
                this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            if (pod.Playlists == null)
            {
                LogMessager.WriteInfo("Device Pod Playlist Collections is null.");
                this.threadBreak = true;
                return false;
            }

            switch (_operateType)
            {
                case OperateEnum.AddPlaylist:
                    if (String.IsNullOrEmpty(_playlistName))
                    {
                        LogMessager.WriteInfo("Add Playlist is error. playlist Name is null.");
                        this.threadBreak = true;
                        return false;
                    }
                    break;

                case OperateEnum.DelPlaylist:
                    if (_playlistIDList.Count == 0)
                    {
                        LogMessager.WriteInfo("Playlist ID List Is Null.");
                        this.threadBreak = true;
                        return false;
                    }
                    break;

                // These three operations share the lookup of _playlistID, and only adding tracks
                // also requires a non-empty track list.
                case OperateEnum.UpdatePlaylist:
                case OperateEnum.AddTrackToPlaylist:
                case OperateEnum.RemoveTrackToPlaylist:
                    //根据ID获取Playlist对象
                    _playlistItem = pod.Playlists.GetPlaylistById(_playlistID);
                    if (_playlistItem == null)
                    {
                        LogMessager.WriteInfo("Not Found Appoint Playlist.");
                        this.threadBreak = true;
                        return false;
                    }
                    if (this._operateType == OperateEnum.AddTrackToPlaylist)
                    {
                        if (_tracks == null || _tracks.Count == 0)
                        {
                            LogMessager.WriteInfo("Add Track To Playlist error. track is null.");
                            this.threadBreak = true;
                            return false;
                        }
                    }
                    break;
            }
            // StartSync runs only after every check has passed. SaveDataToDevice calls EndSync to
            // pair with it on success, and DoProcedure calls it directly on failure.
            pod.StartSync();
            return true;
        }


        /// <summary>
        /// AirSync数据传输完成后的回调方法
        /// </summary>
        void OnSyncFinishedEvent(IPod ipod)
        {
            // Removing with new delegate instances works because delegates compare equal by target
            // and method, so these lines detach the handlers attached in SaveDataToDevice.
            _airsync.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(airsync_FileErrorMessageEvent);
            _airsync.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(airsync_FileProgressMessageEvent);
            _airsync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
            this.OnProcedureCompeleteEvent("MSG_COM_Completed");
            WritePlaylistOperateLog(false);
        }

        /// <summary>
        /// 保存数据到设备中
        /// </summary>
        private void SaveDataToDevice()
        {
            // On the AirSync path completion is raised later by OnSyncFinishedEvent; if
            // PrepareData fails, only a log line is written and no completion event comes from
            // here.
            if (this.pod.DeviceInfo.IsAirSync)
            {
                _airsync = new AirSync(pod, SyncCtrType.Playlists, Nodes.Category_Playlist);
                _airsync.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(airsync_FileProgressMessageEvent);
                _airsync.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(airsync_FileErrorMessageEvent);
                _airsync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
                if (_airsync.PrepareData())
                {
                    _airsync.StartTransfer();
                }
                else
                {
                    LogMessager.WriteInfo("AirSync Prepare Data Is Error.");
                }
            }
            else
            {
                this.OnProcedureMessageEvent("MSG_COM_Update_DataBase", null);
                // Direct path: the database changes are written first, then End is logged and
                // completion is raised.
                pod.SaveChanges();
                WritePlaylistOperateLog(false);
                this.OnProcedureCompeleteEvent("MSG_COM_Completed");
            }
            // EndSync runs on both paths once StartTransfer or SaveChanges has returned, or once
            // the failed prepare has been logged.
            pod.EndSync();
        }


        /// <summary>
        /// Writes a banner such as -------------------Start Add Playlist------------------.
        /// RemoveTrackToPlaylist matches no case, so its operation text is empty.
        /// </summary>
        private void WritePlaylistOperateLog(bool isStart)
        {
            string startStr = "";
            string operateStr = "";

            if (isStart)
            {
                startStr = "Start";
            }
            else
            {
                startStr = "End";
            }
            switch (_operateType)
            {
                case OperateEnum.AddPlaylist:
                    operateStr = "Add";
                    break;
                case OperateEnum.DelPlaylist:
                    operateStr = "Delete";
                    break;
                case OperateEnum.UpdatePlaylist:
                    operateStr = "Update";
                    break;
                case OperateEnum.AddTrackToPlaylist:
                    operateStr = "Add Track To Playlist";
                    break;
            }

            LogMessager.WriteInfo(String.Format("-------------------{0} {1} Playlist------------------", startStr, operateStr));
        }
    }
}
