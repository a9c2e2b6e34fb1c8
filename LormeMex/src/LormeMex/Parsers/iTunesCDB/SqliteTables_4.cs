using System;
using System.Collections.Generic;
using System.Web;
using LormeMex.Parsers.iTunesDB;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
{
	/// <summary>
	/// Schema handling for this device generation: adds album-artist and composer tables on top of
	/// the base lookups and picks the HashAB checksum when the device asks for it.
	/// </summary>
	class SqliteTables_4 : SqliteTables_Above3
	{
		protected List<Entry> _albumArtists;
        protected List<Entry> _composers;

		protected long _nextAlbumArtistId;
        protected long _nextComposerId;
		
		public SqliteTables_4(IPod iPod) : base(iPod)
		{
            // Only the composer counter starts at 1 here; ReadLookupTables overwrites it whenever
            // the composer table has rows.
            _nextComposerId = 1;
		}
		
		/// <summary>
		/// Devices flagged for HashAB get that hash, keyed by the serial number; all others keep
		/// the inherited calculation.
		/// </summary>
		protected override byte[] CalculateHashForCBK(byte[] finalSha1Hash)
		{
		    if (_iPod.DeviceInfo.NeedHashABChkSum)
            {
                return LormeMex.DatabaseHash.HashAB.CalcuateHash(finalSha1Hash, this._iPod.DeviceInfo.SerialNumberForHashing);
            }
            else
                return base.CalculateHashForCBK(finalSha1Hash);
		}
		
		public override void Cleanup()
		{
			// Albums go first so the album_artist pass sees only albums still referenced by some
			// item.
			using (SqliteCommand cmd = new SqliteCommand("delete from album where pid not in (select album_pid from item )", _libraryConnection))
				cmd.ExecuteNonQuery();
			using (SqliteCommand cmd = new SqliteCommand("delete from item_artist where pid not in (select artist_pid from item )", _libraryConnection))
				cmd.ExecuteNonQuery();
			// Must run after the album delete, since it keys on the artist_pid of the remaining
			// albums.
			using (SqliteCommand cmd = new SqliteCommand("delete from album_artist where pid not in (select artist_pid from album )", _libraryConnection))
				cmd.ExecuteNonQuery();

			BriviTec.SysLog.LogMessager.WriteInfo("Delete Data From Sort_Map");
			// Every sort_map row is dropped, not only orphans.
			using (SqliteCommand cmd = new SqliteCommand("delete from sort_map", _libraryConnection))
				cmd.ExecuteNonQuery();
		}

		public override void FillTrackParameters(SqliteCommand cmd, Track track)
		{
			base.FillTrackParameters(cmd, track);
			cmd.Parameters["@composer_pid"].Value = this.GetComposerId(track.Composer);
			cmd.Parameters["@composer"].Value = track.Composer;
		}

		/// <summary>
		/// Looks up by name, ignoring case, and inserts a new album_artist row on a miss. The
		/// cached list and next id must stay in step with the table, so the id is only advanced
		/// after the insert succeeds.
		/// </summary>
		protected override long GetAlbumArtistId(string artist, Track track)
		{
			// "ABBA" and "abba" map to the same row; the track argument plays no part in the
			// match.
			Entry entry = _albumArtists.Find(a => a.Value.Equals(artist, StringComparison.InvariantCultureIgnoreCase));
			if (entry == null)
			{
				using (SqliteCommand cmd = new SqliteCommand("insert into album_artist (pid, kind, name, sort_name, artwork_status, artwork_album_pid) values(@pid, @kind, @name, @sort_name, 0, 0)", _libraryConnection))
				{
					cmd.Parameters.AddWithValue("@pid", _nextAlbumArtistId);
					cmd.Parameters.AddWithValue("@kind", 2);
					cmd.Parameters.AddWithValue("@name", artist);
					cmd.Parameters.AddWithValue("@sort_name", GetSortString(artist));

					cmd.ExecuteNonQuery();
				}
				
				entry = new Entry()
				{
					Value = artist,
					Id = _nextAlbumArtistId++,
				};
				_albumArtists.Add(entry);
			}
			return entry.Id;
		}

		/// <summary>
		/// An album is identified by its name, ignoring case, together with its artist id. The same
		/// title under two artists gives two rows.
		/// </summary>
		protected override long GetAlbumId(Track track, long artistId)
		{
			AlbumEntry entry = _albums.Find(a => a.Value.Equals(track.Album, StringComparison.InvariantCultureIgnoreCase) && (a.ArtistId == artistId));
			if (entry == null)
			{
				using (SqliteCommand cmd = new SqliteCommand("insert into album (pid, kind, name, sort_name, artist_pid, artwork_status, artwork_item_pid) values(@pid, @kind, @name, @sort_name, @artist_pid, 0, 0)", _libraryConnection))
				{
					cmd.Parameters.AddWithValue("@pid", _nextAlbumId);
					cmd.Parameters.AddWithValue("@kind", 2);
					cmd.Parameters.AddWithValue("@name", track.Album);
					cmd.Parameters.AddWithValue("@sort_name", GetSortString(track.Album));
					cmd.Parameters.AddWithValue("@artist_pid", artistId);

					cmd.ExecuteNonQuery();
				}
				
				entry = new AlbumEntry()
				{
					Id = _nextAlbumId++,
					ArtistId = artistId,
					Value = track.Album,
				};
				_albums.Add(entry);
			}

			return entry.Id;
		}

		/// <summary>
		/// Same find-or-insert pattern as the album artist, against item_artist.
		/// </summary>
		protected override long GetArtistId(string artist, Track track)
		{
			Entry entry = _artists.Find(a => a.Value.Equals(artist, StringComparison.InvariantCultureIgnoreCase));
			if (entry == null)
			{
				using (SqliteCommand cmd = new SqliteCommand("insert into item_artist (pid, name, sort_name, artwork_album_pid) values(@pid, @name, @sort_name, 0)", _libraryConnection))
				{
					cmd.Parameters.AddWithValue("@pid", _nextArtistId);
					cmd.Parameters.AddWithValue("@name", artist);
					cmd.Parameters.AddWithValue("@sort_name", GetSortString(artist));

					cmd.ExecuteNonQuery();
				}
				
				entry = new Entry()
				{
					Value = artist,
					Id = _nextArtistId++,
				};
				_artists.Add(entry);
			}
			return entry.Id;
		}

        /// <summary>
        /// Composer rows store the raw name as sort_name rather than the result of GetSortString.
        /// </summary>
        protected long GetComposerId(String composer)
        {
            // A null composer would throw in the lambda once the list has entries, because Equals
            // is called on a.Value with a null argument.
            Entry entry = _composers.Find(a => a.Value.Equals(composer, StringComparison.InvariantCultureIgnoreCase));
            if (entry == null)
            {
                using (SqliteCommand cmd = new SqliteCommand("insert into composer (pid , name, sort_name ) values( @pid, @name, @sort_name )", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@pid", _nextComposerId);
                    cmd.Parameters.AddWithValue("@name", composer);
                    cmd.Parameters.AddWithValue("@sort_name", composer);
                    cmd.ExecuteNonQuery();
                }
                entry = new Entry()
                {
                    Value = composer,
                    Id = _nextComposerId++
                };
                _composers.Add(entry);
            }
            return entry.Id;
        }
		public override void Initialize()
		{
			base.Initialize();
		}
		
		/// <summary>
		/// Rebuilds every cache from the database. Each next id becomes the last id read plus one,
		/// so it is right only when rows come back in ascending order.
		/// </summary>
		protected override void ReadLookupTables()
		{
			this._baseLocations = new List<Entry>();
			this._genres = new List<Entry>();
			this._albums = new List<AlbumEntry>();
			this._artists = new List<Entry>();
			this._albumArtists = new List<Entry>();
            this._composers = new List<Entry>();
			
			BriviTec.SysLog.LogMessager.WriteInfo("Getting baselocations");
			using (SqliteCommand cmd = new SqliteCommand("select id, path from base_location order by id", _locationsConnection))
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					
					if (!reader.IsDBNull(1))
					{
						string path = reader.GetString(1);
						
						Entry entry = new Entry()
						{
							Id = id,
							Value = path
						};
						
						this._baseLocations.Add(entry);

						// Here the next id is advanced only for non-null paths. In the other
						// tables, rows with a null name still move the counter past their id, so
						// the cache skips them but the id is never reused.
						_nextBaseLocationId = id + 1;
					}
				}
			}

			BriviTec.SysLog.LogMessager.WriteInfo("Getting genres");
			using (SqliteCommand cmd = new SqliteCommand("select id, genre from genre_map order by id", _libraryConnection))
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					if (!reader.IsDBNull(1))
					{
						Entry entry = new Entry()
						{
							Id = id,
							Value = reader.GetString(1)
						};
						_genres.Add(entry);
					}
					_nextGenreId = id + 1;
				}
			}

		    BriviTec.SysLog.LogMessager.WriteInfo("Getting item_artist");
            using (SqliteCommand cmd = new SqliteCommand("select pid, name from item_artist order by pid", _libraryConnection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = reader.GetInt64(0);
                    if (!reader.IsDBNull(1))
                    {
                        Entry entry = new Entry()
                        {
                            Id = id,
                            Value = reader.GetString(1)
                        };
                        _artists.Add(entry);
                    }
                    _nextArtistId = id + 1;
                }
            }
			
			BriviTec.SysLog.LogMessager.WriteInfo("Getting album_artist");
			using (SqliteCommand cmd = new SqliteCommand("select pid, name from album_artist order by pid", _libraryConnection))
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					long id = reader.GetInt64(0);
					if (!reader.IsDBNull(1))
					{
						Entry entry = new Entry()
						{
							Id = id,
							Value = reader.GetString(1)
						};
						_albumArtists.Add(entry);
					}
                    _nextAlbumArtistId = id + 1;
				}
			}
			
			BriviTec.SysLog.LogMessager.WriteInfo("Getting album");
			// A null artist_pid is read as 0, so such albums match only a lookup with artistId 0.
			using (SqliteCommand cmd = new SqliteCommand("select pid, ifnull(artist_pid,0), name from album order by pid", _libraryConnection))
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					long id = reader.GetInt64(0);
					if (!reader.IsDBNull(2))
					{
						AlbumEntry entry = new AlbumEntry()
						{
							Id = id,
							ArtistId = reader.GetInt64(1),
							Value = reader.GetString(2)
						};
						_albums.Add(entry);
					}
					_nextAlbumId = id + 1;
				}
			}

            BriviTec.SysLog.LogMessager.WriteInfo("Getting composer");
            // There is no order by, so _nextComposerId ends as the last row returned plus one,
            // which may not be the highest pid. For example, rows returned 1, 5, 3 give 4, and the
            // next insert could then clash with pid 5.
            using (SqliteCommand cmd = new SqliteCommand("select pid,name from composer", _libraryConnection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = reader.GetInt64(0);
                    if (!reader.IsDBNull(1))
                    {
                        Entry entry = new Entry()
                        {
                            Id = id,
                            Value = reader.GetString(1)
                        };
                        this._composers.Add(entry);
                    }
                    _nextComposerId = id + 1;
                }
            }

			BriviTec.SysLog.LogMessager.WriteInfo("Getting locationkinds");
			using (SqliteCommand cmd = new SqliteCommand("select id, kind from location_kind_map order by id", _libraryConnection))
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					if (!reader.IsDBNull(1))
					{
						// Add throws on a duplicate kind string.
						_locationKinds.Add(reader.GetString(1), id);
					}
					_nextKindId = id + 1;
				}
			}
		}

	}
}
