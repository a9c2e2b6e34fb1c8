using System;
using System.Collections.Generic;
using System.IO;
using BriviTec.Plist;
using LormeMex;
using LormeMex.ConfigerPlists;
using LormeMex.CPod;
using LormeMex.DataTypes;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Plist;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Per-device settings plists, the rebind flags and the Ringtones.plist writer.
    /// </summary>
    [Collection("Service")]
    public class DeviceConfigAndFlagsTests
    {
        private readonly ServiceFixture _service;

        public DeviceConfigAndFlagsTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void AppAndWifiSettingsAreSavedOnTheDeviceAndReadBack()
        {
            using (var session = new DeviceSession(_service, "00008030-CONFIG000001"))
            {
                IPod pod = session.Pod;
                // No file on the device yet: the defaults.
                var app = new AppConfigPlist(pod);
                Assert.True(app.IsAppUpgrade);
                app.CreateConfigFile(IPhoneConnector.ArchiveTypeEnum.ApplicationOnly, IPhoneConnector.ArchiveTypeEnum.DocumentsOnly,
                    IPhoneConnector.ArchiveTypeEnum.All, false, false, true);
                new WifiConfigPlist(pod).CreateConfigFile(true, false, true);
                Assert.True(File.Exists(Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "VelraLixConfig", "VelraLixAppConfig.plist")));
                Assert.True(File.Exists(Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "calriVioConfig", "calriVioWifiConfig.plist")));

                var read = new AppConfigPlist(pod);
                Assert.Equal(new object[] { IPhoneConnector.ArchiveTypeEnum.ApplicationOnly, IPhoneConnector.ArchiveTypeEnum.DocumentsOnly, IPhoneConnector.ArchiveTypeEnum.All, false, false, true },
                    new object[] { read.AppExportToiTunesType, read.AppExportToPCType, read.AppExportToDeviceType, read.IsAppImportJustData, read.IsAppUpgrade, read.IsAppDowngrade });
                var wifi = new WifiConfigPlist(pod);
                Assert.Equal(new[] { true, false, true }, new[] { wifi.EnableWifi, wifi.EnableSwitchUSBToWifi, wifi.EnableSwitchWifiToUSB });
            }
        }

        [Fact]
        public void RebindFlagsFollowTheMediaTypesAndAreClearedPerCategory()
        {
            using (var session = new DeviceSession(_service, "00008030-REBIND000001"))
            {
                IPod pod = session.Pod;
                ReBindListValueTool.ResetReBindListValue(pod, new[] { MediaType.Audio, MediaType.Ringtone });
                Assert.Equal(0x163u, pod.ReBindListValue);
                Assert.True(ReBindListValueTool.IsNeedReBindList(pod, "Category_Music"));
                Assert.True(ReBindListValueTool.IsNeedReBindList(pod, "Category_Ringtone"));
                Assert.False(ReBindListValueTool.IsNeedReBindList(pod, "Category_Movies"));

                ReBindListValueTool.ReCalculateReBindValue(pod, "Category_Music");
                Assert.False(ReBindListValueTool.IsNeedReBindList(pod, "Category_Music"));
                Assert.True(ReBindListValueTool.IsNeedReBindList(pod, "Category_Ringtone"));
                ReBindListValueTool.ReCalculateReBindValue(pod, "Category_Ringtone");
                Assert.Equal(0x1u, pod.ReBindListValue);
                ReBindListValueTool.ResetReBindListValue(pod, null);
                Assert.Equal(0u, pod.ReBindListValue);
            }
        }

        [Fact]
        public void RingtonesPlistListsTheTracksByFileName()
        {
            string folder = Path.Combine(Path.GetTempPath(), "maciosservice-rt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Ringtones.plist");
            var tracks = new List<Track>
            {
                new Track { DBId = 255, Title = "Bell", Length = new IPodTrackLength(3500), FilePath = @"iTunes_Control\Ringtones\ABCD.m4r" },
                // No backslash: left out.
                new Track { DBId = 1, Title = "Other", Length = new IPodTrackLength(1), FilePath = "EFGH.m4r" }
            };
            RingtongPlist.WriteRingtongPlist(path, tracks);

            var ringtones = (Dictionary<string, object>)((Dictionary<string, object>)PListReadWrite.readPlist(path))["Ringtones"];
            var bell = (Dictionary<string, object>)Assert.Single(ringtones, r => r.Key == "ABCD.m4r").Value;
            Assert.Single(ringtones);
            Assert.Equal(new object[] { "ff", "Bell", false, 3500L }, new object[] { bell["GUID"], bell["Name"], bell["Purchased"], Convert.ToInt64(bell["Total Time"]) });
        }
    }
}
