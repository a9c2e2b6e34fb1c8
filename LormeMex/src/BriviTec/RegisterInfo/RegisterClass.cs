/*
 * Validates a license string and records a registration, through a single lazily created instance.
 * WriteRegIniLicence parses the license with AnalyzeLincense and then checks the product name, the
 * device count and the activation deadline. WriteRegisterByLicence and WriteRegisterDBLicence
 * instead look the license up in the AppLicenseKey table and throw "ITIP022" when it belongs to
 * another product. The first writes a fixed sequence of registry values, and the second stores an
 * entry in a plist file. Encrypted values use the static CustomDESEncode.Key, which is set to the
 * disk serial just before each batch of DesEncrypt calls.
 */
using BriviTec.Entity;
using BriviTec.Enum;
using BriviTec.KeygenKey;
using BriviTec.Plist;
using BriviTec.SysLog;
using BriviTec.Tool;
using System;
using System.Collections.Generic;
using System.IO;

namespace BriviTec.RegisterInfo
{
    public class RegisterClass
    {
        private static RegisterClass _instence;
        /// <summary>
        /// Captured once, when the instance is constructed.
        /// </summary>
        private SoftwareInfo software = SoftwareInfo.getInstence();

        private RegisterClass()
        {
        }

        /// <summary>
        /// The parsed details come from the same AnalyzeLincense instance after a successful parse.
        /// On failure the out value is null.
        /// </summary>
        private bool CheckLicence(string License, out LicenseInfoEntity licenseInfo)
        {
            bool checkLicence = false;
            AnalyzeLincense lincense = AnalyzeLincense.getInstence();
            checkLicence = lincense.AnalyzeLicenseInfo(License);
            if (checkLicence)
            {
                licenseInfo = lincense.GetLicenseInfo();
                return checkLicence;
            }
            licenseInfo = null;
            return checkLicence;
        }

        /// <summary>
        /// Searches product, then type, then license strings, comparing case-insensitively; with
        /// table {"AppX":{"Pro":["ABC-1"]}} and license "abc-1" it sets "AppX" and "Pro". A null,
        /// empty or unmatched license leaves both refs unchanged. The break leaves only the
        /// innermost loop, so when several entries match, the last one visited is kept.
        /// </summary>
        private void CheckLicence(string license, Dictionary<string, Dictionary<string, List<string>>> serialNumberDic,
            ref string ProductName, ref string ProductType)
        {
            if (!string.IsNullOrEmpty(license))
            {
                foreach (KeyValuePair<string, Dictionary<string, List<string>>> pair in serialNumberDic)
                {
                    foreach (KeyValuePair<string, List<string>> pair1 in pair.Value)
                    {
                        foreach (string str in pair1.Value)
                        {
                            if (license.ToLower() == str.ToLower())
                            {
                                ProductName = pair.Key;
                                ProductType = pair1.Key;

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static RegisterClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new RegisterClass();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }


        /// <summary>
        /// Register software baseinfo
        /// </summary>
        /// <param name="software">software info</param>
        /// <param name="License">Software register number</param>
        /// <param name="calriVioDic">Registration information dictionary</param>
        private void RegSoftwarBaseInfo(SoftwareInfo software, string License, ref Dictionary<string, object> calriVioDic)
        {
            // Groups name, version, license, registration time and an encrypted copy of that same
            // time under the application name. Dictionary.Add throws if calriVioDic already has an
            // entry for this name.
            Dictionary<string, object> programDic = new Dictionary<string, object>();
            string RegTime = DateTime.Now.ToString();
            programDic.Add(RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString());
            programDic.Add(RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion);
            programDic.Add(RegKeyEnum.SerialNumber.ToString(), License);
            programDic.Add(RegKeyEnum.RegDateTime.ToString(), RegTime);
            // The key must be set before DesEncrypt because it is static state shared by all
            // callers.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            programDic.Add(RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(RegTime));
            calriVioDic.Add(software.ProgramBaseInfo.AppName.ToString(), programDic);
        }

        public bool WriteRegIniLicence(string license)
        {
            //result flag, set true as default.
            bool writeFlag = true;
            //checkLicence flag, set false as default.
            bool isLicenceTrue = false;
            //turn license upper.
            license = license.ToUpper();
            // Stays null unless CheckLicence succeeds; the later dereferences only run once
            // isLicenceTrue is still set, which requires a non-null value.
            LicenseInfoEntity licenseInfo = null;
            //get current systime.
            DateTime CurrentTime = Convert.ToDateTime(DateTime.Now.ToShortDateString());
            //check licence formate
            string replace = "";
            // A non-empty replacement that differs from the input takes the license's place; an
            // empty result keeps the original.
            replace = SoftwareInfo.SearchAndReplaceLicense(software.ProgramBaseInfo.AppName, license);

            if (!string.IsNullOrEmpty(replace))
                if (!replace.Equals(license))
                    license = replace;

            if (string.IsNullOrEmpty(license))
            {
                isLicenceTrue = false;
            }
            else
            {
                isLicenceTrue = CheckLicence(license, out licenseInfo);
            }


            if (isLicenceTrue) //check licence
            {
                if (licenseInfo != null)
                {
                    // Rejects when the application name does not start with the licensed product
                    // name, or when no devices are allowed. For example, app "FooPro" with product
                    // "Foo" and 1 device passes.
                    if (!software.ProgramBaseInfo.AppName.ToString().StartsWith(licenseInfo.ProductName.ToString()) ||
                        !(licenseInfo.AllowActivateDeviceNum > 0))
                    {
                        isLicenceTrue = false;
                    }
                    else if (licenseInfo.CheckiTunesIOSTimeLimit)
                    {
                        //check license if timelimit
                        //Check the finally activation time
                        if (
                            CurrentTime.CompareTo(
                                Convert.ToDateTime(licenseInfo.FinallyActivationTimeLimit)) > 0)
                        {
                            isLicenceTrue = false;
                        }
                    }
                }
                else
                {
                    isLicenceTrue = false;
                }
            }
            if (isLicenceTrue)
            {
                // In local mode any existing reg ini file is deleted and the DES key is set. The
                // result is true only if a file exists at that path when the return runs.
                if (licenseInfo.VerifyMode == VerifyEnum.LocalVerify)
                {

                    string regedity = software.GetRegIniFilePath();
                    if (File.Exists(regedity))
                    {
                        File.Delete(regedity);
                    }
                    string registDate = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");

                    string subKey = software.ProgramBaseInfo.AppName.ToString();
                    try
                    {
#pragma warning disable 612
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
#pragma warning restore 612
                    }
                    catch
                    {
                    }
                    return File.Exists(regedity) && writeFlag;
                }

                // Online-verify licenses are logged and return false, and any other mode also
                // returns false.
                if (licenseInfo.VerifyMode == VerifyEnum.OnLineVerify)
                {
                    LogMessager.Write("The license is online's license!", LogMessager.LogMessageType.Info);
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Each value goes under the application's root key (subkey ""). On the first failed write
        /// the method calls DeleteRegSubkey on that key and returns false, so later values are
        /// never attempted.
        /// </summary>
        public bool WriteRegisterByLicence(string license)
        {
            SoftwareInfo software = SoftwareInfo.getInstence();
            string AppName = software.AppName;
            string VersionNumber = software.VersionNumber;
            string ProductName = "";
            string ProductType = "";

            CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), ref ProductName, ref ProductType);
            // An unmatched license leaves ProductName "", which differs from every application
            // name and so throws.
            if (!(ProductName == software.ProgramBaseInfo.AppName.ToString()))
            {
                throw new Exception("ITIP022");
            }


            // One timestamp is stored both as plain text and encrypted as SoftData, so the two
            // copies always match.
            string RegTime = DateTime.Now.ToString();

            if (!OperatingRegister.WriteReg("", RegKeyEnum.AppName.ToString(),
                                            software.ProgramBaseInfo.AppName.ToString()))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.VersionNumber.ToString(),
                                            software.ProgramBaseInfo.AppVersion))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.SerialNumber.ToString(), license))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.RegDateTime.ToString(), RegTime))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }

