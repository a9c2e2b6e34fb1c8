/*
 * Decrypts files from a backup layout in which each file has a metadata plist and a companion
 * .mddata file holding its contents. VerifyPassword derives a key from the password and the
 * manifest's AuthData, checks it, and keeps the recovered 32-byte auth_key. DecryptSingleFile then
 * passes that key to Decrypt_Blob for both the metadata and the contents. For an encrypted backup,
 * VerifyPassword must therefore succeed before any file is extracted.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using LormeMex.Parsers.iCloud.Decryption;
using IPhoneConnector;
using System.Collections.Generic;

namespace LormeMex.Parsers.Backup.Decryption
{
    public class DecriptionBelow4 : AbstractDecription
    {
        /// <summary>
        /// Filled by VerifyPassword and read by Decrypt_Blob. It is overwritten from the decrypted
        /// AuthData even when the hash check that follows fails.
        /// </summary>
        byte[] auth_key = new byte[32];

        public DecriptionBelow4( string backupDirPath )
        {
            backupFileDir = backupDirPath;
            GetManifest();

        }

        /// <summary>
        /// The blob starts with two big-endian 16-bit fields, then a 16-byte IV at offset 4, a
        /// 48-byte wrapped key at offset 20, and ciphertext from offset 68. For example, a 100-byte
        /// blob leaves 32 bytes of ciphertext.
        /// </summary>
        private byte[] Decrypt_Blob(byte[] blob, byte[] auth_key)
        {
            byte[] b1 = new byte[2];
            System.Array.Copy(blob, 0, b1, 0, 2);
            ushort Unk1 = BigEndianBitConverter.ToUInt16(b1, 0);

            byte[] b2 = new byte[2];
            System.Array.Copy(blob, 2, b2, 0, 2);
            ushort necrypted_classkey_len = BigEndianBitConverter.ToUInt16(b2, 0);

            byte[] aes_iv = new byte[16];
            System.Array.Copy(blob, 4, aes_iv, 0, 16);

            byte[] cupcake = new byte[48];
            System.Array.Copy(blob, 20, cupcake, 0, 48);

            // The 48-byte block is decrypted with auth_key. Its first 32 bytes become the payload
            // key, and the payload reuses the same IV.
            byte[] inline = AES_CBC.AESDecryptCBC(cupcake, auth_key, aes_iv, false);

            byte[] tmpkey = new byte[32];
            System.Array.Copy(inline, 0, tmpkey, 0, 32);

            int len = blob.Length - 68;
            byte[] buff = new byte[len];
            System.Array.Copy(blob, 68, buff, 0, len);

            return AES_CBC.AESDecryptCBC(buff, tmpkey, aes_iv, true);
        }


        public override void DecryptSingleFile(MBFileRecord record, string sourePath, string targetPath) {
            FileInfo file = new System.IO.FileInfo(sourePath);
            if (file != null) {
                ExtractSingleFile(file, targetPath);
            }
        }

        /// <summary>
        /// The metadata plist lives at the source path, and its contents sit beside it with the
        /// extension replaced: dir/x.abc becomes dir/x.mddata.
        /// </summary>
        private void ExtractSingleFile(FileInfo fileinfo,string targetPath)
        {
            string manifest_file = fileinfo.FullName;
            string mddata_file = Path.ChangeExtension( fileinfo.FullName, "mddata");

            // This local dictionary is the per-file plist, and it hides the inherited backup
            // manifestDic.
            Dictionary<string, object> manifestDic = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(manifest_file);
            byte[] metadata = null;
            if (manifestDic != null)
            {
                if (manifestDic.ContainsKey("Metadata")) {

                    metadata = (byte[])manifestDic["Metadata"];
                }

                // Metadata and contents are decrypted only when the per-file plist has IsEncrypted
                // set to true.
                if (manifestDic.ContainsKey("IsEncrypted")
                    && (bool)manifestDic["IsEncrypted"])
                {
                    metadata = Decrypt_Blob(metadata, auth_key);
                }
            }


            Dictionary<string, object> metaDic = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(metadata);

            byte[] buff = File.ReadAllBytes(mddata_file);
            if (manifestDic != null
                && manifestDic.ContainsKey("IsEncrypted")
                && (bool)manifestDic["IsEncrypted"])
            {
                buff = Decrypt_Blob(buff, auth_key);
            }

            // The target is written only when the metadata parses to a dictionary that has a Path
            // entry.
            if (buff != null && metaDic != null && metaDic.ContainsKey("Path"))
            {
                File.WriteAllBytes(targetPath, buff);
            }
        }


        private void GetManifest()
        {
            if (!string.IsNullOrEmpty(backupFileDir))
            {
                string manifestPath = Path.Combine(backupFileDir, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    manifestDic = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(manifestPath);
                }
            }
        }

        public override bool VerifyPassword(string password)
        {
            // Returns false for an empty password, an unencrypted backup, or a manifest without
            // AuthData.
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            bool ret = false;
            if (manifestDic != null
                && manifestDic.ContainsKey("IsEncrypted")
                && Convert.ToBoolean(manifestDic["IsEncrypted"])
                && manifestDic.ContainsKey("AuthData"))
            {
                byte[] b = (byte[])manifestDic["AuthData"];

                // AuthData holds an 8-byte salt, then a 16-byte IV, then the encrypted block from
                // offset 24.
                byte[] authDataSalt = new byte[8];
                System.Array.Copy(b, 0, authDataSalt, 0, 8);

                byte[] aesIV = new byte[16];
                System.Array.Copy(b, 8, aesIV, 0, 16);


                // Rfc2898DeriveBytes (HMAC-SHA1 by default) runs 2000 iterations to stretch the
                // password into a 32-byte AES key.
                var derive = new Rfc2898DeriveBytes( password, authDataSalt, 2000);
                var aesKey = derive.GetBytes(32);

                int len = b.Length - 24;
                byte[] authInline = new byte[len];
                System.Array.Copy(b, 24, authInline, 0, len);

                byte[] authData = null;
                try
                {
                    authData = AES_CBC.AESDecryptCBC( authInline, aesKey, aesIV, false);

                }
                catch (Exception)
                {
                    this.password = "";
                    return false;
                }

                // The decrypted block holds the 32-byte auth key followed by its 20-byte SHA-1
                // digest. The password is correct when the recomputed digest matches.
                System.Array.Copy(authData, 0, auth_key, 0, 32);

                byte[] hashed_auth = SHA1.Create().ComputeHash(auth_key);

                byte[] authSha1_1 = new byte[20];
                System.Array.Copy(authData, 32, authSha1_1, 0, 20);

                if (CompareBytes(hashed_auth, authSha1_1))
                {
                    ret = true;
                }
            }

            // Only a verified password is kept; every failure past the first check stores an empty
            // string.
            if (ret)
            {
                this.password = password;
                return ret;
            }
            else
            {
                this.password = "";
                return ret;
            }
        }


    }
}
