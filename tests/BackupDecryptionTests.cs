using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BriviTec.Plist;
using LormeMex.Parsers.Backup;
using LormeMex.Parsers.Backup.Decryption;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Encrypted backups made here as iTunes makes them: iOS 4 and later wrap each file key with a
    /// protection-class key kept, wrapped by the password, in Manifest.plist's BackupKeyBag; older
    /// backups keep AuthData in Manifest.plist and encrypted .mdinfo/.mddata pairs.
    /// </summary>
    public class BackupDecryptionTests
    {
        private static readonly byte[] SmsDb = Encoding.ASCII.GetBytes("SQLite format 3\0 pretend sms database!");

        private static byte[] Random(int length)
        {
            byte[] bytes = new byte[length];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            return bytes;
        }

        private static byte[] Aes(byte[] key, byte[] iv, byte[] data, bool pad)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = pad ? PaddingMode.PKCS7 : PaddingMode.None;
                using (var enc = aes.CreateEncryptor(key, iv))
                {
                    return enc.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>RFC 3394 key wrap.</summary>
        private static byte[] Wrap(byte[] kek, byte[] key)
        {
            int n = key.Length / 8;
            byte[] a = Enumerable.Repeat((byte)0xA6, 8).ToArray();
            byte[][] r = Enumerable.Range(0, n).Select(i => key.Skip(8 * i).Take(8).ToArray()).ToArray();
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var enc = aes.CreateEncryptor(kek, null))
                {
                    for (int j = 0; j < 6; j++)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            byte[] b = enc.TransformFinalBlock(a.Concat(r[i]).ToArray(), 0, 16);
                            ulong t = (ulong)(n * j + i + 1);
                            a = b.Take(8).Select((x, k) => (byte)(x ^ (byte)(t >> (8 * (7 - k))))).ToArray();
                            r[i] = b.Skip(8).ToArray();
                        }
                    }
                }
            }
            return a.Concat(r.SelectMany(x => x)).ToArray();
        }

        private static byte[] Tlv(string tag, byte[] value)
        {
            byte[] length = Enumerable.Reverse(BitConverter.GetBytes(value.Length)).ToArray();
            return Encoding.ASCII.GetBytes(tag).Concat(length).Concat(value).ToArray();
        }

        private static byte[] BigEndian(int value)
        {
            return Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray();
        }

        [Fact]
        public void DecriptionAbove4NeedsTheBackupPasswordToDecryptAFile()
        {
            byte[] salt = Random(20), classKey = Random(32), fileKey = Random(32);
            byte[] passcodeKey = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes("secret"), salt, 10).GetBytes(32);
            byte[] keybag = Tlv("VERS", BigEndian(3)).Concat(Tlv("TYPE", BigEndian(1))).Concat(Tlv("UUID", Random(16)))
                .Concat(Tlv("WRAP", BigEndian(0))).Concat(Tlv("SALT", salt)).Concat(Tlv("ITER", BigEndian(10)))
                .Concat(Tlv("UUID", Random(16))).Concat(Tlv("CLAS", BigEndian(3))).Concat(Tlv("WRAP", BigEndian(2)))
                .Concat(Tlv("KTYP", BigEndian(0))).Concat(Tlv("WPKY", Wrap(passcodeKey, classKey))).ToArray();
            var backup = new TestBackup();
            PListReadWrite.writeXml(new Dictionary<string, object> {
                { "BackupKeyBag", keybag }, { "IsEncrypted", true }, { "Lockdown", new Dictionary<string, object> { { "ProductVersion", "7.1" } } } },
                Path.Combine(backup.Folder, "Manifest.plist"));
            byte[] encryptionKey = new byte[] { 3, 0, 0, 0 }.Concat(Wrap(classKey, fileKey)).ToArray();
            backup.AddFile("HomeDomain", "Library/SMS/sms.db", Aes(fileKey, new byte[16], SmsDb, true), encryptionKey, 3);
            backup.WriteManifest();
            MBFileRecord record = new ManifestManage(null, backup.Folder, Path.Combine(backup.Folder, "Manifest.mbdb")).GetBackupFiles("sms.db", "HomeDomain").Single();
            string plain = Path.Combine(backup.Folder, "sms.db");

            var decryption = new DecriptionAbove4(backup.Folder);
            Assert.False(decryption.VerifyPassword("wrong"));
            // Without the password the file keys stay wrapped and the copy comes out empty.
            decryption.DecryptSingleFile(record, null, plain);
            Assert.Empty(File.ReadAllBytes(plain));

            Assert.True(decryption.VerifyPassword("secret"));
            decryption.DecryptSingleFile(record, null, plain);
            Assert.Equal(SmsDb, File.ReadAllBytes(plain));
        }

        /// <summary>unknown(2), length(2), IV(16), 48 bytes under authKey holding the data key, then the data under that key.</summary>
        private static byte[] Blob(byte[] authKey, byte[] data)
        {
            byte[] iv = Random(16), dataKey = Random(32);
            return new byte[] { 0, 1, 0, 48 }.Concat(iv).Concat(Aes(authKey, iv, dataKey.Concat(Random(16)).ToArray(), false))
                .Concat(Aes(dataKey, iv, data, true)).ToArray();
        }

        [Fact]
        public void DecriptionBelow4NeedsTheBackupPasswordToDecryptAFile()
        {
            byte[] salt = Random(8), iv = Random(16), authKey = Random(32);
            byte[] passwordKey = new Rfc2898DeriveBytes("secret", salt, 2000).GetBytes(32);
            byte[] authPlain = authKey.Concat(SHA1.Create().ComputeHash(authKey)).Concat(new byte[12]).ToArray();
            var backup = new TestBackup();
            PListReadWrite.writeXml(new Dictionary<string, object> {
                { "IsEncrypted", true }, { "AuthData", salt.Concat(iv).Concat(Aes(passwordKey, iv, authPlain, false)).ToArray() } },
                Path.Combine(backup.Folder, "Manifest.plist"));
            string mdinfo = Path.Combine(backup.Folder, TestBackup.Key("HomeDomain", "Library/SMS/sms.db") + ".mdinfo");
            byte[] metadata = PListReadWrite.writeBinary(new Dictionary<string, object> { { "Domain", "HomeDomain" }, { "Path", "Library/SMS/sms.db" } });
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "IsEncrypted", true }, { "Metadata", Blob(authKey, metadata) } }, mdinfo);
            File.WriteAllBytes(Path.ChangeExtension(mdinfo, "mddata"), Blob(authKey, SmsDb));
            string plain = Path.Combine(backup.Folder, "sms.db");

            var decryption = new DecriptionBelow4(backup.Folder);
            Assert.False(decryption.VerifyPassword("wrong"));
            Assert.True(decryption.VerifyPassword("secret"));
            decryption.DecryptSingleFile(null, mdinfo, plain);

            Assert.Equal(SmsDb, File.ReadAllBytes(plain));
        }
    }
}