            // Set once here, this key covers the five counter encryptions and the SoftData
            // encryption that follow.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            if (!OperatingRegister.WriteReg("", RegKeyEnum.ImportNum.ToString(),
                                            CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString())))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.ExportNum.ToString(),
                                            CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString())))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.DeleteNum.ToString(),
                                            CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString())))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.ImportAppNum.ToString(),
                                            CustomDESEncode.DesEncrypt(
                                                software.ProgramBaseInfo.ImportAppNum.ToString())))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (!OperatingRegister.WriteReg("", RegKeyEnum.ExportAppNum.ToString(),
                                            CustomDESEncode.DesEncrypt(
                                                software.ProgramBaseInfo.ExportAppNum.ToString())))
            {
                OperatingRegister.DeleteRegSubkey("");
                return false;
            }
            if (
                OperatingRegister.WriteReg("", RegKeyEnum.SoftData.ToString(),
                                           CustomDESEncode.DesEncrypt(RegTime)))
            {
                return true;
            }
            OperatingRegister.DeleteRegSubkey("");
            return false;
        }

        /// <summary>
        /// Write registry by License 
        /// </summary>
        /// <param name="license">Software's inputed registration information</param>
        /// <returns></returns>
        public bool WriteRegisterDBLicence(string license)
        {
            string AppName = software.AppName;
            string VersionNumber = software.VersionNumber;
            bool writeFlag = true;
            string ProductName = "";
            string ProductType = "";

            CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), ref ProductName, ref ProductType);
            if (!(ProductName == software.ProgramBaseInfo.AppName.ToString()))
            {
                throw new Exception("ITIP022");
            }
            Dictionary<string, object> SystemDic = null;
            string path = software.GetRegPlistFilePath();
            if (File.Exists(path))
            {
                // An existing file's root is cast to a string-keyed dictionary, so a plist with
                // another root type makes this cast throw.
                SystemDic = (Dictionary<string, object>) PListReadWrite.readPlist(path);
            }
            else
            {
                SystemDic = new Dictionary<string, object>();
            }


            // This is always true at this point, because a mismatch has already thrown above.
            if (ProductName == software.ProgramBaseInfo.AppName.ToString())
            {
                Dictionary<string, object> calriVioDic = null;
                if (SystemDic != null && SystemDic.Count > 0)
                {
                    if (SystemDic.ContainsKey(RegKeyEnum.calriVio.ToString()))
                    {
                        // The existing calriVio dictionary is taken by reference, so
                        // RegSoftwarBaseInfo fills it in place inside SystemDic. Adding it again
                        // would throw on the duplicate key.
                        writeFlag = false;
                        calriVioDic = (Dictionary<string, object>) SystemDic[RegKeyEnum.calriVio.ToString()];
                    }
                    else
                    {
                        calriVioDic = new Dictionary<string, object>();
                    }
                }
                else
                {
                    calriVioDic = new Dictionary<string, object>();
                }

                RegSoftwarBaseInfo(software, license, ref calriVioDic);
                if (writeFlag)
                {
                    // Only a newly created calriVio dictionary needs attaching to the root.
                    SystemDic.Add(RegKeyEnum.calriVio.ToString(), calriVioDic);
                }

                // The whole root dictionary is written back in binary plist form at the same path.
                PListReadWrite.writeBinary(SystemDic, path);
            }
            // Returns true whenever no exception occurred.
            return true;
        }
    }
}
