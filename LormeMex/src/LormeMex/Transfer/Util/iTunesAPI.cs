using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace LormeMex.Transfer.Util
{
    /// <summary>
    /// 程序内嵌资源的取出与 ini 文件的读取
    /// </summary>
    public static class iTunesAPI
    {
        /// <summary>
        /// 把本程序集的内嵌资源写到 tempPath 下的 fileName，返回该路径；程序集中没有该资源时不写文件
        /// </summary>
        public static string LoadResource(string tempPath, string resourceName, string fileName)
        {
            string path = Path.Combine(tempPath, fileName);
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("No resource " + resourceName);
                    return path;
                }
                Directory.CreateDirectory(tempPath);
                using (FileStream file = File.Create(path))
                {
                    resource.CopyTo(file);
                }
            }
            return path;
        }

        /// <summary>
        /// ini 文件中 [section] 下 key 的值写入 returnedString（最多 size - 1 个字符），返回写入的字符数；没有时写入 defaultValue
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string filePath)
        {
            string value = defaultValue ?? "";
            string current = null;
            foreach (string raw in File.ReadAllLines(filePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equal = line.IndexOf('=');
                if (equal > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    value = line.Substring(equal + 1).Trim();
                    break;
                }
            }
            if (value.Length > size - 1)
            {
                value = value.Substring(0, size - 1);
            }
            returnedString.Length = 0;
            returnedString.Append(value);
            return value.Length;
        }
    }
}
