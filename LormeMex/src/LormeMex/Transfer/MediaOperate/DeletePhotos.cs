/*
 * Deletes photos from a device through an AirSync DelFile transfer in the photos category. The
 * constructors describe the job in one of three ways: a map from album key to photo keys, a list
 * of albums, or one album with its photo keys. InitProcedure starts the device sync, turns an
 * album list into that map through PhotoManager, and sets threadBreak when nothing is left to
 * delete. DoProcedure loads every album/photo pair into the shared PhotoOperateInfo singleton,
 * then starts AirSync and relays its error and progress messages. OnSyncFinishedEvent clears the
 * singleton, detaches the handlers and raises completion.
 */
using System;
using System.Collections.Generic;
using LormeMex.CommonEnum;
using LormeMex.Parsers.Photo;
using LormeMex.Transfer.MediaTrans;
using BriviTec.SysLog;
using System.Linq;

namespace LormeMex.Transfer.MediaOperate
{
    public class DeletePhotos : AbstractProcedure
    {
        private AirSync _airSync;
        private int _albumKey;
        private List<NewPhotoAlbum> _albumList;
        private DelPhotoType _delType;
        private IPod _ipod;
        private List<int> _photoList;
        private PhotoManager _photoManager;
        /// <summary>
        /// Maps album key to the photo keys to delete from that album; DoProcedure reads the job
        /// only from here.
        /// </summary>
        private Dictionary<int, List<int>> _albumDictInfo;

        public DeletePhotos(
            IPod ipod, PhotoManager photoManager, Dictionary<int, List<int>> albumDictInfo)
        {
            _ipod = ipod;
            _albumDictInfo = albumDictInfo;
            _photoManager = photoManager;
            // In the override methods, _delType only appears in log lines.
            _delType = DelPhotoType.Albums;
        }

        /// <summary>
        /// DoProcedure reads only _albumDictInfo, so InitProcedure builds it from the album list
        /// for a job built this way.
        /// </summary>
        public DeletePhotos(
            IPod ipod, PhotoManager photoManager, List<NewPhotoAlbum> albumList)
        {
            _ipod = ipod;
            _albumList = albumList;
            _photoManager = photoManager;
            _delType = DelPhotoType.Albums;
        }

        /// <summary>
        /// This constructor fills _albumDictInfo with the given album key and its photo keys.
        /// </summary>
        public DeletePhotos(IPod ipod, PhotoManager photoManager, int albumKey, List<int> PhotoList)
        {
            _ipod = ipod;
            _albumKey = albumKey;
            _photoList = PhotoList;
            _photoManager = photoManager;
            _delType = DelPhotoType.Photos;
            _albumDictInfo = new Dictionary<int, List<int>>();
            // A null or empty photo list leaves the map empty, so InitProcedure sets threadBreak
            // and returns false.
            if (PhotoList != null && PhotoList.Count > 0)
            {
                _albumDictInfo[albumKey] = PhotoList;
            }
        }

        /// <summary>
        /// Error messages from AirSync are passed on unchanged as procedure messages, as are the
        /// progress messages below.
        /// </summary>
        private void airSync_FileErrorMessageEvent(string messID, params object[] parms)
        {
            base.OnProcedureMessageEvent(messID, parms);
        }

        private void airSync_FileProgressMessageEvent(string messID, params object[] parms)
        {
            base.OnProcedureMessageEvent(messID, parms);
        }

        protected override void DoProcedure()
        {
            base.OnProcedureMessageEvent("Deleting...");
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            // ReleaseData clears the singleton before new pairs are added. IsDelAlbum is false on
            // this path even for jobs built from album lists.
            info.ReleaseData();
            info.IsDelAlbum = false;
            foreach (var dict in _albumDictInfo)
            {
                int separtKey = dict.Key;

                foreach (int photoKey in dict.Value)
                {
                    // For the map {5: [10, 11]}, this calls AddRemovePhotos(10, 5) and then
                    // AddRemovePhotos(11, 5).
                    info.AddRemovePhotos(photoKey, separtKey);
                }
            }

            // The break check comes after the singleton is filled; a break reports completion
            // without starting any transfer.
            if (threadBreak)
            {
                OnProcedureCompeleteEvent("MSG_COM_Completed");
                return;
            }

            // No photo list is given to AirSync; the pairs just placed in the PhotoOperateInfo
            // singleton are the only list of deletions built here.
            this._airSync = new AirSync(this._ipod, SyncCtrType.DelFile, Nodes.Category_Photos);
            this._airSync.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(this.airSync_FileErrorMessageEvent);
            this._airSync.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(this.airSync_FileProgressMessageEvent);
            this._airSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
            // When PrepareData fails, only a log line is written, and no completion event is
            // raised here.
            if (this._airSync.PrepareData())
            {
                this._airSync.StartTransfer();
            }
            else
            {
                LogMessager.WriteInfo("AirSync Prepare Data Is Error.");
            }
        }

