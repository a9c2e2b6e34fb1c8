/*
 * Restores single files from a backup whose Manifest.plist carries a keybag. The constructor reads
 * the plist into the inherited manifestDic and builds the keybag. VerifyPassword must unlock that
 * keybag before DecryptSingleFile can unwrap per-file keys. Each file is read from the backup
 * directory, decrypted with AES-CBC when its record has an encryption key, written to the target
 * and stripped of trailing padding.
 */
using System;
using System.IO;
using System.Collections.Generic;
using LormeMex.Parsers.iCloud.Decryption;

namespace LormeMex.Parsers.Backup.Decryption
{
    public class DecriptionAbove4 : AbstractDecription
    {
        /// <summary>
        /// Stays null when the directory is empty or has no Manifest.plist. VerifyPassword then
        /// rejects every password, and files are copied without decryption.
        /// </summary>
        private LormeMex.Parsers.iCloud.Decryption.Keybag kb;

        public DecriptionAbove4( string backupDirPath )
        {
            backupFileDir = backupDirPath;
            GetManifestAndKeybag();
        }

        /// <summary>
        /// The source path is ignored; the file is located by record.key under the backup
        /// directory.
        /// </summary>
        public override void DecryptSingleFile(MBFileRecord record, string sourePath, string targetPath)
        {
            ExtractSingleFileTotargetFile(record, targetPath);
        }
        

        private void ExtractSingleFileTotargetFile(MBFileRecord record,string targetPath)
        {
            string kbFilePath = Path.Combine(backupFileDir, record.key);
            // When no payload file exists under the record key, nothing is written at all.
            if (File.Exists(kbFilePath))
            {
                using (FileStream fs = File.OpenRead(kbFilePath))
                {

                    using (FileStream outputFilsStream = File.Create( targetPath))
                    {
                        AES_CBC aes = null;

                        if (record.Encryption_Key != null && kb != null)
                        {
                            // The first four bytes of the stored key are skipped. For example, a
                            // 44-byte Encryption_Key yields a 40-byte wrapped key, which is
                            // unwrapped for the file's protection class.
                            int len = record.Encryption_Key.Length - 4;
                            byte[] key = new byte[len];
                            System.Array.Copy(record.Encryption_Key, 4, key, 0, len);
                            var keyData = kb.UnwrapKeyForClass(record.ProtectionClass, key);
                            if (keyData == null || keyData.Length == 0)
                            {
                                // File.Create has already run, so a failed unwrap leaves an empty
                                // target file.
                                return;
                            }
                            aes = new AES_CBC(keyData, AES_CBC.ZERO_IV, 256);
                        }

                        byte[] decrepted = null;
                        while (true)
                        {
                            // The buffer holds the whole file, so the first pass reads everything
                            // and the next read returns 0. decrepted therefore ends as the full
                            // plaintext, or null for an empty file.
                            byte[] buf = new byte[fs.Length];
                            int actualRead = fs.Read(buf, 0, buf.Length);

                            if (actualRead <= 0)
                            {
                                break;
                            }
                            if (aes != null)
                            {
                                decrepted = aes.DecryptCBC(buf, actualRead);
                                buf = decrepted;
                            }
                            outputFilsStream.Write(buf, 0, buf.Length);
                            outputFilsStream.Flush();
                        }
                        if (aes != null)
                        {
                            if (decrepted != null && decrepted.Length != 0)
                            {
                                // The last byte gives the padding length. The file is cut only
                                // when that length is under 17 and the last bytes all equal it.
                                // For example, plaintext ending in five 0x05 bytes loses those
                                // five bytes.
                                byte lastByte = (byte)decrepted[decrepted.Length - 1];
                                int paddingLen = lastByte;
                                if (decrepted.Length >= paddingLen + 1)
                                {
                                    byte[] lastPadding = new byte[paddingLen];
                                    System.Array.Copy(decrepted, decrepted.Length - paddingLen, lastPadding, 0, paddingLen);
                                    byte[] realPadding = new byte[paddingLen];
                                    for (int i = 0; i < paddingLen; i++)
                                    {
                                        realPadding[i] = lastByte;
                                    }
                                    if (paddingLen < 17 && CompareBytes(lastPadding, realPadding))
                                    {
                                        // The padded plaintext has already been written, so the
                                        // trailing bytes are cut off the output stream here.
                                        outputFilsStream.SetLength(decrepted.Length - paddingLen);
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }


        private void GetManifestAndKeybag()
        {
            if (!string.IsNullOrEmpty(backupFileDir))
            {
                string manifestPath = Path.Combine(backupFileDir, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    manifestDic = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(manifestPath);
                    if (manifestDic != null)
                    {
                        kb = new Keybag(manifestDic);
                    }
                }
            }
        }

        public override bool VerifyPassword(string password)
        {
            if (kb == null) {
                return false;
            }
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            bool ret = false;
            try
            {
                // Any exception while unlocking counts as a wrong password.
                ret = kb.UnlockBackupKeybagWithPasscode(password);
            }
            catch (Exception)
            {
                ret = false;
            }
            // A successful unlock keeps the password; a failed unlock stores an empty string. The
            // early returns above leave the field unchanged.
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
