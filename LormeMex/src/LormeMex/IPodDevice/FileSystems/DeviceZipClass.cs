using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using IPhoneConnector;

namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// 每压缩完一个文件报告一次：已完成的比例 (0..1)
    /// </summary>
    public delegate void FileProcessValueHandler(double value);

    /// <summary>
    /// 把设备上以文件夹存放的 .epub 压缩成电脑上的一个 .epub 文件
    /// </summary>
    public class DeviceZipClass
    {
        private readonly IPod _iPod;

        public event FileProcessValueHandler FileProcessValueEvent;

        public DeviceZipClass(IPod pod)
        {
            _iPod = pod;
        }

        /// <summary>
        /// 要压缩的文件数
        /// </summary>
        public long EpubFileCount { get; private set; }

        /// <summary>
        /// 压缩设备文件夹中的全部文件；"mimetype" 按 EPUB 要求以不压缩方式放在最前。
        /// 设备上的 .epub 本身是文件时原样拷贝。
        /// </summary>
        public void CompressDeviceFolderFiles(string deviceFolder, string pcFile)
        {
            if (_iPod.FileSystem.FileExists(deviceFolder))
            {
                EpubFileCount = 1;
                _iPod.FileSystem.CopyFileFromDevice(deviceFolder, pcFile);
                OnFileProcessValue(1);
                return;
            }
            IPhone phone = _iPod.iPhoneObject;
            string root = deviceFolder.TrimEnd('/');
            List<string> files = new List<string>();
            CollectFiles(phone, root, files);
            // mimetype 必须是第一个条目
            files.Sort((a, b) => IsMimeType(root, a) ? -1 : IsMimeType(root, b) ? 1 : string.CompareOrdinal(a, b));
            EpubFileCount = files.Count;
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(pcFile)))
            {
                zip.UseZip64 = UseZip64.Off;
                for (int i = 0; i < files.Count; i++)
                {
                    byte[] data;
                    using (IPhoneFile source = new IPhoneFile(phone, files[i], OpenMode.Read))
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        source.CopyTo(buffer);
                        data = buffer.ToArray();
                    }
                    ZipEntry entry = new ZipEntry(files[i].Substring(root.Length + 1));
                    entry.DateTime = DateTime.Now;
                    entry.Size = data.Length;
                    if (IsMimeType(root, files[i]))
                    {
                        Crc32 crc = new Crc32();
                        crc.Update(data);
                        entry.CompressionMethod = CompressionMethod.Stored;
                        entry.Crc = crc.Value;
                    }
                    zip.PutNextEntry(entry);
                    zip.Write(data, 0, data.Length);
                    zip.CloseEntry();
                    OnFileProcessValue((i + 1) / (double)files.Count);
                }
            }
        }

        private static bool IsMimeType(string root, string path)
        {
            return path == root + "/mimetype";
        }

        private static void CollectFiles(IPhone phone, string folder, List<string> files)
        {
            foreach (IPhoneFileInfo item in phone.GetItemsInDirectory(folder, DirectoryItems.All))
            {
                if (item.Type == FileType.Folder)
                {
                    CollectFiles(phone, item.Path, files);
                }
                else
                {
                    files.Add(item.Path);
                }
            }
        }

        private void OnFileProcessValue(double value)
        {
            if (FileProcessValueEvent != null)
            {
                FileProcessValueEvent(value);
            }
        }
    }
}
