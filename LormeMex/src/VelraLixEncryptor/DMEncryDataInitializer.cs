using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace VelraLixEncryptor
{
    /// <summary>
    /// 客户端下发的加密配置：导出媒体、照片时据此写加密副本
    /// </summary>
    public class DMEncryDataInitializer
    {
        private static readonly DMEncryDataInitializer _instence = new DMEncryDataInitializer();

        private DMEncryDataInitializer()
        {
        }

        public static DMEncryDataInitializer getInstence()
        {
            return _instence;
        }

        public byte[] ProtectPrePem { get; set; }

        public byte[] KeybagData { get; set; }

        public byte[] PersistentKey { get; set; }

        /// <summary>
        /// 公钥（PEM 文本）
        /// </summary>
        public string PubString { get; set; }

        public bool isEncrypt { get; set; }

        /// <summary>
        /// 各类数据的加密开关（按位）
        /// </summary>
        public long stateL { get; set; }

        /// <summary>
        /// 该类数据（0 照片，1 音乐，2 影片，5 播客，6 iTunesU，8 有声书，9 铃声）是否要加密：stateL 的第 modelType 位
        /// </summary>
        public bool GetStateWithModel(int modelType)
        {
            return modelType >= 0 && modelType < 64 && ((stateL >> modelType) & 1) == 1;
        }

        /// <summary>
        /// 加密副本的写入流。文件格式："VLXE"，数据类型 (int32)，RSA-OAEP 加密的 AES 密钥与 IV 的长度 (int32) 及内容，
        /// 其后为 AES-256-CBC (PKCS7) 密文。AES 密钥每个文件随机生成，只有持有私钥的客户端能解开。
        /// </summary>
        public Stream CreateEncryptStream(Stream output, int modelType)
        {
            if (string.IsNullOrEmpty(PubString))
            {
                throw new InvalidOperationException("No export key has been set.");
            }
            byte[] wrapped;
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPublicKey(PubString));
                byte[] keyAndIv = new byte[aes.Key.Length + aes.IV.Length];
                Buffer.BlockCopy(aes.Key, 0, keyAndIv, 0, aes.Key.Length);
                Buffer.BlockCopy(aes.IV, 0, keyAndIv, aes.Key.Length, aes.IV.Length);
                wrapped = rsa.Encrypt(keyAndIv, true);
            }
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(Encoding.ASCII.GetBytes("VLXE"));
            writer.Write(modelType);
            writer.Write(wrapped.Length);
            writer.Write(wrapped);
            writer.Flush();
            return new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);
        }

        /// <summary>
        /// PEM 公钥："PUBLIC KEY" (SubjectPublicKeyInfo) 或 "RSA PUBLIC KEY" (PKCS#1)
        /// </summary>
        private static RSAParameters ReadPublicKey(string pem)
        {
            string base64 = Regex.Replace(Regex.Replace(pem, "-----[^-]*-----", ""), "\\s", "");
            byte[] der = Convert.FromBase64String(base64);
            int pos = 0;
            ReadHeader(der, ref pos, 0x30);
            if (der[pos] == 0x30)
            {
                // SubjectPublicKeyInfo：跳过算法标识，进入 BIT STRING 中的 RSAPublicKey
                int algorithmLength = ReadHeader(der, ref pos, 0x30);
                pos += algorithmLength;
                ReadHeader(der, ref pos, 0x03);
                pos++;
                ReadHeader(der, ref pos, 0x30);
            }
            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = ReadInteger(der, ref pos);
            parameters.Exponent = ReadInteger(der, ref pos);
            return parameters;
        }

        /// <summary>
        /// 读 DER 的标记与长度，返回内容长度，pos 移到内容开头
        /// </summary>
        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
            {
                throw new CryptographicException("Unexpected key data.");
            }
            int length = der[pos++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | der[pos++];
                }
            }
            return length;
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            int start = pos;
            pos += length;
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }
            byte[] value = new byte[length];
            Buffer.BlockCopy(der, start, value, 0, length);
            return value;
        }
    }
}
