// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays the lockdown services: a service connection is a pair of in-memory byte
// pipes; the device side of each known service is a handler class here, answering from the device folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        private const int ServiceConnectionTypeID = 0x7001;
        private const int ReceiveTimeoutMs = 30000;
        private static readonly Dictionary<int, ServiceConnection> serviceConnections = new Dictionary<int, ServiceConnection>();
        private static int lastServiceId = 2;

        /// <summary>
        /// The device side of a service, chosen by name. New services go here: a PlistService subclass
        /// (installation_proxy, diagnostics_relay, mobilesync, house_arrest, springboardservices, file_relay...)
        /// answering from the device folder.
        /// </summary>
        private static DeviceService CreateServiceHandler(Device device, string name)
        {
            switch (name)
            {
                case "com.apple.afc":
                    string media = Path.Combine(device.Folder, "Media");
                    Directory.CreateDirectory(media);
                    return new AfcService(media);
                case "com.apple.afc2":
                    string root = Path.Combine(device.Folder, "root");
                    return Directory.Exists(root) ? new AfcService(root) : null;
                case "com.apple.mobile.installation_proxy":
                    return new InstallationProxyService(device.Folder);
                case "com.apple.springboardservices":
                    return new SpringBoardService(device.Folder);
                case "com.apple.mobile.diagnostics_relay":
                    return new DiagnosticsRelayService(Path.Combine(device.Folder, "diagnostics.plist"));
                case "com.apple.mobile.house_arrest":
                    return new HouseArrestService(Path.Combine(device.Folder, "Applications"));
                case "com.apple.mobilesync":
                    return new MobileSyncService(device.Folder);
                case "com.apple.atc":
                    return new AirTrafficService(device.Folder);
                case "com.apple.mobilebackup2": return new MobileBackupService(device.Folder);
                default:
                    return null;
            }
        }

        /// <summary>
        /// diagnostics_relay: GasGauge and MobileGestalt {MobileGestaltKeys} answer from the device's
        /// diagnostics.plist (sections GasGauge and MobileGestalt); Restart is accepted.
        /// </summary>
        internal sealed class DiagnosticsRelayService : PlistService
        {
            private readonly string diagnostics;

            public DiagnosticsRelayService(string diagnostics)
            {
                this.diagnostics = diagnostics;
            }

            protected override void Handle(NSObject message)
            {
                NSDictionary request = message as NSDictionary;
                string name = request?.ObjectForKey("Request")?.ToString();
                NSDictionary stored = File.Exists(diagnostics) ? PropertyListParser.Parse(diagnostics) as NSDictionary : null;
                NSDictionary section = name == null ? null : stored?.ObjectForKey(name) as NSDictionary;
                NSDictionary reply = new NSDictionary();
                if (name == "Restart")
                {
                    // The device's state is its folder: nothing to reload but the answer.
                    reply.Add("Status", "Success");
                    Send(reply);
                    return;
                }
                if (section == null)
                {
                    reply.Add("Status", "Failure");
                    Send(reply);
                    return;
                }
                NSArray keys = request.ObjectForKey("MobileGestaltKeys") as NSArray;
                NSDictionary values = new NSDictionary();
                foreach (KeyValuePair<string, NSObject> item in section)
                {
                    if (keys == null || keys.Contains(new NSString(item.Key)))
                    {
                        values.Add(item.Key, item.Value);
                    }
                }
                NSDictionary result = new NSDictionary();
                result.Add(name, values);
                reply.Add("Diagnostics", result);
                reply.Add("Status", "Success");
                Send(reply);
            }
        }

        /// <summary>
        /// house_arrest: VendDocuments / VendContainer {Identifier} turns the connection into AFC on the app's
        /// container, the folder Applications/&lt;Identifier&gt; of the device.
        /// </summary>
        internal sealed class HouseArrestService : PlistService
        {
            private readonly string applications;

            public HouseArrestService(string applications)
            {
                this.applications = applications;
            }

            protected override void Handle(NSObject message)
            {
                NSDictionary request = message as NSDictionary;
                string command = request?.ObjectForKey("Command")?.ToString();
                string identifier = request?.ObjectForKey("Identifier")?.ToString();
                NSDictionary reply = new NSDictionary();
                string container = string.IsNullOrEmpty(identifier) || identifier.IndexOfAny(new[] { '/', '\\' }) >= 0
                    ? null : Path.Combine(applications, identifier);
                if (command != "VendDocuments" && command != "VendContainer")
                {
                    reply.Add("Error", "UnknownCommand");
                }
                else if (container == null || !Directory.Exists(container))
                {
                    reply.Add("Error", "ApplicationLookupFailed");
                }
                else
                {
                    Connection.Service = new AfcService(container) { Connection = Connection };
                    reply.Add("Status", "Complete");
                }
                Send(reply);
            }
        }

        /// <summary>A one-way byte pipe; Read blocks until data, close, or timeout.</summary>
        internal sealed class BytePipe
        {
            private readonly Queue<byte[]> chunks = new Queue<byte[]>();
            private int offset;
            private bool closed;

            public bool Write(byte[] buffer, int count)
            {
                if (count <= 0) return true;
                byte[] chunk = new byte[count];
                Array.Copy(buffer, chunk, count);
                lock (chunks)
                {
                    if (closed) return false;
                    chunks.Enqueue(chunk);
                    Monitor.PulseAll(chunks);
                }
                return true;
            }

            /// <summary>Bytes read; 0 when closed and drained; -1 on timeout.</summary>
            public int Read(byte[] buffer, int start, int count, int timeoutMs)
            {
                lock (chunks)
                {
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                    while (chunks.Count == 0)
                    {
                        if (closed) return 0;
                        int wait = timeoutMs < 0 ? Timeout.Infinite : (int)Math.Max(0, (end - DateTime.UtcNow).TotalMilliseconds);
                        if (timeoutMs >= 0 && wait == 0) return -1;
                        Monitor.Wait(chunks, wait);
                    }
                    int done = 0;
                    while (done < count && chunks.Count > 0)
                    {
                        byte[] head = chunks.Peek();
                        int n = Math.Min(count - done, head.Length - offset);
                        Array.Copy(head, offset, buffer, start + done, n);
                        done += n;
                        offset += n;
                        if (offset == head.Length)
                        {
                            chunks.Dequeue();
                            offset = 0;
                        }
                    }
                    return done;
                }
            }

            public bool ReadExactly(byte[] buffer, int count)
            {
                for (int done = 0, n; done < count; done += n)
                {
                    n = Read(buffer, done, count - done, Timeout.Infinite);
                    if (n <= 0) return false;
                }
                return true;
            }

            public void Close()
            {
                lock (chunks)
                {
                    closed = true;
                    Monitor.PulseAll(chunks);
                }
            }
        }

        /// <summary>An AMDServiceConnection: a CF object, also known by a small socket-like id.</summary>
        internal sealed class ServiceConnection : CFObject
        {
            public int Id;
            public string Name;
            public Device Device;
            public DeviceService Service;
            public volatile bool Invalid;
            public readonly BytePipe ToDevice = new BytePipe(), ToHost = new BytePipe();
            public override int TypeID => ServiceConnectionTypeID;
            public override void Free() { Invalidate(this); }
        }

        /// <summary>The device side of one service connection.</summary>
        internal abstract class DeviceService
        {
            public ServiceConnection Connection;
            public virtual void Start() { }
        }

        /// <summary>
        /// A service speaking plist messages framed as a 4-byte big-endian length + XML (or binary) plist.
        /// Handle answers each message with Send (or SendRaw); the loop ends when the host closes.
        /// </summary>
        internal abstract class PlistService : DeviceService
        {
            protected abstract void Handle(NSObject message);

            public override void Start()
            {
                new Thread(Run) { IsBackground = true, Name = "service " + Connection.Name }.Start();
            }

            private void Run()
            {
                try
                {
                    NSObject message;
                    while ((message = Receive()) != null) Handle(message);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Device service " + Connection.Name + " failed: " + ex);
                }
                finally
                {
                    Connection.ToHost.Close();
                }
            }

            protected NSObject Receive()
            {
                byte[] header = new byte[4];
                if (!Connection.ToDevice.ReadExactly(header, 4)) return null;
                int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                byte[] body = new byte[length];
                return Connection.ToDevice.ReadExactly(body, length) ? PropertyListParser.Parse(body) : null;
            }

            protected void Send(NSObject message)
            {
                byte[] body = Encoding.UTF8.GetBytes(message.ToXmlPropertyList());
                byte[] header = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
                SendRaw(header);
                SendRaw(body);
            }

            protected void SendRaw(byte[] bytes)
            {
                Connection.ToHost.Write(bytes, bytes.Length);
            }
        }

        private static int StartService(IntPtr device, string serviceName, out ServiceConnection connection)
        {
            connection = null;
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret != 0) return ret;
            if (d.Sessions == 0) return (int)DeviceError.SessionInactive;
            if (string.IsNullOrEmpty(serviceName)) return (int)DeviceError.InvalidArgument;
            DeviceService service = CreateServiceHandler(d, serviceName);
            if (service == null) return (int)DeviceError.ServiceInvalid;
            connection = new ServiceConnection { Name = serviceName, Device = d, Service = service };
            service.Connection = connection;
            Register(connection);
            lock (serviceConnections)
            {
                connection.Id = ++lastServiceId;
                serviceConnections[connection.Id] = connection;
            }
            service.Start();
            return 0;
        }

        /// <summary>By small id (AMDeviceStartService) or by CF handle (AMDeviceSecureStartService).</summary>
        private static ServiceConnection FindConnection(long handle)
        {
            lock (serviceConnections)
            {
                ServiceConnection c;
                if (handle > 0 && handle <= int.MaxValue && serviceConnections.TryGetValue((int)handle, out c)) return c;
            }
            return Get<ServiceConnection>(new IntPtr(handle));
        }

        private static void Invalidate(ServiceConnection connection)
        {
            connection.Invalid = true;
            connection.ToDevice.Close();
            connection.ToHost.Close();
            lock (serviceConnections) serviceConnections.Remove(connection.Id);
        }

        public static int AMDeviceStartService(IntPtr device, string serviceName, ref IntPtr serviceHandle, IntPtr unused)
        {
            ServiceConnection connection;
            int ret = StartService(device, serviceName, out connection);
            if (ret == 0) serviceHandle = new IntPtr(connection.Id);
            return ret;
        }

        public static int AMDeviceSecureStartService(IntPtr device, string serviceName, nint options, ref long serviceConnection)
        {
            ServiceConnection connection;
            int ret = StartService(device, serviceName, out connection);
            if (ret == 0) serviceConnection = connection.Handle.ToInt64();
            return ret;
        }

        /// <summary>Wraps a service from AMDeviceStartService; gives its id, 0 if unknown.</summary>
        public static int AMDServiceConnectionCreate(IntPtr service, IntPtr unused1, IntPtr unused2)
        {
            ServiceConnection c = FindConnection(service.ToInt64());
            return c == null || c.Invalid ? 0 : c.Id;
        }

        private static int ServiceSend(long handle, byte[] data, long length)
        {
            ServiceConnection c = FindConnection(handle);
            if (c == null || c.Invalid || data == null || length < 0) return -1;
            int count = (int)Math.Min(length, data.Length);
            return c.ToDevice.Write(data, count) ? count : -1;
        }

        private static int ServiceReceive(long handle, byte[] buffer, int length)
        {
            ServiceConnection c = FindConnection(handle);
            if (c == null || buffer == null || length < 0) return -1;
            return c.ToHost.Read(buffer, 0, Math.Min(length, buffer.Length), ReceiveTimeoutMs);
        }

        public static int AMDServiceConnectionSend(int connection, byte[] data, int length) => ServiceSend(connection, data, length);
        public static int AMDServiceConnectionSend(long connection, byte[] data, int length) => ServiceSend(connection, data, length);
        public static int AMDServiceConnectionSend(long connection, byte[] data, long length) => ServiceSend(connection, data, length);

        /// <summary>Blocks until bytes arrive; 0 when the device side has closed, -1 on error or timeout.</summary>
        public static int AMDServiceConnectionReceive(int connection, byte[] buffer, int length) => ServiceReceive(connection, buffer, length);
        public static int AMDServiceConnectionReceive(long connection, byte[] buffer, int length) => ServiceReceive(connection, buffer, length);

        public static int AMDServiceConnectionInvalidate(IntPtr connection)
        {
            ServiceConnection c = FindConnection(connection.ToInt64());
            if (c == null) return (int)DeviceError.InvalidArgument;
            Invalidate(c);
            return 0;
        }
    }
}
