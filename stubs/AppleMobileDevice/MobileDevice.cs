// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays MobileDevice's device list and lockdown: each sub-folder of the folder
// named by MOBILEDEVICE_DEVICES is one plugged-in device (folder name = UDID); its lockdown.plist holds the
// lockdown values, its "pairing" file the pairing record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        private static readonly object deviceLock = new object();
        private static readonly Dictionary<string, Device> pluggedDevices = new Dictionary<string, Device>();
        private static readonly Dictionary<long, Device> deviceHandles = new Dictionary<long, Device>();
        private static Subscription subscription;
        private static string mobileDeviceDllPath, airTrafficHostDllPath;

        /// <summary>One plugged-in device; Handle is its am_device block, stable while plugged in.</summary>
        internal sealed class Device
        {
            public string Udid, Folder;
            public IntPtr Handle;
            public bool Plugged = true;
            public int Connections, Sessions;
            public string LockdownPath => Path.Combine(Folder, "lockdown.plist");
            public string PairingPath => Path.Combine(Folder, "pairing");
            public bool Alive => Plugged && Directory.Exists(Folder);
        }

        /// <summary>A notification subscription: its watcher thread and the devices it has announced.</summary>
        private sealed class Subscription
        {
            public DeviceNotificationCallback Callback;
            public volatile bool Active = true;
            public Thread Watcher;
            public readonly Dictionary<string, Announcer> Announced = new Dictionary<string, Announcer>();
        }

        /// <summary>Delivers one device's notifications in order, on a thread of their own.</summary>
        private sealed class Announcer
        {
            private readonly Queue<NotificationMessage> queue = new Queue<NotificationMessage>();
            private bool running;
            public Device Device;

            public void Post(Subscription sub, NotificationMessage msg)
            {
                lock (queue)
                {
                    queue.Enqueue(msg);
                    if (running) return;
                    running = true;
                }
                new Thread(() => Run(sub)) { IsBackground = true, Name = "AMDevice " + Device.Udid }.Start();
            }

            private void Run(Subscription sub)
            {
                while (true)
                {
                    NotificationMessage msg;
                    lock (queue)
                    {
                        if (queue.Count == 0 || !sub.Active)
                        {
                            queue.Clear();
                            running = false;
                            return;
                        }
                        msg = queue.Dequeue();
                    }
                    AMDeviceNotificationCallbackInfo info = new AMDeviceNotificationCallbackInfo { dev_ptr = Device.Handle, msg = msg };
                    try
                    {
                        sub.Callback(ref info);
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        Console.Error.WriteLine("AMDevice notification callback failed: " + ex);
                    }
                }
            }
        }

        /// <summary>Nothing native is loaded by the stand-in; the paths are remembered.</summary>
        public static bool LoadiTunesMobileDevice(string dllPath, string coreFoundationDir, string logPath)
        {
            mobileDeviceDllPath = dllPath;
            return true;
        }

        public static bool LoadAirTrafficHost(string dllPath, string coreFoundationDir)
        {
            airTrafficHostDllPath = dllPath;
            return true;
        }

        public static void UnLoadiTunesMobileDeviec() => mobileDeviceDllPath = null;
        public static void UnLoadAirTrafficHost() => airTrafficHostDllPath = null;

        /// <summary>The Mobile Device library in use: the loaded path, else this stand-in's assembly.</summary>
        public static string GetMobileDeviceDllPathInfo() => string.IsNullOrEmpty(mobileDeviceDllPath) ? typeof(AppleMobileDeviceAPI).Assembly.Location : mobileDeviceDllPath;

        /// <summary>Brings the device list in line with the folders; returns the devices plugged in now.</summary>
        private static List<Device> ScanDevices()
        {
            string root = Environment.GetEnvironmentVariable("MOBILEDEVICE_DEVICES");
            HashSet<string> present = new HashSet<string>();
            try
            {
                // A device shows up once its lockdown.plist is there.
                foreach (string dir in Directory.Exists(root ?? "") ? Directory.GetDirectories(root) : new string[0])
                {
                    if (File.Exists(Path.Combine(dir, "lockdown.plist"))) present.Add(Path.GetFileName(dir));
                }
            }
            catch (IOException)
            {
            }
            lock (deviceLock)
            {
                foreach (Device gone in pluggedDevices.Values.Where(d => !present.Contains(d.Udid) || !d.Alive).ToList())
                {
                    gone.Plugged = false;
                    pluggedDevices.Remove(gone.Udid);
                }
                foreach (string udid in present.OrderBy(u => u, StringComparer.Ordinal))
                {
                    if (pluggedDevices.ContainsKey(udid)) continue;
                    Device device = new Device { Udid = udid, Folder = Path.Combine(Path.GetFullPath(root), udid), Handle = Marshal.AllocHGlobal(64) };
                    pluggedDevices[udid] = device;
                    deviceHandles[device.Handle.ToInt64()] = device;
                }
                return pluggedDevices.Values.ToList();
            }
        }

        private static void Watch(Subscription sub)
        {
            while (sub.Active)
            {
                List<Device> now = ScanDevices();
                foreach (Device device in now)
                {
                    Announcer known;
                    if (sub.Announced.TryGetValue(device.Udid, out known) && known.Device == device) continue;
                    if (known != null) known.Post(sub, NotificationMessage.Disconnected);
                    Announcer announcer = new Announcer { Device = device };
                    sub.Announced[device.Udid] = announcer;
                    announcer.Post(sub, NotificationMessage.Connected);
                }
                foreach (string udid in sub.Announced.Keys.Where(u => !now.Any(d => d.Udid == u)).ToList())
                {
                    sub.Announced[udid].Post(sub, NotificationMessage.Disconnected);
                    sub.Announced.Remove(udid);
                }
                Thread.Sleep(300);
            }
        }

        /// <summary>Starts watching the devices folder; the callback gets Connected / Disconnected per device.</summary>
        public static int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused0, uint unused1, uint unused2, ref AMDeviceNotification notification)
        {
            if (callback == null) return (int)DeviceError.InvalidArgument;
            AMDeviceNotificationUnsubscribe();
            Subscription sub = new Subscription { Callback = callback };
            sub.Watcher = new Thread(() => Watch(sub)) { IsBackground = true, Name = "AMDevice notifications" };
            lock (deviceLock) subscription = sub;
            notification.cookie = (uint)sub.GetHashCode();
            sub.Watcher.Start();
            return 0;
        }

        public static int AMDeviceNotificationUnsubscribe()
        {
            Subscription sub;
            lock (deviceLock)
            {
                sub = subscription;
                subscription = null;
            }
            if (sub == null) return (int)DeviceError.InvalidArgument;
            sub.Active = false;
            if (Thread.CurrentThread != sub.Watcher) sub.Watcher.Join(2000);
            return 0;
        }

        private static Device FindDevice(IntPtr device)
        {
            lock (deviceLock) return deviceHandles.TryGetValue(device.ToInt64(), out Device d) ? d : null;
        }

        private static NSDictionary ReadLockdown(Device device)
        {
            for (int attempt = 0; attempt < 6 && File.Exists(device.LockdownPath); attempt++)
            {
                try
                {
                    return PropertyListParser.Parse(File.ReadAllBytes(device.LockdownPath)) as NSDictionary ?? new NSDictionary();
                }
                catch (Exception)
                {
                    // The file may be in the middle of being rewritten by a test.
                    Thread.Sleep(50);
                }
            }
            return new NSDictionary();
        }

        private static bool IsPasswordProtected(Device device) => (ReadLockdown(device).ObjectForKey("PasswordProtected") as NSNumber)?.ToBool() == true;
        private static int CheckDevice(Device device) => device == null ? (int)DeviceError.InvalidArgument : device.Alive ? 0 : (int)DeviceError.DeviceDisconnected;

        /// <summary>The device's UDID as a new CFString.</summary>
        public static IntPtr AMDeviceCopyDeviceIdentifier(nint device) => StringToCFString(FindDevice(device)?.Udid);

        public static int AMDeviceConnect(IntPtr device)
        {
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret == 0) lock (d) d.Connections++;
            return ret;
        }

        public static int AMDeviceDisconnect(IntPtr device)
        {
            Device d = FindDevice(device);
            if (d == null) return (int)DeviceError.InvalidArgument;
            lock (d)
            {
                d.Connections = Math.Max(0, d.Connections - 1);
                if (d.Connections == 0) d.Sessions = 0;
            }
            return 0;
        }

        public static int AMDeviceIsPaired(IntPtr device) => FindDevice(device) is Device d && d.Alive && File.Exists(d.PairingPath) ? 1 : 0;

        /// <summary>Writes the pairing record, unless the device is locked with a passcode.</summary>
        public static int AMDevicePair(IntPtr device)
        {
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret != 0) return ret;
            if (IsPasswordProtected(d)) return (int)DeviceError.PasswordProtected;
            NSDictionary record = new NSDictionary();
            record["HostID"] = new NSString(Guid.NewGuid().ToString().ToUpperInvariant());
            record["SystemBUID"] = new NSString(Guid.NewGuid().ToString().ToUpperInvariant());
            record["PairedAt"] = new NSDate(DateTime.UtcNow);
            File.WriteAllText(d.PairingPath, record.ToXmlPropertyList());
            return 0;
        }

        public static int AMDeviceValidatePairing(IntPtr device)
        {
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret != 0) return ret;
            if (IsPasswordProtected(d)) return (int)DeviceError.PasswordProtected;
            return File.Exists(d.PairingPath) ? 0 : (int)DeviceError.InvalidHostID;
        }

        public static int AMDeviceStartSession(IntPtr device)
        {
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret != 0) return ret;
            if (d.Connections == 0) return (int)DeviceError.NotConnected;
            if (IsPasswordProtected(d)) return (int)DeviceError.PasswordProtected;
            if (!File.Exists(d.PairingPath)) return (int)DeviceError.InvalidHostID;
            lock (d) d.Sessions++;
            return 0;
        }

        public static int AMDeviceStopSession(IntPtr device)
        {
            Device d = FindDevice(device);
            if (d == null) return (int)DeviceError.InvalidArgument;
            lock (d)
            {
                if (d.Sessions == 0) return (int)DeviceError.SessionInactive;
                d.Sessions--;
            }
            return 0;
        }

        /// <summary>
        /// A lockdown value as a new CF tree: zero domain = the top-level values, zero key = the whole domain.
        /// Zero when missing.
        /// </summary>
        public static IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key)
        {
            Device d = FindDevice(device);
            if (CheckDevice(d) != 0) return IntPtr.Zero;
            NSDictionary values = ReadLockdown(d);
            if (domain != IntPtr.Zero)
            {
                CFString domainName = Get<CFString>(domain);
                NSDictionary domains = values.ObjectForKey("Domains") as NSDictionary;
                values = domainName == null || domains == null ? null : domains.ObjectForKey(domainName.Text) as NSDictionary;
            }
            else
            {
                values.Remove("Domains");
            }
            if (values == null) return IntPtr.Zero;
            if (key == IntPtr.Zero) return FromNSObject(values);
            CFString keyName = Get<CFString>(key);
            NSObject value = keyName == null ? null : values.ObjectForKey(keyName.Text);
            return value == null ? IntPtr.Zero : FromNSObject(value);
        }

        /// <summary>Writes a lockdown value back to the device's lockdown.plist.</summary>
        public static int AMDeviceSetValue(IntPtr device, IntPtr domain, IntPtr key, IntPtr value)
        {
            Device d = FindDevice(device);
            int ret = CheckDevice(d);
            if (ret != 0) return ret;
            CFString keyName = Get<CFString>(key), domainName = Get<CFString>(domain);
            if (keyName == null || (domain != IntPtr.Zero && domainName == null)) return (int)DeviceError.InvalidArgument;
            NSObject newValue;
            try
            {
                newValue = ToNSObject(value);
            }
            catch (InvalidOperationException)
            {
                return (int)DeviceError.InvalidArgument;
            }
            lock (d)
            {
                NSDictionary values = ReadLockdown(d), target = values;
                if (domainName != null)
                {
                    NSDictionary domains = values.ObjectForKey("Domains") as NSDictionary;
                    if (domains == null) values["Domains"] = domains = new NSDictionary();
                    target = domains.ObjectForKey(domainName.Text) as NSDictionary;
                    if (target == null) domains[domainName.Text] = target = new NSDictionary();
                }
                target[keyName.Text] = newValue;
                string temp = d.LockdownPath + ".tmp";
                File.WriteAllText(temp, values.ToXmlPropertyList());
                File.Copy(temp, d.LockdownPath, true);
                File.Delete(temp);
            }
            return 0;
        }

        /// <summary>1 = USB, 2 = Wi-Fi (lockdown key ConnectionType == "Wifi"), 0 = unknown device.</summary>
        public static int AMDeviceGetInterfaceType(IntPtr device)
        {
            Device d = FindDevice(device);
            if (CheckDevice(d) != 0) return 0;
            NSString type = ReadLockdown(d).ObjectForKey("ConnectionType") as NSString;
            return type != null && string.Equals(type.Content, "Wifi", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
        }
    }
}
