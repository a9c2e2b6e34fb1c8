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
    }
}
