// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays AFC (Apple File Conduit): com.apple.afc serves <device>/Media,
// com.apple.afc2 serves <device>/root; paths are device-absolute ("/" = that folder) and never leave it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        private const int AfcConnectionTypeID = 0x7002, AfcDirectoryTypeID = 0x7003, AfcInfoTypeID = 0x7004;
        private const int AFC_OK = 0, AFC_UnknownError = 1, AFC_ReadError = 4, AFC_WriteError = 5, AFC_InvalidArgument = 7,
            AFC_ObjectNotFound = 8, AFC_ObjectIsDir = 9, AFC_PermissionDenied = 10, AFC_ServiceNotConnected = 11,
            AFC_ObjectExists = 16, AFC_DirNotEmpty = 33;
        private static long lastFileRef;

        internal sealed class AfcService : DeviceService
        {
            public readonly string Root;
            public AfcService(string root) { Root = Path.GetFullPath(root); }

            /// <summary>The local path of a device path, clamped to the root; null if invalid.</summary>
            public string Resolve(string path)
            {
                if (path == null || path.IndexOf('\0') >= 0) return null;
                List<string> parts = new List<string>();
                foreach (string part in path.Split('/', '\\'))
                {
                    if (part.Length == 0 || part == ".") continue;
                    if (part == "..")
                    {
                        if (parts.Count > 0) parts.RemoveAt(parts.Count - 1);
                        continue;
                    }
                    parts.Add(part);
                }
                return parts.Count == 0 ? Root : Path.Combine(Root, string.Join("/", parts));
            }
        }

        internal sealed class AfcFile
        {
            public FileStream Stream;
            public bool Append;
        }

        internal sealed class AfcConnection : CFObject
        {
            public ServiceConnection Service;
            public readonly Dictionary<long, AfcFile> Files = new Dictionary<long, AfcFile>();
            public override int TypeID => AfcConnectionTypeID;
            public AfcService Afc => (AfcService)Service.Service;
            public override void Free()
            {
                foreach (AfcFile file in Files.Values) file.Stream.Dispose();
                Files.Clear();
            }
        }

        /// <summary>A list of UTF-8 strings handed out one by one (directory entries, or info keys and values).</summary>
        internal sealed class AfcStrings : CFObject
        {
            public int Type;
            public readonly List<string> Items = new List<string>();
            public readonly List<IntPtr> Given = new List<IntPtr>();
            public int Position;
            public override int TypeID => Type;
            public IntPtr Next()
            {
                if (Position >= Items.Count) return IntPtr.Zero;
                byte[] bytes = Encoding.UTF8.GetBytes(Items[Position++] + "\0");
                IntPtr p = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, p, bytes.Length);
                Given.Add(p);
                return p;
            }
            public override void Free() { foreach (IntPtr p in Given) Marshal.FreeHGlobal(p); }
        }

        /// <summary>Finds the AFC connection and resolves a path; returns an AFC error code.</summary>
        private static int AfcCheck(IntPtr conn, string path, out AfcConnection afc, out string local)
        {
            local = null;
            afc = Get<AfcConnection>(conn);
            if (afc == null) return AFC_InvalidArgument;
            if (afc.Service.Invalid || !afc.Service.Device.Alive) return AFC_ServiceNotConnected;
            if (path == null) return AFC_OK;
            local = afc.Afc.Resolve(path);
            return local == null ? AFC_InvalidArgument : AFC_OK;
        }

        private static int AfcError(Exception ex)
        {
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException) return AFC_ObjectNotFound;
            if (ex is UnauthorizedAccessException) return AFC_PermissionDenied;
            return ex is IOException ? AFC_WriteError : AFC_UnknownError;
        }

        private static AfcFile FindFile(IntPtr conn, long fileRef)
        {
            if (AfcCheck(conn, null, out AfcConnection afc, out string unused) != AFC_OK) return null;
            lock (afc.Files) return afc.Files.TryGetValue(fileRef, out AfcFile file) ? file : null;
        }

        public static int AFCConnectionOpen(IntPtr service, uint ioTimeout, ref IntPtr conn)
        {
            ServiceConnection c = FindConnection(service.ToInt64());
            if (c == null || !(c.Service is AfcService)) return AFC_InvalidArgument;
            if (c.Invalid) return AFC_ServiceNotConnected;
            conn = Register(new AfcConnection { Service = c });
            return AFC_OK;
        }

        public static int AFCConnectionClose(IntPtr conn)
        {
            if (Get<AfcConnection>(conn) == null) return AFC_InvalidArgument;
            CFRelease(conn);
            return AFC_OK;
        }

        public static int AFCDirectoryOpen(IntPtr conn, string path, ref IntPtr dir)
        {
            int ret = AfcCheck(conn, path, out AfcConnection afc, out string local);
            if (ret != AFC_OK) return ret;
            if (!Directory.Exists(local)) return File.Exists(local) ? AFC_InvalidArgument : AFC_ObjectNotFound;
            AfcStrings entries = new AfcStrings { Type = AfcDirectoryTypeID };
            entries.Items.Add(".");
            entries.Items.Add("..");
            List<string> names = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(local)) names.Add(Path.GetFileName(entry));
            names.Sort(StringComparer.Ordinal);
            entries.Items.AddRange(names);
            dir = Register(entries);
            return AFC_OK;
        }

        /// <summary>dirent = the next name (UTF-8, NUL-terminated), zero after the last.</summary>
        public static int AFCDirectoryRead(IntPtr conn, IntPtr dir, ref IntPtr dirent)
        {
            AfcStrings entries = Get<AfcStrings>(dir);
            if (entries?.Type != AfcDirectoryTypeID) return AFC_InvalidArgument;
            lock (entries) dirent = entries.Next();
            return AFC_OK;
        }

        public static int AFCDirectoryClose(IntPtr conn, IntPtr dir) => ReleaseStrings(dir, AfcDirectoryTypeID);

        private static int ReleaseStrings(IntPtr handle, int type)
        {
            if (Get<AfcStrings>(handle)?.Type != type) return AFC_InvalidArgument;
            CFRelease(handle);
            return AFC_OK;
        }

        /// <summary>Creates the folder and any missing parents.</summary>
        public static int AFCDirectoryCreate(IntPtr conn, string path)
        {
            int ret = AfcCheck(conn, path, out AfcConnection afc, out string local);
            if (ret != AFC_OK) return ret;
            if (File.Exists(local)) return AFC_ObjectExists;
            try
            {
                Directory.CreateDirectory(local);
                return AFC_OK;
            }
            catch (Exception ex)
            {
                return AfcError(ex);
            }
        }

        /// <summary>Opens the file's info: st_size, st_blocks, st_nlink, st_ifmt, st_mtime, st_birthtime (ns since 1970).</summary>
        public static int AFCFileInfoOpen(IntPtr conn, string path, ref IntPtr info)
        {
            int ret = AfcCheck(conn, path, out AfcConnection afc, out string local);
            if (ret != AFC_OK) return ret;
            FileSystemInfo item = Directory.Exists(local) ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
            if (!item.Exists) return AFC_ObjectNotFound;
            bool isDir = item is DirectoryInfo;
            long size = isDir ? 0 : ((FileInfo)item).Length;
            long nlink = 1;
            if (isDir)
            {
                nlink = 2 + Directory.GetFileSystemEntries(local).Length;
                size = nlink * 34;
            }
            long epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            AfcStrings pairs = new AfcStrings { Type = AfcInfoTypeID };
            pairs.Items.AddRange(new[]
            {
                "st_size", size.ToString(),
                "st_blocks", (isDir ? 0 : (size + 4095) / 4096 * 8).ToString(),
                "st_nlink", nlink.ToString(),
                "st_ifmt", isDir ? "S_IFDIR" : "S_IFREG",
                "st_mtime", ((item.LastWriteTimeUtc.Ticks - epoch) * 100).ToString(),
                "st_birthtime", ((item.CreationTimeUtc.Ticks - epoch) * 100).ToString()
            });
            info = Register(pairs);
            return AFC_OK;
        }

        /// <summary>key / val = the next pair (UTF-8, NUL-terminated), both zero after the last.</summary>
        public static int AFCKeyValueRead(IntPtr info, ref IntPtr key, ref IntPtr val)
        {
            AfcStrings pairs = Get<AfcStrings>(info);
            if (pairs?.Type != AfcInfoTypeID) return AFC_InvalidArgument;
            lock (pairs)
            {
                key = pairs.Next();
                val = key == IntPtr.Zero ? IntPtr.Zero : pairs.Next();
            }
            return AFC_OK;
        }

        public static int AFCKeyValueClose(IntPtr info) => ReleaseStrings(info, AfcInfoTypeID);

        /// <summary>Modes: 1 r, 2 r+ (create), 3 w (create, truncate), 4 w+, 5 a, 6 a+.</summary>
        public static int AFCFileRefOpen(IntPtr conn, string path, int mode, ref long fileRef)
        {
            int ret = AfcCheck(conn, path, out AfcConnection afc, out string local);
            if (ret != AFC_OK) return ret;
            if (mode < 1 || mode > 6 || local == afc.Afc.Root) return AFC_InvalidArgument;
            if (Directory.Exists(local)) return AFC_ObjectIsDir;
            if (!Directory.Exists(Path.GetDirectoryName(local)) || (mode == 1 && !File.Exists(local))) return AFC_ObjectNotFound;
            FileMode[] modes = { FileMode.Open, FileMode.OpenOrCreate, FileMode.Create, FileMode.Create, FileMode.OpenOrCreate, FileMode.OpenOrCreate };
            FileAccess[] accesses = { FileAccess.Read, FileAccess.ReadWrite, FileAccess.Write, FileAccess.ReadWrite, FileAccess.Write, FileAccess.ReadWrite };
            try
            {
                FileStream stream = new FileStream(local, modes[mode - 1], accesses[mode - 1], FileShare.ReadWrite | FileShare.Delete);
                AfcFile file = new AfcFile { Stream = stream, Append = mode >= 5 };
                lock (afc.Files)
                {
                    fileRef = ++lastFileRef;
                    afc.Files[fileRef] = file;
                }
                return AFC_OK;
            }
            catch (Exception ex)
            {
                return AfcError(ex);
            }
        }

        /// <summary>Reads up to len bytes; len becomes the count read (0 at the end of the file).</summary>
        public static int AFCFileRefRead(IntPtr conn, long fileRef, byte[] buffer, ref uint len)
        {
            AfcFile file = FindFile(conn, fileRef);
            if (file == null || buffer == null) return AFC_InvalidArgument;
            if (!file.Stream.CanRead) return AFC_PermissionDenied;
            try
            {
                int want = (int)Math.Min(len, (uint)buffer.Length), done = 0, n;
                lock (file)
                {
                    while (done < want && (n = file.Stream.Read(buffer, done, want - done)) > 0) done += n;
                }
                len = (uint)done;
                return AFC_OK;
            }
            catch (IOException)
            {
                return AFC_ReadError;
            }
        }

        public static int AFCFileRefWrite(IntPtr conn, long fileRef, byte[] buffer, uint len)
        {
            AfcFile file = FindFile(conn, fileRef);
            if (file == null || buffer == null) return AFC_InvalidArgument;
            if (!file.Stream.CanWrite) return AFC_PermissionDenied;
            try
            {
                lock (file)
                {
                    if (file.Append) file.Stream.Seek(0, SeekOrigin.End);
                    file.Stream.Write(buffer, 0, (int)Math.Min(len, (uint)buffer.Length));
                    file.Stream.Flush();
                }
                return AFC_OK;
            }
            catch (Exception ex)
            {
                return AfcError(ex);
            }
        }

        /// <summary>whence: 0 = from the start, 1 = from the current position, 2 = from the end.</summary>
        public static int AFCFileRefSeek(IntPtr conn, long fileRef, long offset, int whence)
        {
            AfcFile file = FindFile(conn, fileRef);
            if (file == null || whence < 0 || whence > 2) return AFC_InvalidArgument;
            lock (file)
            {
                long from = whence == 0 ? 0 : whence == 1 ? file.Stream.Position : file.Stream.Length;
                if (from + offset < 0) return AFC_InvalidArgument;
                file.Stream.Position = from + offset;
            }
            return AFC_OK;
        }

        public static int AFCFileRefTell(IntPtr conn, long fileRef, ref long offset)
        {
            AfcFile file = FindFile(conn, fileRef);
            if (file == null) return AFC_InvalidArgument;
            lock (file) offset = file.Stream.Position;
            return AFC_OK;
        }

        public static int AFCFileRefSetFileSize(IntPtr conn, long fileRef, long size)
        {
            AfcFile file = FindFile(conn, fileRef);
            if (file == null || size < 0) return AFC_InvalidArgument;
            if (!file.Stream.CanWrite) return AFC_PermissionDenied;
            lock (file) file.Stream.SetLength(size);
            return AFC_OK;
        }

        public static int AFCFileRefClose(IntPtr conn, long fileRef)
        {
            AfcConnection afc = Get<AfcConnection>(conn);
            if (afc == null) return AFC_InvalidArgument;
            AfcFile file;
            lock (afc.Files)
            {
                if (!afc.Files.TryGetValue(fileRef, out file)) return AFC_InvalidArgument;
                afc.Files.Remove(fileRef);
            }
            lock (file) file.Stream.Dispose();
            return AFC_OK;
        }

        /// <summary>Removes a file or an empty folder.</summary>
        public static int AFCRemovePath(IntPtr conn, string path)
        {
            int ret = AfcCheck(conn, path, out AfcConnection afc, out string local);
            if (ret != AFC_OK) return ret;
            if (local == afc.Afc.Root) return AFC_PermissionDenied;
            try
            {
                if (File.Exists(local))
                {
                    File.Delete(local);
                    return AFC_OK;
                }
                if (!Directory.Exists(local)) return AFC_ObjectNotFound;
                if (Directory.GetFileSystemEntries(local).Length > 0) return AFC_DirNotEmpty;
                Directory.Delete(local);
                return AFC_OK;
            }
            catch (Exception ex)
            {
                return AfcError(ex);
            }
        }

        /// <summary>Renames a file or folder; an existing target file (or empty folder) is replaced.</summary>
        public static int AFCRenamePath(IntPtr conn, string oldPath, string newPath)
        {
            int ret = AfcCheck(conn, oldPath, out AfcConnection afc, out string from);
            string to = null;
            if (ret != AFC_OK || (ret = AfcCheck(conn, newPath, out afc, out to)) != AFC_OK) return ret;
            if (from == afc.Afc.Root || to == afc.Afc.Root) return AFC_PermissionDenied;
            bool isDir = Directory.Exists(from);
            if (!isDir && !File.Exists(from)) return AFC_ObjectNotFound;
            if (!Directory.Exists(Path.GetDirectoryName(to))) return AFC_ObjectNotFound;
            if (from == to) return AFC_OK;
            if (isDir && (to + "/").StartsWith(from + "/", StringComparison.Ordinal)) return AFC_InvalidArgument;
            try
            {
                if (Directory.Exists(to))
                {
                    if (!isDir) return AFC_ObjectIsDir;
                    if (Directory.GetFileSystemEntries(to).Length > 0) return AFC_DirNotEmpty;
                    Directory.Delete(to);
                }
                else if (File.Exists(to))
                {
                    if (isDir) return AFC_ObjectExists;
                    File.Delete(to);
                }
                if (isDir) Directory.Move(from, to);
                else File.Move(from, to);
                return AFC_OK;
            }
            catch (Exception ex)
            {
                return AfcError(ex);
            }
        }
    }
}
