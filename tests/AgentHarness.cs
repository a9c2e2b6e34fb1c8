using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Starts the program once per test run, as Program.Main does, on a free port with an empty
    /// devices folder; tests plug devices in by making folders in it.
    /// </summary>
    public class ServiceFixture
    {
        public readonly string DevicesFolder;
        public readonly int Port;

        public ServiceFixture()
        {
            DevicesFolder = Path.Combine(Path.GetTempPath(), "maciosservice-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DevicesFolder);
            Environment.SetEnvironmentVariable("MOBILEDEVICE_DEVICES", DevicesFolder);
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            Port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new Thread(() => Program.Main(new[] { Port.ToString() })) { IsBackground = true }.Start();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) { }
                    // The probe connection is replaced by the tests' own Agent connections.
                    Thread.Sleep(200);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Makes a device folder with the stand-in's script; the device is plugged in.</summary>
        public string PlugIn(string udid, string name, bool locked = false)
        {
            string script = Path.Combine(RepoRoot(), "stubs", "AppleMobileDevice", "new-device.sh");
            // Made aside and moved in, so the device appears whole.
            string staging = Path.Combine(Path.GetTempPath(), "maciosservice-staging-" + udid);
            var info = new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" {2} \"{3}\"", script, staging, udid, name)) { UseShellExecute = false };
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
            }
            string device = Path.Combine(staging, udid);
            if (locked)
            {
                SetLockdownValue(device, "PasswordProtected", true);
            }
            string target = Path.Combine(DevicesFolder, udid);
            Directory.Move(device, target);
            Directory.Delete(staging, true);
            return target;
        }

        /// <summary>A new empty folder on the PC side.</summary>
        public static string NewPcFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "maciosservice-pc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void SetLockdownValue(string device, string key, object value)
        {
            string path = Path.Combine(device, "lockdown.plist");
            var values = (Dictionary<string, object>)PListReadWrite.readPlist(path);
            values[key] = value;
            // Written aside and swapped in, as a device changes its state at once.
            PListReadWrite.writeXml(values, path + ".new");
            File.Replace(path + ".new", path, null);
        }

        public void Unplug(string udid)
        {
            Directory.Delete(Path.Combine(DevicesFolder, udid), true);
        }

        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MacIosService.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>
    /// One Agent connection with one plugged-in device: its CreateService port, and the per-job
    /// services opened through it. Dispose unplugs the device.
    /// </summary>
    public class DeviceSession : IDisposable
    {
        public readonly AgentClient Agent;
        /// <summary>The Agent's lasting connection to the device's CreateService.</summary>
        public readonly AgentClient Device;
        public readonly string Udid;
        public readonly string DeviceFolder;
        public readonly int Port;
        private readonly ServiceFixture _service;

        public DeviceSession(ServiceFixture service, string udid, string name = "Test Phone")
        {
            _service = service;
            Udid = udid;
            Agent = new AgentClient(service.Port);
            DeviceFolder = service.PlugIn(udid, name);
            Agent.ReadUntil("IpodAdd", "start");
            Port = int.Parse((string)Agent.ReadUntil("IpodAdd", "ok")["CreateService"]);
            Device = new AgentClient(Port);
            Device.Read();
        }

        /// <summary>The device library object the running service loaded for this device.</summary>
        public LormeMex.IPod Pod
        {
            get
            {
                var lockdown = (Dictionary<string, object>)PListReadWrite.readPlist(Path.Combine(DeviceFolder, "lockdown.plist"));
                return LormeMex.CPod.CIPodManager.getInstence().GetCIPodByKey((string)lockdown["SerialNumber"]);
            }
        }

        /// <summary>Opens MacIosService.&lt;serviceName&gt; and sends it one request.</summary>
        public AgentClient Request(string serviceName, Dictionary<string, object> request)
        {
            Device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", Udid }, { "ServiceName", serviceName } });
            int port = int.Parse((string)Device.Read()["port"]);
            var client = new AgentClient(port);
            Assert.Equal("CreateSerivce", client.Read()["Command"]);
            request["Udid"] = Udid;
            client.Send(request);
            return client;
        }

        /// <summary>Sends one request and returns every reply up to the final one (state ok/off/fail, or one without state).</summary>
        public List<Dictionary<string, object>> Call(string serviceName, Dictionary<string, object> request)
        {
            var replies = new List<Dictionary<string, object>>();
            using (var client = Request(serviceName, request))
            {
                while (true)
                {
                    var reply = client.Read();
                    replies.Add(reply);
                    object state = AgentClient.Get(reply, "state");
                    if (state == null || "ok".Equals(state) || "off".Equals(state) || "fail".Equals(state))
                    {
                        return replies;
                    }
                }
            }
        }

        public void Dispose()
        {
            Device.Dispose();
            _service.Unplug(Udid);
            Agent.ReadUntil("IpodDelete");
            Agent.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The Agent's side of one connection: 8 upper-case hex digits of length, then an XML plist.
    /// </summary>
    public class AgentClient : IDisposable
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;

        public AgentClient(int port)
        {
            _client = new TcpClient("127.0.0.1", port);
            _client.ReceiveTimeout = 20000;
            _stream = _client.GetStream();
        }

        public void Send(Dictionary<string, object> message)
        {
            byte[] body = Encoding.UTF8.GetBytes(PListReadWrite.writeXml(message));
            SendRaw(body);
        }

        public void SendRaw(byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes(body.Length.ToString("X8"));
            _stream.Write(head, 0, head.Length);
            _stream.Write(body, 0, body.Length);
        }

        public Dictionary<string, object> Read()
        {
            int length = int.Parse(Encoding.ASCII.GetString(ReadExact(8)), System.Globalization.NumberStyles.HexNumber);
            return (Dictionary<string, object>)PListReadWrite.readPlist(ReadExact(length));
        }

        /// <summary>Reads messages until one with this Command (and State, if given) arrives.</summary>
        public Dictionary<string, object> ReadUntil(string command, string state = null)
        {
            while (true)
            {
                var message = Read();
                if ((string)message["Command"] == command && (state == null || state.Equals(Get(message, "State"))))
                {
                    return message;
                }
            }
        }

        public static object Get(Dictionary<string, object> message, string key)
        {
            object value;
            return message.TryGetValue(key, out value) ? value : null;
        }

        private byte[] ReadExact(int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = _stream.Read(buffer, read, length - read);
                if (n <= 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
