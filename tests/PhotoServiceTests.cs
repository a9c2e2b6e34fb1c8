using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LormeMex.Parsers.Photo;
using VelraLixEncryptor;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The photo jobs through the running PhotoService, on a device with a photo library (Photos.sqlite and the photo files);
    /// the changes go to the device through AirTraffic and show in a later GetPhoto.
    /// </summary>
    [Collection("Service")]
    public class PhotoServiceTests
    {
        /// <summary>
        /// Trip (5, synced) holds the synced photo 9 and the panorama 3; Camera Roll (7) holds 1-5: a live, edited HEIC, a video,
        /// the panorama, a GIF and a screenshot.
        /// </summary>
        private const string Library = @"
insert into Z_METADATA values (1, 'LIB-1');
insert into ZGENERICALBUM (Z_PK, ZKIND, ZTITLE, ZUUID) values (5, 1550, 'Trip', '00000000-0000-0000-0000-000000000070'),
  (7, 1000, 'Camera Roll', '6A3C1D0E-1111-4222-8333-944455556666');
insert into ZGENERICASSET values
  (1, 0, 2, 3, 1, 1, 600000000, 600000100, 0, 'DCIM/100APPLE', 'IMG_0001.HEIC', '5B1A0C2D-0000-4000-8000-000000000001', null),
  (2, 1, 0, 3, 0, 2, 600000010, 600000010, 3.5, 'DCIM/100APPLE', 'IMG_0002.MOV', '5B1A0C2D-0000-4000-8000-000000000002', null),
  (3, 0, 1, 3, 0, 3, 600000020, 600000020, 0, 'DCIM/100APPLE', 'IMG_0003.JPG', '5B1A0C2D-0000-4000-8000-000000000003', null),
  (4, 0, 0, 3, 0, 4, 600000030, 600000030, 0, 'DCIM/100APPLE', 'IMG_0004.GIF', '5B1A0C2D-0000-4000-8000-000000000004', null),
  (5, 0, 10, 3, 0, 5, 600000040, 600000040, 0, 'DCIM/100APPLE', 'IMG_0005.PNG', '5B1A0C2D-0000-4000-8000-000000000005', null),
  (9, 0, 0, 256, 0, 9, 599999990, 599999990, 0, 'PhotoData/Sync/100SYNCF', 'IMG_0009.JPG', '00000000-0000-0000-0000-000000000071', null);
insert into ZADDITIONALASSETATTRIBUTES values (1, 'IMG_0001.HEIC', 11), (2, 'IMG_0002.MOV', 0), (3, 'IMG_0003.JPG', 33), (4, 'IMG_0004.GIF', 44),
  (5, 'IMG_0005.PNG', 55), (9, 'beach.jpg', 99);
insert into Z_26ASSETS values (5, 9, 1), (5, 3, 2), (7, 1, 1), (7, 2, 2), (7, 3, 3), (7, 4, 4), (7, 5, 5);
";

        private readonly ServiceFixture _service;

        public PhotoServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>The library, the photo files (their numbers as bytes) and the Live Photo's video.</summary>
        internal static void MakeLibrary(DeviceSession session)
        {
            MediaDevice.Sqlite(MediaDevice.DevicePath(session, "/PhotoData/Photos.sqlite"), Library);
            foreach (string file in new[] { "IMG_0001.HEIC", "IMG_0003.JPG", "IMG_0004.GIF", "IMG_0005.PNG" })
            {
                MediaDevice.WriteDeviceFile(session, "/DCIM/100APPLE/" + file, Encoding.ASCII.GetBytes(file));
            }
            MediaDevice.WriteDeviceFile(session, "/DCIM/100APPLE/IMG_0002.MOV", new byte[7]);
            MediaDevice.WriteDeviceFile(session, "/DCIM/100APPLE/IMG_0001.MOV", Encoding.ASCII.GetBytes("live"));
            MediaDevice.WriteDeviceFile(session, "/PhotoData/Sync/100SYNCF/IMG_0009.JPG", Encoding.ASCII.GetBytes("synced"));
        }

        /// <summary>Sends one PhotoService request; the replies up to one whose state is among the last ones (or an err).</summary>
        private static List<Dictionary<string, object>> Call(DeviceSession session, Dictionary<string, object> request, params string[] last)
        {
            var replies = new List<Dictionary<string, object>>();
            using (var client = session.Request("PhotoService", request))
            {
                while (true)
                {
                    var reply = client.Read();
                    replies.Add(reply);
                    if ("err".Equals(reply["Command"]) || last.Contains(AgentClient.Get(reply, "state")))
                    {
                        return replies;
                    }
                }
            }
        }

        /// <summary>GetPhoto: the albums of each requested type, by type name.</summary>
        internal static Dictionary<string, List<Dictionary<string, object>>> Albums(DeviceSession session, string types)
        {
            var reply = Call(session, new Dictionary<string, object> { { "Command", "GetPhoto" }, { "AlbumType", types } }, "OK").Last();
            Assert.Equal("OK", reply["state"]);
            return ((Dictionary<string, object>)reply["Albumlist"]).ToDictionary(t => t.Key, t => ((List<object>)t.Value).Cast<Dictionary<string, object>>().ToList());
        }

        internal static Dictionary<string, object> Album(DeviceSession session, string type, string title)
        {
            return Albums(session, type)[type].SingleOrDefault(a => title.Equals(AgentClient.Get(a, "Title")));
        }

        internal static List<Dictionary<string, object>> Photos(Dictionary<string, object> album)
        {
            return ((List<object>)album["Photolist"]).Cast<Dictionary<string, object>>().ToList();
        }

        internal static string[] Keys(Dictionary<string, object> album)
        {
            return Photos(album).Select(p => (string)p["Key"]).ToArray();
        }

        [Fact]
        public void GetPhotoListsTheAlbumsWithTheirPhotosAndTheTypedGroups()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0001"))
            {
                MakeLibrary(session);
                var albums = Albums(session, "CustomerAlbum,CameraRoll");
                // The first type also gets the typed groups, with key -999.
                Assert.Equal(new[] { "CustomerAlbum Trip 5", "Live  -999", "Gif  -999", "Padder  -999", "PLVideo  -999", "PLPhoto  -999" },
                    albums["CustomerAlbum"].Select(a => a["AlbumType"] + " " + AgentClient.Get(a, "Title") + " " + a["Key"]));
                Assert.Equal(new[] { "7" }, albums["CameraRoll"].Select(a => (string)a["Key"]));
                var groups = albums["CustomerAlbum"].ToDictionary(a => (string)a["AlbumType"]);
                Assert.Equal(new[] { "1" }, Keys(groups["Live"]));
                Assert.Equal(new[] { "4" }, Keys(groups["Gif"]));
                Assert.Equal(new[] { "5" }, Keys(groups["Padder"]));
                Assert.Equal(new[] { "2" }, Keys(groups["PLVideo"]));
                Assert.Equal(new[] { "9", "1", "3", "4", "5" }, Keys(groups["PLPhoto"]));

                var trip = groups["CustomerAlbum"];
                Assert.Equal(new[] { "9", "3" }, Keys(trip));
                Assert.Equal(new object[] { false, 2L, 2L, 0L }, new[] { trip["IsDeviceAlbum"], trip["TotalCount"], trip["PhotoCount"], trip["VideoCount"] });
                var synced = Photos(trip)[0];
                Assert.Equal(new object[] { "Trip", "5", true, "/PhotoData/Sync/100SYNCF/IMG_0009.JPG", "beach.jpg", 99L, "2020-01-06 10:39:50" },
                    new[] { "AlbumTitle", "AlbumKey", "IsSync", "FilePath", "originalfilename", "FileSize", "CreateTime" }.Select(k => synced[k]));

                var roll = albums["CameraRoll"].Single();
                Assert.Equal(new object[] { 6L, 5L, 1L }, new[] { roll["TotalCount"], roll["PhotoCount"], roll["VideoCount"] });
                var video = Photos(roll).Single(p => (bool)p["IsVideo"]);
                // A video's size is read from its file on the device.
                Assert.Equal(new object[] { "2", 7L, "3.5" }, new[] { video["Key"], video["FileSize"], video["ZDURATION"] });
                Assert.True((bool)Photos(roll)[0]["IsEdit"]);
            }
        }

        [Fact]
        public void GetPanoramasListsThePanoramas()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0002"))
            {
                MakeLibrary(session);
                var reply = Call(session, new Dictionary<string, object> { { "Command", "GetPanoramas" } }, "OK").Last();
                var panorama = ((List<object>)reply["Photolist"]).Cast<Dictionary<string, object>>().Single();
                Assert.Equal(new object[] { 3L, "/DCIM/100APPLE/IMG_0003.JPG", 33L }, new[] { panorama["Key"], panorama["FilePath"], panorama["FileSize"] });
            }
        }

        [Fact]
        public void GetThumbnailWritesTheLargestThumbnailToThePc()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0003"))
            {
                MakeLibrary(session);
                MediaDevice.WriteDeviceFile(session, "/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0001.HEIC/5003.JPG", new byte[] { 1, 2 });
                MediaDevice.WriteDeviceFile(session, "/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0001.HEIC/5005.JPG", new byte[] { 3, 4, 5 });
                // The client lists the photos first; the thumbnails are read from the device listed.
                Albums(session, "CameraRoll");
                string pc = ServiceFixture.NewPcFolder();
                var list = new List<object> {
                    new Dictionary<string, object> { { "FilePath", "/DCIM/100APPLE/IMG_0001.HEIC" }, { "Thumbnail", "/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0001.HEIC" }, { "PhotoKey", "1" } },
                    new Dictionary<string, object> { { "FilePath", "/DCIM/100APPLE/IMG_0004.GIF" }, { "Thumbnail", "/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0004.GIF" }, { "PhotoKey", "4" } } };
                var reply = Call(session, new Dictionary<string, object> { { "Command", "GetThumbnail" }, { "PhotoPath", pc }, { "ThumbnailList", list } }, "OK").Last();
                Assert.Equal("GetAlbum", reply["Command"]);
                var thumbnails = (Dictionary<string, object>)reply["ThumbnailList"];
                Assert.Equal(Path.Combine(pc, "IMG_1.HEIC"), thumbnails["/DCIM/100APPLE/IMG_0001.HEIC"]);
                Assert.Equal(new byte[] { 3, 4, 5 }, File.ReadAllBytes(Path.Combine(pc, "IMG_1.HEIC")));
                // A photo without thumbnails gets "".
                Assert.Equal("", thumbnails["/DCIM/100APPLE/IMG_0004.GIF"]);
            }
        }

        [Fact]
        public void AddPhotoImportsPcPicturesIntoAnAlbumAndANewOne()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0004"))
            {
                MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                string sea = Path.Combine(pc, "sea.jpg"), hill = Path.Combine(pc, "hill.png");
                File.WriteAllBytes(sea, Encoding.ASCII.GetBytes("sea picture"));
                File.WriteAllBytes(hill, Encoding.ASCII.GetBytes("hill picture"));
                var paths = new List<object> {
                    new Dictionary<string, object> { { "path", sea }, { "albumName", "Trip" }, { "albumsKey", "5" } },
                    new Dictionary<string, object> { { "path", hill }, { "albumName", "Fresh" }, { "albumsKey", "-1000" } } };
                var replies = Call(session, new Dictionary<string, object> { { "Command", "AddPhoto" }, { "path", paths } }, "ok", "FileError", "SyncCigError");
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(2L, replies.Single(r => "TransferFileCount".Equals(r["state"]))["TransCount"]);
                Assert.Equal(new[] { hill, sea }, replies.Where(r => "FrackCreateCompleted".Equals(r["state"])).Select(r => (string)r["Title"]).OrderBy(t => t));

                var trip = Album(session, "CustomerAlbum", "Trip");
                var added = Photos(trip).Where(p => "sea.jpg".Equals(p["originalfilename"])).Single();
                Assert.True((bool)added["IsSync"]);
                Assert.Equal(new[] { "9", "3", (string)added["Key"] }, Keys(trip).OrderBy(k => k == (string)added["Key"]));
                Assert.Equal("sea picture", File.ReadAllText(MediaDevice.DevicePath(session, (string)added["FilePath"])));
                var fresh = Photos(Album(session, "CustomerAlbum", "Fresh")).Single();
                Assert.Equal("hill picture", File.ReadAllText(MediaDevice.DevicePath(session, (string)fresh["FilePath"])));
                // The plan and the sent files are gone once the device took them.
                Assert.Empty(Directory.GetFiles(MediaDevice.DevicePath(session, "/Photos/Sync"), "*", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// A new device holds an empty photo library that takes photos; an AddPhoto that ended in an error leaves nothing for
        /// the next one to import again.
        /// </summary>
        [Fact]
        public void AddPhotoOnANewDeviceAfterAFailedOne()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0009"))
            {
                string sea = Path.Combine(ServiceFixture.NewPcFolder(), "sea.jpg");
                File.WriteAllBytes(sea, Encoding.ASCII.GetBytes("sea picture"));
                var photo = new Dictionary<string, object> { { "path", sea }, { "albumName", "Trip" }, { "albumsKey", "-1000" } };
                var badKey = new Dictionary<string, object> { { "path", sea }, { "albumName", "Trip" }, { "albumsKey", "x" } };
                Assert.Equal("err", Call(session, new Dictionary<string, object> { { "Command", "AddPhoto" }, { "path", new List<object> { photo, badKey } } }).Last()["Command"]);
                var replies = Call(session, new Dictionary<string, object> { { "Command", "AddPhoto" }, { "path", new List<object> { photo } } }, "ok", "FileError", "SyncCigError");
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(1L, replies.Single(r => "TransferFileCount".Equals(r["state"]))["TransCount"]);
                Assert.Equal("sea.jpg", Photos(Album(session, "CustomerAlbum", "Trip")).Single()["originalfilename"]);
            }
        }

        /// <summary>
        /// A picture whose thumbnails the client made (AllMedia's PhotosAddPaths) goes as an airlock file: the device keeps the
        /// original, and the thumbnails as the photo's.
        /// </summary>
        [Fact]
        public void AddPhotoWithClientThumbnailsSendsAnAirlockFile()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0005"))
            {
                MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                string sea = Path.Combine(pc, "sea.jpg");
                File.WriteAllBytes(sea, Encoding.ASCII.GetBytes("sea picture"));
                File.WriteAllBytes(Path.Combine(pc, "t1.jpg"), new byte[] { 1, 1, 1 });
                File.WriteAllBytes(Path.Combine(pc, "t2.jpg"), new byte[] { 2, 2 });
                PhotoImageSyncPathHelper helper = PhotoImageSyncPathHelper.getInstence();
                List<Dictionary<string, object>> replies;
                try
                {
                    helper.Paths = new List<object> { new Dictionary<string, object> { { "path", sea }, { "path1", Path.Combine(pc, "t1.jpg") },
                        { "path2", Path.Combine(pc, "t2.jpg") }, { "path3", "" }, { "path4", "" }, { "path5", "" } } };
                    var paths = new List<object> { new Dictionary<string, object> { { "path", sea }, { "albumName", "Trip" }, { "albumsKey", "5" } } };
                    // A photo that another program holds open for reading is read all the same.
                    using (new FileStream(sea, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        replies = Call(session, new Dictionary<string, object> { { "Command", "AddPhoto" }, { "path", paths } }, "ok", "FileError", "SyncCigError");
                    }
                }
                finally
                {
                    helper.Paths = null;
                }
                Assert.Equal("ok", replies.Last()["state"]);
                var added = Photos(Album(session, "CustomerAlbum", "Trip")).Single(p => "sea.jpg".Equals(p["originalfilename"]));
                Assert.Equal("sea picture", File.ReadAllText(MediaDevice.DevicePath(session, (string)added["FilePath"])));
                Assert.Equal(11L, added["FileSize"]);
                var list = new List<object> { new Dictionary<string, object> { { "FilePath", added["FilePath"] }, { "Thumbnail", added["ThumbnailImageDirectory"] }, { "PhotoKey", added["Key"] } } };
                var reply = Call(session, new Dictionary<string, object> { { "Command", "GetThumbnail" }, { "PhotoPath", pc }, { "ThumbnailList", list } }, "OK").Last();
                Assert.Equal(new byte[] { 1, 1, 1, 2, 2 }, File.ReadAllBytes((string)((Dictionary<string, object>)reply["ThumbnailList"])[(string)added["FilePath"]]));
            }
        }

        [Fact]
        public void DeletePhotosAlbumDeletesTheSyncedPhotos()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0006"))
            {
                MakeLibrary(session);
                Albums(session, "CustomerAlbum");
                var dbidlist = new Dictionary<string, object> { { "5", new List<object> { "9" } }, { "7", new List<object>() } };
                var replies = Call(session, new Dictionary<string, object> { { "Command", "DeletePhotosAlbum" }, { "DelteType", "Photos" }, { "dbidlist", dbidlist } }, "OK", "Error");
                Assert.Equal(new object[] { "DeletePhotos", "OK" }, new[] { replies.Last()["Command"], replies.Last()["state"] });
                Assert.DoesNotContain(replies, r => "Message".Equals(r["state"]) && ((string)r["msg"]).StartsWith("ImportSync"));

                Assert.DoesNotContain("9", Keys(Albums(session, "CustomerAlbum")["CustomerAlbum"].Single(a => "PLPhoto".Equals(a["AlbumType"]))));
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/PhotoData/Sync/100SYNCF/IMG_0009.JPG")));
                // The device's own photos stay.
                Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Keys(Albums(session, "CameraRoll")["CameraRoll"].Single(a => "CameraRoll".Equals(a["AlbumType"]))));
            }
        }

        /// <summary>
        /// An album key the device doesn't know: an import files the pictures into an album of the given name, made anew; a
        /// delete still removes the photos named with it.
        /// </summary>
        [Fact]
        public void UnknownAlbumKeys()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0007"))
            {
                MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                string sea = Path.Combine(pc, "sea.jpg");
                File.WriteAllBytes(sea, Encoding.ASCII.GetBytes("sea picture"));
                var paths = new List<object> { new Dictionary<string, object> { { "path", sea }, { "albumName", "Elsewhere" }, { "albumsKey", "4242" } } };
                Assert.Equal("ok", Call(session, new Dictionary<string, object> { { "Command", "AddPhoto" }, { "path", paths } }, "ok", "FileError", "SyncCigError").Last()["state"]);
                var elsewhere = Album(session, "CustomerAlbum", "Elsewhere");
                Assert.Equal("sea.jpg", Photos(elsewhere).Single()["originalfilename"]);
                Assert.NotEqual("4242", elsewhere["Key"]);

                var dbidlist = new Dictionary<string, object> { { "4242", new List<object> { "9" } } };
                Assert.Equal("OK", Call(session, new Dictionary<string, object> { { "Command", "DeletePhotosAlbum" }, { "DelteType", "Photos" }, { "dbidlist", dbidlist } }, "OK", "Error").Last()["state"]);
                Assert.Equal(new[] { "3" }, Keys(Album(session, "CustomerAlbum", "Trip")));
            }
        }

        private static List<object> LivePhotoSource()
        {
            return new List<object> { new Dictionary<string, object> { { "Key", "1" }, { "Path", "/DCIM/100APPLE/IMG_0001.HEIC" }, { "IsEdit", true } } };
        }

        private static void MakeRenders(DeviceSession session)
        {
            MediaDevice.WriteDeviceFile(session, "/PhotoData/Mutations/DCIM/100APPLE/IMG_0001/Adjustments/FullSizeRender.jpg", Encoding.ASCII.GetBytes("render"));
            MediaDevice.WriteDeviceFile(session, "/PhotoData/Mutations/DCIM/100APPLE/IMG_0001/Adjustments/FullSizeRender.mov", Encoding.ASCII.GetBytes("render movie"));
        }

        [Fact]
        public void ExportPhotoCopiesThePhotoItsLiveVideoAndTheEditedRenders()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0008"))
            {
                MakeLibrary(session);
                MakeRenders(session);
                string pc = ServiceFixture.NewPcFolder();
                var request = new Dictionary<string, object> { { "Command", "ExportPhoto" }, { "source", LivePhotoSource() }, { "destination", pc } };
                var replies = Call(session, request, "ok", "off");
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Contains(replies, r => "FileCopy".Equals(r["state"]));
                Assert.Equal("IMG_0001.HEIC", File.ReadAllText(Path.Combine(pc, "IMG_1.HEIC")));
                Assert.Equal("live", File.ReadAllText(Path.Combine(pc, "IMG_1.MOV")));
                Assert.Equal("render", File.ReadAllText(Path.Combine(pc, "IMG_1E.JPG")));
                Assert.Equal("render movie", File.ReadAllText(Path.Combine(pc, "IMG_1E.MOV")));

                // Exported again: the photo is not written over.
                Assert.Equal("ok", Call(session, new Dictionary<string, object> { { "Command", "ExportPhoto" }, { "source", LivePhotoSource() }, { "destination", pc } }, "ok", "off").Last()["state"]);
                Assert.Equal("IMG_0001.HEIC", File.ReadAllText(Path.Combine(pc, "IMG_1(0).HEIC")));
            }
        }

        [Fact]
        public void ExportPhotoEncryptsWhenAskedAndTurnedOnButNotAHeicToConvert()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0009"))
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                DMEncryDataInitializer keys = DMEncryDataInitializer.getInstence();
                try
                {
                    keys.PubString = MediaLibraryTests.PublicKeyPem(rsa.ExportParameters(false));
                    keys.isEncrypt = true;
                    keys.stateL = 1 << 0;
                    var source = new List<object> { new Dictionary<string, object> { { "Key", "3" }, { "Path", "/DCIM/100APPLE/IMG_0003.JPG" }, { "IsEdit", false } } };
                    var request = new Dictionary<string, object> { { "Command", "ExportPhoto" }, { "source", source }, { "destination", pc }, { "isTempEncrypt", true } };
                    Assert.Equal("ok", Call(session, request, "ok", "off").Last()["state"]);
                    Assert.True(File.Exists(Path.Combine(pc, "IMG_3.JPG.velralix")));
                    Assert.False(File.Exists(Path.Combine(pc, "IMG_3.JPG")));
                    // The encrypted copy counts as exported: the next one takes a new name.
                    request["source"] = source;
                    Assert.Equal("ok", Call(session, request, "ok", "off").Last()["state"]);
                    Assert.True(File.Exists(Path.Combine(pc, "IMG_3(0).JPG.velralix")));

                    // A HEIC due for conversion is copied plain; its Live Photo video is still encrypted.
                    var heic = new Dictionary<string, object> { { "Command", "ExportPhoto" }, { "source", new List<object> { new Dictionary<string, object> {
                        { "Key", "1" }, { "Path", "/DCIM/100APPLE/IMG_0001.HEIC" }, { "IsEdit", false } } } }, { "destination", pc }, { "isTempEncrypt", true }, { "isHeicConvert", true } };
                    Assert.Equal("ok", Call(session, heic, "ok", "off").Last()["state"]);
                    Assert.Equal("IMG_0001.HEIC", File.ReadAllText(Path.Combine(pc, "IMG_1.HEIC")));
                    Assert.True(File.Exists(Path.Combine(pc, "IMG_1.MOV.velralix")));
                }
                finally
                {
                    keys.isEncrypt = false;
                    keys.PubString = null;
                    keys.stateL = 0;
                }
            }
        }

        [Fact]
        public void ExportPhoto1TakesTheEditedRenderInsteadOfTheOriginal()
        {
            using (var session = new DeviceSession(_service, "00008030-PHOTOSVC0010"))
            {
                MakeLibrary(session);
                MakeRenders(session);
                string pc = ServiceFixture.NewPcFolder();
                var source = new Dictionary<string, object> { { "1", "/DCIM/100APPLE/IMG_0001.HEIC" }, { "4", "/DCIM/100APPLE/IMG_0004.GIF" } };
                var replies = Call(session, new Dictionary<string, object> { { "Command", "ExportPhoto1" }, { "source", source }, { "destination", pc } }, "ok", "off");
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(new[] { "IMG_1.JPG", "IMG_4.GIF" }, Directory.GetFiles(pc).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("render", File.ReadAllText(Path.Combine(pc, "IMG_1.JPG")));
                Assert.Equal("IMG_0004.GIF", File.ReadAllText(Path.Combine(pc, "IMG_4.GIF")));
            }
        }
    }
}
