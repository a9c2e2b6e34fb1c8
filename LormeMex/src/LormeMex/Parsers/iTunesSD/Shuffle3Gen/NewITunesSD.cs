/*
 * Builds and writes the Shuffle3Gen playlist database for an iPod. The constructor picks which
 * playlists go in and in what order: the master list first, then normal playlists, then podcasts,
 * then audiobooks. On a Gen4 shuffle the podcasts become one playlist per podcast group. Generate
 * then writes a header, the track section (TrackListEntry) and the playlist section
 * (PlayListListEntry) back to back. writeSD computes the header's section offsets before anything
 * is written.
 */
using System;
using System.IO;
using System.Linq;
using LormeMex.Databinding;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD.Shuffle3Gen
{
    internal class NewITunesSD
    {
        private IPod _iPod;
        /// <summary>
        /// Counts the normal playlists added to _pll (neither master, podcast nor audiobook), not
        /// tracks. The value goes into the header.
        /// </summary>
        private int _normaltrackcnt;
        private int _offsetHphs;
        private int _offsetHths;
        /// <summary>
        /// Ordered playlists to write. Their order here is their order in the playlist section,
        /// which PlayListListEntry's index fields depend on.
        /// </summary>
        private DataBoundList<Playlist> _pll = new DataBoundList<Playlist>();

        public NewITunesSD(IPod iPod)
        {
            _pll = new DataBoundList<Playlist>();
            _iPod = iPod;
            if (_iPod.Playlists == null)
            {
                return;
            }
            foreach (Playlist masterPlaylist in _iPod.Playlists)
            {
                // The master list is added only if it has at least one track that is not an
                // audiobook, podcast or video podcast.
                if (masterPlaylist.IsMaster && (masterPlaylist.Tracks != null))
                {
                    int musicCount =
                        masterPlaylist.Tracks.Count(
                            t =>
                            ((t.MediaType != MediaType.Audiobook) && (t.MediaType != MediaType.Podcast)) &&
                            (t.MediaType != MediaType.VideoPodcast));
                    if (musicCount > 0)
                    {
                        _pll.Add(masterPlaylist);
                    }
                }
            }
            foreach (Playlist normalPlaylist in _iPod.Playlists)
            {
                if (((!normalPlaylist.IsMaster && !normalPlaylist.IsPodcastPlaylist) && !normalPlaylist.IsAudiobookPlaylist) &&
                    (normalPlaylist.Tracks != null))
                {
                    int musicCount =
                        normalPlaylist.Tracks.Count(
                            t =>
                            ((t.MediaType != MediaType.Audiobook) && (t.MediaType != MediaType.Podcast)) &&
                            (t.MediaType != MediaType.VideoPodcast));
                    if (musicCount > 0)
                    {
                        _pll.Add(normalPlaylist);
                        _normaltrackcnt++;
                    }
                }
            }
            // Only the first podcast playlist with a track list is handled, because every path
            // through this branch ends in break.
            foreach (Playlist podcastPlaylist in _iPod.Playlists)
            {
                if (podcastPlaylist.IsPodcastPlaylist && (podcastPlaylist.Tracks != null))
                {
                    // On a Gen4 shuffle the plain podcast playlist is not added. Instead, each
                    // podcast group in the V2 playlist list becomes its own playlist, with the
                    // group's DB id and the podcast flag set.
                    if (_iPod.DeviceInfo.Family == IPodFamily.iPod_Shuffle_Gen4)
                    {
                        PlaylistList playlistListV2 = _iPod.ITunesDB.DatabaseRoot.GetPlaylistListV2();
                        if (playlistListV2 == null)
                        {
                            // Without a V2 playlist list, no podcast playlist is added at all.
                            break;
                        }
                        foreach (Playlist playlistV2 in playlistListV2)
                        {
                            if (playlistV2.IsPodcastPlaylist)
                            {
                                foreach (PlaylistItem groupItem in playlistV2.Items())
                                {
                                    if (groupItem.IsPodcastGroup)
                                    {
                                        var groupPlaylist = new Playlist(_iPod)
                                                            {
                                                                Id = groupItem.GroupDBId,
                                                                IsPodcastPlaylist = true
                                                            };
                                        // Rescans all items for each group and gathers those whose
                                        // PodcastGroupParentId equals the group's GroupId,
                                        // resolving each to its track first. Groups that end up
                                        // with no episodes are dropped.
                                        foreach (PlaylistItem episodeItem in playlistV2.Items())
                                        {
                                            if (episodeItem.PodcastGroupParentId == groupItem.GroupId)
                                            {
                                                episodeItem.ResolveTrack(_iPod);
                                                groupPlaylist.AddTrack(episodeItem.Track);
                                            }
                                        }
                                        if (groupPlaylist.TrackCount > 0)
                                        {
                                            _pll.Add(groupPlaylist);
                                        }
                                    }
                                }
                                // Only the first podcast playlist in the V2 list is expanded.
                                break;
                            }
                        }
                        break;
                    }
                    // The playlist is added only when it holds at least one podcast or video
                    // podcast track.
                    int podcastCount =
                       podcastPlaylist.Tracks.Count(
                            t =>
                            ((t.MediaType == MediaType.Podcast) ||
                             (t.MediaType == MediaType.VideoPodcast)));
                    if (podcastCount <= 0)
                    {
                        break;
                    }
                    _pll.Add(podcastPlaylist);
                    break;
                }
            }
            // Unlike podcasts, every audiobook playlist with at least one audiobook track is
            // added, not just the first.
            foreach (Playlist audiobookPlaylist in _iPod.Playlists)
            {
                if (audiobookPlaylist.IsAudiobookPlaylist && (audiobookPlaylist.Tracks != null))
                {
                    int audiobookCount =
                         audiobookPlaylist.Tracks.Count(
                            t => (t.MediaType == MediaType.Audiobook));
                    if (audiobookCount > 0)
                    {
                        _pll.Add(audiobookPlaylist);
                    }
                }
            }
        }

        /// <summary>
        /// Copies an existing database to the same path plus ".imbackup", replacing nothing if no
        /// file exists yet.
        /// </summary>
        public void Backup()
        {
            string path = _iPod.FileSystem.ITunesSDPath;
            if (_iPod.FileSystem.FileExists(path))
            {
                _iPod.FileSystem.CopyFile(path, path + ".imbackup");
            }
        }

        /// <summary>
        /// Writes the whole database through one BinaryWriter on the device file at ITunesSDPath,
        /// then flushes and closes it.
        /// </summary>
        public void Generate()
        {
            var writer = new BinaryWriter(new IPhoneConnector.IPhoneFile((IPhoneConnector.IPhone)_iPod.FileSystem.GetProvider(), _iPod.FileSystem.ITunesSDPath, IPhoneConnector.OpenMode.WriteNew));
            writeSD(writer);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Writes exactly 0x40 bytes: 4 magic bytes, fourteen ints, two bytes and a short. This
        /// matches the 0x40 start offset that writeSD gives the track section. The track count
        /// comes from the iPod's full track list, and the playlist count from _pll.
        /// </summary>
        private void writeBdhs(BinaryWriter writer)
        {
            writer.Write("bdhs".ToCharArray());
            writer.Write(0x2000003);
            writer.Write(0x40);
            writer.Write(_iPod.Tracks.Count);
            writer.Write(_pll.Count);
            writer.Write(0);
            writer.Write(0);
            writer.Write((byte) 0);
            writer.Write((byte) 0);
            writer.Write((short) 0);
            writer.Write(_normaltrackcnt);
            writer.Write(_offsetHths);
            writer.Write(_offsetHphs);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        }

        /// <summary>
        /// The header holds both section offsets, so the track section's size is computed before
        /// the header is written. For example, 3 tracks give TotalSize 20 + 12 + 3*0x174 = 1148, so
        /// _offsetHphs = 64 + 1148 = 1212.
        /// </summary>
        private void writeSD(BinaryWriter writer)
        {
            _offsetHths = 0x40;
            var listEntry = new TrackListEntry(_iPod.Tracks);
            _offsetHphs = _offsetHths + listEntry.TotalSize;
            writeBdhs(writer);
            listEntry.Write(writer);
            new PlayListListEntry(_iPod.Tracks, _pll).Write(writer);
        }
    }
}
