using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using IPhoneConnector;

namespace LormeMex.Parsers.iCloud.Decryption
{
    /// <summary>
    /// 备份的密钥包（Manifest.plist 的 BackupKeyBag）。它由 4 字节标记、4 字节大端长度与数据组成；
    /// 第二个 UUID 起，每个 UUID 开始一个保护等级的类密钥（CLAS、WRAP、WPKY...）。
    /// 用备份密码经 PBKDF2(SALT, ITER) 得到的密钥以 AES Key Wrap 解开各类密钥，
    /// 再用类密钥解开每个文件的密钥
    /// </summary>
    public class Keybag
    {
        private const int WRAP_PASSCODE = 2;
        private static readonly string[] CLASSKEY_TAGS = new string[] { "CLAS", "WRAP", "WPKY", "KTYP", "PBKY" };

        private readonly Dictionary<string, byte[]> _attrs = new Dictionary<string, byte[]>();
        private readonly Dictionary<int, Dictionary<string, byte[]>> _classKeys = new Dictionary<int, Dictionary<string, byte[]>>();
        private readonly Dictionary<int, byte[]> _unwrappedKeys = new Dictionary<int, byte[]>();

        public Keybag(Dictionary<string, object> manifest)
        {
            if (manifest.ContainsKey("BackupKeyBag"))
            {
                Parse((byte[])manifest["BackupKeyBag"]);
            }
        }

        private void Parse(byte[] data)
        {
            Dictionary<string, byte[]> classKey = null;
            bool hasUuid = false;
            int offset = 0;
            while (offset + 8 <= data.Length)
            {
                string tag = Encoding.ASCII.GetString(data, offset, 4);
                int length = BigEndianBitConverter.ToInt32(data, offset + 4);
                byte[] value = new byte[length];
                Array.Copy(data, offset + 8, value, 0, length);
                offset += 8 + length;
                if (tag == "UUID" && !hasUuid)
                {
                    hasUuid = true;
                    _attrs[tag] = value;
                }
                else if (tag == "UUID")
                {
                    AddClassKey(classKey);
                    classKey = new Dictionary<string, byte[]>();
                    classKey[tag] = value;
                }
                else if (classKey != null && Array.IndexOf(CLASSKEY_TAGS, tag) >= 0)
                {
                    classKey[tag] = value;
                }
                else
                {
                    _attrs[tag] = value;
                }
            }
            AddClassKey(classKey);
        }

        private void AddClassKey(Dictionary<string, byte[]> classKey)
        {
            if (classKey != null && classKey.ContainsKey("CLAS"))
            {
                _classKeys[BigEndianBitConverter.ToInt32(classKey["CLAS"], 0)] = classKey;
            }
        }

        /// <summary>
        /// 以备份密码解开各类密钥；任一类密钥解不开（密码错误）时返回 false
        /// </summary>
        public bool UnlockBackupKeybagWithPasscode(string passcode)
        {
            if (!_attrs.ContainsKey("SALT") || !_attrs.ContainsKey("ITER") || _classKeys.Count == 0)
            {
                return false;
            }
            byte[] passcodeKey = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passcode), _attrs["SALT"], BigEndianBitConverter.ToInt32(_attrs["ITER"], 0)).GetBytes(32);
            _unwrappedKeys.Clear();
            foreach (KeyValuePair<int, Dictionary<string, byte[]>> item in _classKeys)
            {
                if (!item.Value.ContainsKey("WPKY"))
                {
                    continue;
                }
                byte[] key = item.Value["WPKY"];
                if (item.Value.ContainsKey("WRAP") && (BigEndianBitConverter.ToInt32(item.Value["WRAP"], 0) & WRAP_PASSCODE) != 0)
                {
                    key = AESUnwrap(passcodeKey, key);
                    if (key == null)
                    {
                        _unwrappedKeys.Clear();
                        return false;
                    }
                }
                _unwrappedKeys[item.Key] = key;
            }
            return true;
        }

        /// <summary>
        /// 用保护等级的类密钥解开文件密钥（40 字节）；解不开时返回 null
        /// </summary>
        public byte[] UnwrapKeyForClass(int protectionClass, byte[] persistentKey)
        {
            if (!_unwrappedKeys.ContainsKey(protectionClass) || persistentKey.Length != 0x28)
            {
                return null;
            }
            return AESUnwrap(_unwrappedKeys[protectionClass], persistentKey);
        }

        /// <summary>
        /// RFC 3394 AES Key Unwrap；完整性校验值不符时返回 null
        /// </summary>
        private static byte[] AESUnwrap(byte[] kek, byte[] wrapped)
        {
            int n = wrapped.Length / 8 - 1;
            byte[] a = new byte[8];
            Array.Copy(wrapped, 0, a, 0, 8);
            byte[][] r = new byte[n][];
            for (int i = 0; i < n; i++)
            {
                r[i] = new byte[8];
                Array.Copy(wrapped, 8 * (i + 1), r[i], 0, 8);
            }
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(kek, null))
                {
                    byte[] block = new byte[16];
                    for (int j = 5; j >= 0; j--)
                    {
                        for (int i = n; i >= 1; i--)
                        {
                            ulong t = (ulong)(n * j + i);
                            for (int k = 0; k < 8; k++)
                            {
                                block[k] = (byte)(a[k] ^ (byte)(t >> (8 * (7 - k))));
                            }
                            Array.Copy(r[i - 1], 0, block, 8, 8);
                            byte[] b = decryptor.TransformFinalBlock(block, 0, 16);
                            Array.Copy(b, 0, a, 0, 8);
                            Array.Copy(b, 8, r[i - 1], 0, 8);
                        }
                    }
                }
            }
            for (int k = 0; k < 8; k++)
            {
                if (a[k] != 0xA6)
                {
                    return null;
                }
            }
            byte[] result = new byte[8 * n];
            for (int i = 0; i < n; i++)
            {
                Array.Copy(r[i], 0, result, 8 * i, 8);
            }
            return result;
        }
    }
}
