/*
 * Encrypts strings with DES in CBC mode to Base64 text, decrypts such text back, and formats bytes
 * as hex. Both cipher methods read the shared static key at call time. They use the UTF-8 bytes of
 * its first eight characters as both the DES key and the IV, so ciphertext decrypts only while the
 * same Key value is set. Errors inside the crypto streams, and invalid Base64 given to DesDecrypt,
 * yield an empty string instead of an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace BriviTec.Tool
{
    /// <summary>
    /// Custom DES Encode
    /// </summary>
    public static class CustomDESEncode
    {
        //==================================
        //Key字段
        //==================================
        private static string key = "PLACEHOLDER_DES_KEY";

        public static string Key
        {
            get
            {
                return key;
            }
            set
            {
                // Values shorter than eight characters are swapped for a fixed fallback, so that
                // key.Substring(0, 8) in DesEncrypt and DesDecrypt has enough characters to take.
                if (value.Length >= 8)
                    key = value;
                else
                    key = "PLACEHOLDER_FALLBACK_KEY";
            }
        }
        ////==================================
        //// Byte 数据转换为16进制
        ////==================================
        public static string ByteToHexString(byte[] data)
        {
            string st = "";
            // Builds lowercase hex, two digits per byte with no separator; e.g. {10, 255} gives
            // "a" padded to "0a", then "ff", so "0aff".
            for (int i = 0; i < data.Length; i++)
            {
                string v = Convert.ToString(data[i], 16);
                if (v.Length == 1)
                {
                    st += "0" + v;
                }
                else
                {
                    st += v;
                }
            }
            return st;
        }

        ////==================================
        //// 加密
        ////==================================
        public static string DesEncrypt(string encryptString)
        {
            string retval = "";

            byte[] IV = System.Text.UTF8Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] Key = IV;
            byte[] inputByteArray = System.Text.UTF8Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            desProvider.Mode = CipherMode.CBC;

            try
            {
                using (MemoryStream encryptStream = new MemoryStream())
                {
                    CryptoStream cs = new CryptoStream(encryptStream, desProvider.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock pads and writes the last block, PKCS7 by default; without it
                    // encryptStream would lack the final block. E.g. 5 input bytes pad to one
                    // 8-byte block, which is 12 Base64 characters, while 8 input bytes gain a
                    // whole padding block, making 16 bytes and 24 characters.
                    cs.FlushFinalBlock();
                    retval = System.Convert.ToBase64String(encryptStream.ToArray());
                }
            }
            catch
            { }
            return retval;
        }
        ////==================================
        //// 解密
        ////==================================
        public static string DesDecrypt(string decryptString)
        {
            string retval = "";
            byte[] IV = System.Text.UTF8Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] Key = IV;

            byte[] inputByteArray = null;

            try
            {
                inputByteArray = System.Convert.FromBase64String(decryptString);
            }
            catch
            {
                return retval;
            }

            // Mode is not set here; DESCryptoServiceProvider defaults to CBC, which matches
            // DesEncrypt.
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();


            try
            {
                using (MemoryStream decryptStream = new MemoryStream())
                {
                    CryptoStream cs = new CryptoStream(decryptStream, desProvider.CreateDecryptor(Key, IV), CryptoStreamMode.Write);
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    retval = Encoding.UTF8.GetString(decryptStream.ToArray());
                }
            }
            catch
            { }

            return retval;
        }
    }
}
