using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class StartTests
    {
        private readonly ServiceFixture _service;

        public StartTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void ProgramStartAnnouncesADeviceThatWasAlreadyThere()
        {
            string devices = Path.Combine(Path.GetTempPath(), "maciosservice-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(devices);
            Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" 00008030-START0000001 \"Start Phone\"",
                Path.Combine(ServiceFixture.RepoRoot(), "stubs", "AppleMobileDevice", "new-device.sh"), devices)) { UseShellExecute = false }).WaitForExit();
            int port = new Random().Next(30000, 40000);
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", new Uri(typeof(Program).Assembly.CodeBase).LocalPath, port)) { UseShellExecute = false };
            info.EnvironmentVariables["MOBILEDEVICE_DEVICES"] = devices;
            using (Process program = Process.Start(info))
            {
                try
                {
                    Thread.Sleep(3000);
                    using (var agent = new AgentClient(port))
                    {
                        var start = agent.ReadUntil("IpodAdd", "start");
                        Assert.Equal("00008030-START0000001", start["Udid"]);
                        Assert.Equal("Start Phone", start["Devicename"]);
                        var ok = agent.ReadUntil("IpodAdd", "ok");
                        Assert.Equal("00008030-START0000001", ok["Udid"]);
                        Assert.True(int.Parse((string)ok["CreateService"]) > 0);
                    }
                }
                finally
                {
                    program.Kill();
                    Directory.Delete(devices, true);
                }
            }
        }

        [Fact]
        public void PluggedDeviceIsAnnouncedAndItsCreateServiceOpensServices()
        {
            const string udid = "00008030-PLUG000000001";
            using (var agent = new AgentClient(_service.Port))
            {
                _service.PlugIn(udid, "Plug Phone");
                try
                {
                    var start = agent.ReadUntil("IpodAdd", "start");
                    Assert.Equal(udid, start["Udid"]);
                    Assert.Equal("Plug Phone", start["Devicename"]);
                    Assert.Equal("iPhone", start["Devicetype"]);
                    Assert.Equal("UsbConnect", start["Connecttype"]);
                    Assert.False(string.IsNullOrEmpty((string)start["Serialnumber"]));
                    int port = int.Parse((string)agent.ReadUntil("IpodAdd", "ok")["CreateService"]);

                    using (var device = new AgentClient(port))
                    {
                        var ack = device.Read();
                        Assert.Equal("CreateSerivce", ack["Command"]);
                        Assert.Equal(udid, ack["Udid"]);

                        device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", udid }, { "ServiceName", "CreateService" } });
                        var created = device.Read();
                        Assert.Equal("CreateService", created["Command"]);
                        Assert.Equal(udid, created["Udid"]);
                        using (var service = new AgentClient(int.Parse((string)created["port"])))
                        {
                            Assert.Equal("CreateSerivce", service.Read()["Command"]);
                        }

                        device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", udid }, { "ServiceName", "NoSuchService" } });
                        Assert.Equal("创建服务失败", device.Read()["Text"]);
                        device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", udid } });
                        Assert.Equal("服务名称为空", device.Read()["Text"]);
                        device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", "another-device" }, { "ServiceName", "CreateService" } });
                        Assert.Equal("命令不能识别", device.Read()["Text"]);
                        device.SendRaw(new byte[0]);
                        Assert.Equal("收到数据为空", device.Read()["Text"]);
                        // A frame that is not a property list leaves the service running.
                        device.SendRaw(Encoding.ASCII.GetBytes("hello"));
                        Assert.Equal("收到数据为空", device.Read()["Text"]);
                    }

                    _service.Unplug(udid);
                    Assert.Equal(udid, agent.ReadUntil("IpodDelete")["Udid"]);
                    Thread.Sleep(500);
                    Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                }
                finally
                {
                    if (Directory.Exists(Path.Combine(_service.DevicesFolder, udid)))
                    {
                        _service.Unplug(udid);
                    }
                }
            }
        }

        [Fact]
        public void LockedDeviceAsksForThePasscodeAndIsAnnouncedOnceUnlocked()
        {
            const string udid = "00008030-LOCK000000001";
            int port = 0;
            using (var agent = new AgentClient(_service.Port))
            {
                string device = _service.PlugIn(udid, "Locked Phone", locked: true);
                try
                {
                    var pwd = agent.ReadUntil("devicepwd");
                    Assert.Equal(udid, pwd["udid"]);
                    Assert.NotNull(AgentClient.Get(pwd, "Error"));

                    ServiceFixture.SetLockdownValue(device, "PasswordProtected", false);
                    Assert.Equal(udid, agent.ReadUntil("IpodAdd", "start")["Udid"]);
                    var ok = agent.ReadUntil("IpodAdd", "ok");
                    Assert.Equal(udid, ok["Udid"]);
                    port = int.Parse((string)ok["CreateService"]);
                }
                finally
                {
                    _service.Unplug(udid);
                    agent.ReadUntil("IpodDelete");
                }
                // The device's CreateService frees its port even though no Agent connected to it.
                Thread.Sleep(500);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            }
        }

        [Fact]
        public void ANewAgentConnectionProbesThePreviousOneWithShakeHands()
        {
            using (var first = new AgentClient(_service.Port))
            {
                Thread.Sleep(300);
                using (var second = new AgentClient(_service.Port))
                {
                    Assert.Equal("ShakeHands", first.Read()["Command"]);
                }
            }
        }
    }
}
