// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays the device side of AirTraffic (com.apple.atc): messages are
// { Command, Params } plists. HostInfo → SyncAllowed (or SyncFailed, ErrorCode 12, while the lockdown value
// PasscodeLocked is true); RequestingSync → ReadyForSync with the data classes' anchors and the session's
// Grappa bytes; MetadataSyncFinished → the device takes the sync plans the host wrote over AFC, checks their
// signature (.cig: HMAC-SHA1 of the plan keyed by the Grappa bytes, as the Cig stand-in makes it) and applies
// them, then asks for the new tracks' files (AssetManifest; each FileComplete names where the file was put; a
// new or edited track's artwork image is put by the host under Media/iTunes_Control/iTunes/Artwork/Originals and named in
// the plan) and ends with SyncFinished, or SyncFailed. Data classes: "Media" (Media/iTunes_Control/Sync/Media/
// Sync_<anchor>.plist: operations on Media/iTunes_Control/iTunes/MediaLibrary.sqlitedb, created with the plain
// schema when missing), "Book" (Media/Books/Sync/Books.plist: the books to keep in Books.plist and
// Purchases.plist, with their names; books not on the device yet join Books.plist) and "Message", the messages
// database Library/SMS/sms.db of the device folder (SyncTypes 1: the plan
// Media/iTunes_Control/Sync/Message/Sync_<anchor>.plist names the file put beside it that replaces the
// database; 2: the device puts a copy of its database there for the host).
// The anchors are kept in the device folder's AirTraffic.plist. "Photo" (Media/Photos/Sync/PhotosFolder.plist: the whole list
// of the photos and albums synced to the device) is applied to Media/PhotoData/Photos.sqlite; the new photos' files are asked
// for by their uuid (see the Photos region).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Claunia.PropertyList;
using Mono.Data.Sqlite;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        internal sealed class AirTrafficService : PlistService
        {
            private const string LibrarySchema = @"
create table item (item_pid INTEGER PRIMARY KEY, media_type INTEGER, track_number INTEGER, date_added INTEGER, in_my_library INTEGER,
  base_location_id INTEGER, item_artist_pid INTEGER, album_pid INTEGER, album_artist_pid INTEGER, composer_pid INTEGER, genre_id INTEGER);
create table item_extra (item_pid INTEGER PRIMARY KEY, title TEXT, location TEXT, file_size INTEGER, total_time_ms INTEGER, year INTEGER,
  disc_count INTEGER, date_modified INTEGER, comment TEXT, description TEXT, location_kind_id INTEGER);
create table base_location (base_location_id INTEGER PRIMARY KEY, path TEXT);
create table item_artist (item_artist_pid INTEGER PRIMARY KEY, item_artist TEXT, sort_item_artist TEXT);
create table album_artist (album_artist_pid INTEGER PRIMARY KEY, album_artist TEXT);
create table album (album_pid INTEGER PRIMARY KEY, album TEXT, album_artist_pid INTEGER, representative_item_pid INTEGER);
create table genre (genre_id INTEGER PRIMARY KEY, genre TEXT);
create table composer (composer_pid INTEGER PRIMARY KEY, composer TEXT);
create table location_kind (location_kind_id INTEGER PRIMARY KEY, kind TEXT);
create table item_playback (item_pid INTEGER PRIMARY KEY, bit_rate INTEGER, sample_rate INTEGER, has_video INTEGER);
create table item_stats (item_pid INTEGER PRIMARY KEY, play_count_user INTEGER, date_played INTEGER, user_rating INTEGER, bookmark_time_ms INTEGER);
create table container (container_pid INTEGER PRIMARY KEY, name TEXT, distinguished_kind INTEGER, is_hidden INTEGER, smart_criteria BLOB);
create table container_item (container_item_pid INTEGER PRIMARY KEY AUTOINCREMENT, container_pid INTEGER, item_pid INTEGER, position INTEGER);
create table artwork_token (artwork_token TEXT, artwork_source_type INTEGER, artwork_type INTEGER, entity_pid INTEGER, entity_type INTEGER);
create table artwork (artwork_token TEXT PRIMARY KEY, artwork_source_type INTEGER, relative_path TEXT, artwork_type INTEGER);
create table db_info (db_pid INTEGER);
";
            private const long DeviceLocked = 12, SyncPlanError = 14;
            private static readonly object LibraryLock = new object();
            private readonly string folder, media;
            private byte[] grappa;
            private readonly List<long> pendingAssets = new List<long>();

            public AirTrafficService(string deviceFolder)
            {
                folder = deviceFolder;
                media = Path.Combine(deviceFolder, "Media");
            }

            private string LibraryPath => Path.Combine(media, "iTunes_Control", "iTunes", "MediaLibrary.sqlitedb");
            private string AnchorsPath => Path.Combine(folder, "AirTraffic.plist");

            protected override void Handle(NSObject message)
            {
                NSDictionary request = message as NSDictionary ?? new NSDictionary();
                NSDictionary parms = request.ObjectForKey("Params") as NSDictionary ?? new NSDictionary();
                switch (request.ObjectForKey("Command")?.ToString())
                {
                    case "HostInfo":
                        if ((ReadLockdown(Connection.Device).ObjectForKey("PasscodeLocked") as NSNumber)?.ToBool() == true)
                        {
                            Fail(DeviceLocked, "The device is locked with a passcode.");
                            break;
                        }
                        Reply("SyncAllowed", "DataclassAnchors", ReadAnchors());
                        break;
                    case "RequestingSync":
                        grappa = new byte[16];
                        using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(grappa);
                        NSDictionary anchors = new NSDictionary(), stored = ReadAnchors();
                        foreach (NSObject dataclass in parms.ObjectForKey("Dataclasses") as NSArray ?? new NSArray())
                        {
                            anchors[dataclass.ToString()] = stored.ObjectForKey(dataclass.ToString()) ?? new NSNumber(0);
                        }
                        NSDictionary ready = new NSDictionary();
                        ready["DataclassAnchors"] = anchors;
                        ready["Grappa"] = new NSData(grappa);
                        Reply("ReadyForSync", ready);
                        break;
                    case "MetadataSyncFinished":
                        MetadataSyncFinished(parms.ObjectForKey("DataclassAnchors") as NSDictionary ?? new NSDictionary(),
                            parms.ObjectForKey("SyncTypes") as NSDictionary ?? new NSDictionary());
                        break;
                    case "FileComplete":
                    case "FileError":
                        if (parms.ObjectForKey("Dataclass")?.ToString() == PhotoDataclass)
                        {
                            lock (LibraryLock) PhotoAssetDone(parms);
                        }
                        else
                        {
                            long pid = ((NSNumber)parms["AssetID"]).ToLong();
                            if (parms.ObjectForKey("AssetPath") != null)
                            {
                                lock (LibraryLock) WithLibrary(db => SetLocation(db, pid, parms["AssetPath"].ToString()));
                            }
                            pendingAssets.Remove(pid);
                        }
                        if (pendingAssets.Count == 0 && pendingPhotos.Count == 0) Reply("SyncFinished", new NSDictionary());
                        break;
                }
            }

            private void MetadataSyncFinished(NSDictionary anchors, NSDictionary syncTypes)
            {
                try
                {
                    lock (LibraryLock)
                    {
                        NSDictionary stored = ReadAnchors();
                        foreach (KeyValuePair<string, NSObject> anchor in anchors)
                        {
                            long revision = ((NSNumber)anchor.Value).ToLong();
                            if (anchor.Key == "Media")
                            {
                                NSDictionary plan = ReadPlan(Path.Combine(media, "iTunes_Control", "Sync", "Media", string.Format("Sync_{0:D8}.plist", revision)));
                                WithLibrary(db => ApplyMedia(db, plan["operations"] as NSArray ?? new NSArray()));
                            }
                            else if (anchor.Key == "Book")
                            {
                                ApplyBooks(ReadPlan(Path.Combine(media, "Books", "Sync", "Books.plist")));
                            }
                            else if (anchor.Key == PhotoDataclass)
                            {
                                ApplyPhotos(ReadPlan(Path.Combine(media, "Photos", "Sync", "PhotosFolder.plist")));
                            }
                            else if (anchor.Key == "Message")
                            {
                                SyncMessages((syncTypes.ObjectForKey("Message") as NSNumber)?.ToLong() == 2, revision);
                            }
                            stored[anchor.Key] = new NSNumber(revision);
                        }
                        File.WriteAllText(AnchorsPath, stored.ToXmlPropertyList());
                    }
                }
                catch (Exception ex)
                {
                    pendingAssets.Clear();
                    pendingPhotos.Clear();
                    Fail(SyncPlanError, ex.Message);
                    return;
                }
                if (pendingAssets.Count == 0 && pendingPhotos.Count == 0)
                {
                    Reply("SyncFinished", new NSDictionary());
                    return;
                }
                NSDictionary manifest = new NSDictionary();
                if (pendingAssets.Count > 0) manifest["Media"] = new NSArray(pendingAssets.Select(p => (NSObject)Dict("AssetID", new NSNumber(p))).ToArray());
                if (pendingPhotos.Count > 0) manifest[PhotoDataclass] = new NSArray(pendingPhotos.Select(p => (NSObject)Dict("AssetID", new NSString(p))).ToArray());
                Reply("AssetManifest", "AssetManifest", manifest);
            }

            /// <summary>The messages database: replaced by the file the plan names, or copied out for the host.</summary>
            private void SyncMessages(bool toHost, long revision)
            {
                string sync = Path.Combine(media, "iTunes_Control", "Sync", "Message");
                string store = Path.Combine(folder, "Library", "SMS", "sms.db");
                if (toHost)
                {
                    if (!File.Exists(store)) throw new FileNotFoundException("The device has no messages database.");
                    Directory.CreateDirectory(sync);
                    File.Copy(store, Path.Combine(sync, "sms.db"), true);
                    return;
                }
                string file = ReadPlan(Path.Combine(sync, string.Format("Sync_{0:D8}.plist", revision))).ObjectForKey("file")?.ToString() ?? "";
                string staged = Path.Combine(sync, Path.GetFileName(file));
                if (file.Length == 0 || !File.Exists(staged)) throw new InvalidDataException("The messages database was not sent.");
                Directory.CreateDirectory(Path.GetDirectoryName(store));
                File.Copy(staged, store, true);
                File.Delete(staged);
                foreach (string journal in new[] { store + "-wal", store + "-shm" })
                {
                    if (File.Exists(journal)) File.Delete(journal);
                }
            }

            /// <summary>The plan, once its signature is checked; plan and signature are then removed.</summary>
            private NSDictionary ReadPlan(string path)
            {
                if (!File.Exists(path) || !File.Exists(path + ".cig")) throw new InvalidDataException("The sync plan is missing: " + Path.GetFileName(path));
                byte[] data = File.ReadAllBytes(path);
                byte[] cig;
                using (HMACSHA1 hmac = new HMACSHA1(grappa ?? new byte[0])) cig = hmac.ComputeHash(data);
                bool signed = cig.SequenceEqual(File.ReadAllBytes(path + ".cig"));
                File.Delete(path);
                File.Delete(path + ".cig");
                if (!signed) throw new InvalidDataException("The sync plan's signature is wrong.");
                return PropertyListParser.Parse(data) as NSDictionary ?? throw new InvalidDataException("The sync plan is not a dictionary.");
            }

            private void WithLibrary(Action<SqliteConnection> work)
            {
                bool create = !File.Exists(LibraryPath);
                Directory.CreateDirectory(Path.GetDirectoryName(LibraryPath));
                using (SqliteConnection db = new SqliteConnection("Data Source=" + LibraryPath + ";Version=3;"))
                {
                    db.Open();
                    if (create) Exec(db, LibrarySchema);
                    using (SqliteTransaction transaction = db.BeginTransaction())
                    {
                        work(db);
                        transaction.Commit();
                    }
                }
            }

            private void ApplyMedia(SqliteConnection db, NSArray operations)
            {
                foreach (NSDictionary op in operations.OfType<NSDictionary>())
                {
                    long pid = ((NSNumber)op["pid"]).ToLong();
                    NSDictionary item = op.ObjectForKey("item") as NSDictionary;
                    switch (op["operation"].ToString())
                    {
                        case "insert_track":
                            Exec(db, "insert into item (item_pid, media_type, track_number, date_added, in_my_library, base_location_id) values (@p, @type, @number, @now, 1, 0)",
                                "@p", pid, "@type", Num(item, "media_type"), "@number", Num(item, "track_number"), "@now", (long)(DateTime.UtcNow - new DateTime(2001, 1, 1)).TotalSeconds);
                            string kind = (op.ObjectForKey("location") as NSDictionary)?.ObjectForKey("kind")?.ToString() ?? "";
                            Exec(db, "insert into item_extra (item_pid, file_size, total_time_ms, disc_count, location_kind_id) values (@p, @size, @time, @discs, @kind)",
                                "@p", pid, "@size", Num(item, "file_size"), "@time", Num(item, "total_time_ms"), "@discs", Num(item, "disc_count"),
                                "@kind", NameId(db, "location_kind", "location_kind_id", "kind", kind));
                            Exec(db, "insert into item_playback (item_pid, bit_rate, sample_rate, has_video) values (@p, @rate, @sample, @video)",
                                "@p", pid, "@rate", Num(item, "bit_rate"), "@sample", Num(item, "sample_rate"), "@video", (Num(item, "media_type") & 2) != 0 ? 1 : 0);
                            SetArtwork(db, pid, op);
                            Exec(db, "insert into item_stats (item_pid, play_count_user, date_played, user_rating, bookmark_time_ms) values (@p, 0, 0, 0, 0)", "@p", pid);
                            UpdateItem(db, pid, item);
                            pendingAssets.Add(pid);
                            break;
                        case "update_track":
                            UpdateItem(db, pid, item);
                            SetArtwork(db, pid, op);
                            break;
                        case "delete_track":
                            object location = Scalar(db, "select b.path || '/' || e.location from item_extra as e left join item as i on i.item_pid = e.item_pid "
                                + "left join base_location as b on b.base_location_id = i.base_location_id where e.item_pid = @p and e.location is not null", "@p", pid);
                            string file = location is string ? Path.Combine(media, ((string)location).Trim('/')) : null;
                            if (file != null && File.Exists(file)) File.Delete(file);
                            foreach (string table in new[] { "item", "item_extra", "item_playback", "item_stats", "container_item" })
                            {
                                Exec(db, "delete from " + table + " where item_pid = @p", "@p", pid);
                            }
                            break;
                        case "insert_playlist":
                        case "update_playlist":
                            string name = (op["playlist"] as NSDictionary)?.ObjectForKey("name")?.ToString() ?? "";
                            if (Exec(db, "update container set name = @name where container_pid = @p", "@p", pid, "@name", name) == 0)
                            {
                                Exec(db, "insert into container (container_pid, name, distinguished_kind, is_hidden) values (@p, @name, 0, 0)", "@p", pid, "@name", name);
                            }
                            Exec(db, "delete from container_item where container_pid = @p", "@p", pid);
                            long position = 0;
                            foreach (NSNumber track in (op.ObjectForKey("playlist_items") as NSArray ?? new NSArray()).OfType<NSNumber>())
                            {
                                Exec(db, "insert into container_item (container_pid, item_pid, position) values (@p, @item, @pos)", "@p", pid, "@item", track.ToLong(), "@pos", position++);
                            }
                            break;
                        case "delete_playlist":
                            Exec(db, "delete from container_item where container_pid = @p", "@p", pid);
                            Exec(db, "delete from container where container_pid = @p", "@p", pid);
                            break;
                        default:
                            throw new InvalidDataException("Unknown sync operation: " + op["operation"]);
                    }
                }
            }

            /// <summary>The image was put under iTunes_Control/iTunes/Artwork/Originals by the host; the item gets it as its artwork in place of any it had.</summary>
            private static void SetArtwork(SqliteConnection db, long pid, NSDictionary op)
            {
                if (op.ObjectForKey("artwork") is NSDictionary artwork)
                {
                    Exec(db, "delete from artwork_token where entity_pid = @p and entity_type = 0", "@p", pid);
                    Exec(db, "insert or ignore into artwork (artwork_token, artwork_source_type, relative_path, artwork_type) values (@t, 1, @path, 1)",
                        "@t", Text(artwork, "artwork_token"), "@path", Text(artwork, "relative_path"));
                    Exec(db, "insert into artwork_token (artwork_token, artwork_source_type, artwork_type, entity_pid, entity_type) values (@t, 1, 1, @p, 0)",
                        "@t", Text(artwork, "artwork_token"), "@p", pid);
                }
            }

            /// <summary>The item's names: artist, album artist and album rows by the ids the host gave; genre and composer by name.</summary>
            private static void UpdateItem(SqliteConnection db, long pid, NSDictionary item)
            {
                long artist = Row(db, "item_artist", "item_artist_pid", "item_artist", Num(item, "item_artist_pid"), Text(item, "artist"));
                long albumArtist = Row(db, "album_artist", "album_artist_pid", "album_artist", Num(item, "album_artist_pid"), Text(item, "album_artist"));
                long album = Row(db, "album", "album_pid", "album", Num(item, "album_pid"), Text(item, "album"));
                if (album != 0)
                {
                    Exec(db, "update album set album_artist_pid = @aa, representative_item_pid = coalesce(representative_item_pid, @p) where album_pid = @a", "@aa", albumArtist, "@p", pid, "@a", album);
                }
                Exec(db, "update item set item_artist_pid = @artist, album_artist_pid = @aa, album_pid = @album, genre_id = @genre, composer_pid = @composer where item_pid = @p",
                    "@artist", artist, "@aa", albumArtist, "@album", album, "@genre", NameId(db, "genre", "genre_id", "genre", Text(item, "genre")),
                    "@composer", NameId(db, "composer", "composer_pid", "composer", Text(item, "composer")), "@p", pid);
                Exec(db, "update item_extra set title = @title, year = @year, comment = @comment, date_modified = @now where item_pid = @p",
                    "@title", Text(item, "title"), "@year", Num(item, "year"), "@comment", Text(item, "comment"),
                    "@now", (long)(DateTime.UtcNow - new DateTime(2001, 1, 1)).TotalSeconds, "@p", pid);
            }

            private static void SetLocation(SqliteConnection db, long pid, string assetPath)
            {
                string dir = assetPath.Substring(0, assetPath.LastIndexOf('/')).Trim('/');
                long baseId = NameId(db, "base_location", "base_location_id", "path", dir);
                Exec(db, "update item set base_location_id = @b where item_pid = @p", "@b", baseId, "@p", pid);
                Exec(db, "update item_extra set location = @l where item_pid = @p", "@l", assetPath.Substring(assetPath.LastIndexOf('/') + 1), "@p", pid);
            }

            /// <summary>A row with the given id; made when missing. No name: 0.</summary>
            private static long Row(SqliteConnection db, string table, string idColumn, string nameColumn, long id, string name)
            {
                if (string.IsNullOrEmpty(name)) return 0;
                if (id == 0) return NameId(db, table, idColumn, nameColumn, name);
                if (Scalar(db, "select count(*) from " + table + " where " + idColumn + " = @id", "@id", id) is long n && n == 0)
                {
                    Exec(db, "insert into " + table + " (" + idColumn + ", " + nameColumn + ") values (@id, @name)", "@id", id, "@name", name);
                }
                return id;
            }

            private static long NameId(SqliteConnection db, string table, string idColumn, string nameColumn, string name)
            {
                if (string.IsNullOrEmpty(name)) return 0;
                object id = Scalar(db, "select " + idColumn + " from " + table + " where " + nameColumn + " = @name", "@name", name);
                if (id != null) return (long)id;
                Exec(db, "insert into " + table + " (" + nameColumn + ") values (@name)", "@name", name);
                return (long)Scalar(db, "select last_insert_rowid()");
            }

            /// <summary>Books.plist and Purchases.plist keep the books the plan lists, with its names; the files of the others go.</summary>
            private void ApplyBooks(NSDictionary plan)
            {
                Dictionary<string, NSDictionary> keep = new Dictionary<string, NSDictionary>();
                HashSet<string> onDevice = new HashSet<string>();
                foreach (NSDictionary book in (plan.ObjectForKey("Books") as NSArray ?? new NSArray()).OfType<NSDictionary>())
                {
                    keep[book.ObjectForKey("Persistent ID")?.ToString() ?? ""] = book;
                }
                foreach (string list in new[] { Path.Combine(media, "Books", "Books.plist"), Path.Combine(media, "Books", "Purchases", "Purchases.plist") })
                {
                    NSDictionary root = File.Exists(list) ? PropertyListParser.Parse(list) as NSDictionary : null;
                    if (!(root?.ObjectForKey("Books") is NSArray books)) continue;
                    List<NSObject> kept = new List<NSObject>();
                    foreach (NSDictionary book in books.OfType<NSDictionary>())
                    {
                        NSDictionary synced;
                        if (keep.TryGetValue(book.ObjectForKey("Persistent ID")?.ToString() ?? "", out synced))
                        {
                            foreach (string key in new[] { "Name", "Artist", "Album", "Genre" })
                            {
                                if (synced.ObjectForKey(key) != null) book[key] = synced[key];
                            }
                            kept.Add(book);
                            continue;
                        }
                        string file = book.ObjectForKey("Path")?.ToString();
                        string local = string.IsNullOrEmpty(file) || file.Contains("..") ? null : Path.Combine(Path.GetDirectoryName(list), file.TrimStart('/'));
                        if (local != null && Directory.Exists(local)) Directory.Delete(local, true);
                        else if (local != null && File.Exists(local)) File.Delete(local);
                    }
                    root["Books"] = new NSArray(kept.ToArray());
                    File.WriteAllText(list, root.ToXmlPropertyList());
                    foreach (NSDictionary book in kept.OfType<NSDictionary>()) onDevice.Add(book.ObjectForKey("Persistent ID")?.ToString() ?? "");
                }
                List<NSDictionary> added = keep.Where(k => !onDevice.Contains(k.Key)).Select(k => k.Value).ToList();
                if (added.Count == 0) return;
                // Books the plan lists that the device doesn't have yet are new: they join Books.plist (their files come as assets).
                string shelf = Path.Combine(media, "Books", "Books.plist");
                NSDictionary shelfRoot = File.Exists(shelf) ? PropertyListParser.Parse(shelf) as NSDictionary ?? new NSDictionary() : new NSDictionary();
                List<NSObject> all = new List<NSObject>((shelfRoot.ObjectForKey("Books") as NSArray ?? new NSArray()).OfType<NSObject>());
                all.AddRange(added);
                shelfRoot["Books"] = new NSArray(all.ToArray());
                Directory.CreateDirectory(Path.GetDirectoryName(shelf));
                File.WriteAllText(shelf, shelfRoot.ToXmlPropertyList());
            }

            private NSDictionary ReadAnchors() => File.Exists(AnchorsPath) ? PropertyListParser.Parse(AnchorsPath) as NSDictionary ?? new NSDictionary() : new NSDictionary();

            private void Fail(long code, string description)
            {
                NSDictionary parms = new NSDictionary();
                parms["ErrorCode"] = new NSNumber(code);
                parms["ErrorDescription"] = new NSString(description);
                Reply("SyncFailed", parms);
            }

            private void Reply(string command, string key, NSObject value) => Reply(command, Dict(key, value));

            private void Reply(string command, NSDictionary parms)
            {
                NSDictionary message = new NSDictionary();
                message["Command"] = new NSString(command);
                message["Params"] = parms;
                Send(message);
            }

            private static NSDictionary Dict(string key, NSObject value)
            {
                NSDictionary dic = new NSDictionary();
                dic[key] = value;
                return dic;
            }

            private static long Num(NSDictionary item, string key) => (item?.ObjectForKey(key) as NSNumber)?.ToLong() ?? 0;

            private static string Text(NSDictionary item, string key) => item?.ObjectForKey(key)?.ToString() ?? "";

            private static int Exec(SqliteConnection db, string sql, params object[] parms)
            {
                using (SqliteCommand cmd = Command(db, sql, parms)) return cmd.ExecuteNonQuery();
            }

            private static object Scalar(SqliteConnection db, string sql, params object[] parms)
            {
                using (SqliteCommand cmd = Command(db, sql, parms)) return cmd.ExecuteScalar();
            }

            private static SqliteCommand Command(SqliteConnection db, string sql, object[] parms)
            {
                SqliteCommand cmd = new SqliteCommand(sql, db);
                for (int i = 0; i + 1 < parms.Length; i += 2) cmd.Parameters.AddWithValue((string)parms[i], parms[i + 1]);
                return cmd;
            }

            #region Photos
            // The photo library: photos (ZGENERICASSET, with ZADDITIONALASSETATTRIBUTES), albums (ZGENERICALBUM) and the album-photo
            // table Z_nASSETS (its name changes with the database version: the one with an ALBUMS and an ASSETS column); a new
            // device's library is made by new-device.sh with the plain schema (Photos.sql). Synced photos have ZSAVEDASSETTYPE 256
            // and their files in PhotoData/Sync/100SYNCF; synced albums have ZKIND 1550. A photo's file comes as the file itself or as an airlock file: the original, its
            // thumbnails and a big-endian index ending in "imth", whose third number is the original's length; the thumbnails
            // are kept as the photo's PhotoData/Thumbnails/V2/<photo path>/Thumbs.ithmb.
            private const string PhotoDataclass = "Photo";
            private const string SyncedPhotoFolder = "PhotoData/Sync/100SYNCF";
            /// <summary>Seconds from 1904 (the plan's dates) to 2001 (the database's).</summary>
            private const long From1904To2001 = 3061152000L;
            private readonly List<string> pendingPhotos = new List<string>();

            private string PhotoLibraryPath => Path.Combine(media, "PhotoData", "Photos.sqlite");

            /// <summary>
            /// The plan lists every photo and album synced to the device. Synced photos and albums it doesn't list are removed
            /// (the photos with their files); listed photos the device lacks are added and wait for their files; each listed
            /// album holds the listed photos it names.
            /// </summary>
            private void ApplyPhotos(NSDictionary plan)
            {
                List<NSDictionary> updates = (plan.ObjectForKey("updates") as NSArray ?? new NSArray()).OfType<NSDictionary>().ToList();
                List<NSDictionary> assets = updates.Where(u => Text(u, "itemType") == "Asset").ToList();
                List<NSDictionary> albums = updates.Where(u => Text(u, "itemType") == "Album").ToList();
                WithPhotoLibrary(db =>
                {
                    HashSet<string> listed = new HashSet<string>(assets.Select(a => Text(a, "uuid").ToUpperInvariant()));
                    Dictionary<string, long> photos = new Dictionary<string, long>();
                    foreach (object[] row in Rows(db, "select Z_PK, ZUUID, ZSAVEDASSETTYPE, ZDIRECTORY, ZFILENAME from ZGENERICASSET"))
                    {
                        string uuid = UuidText(row[1]);
                        if (Convert.ToInt64(row[2] ?? 0L) == 256 && !listed.Contains(uuid))
                        {
                            DeletePhoto(db, (long)row[0], row[3] as string, row[4] as string);
                        }
                        else if (uuid.Length > 0)
                        {
                            photos[uuid] = (long)row[0];
                        }
                    }
                    foreach (NSDictionary asset in assets.Where(a => !photos.ContainsKey(Text(a, "uuid").ToUpperInvariant())))
                    {
                        photos[Text(asset, "uuid").ToUpperInvariant()] = InsertPhoto(db, asset);
                        pendingPhotos.Add(Text(asset, "uuid"));
                    }

                    string[] join = PhotoJoinTable(db);
                    HashSet<string> listedAlbums = new HashSet<string>(albums.Select(a => Text(a, "uuid").ToUpperInvariant()).Where(u => u.Length > 0));
                    foreach (object[] row in Rows(db, "select Z_PK, ZUUID from ZGENERICALBUM where ZKIND = 1550"))
                    {
                        if (!listedAlbums.Contains(UuidText(row[1])))
                        {
                            Exec(db, "delete from " + join[0] + " where " + join[1] + " = @a", "@a", row[0]);
                            Exec(db, "delete from ZGENERICALBUM where Z_PK = @a", "@a", row[0]);
                        }
                    }
                    foreach (NSDictionary album in albums)
                    {
                        long kind = Num(album, "subclass") == 5 ? 1552 : 1550;
                        string uuid = Text(album, "uuid");
                        object key = uuid.Length == 0 ? null : Rows(db, "select Z_PK, ZUUID from ZGENERICALBUM where ZKIND = @k", "@k", kind)
                            .Where(r => UuidText(r[1]) == uuid.ToUpperInvariant()).Select(r => r[0]).FirstOrDefault();
                        if (key == null)
                        {
                            Exec(db, "insert into ZGENERICALBUM (ZKIND, ZTITLE, ZUUID) values (@k, @t, @u)", "@k", kind, "@t", Text(album, "albumName"),
                                "@u", uuid.Length > 0 ? uuid : Guid.NewGuid().ToString().ToUpperInvariant());
                            key = Scalar(db, "select last_insert_rowid()");
                        }
                        else
                        {
                            Exec(db, "update ZGENERICALBUM set ZTITLE = @t where Z_PK = @a", "@t", Text(album, "albumName"), "@a", key);
                        }
                        Exec(db, "delete from " + join[0] + " where " + join[1] + " = @a", "@a", key);
                        long position = 0;
                        foreach (NSObject member in album.ObjectForKey("assetUUIDs") as NSArray ?? new NSArray())
                        {
                            long photo;
                            if (!photos.TryGetValue(member.ToString().ToUpperInvariant(), out photo)) continue;
                            position++;
                            if (join[3] == null) Exec(db, "insert into " + join[0] + " (" + join[1] + ", " + join[2] + ") values (@a, @p)", "@a", key, "@p", photo);
                            else Exec(db, "insert into " + join[0] + " (" + join[1] + ", " + join[2] + ", " + join[3] + ") values (@a, @p, @n)", "@a", key, "@p", photo, "@n", position);
                        }
                    }
                });
            }

            /// <summary>A new synced photo, without its file yet.</summary>
            private static long InsertPhoto(SqliteConnection db, NSDictionary asset)
            {
                long modified = Num(asset, "modificationDate") - From1904To2001;
                long created = asset.ObjectForKey("exposureDate") != null ? Num(asset, "exposureDate") - From1904To2001 : modified;
                Exec(db, "insert into ZADDITIONALASSETATTRIBUTES (ZORIGINALFILENAME, ZORIGINALFILESIZE) values (@n, 0)",
                    "@n", asset.ObjectForKey("originalFileName")?.ToString());
                object attributes = Scalar(db, "select last_insert_rowid()");
                Exec(db, "insert into ZGENERICASSET (ZKIND, ZKINDSUBTYPE, ZSAVEDASSETTYPE, ZHASADJUSTMENTS, ZADDITIONALATTRIBUTES, ZDATECREATED, ZMODIFICATIONDATE, ZDURATION, ZUUID) "
                    + "values (@kind, 0, 256, 0, @attr, @created, @modified, 0, @uuid)", "@kind", (asset.ObjectForKey("isVideo") as NSNumber)?.ToBool() == true ? 1 : 0,
                    "@attr", attributes, "@created", created, "@modified", modified, "@uuid", Text(asset, "uuid"));
                return (long)Scalar(db, "select last_insert_rowid()");
            }

            private void DeletePhoto(SqliteConnection db, long key, string directory, string fileName)
            {
                string file = directory == null || fileName == null ? null : Path.Combine(media, directory.Trim('/'), fileName);
                if (file != null && File.Exists(file)) File.Delete(file);
                string[] join = PhotoJoinTable(db);
                Exec(db, "delete from " + join[0] + " where " + join[2] + " = @p", "@p", key);
                Exec(db, "delete from ZADDITIONALASSETATTRIBUTES where Z_PK = (select ZADDITIONALATTRIBUTES from ZGENERICASSET where Z_PK = @p)", "@p", key);
                Exec(db, "delete from ZGENERICASSET where Z_PK = @p", "@p", key);
            }

            /// <summary>A new photo's file arrived (it is put in the synced photos' folder), or could not be sent (the photo goes).</summary>
            private void PhotoAssetDone(NSDictionary parms)
            {
                string uuid = Text(parms, "AssetID");
                pendingPhotos.Remove(uuid);
                string assetPath = parms.ObjectForKey("AssetPath")?.ToString();
                WithPhotoLibrary(db =>
                {
                    object[] row = Rows(db, "select a.Z_PK, b.ZORIGINALFILENAME, a.ZUUID from ZGENERICASSET a left join ZADDITIONALASSETATTRIBUTES b on a.ZADDITIONALATTRIBUTES = b.Z_PK")
                        .FirstOrDefault(r => UuidText(r[2]) == uuid.ToUpperInvariant());
                    if (row == null) return;
                    long key = (long)row[0];
                    if (assetPath == null)
                    {
                        DeletePhoto(db, key, null, null);
                        return;
                    }
                    string staged = Path.Combine(media, assetPath.Trim('/'));
                    byte[] thumbnails;
                    byte[] data = AirlockOriginal(File.ReadAllBytes(staged), out thumbnails);
                    File.Delete(staged);
                    string extension = Path.GetExtension(row[1] as string ?? "");
                    if (extension.Length == 0) extension = Path.GetExtension(staged) == ".that" ? ".JPG" : Path.GetExtension(staged);
                    string fileName = string.Format("IMG_{0:D4}{1}", key, extension.ToUpperInvariant());
                    Directory.CreateDirectory(Path.Combine(media, SyncedPhotoFolder));
                    File.WriteAllBytes(Path.Combine(media, SyncedPhotoFolder, fileName), data);
                    if (thumbnails != null)
                    {
                        string folder = Path.Combine(media, "PhotoData", "Thumbnails", "V2", SyncedPhotoFolder, fileName);
                        Directory.CreateDirectory(folder);
                        File.WriteAllBytes(Path.Combine(folder, "Thumbs.ithmb"), thumbnails);
                    }
                    Exec(db, "update ZGENERICASSET set ZDIRECTORY = @d, ZFILENAME = @f where Z_PK = @p", "@d", SyncedPhotoFolder, "@f", fileName, "@p", key);
                    Exec(db, "update ZADDITIONALASSETATTRIBUTES set ZORIGINALFILESIZE = @s where Z_PK = (select ZADDITIONALATTRIBUTES from ZGENERICASSET where Z_PK = @p)",
                        "@s", (long)data.Length, "@p", key);
                });
            }

            /// <summary>The original and the thumbnails in an airlock file; any other file is the photo itself (no thumbnails).</summary>
            private static byte[] AirlockOriginal(byte[] data, out byte[] thumbnails)
            {
                int n = data.Length;
                thumbnails = null;
                if (n < 36 || System.Text.Encoding.ASCII.GetString(data, n - 4, 4) != "imth") return data;
                int indexStart = n - (BigEndian(data, n - 12) - BigEndian(data, n - 32));
                int length = indexStart >= 0 && indexStart + 12 <= n ? BigEndian(data, indexStart + 8) : -1;
                if (length <= 0 || length > indexStart) throw new InvalidDataException("The airlock file's index is wrong.");
                thumbnails = data.Skip(length).Take(indexStart - length).ToArray();
                return data.Take(length).ToArray();
            }

            private static int BigEndian(byte[] data, int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];

            /// <summary>The album-photo table and its album, photo and order columns (no order column: null).</summary>
            private static string[] PhotoJoinTable(SqliteConnection db)
            {
                foreach (object[] table in Rows(db, "select name from sqlite_master where type = 'table' and (name like 'Z__ASSETS' or name like 'Z___ASSETS')"))
                {
                    List<string> columns = Rows(db, "PRAGMA table_info('" + table[0] + "')").Select(c => c[1].ToString()).ToList();
                    string album = columns.Find(c => c.Contains("ALBUMS")), photo = columns.Find(c => c.Contains("ASSETS") && !c.Contains("FOK"));
                    if (album != null && photo != null) return new[] { table[0].ToString(), album, photo, columns.Find(c => c.Contains("FOK")) };
                }
                throw new InvalidDataException("The photo library has no album-photo table.");
            }

            /// <summary>A uuid as text, upper case; a 16-byte uuid is read as a Guid.</summary>
            private static string UuidText(object value)
            {
                byte[] bytes = value as byte[];
                if (bytes != null && bytes.Length == 16) return new Guid(bytes).ToString().ToUpperInvariant();
                return value == null || value is DBNull ? "" : value.ToString().ToUpperInvariant();
            }

            private void WithPhotoLibrary(Action<SqliteConnection> work)
            {
                using (SqliteConnection db = new SqliteConnection("Data Source=" + PhotoLibraryPath + ";Version=3;"))
                {
                    db.Open();
                    using (SqliteTransaction transaction = db.BeginTransaction())
                    {
                        work(db);
                        transaction.Commit();
                    }
                }
            }

            private static List<object[]> Rows(SqliteConnection db, string sql, params object[] parms)
            {
                List<object[]> rows = new List<object[]>();
                using (SqliteCommand cmd = Command(db, sql, parms))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows;
            }
            #endregion
        }
    }
}
