/*
 * Keeps a process-wide map from string keys to LoadUIResultEnum values, reached through one lazily
 * created instance. The dictionary is static, so any instance would share it. getInstence creates
 * that instance on its first call and takes no lock. Adding to an existing key replaces its value,
 * Modify changes only keys already present, and Get returns NotFound for an absent key instead of
 * throwing.
 */
using System.Collections.Generic;

namespace LormeMex.CPod
{
    public class DeviceConnectPool
    {
        public enum LoadUIResultEnum
        {
            NotFound = -1,
            Processed = 1,
            Unhandled = 0
        }

        private static Dictionary<string, LoadUIResultEnum> _deviceConnectPool = new Dictionary<string, LoadUIResultEnum>();

        private static DeviceConnectPool _instence = null;

        private DeviceConnectPool()
        {
        }

        public void AddDeviceConnectToPool(string key, LoadUIResultEnum result)
        {
            if (!(_deviceConnectPool.ContainsKey(key)))
            {
                try
                {
                    _deviceConnectPool.Add(key, result);
                }
                catch
                {
                }
            }
            else
            {
                // The key is removed and then added again, which leaves the same entry as
                // assigning through the indexer.
                _deviceConnectPool.Remove(key);
                _deviceConnectPool.Add(key, result);
            }
        }

        public void DestoryDeviceConnectByKey(string key)
        {
            if (_deviceConnectPool.ContainsKey(key))
                _deviceConnectPool.Remove(key);
        }

        public LoadUIResultEnum GetDeviceConnectByKey(string key)
        {
            if (_deviceConnectPool.ContainsKey(key))
                return _deviceConnectPool[key];
            // A key that was stored with the value NotFound reads the same as a key that is
            // absent.
            return LoadUIResultEnum.NotFound;
        }

        public static DeviceConnectPool getInstence()
        {
            if ((_instence == null))
            {
                _instence = new DeviceConnectPool();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        public void ModifyDeviceConnectByKey(string key, LoadUIResultEnum result)
        {
            if (_deviceConnectPool.ContainsKey(key))
            {
                // Unlike AddDeviceConnectToPool, an unknown key is ignored here and never added.
                _deviceConnectPool[key] = result;
            }
        }
    }
}
