using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using LormeMex.Entity;

namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// 拷贝进度：文件长度、已传输字节、本次传输字节
    /// </summary>
    public delegate void FileCopyProgressHandler(long fileLength, long bytesTransferred, int byteCopy);

    /// <summary>
    /// 设备的文件系统（经 AFC 访问）；路径以 DriveLetter 开头
    /// </summary>
    public class DeviceFileSystem
    {
        private const int CopyBufferSize = 512 * 1024;
        private readonly IPhone _iphone;

        public event FileCopyProgressHandler FileCopyProgress;

        public DeviceFileSystem(IPhone iphone)
        {
            _iphone = iphone;
        }

        /// <summary>
        /// 设备文件系统的根
        /// </summary>
        public string DriveLetter
        {
            get { return "/"; }
        }

        /// <summary>
        /// 设备上 iTunes 媒体库文件夹
        /// </summary>
        public string ITunesFolderPath
        {
            get { return "/iTunes_Control/iTunes"; }
        }

        /// <summary>
        /// 提供文件访问的设备对象
        /// </summary>
        public object GetProvider()
        {
            return _iphone;
        }

        public bool FileExists(string path)
        {
            IPhoneFileInfo info = _iphone.GetFileInfo(path);
            return info != null && info.Type == FileType.File;
        }

        public bool DirectoryExists(string path)
        {
            IPhoneFileInfo info = _iphone.GetFileInfo(path);
            return info != null && info.Type == FileType.Folder;
        }

        public void CreateDirectory(string path)
        {
            _iphone.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            if (FileExists(path))
            {
                _iphone.DeleteFolder(path);
            }
        }

        /// <summary>
        /// 删除文件或文件夹（含其内容）
        /// </summary>
        public void DeleteItem(string path)
        {
            _iphone.DeleteFolder(path);
        }

        public void Rename(string oldPath, string newPath)
        {
            if (!_iphone.RenamePath(oldPath, newPath))
            {
                throw new IOException("Rename failed: " + oldPath);
            }
        }

        public long GetFileLength(string path)
        {
            IPhoneFileInfo info = _iphone.GetFileInfo(path);
            return info == null ? 0 : info.Size;
        }

        public List<FileInfoEntity> GetAllFolders(string path)
        {
            return GetItems(path, DirectoryItems.Folders);
        }

        public List<FileInfoEntity> GetAllFiles(string path)
        {
            return GetItems(path, DirectoryItems.Files);
        }

        private List<FileInfoEntity> GetItems(string path, DirectoryItems items)
        {
            if (!DirectoryExists(path))
            {
                return null;
            }
            List<FileInfoEntity> result = new List<FileInfoEntity>();
            foreach (IPhoneFileInfo info in _iphone.GetItemsInDirectory(path, items))
            {
                FileInfoEntity entity = new FileInfoEntity();
                entity.FilePath = info.Path;
                entity.FileName = info.Name;
                entity.FileSize = info.Size;
                entity.LastEditedTime = info.LastEdited.ToString();
                if (info.Type == FileType.File)
                {
                    entity.bytecount = info.Size;
                }
                result.Add(entity);
            }
            return result;
        }

        /// <summary>
        /// 从设备拷贝文件到电脑
        /// </summary>
        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            using (IPhoneFile source = new IPhoneFile(_iphone, devicePath, OpenMode.Read))
            using (FileStream dest = File.Create(localPath))
            {
                Copy(source, dest, GetFileLength(devicePath));
            }
        }

        /// <summary>
        /// 从电脑拷贝文件到设备
        /// </summary>
        public void CopyFileToDevice(string localPath, string devicePath)
        {
            using (FileStream source = File.OpenRead(localPath))
            using (IPhoneFile dest = new IPhoneFile(_iphone, devicePath, OpenMode.WriteNew))
            {
                Copy(source, dest, source.Length);
            }
        }

        /// <summary>
        /// 在设备上拷贝文件
        /// </summary>
        public void CopyFile(string sourcePath, string destPath)
        {
            using (IPhoneFile source = new IPhoneFile(_iphone, sourcePath, OpenMode.Read))
            using (IPhoneFile dest = new IPhoneFile(_iphone, destPath, OpenMode.WriteNew))
            {
                Copy(source, dest, GetFileLength(sourcePath));
            }
        }

        private void Copy(Stream source, Stream dest, long fileLength)
        {
            byte[] buffer = new byte[CopyBufferSize];
            long transferred = 0;
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                dest.Write(buffer, 0, count);
                transferred += count;
                if (FileCopyProgress != null)
                {
                    FileCopyProgress(fileLength, transferred, count);
                }
            }
        }

        #region 媒体
        /// <summary>
        /// 从设备拷贝文件到电脑，写成加密副本 localPath + ".velralix"（密钥为客户端下发的导出公钥）
        /// </summary>
        public void CopyFileFromDeviceWithEncrypt(string devicePath, string localPath, int modelType)
        {
            using (IPhoneFile source = new IPhoneFile(_iphone, devicePath, OpenMode.Read))
            {
                try
                {
                    using (FileStream dest = File.Create(localPath + ".velralix"))
                    using (Stream encrypted = VelraLixEncryptor.DMEncryDataInitializer.getInstence().CreateEncryptStream(dest, modelType))
                    {
                        Copy(source, encrypted, GetFileLength(devicePath));
                    }
                }
                catch
                {
                    // 不留下不完整的加密副本
                    File.Delete(localPath + ".velralix");
                    throw;
                }
            }
        }
        #endregion

        #region 同步传输
        /// <summary>
        /// 设备的媒体控制文件夹
        /// </summary>
        public string IPodControlPath
        {
            get { return "/iTunes_Control"; }
        }
        #endregion

        #region 其他
        /// <summary>
        /// iPod shuffle 的播放数据库
        /// </summary>
        public string ITunesSDPath
        {
            get { return ITunesFolderPath + "/iTunesSD"; }
        }
        #endregion
    }
}
