using System;
using System.IO;
using BriviTec.RegisterInfo;
using BriviTec.Tool;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// SoftwareInfo's edition state is static and shared with the running service, so these tests
    /// run on their own, after the others.
    /// </summary>
    [CollectionDefinition("Registration", DisableParallelization = true)]
    public class RegistrationCollection
    {
    }

    [Collection("Registration")]
    public class RegistrationTests : IDisposable
    {
        private readonly string _programAppName = SoftwareInfo.ProgramAppName;
        private readonly bool _isProProduct = SoftwareInfo.IsProProduct;

        public void Dispose()
        {
            SoftwareInfo.IsProProduct = _isProProduct;
            SoftwareInfo.ProgramAppName = _programAppName;
            if (_programAppName != null)
            {
                SoftwareInfo.getInstence().GetRegisterInfo();
            }
        }

        private static SoftwareInfo Edition(string programName)
        {
            SoftwareInfo.ProgramAppName = programName;
            SoftwareInfo software = SoftwareInfo.getInstence();
            software.GetRegisterInfo();
            return software;
        }

        /// <summary>Writes an ini file where the code keeps it and gives the file back as it was afterwards.</summary>
        private static void WithIni(string path, string text, Action action)
        {
            byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            File.WriteAllText(path, text);
            try
            {
                action();
            }
            finally
            {
                if (before != null)
                {
                    File.WriteAllBytes(path, before);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void EditionAndFeatureFlagsComeFromTheProgramName()
        {
            SoftwareInfo.IsProProduct = false;
            SoftwareInfo software = Edition("PhoneTrans Pro");
            Assert.Equal(AppNameEnum.PhoneTrans_Pro, software.ProgramBaseInfo.AppName);
            Assert.Equal("PhoneTrans Pro", SoftwareInfo.GetProductName());
            Assert.Equal(1, SoftwareInfo.GetProductType());
            Assert.False(software.IsSupportIPod);
            Assert.False(software.IsSupportiTunesLib);
            Assert.False(software.IsSupportConverter);
            Assert.False(software.IsNeedRegister);
            Assert.True(SoftwareInfo.IsFreeProgram());

            software = Edition(" podtrans ");
            Assert.Equal(AppNameEnum.PodTrans, software.ProgramBaseInfo.AppName);
            Assert.Equal(2, SoftwareInfo.GetProductType());
            Assert.True(software.IsSupportIPod);
            Assert.True(software.IsSupportiTunesLib);
            Assert.True(software.IsSupportConverter);
            Assert.False(SoftwareInfo.IsConniPhoneiPad());

            Assert.Equal(AppNameEnum.AnyTrans, Edition("AnyTrans-JP").ProgramBaseInfo.AppName);

            // The Pro build of PhoneTrans needs registration and gets the converter.
            SoftwareInfo.IsProProduct = true;
            software = Edition("phonetranspro");
            Assert.True(software.IsNeedRegister);
            Assert.True(software.IsSupportConverter);
        }

        [Fact]
        public void WrongLicenceCodeIsRefusedAndNothingIsRecorded()
        {
            const string code = "ABCD-EFGH-IJKL-MNOP-1234";
            SoftwareInfo.IsProProduct = true;
            SoftwareInfo software = Edition("PhoneTrans Pro");
            string ini = software.GetRegIniFilePath();
            string plist = software.GetRegPlistFilePath();
            bool plistBefore = File.Exists(plist);

            // A code kept in ConfigReg.ini doesn't make the copy registered either.
            WithIni(ini, "[PhoneTrans_Pro]\r\nAppName=PhoneTrans_Pro\r\nVersionNumber=3.2.1\r\nSerialNumber=" + code + "\r\n", () =>
            {
                software.GetRegisterInfo();
                Assert.False(SoftwareInfo.IsRegister);
                Assert.Equal("PhoneTrans Pro", software.AppName);
                Assert.Equal("3.2.1", software.VersionNumber);

                RegisterClass register = RegisterClass.getInstence();
                Assert.False(register.WriteRegIniLicence(code));
                Assert.True(File.Exists(ini));
                Assert.Equal("ITIP022", Assert.Throws<Exception>(() => register.WriteRegisterByLicence(code)).Message);
                Assert.Equal("ITIP022", Assert.Throws<Exception>(() => register.WriteRegisterDBLicence(code)).Message);
            });
            Assert.Equal(plistBefore, File.Exists(plist));
            Assert.NotEqual(code, OperatingRegister.ReadReg("", RegKeyEnum.SerialNumber.ToString()));
        }

        [Fact]
        public void RegistryCounterWrittenForOneDeviceIsReadBackForItAndNotForAnother()
        {
            string one = "DEV1" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
            string two = "DEV2" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
            SoftwareInfo software = Edition(_programAppName ?? "maciosservice.tests");
            bool rootBefore = OperatingRegister.IsSubKeyExist("");
            DeviceRegInfo info = DeviceRegInfo.getInstence();
            try
            {
                // A copy that needs no registration keeps no counters.
                software.IsNeedRegister = false;
                Assert.False(info.WriteImportNumByKey(one, 3));
                Assert.Equal(-1, info.CheckUsedTime(one, RegKeyEnum.ImportNum));

                software.IsNeedRegister = true;
                Assert.True(info.WriteImportNumByKey(one, 3));
                Assert.True(info.WriteImportNumByKey(one, 2));
                Assert.Equal(5, info.CheckUsedTime(one, RegKeyEnum.ImportNum));
                Assert.Equal(0, info.CheckUsedTime(one, RegKeyEnum.ExportNum));
                Assert.Equal(-1, info.CheckUsedTime(two, RegKeyEnum.ImportNum));

                Assert.True(info.WriteExportAppNumByKey(two, 1));
                Assert.Equal(1, info.CheckUsedTime(two, RegKeyEnum.ExportAppNum));
                Assert.Equal(0, info.CheckUsedTime(two, RegKeyEnum.ImportNum));
                Assert.Equal(5, info.GetDeviceRegInfoByKey(one, true).ImportNum);

                // Kept under the encrypted serial, the count DES-encrypted.
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                string stored = (string)OperatingRegister.ReadReg(CustomDESEncode.DesEncrypt(one), RegKeyEnum.ImportNum.ToString());
                Assert.NotEqual("5", stored);
                Assert.Equal("5", CustomDESEncode.DesDecrypt(stored));
            }
            finally
            {
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                if (!rootBefore)
                {
                    OperatingRegister.DeleteRegSubkeyEx("");
                }
                else
                {
                    OperatingRegister.DeleteRegSubkeyEx(CustomDESEncode.DesEncrypt(one));
                    OperatingRegister.DeleteRegSubkeyEx(CustomDESEncode.DesEncrypt(two));
                }
            }
        }

        [Fact]
        public void IniCountersAreReadForTheDevicesItListsAndTheFileIsKept()
        {
            string one = "INI1" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
            SoftwareInfo software = Edition(_programAppName ?? "maciosservice.tests");
            string section = software.ProgramBaseInfo.AppName.ToString();
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string text = string.Format("[{0}]\r\nAppName = {0}\r\nRegDateTime=2024-01-02 03:04:05\r\nSoftData={1}\r\n[{2}]\r\nImportNum={3}\r\nExportAppNum={4}\r\n",
                section, CustomDESEncode.DesEncrypt("2024-01-02 03:04:05$$" + one), CustomDESEncode.DesEncrypt(one),
                CustomDESEncode.DesEncrypt("4"), CustomDESEncode.DesEncrypt("2"));
            string ini = software.GetRegIniFilePath();
            WithIni(ini, text, () =>
            {
                DeviceRegInfo info = DeviceRegInfo.getInstence();
                Assert.Equal(4, info.CheckIniUsedTime(one, RegKeyEnum.ImportNum));
                Assert.Equal(2, info.CheckIniUsedTime(one, RegKeyEnum.ExportAppNum));
                Assert.Equal(-1, info.CheckIniUsedTime(one, RegKeyEnum.ExportNum));
                Assert.Equal(-1, info.CheckIniUsedTime("INI2-NOT-LISTED", RegKeyEnum.ImportNum));
                Assert.True(File.Exists(ini));
            });
        }

        [Fact]
        public void FileNamesLoseReservedCharactersAndDeviceNames()
        {
            Assert.Equal("My Song.mp3", DirectoryNameValidater.CorrectFileName("My: So*ng?.mp3"));
            Assert.Equal("ab.txt", DirectoryNameValidater.CorrectFileName("a<AUX>b\t.txt"));
            Assert.Equal("", DirectoryNameValidater.CorrectFileName(null));
        }
    }
}
