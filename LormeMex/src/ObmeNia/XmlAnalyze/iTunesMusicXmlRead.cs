/*
 * Reads a plist-style iTunes library XML file into Track objects. AnalyzeData loads the document
 * and turns each dict nested three levels below the root into an element whose children are named
 * after its keys, with spaces removed. It then copies the recognised keys onto a Track. For each
 * track it also walks the dicts in the top-level array and parses every one into a Playlist,
 * decoding SmartInfo and SmartCriteria with Base64Decode and adding each TrackID as an item. That
 * playlist list is attached to the track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using ObmeNia.Entity;
using ObmeNia.Util;

namespace ObmeNia.XmlAnalyze
{
    public class iTunesMusicXmlRead
    {
        /// <summary>
        /// Path of the library XML file; it is only checked and read when AnalyzeData runs.
        /// </summary>
        private string _xmlpath = "";

        public iTunesMusicXmlRead(string xmlpath)
        {
            this._xmlpath = xmlpath;
        }

        public List<Track> AnalyzeData()
        {
            List<Track> result = new List<Track>();
            if (!File.Exists(_xmlpath))
                throw new FileNotFoundException("Cannot find the iTunes library.", _xmlpath);
            // The whole file is loaded into memory and kept for the per-track playlist pass below.
            XDocument doc = XDocument.Load(this._xmlpath);

            //获取Track
            var tracks = from track in doc.Root.Elements("dict").Elements("dict").Elements("dict")
                         select new XElement("track", from key in track.Descendants("key")
                                                      select new XElement(key.Value.Replace(" ", ""), (string)(XElement)key.NextNode)
                         );
            // The tracks query is lazy and only runs in the foreach. Each third-level dict becomes
            // a <track> whose children are named by its keys without spaces, so <key>Track
            // ID</key><integer>42</integer> becomes <TrackID>42</TrackID>. A <true/> value becomes
            // an empty element.
            Track eTrack = null;
            foreach (XElement track in tracks)
            {
                eTrack = new Track();
                // A missing key leaves the Track's default value. A present numeric key goes
                // through Convert, which throws FormatException on non-numeric text.
                if (track.Elements("TrackID").Count() > 0)
                {
                    eTrack.Trackid = Convert.ToInt32(track.Element("TrackID").Value);
                }
                if (track.Elements("Name").Count() > 0)
                {
                    eTrack.Name = track.Element("Name").Value;
                }
                if (track.Elements("Artist").Count() > 0)
                {
                    eTrack.Artist = track.Element("Artist").Value;
                }
                if (track.Elements("Album").Count() > 0)
                {
                    eTrack.Album = track.Element("Album").Value;
                }
                if (track.Elements("Genre").Count() > 0)
                {
                    eTrack.Genre = track.Element("Genre").Value;
                }
                if (track.Elements("Kind").Count() > 0)
                {
                    eTrack.Kind = track.Element("Kind").Value;
                }
                if (track.Elements("Size").Count() > 0)
                {
                    // Size is parsed as a 64-bit value and then cast to int, so in an unchecked
                    // context a value above int.MaxValue wraps.
                    eTrack.Size = (int)Convert.ToInt64(track.Element("Size").Value);
                }
                if (track.Elements("TotalTime").Count() > 0)
                {
                    eTrack.Totaltime = Convert.ToInt32(track.Element("TotalTime").Value);
                }
                if (track.Elements("DateModified").Count() > 0)
                {
                    // Dates are stored as the raw text from the file.
                    eTrack.Datemodified = track.Element("DateModified").Value;
                }
                if (track.Elements("DateAdded").Count() > 0)
                {
                    eTrack.Dateadded = track.Element("DateAdded").Value;
                }
                if (track.Elements("BitRate").Count() > 0)
                {
                    eTrack.Bitrate = Convert.ToInt32(track.Element("BitRate").Value);
                }
                if (track.Elements("SampleRate").Count() > 0)
                {
                    eTrack.Samplerate = Convert.ToInt32(track.Element("SampleRate").Value);
                }
                if (track.Elements("PersistentID").Count() > 0)
                {
                    eTrack.Persistentid = track.Element("PersistentID").Value;
                }
                if (track.Elements("TrackType").Count() > 0)
                {
                    eTrack.Tracktype = track.Element("TrackType").Value;
                }
                if (track.Elements("Location").Count() > 0)
                {
                    eTrack.Location = track.Element("Location").Value;
                }
                if (track.Elements("FileFolderCount").Count() > 0)
                {
                    eTrack.Filefoldercount = Convert.ToInt32(track.Element("FileFolderCount").Value);
                }
                if (track.Elements("LibraryFolderCount").Count() > 0)
                {
                    eTrack.Libraryfoldercount = Convert.ToInt32(track.Element("LibraryFolderCount").Value);
                }
                //获取播放列表
                var playlists = from plc in doc.Root.Elements("dict").Elements("array").Elements("dict")
                                select plc;

                // The playlists are rebuilt from the document for every track. Each track
                // therefore gets its own Playlist objects, and the work grows as tracks times
                // playlists.
                List<Playlist> playlist = new List<Playlist>();
                Playlist eplaylist = null;
                foreach (XElement plc in playlists)
                {
                    // Serialising and reparsing the dict limits the Descendants call below to this
                    // one playlist.
                    string plts = plc.ToString();

                    if (!string.IsNullOrEmpty(plts))
                    {
                        // Each key becomes a separate <playlist> element with one child. An empty
                        // value such as <true/> is replaced by its element name, so "true" is what
                        // reaches bool.Parse.
                        var subplist = from plt in XDocument.Parse(plts).Root.Descendants("key")
                                       select new { key = plt, nnode = (XElement)plt.NextNode } into a
                                       select new XElement("playlist", new XElement(((string)a.key).Replace(" ", ""), string.IsNullOrEmpty((string)a.nnode) ? a.nnode.Name.ToString() : (string)a.nnode));
                        eplaylist = new Playlist();
                        // Each pl holds a single child, so at most one branch of the else-if chain
                        // applies per key. A later key with the same name overwrites an earlier
                        // one.
                        foreach (XElement pl in subplist)
                        {
                            if (pl.Elements("Name").Count() > 0)
                            {
                                eplaylist.Name = pl.Element("Name").Value;
                            }
                            else if (pl.Elements("Master").Count() > 0)
                            {
                                eplaylist.Master = bool.Parse(pl.Element("Master").Value);
                            }
                            else if (pl.Elements("PlaylistID").Count() > 0)
                            {
                                eplaylist.Playlistid = int.Parse(pl.Element("PlaylistID").Value);
                            }
                            else if (pl.Elements("DistinguishedKind").Count() > 0)
                            {
                                eplaylist.Distinguishedkind = int.Parse(pl.Element("DistinguishedKind").Value);
                            }
                            else if (pl.Elements("Music").Count() > 0)
                            {
                                eplaylist.Music = pl.Element("Music").Value;
                            }
                            else if (pl.Elements("PlaylistPersistentID").Count() > 0)
                            {
                                eplaylist.Playlistpersistentid = pl.Element("PlaylistPersistentID").Value;
                            }
                            else if (pl.Elements("TVShows").Count() > 0)
                            {
                                eplaylist.Tvshows = bool.Parse(pl.Element("TVShows").Value);
                            }
                            else if (pl.Elements("Visible").Count() > 0)
                            {
                                eplaylist.Visible = bool.Parse(pl.Element("Visible").Value);
                            }
                            else if (pl.Elements("AllItems").Count() > 0)
                            {
                                eplaylist.Allitems = bool.Parse(pl.Element("AllItems").Value);
                            }
                            if (pl.Elements("SmartInfo").Count() > 0)
                            {
                                // These values are Base64 split over several lines. The decoder
                                // strips whitespace as well, so removing newlines and tabs here
                                // does not change the result.
                                byte[] smartinfo = Base64Decode.decode(pl.Element("SmartInfo").Value.Replace("\n", "").Replace("\t", ""));
                                eplaylist.Smartinfo = smartinfo;
                            }
                            if (pl.Elements("SmartCriteria").Count() > 0)
                            {
                                byte[] smartcriteria = Base64Decode.decode(pl.Element("SmartCriteria").Value.Replace("\n", "").Replace("\t", ""));
                                eplaylist.Smartcriteria = smartcriteria;
                            }
                            if (pl.Elements("TrackID").Count() > 0)
                            {
                                // Each Track ID key anywhere in the playlist dict adds that id, in
                                // document order.
                                eplaylist.AddItem(Convert.ToInt32(pl.Element("TrackID").Value));
                            }
                        }
                        // The playlist is added even if none of the recognised keys were present.
                        playlist.Add(eplaylist);
                    }
                }
                eTrack.Playlistlist = playlist;
                result.Add(eTrack);
            }
            // Tracks are returned in document order, and a document with no third-level dicts
            // gives an empty list.
            return result;
        }


    }
}
