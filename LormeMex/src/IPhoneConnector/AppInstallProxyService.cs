/*
 * Opens the installation proxy service on a connected iPhone and asks it for the installed app
 * list. The constructor connects, starts a session, starts the service, then stops the session and
 * disconnects, keeping the service connection in socket_fd for later traffic. GetAppDetailInfo
 * sends one Browse request as an XML plist through SendXMLReques. It then reads length-prefixed
 * plist replies with ReadXMLReply until the device reports completion, keeping only user apps
 * through FilterSystemAppsInfo. The Used flag allows one browse per instance unless it is reset
 * from outside, and StopAppInstallProxyService invalidates the connection.
 */
using BriviTec.Plist;
using System;
using System.Collections.Generic;
using System.Text;

namespace IPhoneConnector
{
    public class AppInstallProxyService
    {
        /// <summary>
        /// True only when the constructor started the service; StopAppInstallProxyService does
        /// nothing and returns false while it is false.
        /// </summary>
        private bool _appInstallProxyStatus;

        /// <summary>
        /// Guard set by GetAppDetailInfo; while it is true, that method returns null without
        /// touching the connection.
        /// </summary>
        private bool _used;

        private IntPtr _service = IntPtr.Zero;

        /// <summary>
        /// Connection handle filled by AMDeviceSecureStartService and passed to every later send,
        /// receive and invalidate call.
        /// </summary>
        protected long socket_fd = 0;

        /// <summary>
        /// Request plist kept between calls, which is why GetAppDetailInfo empties it before adding
        /// keys.
        /// </summary>
        private Dictionary<string, object> message = new Dictionary<string, object>();

        /// <summary>
        /// readReply guards ReadXMLReply and sendReques guards SendXMLReques, so two reads or two
        /// sends never interleave their length prefix and body on the same connection, while a read
        /// and a send may run at once.
        /// </summary>
        private object readReply = new object();

        private object sendReques = new object();

        public bool AppInstallProxyStatus
        {
            get
            {
                return this._appInstallProxyStatus;
            }
            set
            {
                this._appInstallProxyStatus = value;
            }
        }

        public bool Used
        {
            get
            {
                return this._used;
            }
            set
            {
                this._used = value;
            }
        }

        /// <summary>
        /// The connection and session are held only while the service starts; the service
        /// connection in socket_fd outlives both. If AMDeviceConnect fails the method returns
        /// without a disconnect, and Used is set false only on the path where the session started.
        /// </summary>
        public AppInstallProxyService(IPhone iphone)
        {
            IntPtr iPhoneDeviceHandle = iphone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(iPhoneDeviceHandle) != 0)
            {
                this.AppInstallProxyStatus = false;
                return;
            }
            if (AppleMobileDeviceAPI.AMDeviceStartSession(iPhoneDeviceHandle) != 0)
            {
                this.AppInstallProxyStatus = false;
            }
            else
            {
                // A nonzero result leaves AppInstallProxyStatus false, but the session is still
                // stopped and the device disconnected below.
                if (AppleMobileDeviceAPI.AMDeviceSecureStartService(iPhoneDeviceHandle, "com.apple.mobile.installation_proxy", 0, ref this.socket_fd) != 0)
                {
                    this.AppInstallProxyStatus = false;
                }
                else
                {
                    this.AppInstallProxyStatus = true;
                }
                AppleMobileDeviceAPI.AMDeviceStopSession(iPhoneDeviceHandle);
                this.Used = false;
            }
            AppleMobileDeviceAPI.AMDeviceDisconnect(iPhoneDeviceHandle);
        }

