// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays the device side of com.apple.mobilebackup2 (DeviceLink messages): a Backup
// request uploads the user data of the device folder, Library/ (the device's /var/mobile/Library), as an iTunes
// backup: each file stored under SHA1(domain + "-" + path), then Manifest.mbdb listing them and Manifest.plist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        /// <summary>
        /// mobilebackup2. The device speaks first (its DeviceLink version); DLVersionsOk → DLMessageDeviceReady;
        /// DLMessageProcessMessage Hello → the protocol version; Backup {TargetIdentifier} → one DLMessageUploadFiles
        /// per file, carrying the percentage done, followed by the file stream (4-byte big-endian lengths before the
        /// backup-relative name "&lt;target&gt;/&lt;key&gt;" and the device path, a block of length + code 0x0C + data,
        /// a block of code 0x00 ending the file, a zero length ending the batch), each answered by the host's
        /// DLMessageStatusResponse; last DLMessageProcessMessage {ErrorCode 0}. Files under Library/SMS/Attachments
        /// are MediaDomain, the rest of Library HomeDomain. A device locked with a passcode (lockdown PasscodeLocked)
        /// answers the Backup request with ErrorCode 208.
        /// </summary>
        internal sealed class MobileBackupService : PlistService
        {
            private const int DeviceLocked = 208;
            private const byte CodeSuccess = 0x00, CodeFileData = 0x0C;
            private static readonly string[] LockdownKeys = { "BuildVersion", "DeviceName", "ProductType", "ProductVersion", "SerialNumber", "UniqueDeviceID" };
            private readonly string library;

            public MobileBackupService(string deviceFolder)
            {
                library = Path.Combine(deviceFolder, "Library");
            }

            public override void Start()
            {
                Send(new NSArray(new NSString("DLMessageVersionExchange"), new NSNumber(300), new NSNumber(0)));
                base.Start();
            }

            protected override void Handle(NSObject message)
            {
                NSArray request = message as NSArray;
                string command = request != null && request.Count > 0 ? request[0].ToString() : null;
                switch (command)
                {
                    case "DLMessageVersionExchange":
                        if (request.Count > 1 && request[1].ToString() == "DLVersionsOk")
                        {
                            Send(new NSArray(new NSString("DLMessageDeviceReady")));
                        }
                        break;
                    case "DLMessageProcessMessage":
                        NSDictionary body = request.Count > 1 ? request[1] as NSDictionary : null;
                        string name = body?.ObjectForKey("MessageName")?.ToString();
                        if (name == "Hello")
                        {
                            NSDictionary hello = new NSDictionary();
                            hello["ProtocolVersion"] = new NSNumber(2.1);
                            Result(0, null, hello);
                        }
                        else if (name == "Backup")
                        {
                            Backup(body.ObjectForKey("TargetIdentifier")?.ToString() ?? Connection.Device.Udid);
                        }
                        break;
                    case "DLMessageDisconnect":
                        Connection.ToDevice.Close();
                        break;
                }
            }

            private void Backup(string target)
            {
                NSDictionary lockdown = ReadLockdown(Connection.Device);
                if ((lockdown.ObjectForKey("PasscodeLocked") as NSNumber)?.ToBool() == true)
                {
                    Result(DeviceLocked, "The device is locked with a passcode.", new NSDictionary());
                    return;
                }
                string[] files = Directory.Exists(library)
                    ? Directory.GetFiles(library, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
                double total = files.Length + 2;
                MemoryStream manifest = new MemoryStream();
                manifest.Write(new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 }, 0, 6);
                for (int i = 0; i < files.Length; i++)
                {
                    string path = "Library/" + files[i].Substring(library.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    string domain = path.StartsWith("Library/SMS/Attachments/", StringComparison.Ordinal) ? "MediaDomain" : "HomeDomain";
                    byte[] data = File.ReadAllBytes(files[i]);
                    string key = Hex(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path)));
                    if (!Upload(target + "/" + key, "/var/mobile/" + path, data, i * 100 / total)) return;
                    WriteRecord(manifest, domain, path, data, new FileInfo(files[i]), i + 1);
                }
                if (!Upload(target + "/Manifest.mbdb", "Manifest.mbdb", manifest.ToArray(), files.Length * 100 / total)) return;
                NSDictionary values = new NSDictionary();
                foreach (string key in LockdownKeys.Where(lockdown.ContainsKey))
                {
                    values[key] = lockdown[key];
                }
                NSDictionary plist = new NSDictionary();
                plist["Date"] = new NSDate(DateTime.UtcNow);
                plist["IsEncrypted"] = new NSNumber(false);
                plist["Lockdown"] = values;
                if (!Upload(target + "/Manifest.plist", "Manifest.plist", Encoding.UTF8.GetBytes(plist.ToXmlPropertyList()), (files.Length + 1) * 100 / total)) return;
                Result(0, null, new NSDictionary());
            }

            /// <summary>Sends one file as a batch of its own; false when the host has gone.</summary>
            private bool Upload(string name, string devicePath, byte[] data, double progress)
            {
                Send(new NSArray(new NSString("DLMessageUploadFiles"), new NSDictionary(), new NSNumber(progress)));
                MemoryStream stream = new MemoryStream();
                WriteField(stream, Encoding.UTF8.GetBytes(name), 4);
                WriteField(stream, Encoding.UTF8.GetBytes(devicePath), 4);
                if (data.Length > 0)
                {
                    WriteNumber(stream, data.Length + 1, 4);
                    stream.WriteByte(CodeFileData);
                    stream.Write(data, 0, data.Length);
                }
                WriteNumber(stream, 1, 4);
                stream.WriteByte(CodeSuccess);
                WriteNumber(stream, 0, 4);
                SendRaw(stream.ToArray());
                return Receive() != null;
            }

            private void Result(int errorCode, string description, NSDictionary result)
            {
                result["ErrorCode"] = new NSNumber(errorCode);
                if (description != null) result["ErrorDescription"] = new NSString(description);
                Send(new NSArray(new NSString("DLMessageProcessMessage"), result));
            }

            /// <summary>One Manifest.mbdb record: a plain file, no link target, not encrypted, no properties.</summary>
            private static void WriteRecord(Stream s, string domain, string path, byte[] data, FileInfo info, long inode)
            {
                WriteField(s, Encoding.UTF8.GetBytes(domain), 2);
                WriteField(s, Encoding.UTF8.GetBytes(path), 2);
                WriteField(s, null, 2);
                WriteField(s, SHA1.Create().ComputeHash(data), 2);
                WriteField(s, null, 2);
                WriteNumber(s, 0x81A4, 2);
                WriteNumber(s, inode, 8);
                WriteNumber(s, 501, 4);
                WriteNumber(s, 501, 4);
                foreach (DateTime time in new[] { info.LastWriteTimeUtc, info.LastAccessTimeUtc, info.CreationTimeUtc })
                {
                    WriteNumber(s, (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, 4);
                }
                WriteNumber(s, data.Length, 8);
                s.WriteByte(0);
                s.WriteByte(0);
            }

            /// <summary>A length-prefixed field; a null mbdb string is the length 0xFFFF.</summary>
            private static void WriteField(Stream s, byte[] bytes, int lengthSize)
            {
                WriteNumber(s, bytes == null ? 0xFFFF : bytes.Length, lengthSize);
                if (bytes != null) s.Write(bytes, 0, bytes.Length);
            }

            private static void WriteNumber(Stream s, long value, int size)
            {
                for (int i = size - 1; i >= 0; i--) s.WriteByte((byte)(value >> (8 * i)));
            }

            private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
