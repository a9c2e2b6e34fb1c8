/*
 * Copies an embedded resource from the executing assembly to a file on disk. The copy is skipped
 * when a file already exists there with the same length as the resource.
 */
using System.IO;
using System.Reflection;

namespace BriviTec.Tool
{
    /// <summary>
    /// Resource file Helper.
    /// </summary>
    public static class ResouceHelper
    {
        /// <summary>
        /// 把资源文件拷贝到本地文件夹
        /// </summary>
        /// <param name="resouece">嵌入式资源名称</param>
        /// <param name="destPath">目的路径</param>
        public static void GetResourceFile(string resouece,string destPath)
        {
            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resouece);
            if(!File.Exists(destPath) || new FileInfo(destPath).Length != resource.Length) {
                // FileMode.Create truncates an existing file, and the copy runs in 64 KiB chunks
                // until Read returns 0.
                using(FileStream fs = new FileStream(destPath,FileMode.Create)) {
                    int length;
                    byte[] buffer = new byte[0x10000];
                    while((length = resource.Read(buffer,0,buffer.Length)) > 0) {
                        fs.Write(buffer, 0, length);
                    }
                }
            }
            resource.Close();
        }
    }
}
