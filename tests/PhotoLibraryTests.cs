using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex;
using LormeMex.CPod;
using LormeMex.Parsers.iTunesCDB.Sync;
using LormeMex.Parsers.Photo;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The device's photo library (/PhotoData/Photos.sqlite and the DCIM/PhotoData files) as the photo jobs read it.
    /// </summary>
    [Collection("Service")]
    public class PhotoLibraryTests
    {
        /// <summary>
        /// Trip (a synced album) holds the synced photo 9 and the panorama 3; Camera Roll holds 1-7: a live, edited
        /// HEIC, a video, the panorama, a GIF, a screenshot and a burst of two. Photo 8 has no file.
        /// </summary>
        private const string Library = @"
insert into ZGENERICALBUM (Z_PK, ZKIND, ZTITLE, ZUUID) values (5, 1550, 'Trip', '00000000-0000-0000-0000-000000000070'), (6, 2, 'Shared', null),
  (7, 1000, 'Camera Roll', '6a3c1d0e-1111-4222-8333-944455556666');
insert into ZGENERICASSET values
  (1, 0, 2, 3, 1, 1, 600000000, 600000100, 0, 'DCIM/100APPLE', 'IMG_0001.HEIC', '5b1a0c2d-0000-4000-8000-000000000001', null),
  (2, 1, 0, 3, 0, 2, 600000010, 600000010, 3.5, 'DCIM/100APPLE', 'IMG_0002.MOV', null, null),
  (3, 0, 1, 3, 0, null, 600000020, 600000020, 0, 'DCIM/100APPLE', 'IMG_0003.JPG', null, null),
  (4, 0, 0, 3, 0, null, 600000030, 600000030, 0, 'DCIM/100APPLE', 'IMG_0004.GIF', null, null),
  (5, 0, 10, 3, 0, null, 600000040, 600000040, 0, 'DCIM/100APPLE', 'IMG_0005.PNG', null, null),
  (6, 0, 0, 3, 0, null, 600000050, 600000050, 0, 'DCIM/100APPLE', 'IMG_0006.JPG', null, 'b0000000-0000-4000-8000-000000000001'),
  (7, 0, 0, 3, 0, null, 600000060, 600000060, 0, 'DCIM/100APPLE', 'IMG_0007.JPG', null, 'b0000000-0000-4000-8000-000000000001'),
  (8, 0, 0, 3, 0, null, 600000070, 600000070, 0, 'DCIM/100APPLE', null, null, null),
  (9, 0, 0, 256, 0, 9, 599999990, 599999990, 0, 'PhotoData/Sync/100SYNCF', 'IMG_0009.JPG', '00000000-0000-0000-0000-000000000071', null);
insert into ZADDITIONALASSETATTRIBUTES values (1, 'IMG_0001.HEIC', 1234), (2, 'IMG_0002.MOV', 0), (9, 'beach.jpg', 99);
insert into Z_26ASSETS values (5, 9, 1), (5, 3, 2), (7, 1, 1), (7, 2, 2), (7, 3, 3), (7, 4, 4), (7, 5, 5), (7, 6, 6), (7, 7, 7);
";

        private readonly ServiceFixture _service;

        public PhotoLibraryTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Writes the library to the device and loads it.</summary>
        private static PhotoManager LoadLibrary(DeviceSession session)
        {
            MediaDevice.Sqlite(Path.Combine(session.DeviceFolder, "Media", "PhotoData", "Photos.sqlite"), Library);
            var manager = new PhotoManager();
            manager.LoadDevicePhotoData(session.Pod);
            return manager;
        }

        private static int[] Keys(IEnumerable<NewPhoto> photos)
        {
            return photos.Select(p => p.Key).ToArray();
        }

        [Fact]
        public void AlbumsAreListedWithTheirPhotosAndTheTypedPhotoGroups()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000001"))
            {
                // A new device's photo library is empty.
                var manager = new PhotoManager();
                manager.LoadDevicePhotoData(session.Pod);
                Assert.Empty(manager.PhotoAlbumList);

                manager = LoadLibrary(session);
                List<NewPhotoAlbum> albums = manager.PhotoAlbumList;
                Assert.Equal(new[] { "5 CustomerAlbum Trip False", "6 PhotoShare Shared True", "7 CameraRoll Camera Roll True" },
                    albums.Select(a => a.Key + " " + a.AlbumType + " " + a.Title + " " + a.IsDeviceAlbum));

                List<NewPhoto> trip = manager.GetPhotoInfoByAlbum(albums[0]);
                Assert.Equal(new[] { 9, 3 }, Keys(trip));
                NewPhoto synced = trip[0];
                Assert.Equal(new object[] { 5, "Trip", "/PhotoData/Sync/100SYNCF/IMG_0009.JPG", 256L, "beach.jpg", 99L, 599999990m, "2020-01-06 10:39:50", true },
                    new object[] { synced.AlbumKey, synced.AlbumTitle, synced.FilePath, synced.assettype, synced.zoriginalfilename, synced.FileSize,
                        synced.CreateDate, synced.CreateTime, synced.HasTime });
                Assert.Empty(manager.GetPhotoInfoByAlbum(albums[1]));

                List<NewPhoto> roll = manager.GetPhotoInfoByAlbum(albums[2]);
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, Keys(roll));
                Assert.Equal(1, albums[2].VideoCount);
                Assert.True(roll[0].IsEdit);
                Assert.Equal("/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0001.HEIC", roll[0].ThumbnailImageDirectory);
                Assert.Equal(new Guid("5b1a0c2d-0000-4000-8000-000000000001"), roll[0].Uuid);
                Assert.True(roll[1].IsVideo);
                Assert.Equal(AlbumTypeEnum.Video, roll[1].AlbumType);
                Assert.Equal(3.5, roll[1].ZDURATION);
                Assert.Equal(AlbumTypeEnum.Panoramas, roll[2].AlbumType);

                // The groups GetPhoto adds to the first album type.
                Assert.Equal(new[] { 1 }, Keys(manager.GetPhotoInfoByAlbumType(AlbumTypeEnum.Live)));
                Assert.Equal(new[] { 4 }, Keys(manager.GetPhotoInfoByAlbumType(AlbumTypeEnum.Gif)));
                Assert.Equal(new[] { 5 }, Keys(manager.GetPhotoInfoByAlbumType(AlbumTypeEnum.Padder)));
                Assert.Equal(new[] { 2 }, Keys(manager.GetPhotoInfoByAlbumType(AlbumTypeEnum.PLVideo)));
                Assert.Equal(new[] { 9, 1, 3, 4, 5, 6, 7 }, Keys(manager.GetPhotoInfoByAlbumType(AlbumTypeEnum.PLPhoto)));

                NewPhotoAlbum burst = manager.GetPhotoBurstsAlbums().Single();
                Assert.Equal(new[] { 6, 7 }, Keys(burst.PhotoList));
                Assert.Equal(new object[] { -999, AlbumTypeEnum.PhotoBursts, true, new Guid("b0000000-0000-4000-8000-000000000001") },
                    new object[] { burst.Key, burst.AlbumType, burst.isRead, burst.Uuid });
            }
        }

        [Fact]
        public void PanoramasAreListedFromIos6On()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000002"))
            {
                PhotoManager manager = LoadLibrary(session);
                Assert.Equal(new[] { 3 }, Keys(manager.GetPhotoPanoramasInfo(null, "14")));
                Assert.Equal(new[] { 3 }, Keys(manager.GetPhotoPanoramasInfo(manager.PhotoAlbumList[0], "14")));
                Assert.Empty(manager.GetPhotoPanoramasInfo(null, "5"));
            }
        }

        [Fact]
        public void ThumbnailsAreReadFromThePhotosThumbnailFolder()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000003"))
            {
                PhotoManager manager = LoadLibrary(session);
                NewPhoto photo = manager.GetPhotoInfoByAlbum(manager.PhotoAlbumList[2])[0];
                byte[] small = { 1, 2, 3 }, large = { 4, 5, 6, 7, 8 }, original = { 9, 9 };
                MediaDevice.WriteDeviceFile(session, photo.ThumbnailImageDirectory + "/5003.JPG", small);
                MediaDevice.WriteDeviceFile(session, photo.ThumbnailImageDirectory + "/5005.JPG", large);
                MediaDevice.WriteDeviceFile(session, photo.FilePath, original);

                Assert.Equal(large, manager.GetPhotoThumbnailData(photo.FilePath, photo.ThumbnailImageDirectory, false, true));
                Assert.Equal(small, manager.GetPhotoThumbnailData(photo.FilePath, photo.ThumbnailImageDirectory, false));
                Assert.Equal(original, manager.GetPhotoThumbnailData(photo.FilePath, photo.ThumbnailImageDirectory, true));
                // A photo without a thumbnail folder has no thumbnail.
                NewPhoto other = manager.GetPhotoInfoByAlbum(manager.PhotoAlbumList[2])[2];
                Assert.Null(manager.GetPhotoThumbnailData(other.FilePath, other.ThumbnailImageDirectory, false, true));
            }
        }

        /// <summary>The device paths ExportPhoto builds from a listed photo (PhotoService.cs:744, 759).</summary>
        [Fact]
        public void ExportFindsTheLivePhotoVideoAndTheEditedRender()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000004"))
            {
                PhotoManager manager = LoadLibrary(session);
                IPod pod = session.Pod;
                NewPhoto live = manager.GetPhotoInfoByAlbum(manager.PhotoAlbumList[2])[0];
                MediaDevice.WriteDeviceFile(session, "/DCIM/100APPLE/IMG_0001.HEIC", new byte[] { 1 });
                MediaDevice.WriteDeviceFile(session, "/DCIM/100APPLE/IMG_0001.MOV", new byte[] { 2 });
                MediaDevice.WriteDeviceFile(session, "/PhotoData/Mutations/DCIM/100APPLE/IMG_0001/Adjustments/FullSizeRender.jpg", new byte[] { 3 });

                string movie = Path.Combine(Path.GetDirectoryName(live.FilePath), Path.GetFileNameWithoutExtension(live.FilePath) + ".MOV");
                string render = Path.Combine(string.Format(@"\PhotoData\Mutations{0}\{1}\Adjustments", Path.GetDirectoryName(live.FilePath),
                    Path.GetFileNameWithoutExtension(live.FilePath)), "FullSizeRender.jpg");
                Assert.True(live.IsEdit);
                Assert.True(pod.FileSystem.FileExists(movie));
                Assert.True(pod.FileSystem.FileExists(render));

                string pc = Path.Combine(Path.GetTempPath(), "maciosservice-photos-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(pc);
                pod.FileSystem.CopyFileFromDevice(live.FilePath, Path.Combine(pc, "IMG_" + live.Key + Path.GetExtension(live.FilePath)));
                pod.FileSystem.CopyFileFromDevice(movie, Path.Combine(pc, "IMG_" + live.Key + ".MOV"));
                pod.FileSystem.CopyFileFromDevice(render, Path.Combine(pc, "IMG_" + live.Key + "E.JPG"));
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(pc, "IMG_1.HEIC")));
                Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(pc, "IMG_1.MOV")));
                Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(pc, "IMG_1E.JPG")));
            }
        }

        [Fact]
        public void AlbumKeysUnknownAlbumsAndDeletedPhotos()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000005"))
            {
                PhotoManager manager = LoadLibrary(session);
                // An album key the device does not have gives no photos.
                var unknown = new NewPhotoAlbum { Key = 4242 };
                Assert.Empty(manager.GetPhotoInfoByAlbum(unknown));
                Assert.Empty(manager.GetPhotoKeysByAlbum(4242, AlbumTypeEnum.Other));
                Assert.Equal(new[] { 9, 3 }, manager.GetPhotoKeysByAlbum(5, AlbumTypeEnum.CustomerAlbum));
                // The groups made by GetPhoto have key -999 and are found by their type.
                Assert.Equal(new[] { 1 }, manager.GetPhotoKeysByAlbum(-999, AlbumTypeEnum.Live));

                NewPhotoAlbum trip = manager.PhotoAlbumList[0];
                trip.PhotoList = manager.GetPhotoInfoByAlbum(trip);
                manager.AllPhotos.AddRange(trip.PhotoList);
                manager.DeletePhotos(3);
                Assert.Equal(new[] { 9 }, Keys(trip.PhotoList));
                Assert.Equal(new[] { 9 }, Keys(manager.AllPhotos));
                Assert.Equal(new[] { 9 }, manager.GetPhotoKeysByAlbum(5, AlbumTypeEnum.CustomerAlbum));
                Assert.Empty(manager.GetPhotoPanoramasInfo(null, "14"));

                manager.OnDisposable();
                Assert.Empty(manager.PhotoAlbumList);
                Assert.Empty(manager.AllPhotos);
            }
        }

        /// <summary>
        /// The photo sync plist: device albums and photos, minus removed photos, plus queued PC photos in an existing and a new album.
        /// </summary>
        [Fact]
        public void SyncPlistCarriesTheAlbumsWithQueuedAddsAndRemovals()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTO0000006"))
            {
                MediaDevice.Sqlite(Path.Combine(session.DeviceFolder, "Media", "PhotoData", "Photos.sqlite"), @"
insert into ZGENERICALBUM (Z_PK, ZKIND, ZTITLE, ZUUID) values (5, 1550, 'Trip', '00000000-0000-0000-0000-000000000070');
insert into ZGENERICASSET values
  (1, 0, 0, 256, 0, 1, 500, 510, 0, 'PhotoData/Sync/100SYNCF', 'IMG_0001.JPG', '00000000-0000-0000-0000-000000000071', null),
  (2, 0, 0, 256, 0, 2, 600, 610, 0, 'PhotoData/Sync/100SYNCF', 'IMG_0002.JPG', '00000000-0000-0000-0000-000000000072', null);
insert into ZADDITIONALASSETATTRIBUTES values (1, 'one.jpg', 10), (2, 'two.jpg', 20);
insert into Z_26ASSETS values (5, 1, 1), (5, 2, 2);
");
                string uuidPlist = Path.Combine(session.DeviceFolder, "Media", "Photos", "Sync", "CurrentLibraryUUID.plist");
                Directory.CreateDirectory(Path.GetDirectoryName(uuidPlist));
                PListReadWrite.writeXml(new Dictionary<string, object> { { "libraryUUID", "LIB-1" } }, uuidPlist);
                string pc = Path.Combine(Path.GetTempPath(), "maciosservice-photos-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(pc);
                string beach = Path.Combine(pc, "beach.jpg"), hill = Path.Combine(pc, "hill.jpg");
                File.WriteAllBytes(beach, new byte[] { 1 });
                File.WriteAllBytes(hill, new byte[] { 2 });
                File.SetLastWriteTimeUtc(beach, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));

                PhotoOperateInfo queue = PhotoOperateInfo.getInstence();
                var toTrip = new PhotoModel { PhotoPath = beach, AlbumTitle = "Trip" };
                try
                {
                    queue.SyncPhotoList.Clear();
                    queue.ReleaseData();
                    queue.AddSyncPhotos(5, "Trip", toTrip);
                    queue.AddSyncPhotos(-1000, "Fresh", new PhotoModel { PhotoPath = hill, AlbumTitle = "Fresh" });
                    queue.AddRemovePhotos(new List<int> { 2 }, -999999);
                    string plist = Path.Combine(pc, "PhotosFolder.plist");
                    Assert.True(new SyncPhotoPlistBuilder(session.Pod, true).CreatePlistHeadAndContent(plist));

                    var head = (Dictionary<string, object>)PListReadWrite.readPlist(plist);
                    Assert.Equal("Folder", head["libraryKind"]);
                    Assert.Equal("LIB-1", head["libraryUUID"]);
                    var updates = ((List<object>)head["updates"]).Cast<Dictionary<string, object>>().ToList();
                    var assets = updates.Where(u => (string)u["itemType"] == "Asset").ToDictionary(u => (string)u["uuid"]);
                    var albums = updates.Where(u => (string)u["itemType"] == "Album").ToDictionary(u => (string)u["albumName"]);
                    // New UUIDs count on from the highest synced one (…72).
                    Assert.Equal(new[] { "00000000-0000-0000-0000-000000000071", "00000000-0000-0000-0000-000000000073",
                        "00000000-0000-0000-0000-000000000075" }, assets.Keys.OrderBy(k => k));
                    Assert.Equal("00000000-0000-0000-0000-000000000073", toTrip.AssetId);
                    Assert.Equal("one.jpg", assets["00000000-0000-0000-0000-000000000071"]["originalFileName"]);
                    Assert.Equal(500L + 3061152000L, Convert.ToInt64(assets["00000000-0000-0000-0000-000000000071"]["exposureDate"]));
                    // 2020-01-01 UTC in seconds from 1904, the device being on UTC.
                    Assert.Equal(3660681600L, Convert.ToInt64(assets["00000000-0000-0000-0000-000000000073"]["modificationDate"]));
                    Assert.Equal(new object[] { "00000000-0000-0000-0000-000000000071", "00000000-0000-0000-0000-000000000073" },
                        (List<object>)albums["Trip"]["assetUUIDs"]);
                    Assert.Equal("00000000-0000-0000-0000-000000000074", albums["Fresh"]["uuid"]);
                    Assert.Equal(new object[] { "00000000-0000-0000-0000-000000000075" }, (List<object>)albums["Fresh"]["assetUUIDs"]);
                    Assert.DoesNotContain(albums.Values, a => a.ContainsKey("albumKey"));
                }
                finally
                {
                    queue.SyncPhotoList.Clear();
                    queue.ReleaseData();
                }
            }
        }

        [Fact]
        public void Ios4AndIos5PhotoDatabasesAreRead()
        {
            string folder = Path.Combine(Path.GetTempPath(), "maciosservice-photos-" + Guid.NewGuid().ToString("N"));
            string ios5 = Path.Combine(folder, "ios5.sqlite"), ios4 = Path.Combine(folder, "ios4.sqlite");
            MediaDevice.Sqlite(ios5, @"
create table ZGENERICALBUM (Z_PK INTEGER PRIMARY KEY, ZKIND INTEGER, ZTITLE VARCHAR);
create table Z_6ASSETS (Z_6ALBUMS INTEGER, Z_11ASSETS INTEGER);
create table ZGENERICASSET (Z_PK INTEGER PRIMARY KEY, ZKIND INTEGER, ZTITLE VARCHAR, ZDATECREATED TIMESTAMP, ZWIDTH INTEGER, ZHEIGHT INTEGER,
  ZTHUMBNAILINDEX INTEGER, ZORIENTATION INTEGER, ZDIRECTORY VARCHAR, ZFILENAME VARCHAR, ZMODIFICATIONDATE TIMESTAMP, ZADDITIONALATTRIBUTES INTEGER);
create table ZADDITIONALASSETATTRIBUTES (Z_PK INTEGER PRIMARY KEY, ZDURATION FLOAT, ZORIGINALFILESIZE INTEGER);
insert into ZGENERICALBUM values (1, 1000, 'Camera Roll'), (2, 1550, 'Empty'), (3, 1552, 'Library');
insert into ZGENERICASSET values (11, 1, 'IMG_0002', 300.5, 640, 480, 1, 1, 'DCIM/100APPLE', 'IMG_0002.MOV', 301, 1),
  (10, 0, 'IMG_0001', 200, 800, 600, 0, 3, 'DCIM/100APPLE', 'IMG_0001.JPG', 201, 2);
insert into ZADDITIONALASSETATTRIBUTES values (1, 4.5, 5000), (2, 0, 700);
insert into Z_6ASSETS values (1, 11), (1, 10), (3, 10);
");
            MediaDevice.Sqlite(ios4, @"
create table PhotoAlbum (primaryKey INTEGER PRIMARY KEY, kind INTEGER, title TEXT);
create table PhotoAlbumToPhotoJoin (""left"" INTEGER, ""right"" INTEGER);
create table Photo (primaryKey INTEGER PRIMARY KEY, type INTEGER, title TEXT, captureTime REAL, width INTEGER, height INTEGER,
  thumbnailIndex INTEGER, orientation INTEGER, directory TEXT, filename TEXT, duration REAL, recordModDate REAL);
create table PhotoExtras (foreignKey INTEGER, identifier INTEGER, value INTEGER);
insert into PhotoAlbum values (1, 1000, 'Camera Roll'), (2, 1504, 'All'), (3, 1, 'Empty');
insert into Photo values (7, 0, 'IMG_0007', 100, 320, 240, 0, 1, 'DCIM/100APPLE', 'IMG_0007.JPG', 0, 101);
insert into PhotoExtras values (7, 3, 900), (7, 1, 5);
insert into PhotoAlbumToPhotoJoin values (1, 7), (2, 7);
");
            List<PhotoAlbum> albums = new Ios5PhotoSqliteDB(ios5).GetPhotoAlbumList();
            // The library album (1552) is left out; an album without photos stays, empty.
            Assert.Equal(new[] { "1 CameraRoll 2", "2 Others 0" }, albums.Select(a => a.Key + " " + a.Type + " " + a.Photos.Count));
            Photo video = albums[0].Photos[1];
            Assert.Equal(new object[] { 1, "IMG_0002", 300.5, 640, 480, 1, 1, "DCIM/100APPLE", "IMG_0002.MOV", 4.5, 301f, 5000L, true },
                new object[] { video.Type, video.Title, video.CaptureTime, video.Width, video.Height, video.ThumbnailIndex, video.Orientation,
                    video.Directory, video.Filename, video.Duration, video.RecordModDate, video.FileSize, video.IsZDB });

            albums = new Ios4PhotoSqliteDB(ios4).GetPhotoAlbumList();
            // Albums without photos are not returned here.
            Assert.Equal(new[] { "1 CameraRoll 1", "2 All 1" }, albums.Select(a => a.Key + " " + a.Type + " " + a.Photos.Count));
            Photo photo = albums[0].Photos[0];
            Assert.Equal(new object[] { "IMG_0007.JPG", 100.0, 900L, false }, new object[] { photo.Filename, photo.CaptureTime, photo.FileSize, photo.IsZDB });
        }
    }
}
