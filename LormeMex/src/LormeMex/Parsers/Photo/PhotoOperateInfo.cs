/*
 * Holds the shared state of one photo sync pass. It stores photos queued for sending, grouped by
 * album in SyncPhotoList, and photo ids queued for removal, keyed by album key. It also keeps
 * flags and the current album key and name. Callers get the single instance from getInstence and
 * queue work with AddSyncPhotos and AddRemovePhotos. They read the work back with GetPhotoItem,
 * GetRemoveAlbums, GetAlbumRemovePhotos and GetRemovePhotoList, and ReleaseData resets part of it.
 */
using LormeMex.Parsers.iTunesCDB.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeMex.Parsers.Photo
{
    public class PhotoOperateInfo
    {
        private Dictionary<string, string[]> _albumDictionary = new Dictionary<string, string[]>();
        private int _albumKey;
        private string _albumName = "";
        private static PhotoOperateInfo _instence;
        private bool _isCreateAlbums;
        private bool _isDelAlbum;
        private List<PhotoSyncModel> _syncPhotoList = new List<PhotoSyncModel>();
        /// <summary>
        /// Maps album key to the photo ids to remove. The key -999999 can be stored here like any
        /// other, but GetRemoveAlbums leaves it out.
        /// </summary>
        private Dictionary<int, List<int>> removePhotos = new Dictionary<int, List<int>>();

        /// <summary>
        /// Appends to the album's existing list, or starts a new list holding a copy of the given
        /// ids. Duplicate ids are not filtered in either branch.
        /// </summary>
        public void AddRemovePhotos(List<int> Photos, int AlbumKey)
        {
            if (removePhotos.ContainsKey(AlbumKey))
            {
                removePhotos[AlbumKey].AddRange(Photos);
            }
            else
            {
                List<int> newPhotos = new List<int>();
                newPhotos.AddRange(Photos);
                removePhotos.Add(AlbumKey, newPhotos);
            }
        }

        /// <summary>
        /// Single-id form of the overload above, with the same grouping by album key and the same
        /// handling of duplicates.
        /// </summary>
        public void AddRemovePhotos(int PhotoId, int AlbumKey)
        {
            if (removePhotos.ContainsKey(AlbumKey))
                removePhotos[AlbumKey].Add(PhotoId);
            else
            {
                List<int> newPhotoIds = new List<int> {PhotoId};
                removePhotos.Add(AlbumKey, newPhotoIds);
            }
        }

        /// <summary>
        /// Groups by the pair of album key and album name: the photo joins the first group matching
        /// both, else a new group is appended. The same key with a different name therefore makes a
        /// separate group.
        /// </summary>
        public void AddSyncPhotos(int albumKey, string albumName, PhotoModel photoItem)
        {
            PhotoSyncModel photoSyncModel =
                                SyncPhotoList.Find(
                                    delegate(PhotoSyncModel s) { return (s.AlbumKey == albumKey && s.AlbumName == albumName); });
            if (photoSyncModel == null)
            {
                PhotoSyncModel pModel = new PhotoSyncModel
                                            {
                                                AlbumKey = albumKey,
                                                AlbumName = albumName
                                            };

                pModel.PhotoLists.Add(photoItem);
                SyncPhotoList.Add(pModel);
            }
            else photoSyncModel.PhotoLists.Add(photoItem);
        }

        public Dictionary<string, string[]> AlbumDictionary
        {
            get { return _albumDictionary; }
            set { _albumDictionary = value; }
        }

        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        /// <summary>
        /// Returns the stored list itself, so callers that change it change the queue. Returns
        /// null, not an empty list, when the album has nothing queued.
        /// </summary>
        public List<int> GetAlbumRemovePhotos(int AlbumKey)
        {
            if (removePhotos.ContainsKey(AlbumKey))
                return removePhotos[AlbumKey];
            return null;
        }

        public static PhotoOperateInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoOperateInfo();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// Walks the groups in order and returns the first photo whose AssetId equals AssetID.
        /// Returns null when nothing matches or SyncPhotoList is empty. The predicate is built
        /// once, on the first group, and reused for the rest.
        /// </summary>
        public PhotoModel GetPhotoItem(string AssetID)
        {
            Predicate<PhotoModel> match = null;
            PhotoModel pm = null;
            foreach (PhotoSyncModel photo in SyncPhotoList)
            {
                if (match == null)
                {
                    match = delegate(PhotoModel p) { return p.AssetId == AssetID; };
                }
                pm = photo.PhotoLists.Find(match);
                if (pm != null) break;
            }
            return pm;
        }

        /// <summary>
        /// Returns the album keys that have removals queued, minus -999999. For example, keys 3,
        /// -999999 and 7 yield 3 and 7.
        /// </summary>
        public List<int> GetRemoveAlbums()
        {
            if (removePhotos == null) return null;
            return removePhotos.Keys.ToList().Where(c => c != -999999).ToList();
        }

        /// <summary>
        /// Flattens the ids of every album into one new list, including those under -999999, and
        /// keeps duplicates.
        /// </summary>
        public List<int> GetRemovePhotoList()
        {
            var photosList = new List<int>();
            foreach (var photo in removePhotos)
            {
                photosList.AddRange(photo.Value);
            }
            return photosList;
        }

        public bool IsCreateAlbums
        {
            get { return _isCreateAlbums; }
            set { _isCreateAlbums = value; }
        }

        public bool IsDelAlbum
        {
            get { return _isDelAlbum; }
            set { _isDelAlbum = value; }
        }

        /// <summary>
        /// Resets only the removal queue, IsDelAlbum and AlbumKey. SyncPhotoList, AlbumDictionary,
        /// AlbumName and IsCreateAlbums keep their values.
        /// </summary>
        public void ReleaseData()
        {
            IsDelAlbum = false;
            AlbumKey = 0;
            if (removePhotos != null)
                removePhotos.Clear();
        }

        public List<PhotoSyncModel> SyncPhotoList
        {
            get { return _syncPhotoList; }
            set { _syncPhotoList = value; }
        }
    }

    //同步数据模型
    public class PhotoSyncModel
    {
        private int _albumKey;
        private string _albumName = "";
        private List<PhotoModel> _photoLists = new List<PhotoModel>();

        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        public List<PhotoModel> PhotoLists
        {
            get { return _photoLists; }
            set { _photoLists = value; }
        }
    }
}