        /// <summary>
        /// Copies into appsInfoDict each list entry whose ApplicationType equals "user" in any
        /// case, keyed by its CFBundleIdentifier. Entries that are not dictionaries, lack either
        /// key, or have an empty identifier are skipped. An identifier already present keeps its
        /// first entry, so batches from several replies never throw on duplicate keys.
        /// </summary>
        private void FilterSystemAppsInfo(List<object> AppList, Dictionary<string, object> appsInfoDict)
        {
            if (AppList != null && AppList.Count > 0)
            {
                foreach (object installedApp in AppList)
                {
                    Dictionary<string, object> dictionaries = installedApp as Dictionary<string, object>;
                    if (dictionaries != null && dictionaries.Count != 0 && dictionaries.ContainsKey("ApplicationType"))
                    {
                        string item = (dictionaries["ApplicationType"] != null ? dictionaries["ApplicationType"].ToString() : "");
                        if (!string.IsNullOrEmpty(item) && item.ToLower() == "user")
                        {
                            string str = "";
                            if (dictionaries.ContainsKey("CFBundleIdentifier"))
                            {
                                str = (dictionaries["CFBundleIdentifier"] != null ? dictionaries["CFBundleIdentifier"].ToString() : "");
                            }
                            if (!string.IsNullOrEmpty(str) && !appsInfoDict.ContainsKey(str))
                            {
                                appsInfoDict.Add(str, dictionaries);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when a browse has already run on this instance, and an empty dictionary
        /// when the request could not be built or sent. Otherwise it returns the user apps keyed by
        /// bundle identifier. With isLoadMetaData the attribute list adds ApplicationSINF and
        /// iTunesMetadata and drops StaticDiskUsage, the display and bundle names, and the short
        /// version string.
        /// </summary>
        public Dictionary<string, object> GetAppDetailInfo(bool isLoadMetaData = false)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            if (this.Used)
            {
                return null;
            }
            this.Used = true;
            // Dictionary.Add throws on an existing key, so leftover keys must be removed before
            // ClientOptions and Command are added again.
            if (this.message.Count > 0)
            {
                this.message.Clear();
            }
            List<object> objs = null;
            if (!isLoadMetaData)
            {
                objs = new List<object>()
                {
                    "CFBundleIdentifier", "ApplicationType", "StaticDiskUsage", "UIFileSharingEnabled", "LSSupportsOpeningDocumentsInPlace", "UISupportsDocumentBrowser", "CFBundleDisplayName", "CFBundleName", "CFBundleShortVersionString"
                };
            }
            else
            {
                objs = new List<object>()
                {
                    "CFBundleIdentifier", "ApplicationType", "UIFileSharingEnabled", "LSSupportsOpeningDocumentsInPlace", "UISupportsDocumentBrowser", "ApplicationSINF", "iTunesMetadata"
                };
            }
            Dictionary<string, object> strs = new Dictionary<string, object>();
            strs.Add("ReturnAttributes", objs);
            this.message.Add("ClientOptions", strs);
            this.message.Add("Command", "Browse");
            string str = "";
            try
            {
                // A serialization failure is logged and leaves str empty, which skips sending and
                // returns the empty result.
                str = PListReadWrite.writeXml(this.message);
            }
            catch (Exception exception)
            {
                BriviTec.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), BriviTec.SysLog.LogMessager.LogMessageType.Error);
                str = "";
            }
            if (!string.IsNullOrEmpty(str) && this.SendXMLReques(str))
            {
                // Replies come in batches: each may carry a CurrentList, and the loop ends when
                // ReadXMLReply returns null after a short or failed read, or when a reply's Status
                // reads "complete" in any case. A reply that parses to null is skipped and reading
                // goes on.
                while (true)
                {
                    byte[] numArray = this.ReadXMLReply();
                    if (numArray == null)
                    {
                        break;
                    }
                    Dictionary<string, object> objs1 = (Dictionary<string, object>)PListReadWrite.readPlist(numArray);
                    if (objs1 == null)
                    {
                        continue;
                    }
                    if (objs1.Count > 0)
                    {
                        string item1 = "";
                        if (objs1.ContainsKey("Status"))
                        {
                            item1 = (objs1["Status"] != null ? objs1["Status"].ToString() : "");
                        }
                        if (!string.IsNullOrEmpty(item1) && item1.ToLower() == "complete")
                        {
                            break;
                        }
                        if (objs1.ContainsKey("CurrentList"))
                        {
                            this.FilterSystemAppsInfo((List<object>)objs1["CurrentList"], item);
                        }
                    }
                }
                return item;
            }
            return item;
        }

        /// <summary>
        /// Reads one message framed as a 4-byte big-endian length followed by that many plist
        /// bytes. Returns null when the prefix read is short, the length is zero or negative, the
        /// buffer cannot be allocated, or the body cannot be read in full.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            byte[] numArray;
            byte[] numArray1 = null;
            lock (this.readReply)
            {
                byte[] numArray2 = new byte[4];
                if (AppleMobileDeviceAPI.AMDServiceConnectionReceive(this.socket_fd, numArray2, 4) != 4)
                {
                    numArray = numArray1;
                }
                else
                {
                    // ReByte reverses the big-endian prefix so BitConverter can read it on a
                    // little-endian host: bytes 00 00 01 2C become 2C 01 00 00, which reads as
                    // 300.
                    int num = BitConverter.ToInt32(this.ReByte(numArray2), 0);
                    int num1 = 0;
                    if (num <= 0)
                    {
                        numArray = numArray1;
                    }
                    else
                    {
                        List<byte> nums = new List<byte>();
                        byte[] numArray3 = null;
                        try
                        {
                            numArray3 = new byte[num];
                            num1 = AppleMobileDeviceAPI.AMDServiceConnectionReceive(this.socket_fd, numArray3, num);
                        }
                        catch
                        {
                            numArray3 = null;
                        }
                        if (numArray3 == null)
                        {
                            numArray = null;
                        }
                        else if (num1 != num)
                        {
                            // Partial reads are gathered: for a 300-byte body, a first read of 200
                            // appends 200 bytes and asks for the remaining 100. If that read
                            // returns 100, the loop appends it and stops with num1 == num, giving
                            // all 300 bytes. A read of 0 or less ends the loop with num1 != num,
                            // so null is returned.
                            while (num1 > 0)
                            {
                                for (int i = 0; i < num1; i++)
                                {
                                    nums.Add(numArray3[i]);
                                }
                                if (num1 == num)
                                {
                                    break;
                                }
                                num -= num1;
                                numArray3 = new byte[num];
                                num1 = AppleMobileDeviceAPI.AMDServiceConnectionReceive(this.socket_fd, numArray3, num);
                            }
                            numArray = (num1 == num ? nums.ToArray() : null);
                        }
                        else
                        {
                            numArray = numArray3;
                        }
                    }
                }
            }
            return numArray;
        }

        /// <summary>
        /// Builds a new array holding SourceByte in reverse order; the source array is not changed.
        /// </summary>
        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] numArray = new byte[SourceByte.Length];
            if (SourceByte != null)
            {
                int length = SourceByte.Length - 1;
                checked
                {
                    int num = SourceByte.Length - 1;
                    int num1 = 0;
                    while (num1 <= num)
                    {
                        numArray[num1] = SourceByte[length];
                        length--;
                        num1++;
                    }
                }
            }
            return numArray;
        }

