/*
 * Queries a device's diagnostics relay for battery data over one service handle that the
 * constructor obtains. The constructor connects, opens a session and starts the relay service,
 * trying a second service name if the first fails. It keeps the handle in socket_fd, then closes
 * the session and disconnects. getGasGaugeInfo and getBatterInfo each send one plist request
 * through SendXMLReques and read one reply through ReadXMLReply, both framed by a 4-byte length
 * prefix before the XML body. StopGestaltService invalidates the handle afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace IPhoneConnector
{
    public class MobileGestaltService
    {
        private bool _gasGaugeStatus;
        public bool GasGaugeStatus
        {
            get { return _gasGaugeStatus; }
            set { _gasGaugeStatus = value; }
        }

        /// <summary>
        /// Busy flag: while it is true, both request methods return null without sending. Each of
        /// their returns after setting it resets it to false.
        /// </summary>
        private bool _used;
        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }


        protected Int64 socket_fd;
        /// <summary>
        /// Separate locks: readReply serialises ReadXMLReply and sendReques serialises
        /// SendXMLReques, so a send may overlap a read, but two reads or two sends cannot overlap.
        /// </summary>
        object readReply = new object();
        object sendReques = new object();

        /// <summary>
        /// Once the connect succeeds, the device is disconnected before returning, and a started
        /// session is stopped first. Only the service handle in socket_fd is kept for later
        /// requests.
        /// </summary>
        public MobileGestaltService(IPhone iphone)
        {
            IntPtr deviceHanlde = iphone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(deviceHanlde) == (Int32)DeviceError.Success)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(deviceHanlde) == (Int32)DeviceError.Success)
                {
                    // When both service names fail to start, GasGaugeStatus keeps its default of
                    // false.
                    if (AppleMobileDeviceAPI.AMDeviceSecureStartService(deviceHanlde, "com.apple.mobile.diagnostics_relay", 0, ref socket_fd) == (Int32)DeviceError.Success)
                    {
                        if (socket_fd != 0L)
                            this.GasGaugeStatus = true;
                        else
                            this.GasGaugeStatus = false;

                    }
                    else if (AppleMobileDeviceAPI.AMDeviceSecureStartService(deviceHanlde, "com.apple.iosdiagnostics.relay", 0, ref socket_fd) == (Int32)DeviceError.Success)
                    {
                        if (socket_fd != 0L)
                            this.GasGaugeStatus = true;
                        else
                            this.GasGaugeStatus = false;

                    }
                    AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                    this.Used = false;
                }
                else
                {
                    this.GasGaugeStatus = false;
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                return;
            }

            this.GasGaugeStatus = false;
            return;
        }


        /// <summary>
        /// Returns the parsed reply dictionary. Returns null when busy, when the send or read
        /// fails, when parsing throws, or when the reply is not a string-keyed dictionary.
        /// </summary>
        public Dictionary<string, object> getGasGaugeInfo()
        {
            if (Used)
                return null;
            Used = true;
            string xml = BriviTec.Plist.PListReadWrite.writeXml(new Dictionary<string, object>() { { "Request", "GasGauge" } });
            bool re = SendXMLReques(xml);
            if (re)
            {
                byte[] reply = ReadXMLReply();
                if (reply != null)
                {
                    object result = null;
                    try
                    {
                       result = BriviTec.Plist.PListReadWrite.readPlist(reply);
                    }catch { result = null; }
                    if (result != null && result is Dictionary<string, object>)
                    {
                        Dictionary<string, object> resultInfo = result as Dictionary<string, object>;
                        Used = false;
                        return resultInfo;
                    }
                }
            }
            Used = false;
            return null;
        }

        /// <summary>
        /// Same exchange as getGasGaugeInfo, but asks the MobileGestalt request for the five listed
        /// keys, sent as a plist array under MobileGestaltKeys.
        /// </summary>
        public Dictionary<string, object> getBatterInfo()
        {
            if (Used)
                return null;
            Used = true;
            Dictionary<string, object> dicReq = new Dictionary<string, object>() { { "Request", "MobileGestalt" } };
            List<object> lst = new List<object>(); 
            lst.Add("RequiredBatteryLevelForSoftwareUpdate");
            lst.Add("BatteryIsFullyCharged");
            lst.Add("BatteryIsCharging");
            lst.Add("BatteryCurrentCapacity");
            lst.Add("ExternalPowerSourceConnected");
            dicReq.Add("MobileGestaltKeys", lst);
            string xml = BriviTec.Plist.PListReadWrite.writeXml(dicReq);
            bool re = SendXMLReques(xml);
            if (re)
            {
                byte[] reply = ReadXMLReply();
                if (reply != null)
                {
                    object result = null;
                    try
                    {
                         result = BriviTec.Plist.PListReadWrite.readPlist(reply);
                    }
                    catch { result = null; }
                    if (result != null && result is Dictionary<string, object>)
                    {
                        Dictionary<string, object> resultInfo = result as Dictionary<string, object>;
                        Used = false;
                        return resultInfo;
                    }
                }
            }
            Used = false;
            return null;
        }

          
        /// <summary>
        /// Reads one framed reply: a 4-byte length, then that many body bytes. Returns null on a
        /// short prefix read, a zero or negative length, or when allocation or the first receive
        /// throws.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            byte[] sourceByteReply = null;
            lock (readReply)
            {
                byte[] recivedByte_4 = new byte[4];
                if (AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, recivedByte_4, sizeof(int)) != sizeof(int))
                    return sourceByteReply;
                // The prefix bytes are reversed before conversion, so 00 00 01 2C becomes 300 on a
                // little-endian machine.
                Int32 messageLength = BitConverter.ToInt32(ReByte(recivedByte_4), 0);

                int onceReceved = 0;
                if (messageLength <= 0)
                    return sourceByteReply;
                List<byte> recivedByte = new List<byte>();

                byte[] buf = null;
                try
                {
                    buf = new byte[messageLength];
                    onceReceved = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buf, messageLength);
                }
                catch
                {
                    buf = null;
                }
                if (buf == null)
                    return null;

                if (onceReceved == messageLength)
                    return buf;
                // Collects partial receives: for a length of 300 and a first receive of 120, the
                // 120 bytes are kept and a 180-byte buffer is read next. A full 180 then ends the
                // loop with all 300 bytes. A later zero receive ends the loop at once, and a
                // negative one ends it on the next pass; either way only the bytes gathered so far
                // are returned.
                do
                {
                    for (int i = 0; i < onceReceved; i++)
                        recivedByte.Add(buf[i]);

                    if (onceReceved < 0 || onceReceved == messageLength)
                        break;

                    messageLength -= onceReceved;
                    buf = new byte[messageLength];
                    onceReceved = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buf, messageLength);

                } while (onceReceved != 0);
                return recivedByte.ToArray();
            }
        }

        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] reByte = new byte[SourceByte.Length];
            if (SourceByte != null && SourceByte.Length > 0)
            {
                int _value = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    reByte[i] = SourceByte[_value];
                    _value--;
                }
            }
            return reByte;
        }


        /// <summary>
        /// Writes the length prefix, then the UTF-8 body. Returns true only when both writes report
        /// their full byte counts; the body is not sent if the prefix write falls short.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            lock (sendReques)
            {
                byte[] _message = Encoding.UTF8.GetBytes(message);
                Int32 _submitLength = _message.Length;
                byte[] _submitLengthByte = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(_submitLength), 0, 4);
                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, _submitLengthByte, sizeof(int)) == sizeof(int)
                        && AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, _message, _message.Length) == _submitLength)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Invalidates only when the constructor got a handle. Returns true for a zero result, and
        /// false otherwise or when there was no handle.
        /// </summary>
        public bool StopGestaltService()
        {
            if (this.GasGaugeStatus)
            {
                int ret = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(this.socket_fd));
                return (ret == 0 ? true : false);
            }
            return false;
        }
    }
}
