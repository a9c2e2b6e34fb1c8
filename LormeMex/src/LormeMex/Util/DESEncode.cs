/*
 * Encrypts and decrypts strings with DES in CBC mode. The key is the first eight characters of the
 * shared static key, which the Key property can replace at run time, and those same eight bytes
 * also serve as the IV. DesEncrypt turns UTF-8 text into Base64 ciphertext and DesDecrypt reverses
 * it, so a value only round-trips while both calls see the same key. Either method returns an
 * empty string on a caught failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LormeMex.Util
{
    /// <summary>
    /// 常规加密解密算法
    /// </summary>
    public static class DESEncode
    {
        #region des加密

        /// <summary>
        /// Read on every call, so setting Key affects all later calls. It needs at least eight
        /// characters, or Substring throws before any try block is reached.
        /// </summary>
        private static string key = "KEY_PLACEHOLDER";

        /// <summary>
        /// 密钥
        /// </summary>
        public static string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// des解码
        /// </summary>
        /// <param name="decryptString">解码字符串</param>
        /// <returns>解码字符串</returns>
        public static string DesDecrypt(string decryptString)
        {
            string decrypted = "";
            // Decryption never sets Mode or Padding, so it relies on the provider defaults (CBC,
            // PKCS7) matching what DesEncrypt writes.
            byte[] keyArr = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] ivBuffer = keyArr;
            byte[] encryptedBuffer = null;
            try
            {
                encryptedBuffer = Convert.FromBase64String(decryptString);
            }
            catch (Exception)
            {

                // Null or malformed Base64 input ends here with an empty string.
                return decrypted;
            }

            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();


            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    CryptoStream cryptStream = new CryptoStream(stream, DES.CreateDecryptor(keyArr, ivBuffer), CryptoStreamMode.Write);
                    cryptStream.Write(encryptedBuffer, 0, encryptedBuffer.Length);
                    // A wrong key or corrupt padding throws here and is swallowed by the catch
                    // below, leaving the result empty.
                    cryptStream.FlushFinalBlock();

                    decrypted = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch { }


            return decrypted;
        }



        /// <summary>
        /// 对字符加密
        /// </summary>
        /// <param name="encryptString">加密字符</param>
        /// <returns>返回加密后的字符串，如出问题则返回空值（“”）</returns>
        public static string DesEncrypt(string encryptString)
        {
            string encrypted = "";
            byte[] keyARR = Encoding.UTF8.GetBytes(key.Substring(0, 8)); //使用key前8位字符为密钥
            byte[] ivBuffer = keyARR;
            byte[] encryptedBuffer = Encoding.UTF8.GetBytes(encryptString); //转换为字节数组形式

            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

            DES.Mode = CipherMode.CBC;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    CryptoStream cryptStream = new CryptoStream(stream, DES.CreateEncryptor(keyARR, ivBuffer), CryptoStreamMode.Write);
                    cryptStream.Write(encryptedBuffer, 0, encryptedBuffer.Length);
                    // Output is padded to whole 8-byte blocks: "abc" (3 bytes) becomes 8 bytes,
                    // which is a 12-character Base64 string; an empty input still yields one full
                    // 8-byte block.
                    cryptStream.FlushFinalBlock();

                    encrypted = Convert.ToBase64String(stream.ToArray());
                }
            }
            catch
            {
            }


            return encrypted;
        }
        #endregion
    }
}
