using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using iTunesLib;
using ObmeNia.iTunesLibCom;
using ObmeNia.iTunesLibCom.Model;
using ObmeNia.LibraryWriteData;
using ObmeNia.Model.TableDicrible;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Imports through the iTunes COM API, here the iTunesLib stand-in whose library lives in
    /// memory for the whole test run; each test uses files of its own.
    /// </summary>
    public class iTunesImportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "itunes-" + Guid.NewGuid().ToString("N"));

        public iTunesImportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string MakeFile(string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// With a connection held and no iTunes process, each import restarts iTunes, scanning
        /// every process by name, which fails when one of them ends meanwhile. Dropping the
        /// connection first makes the import connect afresh instead.
        /// </summary>
        private static iTunesAppClass Connection()
        {
            iTunesAppClass app = iTunesAppClass.getInstence();
            app.ReleaseCom();
            return app;
        }

        private static IITFileOrCDTrack LibraryTrack(string path)
        {
            return new iTunesApp().LibraryPlaylist.Tracks.Cast<IITFileOrCDTrack>().Single(t => t.Location == path);
        }

        [Fact]
        public void ImportsDeviceFilesAndTheirPlaylistIntoITunes()
        {
            string song = MakeFile("song.mp3", "first song bytes");
            string tune = MakeFile("tune.mp3", "second song bytes");
            var files = new List<UnitFileEntity>
            {
                new UnitFileEntity { FileaPth = song, Md5Code = Md5(song), PlayedCount = 4, Rating = 60, PlayedDate = new DateTime(2015, 3, 4, 5, 6, 7), DiscribleFile = new ImportFileDiscrible { TrackID = 11 } },
                new UnitFileEntity { FileaPth = tune, Md5Code = Md5(tune), PlayedCount = 1, Rating = 20, DiscribleFile = new ImportFileDiscrible { TrackID = 12 } }
            };
            iTunesAppClass app = Connection();
            int successCount = 0;
            List<UnitFileEntity> success;

            app.ImportFilesToLibrary(files, true, ref successCount, out success, DateTime.Now);

            Assert.Equal(2, successCount);
            Assert.Equal(files, success);
            Assert.Equal(song, files[0].DiscribleFile.MatchediTunesTrackPath);
            Assert.Equal(tune, files[1].DiscribleFile.MatchediTunesTrackPath);
            IITFileOrCDTrack first = LibraryTrack(song);
            Assert.Equal(4, first.PlayedCount);
            Assert.Equal(60, first.Rating);
            Assert.Equal(new DateTime(2015, 3, 4, 5, 6, 7), first.PlayedDate);

            var playlists = new List<PlaylistDiscrible>
            {
                new PlaylistDiscrible { PlaylistName = "Road " + Guid.NewGuid().ToString("N"), Items = new List<int> { 12, 11 } }
            };
            var events = new List<string>();
            app.ProssgerMessagePlaylistEvent += (message, total, current) => events.Add(message);
            int playlistCount = 0;
            app.ReleaseCom();

            Assert.True(app.ImportPlaylistToLibaray(playlists, files.Select(f => f.DiscribleFile).ToList(), ref playlistCount));

            Assert.Equal(1, playlists[0].IsSuccess);
            Assert.Equal(1, playlistCount);
            Assert.Equal(new[] { playlists[0].PlaylistName }, events);
            IITPlaylist road = new iTunesApp().LibrarySource.Playlists.Cast<IITPlaylist>().Single(p => p.Name == playlists[0].PlaylistName);
            Assert.Equal(new[] { song, tune }, road.Tracks.Cast<IITFileOrCDTrack>().Select(t => t.Location));
        }

        [Fact]
        public void MatchesAddedTracksByTagsWhenTheHashDiffers()
        {
            string live = MakeFile("live.mp3", "live take");
            var file = new UnitFileEntity { FileaPth = live, Md5Code = "not the hash", TrackName = "live", TrackArtist = "", TrackAlbum = null, PlayedCount = 9, DiscribleFile = new ImportFileDiscrible() };
            int successCount = 5;
            List<UnitFileEntity> success;

            Connection().ImportFilesToLibrary(new List<UnitFileEntity> { file }, true, ref successCount, out success, DateTime.Now);

            Assert.Equal(6, successCount);
            Assert.Equal(live, file.DiscribleFile.MatchediTunesTrackPath);
            Assert.Equal(9, LibraryTrack(live).PlayedCount);
        }

        [Fact]
        public void AddsSearchesAndFillsPlaylistsThroughTrackAndPlaylistCom()
        {
            Environment.SetEnvironmentVariable("ITUNESLIB_FOLDER", Path.Combine(dir, "iTunes"));
            Directory.CreateDirectory(Path.Combine(dir, "iTunes"));
            string artist = "Artist " + Guid.NewGuid().ToString("N");
            string song = MakeFile("morning.mp3", "morning");
            string other = MakeFile("evening.mp3", "evening");
            var tracks = new TrackCOM();

            Assert.Equal(Path.Combine(dir, "iTunes", "iTunes Media", "Music"), tracks.SaveMediaPath);
            Assert.True(Directory.Exists(tracks.SaveMediaPath));
            Assert.True(tracks.AddFileToiTunesLib(song, "Days", artist, 3));
            Assert.False(tracks.AddFileToiTunesLib(song, "Days", artist, 3));
            iTunesTrack found = Assert.Single(tracks.SearchTrackInfo(artist, SearechEnum.SearchFieldArtists));
            Assert.Equal("morning", found.Name);
            Assert.Equal("Days", found.Album);
            Assert.Equal(3, LibraryTrack(song).PlayedCount);
            Assert.Empty(tracks.SearchTrackInfo("no such " + artist, SearechEnum.SearchFieldAll));

            var playlists = new PlaylistCOM();
            string name = "Trip " + artist;
            PlaylistModel created = playlists.CreatePlayList(name);
            Assert.True(playlists.CheckPlayListIsExist(name));
            Assert.True(playlists.AddTrackToPlaylist(other, created));
            Assert.True(playlists.AddTrackToPlaylist(song, created));
            PlaylistModel again = playlists.FindPlaylist(name);
            Assert.Equal(created.PlaylistID, again.PlaylistID);
            Assert.Equal(created.Index, again.Index);
            IITPlaylist trip = new iTunesApp().LibrarySource.Playlists.Cast<IITPlaylist>().Single(p => p.Name == name);
            Assert.Equal(new[] { other, song }, trip.Tracks.Cast<IITFileOrCDTrack>().Select(t => t.Location));
        }

        [Fact]
        public void ParseLibraryWriteDataAddsTheFilesToITunes()
        {
            string song = MakeFile("noon.mp3", "noon");
            new ObmeNia.LibraryAnalyze.ParseLibrary().WriteData(new List<string> { song });
            Assert.Equal("noon", LibraryTrack(song).Name);
        }

        private static string Md5(string path)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("X2")));
        }
    }
}
