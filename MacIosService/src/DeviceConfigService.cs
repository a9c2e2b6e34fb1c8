/*
 * Processes one configuration request per call under a lock on the instance. It either renames the
 * device or stores encryption material, flags and a sub-state on the object returned by
 * DMEncryDataInitializer.getInstence(). Each handled command replies with Command, Udid and a
 * state where failure is reported as "off", then calls Close whether or not SendData succeeded.
 * Optional request fields fall back to null, false or 0, while ConfigState is required. Any
 * SystemException, such as a missing key or a bad cast, is logged, sent through SendErr and
 * followed by Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BriviTec.SysLog;
using VelraLixEncryptor;

namespace MacIosService
{
    /// <summary>
    /// 设备加密配置服务
    /// </summary>
    public class DeviceConfigService : ServiceBase
    {
        public DeviceConfigService()
        {

        }

        public override void RendMessge()
        {
            lock (this)
            {
                try
                {
                    Dictionary<string, object> recieve = this.Receive() as Dictionary<string, object>;

                    // A null or non-dictionary message, a message without a command, or an
                    // unrecognised command produces no reply and no Close here.
                    if (recieve!=null&&this.HastCommand(recieve))
                    {
                        string recieveCommand = recieve["Command"].ToString();

                        if (recieveCommand == "SetDeviceName")
                        {
                            Dictionary<object, object> dictionary = new Dictionary<object, object>();
                            dictionary.Add("Command", "SetDeviceName");

                            dictionary.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            // Name is required: a missing key throws into the outer handler before
                            // any reply is sent.
                            string recieveDeviceName = recieve["Name"].ToString();

                            // An empty name and a false return from SetDeviceNameMethod both leave
                            // state at "off".
                            string state = "off";
                            if (String.IsNullOrEmpty(recieveDeviceName))
                            {
                                state = "off";
                            }
                            else
                            {
                                if (device.iPhoneObject.SetDeviceNameMethod(recieveDeviceName))
                                {
                                    state = "ok";
                                }
                                else
                                {
                                    state = "off";
                                }
                            }
                        
                            dictionary.Add("state", state);

                            this.SendData(dictionary);

                            this.Close();
                        }

                        else if (recieveCommand == "EncryptConfig")
                        {
                            Dictionary<object, object> dictionary = new Dictionary<object, object>();
                            dictionary.Add("Command", "EncryptConfig");

                            dictionary.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                            string state = "off";
 
                            // Each optional field is read only when its key exists. "as byte[]"
                            // gives null for a value of any other type, and the completeness check
                            // below treats that as missing.
                            byte[] recieveProtectPrePem = null;
                            if (recieve.ContainsKey("ProtectPrePem"))
                            {
                                recieveProtectPrePem = recieve["ProtectPrePem"] as byte[];
                            }

                            byte[] recieveKeybag = null;
                            if(recieve.ContainsKey("KeybagData"))
                            {
                                recieveKeybag = recieve["KeybagData"] as byte[];
                            }

                            byte[] recievePersisitentKey = null;
                            if(recieve.ContainsKey("PersistentKey"))
                            {
                                recievePersisitentKey = recieve["PersistentKey"] as byte[];  
                            }
                            
                            byte[] recievePubString = null;
                            string recievePubPemString = null;
                            if(recieve.ContainsKey("PubString"))
                            {
                                recievePubString = recieve["PubString"] as byte[]; 
                                // ASCII decoding turns each byte above 127 into '?'. If PubString
                                // is present but not a byte array, recievePubString is null,
                                // GetString throws ArgumentNullException, and the outer catch
                                // handles it.
                                recievePubPemString = System.Text.Encoding.ASCII.GetString(recievePubString); 
                            }

                            bool recieveIsEncrypt = false;
                            if(recieve.ContainsKey("isEncrypt"))
                            {
                                // This unboxing cast throws InvalidCastException unless the stored
                                // value is a bool.
                                recieveIsEncrypt = (bool)recieve["isEncrypt"]; 
                            }

                            long recieveSubState = 0;
                            if(recieve.ContainsKey("SubState"))
                            {
                                // TryParse writes 0 on failure, so "12" gives 12, while "abc" or
                                // "" gives 0.
                                long.TryParse(recieve["SubState"].ToString(),out recieveSubState);
                            }

                            
                            PEConfigState recieveConfigState;
                            // Enum.TryParse accepts case-sensitive member names or numeric
                            // strings: "5" gives PECS_State_SubStatePost and
                            // "PECS_State_DisableEncrypt" gives 2. On failure the out value is 0,
                            // so an unparsable state takes the PECS_State_Normal branch. A number
                            // with no member, such as "9", parses to 9 and reaches default. A
                            // missing ConfigState key throws.
                            Enum.TryParse<PEConfigState>(recieve["ConfigState"].ToString(),out recieveConfigState);
                            
                            DMEncryDataInitializer dMEncryDataInitializer = DMEncryDataInitializer.getInstence();
                            
                            switch(recieveConfigState)
                            {
                                case PEConfigState.PECS_State_Normal:
                                case PEConfigState.PECS_State_EnableEncrypt:
                                case PEConfigState.PECS_State_InitEncrypt:
                                   // All four pieces are needed. If any is missing, nothing new is
                                   // stored and only isEncrypt is cleared, so material stored by
                                   // an earlier request stays on the object.
                                   if (recieveProtectPrePem == null || recieveKeybag == null || recievePersisitentKey == null || String.IsNullOrEmpty(recievePubPemString))
                                   {
                                       state = "off";
                                       dMEncryDataInitializer.isEncrypt = false;
                                   }
                                   else
                                   {
                                       dMEncryDataInitializer.ProtectPrePem = recieveProtectPrePem;
                                       dMEncryDataInitializer.KeybagData = recieveKeybag;
                                       dMEncryDataInitializer.PersistentKey = recievePersisitentKey;
                                       dMEncryDataInitializer.PubString = recievePubPemString;
                                       // The encryption flag follows the request and is false when
                                       // isEncrypt was not sent.
                                       dMEncryDataInitializer.isEncrypt = recieveIsEncrypt;
                                       dMEncryDataInitializer.stateL = recieveSubState;
                                       state = "ok";
                                   }
                                   break;
                                case PEConfigState.PECS_State_DisableEncrypt:
                                case PEConfigState.PECS_State_RemoveEncrypt:
                                   // Only the flag is cleared; the stored keys, keybag and public
                                   // key remain on the object.
                                   dMEncryDataInitializer.isEncrypt = false;
                                   state = "ok";
                                   break;
                                case PEConfigState.PECS_State_SubStatePost:
                                   // Only the sub-state changes; a missing or unparsable SubState
                                   // stores 0.
                                   dMEncryDataInitializer.stateL = recieveSubState;
                                   state = "ok";
                                   break;
                                default:
                                  // States with no enum member turn encryption off but still
                                  // report "ok".
                                  dMEncryDataInitializer.isEncrypt = false;
                                  state = "ok";
                                  break;

                            }

                            dictionary.Add("state", state);

                            this.SendData(dictionary);

                            this.Close();
                        }
                    }
                }
                catch (System.SystemException e)
                {
                    LogMessager.WriteDebug("RendMessge" + e.Message);
                    this.SendErr(e.Message);
                    this.Close();
                }
             }
        }

        /// <summary>
        /// The numeric values matter because ConfigState can arrive as a number string mapped onto
        /// them, and 0 is also the result when parsing fails.
        /// </summary>
        private enum PEConfigState
        {
            PECS_State_Normal = 0,
            PECS_State_EnableEncrypt = 1,
            PECS_State_DisableEncrypt = 2,
            PECS_State_RemoveEncrypt = 3,
            PECS_State_InitEncrypt = 4,
            PECS_State_SubStatePost = 5
        }
    }
}
