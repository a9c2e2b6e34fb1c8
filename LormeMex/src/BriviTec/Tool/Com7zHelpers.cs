using System;
using System.IO;
using System.Text;
using BriviTec.SysLog;
using ICSharpCode.SharpZipLib.GZip;

namespace BriviTec.Tool
{
    /// <summary>
    /// 解压设备 file_relay 传回的压缩包（gzip 压缩的 cpio 包）
    /// </summary>
    public class Com7zHelpers
    {
        private static Com7zHelpers _instence;

        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
            }
            return _instence;
        }

        /// <summary>
        /// 把 archivePath 逐层解开到 outFolder，最多 levels 层（2：先 gzip，再 cpio）。
        /// 最后一层若不是 cpio 包，就以压缩包去掉扩展名的名字写出
        /// </summary>
        public bool DeCompress(string archivePath, string outFolder, int levels)
        {
            try
            {
                byte[] data = File.ReadAllBytes(archivePath);
                for (int i = 0; i < levels; i++)
                {
                    if (data.Length > 2 && data[0] == 0x1F && data[1] == 0x8B)
                    {
                        using (GZipInputStream gzip = new GZipInputStream(new MemoryStream(data)))
                        using (MemoryStream inner = new MemoryStream())
                        {
                            gzip.CopyTo(inner);
                            data = inner.ToArray();
                        }
                    }
                    else if (data.Length >= 6 && Encoding.ASCII.GetString(data, 0, 5) == "07070")
                    {
                        ExtractCpio(data, outFolder);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                Directory.CreateDirectory(outFolder);
                File.WriteAllBytes(Path.Combine(outFolder, Path.GetFileNameWithoutExtension(archivePath)), data);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("DeCompress " + archivePath + " failed:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// cpio 包：odc（070707，八进制字段）或 newc（070701/070702，十六进制字段，按 4 字节对齐）
        /// </summary>
        private static void ExtractCpio(byte[] data, string outFolder)
        {
            int offset = 0;
            while (offset + 76 <= data.Length)
            {
                string magic = Encoding.ASCII.GetString(data, offset, 6);
                bool newc = magic == "070701" || magic == "070702";
                int mode, nameSize, headerSize;
                long fileSize;
                if (newc)
                {
                    mode = Convert.ToInt32(Encoding.ASCII.GetString(data, offset + 14, 8), 16);
                    fileSize = Convert.ToInt64(Encoding.ASCII.GetString(data, offset + 54, 8), 16);
                    nameSize = Convert.ToInt32(Encoding.ASCII.GetString(data, offset + 94, 8), 16);
                    headerSize = 110;
                }
                else if (magic == "070707")
                {
                    mode = Convert.ToInt32(Encoding.ASCII.GetString(data, offset + 18, 6), 8);
                    nameSize = Convert.ToInt32(Encoding.ASCII.GetString(data, offset + 59, 6), 8);
                    fileSize = Convert.ToInt64(Encoding.ASCII.GetString(data, offset + 65, 11), 8);
                    headerSize = 76;
                }
                else
                {
                    throw new InvalidDataException("bad cpio header at " + offset);
                }
                string name = Encoding.UTF8.GetString(data, offset + headerSize, nameSize - 1);
                offset += headerSize + nameSize;
                if (newc)
                {
                    offset = (offset + 3) & ~3;
                }
                if (name == "TRAILER!!!")
                {
                    return;
                }
                string relative = (name.StartsWith("./") ? name.Substring(2) : name).TrimStart('/');
                string target = Path.Combine(outFolder, relative);
                if ((mode & 0xF000) == 0x4000)
                {
                    Directory.CreateDirectory(target);
                }
                else if ((mode & 0xF000) == 0x8000 && relative.Length > 0 && !relative.Contains(".."))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream fs = File.Create(target))
                    {
                        fs.Write(data, offset, (int)fileSize);
                    }
                }
                offset += (int)fileSize;
                if (newc)
                {
                    offset = (offset + 3) & ~3;
                }
            }
        }
    }
}
