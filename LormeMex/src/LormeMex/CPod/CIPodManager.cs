using System.Collections.Generic;

namespace LormeMex.CPod
{
    /// <summary>
    /// 已加载设备的登记表，以序列号为键
    /// </summary>
    public class CIPodManager
    {
        private static readonly CIPodManager _instence = new CIPodManager();
        private readonly Dictionary<string, IPod> _ipods = new Dictionary<string, IPod>();

        private CIPodManager()
        {
        }

        public static CIPodManager getInstence()
        {
            return _instence;
        }

        public void AddCIPod(string key, IPod ipod)
        {
            lock (_ipods)
            {
                _ipods[key] = ipod;
            }
        }

        public IPod GetCIPodByKey(string key)
        {
            lock (_ipods)
            {
                IPod ipod;
                return key != null && _ipods.TryGetValue(key, out ipod) ? ipod : null;
            }
        }

        public void DestoryCIPodByKey(string key)
        {
            lock (_ipods)
            {
                _ipods.Remove(key);
            }
        }
    }
}
