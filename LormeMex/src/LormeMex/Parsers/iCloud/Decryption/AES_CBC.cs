using System;
using System.Security.Cryptography;

namespace LormeMex.Parsers.iCloud.Decryption
{
    /// <summary>
    /// AES-CBC 解密；实例在多次 DecryptCBC 之间保持 CBC 链
    /// </summary>
    public class AES_CBC
    {
        public static readonly byte[] ZERO_IV = new byte[16];

        private readonly ICryptoTransform _decryptor;

        public AES_CBC(byte[] key, byte[] iv, int keySize)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = keySize;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                _decryptor = aes.CreateDecryptor(key, iv);
            }
        }

        /// <summary>
        /// 解密 buf 的前 length 字节（长度为 16 的倍数），不去除填充
        /// </summary>
        public byte[] DecryptCBC(byte[] buf, int length)
        {
            byte[] result = new byte[length];
            _decryptor.TransformBlock(buf, 0, length, result, 0);
            return result;
        }

        /// <summary>
        /// 一次解密整段数据；padding 为 true 时去除 PKCS7 填充
        /// </summary>
        public static byte[] AESDecryptCBC(byte[] data, byte[] key, byte[] iv, bool padding)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = padding ? PaddingMode.PKCS7 : PaddingMode.None;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