        /// <summary>
        /// Writes the request as a 4-byte length prefix in big-endian order followed by the UTF-8
        /// body, the framing ReadXMLReply decodes on the way back. Returns true only when both
        /// writes report their full byte counts; if the prefix write falls short, the body is never
        /// sent.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            bool flag;
            lock (this.sendReques)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                checked
                {
                    // The prefix counts UTF-8 bytes, not characters, so text with multi-byte
                    // characters gets a prefix larger than message.Length.
                    int length = bytes.Length;
                    bool flag1 = true;
                    byte[] numArray = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(length), 0, 4);
                    if (AppleMobileDeviceAPI.AMDServiceConnectionSend(this.socket_fd, numArray, unchecked((long)4)) != 4)
                    {
                        flag1 = false;
                    }
                    else if (AppleMobileDeviceAPI.AMDServiceConnectionSend(this.socket_fd, bytes, bytes.Length) != length)
                    {
                        flag1 = false;
                    }
                    flag = flag1;
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns false without any device call when the service never started; otherwise returns
        /// true only when invalidating the connection returns 0.
        /// </summary>
        public bool StopAppInstallProxyService()
        {
            if (!this.AppInstallProxyStatus)
            {
                return false;
            }
            return AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(this.socket_fd)) == 0;
        }
    }
}
