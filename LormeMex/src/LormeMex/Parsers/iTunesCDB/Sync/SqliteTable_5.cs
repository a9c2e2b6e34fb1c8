/*
 * Mirrors the lookup tables of an iPod's sqlite music library in memory and assigns database ids
 * to new or changed tracks before they are written back. A caller sets TargetDB and calls
 * OpenDataBase. It then calls GetInfoFromDirtyTracks, which loads artists, album artists, albums,
 * location kinds and the highest artwork cache id through ReadSqliteTables and fills gaps from the
 * device's own track list. It then gives each track in DirtyTracks its artist, album artist, album
 * and artwork cache ids. The get-or-create helpers share the entry lists and the next-id counters,
 * so ids handed out in one session do not collide with rows read from the file.
 * GenerateDeleteTracksInfo reads back the stored ids of deleted tracks, and ReleaseSqliteData
 * empties the collections afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using Mono.Data.Sqlite;
using BriviTec.SysLog;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesCDB.Sync{
	/// <summary>
	/// State is per instance: the album and artist lists stay null until ReadSqliteTables runs, and
	/// most queries need _libraryConnection to have been opened by OpenDataBase first.
	/// </summary>
	class SqliteTable_5{

		#region: Private Members
		protected IPod _iPod;
		protected SqliteConnection _libraryConnection;
        protected string targetWalDB;
        protected string targetShmDB;

		/// <summary>
		/// Holds the highest artwork cache id already in use, not the next free one: every
		/// assignment adds one before use. Zero is treated by CheckSongBaseInfo as "nothing read
		/// yet".
		/// </summary>
		private long _nextArtworkCacheId = 0;

		/// <summary>
		/// Next free id for each lookup table; ReadSqliteTables sets each to the last pid read plus
		/// one, and the Get*Id helpers hand out the value and then increment it.
		/// </summary>
		protected long _nextAlbumId = 1;
		protected long _nextArtistId = 1;
		protected long _nextAlbumArtistId = 1;
        protected long _nextBaseLocationId = 1;
		protected long _nextKindId = 1;
        /// <summary>
        /// Value of db_info.db_pid from the last ReadDataBasePID call, exposed read-only through
        /// DbPid.
        /// </summary>
        private long _dbPid = 0;

        /// <summary>
        /// Tracks that GetInfoFromDirtyTracks gives ids to; callers fill it through DirtyTracks.
        /// </summary>
        private List<Track> _dirtyTracks = new List<Track>();

		private List<Track> _deletedTracks = new List<Track>();
		private List<AlbumEntry> _albums;
		private List<Entry> _artists;
		private List<Entry> _albumArtists;
		/// <summary>
		/// Maps a location kind string to its location_kind_id; ReadSqliteTables adds to it and
		/// ReleaseSqliteData clears it.
		/// </summary>
		protected Dictionary<string, long> _locationKinds = new Dictionary<string, long>();
		#endregion

        public SqliteTable_5(IPod iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// Takes the major version as the text before the first dot, so "8.1" gives 8 and true,
        /// while "7.1.2" gives false; a null or non-numeric version falls to 0 and also gives
        /// false.
        /// </summary>
        private bool CheckIosIsHighVersion()
        {
            string version = _iPod.DeviceInfo.Version;
            int mainVersion = 0;

            try
            {
                string[] strVersion = version.Split('.');
                mainVersion = Convert.ToInt32(strVersion[0].ToString());
            }
            catch
            {
                mainVersion = 0;
            }

            if (mainVersion >7)
            {
                return true;
            }
            return false;

        }

        #region: CheckSqliteInfo
        /// <summary>
        /// check if artistId or albumArtistId or albumId or artworkCacheId is null. if null. set this ids.
        /// </summary>
        private void CheckSongBaseInfo()
        {
            // Falls back to the device's track list when reading the sqlite tables left a lookup
            // list empty, and seeds the counters from the ids the tracks already carry.
            if (_iPod != null && _iPod.Tracks != null)
            {
                // Only non-dirty tracks are used, since their pid fields already hold ids from the
                // database; dirty tracks get ids later.
                List<Track> tracks = _iPod.Tracks.FindAll(delegate(Track t) { return t.IsDirty == false; });
                if (tracks != null)
                {
                    #region: check artist

                    // Rebuilt only when nothing was read from the file. One entry per distinct
                    // artist name, keyed by the track's stored pid; with pids 3 and 7 the next
                    // artist id becomes 8.
                    if (_artists.Count == 0)
                    {
                        foreach (var track in tracks)
                        {
                            if (track.Artist != null && _artists.Find(a => a.Value == track.Artist) == null)
                            {
                                Entry newEntry = new Entry
                                                     {
                                                         Id = track.Item_artist_pid,
                                                         Value = track.Artist,
                                                         IsDirty = false
                                                     };
                                _artists.Add(newEntry);
                            }
                        }

                        long maxArtistId = _artists.Count > 0 ? _artists.Max(a => a.Id) : 0;
                        _nextArtistId = maxArtistId + 1;
                    }

                    #endregion

                    #region: check albumArtist

                    if (_albumArtists.Count == 0)
                    {
                        foreach (var track in tracks)
                        {
                            // The album artist list is built from track.Artist together with
                            // Album_artist_pid, and carries the track's artwork cache id.
                            if (track.Artist != null && _albumArtists.Find(a => a.Value == track.Artist) == null)
                            {
                                Entry newEntry = new Entry
                                                     {
                                                         Id = track.Album_artist_pid,
                                                         Value = track.Artist,
                                                         IsDirty = false,
                                                         ArtworkCacheId = track.Artworkcacheid
                                                     };
                                _albumArtists.Add(newEntry);
                            }
                        }
                        long maxAlbumArtistId = _albumArtists.Count > 0 ? _albumArtists.Max(a => a.Id) : 0;
                        _nextAlbumArtistId = maxAlbumArtistId + 1;
                    }

                    #endregion

                    #region: check album

                    if (_albums.Count == 0)
                    {
                        foreach (var track in tracks)
                        {
                            // Album entries here are distinct by name only, and take their
                            // ArtistId from Item_artist_pid.
                            if (track.Album != null && _albums.Find(a => a.Value == track.Album) == null)
                            {
                                AlbumEntry newEntry = new AlbumEntry
                                                          {
                                                              Id = track.Album_pid,
                                                              ArtistId = track.Item_artist_pid,
                                                              Value = track.Album,
                                                              IsDirty = false,
                                                              ArtworkCacheId = track.Artworkcacheid
                                                          };
                                _albums.Add(newEntry);
                            }
                        }
                        long maxAlbumId = _albums.Count > 0 ? _albums.Max(a => a.Id) : 0;
                        _nextAlbumId = maxAlbumId + 1;
                    }

                    #endregion

                    #region: check artworkCacheId

                    // If no artwork id was read from the file, the highest Artworkcacheid among
                    // the tracks becomes the last-used value; with no tracks it stays 0.
                    if (_nextArtworkCacheId == 0)
                    {
                        if (tracks == null || tracks.Count == 0)
                        {
                            _nextArtworkCacheId = 0;
                        }
                        else
                        {
                            _nextArtworkCacheId = tracks.Max(t => t.Artworkcacheid);
                        }
                    }

                    #endregion
                }
            }

        }


		private bool CheckTableExist(string tableName)
		{
			bool hascontainer = false;
			// The name is wrapped in % on both sides, so any table whose name contains the text
			// counts; "album" is also found when only a table such as album_artist exists.
			StringBuilder sb = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");
			using (SqliteCommand cmd = new SqliteCommand(sb.ToString(), _libraryConnection))
            {
				cmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
				if (cmd.ExecuteScalar() != null)
				{
					hascontainer = true;
				}
			}
            LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, hascontainer));
			return hascontainer;
		}
		
		#endregion

		#region: Lookup Tables
		/// <summary>
		/// The field keeps the disposed connection; OpenDataBase creates a new one rather than
		/// reopening it.
		/// </summary>
		public void CloseDB()
        {
            LogMessager.WriteInfo("Closing sqlite databases...");

            if (_libraryConnection != null)
            {
                _libraryConnection.Close();
                _libraryConnection.Dispose();
            }
		}

        /// <summary>
        /// Returns true only when the source exists on the device and the copy call did not throw;
        /// a missing source is logged and gives false.
        /// </summary>
        private bool CopyFileToComputer(string sourcePath, string targetPath)
        {
            bool result = false;
            if (_iPod.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    // Any earlier local copy is removed before the copy, so if the copy then
                    // throws, no local file remains and false is returned.
                    if (File.Exists(targetPath))
                        File.Delete(targetPath);
                    _iPod.FileSystem.CopyFileFromDevice(sourcePath, targetPath);
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    LogMessager.WriteInfo("copy file to pc exception:" + ex.ToString());
                }
                return result;
            }
            else
            {
                result = false;
                LogMessager.WriteInfo("File not exist:" + sourcePath);
            }
            return result;
        }

        /// <summary>
        /// For each track in the session's deleted list, loads the artist, album and album artist
        /// pids stored in the item table into the track object, so later steps know which lookup
        /// rows it referenced. Tracks with no item row are left unchanged.
        /// </summary>
        internal void GenerateDeleteTracksInfo()
        {
            LogMessager.WriteInfo("Removing tracks from sqlite databases...");
            if (_iPod.Session.DeletedTracks != null && _iPod.Session.DeletedTracks.Count != 0)
            {
                foreach (Track deltrack in _iPod.Session.DeletedTracks)
                {
                    using (SqliteCommand cmd = new SqliteCommand("select item_artist_pid,album_pid,album_artist_pid "
                        + "from item where item_pid = @pid", _libraryConnection))
                    {
                        cmd.Parameters.AddWithValue("@pid", deltrack.DBId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // item_artist_pid is read without a null check; the two album
                                // columns keep the track's previous value when they are null.
                                deltrack.Item_artist_pid = reader.GetInt64(0);

                                if (!reader.IsDBNull(1))
                                {
                                    deltrack.Album_pid = reader.GetInt64(1);
                                }
                                else
                                {
                                    LogMessager.WriteInfo("album_pid is null");
                                }

                                if (!reader.IsDBNull(2))
                                {
                                    deltrack.Album_artist_pid = reader.GetInt64(2);
                                }
                                else
                                {
                                    LogMessager.WriteInfo("album_artist_pid is null");
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Get album artist Id from dictionary. 
		/// If not exist. create it.
		/// </summary>
		/// <param name="track">track</param>
		/// <param name="artist">albumArtist</param>
		/// <returns></returns>
		protected long GetAlbumArtistId(Track track, string artist)
		{
			// Matching is case-insensitive, so "ABBA" and "Abba" share one album artist entry and
			// id.
			Entry aa = _albumArtists.Find(delegate(Entry a)
			{
				return a.Value.Equals(artist, StringComparison.InvariantCultureIgnoreCase);
			});
			if (aa == null)
			{
			    // A new entry takes the current counter and advances it; with _nextAlbumArtistId
			    // at 12, this entry gets 12 and the counter becomes 13. IsDirty marks it as not
			    // yet in the database.
			    aa = new Entry {Value = artist, Id = _nextAlbumArtistId++, IsDirty = true};
			    _albumArtists.Add(aa);
			}

			//create ArtworkCacheId
			if (track.ArtworkPath != null && aa.ArtworkCacheId == 0)
			{
			    aa.ArtworkCacheId = _nextArtworkCacheId + 1;
			    aa.ArtworkPid = track.DBId;
			}
			return aa.Id;
		}

		protected long GetAlbumId(Track track, long artistId)
		{
			// An album is identified by its name, compared ignoring case, plus its artist id, so
			// the same title under two artists yields two album entries.
			AlbumEntry album = _albums.Find(delegate(AlbumEntry a)
				{
					return a.Value.Equals(track.Album, StringComparison.InvariantCultureIgnoreCase) && a.ArtistId == artistId;
				});
			if (album == null)
			{
			    album = new AlbumEntry
			                {
			                    Id = _nextAlbumId++,
			                    ArtistId = artistId,
			                    Value = track.Album,
			                    IsDirty = true
			                };

				//If Album not exist. create new. Same Artist will get the same ArtworkCacheId
				Entry first = _artists.Find(delegate(Entry a) { return a.Id.Equals(artistId); });
				// The new album copies the artwork cache id of the _artists entry whose Id equals
				// the id passed in, and records this track as the artwork source; with no such
				// entry its cache id stays 0.
				if (first != null)
				{
					album.ArtworkCacheId = first.ArtworkCacheId;
					album.ArtworkPid = track.DBId;
				}
				_albums.Add(album);
			}
			return album.Id;
		}

		protected long GetArtistId(string artist)
		{
		    // Case-insensitive lookup; an unknown name gets the current _nextArtistId, which is
		    // then advanced.
		    Entry a = _artists.Find(delegate(Entry a1)
		                                {
		                                    return a1.Value.Equals(artist, StringComparison.InvariantCultureIgnoreCase);
		                                });
			if (a == null)
			{
			    a = new Entry {Value = artist, Id = _nextArtistId++, IsDirty = true};
			    _artists.Add(a);
			}
			return a.Id;
		}

		/// <summary>
		/// Updates the track ids in _dirtyTracks.
		/// </summary>
		public void GetInfoFromDirtyTracks()
		{
			LogMessager.WriteInfo("Updating tracks in sqlite databases...");

			try
			{
				// ReadSqliteTables creates the three lists before anything that can throw, so
				// after a logged failure CheckSongBaseInfo still finds lists, at worst empty, and
				// rebuilds them from the device's tracks.
				ReadSqliteTables();
			}
			catch (SqliteException se)
			{
				LogMessager.WriteInfo("lookupTables sqlite exception" + se.ToString());
			}
		    catch(Exception ex)
		    {
		        LogMessager.WriteInfo("Read Device DataBase Exception:"+ex.Message);
		    }
            
            // Must run after ReadSqliteTables and before the loop, so counters start above every
            // id already in the file or on the tracks.
            CheckSongBaseInfo();
			if (_dirtyTracks != null && _dirtyTracks.Count > 0)
			{
				foreach (Track track in _dirtyTracks)
				{
					// Order matters: the album lookup is keyed by the album artist id, which must
					// be set first.
					track.Item_artist_pid = GetArtistId(track.Artist);
					track.Album_artist_pid = GetAlbumArtistId(track, track.Artist);
					track.Album_pid = GetAlbumId(track, track.Album_artist_pid);
					
					bool isNeedCreateNewArworkCacheId=false;

					// Only tracks with a local or on-device artwork path get an artwork cache id;
					// others keep theirs.
					if ((!string.IsNullOrEmpty(track.ArtworkPath))||(!string.IsNullOrEmpty(track.DeviceArtworkPath)))
					{
					    isNeedCreateNewArworkCacheId = true;
					}

					if (isNeedCreateNewArworkCacheId)
					{
						AlbumEntry album = _albums.Find(delegate(AlbumEntry a)
															{
																return a.Id.Equals(track.Album_pid);
															});
						// An album that already has a cache id shares it with new tracks, but only
						// while its representative item is still one of the device's tracks;
						// otherwise a fresh id is taken.
						if (album != null && album.ArtworkCacheId != 0)
						{
							// set Artworkcacheid to next value, if last track reference has been dropped.
							try
							{
                                if (_iPod.Tracks.Find(delegate(Track p) { return p.DBId.Equals(album.RepresentativePid); }) != null)
								{
									track.Artworkcacheid = album.ArtworkCacheId;
								}
								else
								{
									// Fresh ids advance the last-used value first: with the
									// counter at 41 this track gets 42 and the counter is left at
									// 42.
									_nextArtworkCacheId = _nextArtworkCacheId + 1;
									track.Artworkcacheid = _nextArtworkCacheId;
								}
							}
							catch {
								_nextArtworkCacheId = _nextArtworkCacheId + 1; ;
								track.Artworkcacheid = _nextArtworkCacheId;
							}
						}
						else
						{
							_nextArtworkCacheId = _nextArtworkCacheId + 1; ;
							track.Artworkcacheid = _nextArtworkCacheId;
						}
					}

				}
			}
			else
			{
                LogMessager.WriteInfo("update track id is error. dirtyTracks is Null.");
			}
		}

		/// <summary>
		/// An unknown kind gets the next free id: after reading kinds up to id 4 the counter is 5,
		/// so a new kind gets 5 and the counter moves to 6.
		/// </summary>
		private long GetKindId(string kind)
		{
			if (!_locationKinds.ContainsKey(kind))
			{
				_locationKinds.Add(kind, _nextKindId);
				_nextKindId++;
			}
			return _locationKinds[kind];
		}

		/// <summary>
		/// Returns the largest item_pid in the item table, or -1 when the query fails. The
		/// connection is closed in every case, so callers must reopen before further queries.
		/// </summary>
		public long GetMaxTrackDBID()
		{
			long _maxTrackDBID = 0;
			try
			{
				using (SqliteCommand cmd = new SqliteCommand("select Max(item_pid) from item", _libraryConnection))
				{
					using (SqliteDataReader reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							_maxTrackDBID = reader.GetInt64(0);
						}
					}
				}
			}
			catch (Exception)
			{
				_maxTrackDBID = -1;

                LogMessager.WriteInfo("get max trackDBID fail");
			}
			finally
			{
				CloseDB();
			}
			return _maxTrackDBID;
		}

		/// <summary>
		/// Opens the database itself and closes the connection right after the count, so it leaves
		/// no connection open for later calls.
		/// </summary>
		internal bool IsExistPlaylist(Playlist pl)
		{
			OpenDataBase();
			using (SqliteCommand cmd1 = new SqliteCommand("select count(*) from container where container_pid = @pid", _libraryConnection))
			{
				cmd1.Parameters.AddWithValue("@pid", pl.Id);
				long count = (long)cmd1.ExecuteScalar();
				_libraryConnection.Close();
				if (count > 0)
				{
					return true;
				}
                LogMessager.WriteInfo("container is a empty table");
			}
			return false;
		}

		/// <summary>
		/// Creates a new connection to the file named by TargetDB and opens it; any failure,
		/// including an empty path, yields false rather than an exception.
		/// </summary>
		public bool OpenDataBase()
		{
			try
			{
				// An empty path is only logged here; the failure then shows up when the connection
				// is opened.
				if (TargetDB == null || TargetDB == "")
				{
                    LogMessager.WriteInfo("SqliteTable_5 Get DataBase Is Error.");
				}
				_libraryConnection = new SqliteConnection("Data Source=" + TargetDB + ";Version=3;");
				_libraryConnection.Open();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// Needs an open connection. When db_info has no row, _dbPid is set to a fixed fallback
        /// value.
        /// </summary>
        public void ReadDataBasePID()
        {
             using (SqliteCommand cmd = new SqliteCommand("select db_pid from db_info", _libraryConnection))
             {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                if (reader.Read())
                {
                    // The direct cast requires the column value to come back as a 64-bit integer.
                    _dbPid = (long)(reader["db_pid"]);

                }else{ _dbPid =-9169427743689195151;}
                }
             }

        }

		/// <summary>
		/// Loads each lookup table that exists into fresh lists and sets the matching counters;
		/// each table is wrapped in its own try, so a failing query leaves that list with whatever
		/// rows were read and does not stop the later ones.
		/// </summary>
		private void ReadSqliteTables()
		{
			// Fresh lists each call, so entries from an earlier read never mix with the current
			// file.
			_albums = new List<AlbumEntry>();
			_artists = new List<Entry>();
			_albumArtists = new List<Entry>();

		    // The device's major version decides which columns and artwork table the queries below
		    // use.
		    bool isHighVersion = CheckIosIsHighVersion();

            ReadDataBasePID();

		    #region: Read Artist From iTunes sqlite file

            LogMessager.WriteInfo("Getting item_artist");
			if (CheckTableExist("item_artist"))
			{
			    try
			    {
			        using (SqliteCommand cmd = new SqliteCommand("select item_artist_pid, item_artist "
			                                                     +
			                                                     "from item_artist order by item_artist_pid",
			                                                     _libraryConnection))
			        {
			            using (SqliteDataReader reader = cmd.ExecuteReader())
			            {
			                while (reader.Read())
			                {
			                    long artistPid = reader.GetInt64(0);

			                    if (!reader.IsDBNull(1))
			                    {
			                        Entry newEntry = new Entry
			                                             {Id = artistPid, Value = reader.GetString(1), IsDirty = false};
			                        _artists.Add(newEntry);
			                    }
			                    // Rows come in ascending pid order, so the last row leaves the
			                    // counter at highest pid plus one; pids 1, 2 and 5 give 6. Rows
			                    // with a null name are skipped but still move the counter.
			                    _nextArtistId = artistPid + 1;
			                }
			            }
			        }
			    }
			    catch (Exception ex)
			    {
			        LogMessager.WriteInfo("Query artist table exception." + ex.Message);
			    }
			}

            #endregion

		    #region: Read AlbumArtist From iTunes sqlite file

            LogMessager.WriteInfo("Getting album_artist");
			if (CheckTableExist("album_artist"))
			{
			    string sql = "";

                // For major versions above 7 the query has no artwork_cache_id column, and such
                // entries keep ArtworkCacheId 0.
                if (isHighVersion)
			    {
                    sql = "select album_artist_pid, album_artist from album_artist order by album_artist_pid";
			    }
			    else
			    {
                    sql = "select album_artist_pid, album_artist,artwork_cache_id from album_artist order by album_artist_pid";
			    }

			    try
			    {
			        using (SqliteCommand cmd = new SqliteCommand(sql, _libraryConnection))
			        {
			            using (SqliteDataReader reader = cmd.ExecuteReader())
			            {
			                while (reader.Read())
			                {
			                    long albumArtistPid = reader.GetInt64(0);
			                    long artworkCacheId = 0;
			                    if (!isHighVersion)
			                    {
			                        try
			                        {
                                        // A null or unreadable artwork_cache_id is taken as 0
                                        // rather than skipping the row.
                                        artworkCacheId = reader.GetInt64(2);
			                        }
			                        catch
			                        {
			                            artworkCacheId = 0;
			                        }
					                    
			                    }

			                    if (!reader.IsDBNull(1))
			                    {
			                        Entry newEntry = new Entry
			                                             {
			                                                 Id = albumArtistPid,
			                                                 Value = reader.GetString(1),
			                                                 IsDirty = false,
			                                                 ArtworkCacheId = artworkCacheId
			                                             };
			                        _albumArtists.Add(newEntry);
			                    }
			                    _nextAlbumArtistId = albumArtistPid + 1;
			                }
			            }
			        }
			    }
			    catch (Exception ex)
			    {
			        LogMessager.WriteInfo("Query album_artist exception." + ex.Message);
			    }
			}

		    #endregion

            #region: Read Album From iTunes sqlite file

            LogMessager.WriteInfo("Getting album");
			if (CheckTableExist("album"))
			{
			    string sql = "";

                if (isHighVersion)
			    {
                    sql ="select album_pid,album_artist_pid, album,representative_item_pid from album order by album_pid";
			    }
			    else
			    {
                    sql = "select album_pid,album_artist_pid, album,artwork_cache_id,representative_item_pid from album order by album_pid";
			    }

			    try
			    {
			        using (SqliteCommand cmd = new SqliteCommand(sql, _libraryConnection))
			        {
			            using (SqliteDataReader reader = cmd.ExecuteReader())
			            {
			                while (reader.Read())
			                {
			                    long albumPid = reader.GetInt64(0);
			                    long artCacheId = 0;
			                    long artRepId=0;

			                    // The column index of representative_item_pid depends on whether
			                    // artwork_cache_id was selected: 4 for low versions, 3 otherwise.
			                    if (!isHighVersion)
			                    {
			                        try
			                        {
			                            artCacheId = reader.GetInt64(3);
			                        }
			                        catch
			                        {
			                            LogMessager.WriteInfo("artworkCacheId not exist");
			                            artCacheId = 0;
			                        }

			                        artRepId = reader.GetInt64(4);
			                    }
			                    else
			                    {
			                        artRepId = reader.GetInt64(3);
			                    }

			                    // Albums with a null name are not added, but their pid still
			                    // advances _nextAlbumId below.
			                    if (!reader.IsDBNull(2))
			                    {
			                        AlbumEntry newEntry = new AlbumEntry
			                                                  {
			                                                      Id = albumPid,
			                                                      ArtistId = reader.GetInt64(1),
			                                                      Value = reader.GetString(2),
			                                                      IsDirty = false,
			                                                      ArtworkCacheId = artCacheId,
			                                                      RepresentativePid = artRepId
			                                                  };
			                        _albums.Add(newEntry);
			                    }

			                    _nextAlbumId = albumPid + 1;
			                }
			            }
			        }
			    // This message is logged inside the album block, so it appears only when the album
			    // table exists and its query finished.
			    LogMessager.WriteInfo("Getting locationkinds");

			    }
			    catch (Exception ex)
			    {
			        LogMessager.WriteInfo("Query album exception." + ex.Message);
			    }
			}

            #endregion

            #region: Read Track Kind From iTunes ssqlite file

            // Ids read here sit in _locationKinds alongside any kinds already present, and
            // _nextKindId ends one above the last id read.
            if (CheckTableExist("location_kind"))
            {
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand("select location_kind_id, kind " +
                                                                 "from location_kind order by location_kind_id",
                                                                 _libraryConnection))
                    {
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long locationKindId = reader.GetInt64(0);

                                if (!reader.IsDBNull(1))
                                {
                                    _locationKinds.Add(reader.GetString(1), locationKindId);
                                }

                                _nextKindId = locationKindId + 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Query location_kind exception." + ex.Message);
                }
            }

		    #endregion

            #region: Read ArtworkCacheId From iTunes sqlite file

            LogMessager.WriteInfo("Getting artwork cache id");
		    // For low versions the album table's highest artwork_cache_id is taken as well, so the
		    // final value covers both albums and artwork rows.
		    long maxAlbumArtCacheId = 0;
		    //get the MaxArtworkId for album table
		    if (!isHighVersion)
		    {
		        if (CheckTableExist("album"))
		        {
		            SqliteCommand cmd = new SqliteCommand("Select Max(cast(artwork_cache_id as integer)) as maxid from album", _libraryConnection);

		            try
		            {
		                maxAlbumArtCacheId = Convert.ToInt64(cmd.ExecuteScalar());
		            }
		            catch
		            {
		                maxAlbumArtCacheId = 0;
		                LogMessager.WriteInfo("maxAlbumArtCacheId is null");
		            }
		            finally
		            {
		                if (cmd != null)
		                    cmd.Dispose();
		            }
		        }
		    }


		    long maxArtCacheId = 0;
		    string artTemp="";
		    string tblName="";

            if (isHighVersion)
		    {
		        // For major versions above 7 the highest artwork_token among rows with
		        // artwork_type 1 stands in for the cache id.
		        artTemp = "select max(cast(artwork_token as integer)) as id from artwork where artwork_type=1";
                tblName = "artwork";
		    }
		    else
		    {
		        // Only Cache_id text that is wholly numeric counts: "12" casts to 12, whose length
		        // 2 matches the trimmed text, while "12a" also casts to 12 but has length 3 and is
		        // excluded.
		        artTemp =
		            "Select Max(cast(Cache_id as integer)) as id from artwork_info where length(cast(Cache_id as integer)) = length(trim(Cache_id))";
                tblName = "artwork_info";
		    }

		    if (CheckTableExist(tblName))
		    {
		        try
		        {
		            using (SqliteCommand cmd = new SqliteCommand(artTemp, _libraryConnection))
		            {
		                using (SqliteDataReader reader = cmd.ExecuteReader())
		                {
		                    if (reader.Read())
		                    {
		                        maxArtCacheId = (reader["id"] != DBNull.Value)
		                                            ? Convert.ToInt64(reader["id"])
		                                            : 0;
		                    }
		                }
		            }

		            // The larger of the two maxima becomes the last-used artwork id; 40 from
		            // artwork rows and 37 from albums give 40, so the next new id is 41.
		            _nextArtworkCacheId = (maxArtCacheId >= maxAlbumArtCacheId) ? maxArtCacheId : maxAlbumArtCacheId;
		        }
		        catch (Exception ex)
		        {
		            // On failure _nextArtworkCacheId keeps its previous value, and
		            // CheckSongBaseInfo may then fill it from the tracks if it is still 0.
		            maxArtCacheId = 0;
		            LogMessager.WriteInfo("Query artwork_info exception." + ex.Message);
		        }
		    }

            #endregion

		}

        /// <summary>
        /// Empties the entry lists, track lists and kind map, with null checks since the entry
        /// lists exist only after a read; the id counters and _dbPid are left as they are.
        /// </summary>
        public void ReleaseSqliteData()
        {
            if (Albums != null)
                Albums.Clear();
            if (AlbumArtists != null)
                AlbumArtists.Clear();
            if (Artists != null)
                Artists.Clear();
            if (DirtyTracks != null)
                DirtyTracks.Clear();
            if (DeletedTracks != null)
                DeletedTracks.Clear();
            if (_locationKinds != null)
                _locationKinds.Clear();
        }
		#endregion

		#region: Public Members
		/// <summary>
		/// Local path of the sqlite library file that OpenDataBase connects to.
		/// </summary>
		public string TargetDB { get; set; }

		public List<AlbumEntry> Albums
		{
			get { return _albums; }
			set { _albums = value; }
		}

		public List<Entry> AlbumArtists
		{
			get { return _albumArtists; }
			set { _albumArtists = value; }
		}

		public List<Entry> Artists
		{
			get { return _artists; }
			set { _artists = value; }
		}

		public List<Track> DeletedTracks
		{
			get { return _deletedTracks; }
			set { _deletedTracks = value; }
		}

		public List<Track> DirtyTracks
		{
			get { return _dirtyTracks; }
			set { _dirtyTracks = value; }
		}

        /// <summary>
        /// Only meaningful after ReadDataBasePID, which runs as part of GetInfoFromDirtyTracks.
        /// </summary>
        public long DbPid
        {
            get { return _dbPid; }
        }

		/// <summary>
		/// Exposes the last-used artwork cache id, so callers can read or seed it; a non-zero value
		/// stops CheckSongBaseInfo from replacing it.
		/// </summary>
		public long NextArtworkCacheId
		{
			get { return _nextArtworkCacheId; }
			set { _nextArtworkCacheId = value; }
		}

		#endregion
	}
}
