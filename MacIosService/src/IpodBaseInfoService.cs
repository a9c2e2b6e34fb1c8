/*
 * Answers one device-information request per RendMessge call for the device this service is bound
 * to, then closes itself. The request's Command picks one branch: base info, base info after a
 * light refresh, detailed device data, a passcode check, or battery data. Each branch builds a
 * reply dictionary that starts with the Command and the device's SerialNumberForHashing as Udid,
 * and sends it with SendData. The passcode check blocks until an AirSync callback answers, and any
 * SystemException is logged, sent back as an error, and ends in Close. Null input, an unknown
 * command, or missing DeviceInfo in the two base-info branches send nothing and leave the service
 * open.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using LormeMex;
using LormeMex.Transfer.MediaTrans;
using static LormeMex.Transfer.MediaTrans.AbstractProgress;
using CommonEnum = LormeMex.CommonEnum;
using IPhoneConnector;
namespace MacIosService
{
    public class IpodBaseInfoService : ServiceBase
    {

        public IpodBaseInfoService()
        { }
        /// <summary>
        /// Holds the passcode handler so the handler can unsubscribe itself from the AirSync event
        /// by reference.
        /// </summary>
        private InputPassCodeMessageHandler _pls;
        private void VerifyDevicePassCode(IPod ipod)
        {
        }

        void airsync_InputPassCodeMessageEvent(IPod ipod)
        {
        }

        /// <summary>
        /// The whole request, including the wait in the passcode check, runs under lock(this), so a
        /// second call on the same instance waits for the first to finish.
        /// </summary>
        public override void RendMessge()
        {
            lock (this)
            {
                try
                {
                    Dictionary<string, object> dictvalue = Receive() as Dictionary<string, object>;
                    // An empty request or one without a command is dropped silently; it is neither
                    // answered nor closed.
                    if (dictvalue != null && HastCommand(dictvalue))
                    {
                        string command = dictvalue["Command"].ToString();
                        if (command == "GetBaseInfo")
                        {
                            // With no DeviceInfo this branch sends nothing and does not call
                            // Close.
                            if (device.DeviceInfo != null)
                            {

                                // Udid is filled from SerialNumberForHashing. The dictionary
                                // starts with three keys, so every ContainsKey guard below passes
                                // and each field is added once.
                                Dictionary<object, object> retDic = new Dictionary<object, object>();
                                retDic.Add("Command", "GetBaseInfo");
                                retDic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                retDic.Add("BarreyCharging", device.DeviceInfo.BarreyCharging);
                                retDic.Add("CurrentCapacity", device.DeviceInfo.CurrentCapacity);
                                // The values keep their own types except TimeZoneOffsetFromUTC,
                                // DeviceType and Family, which are sent as strings.
                                if (!retDic.ContainsKey("TimeZoneString"))
                                {
                                    retDic.Add("TimeZoneString", device.DeviceInfo.TimeZoneString);
                                }
                                if (!retDic.ContainsKey("TimeZoneOffsetFromUTC"))
                                {
                                    retDic.Add("TimeZoneOffsetFromUTC", device.DeviceInfo.TimeZoneOffsetFromUTC.ToString());
                                }
                                if (!retDic.ContainsKey("DeviceColor"))
                                {
                                    retDic.Add("DeviceColor", device.DeviceInfo.DeviceColor);
                                }
                                if (!retDic.ContainsKey("ProType"))
                                {
                                    retDic.Add("ProType", device.DeviceInfo.ProType);
                                }
                                if (!retDic.ContainsKey("DeviceName"))
                                {
                                    retDic.Add("DeviceName", device.DeviceInfo.DeviceName);
                                }
                                if (!retDic.ContainsKey("DeviceType"))
                                {
                                    retDic.Add("DeviceType", device.DeviceInfo.DeviceType.ToString());
                                }
                                if (!retDic.ContainsKey("Family"))
                                {
                                    retDic.Add("Family", device.DeviceInfo.Family.ToString());
                                }
                                if (!retDic.ContainsKey("IsWifiConnection"))
                                {
                                    retDic.Add("IsWifiConnection", device.DeviceInfo.IsWifiConnection);
                                }

                                if (!retDic.ContainsKey("TotalDataAvailable"))
                                {
                                    retDic.Add("TotalDataAvailable", device.DeviceInfo.TotalDataAvailable);
                                }
                                if (!retDic.ContainsKey("TotalDataCapacity"))
                                {
                                    retDic.Add("TotalDataCapacity", device.DeviceInfo.TotalDataCapacity);
                                }

                                if (!retDic.ContainsKey("TotalDiskCapacity"))
                                {
                                    retDic.Add("TotalDiskCapacity", device.DeviceInfo.TotalDiskCapacity);
                                }

                                if (!retDic.ContainsKey("TotalSystemAvailable"))
                                {
                                    retDic.Add("TotalSystemAvailable", device.DeviceInfo.TotalSystemAvailable);
                                }

                                if (!retDic.ContainsKey("TotalSystemCapacity"))
                                {
                                    retDic.Add("TotalSystemCapacity", device.DeviceInfo.TotalSystemCapacity);
                                }

                                if (!retDic.ContainsKey("TotalVolume"))
                                {
                                    retDic.Add("TotalVolume", device.DeviceInfo.TotalVolume);
                                }

                                if (!retDic.ContainsKey("UniqueChipID"))
                                {
                                    retDic.Add("UniqueChipID", device.DeviceInfo.UniqueChipID);
                                }

                                if (!retDic.ContainsKey("Version"))
                                {
                                    retDic.Add("Version", device.DeviceInfo.Version);
                                }

                                if (!retDic.ContainsKey("MobileApplicationUsage"))
                                {
                                    retDic.Add("MobileApplicationUsage", device.DeviceInfo.MobileApplicationUsage);
                                }
                                if (!retDic.ContainsKey("PhoneNumber"))
                                {
                                    retDic.Add("PhoneNumber", device.DeviceInfo.PhoneNumber);
                                }

                                if (!retDic.ContainsKey("iTunesBackupPasswordProtected"))
                                {
                                    retDic.Add("iTunesBackupPasswordProtected", device.DeviceInfo.iTunesBackupPasswordProtected);
                                }

                                if (!retDic.ContainsKey("isFindIphone"))
                                {
                                    retDic.Add("isFindIphone", device.DeviceInfo.isFindIphone);
                                }
                                if (!retDic.ContainsKey("IsJailbreaked"))
                                {
                                    // IsJailbreaked comes from the device object itself, not from
                                    // DeviceInfo.
                                    retDic.Add("IsJailbreaked", device.IsJailbreaked);
                                }

                                SendData(retDic);

                                // The service closes right after one reply, so each connection
                                // serves a single request.
                                Close();
                            }
                        }
                        else if (command == "RefreshBaseInfo")
                        {
                            if (device.DeviceInfo != null)
                            {
                                // Refreshes the device before reading, so the values below reflect
                                // the refresh rather than what DeviceInfo held before it.
                                device.LightweightRefresh();
                                Dictionary<object, object> retDic = new Dictionary<object, object>();
                                retDic.Add("Command", "RefreshBaseInfo");
                                retDic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                retDic.Add("BarreyCharging", device.DeviceInfo.BarreyCharging);
                                // The keys match GetBaseInfo except that TimeZoneString,
                                // TimeZoneOffsetFromUTC and ProType are left out.
                                retDic.Add("CurrentCapacity", device.DeviceInfo.CurrentCapacity);

                                if (!retDic.ContainsKey("DeviceColor"))
                                {
                                    retDic.Add("DeviceColor", device.DeviceInfo.DeviceColor);
                                }
                                if (!retDic.ContainsKey("DeviceName"))
                                {
                                    retDic.Add("DeviceName", device.DeviceInfo.DeviceName);
                                }
                                if (!retDic.ContainsKey("DeviceType"))
                                {
                                    retDic.Add("DeviceType", device.DeviceInfo.DeviceType.ToString());
                                }
                                if (!retDic.ContainsKey("Family"))
                                {
                                    retDic.Add("Family", device.DeviceInfo.Family.ToString());
                                }
                                if (!retDic.ContainsKey("IsWifiConnection"))
                                {
                                    retDic.Add("IsWifiConnection", device.DeviceInfo.IsWifiConnection);
                                }

                                if (!retDic.ContainsKey("TotalDataAvailable"))
                                {
                                    retDic.Add("TotalDataAvailable", device.DeviceInfo.TotalDataAvailable);
                                }
                                if (!retDic.ContainsKey("TotalDataCapacity"))
                                {
                                    retDic.Add("TotalDataCapacity", device.DeviceInfo.TotalDataCapacity);
                                }

                                if (!retDic.ContainsKey("TotalDiskCapacity"))
                                {
                                    retDic.Add("TotalDiskCapacity", device.DeviceInfo.TotalDiskCapacity);
                                }

                                if (!retDic.ContainsKey("TotalSystemAvailable"))
                                {
                                    retDic.Add("TotalSystemAvailable", device.DeviceInfo.TotalSystemAvailable);
                                }

                                if (!retDic.ContainsKey("TotalSystemCapacity"))
                                {
                                    retDic.Add("TotalSystemCapacity", device.DeviceInfo.TotalSystemCapacity);
                                }

                                if (!retDic.ContainsKey("TotalVolume"))
                                {
                                    retDic.Add("TotalVolume", device.DeviceInfo.TotalVolume);
                                }

                                if (!retDic.ContainsKey("UniqueChipID"))
                                {
                                    retDic.Add("UniqueChipID", device.DeviceInfo.UniqueChipID);
                                }

                                if (!retDic.ContainsKey("Version"))
                                {
                                    retDic.Add("Version", device.DeviceInfo.Version);
                                }

                                if (!retDic.ContainsKey("MobileApplicationUsage"))
                                {
                                    retDic.Add("MobileApplicationUsage", device.DeviceInfo.MobileApplicationUsage);
                                }
                                if (!retDic.ContainsKey("PhoneNumber"))
                                {
                                    retDic.Add("PhoneNumber", device.DeviceInfo.PhoneNumber);
                                }

                                if (!retDic.ContainsKey("iTunesBackupPasswordProtected"))
                                {
                                    retDic.Add("iTunesBackupPasswordProtected", device.DeviceInfo.iTunesBackupPasswordProtected);
                                }

                                if (!retDic.ContainsKey("isFindIphone"))
                                {
                                    retDic.Add("isFindIphone", device.DeviceInfo.isFindIphone);
                                }
                                if (!retDic.ContainsKey("IsJailbreaked"))
                                {
                                    retDic.Add("IsJailbreaked", device.IsJailbreaked);
                                }
                                SendData(retDic);
                                Close();
                            }
                        }
                        else if (command == "GetDeviceDetailedDatas")
                        {
                            // DeviceInfo is not checked for null on this path; if it is null, the
                            // exception goes to the catch block, which sends an error.
                            var dic = device.iPhoneObject.GetDeviceDetailedDatas();
                            Dictionary<string, object> retdic = new Dictionary<string, object>();
                            retdic.Add("Command", "GetDeviceDetailedDatas");
                            retdic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            retdic.Add("SerialNumber", device.iPhoneObject.SerialNumber);
                            // Every value is sent as its ToString text and written through the
                            // indexer, so a key equal to Command, Udid or SerialNumber replaces
                            // the earlier entry. A null value throws and ends in the error reply.
                            foreach (KeyValuePair<string, object> item in dic)
                            {
                                retdic[item.Key.ToString()] = item.Value.ToString();
                            }
                            SendData(retdic);
                            Close();
                        }
                        else if (command == "IsDevicepwd")
                        { 
                            Dictionary<object, object> retDic = new Dictionary<object, object>();
                            retDic.Add("Command", "IsDevicepwd");
                            retDic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // Blocks this thread until one of the AirSync callbacks below sends
                            // the answer and signals.
                            ManualResetEvent handl = new ManualResetEvent(false);
                            string version = device.DeviceInfo.Version;
                            // Only iOS devices whose version starts with "8." are probed through
                            // AirSync; for example, "8.4" is probed and "9.0" or an empty version
                            // goes straight to the else branch.
                            if (!string.IsNullOrEmpty(version) && version.StartsWith("8.") && device.DeviceInfo.IsIosDevice)
                            {
                                AirSync _airsync = new AirSync(device, SyncCtrType.SyncAll, CommonEnum.Nodes.App, (List<NewTrack>)null);
                                // YesPwd reports the device as having no passcode.
                                _airsync.YesPwd = () =>
                                {
                                    retDic.Add("IsPwd", "false");
                                    SendData(retDic);
                                    handl.Set();
                                };
                                // Answers true when the event passes a device and false when it
                                // passes null, after first detaching itself so this handler runs
                                // at most once.
                                _pls = new InputPassCodeMessageHandler((ipod) =>
                                {
                                    _airsync.InputPassCodeMessageEvent -= _pls;
                                    if (ipod!=null)
                                    {
                                        retDic.Add("IsPwd", "true");
                                    }
                                    else
                                    {
                                        retDic.Add("IsPwd", "false");
                                    }
                                    SendData(retDic);
                                    handl.Set();
                                });

                                // The handler must be attached before startProgress so an event
                                // raised during the run is not missed.
                                _airsync.InputPassCodeMessageEvent += _pls;

                                _airsync.startProgress();
                                // If neither callback ever fires, this call never returns and the
                                // lock on this instance stays held.
                                handl.WaitOne();
                                Close();
                            }
                            else
                            {
                                // Devices outside the probed range are reported as having no
                                // passcode; this path sends without calling Close.
                                retDic.Add("IsPwd", "false");
                                SendData(retDic);
                            }
                        }
                        else if(command=="GetBatterInfo")
                        {
                            Dictionary<string, object> retdic = new Dictionary<string, object>();
                            retdic.Add("Command", "GetBatterInfo");
                            retdic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            // The key is spelled Serialnumber here, unlike SerialNumber in the
                            // detailed-data reply; clients rely on the exact spelling.
                            retdic.Add("Serialnumber", device.iPhoneObject.SerialNumber);
                           var ret=new MobileGestaltService(device.iPhoneObject);
                           var gasret= ret.getGasGaugeInfo();
                           var bretdic = ret.getBatterInfo();
                           // Both queries finish before the service is stopped, so the parsing
                           // below works only on the returned dictionaries.
                           ret.StopGestaltService();
                            // Gas-gauge data is expected under Diagnostics, then GasGauge; if
                            // either level is missing, those three fields are left out of the
                            // reply.
                            if (gasret!=null&&gasret.ContainsKey("Diagnostics"))
                            {
                                var gasctrl=gasret["Diagnostics"]as Dictionary<string, object>;
                                if (gasctrl.ContainsKey("GasGauge"))
                                {
                                    var gasdic = gasctrl["GasGauge"] as Dictionary<string, object>;
                                    // Inner keys are read without checks, so a missing CycleCount
                                    // or similar key throws and the caller gets an error reply
                                    // instead of partial data.
                                    retdic.Add("CycleCount", gasdic["CycleCount"].ToString());
                                    retdic.Add("DesignCapacity", gasdic["DesignCapacity"].ToString());
                                    retdic.Add("FullChargeCapacity", gasdic["FullChargeCapacity"].ToString());
                                }

                            }
                            // Battery state comes from Diagnostics, then MobileGestalt, in the
                            // second query's result; a missing level skips these five fields.
                            if (bretdic != null && bretdic.ContainsKey("Diagnostics"))
                            {
                                var gasctrl = bretdic["Diagnostics"] as Dictionary<string, object>;
                                if (gasctrl.ContainsKey("MobileGestalt"))
                                {
                                    var gasdic = gasctrl["MobileGestalt"] as Dictionary<string, object>;
                                    retdic.Add("BatteryCurrentCapacity", gasdic["BatteryCurrentCapacity"].ToString());
                                    retdic.Add("BatteryIsCharging", gasdic["BatteryIsCharging"].ToString());
                                    retdic.Add("BatteryIsFullyCharged", gasdic["BatteryIsFullyCharged"].ToString());
                                    retdic.Add("ExternalPowerSourceConnected", gasdic["ExternalPowerSourceConnected"].ToString());
                                    retdic.Add("RequiredBatteryLevelForSoftwareUpdate", gasdic["RequiredBatteryLevelForSoftwareUpdate"].ToString());
                                }

                            }
                            // The reply can hold only Command, Udid and Serialnumber when both
                            // queries return nothing usable.
                            SendData(retdic);
                            Close();
                        }
                    }
                }
                catch (SystemException ex)
                {
                    // Any SystemException is logged, sent to the client as an error message, and
                    // closes the service, matching the success paths.
                    BriviTec.SysLog.LogMessager.WriteDebug("RendMessge" + ex.Message);
                    SendErr(ex.Message);
                    Close();
                }
            }
        }
    }
}
