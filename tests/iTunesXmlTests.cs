using System;
using System.IO;
using System.Linq;
using ObmeNia.Entity;
using ObmeNia.XmlAnalyze;
using Xunit;

namespace MacIosService.Tests
{
    public class iTunesXmlTests
    {
        private const string LibraryXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE plist PUBLIC ""-//Apple Computer//DTD PLIST 1.0//EN"" ""http://www.apple.com/DTDs/PropertyList-1.0.dtd"">
<plist version=""1.0"">
<dict>
	<key>Major Version</key><integer>1</integer>
	<key>Music Folder</key><string>file://localhost/C:/Users/me/Music/iTunes/iTunes%20Media/</string>
	<key>Tracks</key>
	<dict>
		<key>101</key>
		<dict>
			<key>Track ID</key><integer>101</integer>
			<key>Name</key><string>Morning</string>
			<key>Artist</key><string>Ann</string>
			<key>Album</key><string>Days</string>
			<key>Genre</key><string>Pop</string>
			<key>Kind</key><string>MPEG audio file</string>
			<key>Size</key><integer>4012345</integer>
			<key>Total Time</key><integer>215000</integer>
			<key>Date Added</key><date>2014-05-06T07:08:09Z</date>
			<key>Bit Rate</key><integer>128</integer>
			<key>Sample Rate</key><integer>44100</integer>
			<key>Persistent ID</key><string>0A1B2C3D4E5F6071</string>
			<key>Track Type</key><string>File</string>
			<key>Location</key><string>file://localhost/C:/Users/me/Music/morning.mp3</string>
			<key>File Folder Count</key><integer>4</integer>
			<key>Library Folder Count</key><integer>1</integer>
		</dict>
		<key>102</key>
		<dict>
			<key>Track ID</key><integer>102</integer>
			<key>Name</key><string>Night</string>
			<key>Size</key><integer>3221225472</integer>
			<key>Disabled</key><true/>
		</dict>
	</dict>
	<key>Playlists</key>
	<array>
		<dict>
			<key>Name</key><string>Library</string>
			<key>Master</key><true/>
			<key>Playlist ID</key><integer>200</integer>
			<key>Playlist Persistent ID</key><string>99AA88BB77CC66DD</string>
			<key>Visible</key><false/>
			<key>All Items</key><true/>
			<key>Playlist Items</key>
			<array>
				<dict><key>Track ID</key><integer>101</integer></dict>
				<dict><key>Track ID</key><integer>102</integer></dict>
			</array>
		</dict>
		<dict>
			<key>Name</key><string>Recent</string>
			<key>Playlist ID</key><integer>201</integer>
			<key>Distinguished Kind</key><integer>4</integer>
			<key>Smart Info</key>
			<data>
			AQEAAwAAAAIAAAAZ
			</data>
			<key>Playlist Items</key>
			<array>
				<dict><key>Track ID</key><integer>102</integer></dict>
			</array>
		</dict>
	</array>
</dict>
</plist>";

        [Fact]
        public void ReadsTracksAndPlaylistsOfTheLibraryXml()
        {
            string path = Path.Combine(Path.GetTempPath(), "iTunes Music Library " + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, LibraryXml);
            try
            {
                var tracks = new iTunesMusicXmlRead(path).AnalyzeData();

                Assert.Equal(new[] { 101, 102 }, tracks.Select(t => t.Trackid));
                Track morning = tracks[0];
                Assert.Equal("Morning", morning.Name);
                Assert.Equal("Ann", morning.Artist);
                Assert.Equal("Days", morning.Album);
                Assert.Equal("Pop", morning.Genre);
                Assert.Equal("MPEG audio file", morning.Kind);
                Assert.Equal(4012345, morning.Size);
                Assert.Equal(215000, morning.Totaltime);
                Assert.Equal("2014-05-06T07:08:09Z", morning.Dateadded);
                Assert.Equal(128, morning.Bitrate);
                Assert.Equal(44100, morning.Samplerate);
                Assert.Equal("0A1B2C3D4E5F6071", morning.Persistentid);
                Assert.Equal("File", morning.Tracktype);
                Assert.Equal("file://localhost/C:/Users/me/Music/morning.mp3", morning.Location);
                Assert.Equal(4, morning.Filefoldercount);
                Assert.Equal(1, morning.Libraryfoldercount);
                Assert.Equal("Night", tracks[1].Name);
                // Over 2 GB: kept as the 32-bit size the library uses.
                Assert.Equal(3221225472u, (uint)tracks[1].Size);

                Playlist library = morning.Playlistlist[0];
                Assert.Equal("Library", library.Name);
                Assert.True(library.Master);
                Assert.Equal(200, library.Playlistid);
                Assert.Equal("99AA88BB77CC66DD", library.Playlistpersistentid);
                Assert.False(library.Visible);
                Assert.True(library.Allitems);
                Assert.Equal(new[] { 101, 102 }, library.Items);
                Playlist recent = morning.Playlistlist[1];
                Assert.Equal("Recent", recent.Name);
                Assert.False(recent.Master);
                Assert.Equal(4, recent.Distinguishedkind);
                Assert.Equal(new byte[] { 1, 1, 0, 3, 0, 0, 0, 2, 0, 0, 0, 0x19 }, recent.Smartinfo);
                Assert.Equal(new[] { 102 }, recent.Items);
                Assert.Equal(2, tracks[1].Playlistlist.Count);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
