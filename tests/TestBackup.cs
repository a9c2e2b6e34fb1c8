using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace MacIosService.Tests
{
    /// <summary>
    /// A small iTunes-style backup in a temp folder: each file is stored under SHA1(domain-path)
    /// and listed in Manifest.mbdb, written here byte by byte as iTunes lays it out.
    /// </summary>
    public class TestBackup
    {
        public const string VoicemailSchema = "CREATE TABLE voicemail (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, remote_uid INTEGER, date INTEGER, token TEXT, sender TEXT, callback_num TEXT, duration INTEGER, expiration INTEGER, trashed_date INTEGER, flags INTEGER);";

        public const string AddressBookSchema =
            "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, CreationDate INTEGER, ModificationDate INTEGER, CompositeNameFallback TEXT, ExternalIdentifier TEXT, ExternalModificationTag TEXT, ExternalUUID TEXT, StoreID INTEGER, DisplayName TEXT, ExternalRepresentation BLOB, FirstSortSection TEXT, LastSortSection TEXT, FirstSortLanguageIndex INTEGER, LastSortLanguageIndex INTEGER, PersonLink INTEGER, ImageURI TEXT, IsPreferredName INTEGER, guid TEXT, PhonemeData TEXT);" +
            "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT, guid TEXT);" +
            "CREATE TABLE ABMultiValueLabel (value TEXT, UNIQUE(value));" +
            "CREATE TABLE ABMultiValueEntryKey (value TEXT, UNIQUE(value));" +
            "CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key));";

        public const string AddressBookImagesSchema =
            "CREATE TABLE ABThumbnailImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, format INTEGER, derived_from_format INTEGER, data BLOB);" +
            "CREATE TABLE ABFullSizeImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, crop_x INTEGER, crop_y INTEGER, crop_width INTEGER, data BLOB);";

        public readonly string Folder;
        private readonly List<Entry> _entries = new List<Entry>();

        private class Entry
        {
            public string Domain;
            public string Path;
            public byte[] Hash;
            public long Length;
            public ushort Mode;
            public byte[] EncryptionKey;
            public byte ProtectionClass;
        }

        public TestBackup()
        {
            Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "maciosservice-backup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public static string Key(string domain, string path)
        {
            return Hex(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path)));
        }

        public static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        public static string FileHash(string file)
        {
            return Hex(SHA1.Create().ComputeHash(File.ReadAllBytes(file)));
        }

        public void AddDirectory(string domain, string path)
        {
            _entries.Add(new Entry { Domain = domain, Path = path, Mode = 0x41ED });
        }

        /// <summary>Stores the file; the manifest lists it with the given key (encrypted backups) or none.</summary>
        public string AddFile(string domain, string path, byte[] content, byte[] encryptionKey = null, byte protectionClass = 0)
        {
            string key = Key(domain, path);
            File.WriteAllBytes(System.IO.Path.Combine(Folder, key), content);
            _entries.Add(new Entry
            {
                Domain = domain, Path = path, Mode = 0x81A4, Length = content.Length,
                Hash = SHA1.Create().ComputeHash(content), EncryptionKey = encryptionKey, ProtectionClass = protectionClass
            });
            return key;
        }

        /// <summary>Makes a sqlite database from the statements and stores it as a backup file.</summary>
        public string AddDatabase(string domain, string path, string sql)
        {
            string temp = System.IO.Path.GetTempFileName();
            RunSql(temp, sql);
            string key = AddFile(domain, path, File.ReadAllBytes(temp));
            File.Delete(temp);
            return key;
        }

        public void WriteManifest()
        {
            using (var fs = File.Create(System.IO.Path.Combine(Folder, "Manifest.mbdb")))
            {
                fs.Write(new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 }, 0, 6);
                foreach (Entry e in _entries)
                {
                    WriteString(fs, Encoding.UTF8.GetBytes(e.Domain));
                    WriteString(fs, Encoding.UTF8.GetBytes(e.Path));
                    WriteString(fs, null);
                    WriteString(fs, e.Hash);
                    WriteString(fs, e.EncryptionKey);
                    WriteNumber(fs, e.Mode, 2);
                    WriteNumber(fs, 1000 + _entries.IndexOf(e), 8);
                    WriteNumber(fs, 501, 4);
                    WriteNumber(fs, 501, 4);
                    WriteNumber(fs, 1400000000, 4);
                    WriteNumber(fs, 1400000000, 4);
                    WriteNumber(fs, 1400000000, 4);
                    WriteNumber(fs, e.Length, 8);
                    fs.WriteByte(e.ProtectionClass);
                    fs.WriteByte(0);
                }
            }
        }

        public string PathOf(string domain, string path)
        {
            return System.IO.Path.Combine(Folder, Key(domain, path));
        }

        private static void WriteString(Stream s, byte[] bytes)
        {
            if (bytes == null)
            {
                s.WriteByte(0xFF);
                s.WriteByte(0xFF);
                return;
            }
            WriteNumber(s, bytes.Length, 2);
            s.Write(bytes, 0, bytes.Length);
        }

        private static void WriteNumber(Stream s, long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                s.WriteByte((byte)(value >> (8 * i)));
            }
        }

        public static void RunSql(string database, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + database + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static List<object[]> Query(string database, string sql)
        {
            var rows = new List<object[]>();
            using (var conn = new SqliteConnection("Data Source=" + database + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