        /// <summary>
        /// Branches on _delType. Albums reads _albumList, fetches each album's photo keys and sets
        /// IsDelAlbum true. Photos uses _albumKey and _photoList and also sets info.AlbumKey.
        /// </summary>
        protected void DoProcedure_bak()
        {
            base.OnProcedureMessageEvent("Deleting...");
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            info.ReleaseData();
            switch (_delType)
            {
                case DelPhotoType.Albums:
                    info.IsDelAlbum = true;
                    foreach (NewPhotoAlbum photoAlbum in _albumList)
                    {
                        List<int> photoKeysByAlbum = _photoManager.GetPhotoKeysByAlbum(photoAlbum.Key, photoAlbum.AlbumType);
                        // Albums with no photo keys are left out of the singleton.
                        if ((photoKeysByAlbum != null) && (photoKeysByAlbum.Count > 0))
                        {
                            info.AddRemovePhotos(photoKeysByAlbum, photoAlbum.Key);
                        }
                    }
                    break;
                case DelPhotoType.Photos:
                    {
                        info.AlbumKey = _albumKey;
                        info.IsDelAlbum = false;
                        foreach (int photoId in _photoList)
                        {
                            info.AddRemovePhotos(photoId, _albumKey);
                        }
                        break;
                    }
            }
            if (threadBreak)
            {
                OnProcedureCompeleteEvent("MSG_COM_Completed");
            }
            else
            {
                this._airSync = new AirSync(this._ipod, SyncCtrType.DelFile, Nodes.Category_Photos);
                this._airSync.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(this.airSync_FileErrorMessageEvent);
                this._airSync.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(this.airSync_FileProgressMessageEvent);
                this._airSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
                if (this._airSync.PrepareData())
                {
                    this._airSync.StartTransfer();
                }
                else
                {
                    LogMessager.WriteInfo("AirSync Prepare Data Is Error.");
                }
            }
        }


        protected override bool InitProcedure()
        {
            LogMessager.WriteInfo(string.Format("-------------------Start Airsync Delete {0}------------------", _delType.ToString()));
            base.OnProcedureMessageEvent("Preparing Data...");


            // StartSync runs before the PhotoManager and content checks, so it runs even if those
            // checks fail.
            if (_ipod != null)
                _ipod.StartSync();
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            if (_photoManager == null)
            {
                LogMessager.WriteInfo("Photo Manager Is Null.");
                return false;
            }

            // The map is built only when no map exists yet, which is the case for the album-list
            // constructor. For albums 3 and 4, where album 4 has no photos, the map becomes {3:
            // keys of album 3}.
            if (_albumDictInfo == null && _albumList != null)
            {
                _albumDictInfo = new Dictionary<int, List<int>>();
                foreach (NewPhotoAlbum photoAlbum in _albumList)
                {
                    List<int> photoKeysByAlbum = _photoManager.GetPhotoKeysByAlbum(photoAlbum.Key, photoAlbum.AlbumType);
                    if ((photoKeysByAlbum != null) && (photoKeysByAlbum.Count > 0))
                    {
                        _albumDictInfo[photoAlbum.Key] = photoKeysByAlbum;
                    }
                }
            }

            // An empty result sets threadBreak and returns false. The map is null when neither a
            // map nor an album list was supplied.
            if (_albumDictInfo == null || _albumDictInfo.Count == 0)
            {
                LogMessager.WriteInfo("Delete Photos Is Null");
                threadBreak = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the job by _delType: Albums needs a non-empty album list; Photos needs a
        /// non-zero album key and a non-empty photo list. A zero album key logs the lost album and
        /// returns false without setting threadBreak.
        /// </summary>
        protected bool InitProcedure_bak()
        {
            LogMessager.WriteInfo(string.Format("-------------------Start Airsync Delete {0}------------------", _delType.ToString()));
            base.OnProcedureMessageEvent("Preparing Data...");

            if (_ipod != null)
                _ipod.StartSync();
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            if (_photoManager == null)
            {
                LogMessager.WriteInfo("Photo Manager Is Null.");
                return false;
            }

            switch (_delType)
            {
                case DelPhotoType.Albums:
                    if ((_albumList != null) && (_albumList.Count() != 0))
                    {
                        return true;
                    }
                    LogMessager.WriteInfo("Delete Albums Is Null");
                    threadBreak = true;
                    return false;

                case DelPhotoType.Photos:
                    if (_albumKey != 0)
                    {
                        if ((_photoList == null) || (_photoList.Count() == 0))
                        {
                            LogMessager.WriteInfo("Delete Photos Is Null");
                            threadBreak = true;
                            return false;
                        }
                        return true;
                    }
                    LogMessager.WriteInfo("Lost Delete Photo Album.");
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Runs when AirSync finishes. Releasing the singleton and removing all three handlers
        /// means this AirSync instance no longer calls into this object before completion is
        /// raised.
        /// </summary>
        private void OnSyncFinishedEvent(IPod ipod)
        {
            PhotoOperateInfo.getInstence().ReleaseData();
            _airSync.FileErrorMessageEvent -= airSync_FileErrorMessageEvent;
            _airSync.FileProgressMessageEvent -= airSync_FileProgressMessageEvent;
            _airSync.SyncFinishedEvent -= OnSyncFinishedEvent;

            OnProcedureCompeleteEvent("MSG_COM_Completed");
            LogMessager.WriteInfo(string.Format("-------------------End Airsync Delete {0}------------------", _delType.ToString()));
        }
    }
}
