/*
 * Answers photo requests for one connected device. Each incoming message dictionary is dispatched
 * on its "Command" value, and every result goes back as a reply dictionary through SendData. The
 * commands list albums and their photos, list panoramas, write thumbnails to a local folder,
 * import local files, delete photos, and copy photo files to a local folder. All instances share
 * one lazily created PhotoManager, so data loaded by one request stays there for later ones.
 * Import and delete block on a ManualResetEvent until a progress or procedure callback signals
 * that the work has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using VelraLix.Transfer.PrepareData;
using LormeMex;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers.Photo;
using LormeMex.Parsers.iTunesCDB.Sync;
using LormeMex.Transfer.MediaTrans;
using LormeMex.Transfer.MediaOperate;
using VelraLixEncryptor;
using LormeMex.CommonEnum;

using BriviTec.SysLog;
namespace MacIosService
{
    /// <summary>
    /// 相片服务
    /// </summary>
    public class PhotoService : ServiceBase
    {
        /// <summary>
        /// Shared PhotoManager. GetPhotoService creates it on first use and returns the same object
        /// on every later call, so all PhotoService instances read and change the same album and
        /// photo data.
        /// </summary>
        public static PhotoManager _PhotoManager;
        /// <summary>
        /// 保存相册的数量用作导出进度计算
        /// </summary>
        public static List<NewPhotoAlbum> _albumListCount;
        /// <summary>
        /// Runs for every new instance and fetches the shared static manager, so this field and
        /// _PhotoManager refer to the same object once either one has been created.
        /// </summary>
        private PhotoManager _photoManager = GetPhotoService();

        /// <summary>
        /// 相片接收的信息
        /// </summary>
        Dictionary<string, string> msglist;
        /// <summary>
        /// Does nothing beyond the base constructor. The device and the messaging come from
        /// ServiceBase.
        /// </summary>
        public PhotoService()
            : base()
        {

        }

        /// <summary>
        /// 取得相片服务
        /// </summary>
        /// <returns></returns>
        public static PhotoManager GetPhotoService()
        {
            // The first call creates the manager and later calls return it unchanged. The manager
            // is never reset here, so it lives as long as the process.
            if (_PhotoManager == null)
            {
                _PhotoManager = new PhotoManager();
            }
            return _PhotoManager;

        }

        /// <summary>
        /// Handles one received message. The whole body runs under a lock on this instance, so a
        /// second call waits until the first finishes. That includes AddPhoto and
        /// DeletePhotosAlbum, which keep the lock while they block for their callbacks. Any
        /// SystemException from any command is logged, reported to the client with SendErr, and
        /// followed by Close.
        /// </summary>
        public override void RendMessge()
        {

            lock (this)
            {
                try
                {
                    // Receive returns an object. Only a Dictionary<string, object> that
                    // HastCommand accepts is processed. Anything else falls through and the method
                    // returns without sending a reply.
                    var mmsg = this.Receive();
                    Dictionary<string, object> nmsg = mmsg as Dictionary<string, object>;
                    if (nmsg != null && this.HastCommand(nmsg))
                    {
                        // The command string is checked by a chain of separate if statements. Each
                        // command name is distinct, so at most one branch runs, and an unknown
                        // name sends no reply.
                        var com = nmsg["Command"].ToString();
                        if (com == "GetPhoto")
                        {
                            #region copy



                            // Creates the static count list on first use and empties it on later
                            // requests, so it only reflects this request.
                            if (_albumListCount == null)
                            {
                                _albumListCount = new List<NewPhotoAlbum>();
                            }
                            else
                            {
                                _albumListCount.Clear();
                            }
                            // Releases the manager's earlier data and then reloads everything from
                            // the device. This order matters: the album lists read below come from
                            // this fresh load, not from a previous request.
                            this._photoManager.OnDisposable();
                            this._photoManager.LoadDevicePhotoData(device);
                            Dictionary<object, object> re = new Dictionary<object, object>();
                            re.Add("Command", "GetPhoto");
                            // Every reply identifies the device by its SerialNumberForHashing
                            // value under the key "Udid".
                            re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            // AlbumType is a comma-separated list. For example, "CameraRoll,Video"
                            // runs the loop twice and produces the Albumlist keys "CameraRoll" and
                            // "Video". If a name is repeated, the Add at the end of the loop
                            // throws, and the outer handler reports the error.
                            string[] albumType = nmsg["AlbumType"].ToString().Split(','); ;
                            re["Albumlist"] = new Dictionary<object, object>();
                            // Makes sure the extra Live, Gif, Padder, PLVideo and PLPhoto albums
                            // are built once per request. They are appended only to the album list
                            // of the first requested type.
                            bool loadphotovideo = false;
                            for (int x = 0; x < albumType.Length; x++)
                            {
                                List<NewPhotoAlbum> albumList = null;
                                // A name ToAlbumType does not recognise becomes Other, so unknown
                                // names return the Other albums under the name the client sent.
                                AlbumTypeEnum _AlbumType = ToAlbumType(albumType[x]);

                                // Burst albums come from their own manager call. Every other type
                                // is picked from the manager's loaded album list by its AlbumType.
                                if (_AlbumType == AlbumTypeEnum.PhotoBursts)
                                {
                                    albumList = this._photoManager.GetPhotoBurstsAlbums();
                                }
                                else
                                {
                                    // FindAll returns a new list, so appending the extra albums
                                    // below changes only this reply and leaves PhotoAlbumList
                                    // unchanged.
                                    albumList = this._photoManager.PhotoAlbumList.FindAll(p => p.AlbumType == _AlbumType);
                                }

                                // The range is copied now, before the extra albums are appended,
                                // so those extra albums never reach _albumListCount.
                                _albumListCount.AddRange(albumList);

                                List<object> albumArr = new List<object>();

                                if (!loadphotovideo)//暂时只加载一次每个相册的photo/Video
                                {
                                    loadphotovideo = true;

                                    // Collects Live photos, marks each one's PhotoType as Live,
                                    // and wraps them in an extra album with Key and AlbumKind both
                                    // -999. isRead is true, so the album loop below uses this
                                    // PhotoList as it is instead of querying the device again.
                                    List<NewPhoto> livelist = this._photoManager.GetPhotoInfoByAlbumType(LormeMex.Parsers.Photo.AlbumTypeEnum.Live);
                                    if (livelist.Count > 0)
                                    {
                                        livelist.ForEach(c => { c.PhotoType = LormeMex.Parsers.Photo.PhotoTypeEnum.Live; });
                                        var album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.Live, IsDeviceAlbum = true, isRead = true };
                                        album.PhotoList = livelist;
                                        albumList.Add(album);
                                    }

                                    // Same pattern for Gif photos: each is marked as Gif and added
                                    // as an extra album only when at least one exists.
                                    List<NewPhoto> gif = this._photoManager.GetPhotoInfoByAlbumType(LormeMex.Parsers.Photo.AlbumTypeEnum.Gif);
                                    if (gif.Count > 0)
                                    {
                                        gif.ForEach(c => { c.PhotoType = LormeMex.Parsers.Photo.PhotoTypeEnum.Gif; });
                                        var album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.Gif, IsDeviceAlbum = true, isRead = true };
                                        album.PhotoList = gif;
                                        albumList.Add(album);
                                    }

                                    // Same pattern for the Padder photos. An empty result adds no
                                    // album.
                                    List<NewPhoto> padderphoto = this._photoManager.GetPhotoInfoByAlbumType(LormeMex.Parsers.Photo.AlbumTypeEnum.Padder);//获取画图
                                    if (padderphoto.Count > 0)
                                    {
                                        padderphoto.ForEach(c => { c.PhotoType = LormeMex.Parsers.Photo.PhotoTypeEnum.Padder; });
                                        var album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.Padder, IsDeviceAlbum = true, isRead = true };
                                        album.PhotoList = padderphoto;
                                        albumList.Add(album);
                                    }

                                    // Same pattern for PLVideo items, each tagged PLVideo before
                                    // being wrapped in an extra album.
                                    List<NewPhoto> plvideo = this._photoManager.GetPhotoInfoByAlbumType(LormeMex.Parsers.Photo.AlbumTypeEnum.PLVideo);
                                    if (plvideo.Count > 0)
                                    {
                                        plvideo.ForEach(c => { c.PhotoType = LormeMex.Parsers.Photo.PhotoTypeEnum.PLVideo; });
                                        var album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.PLVideo, IsDeviceAlbum = true, isRead = true };
                                        album.PhotoList = plvideo;
                                        albumList.Add(album);
                                    }

                                    // Same pattern for PLPhoto items. This is the last of the five
                                    // extra albums added for the first requested type.
                                    List<NewPhoto> plphoto = this._photoManager.GetPhotoInfoByAlbumType(LormeMex.Parsers.Photo.AlbumTypeEnum.PLPhoto);
                                    if (plphoto.Count > 0)
                                    {
                                        plphoto.ForEach(c => { c.PhotoType = LormeMex.Parsers.Photo.PhotoTypeEnum.PLPhoto; });
                                        var album = new NewPhotoAlbum() { Key = -999, AlbumKind = -999, AlbumType = AlbumTypeEnum.PLPhoto, IsDeviceAlbum = true, isRead = true };
                                        album.PhotoList = plphoto;
                                        albumList.Add(album);
                                    }
                                }

                                // Builds one reply entry for each album. This covers the albums
                                // found for the type plus any extra albums appended above.
                                for (int i = 0; i < albumList.Count; i++)
                                {
                                    List<NewPhoto> photoList;
                                    List<object> photoArr = new List<object>();
                                    // An album not yet read gets its photos from the manager. They
                                    // are added to the manager's AllPhotos and cached on the
                                    // album. Extra albums, and albums already holding their list,
                                    // reuse PhotoList.
                                    if (!albumList[i].isRead)
                                    {
                                        photoList = this._photoManager.GetPhotoInfoByAlbum(albumList[i]);
                                        this._photoManager.AllPhotos.AddRange(photoList);
                                        albumList[i].PhotoList = photoList;
                                    }
                                    else
                                    {
                                        photoList = albumList[i].PhotoList;
                                    }

                                    Dictionary<object, object> albumDic = new Dictionary<object, object>();
                                    // Text fields such as Title are left out of the entry when
                                    // null or empty, so clients must treat a missing key as having
                                    // no value.
                                    if (!string.IsNullOrEmpty(albumList[i].Title))
                                    {
                                        albumDic.Add("Title", albumList[i].Title);
                                    }
                                    albumDic.Add("IsDeviceAlbum", albumList[i].IsDeviceAlbum);
                                    albumDic.Add("AlbumType", albumList[i].AlbumType.ToString());
                                    albumDic.Add("Key", albumList[i].Key.ToString());
                                    // Key and Uuid are sent as strings. IsDeviceAlbum is sent as a
                                    // bool.
                                    albumDic.Add("Uuid", albumList[i].Uuid.ToString());
                                    for (int j = 0; j < photoList.Count; j++)
                                    {
                                        Dictionary<object, object> photoDic = new Dictionary<object, object>();
                                        // Each photo becomes a dictionary of strings and flags. As
                                        // with albums, text fields that are null or empty are left
                                        // out instead of being sent empty.
                                        if (!string.IsNullOrEmpty(photoList[j].AlbumTitle))
                                        {
                                            photoDic.Add("AlbumTitle", photoList[j].AlbumTitle);
                                        }
                                        photoDic.Add("AlbumKey", photoList[j].AlbumKey.ToString());
                                        photoDic.Add("CreateDate", photoList[j].CreateDate.ToString());
                                        photoDic.Add("CreateTime", photoList[j].CreateTime);
                                        bool isSync = false;
                                        // IsSync is true only when the photo's assettype equals
                                        // 256. Every other value sends false.
                                        if (photoList[j].assettype == 256)
                                        {
                                            isSync = true;
                                        }
                                        photoDic.Add("IsSync", isSync);
                                        if (!string.IsNullOrEmpty(photoList[j].Directory))
                                        {
                                            photoDic.Add("Directory", photoList[j].Directory);
                                        }
                                        if (!string.IsNullOrEmpty(photoList[j].FileName))
                                        {
                                            photoDic.Add("FileName", photoList[j].FileName);
                                        }
                                        if (!string.IsNullOrEmpty(photoList[j].ThumbnailImageDirectory))
                                        {
                                            photoDic.Add("ThumbnailImageDirectory", photoList[j].ThumbnailImageDirectory);
                                        }
                                        if (!string.IsNullOrEmpty(photoList[j].FilePath))
                                        {
                                            photoDic.Add("FilePath", photoList[j].FilePath);
                                        }
                                        if (!string.IsNullOrEmpty(photoList[j].zoriginalfilename))
                                        {
                                            photoDic.Add("originalfilename", photoList[j].zoriginalfilename);
                                        }
                                        photoDic.Add("ZDURATION", photoList[j].ZDURATION.ToString());
                                        // For videos, FileSize is read again from the device file
                                        // when that path exists there, and the new size is stored
                                        // on the cached NewPhoto. If the file is missing, the size
                                        // already held is sent.
                                        if (photoList[j].IsVideo)
                                        {
                                            if (device.FileSystem.FileExists(photoList[j].FilePath))
                                            {
                                                photoList[j].FileSize = device.FileSystem.GetFileLength(photoList[j].FilePath);
                                            }
                                        }
                                        photoDic.Add("IsEdit", photoList[j].IsEdit);
                                        photoDic.Add("FileSize", photoList[j].FileSize);
                                        photoDic.Add("IsVideo", photoList[j].IsVideo);
                                        photoDic.Add("IsICloudPhoto", photoList[j].IsICloudPhoto);
                                        photoDic.Add("isHasTime", photoList[j].HasTime);
                                        photoDic.Add("Key", photoList[j].Key.ToString());
                                        // PhotoType is sent as its integer enum value in string
                                        // form, not as the enum name.
                                        photoDic.Add("PhotoType", ((int)photoList[j].PhotoType).ToString());
                                        photoArr.Add(photoDic);
                                    }

                                    // TotalCount adds the album's VideoCount to the number of
                                    // listed items. For example, 10 listed photos and a VideoCount
                                    // of 3 send TotalCount 13, PhotoCount 10 and VideoCount 3.
                                    albumDic.Add("TotalCount", photoList.Count + albumList[i].VideoCount);
                                    albumDic.Add("PhotoCount", photoList.Count);
                                    albumDic.Add("VideoCount", albumList[i].VideoCount);
                                    albumDic.Add("Photolist", photoArr);
                                    albumArr.Add(albumDic);
                                }
                                (re["Albumlist"] as Dictionary<object, object>).Add(albumType[x], albumArr);
                            }
                            // The service is closed only when SendData reports success. After a
                            // failed send it stays open.
                            re.Add("state", "OK");
                            if (this.SendData(re))
                            {
                                this.Close();
                            }
                            #endregion
                        }
                        // Lists panoramas. Only the major part of the device version is passed, so
                        // "12.4.1" is sent as "12".
                        if (com == "GetPanoramas")
                        {
                            Dictionary<object, object> re = new Dictionary<object, object>();
                            re.Add("Command", "GetPanoramas");
                            re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            // The first argument to GetPhotoPanoramasInfo is null here. The list
                            // returned drives the loop below.
                            List<NewPhoto> viewModels = this._photoManager.GetPhotoPanoramasInfo(null, device.DeviceInfo.Version.Split('.')[0].ToString());
                            List<object> photoArr = new List<object>();
                            re.Add("Photolist", photoArr);
                            for (int i = 0; i < viewModels.Count; i++)
                            {
                                Dictionary<object, object> photoDic = new Dictionary<object, object>();
                                if (!string.IsNullOrEmpty(viewModels[i].AlbumTitle))
                                {
                                    photoDic.Add("AlbumTitle", viewModels[i].AlbumTitle);
                                }
                                // Unlike GetPhoto, AlbumKey, CreateDate, Key and FileSize are
                                // added as their raw values, not as strings.
                                photoDic.Add("AlbumKey", viewModels[i].AlbumKey);
                                photoDic.Add("CreateDate", viewModels[i].CreateDate);
                                photoDic.Add("CreateTime", viewModels[i].CreateTime);
                                if (!string.IsNullOrEmpty(viewModels[i].Directory))
                                {
                                    photoDic.Add("Directory", viewModels[i].Directory);
                                }
                                if (!string.IsNullOrEmpty(viewModels[i].FileName))
                                {
                                    photoDic.Add("FileName", viewModels[i].FileName);
                                }
                                if (!string.IsNullOrEmpty(viewModels[i].ThumbnailImageDirectory))
                                {
                                    photoDic.Add("ThumbnailImageDirectory", viewModels[i].ThumbnailImageDirectory);
                                }
                                if (!string.IsNullOrEmpty(viewModels[i].FilePath))
                                {
                                    photoDic.Add("FilePath", viewModels[i].FilePath);
                                }
                                if (!string.IsNullOrEmpty(viewModels[i].zoriginalfilename))
                                {
                                    photoDic.Add("originalfilename", viewModels[i].zoriginalfilename);
                                }
                                photoDic.Add("FileSize", viewModels[i].FileSize);
                                photoDic.Add("IsVideo", viewModels[i].IsVideo);
                                photoDic.Add("Key", viewModels[i].Key);
                                photoArr.Add(photoDic);
                            }
                            re.Add("state", "OK");
                            if (this.SendData(re))
                            {
                                this.Close();
                            }
                        }

                        //获取相片的缩略图
                        if (com == "GetThumbnail")
                        {
                            // PhotoPath is the local folder where each thumbnail file is written.
                            // ThumbnailList holds one dictionary per photo.
                            var filepath = nmsg["PhotoPath"].ToString();
                            var list = nmsg["ThumbnailList"] as List<object>;
                            Dictionary<object, object> re = new Dictionary<object, object>();
                            // Thumbnail replies carry the command name "GetAlbum", so the client
                            // matches these replies on that name.
                            re.Add("Command", "GetAlbum");
                            re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            Dictionary<object, object> thumbnails = new Dictionary<object, object>();
                            re.Add("ThumbnailList", thumbnails);
                            // Each entry must supply FilePath, Thumbnail and PhotoKey. The reply
                            // maps each FilePath to the file that was written, or to an empty
                            // string when GetPhotoThumbnail failed. If the same FilePath appears
                            // twice, the Add throws.
                            foreach (var m in list)
                            {
                                var model = m as Dictionary<string, object>;
                                var path = model["FilePath"].ToString();
                                var thumbnailpath = model["Thumbnail"].ToString();
                                var key = model["PhotoKey"].ToString();
                                thumbnails.Add(path, this.GetPhotoThumbnail(path, thumbnailpath, filepath, key));
                            }
                            re.Add("state", "OK");
                            if (this.SendData(re))
                            {
                                this.Close();
                            }
                        }

                        //导入相片文件
                        //添加相片文件
                        if (com == "AddPhoto")
                        {
                            // Kept unsignalled until a callback reports an error, a zero transfer
                            // count, a file error or completion. The wait at the end of this
                            // branch keeps RendMessge, and its lock, held until then.
                            var _handle = new ManualResetEvent(false);
                            // Each element of "path" is a dictionary with the local file "path",
                            // the target "albumName" and a numeric "albumsKey".
                            var filelist = nmsg["path"] as List<object>;

                            PrepareImport prePhotoData = PrepareImport.getInstence();
                            // The import singleton is shared, so tracks left from an earlier
                            // import are cleared before this request's tracks are added, and so are
                            // photos left in the photo sync queue by an earlier import.
                            prePhotoData.PrepareTracks.Clear();
                            PhotoOperateInfo.getInstence().SyncPhotoList.Clear();
                            // Prepares the shared import data for this device and the photo
                            // category before tracks are created from it.
                            prePhotoData.InitPrepareData(device, Nodes.Category_Photos);
                            foreach (var s in filelist)
                            {
                                Dictionary<string, object> filedic = s as Dictionary<string, object>;
                                var sourcepath = filedic["path"].ToString();

                                var albumtitle = filedic["albumName"].ToString();
                                // The album key must be an integer string. A non-numeric value
                                // throws FormatException, which the outer handler reports.
                                int albumskey = int.Parse(filedic["albumsKey"].ToString());
                                NewTrack track = prePhotoData.CreatePhotoTrack(sourcepath, albumtitle, albumskey);
                                prePhotoData.PrepareTracks.Add(track);
                            }

                            AbstractProgress myProgress = null;
                            // iOS devices at major version 5 or later use AirSync, and others use
                            // FileImporter. In both cases, playlists are passed instead of single
                            // tracks when PreparePlaylist is set.
                            if (this.CheckIsSyncDevice())
                            {
                                if (prePhotoData.PreparePlaylist)
                                {
                                    myProgress = new AirSync(device, SyncCtrType.Add2Back, Nodes.Category_Photos, prePhotoData.PreparePlaylists);
                                }
                                else
                                {
                                    myProgress = new AirSync(device, SyncCtrType.Add2Back, Nodes.Category_Photos, prePhotoData.PrepareTracks);
                                }
                            }
                            else if (prePhotoData.PreparePlaylist)
                            {
                                myProgress = new FileImporter(device, SyncCtrType.Add2Back, Nodes.Category_Photos, prePhotoData.PreparePlaylists);
                            }
                            else
                            {
                                myProgress = new FileImporter(device, SyncCtrType.Add2Back, Nodes.Category_Photos, prePhotoData.PrepareTracks);
                            }


                            // A sync error sends state SyncCigError and ends the wait. A message
                            // text is added only for the two known download error codes, and any
                            // other code is sent without "msg".
                            myProgress.SyncCigErrorMsgEvent += (errorCode =>
                            {
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "SyncCigError");
                                if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Failed)
                                {
                                    re.Add("msg", "Import failed, please make sure your network connection is working.");
                                }
                                else if (errorCode == (int)AbstractProgress.SyncCigError.SyncCigError_Download_Exception)
                                {
                                    re.Add("msg", "Import failed, please contact us for a solution.");
                                }
                                this.SendData(re);
                                _handle.Set();
                            });

                            int _totalCount = 0;
                            myProgress.TransferFileCountEvent += (transCount =>
                            {
                                // The total to transfer is the reported count plus the tracks to
                                // convert and the apps to transfer. For example, 5 + 1 + 0 gives
                                // 6. This total is the divisor for the percentage below.
                                _totalCount = (int)transCount + prePhotoData.ConvertTracks.Count + prePhotoData.TransApps.Count;
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "TransferFileCount");
                                re.Add("TransCount", _totalCount);
                                this.SendData(re);

                                // With nothing to transfer, no completion event is awaited, so the
                                // wait is ended here.
                                if (_totalCount == 0)
                                {
                                    _handle.Set();
                                }
                            });

                            myProgress.CurrentTransferTypeEvent += (typeName =>
                            {
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "CurrentTransferType");

                                re.Add("Type", typeName.ToString());

                                this.SendData(re);
                            });

                            // The start of the transfer is reported under the same state as a type
                            // change, but with a "msg" text in place of "Type".
                            myProgress.StartProgressEvent += (() =>
                            {
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "CurrentTransferType");
                                re.Add("msg", "Transferring Media");
                                this.SendData(re);
                            });

                            myProgress.FileProgressMessageEvent += ((messID, parms) =>
                            {
                                // Message ids from the transfer are turned into display text, with
                                // fallback to the id itself, before being sent.
                                var msg = GetMessageText(messID, parms);

                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "FileProgress");
                                re.Add("msg", msg);
                                this.SendData(re);
                            });

                            myProgress.FileErrorMessageEvent += ((messID, parms) =>
                            {
                                // Any single file error reports the text and ends the wait, so
                                // RendMessge returns while the transfer object may still be
                                // running.
                                var msg = GetMessageText(messID, parms);

                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "FileError");
                                re.Add("msg", msg);
                                this.SendData(re);
                                _handle.Set();
                            });

                            // Captured by the progress callback below and increased once per
                            // total-progress event. It starts from zero for each AddPhoto request.
                            int _currCount = 0;


                            myProgress.FileTotalProgressMessageEvent += ((messID, parms) =>
                            {
                                // Percent done, rounded to four decimals. It uses the total set by
                                // the file-count event. For example, the 2nd event of 8 sends
                                // 25.0, and the 3rd of 6 sends 50.0.
                                double val = Math.Round((double)(++_currCount) / _totalCount * 100, 4);
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "FileTotalProgress");
                                re.Add("num", val);
                                this.SendData(re);
                            });

                            myProgress.ProgressFileNameEvent += (fileName =>
                            {
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "ProgressFileName");
                                re.Add("fileName", fileName);
                                this.SendData(re);
                            });

                            myProgress.TrackCreateCompletedEvent += (track =>
                            {
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "FrackCreateCompleted");
                                // The created track is expected to be a PhotoModel, and its
                                // PhotoPath is sent as the title.
                                re.Add("Title", (track as PhotoModel).PhotoPath);
                                this.SendData(re);
                            });

                            myProgress.FileProgressCompleteEvent += ((messID, parms) =>
                            {
                                // The prepared lists are cleared on completion so the shared
                                // singleton does not carry them into the next import.
                                prePhotoData.PrepareTracks.Clear();
                                prePhotoData.PreparePlaylists.Clear();
                                // While apps or conversions remain, completion sends nothing and
                                // does not end the wait. The wait then ends only when another
                                // callback sets the handle.
                                if (prePhotoData.TransApps.Count > 0)
                                {
                                    return;
                                }
                                if (prePhotoData.ConvertTracks.Count > 0)
                                {
                                    return;
                                }

                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "AddPhoto");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "ok");
                                this.SendData(re);
                                _handle.Set();
                            });

                            // Every handler is attached before the transfer starts, so no early
                            // event is missed. The thread then blocks until one of them signals
                            // the handle.
                            myProgress.startProgress();
                            _handle.WaitOne();
                        }
                        //删除相册里的照片

                        if (com == "DeletePhotosAlbum")
                        {
                            // Deletes photos from albums. Like AddPhoto, it blocks on this handle
                            // until the procedure reports an error or completion.
                            var _handle = new ManualResetEvent(false);
                            var type = nmsg["DelteType"].ToString();

                            Dictionary<int, List<int>> albumDictInfo = new Dictionary<int, List<int>>();
                            // "dbidlist" maps album-key strings to lists of photo keys. For
                            // example, {"12": [3, 7]} deletes photos 3 and 7 from album 12. Albums
                            // with an empty list are skipped.
                            Dictionary<string, object> dic = nmsg["dbidlist"] as Dictionary<string, object>;

                            foreach (var d in dic)
                            {
                                // Album and photo keys must parse as integers. Otherwise
                                // FormatException goes to the outer handler. A repeated album key
                                // cannot occur because the source is already a dictionary.
                                int albumKey = int.Parse(d.Key.ToString());
                                object[] delelist = (d.Value as List<object>).ToArray();
                                if (delelist.Length == 0)
                                {
                                    continue;
                                }
                                List<int> photokeylist = new List<int>();
                                for (int i = 0; i < delelist.Length; i++)
                                {
                                    photokeylist.Add(int.Parse(delelist[i].ToString()));
                                }
                                albumDictInfo.Add(albumKey, photokeylist);
                            }
                            // The procedure gets the device, the shared manager and the
                            // album-to-photos map. It does nothing until StartProcedure is called.
                            DeletePhotos _deletePhotosPro = new DeletePhotos(device, _photoManager, albumDictInfo);

                            if (_deletePhotosPro == null)
                            {
                                Dictionary<object, object> re1 = new Dictionary<object, object>();
                                re1.Add("Command", "DeletePhotos");
                                re1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re1.Add("state", "not");
                                this.SendData(re1);
                                return;
                            }


                            // An error from the procedure is sent with state Error and ends the
                            // wait, leaving the in-memory data unchanged.
                            _deletePhotosPro.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler((string messID, object[] parms) =>
                            {
                                var msg = GetMessageText(messID, parms);
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "DeletePhotos");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "Error");
                                re.Add("msg", msg);
                                this.SendData(re);
                                _handle.Set();
                            });

                            // Progress messages are forwarded only. They do not end the wait.
                            _deletePhotosPro.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler((string messID, object[] parms) =>
                            {
                                var msg = GetMessageText(messID, parms);
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "DeletePhotos");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "Message");
                                re.Add("msg", msg);
                                this.SendData(re);
                            });

                            // On completion, each deleted photo key is also removed from the
                            // shared manager, so later GetPhoto answers from memory agree with the
                            // device. Then state OK is sent and the wait ends.
                            _deletePhotosPro.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler((string messID, object[] parms) =>
                            {

                                foreach (var da in albumDictInfo)
                                {
                                    var albumkey = da.Key;
                                    var photolist = da.Value;
                                    foreach (var pk in photolist)
                                    {
                                        _photoManager.DeletePhotos(pk);
                                    }
                                }

                                var msg = GetMessageText(messID, parms);
                                Dictionary<object, object> re = new Dictionary<object, object>();
                                re.Add("Command", "DeletePhotos");
                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                re.Add("state", "OK");
                                re.Add("msg", msg);
                                this.SendData(re);
                                _handle.Set();
                            });
                            // Handlers are attached first, then the procedure starts, and the
                            // thread blocks until the error or completion callback runs.
                            _deletePhotosPro.StartProcedure();

                            _handle.WaitOne();
                        }
                        if (com == "AllPhoto")
                        {
                        }
                        // Copies device photos to a local folder. Each item is named IMG_<Key>
                        // plus the source extension, with a companion .MOV copied when the device
                        // has one. A name already in use leads to numbered names.
                        if (com == "ExportPhoto")
                        {
                            bool isTempEncrypt = false;
                            bool isHeicConvert = false;

                            // Both options default to false when absent. When present, the value
                            // must be a boxed bool, or the cast throws and the outer handler
                            // reports it.
                            if (nmsg.ContainsKey("isTempEncrypt"))
                            {
                                isTempEncrypt = (bool)nmsg["isTempEncrypt"];
                            }
                            if (nmsg.ContainsKey("isHeicConvert"))
                            {
                                isHeicConvert = (bool)nmsg["isHeicConvert"];
                            }

                            // Encryption settings come from a shared initializer instance. They
                            // are combined with the request flag below.
                            DMEncryDataInitializer app = DMEncryDataInitializer.getInstence();
                            bool islockDevice = false;
                            // Exported files carry the .velralix suffix only when three things
                            // hold: the app has encryption enabled, state 0 is on, and the request
                            // asked for isTempEncrypt. This decides which file name is checked for
                            // an existing export.
                            if (app.isEncrypt && app.GetStateWithModel(0) && isTempEncrypt)//如果应用启用加密且开关加密是打开的话
                            {
                                islockDevice = true;
                            }
                            Dictionary<object, object> re = new Dictionary<object, object>();
                            re.Add("Command", "ExportPhoto");
                            // "source" lists one dictionary per photo, with "Key", the device
                            // "Path" and an "IsEdit" bool. "destination" is the local target
                            // folder.
                            var fromfiles = nmsg["source"] as List<object>;
                            var todirectory = nmsg["destination"].ToString();

                            foreach (var s in fromfiles)
                            {
                                Dictionary<string, object> item = s as Dictionary<string, object>;
                                // Byte progress for this item. It is attached to the device file
                                // system only around the main copies, so the edited-render copies
                                // send no progress.
                                FileCopyProgressHandler fileProgressMessageEvent = delegate(long fileLength, long bytesTransferred, int byteCopy)
                                {
                                    Dictionary<object, object> pd = new Dictionary<object, object>();
                                    pd.Add("Command", "ExportPhoto");
                                    pd.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    pd.Add("byteCopy", byteCopy.ToString());
                                    pd.Add("fileLength", fileLength.ToString());
                                    pd.Add("state", "FileCopy");
                                    this.SendData(pd);
                                };
                                // For example, Key 42 and device path /DCIM/100APPLE/IMG_0001.HEIC
                                // give IMG_42.HEIC. The companion IMG_42.MOV comes from
                                // IMG_0001.MOV in the same device folder.
                                var todestpath = Path.Combine(todirectory, "IMG_" + item["Key"] + Path.GetExtension(item["Path"].ToString()));
                                var convertMovpath = Path.Combine(todirectory, "IMG_" + item["Key"] + ".MOV");
                                var convertMovsrcpath = Path.Combine(Path.GetDirectoryName(item["Path"].ToString()), Path.GetFileNameWithoutExtension(item["Path"].ToString()) + ".MOV");
                                // The local name checked for an earlier export. It becomes the
                                // suffixed name below when encryption applies.
                                string fromsrc = todestpath;
                                bool isheic = false;

                                string editphototosrcpath = string.Empty;
                                string editvediotosrcpath = string.Empty;
                                string editphototodestpath = string.Empty;
                                string editvediotodestpath = string.Empty;

                                if ((bool)item["IsEdit"])
                                {
                                    // Edited photos have their rendered JPG and MOV under an
                                    // Adjustments folder built from the source folder and base
                                    // name. These are exported as IMG_<Key>E.JPG and
                                    // IMG_<Key>E.MOV next to the original.
                                    string tmpphotopath = string.Format(@"\PhotoData\Mutations{0}\{1}\Adjustments", Path.GetDirectoryName(item["Path"].ToString()), Path.GetFileNameWithoutExtension(item["Path"].ToString()));
                                    editphototosrcpath = Path.Combine(tmpphotopath, "FullSizeRender.jpg");
                                    editvediotosrcpath = Path.Combine(tmpphotopath, "FullSizeRender.mov");
                                    editphototodestpath = Path.Combine(todirectory, "IMG_" + item["Key"] + "E.JPG");
                                    editvediotodestpath = Path.Combine(todirectory, "IMG_" + item["Key"] + "E.MOV");
                                }
                                // HEIC conversion applies only when requested and the extension is
                                // .heic, in any letter case. Such a file is then copied without
                                // the encrypting call.
                                if (isHeicConvert && Path.GetExtension(todestpath).ToLower() == ".heic")
                                {
                                    isheic = true;
                                }
                                if (islockDevice)
                                {
                                    // With encryption on, the file on disk carries an extra
                                    // .velralix suffix, so that name is the one checked to see if
                                    // the photo was already exported.
                                    fromsrc = todestpath + ".velralix";
                                }
                                // Edited renders are copied each time, before the check for an
                                // existing export. Each one is encrypted when isTempEncrypt is set
                                // and copied only if it exists on the device.
                                if ((bool)item["IsEdit"])
                                {
                                    if (device.FileSystem.FileExists(editphototosrcpath))
                                    {
                                        if (isTempEncrypt)
                                        {
                                            device.FileSystem.CopyFileFromDeviceWithEncrypt(editphototosrcpath, editphototodestpath, 0);
                                        }
                                        else
                                        {
                                            device.FileSystem.CopyFileFromDevice(editphototosrcpath, editphototodestpath);
                                        }
                                    }
                                    if (device.FileSystem.FileExists(editvediotosrcpath))
                                    {
                                        if (isTempEncrypt)
                                        {
                                            device.FileSystem.CopyFileFromDeviceWithEncrypt(editvediotosrcpath, editvediotodestpath, 0);
                                        }
                                        else
                                        {
                                            device.FileSystem.CopyFileFromDevice(editvediotosrcpath, editvediotodestpath);
                                        }
                                    }
                                }

                                // When the base name is free, the original goes to IMG_<Key><ext>.
                                // Otherwise the numbered names below are tried.
                                if (!System.IO.File.Exists(fromsrc))
                                {
                                    device.FileSystem.FileCopyProgress += fileProgressMessageEvent;


                                    if (isTempEncrypt && !isheic)
                                    {
                                        device.FileSystem.CopyFileFromDeviceWithEncrypt(item["Path"].ToString(), Path.Combine(todirectory, "IMG_" + item["Key"] + Path.GetExtension(item["Path"].ToString())), 0);
                                    }
                                    else
                                    {
                                        device.FileSystem.CopyFileFromDevice(item["Path"].ToString(), Path.Combine(todirectory, "IMG_" + item["Key"] + Path.GetExtension(item["Path"].ToString())));
                                    }
                                    // The companion MOV is copied only if it is not already in the
                                    // folder and exists on the device. Its encryption depends on
                                    // isTempEncrypt alone, not on the HEIC case.
                                    if (!System.IO.File.Exists(convertMovpath) && device.FileSystem.FileExists(convertMovsrcpath))
                                    {
                                        if (isTempEncrypt)
                                        {
                                            device.FileSystem.CopyFileFromDeviceWithEncrypt(convertMovsrcpath, convertMovpath, 0);
                                        }
                                        else
                                        {
                                            device.FileSystem.CopyFileFromDevice(convertMovsrcpath, convertMovpath);
                                        }
                                    }
                                    // Detached after the copies, so later items do not report
                                    // through this item's handler.
                                    device.FileSystem.FileCopyProgress -= fileProgressMessageEvent;
                                }
                                else
                                {
                                    //根据文件变化新建文件名称）拷贝文件（相片同名有顺序变化）
                                    int suffix = 0;
                                    while (true)
                                    {
                                        var filename = Path.Combine(todirectory, "IMG_" + item["Key"] + "(" + suffix + ")" + Path.GetExtension(item["Path"].ToString()));
                                        // The numbered MOV follows the same counter, so
                                        // IMG_42(1).HEIC is paired with IMG_42(1).MOV.
                                        var movfilename = Path.Combine(todirectory, "IMG_" + item["Key"] + "(" + suffix + ").MOV");
                                        var moecsrcpath = Path.Combine(Path.GetDirectoryName(item["Path"].ToString()), Path.GetFileNameWithoutExtension(item["Path"].ToString()) + ".MOV");
                                        string toSrc = filename;
                                        if (islockDevice)
                                        {
                                            toSrc = filename + ".velralix";
                                        }

                                        if (!System.IO.File.Exists(toSrc))
                                        {

                                            try
                                            {
                                                device.FileSystem.FileCopyProgress += fileProgressMessageEvent;

                                                if (isTempEncrypt && !isheic)
                                                {
                                                    device.FileSystem.CopyFileFromDeviceWithEncrypt(item["Path"].ToString(), filename, 0);
                                                }
                                                else
                                                {
                                                    device.FileSystem.CopyFileFromDevice(item["Path"].ToString(), filename);
                                                }
                                                if (!System.IO.File.Exists(movfilename) && device.FileSystem.FileExists(convertMovsrcpath))
                                                {
                                                    if (isTempEncrypt)
                                                    {
                                                        device.FileSystem.CopyFileFromDeviceWithEncrypt(moecsrcpath, movfilename, 0);
                                                    }
                                                    else
                                                    {
                                                        device.FileSystem.CopyFileFromDevice(moecsrcpath, movfilename);
                                                    }
                                                }
                                                device.FileSystem.FileCopyProgress -= fileProgressMessageEvent;
                                                // Leaves the numbering loop after the first free
                                                // name has been written.
                                                break;
                                            }
                                            catch (SystemException ex)
                                            {
                                                // A failed copy sends state off with the exception
                                                // text and returns at once. Items after it are not
                                                // exported, the final ok is not sent, and files
                                                // already written stay in the folder.
                                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                re.Add("state", "off");
                                                re.Add("msg", ex.Message);

                                                this.SendData(re);


                                                return;
                                            }
                                        }
                                        suffix++;
                                    }
                                }
                            }
                            // Sent once after every item has been handled.
                            re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            re.Add("state", "ok");
                            this.SendData(re);
                        }


                        // A simpler export. "source" maps each key to a device path, there is no
                        // encryption or HEIC handling, and an edited render replaces the original.
                        if (com == "ExportPhoto1")
                        {
                            Dictionary<object, object> re = new Dictionary<object, object>();
                            re.Add("Command", "ExportPhoto1");
                            var fromfiles = nmsg["source"] as Dictionary<string, object>;
                            var todirectory = nmsg["destination"].ToString();
                            foreach (var s in fromfiles)
                            {
                                FileCopyProgressHandler fileProgressMessageEvent = delegate(long fileLength, long bytesTransferred, int byteCopy)
                                {
                                    Dictionary<object, object> pd = new Dictionary<object, object>();
                                    pd.Add("Command", "ExportPhoto1");
                                    pd.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    pd.Add("byteCopy", byteCopy.ToString());
                                    pd.Add("fileLength", fileLength.ToString());
                                    pd.Add("state", "FileCopy");
                                    this.SendData(pd);
                                };
                                // Names follow the same IMG_<Key> pattern as ExportPhoto, built
                                // from the dictionary key and the path value.
                                var todestpath = Path.Combine(todirectory, "IMG_" + s.Key + Path.GetExtension( s.Value.ToString()));
                                var convertMovpath = Path.Combine(todirectory, "IMG_" + s.Key + ".MOV");
                                var convertMovsrcpath = Path.Combine(Path.GetDirectoryName(s.Value.ToString()), Path.GetFileNameWithoutExtension(s.Value.ToString()) + ".MOV");

                                // Only the edited JPG render is looked for here. An edited video
                                // render is not copied by this command.
                                var editphototosrcpath = Path.Combine(string.Format(@"\PhotoData\Mutations{0}\{1}\Adjustments",  Path.GetDirectoryName(s.Value.ToString()), Path.GetFileNameWithoutExtension(s.Value.ToString())), "FullSizeRender.jpg");
                               
                                // When an edited render exists, only it is exported, as
                                // IMG_<Key>.JPG, without the existence check or progress events.
                                // The original and its MOV are then skipped.
                                if (device.FileSystem.FileExists(editphototosrcpath))
                                {
                                    string editphototodestpath = Path.Combine(todirectory, "IMG_" + s.Key + ".JPG");
                                    device.FileSystem.CopyFileFromDevice(editphototosrcpath, editphototodestpath);
                                }
                                else if (!System.IO.File.Exists(todestpath))
                                {
                                    device.FileSystem.FileCopyProgress += fileProgressMessageEvent;
                                    device.FileSystem.CopyFileFromDevice(s.Value.ToString(), Path.Combine(todirectory, "IMG_" + s.Key + Path.GetExtension(s.Value.ToString())));
                                    if (!System.IO.File.Exists(convertMovpath) && device.FileSystem.FileExists(convertMovsrcpath))
                                    {
                                        device.FileSystem.CopyFileFromDevice(convertMovsrcpath, convertMovpath);
                                    }
                                    device.FileSystem.FileCopyProgress -= fileProgressMessageEvent;
                                }
                                else
                                {
                                    // The base name is taken, so counter names IMG_<Key>(0), (1)
                                    // and so on are tried until a free one is found.
                                    int suffix = 0;
                                    while (true)
                                    {
                                        var filename = Path.Combine(todirectory, "IMG_" + s.Key + "(" + suffix + ")" + Path.GetExtension( s.Value.ToString()));
                                        var movfilename = Path.Combine(todirectory, "IMG_" + s.Key + "(" + suffix + ").MOV");
                                        var moecsrcpath = Path.Combine(Path.GetDirectoryName(s.Value.ToString()), Path.GetFileNameWithoutExtension(s.Value.ToString()) + ".MOV");

                                        if (!System.IO.File.Exists(filename))
                                        {

                                            try
                                            {
                                                device.FileSystem.FileCopyProgress += fileProgressMessageEvent;

                                                device.FileSystem.CopyFileFromDevice(s.Value.ToString(), filename);
                                                if (!System.IO.File.Exists(movfilename) && device.FileSystem.FileExists(convertMovsrcpath))
                                                {
                                                    device.FileSystem.CopyFileFromDevice(moecsrcpath, movfilename);
                                                }
                                                device.FileSystem.FileCopyProgress -= fileProgressMessageEvent;
                                                break;
                                            }
                                            catch (SystemException ex)
                                            {
                                                // As in ExportPhoto, a copy failure reports state
                                                // off with the message and ends the command without
                                                // the final ok.
                                                re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                re.Add("state", "off");
                                                re.Add("msg", ex.Message);

                                                this.SendData(re);
                                                return;
                                            }
                                        }
                                        suffix++;
                                    }
                                }
                            }
                            re.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            re.Add("state", "ok");
                            this.SendData(re);
                        }
                    }

                }
                catch (SystemException ex)
                {
                    LogMessager.WriteDebug("RendMessge" + ex.Message);
                    this.SendErr(ex.Message);
                    //关闭服务
                    this.Close();
                }
            }

        }

        /// <summary>
        /// 为消息ID查找显示文字
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetMessageText(string message, params object[] parms)
        {
            // Writes every message id to the console before translating it.
            Console.WriteLine(message);
            // Built on the first call. The table holds only these four ids, and any other id is
            // returned as given.
            if (msglist == null)
            {
                msglist = new Dictionary<string, string>();
                msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");
            }

            string returnVal;

            // Callers that pass no extra arguments get an empty array, not null, so they take this
            // branch too. Only an explicit null or an empty id goes to the else branch.
            if (parms != null && !string.IsNullOrEmpty(message))
            {
                // This id is returned as the fixed string MSG_Transfer_Success, not looked up in
                // the table.
                if (message == "MSG_COM_Transfer_Result")
                {
                    returnVal = "MSG_Transfer_Success";
                }
                else
                {
                    try
                    {
                        // An id missing from the table makes the indexer throw
                        // KeyNotFoundException. The catch turns that into the id itself.
                        returnVal = msglist[message];
                    }
                    catch
                    {
                        returnVal = message;
                    }
                }

                if (string.IsNullOrEmpty(returnVal)) returnVal = message;
                // Arguments are put into the text only when some were given. For example, "Copied
                // {0}" with 3 gives "Copied 3". A placeholder with no matching argument makes
                // Format throw to the caller.
                if (parms.Length > 0) returnVal = string.Format(returnVal, parms);
            }
            else
            {
                // Without arguments, or with an empty id, the id is looked up without formatting.
                // Null or empty ids are returned unchanged.
                returnVal = message;
                if (!string.IsNullOrEmpty(returnVal))
                {
                    try
                    {
                        returnVal = msglist[message];
                    }
                    catch
                    {
                        returnVal = message;
                    }
                }

            }
            return returnVal;
        }


        /// <summary>
        /// 检测是否是支持AirSync的设备
        /// </summary>
        /// <returns></returns>
        public bool CheckIsSyncDevice()
        {
            // Decides between AirSync and FileImporter for AddPhoto. With no device there is
            // nothing to sync, so it returns false.
            if (this.device == null)
            {
                return false;
            }
            if (this.device.DeviceInfo.IsIosDevice)
            {
                // Starts at 8, so a version string that cannot be parsed is treated as
                // sync-capable.
                int iosVersion = 8;

                try
                {
                    // Only the major part is used. For example, "4.3" gives 4 and returns false,
                    // while "10.2" gives 10 and returns true.
                    iosVersion = Convert.ToInt32(this.device.DeviceInfo.Version.Split('.')[0].ToString());
                }
                catch (Exception)
                {
                    iosVersion = 8;
                }

                if (iosVersion >= 5)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                // Devices not reported as iOS are never treated as sync-capable.
                return false;
            }
        }

        /// <summary>
        /// 获取缩略图
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="ThumbnailImageDirectory"></param>
        /// <returns></returns>
        internal string GetPhotoThumbnail(string FilePath, string ThumbnailImageDirectory, string drpath,string photoKey)
        {
            // Writes the thumbnail bytes to drpath/IMG_<photoKey> plus the source extension and
            // returns that path. The file is deleted both before the data is fetched and again
            // right before it is written.
            try
            {

                string tmpfilename = Path.Combine(drpath, "IMG_" + photoKey + Path.GetExtension(FilePath));
                if (File.Exists(tmpfilename))
                {
                    File.Delete(tmpfilename);
                }
                // The thumbnail bytes come from the shared manager for the source and its
                // thumbnail folder, passing false and true for its two flags.
                byte[] data = _photoManager.GetPhotoThumbnailData(FilePath, ThumbnailImageDirectory, false, true);
                if (File.Exists(tmpfilename))
                {
                    File.Delete(tmpfilename);
                }
                FileStream fs = File.Create(tmpfilename);
                fs.Write(data, 0, data.Length);
                fs.Close();
                return tmpfilename;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Same steps as the overload above, but the file is named after the source file's own name
        /// instead of IMG_&lt;key&gt;. A folder holding two sources with the same name therefore
        /// keeps only the last one.
        /// </summary>
        internal string GetPhotoThumbnail(string FilePath, string ThumbnailImageDirectory,string drpath)
        {
            try
            {

                string filename = Path.Combine(drpath, Path.GetFileName(FilePath));
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                byte[] data = _photoManager.GetPhotoThumbnailData(FilePath, ThumbnailImageDirectory, false, true);
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                FileStream fs = File.Create(filename);
                fs.Write(data, 0, data.Length);
                fs.Close();
                return filename;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the path and thumbnail folder from a NewPhoto and calls the manager with three
        /// arguments only. It deletes any old file just once, before fetching, and returns an empty
        /// string on any failure.
        /// </summary>
        internal string GetPhotoThumbnail(NewPhoto photoItemViewModel, string drpath)
        {
            try
            {

                // The output is named after the source file name, so an earlier thumbnail for the
                // same name is replaced.
                string tmppath = Path.Combine(drpath, Path.GetFileName(photoItemViewModel.FilePath));
                if (File.Exists(tmppath))
                {
                    File.Delete(tmppath);
                }

                byte[] data = _photoManager.GetPhotoThumbnailData(photoItemViewModel.FilePath, photoItemViewModel.ThumbnailImageDirectory, false);
              
                FileStream fs = File.Create(tmppath);
                fs.Write(data, 0, data.Length);
                fs.Close();
                return tmppath;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps request names to album types by exact, case-sensitive match. Names not handled
        /// here, such as Live or Gif, or a lower-case spelling, fall back to Other.
        /// </summary>
        private AlbumTypeEnum ToAlbumType(string s)
        {
            if (s == "Other")
            {
                return AlbumTypeEnum.Other;
            }
            else if (s == "CameraRoll")
            {
                return AlbumTypeEnum.CameraRoll;
            }
            else if (s == "PhotoLibrary")
            {
                return AlbumTypeEnum.PhotoLibrary;
            }
            else if (s == "PhotoStream")
            {
                return AlbumTypeEnum.PhotoStream;
            }
            else if (s == "PhotoShare")
            {
                return AlbumTypeEnum.PhotoShare;
            }
            else if (s == "Video")
            {
                return AlbumTypeEnum.Video;
            }
            else if (s == "Panoramas")
            {
                return AlbumTypeEnum.Panoramas;
            }
            else if (s == "CustomerAlbum")
            {
                return AlbumTypeEnum.CustomerAlbum;
            }
            else if (s == "PhotoBursts")
            {
                return AlbumTypeEnum.PhotoBursts;
            }
            return AlbumTypeEnum.Other;
        }
    }
}
