using System;
using Microsoft.Win32;

namespace BriviTec.Tool
{
    /// <summary>
    /// 注册表根
    /// </summary>
    public enum RegDomain
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users,
        CurrentConfig
    }

    /// <summary>
    /// 注册表操作：一个对象对应一个子键
    /// </summary>
    public class Register
    {
        private readonly string _subKey;
        private readonly RegDomain _domain;

        public Register(string subKey, RegDomain domain)
        {
            _subKey = subKey.Trim('\\');
            _domain = domain;
        }

        private RegistryKey GetRoot()
        {
            switch (_domain)
            {
                case RegDomain.ClassesRoot: return Registry.ClassesRoot;
                case RegDomain.LocalMachine: return Registry.LocalMachine;
                case RegDomain.Users: return Registry.Users;
                case RegDomain.CurrentConfig: return Registry.CurrentConfig;
                default: return Registry.CurrentUser;
            }
        }

        public bool IsSubKeyExist()
        {
            using (RegistryKey key = GetRoot().OpenSubKey(_subKey))
            {
                return key != null;
            }
        }

        public bool IsRegeditKeyExist(string name)
        {
            using (RegistryKey key = GetRoot().OpenSubKey(_subKey))
            {
                return key != null && key.GetValue(name) != null;
            }
        }

        public object ReadRegeditKey(string name)
        {
            using (RegistryKey key = GetRoot().OpenSubKey(_subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public bool WriteRegeditKey(string name, object value)
        {
            try
            {
                using (RegistryKey key = GetRoot().CreateSubKey(_subKey))
                {
                    key.SetValue(name, value);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = GetRoot().OpenSubKey(_subKey, true))
                {
                    key.DeleteValue(name, false);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 删除没有下级子键的子键
        /// </summary>
        public bool DeleteSubKey(string subKey)
        {
            try
            {
                GetRoot().DeleteSubKey(subKey.Trim('\\'), false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 删除子键及其下所有子键
        /// </summary>
        public bool DeleteSubKeyEx(string subKey)
        {
            try
            {
                GetRoot().DeleteSubKeyTree(subKey.Trim('\\'), false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
