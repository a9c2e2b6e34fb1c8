using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BriviTec.Plist;
using LormeMex;
using LormeMex.CPod;
using VelraLixEncryptor;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// IpodBaseInfoService, the passcode check and the messages sync through AirTraffic, and the export keys
    /// of DeviceConfigService, through the running services.
    /// </summary>
    [Collection("Service")]
    public class DeviceInfoSyncTests
    {
        private readonly ServiceFixture _service;

        public DeviceInfoSyncTests(ServiceFixture service)
        {
            _service = service;
        }

        private static Dictionary<string, object> Info(DeviceSession session, string command)
        {
            return session.Call("IpodBaseInfoService", new Dictionary<string, object> { { "Command", command } }).Last();
        }

        [Fact]
        public void GetBaseInfoSendsTheDevicesValues()
        {
            using (var session = new DeviceSession(_service, "00008030-INFOBASE0001", "Base Phone"))
            {
                var info = Info(session, "GetBaseInfo");
                Assert.Equal(new object[] { "Base Phone", "14.8", 64000000000L, 80L, false },
                    new[] { info["DeviceName"], info["Version"], info["TotalDiskCapacity"], info["CurrentCapacity"], info["IsJailbreaked"] });
            }
        }

        [Fact]
        public void RefreshBaseInfoRereadsTheDevice()
        {
            using (var session = new DeviceSession(_service, "00008030-INFOREFR0001", "Old Name"))
            {
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "DeviceName", "New Name");
                Assert.Equal("Old Name", Info(session, "GetBaseInfo")["DeviceName"]);
                Assert.Equal("New Name", Info(session, "RefreshBaseInfo")["DeviceName"]);
            }
        }

        [Fact]
        public void GetDeviceDetailedDatasSendsTheLockdownValues()
        {
            using (var session = new DeviceSession(_service, "00008030-INFODETL0001"))
            {
                var info = Info(session, "GetDeviceDetailedDatas");
                Assert.Equal(new object[] { "iPhone10,4", "Test Phone", "0" }, new[] { info["ProductType"], info["DeviceName"], info["PasswordProtected"] });
                Assert.Equal(session.Pod.iPhoneObject.SerialNumber, info["SerialNumber"]);
            }
        }

        [Fact]
        public void GetBatterInfoReadsTheDiagnostics()
        {
            using (var session = new DeviceSession(_service, "00008030-INFOBATT0001"))
            {
                PListReadWrite.writeXml(new Dictionary<string, object> {
                    { "GasGauge", new Dictionary<string, object> { { "CycleCount", 12L }, { "DesignCapacity", 1821L }, { "FullChargeCapacity", 1700L } } },
                    { "MobileGestalt", new Dictionary<string, object> { { "BatteryCurrentCapacity", 80L }, { "BatteryIsCharging", true }, { "BatteryIsFullyCharged", false },
                        { "ExternalPowerSourceConnected", true }, { "RequiredBatteryLevelForSoftwareUpdate", 50L } } } },
                    Path.Combine(session.DeviceFolder, "diagnostics.plist"));
                var info = Info(session, "GetBatterInfo");
                Assert.Equal(new object[] { "12", "1821", "1700", "80", "True", "False", "50" },
                    new[] { "CycleCount", "DesignCapacity", "FullChargeCapacity", "BatteryCurrentCapacity", "BatteryIsCharging", "BatteryIsFullyCharged",
                        "RequiredBatteryLevelForSoftwareUpdate" }.Select(k => info[k]));
            }
        }

        [Fact]
        public void IsDevicepwdAsksAnIos8DeviceThroughAirTraffic()
        {
            using (var session = new DeviceSession(_service, "00008030-INFOPWD00001"))
            {
                // Other versions are not asked.
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "PasscodeLocked", true);
                Assert.Equal("false", Info(session, "IsDevicepwd")["IsPwd"]);

                ServiceFixture.SetLockdownValue(session.DeviceFolder, "ProductVersion", "8.4");
                Info(session, "RefreshBaseInfo");
                Assert.Equal("true", Info(session, "IsDevicepwd")["IsPwd"]);
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "PasscodeLocked", false);
                Assert.Equal("false", Info(session, "IsDevicepwd")["IsPwd"]);
            }
        }

        [Fact]
        public void SyncSmsReplacesTheDevicesMessagesAndReadsThemBack()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCSMS00001"))
            {
                string store = Path.Combine(session.DeviceFolder, "Library", "SMS", "sms.db");
                Directory.CreateDirectory(Path.GetDirectoryName(store));
                File.WriteAllText(store, "old messages");
                File.WriteAllText(store + "-wal", "old journal");
                string local = Path.Combine(session.Pod.Session.TempFilesPath, "sms.db");
                File.WriteAllText(local, "stale copy");
                string backup = Path.Combine(Path.GetTempPath(), "maciosservice-sms-" + session.Udid + ".db");
                File.WriteAllText(backup, "restored messages");

                var replies = session.Call("ContactsService", new Dictionary<string, object> { { "Command", "SyncSms" }, { "Path", backup } });
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal("restored messages", File.ReadAllText(store));
                Assert.False(File.Exists(store + "-wal"));
                Assert.Equal("restored messages", File.ReadAllText(local));
                Assert.Empty(Directory.GetFiles(MediaDevice.DevicePath(session, "/iTunes_Control/Sync/Message")));
            }
        }

        [Fact]
        public void EncryptConfigTurnsOnEncryptedExports()
        {
            using (var session = new DeviceSession(_service, "00008030-ENCRYPT00001"))
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                MediaDevice.MakeLibrary(session);
                DMEncryDataInitializer keys = DMEncryDataInitializer.getInstence();
                string pc = ServiceFixture.NewPcFolder();
                try
                {
                    var config = new Dictionary<string, object> { { "Command", "EncryptConfig" }, { "ConfigState", "PECS_State_EnableEncrypt" },
                        { "ProtectPrePem", new byte[] { 1 } }, { "KeybagData", new byte[] { 2 } }, { "PersistentKey", new byte[] { 3 } },
                        { "isEncrypt", true }, { "SubState", "2" } };
                    // Without the public key nothing is turned on.
                    Assert.Equal("off", session.Call("DeviceConfigService", config).Last()["state"]);
                    config["PubString"] = Encoding.ASCII.GetBytes(MediaLibraryTests.PublicKeyPem(rsa.ExportParameters(false)));
                    Assert.Equal("ok", session.Call("DeviceConfigService", config).Last()["state"]);

                    Func<Dictionary<string, object>> export = () => session.Call("MediaService", new Dictionary<string, object> { { "Command", "ExportTracks" },
                        { "nodes", "Category_Music" }, { "destination", pc }, { "isTempEncrypt", true },
                        { "source", new Dictionary<string, object> { { "Blue", new Dictionary<string, object> { { "101", "/iTunes_Control/Music/F00/AAAA.mp3" } } } } } }).Last();
                    Assert.Equal("ok", export()["state"]);
                    Assert.True(File.Exists(Path.Combine(pc, "Blue.mp3.velralix")));
                    Assert.False(File.Exists(Path.Combine(pc, "Blue.mp3")));

                    Assert.Equal("ok", session.Call("DeviceConfigService", new Dictionary<string, object> {
                        { "Command", "EncryptConfig" }, { "ConfigState", "PECS_State_DisableEncrypt" } }).Last()["state"]);
                    Assert.False(keys.isEncrypt);
                    // With encryption off the copy is plain, under the name that the reply gives.
                    Assert.Equal(new List<object> { Path.Combine(pc, "Blue.mp3") }, export()["pathList"]);
                    Assert.Equal(100, new FileInfo(Path.Combine(pc, "Blue.mp3")).Length);
                }
                finally
                {
                    keys.isEncrypt = false;
                    keys.PubString = null;
                    keys.stateL = 0;
                }
            }
        }
    }
}
