/*
 * Runs mobilesync exchanges with a device over one service connection. StartMobileSyncService
 * connects, checks or performs pairing, opens a session and starts the com.apple.mobilesync
 * service. It keeps the handle in socket_fd and the outcome in MobileSyncStatus, and the
 * connection and session stay open. The domain session methods send fixed sequences of plist
 * arrays through SendMessageGetReply, which frames each as a length-prefixed UTF-8 XML body and,
 * when asked, reads and parses the framed reply. EndSessionWidthDomain sends closing messages
 * without reading replies, and StopMobileSyncService releases the handle, stops the session and
 * disconnects. Every exchange uses socket_fd, so StartMobileSyncService runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriviTec.SysLog;

namespace IPhoneConnector
{
    public class MobileSyncService
    {
        private  IPhone  _iphone;
        /// <summary>
        /// Starts as true and is changed only by StartMobileSyncService: false at any failed step,
        /// true once the service starts. StopMobileSyncService picks its branch from it.
        /// </summary>
        private bool _mobileSyncStatus = true;
        public bool MobileSyncStatus
        {
            get { return _mobileSyncStatus; }
            set { _mobileSyncStatus = value; }
        }

        /// <summary>
        /// Service connection handle written by AMDeviceSecureStartService; every send and receive
        /// in this class uses it, and it stays zero until that call writes it.
        /// </summary>
        protected  Int64 socket_fd;
        private IntPtr _service = IntPtr.Zero;
        private IntPtr deviceHanlde = IntPtr.Zero;
        /// <summary>
        /// Only records the device and its handle; nothing is connected until
        /// StartMobileSyncService runs.
        /// </summary>
        public MobileSyncService(IPhone iphone)
        {
            _iphone = iphone;
            deviceHanlde = iphone.DeviceHandle;

        }
        /// <summary>
        /// Set only by StartQuerySessionWithDomain, to the XML of its final acknowledgement
        /// request.
        /// </summary>
        public string SendMsg { get; set; }
        private object readReply = new object();
        private object sendReques = new object();

        /// <summary>
        /// Sends the finish, device-finished and disconnect messages for the domain in that order.
        /// None of them waits for a reply, and send failures are not reported.
        /// </summary>
        public void EndSessionWidthDomain(string domainName)
        {
            string xml = "";
            //服务终止同步
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageFinishSessionOnDevice", domainName });
            SendMessageGetReply(xml, false);
            //确认终止同步
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageDeviceFinishedSession", domainName });
            SendMessageGetReply(xml, false);
            //客户端执行断开连接操作
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessageDisconnect", "So long and thanks for all the fish" });
            SendMessageGetReply(xml, false);
        }

        /// <summary>
        /// 从返回的数据中读取一个Dictionary格式数据
        /// </summary>
        /// <param name="replyMessage"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            // Checks every element and keeps the last one that is a string-keyed dictionary, so a
            // list holding two dictionaries yields the second. A null list, or one with no
            // dictionary, gives null.
            Dictionary<string, object> answerDic = null;
            if (replyMessage != null)
            {
                foreach (object element in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(element.GetType()))
                        answerDic = (Dictionary<string, object>)element;
                }
            }
            return answerDic;
        }

        /// <summary>
        /// 发送一个服务请求后，读取服务器返回的XML数据（返回数据是带byte类型长度前缀的XML字符串）
        /// </summary>
        /// <returns></returns>
        protected byte[] ReadXMLReply()
        {
            // Returns null when the prefix read is short, the length is zero or negative, or
            // allocation or the first receive throws.
            byte[] sourceByteReply = null;
            byte[] recivedByte_4 = new byte[4];//先读取为了接收数据需要发送的长度前缀（4byt）
            if (AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, recivedByte_4, 4) != 4)
                return sourceByteReply;
            // Reversing the prefix first means the bytes 00 00 10 00 give 4096 on a little-endian
            // machine.
            Int32 messageLength = BitConverter.ToInt32(ReByte(recivedByte_4), 0);
            int onceReceved = 0;
            if (messageLength <= 0)
                return sourceByteReply;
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
            List<byte> recivedByte = new List<byte>();
            // Gathers the rest in pieces: for 4096 bytes arriving as 1000 then 3096, the second
            // buffer is 3096 long, and a full read of it ends the loop. A later zero receive stops
            // at once and a negative one on the next pass, returning only the bytes gathered so
            // far.
            do
            {
                for (int i = 0; i < onceReceved; i++)
                    recivedByte.Add(buf[i]);
                if (onceReceved == messageLength || onceReceved < 0)
                    break;
                messageLength -= onceReceved;
                buf = new byte[messageLength];
                onceReceved = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buf, messageLength);
            }
            while (onceReceved != 0);
            return recivedByte.ToArray();
        }

        /// <summary>
        /// 把一个BYTT数组逆序
        /// </summary>
        /// <param name="SourceByte"></param>
        /// <returns></returns>
        private byte[] ReByte(byte[] SourceByte)
        {
            // Reversed copy of the input; an empty array gives an empty array.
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
        /// 发送一个请求并且获得返回值，如果为false则不等待服务器返回
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <param name="waitingReply"></param>
        /// <returns></returns>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            // The reply is parsed and cast to a list. A parse error, or a reply whose root is not
            // an array, is caught and logged, leaving null. Null is also returned when no reply
            // was read or the reply was empty.
            List<object> result = null;
            byte[] resutByteResult = null;
            resutByteResult = SendReciveMessage(SendMsg, waitingReply);
            //读取服务器返回XML
            if (resutByteResult != null && resutByteResult.Length > 0)
            {
                try
                {
                    result = (List<object>)BriviTec.Plist.PListReadWrite.readPlist(resutByteResult);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("SendMessageGetReply readPlist Exception:" + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// The send always happens. The reply is read only when the send succeeded and waitingReply
        /// is true; otherwise null is returned.
        /// </summary>
        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            byte[] recivedMessage = null;
            if (SendXMLReques(message) && waitingReply)
                recivedMessage = ReadXMLReply();
            return recivedMessage;
        }

        /// <summary>
        /// 发送一个XML格式的请求
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool SendXMLReques(string message)
        {
            byte[] _message = Encoding.UTF8.GetBytes(message);//讲XML文本转换为byte类型
            Int32 _submitLength = _message.Length;//此XML文本的长度
            byte[] _submitLengthByte = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(_submitLength), 0, 4); //得到此XML文本的长度前缀
            // Returns true only when both writes report their full byte counts; the body is not
            // sent if the prefix write falls short.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, _submitLengthByte, sizeof(int)) == sizeof(int) //发送长度前缀
                    && AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, _message, _message.Length) == _submitLength) //发送XML正文
                return true;
            return false;
        }

        /// <summary>
        /// 数据传输中 删除数据之前要用到的一个会话。
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        public void StartDeleteSessionWithDomain(string domainName, string anchor)
        {
            // Replies are stored in reply but inspected only in the acknowledgement loop, so a
            // failed step does not stop the sequence.
            List<object> reply = null;
            string xml = "";
            //加入和服务器的会话 ,告知设备端启动服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            reply = SendMessageGetReply(xml, true);
            //告知启动某个服务服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            // The sync request carries, in order: the domain, the caller's anchor, the local time
            // as yyyy-MM-dd HH:mm:ss, the number 106 and a placeholder string.
            reply = SendMessageGetReply(xml, true);
            //获取对应表中所有的内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            reply = SendMessageGetReply(xml, true);
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageAcknowledgeChangesFromDevice", domainName });
            bool isEnd = false;
            // Repeats the acknowledgement until some reply holds a boolean false. A null reply
            // ends the loop.
            while (!isEnd)
            {
                reply = SendMessageGetReply(xml, true);
                if (reply == null)
                    break;
                if (reply != null)
                {
                    // Every element is checked, so a false anywhere in the list ends the loop
                    // after this pass, even if a true comes before it.
                    foreach (object element in reply)
                    {
                        //如果是False表示已经结束
                        if (typeof(bool).IsAssignableFrom(element.GetType()) && (bool)element == false)
                        {
                            isEnd = true;
                        }
                    }
                }
            }
            // A ping and a second change request follow the loop; their replies are discarded.
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            reply = SendMessageGetReply(xml, true);
            //获取对应表中所有的内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            reply = SendMessageGetReply(xml, true);
        }

        /// <summary>
        /// 数据传输中插入数据之前会话
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        /// <returns></returns>
        public List<object> StartInsertSessionWithDomain(string domainName, string anchor)
        {
            // Same sequence as StartDeleteSessionWithDomain except for the last step and the
            // returned reply.
            List<object> reply = null;
            string xml = "";
            //加入和服务器的会话 ,告知设备端启动服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            reply = SendMessageGetReply(xml, true);
            //告知启动某个服务服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            reply = SendMessageGetReply(xml, true);
            //获取对应表中所有的内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            reply = SendMessageGetReply(xml, true);
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageAcknowledgeChangesFromDevice", domainName });
            bool isEnd = false;
            while (!isEnd)
            {
                reply = SendMessageGetReply(xml, true);
                if (reply == null)
                    break;
                if (reply != null)
                {
                    foreach (object element in reply)
                    {
                        //如果是False表示已经结束
                        if (typeof(bool).IsAssignableFrom(element.GetType()) && (bool)element == false)
                        {
                            isEnd = true;
                        }
                    }
                }
            }
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            reply = SendMessageGetReply(xml, true);

            // Exact, case-sensitive match. For com.apple.Contacts the second change request is
            // skipped and the ping reply is returned. Other domains return the reply to that
            // change request, or null if it failed.
            if (domainName != "com.apple.Contacts")
            {
                //获取对应表中所有的内容
                xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
                reply = SendMessageGetReply(xml, true);
            }
            return reply;
        }

        public void StartMobileSyncService()
        {
            // Each step runs only if the one before it succeeded. On a failure the device is
            // disconnected, MobileSyncStatus becomes false and the method returns.
            int ret = AppleMobileDeviceAPI.AMDeviceConnect(deviceHanlde);// connect device;
            if (ret != 0)
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                LogMessager.WriteInfo("device connect failed.");
                this.MobileSyncStatus = false;
                return;
            }
            // A result of 1 means paired. Any other value triggers a pairing attempt, and a failed
            // pairing returns without logging.
            ret = AppleMobileDeviceAPI.AMDeviceIsPaired(deviceHanlde);
            if (ret != 1)
            {
                int retry = AppleMobileDeviceAPI.AMDevicePair(deviceHanlde);
                if (retry != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    this.MobileSyncStatus = false;
                    return;
                }
            }
            // A failed validation gets one more pairing attempt; if that fails too, the start ends
            // the same way.
            ret = AppleMobileDeviceAPI.AMDeviceValidatePairing(deviceHanlde);
            if (ret != 0)
            {
                int retry = AppleMobileDeviceAPI.AMDevicePair(deviceHanlde);
                if (retry != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    this.MobileSyncStatus = false;
                    return;
                }
            }
            ret = AppleMobileDeviceAPI.AMDeviceStartSession(deviceHanlde);
            if (ret != 0)
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                LogMessager.WriteInfo("device start session failed.");
                this.MobileSyncStatus = false;
                return;
            }

            // On success the session and connection stay open until StopMobileSyncService closes
            // them.
            ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(deviceHanlde, "com.apple.mobilesync", 0, ref socket_fd);
            if (ret != 0)
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                LogMessager.WriteInfo("device secure start session failed.");
                this.MobileSyncStatus = false;
                return;
            }
            this.MobileSyncStatus = true;
        }

        //停止服务
        public bool StopMobileSyncService()
        {
            // When the service was started, the handle is invalidated and that result decides the
            // return value. Release, session stop and disconnect run in both branches, and the
            // other branch returns false.
            if (this.MobileSyncStatus == true)
            {
                int ret = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(this.socket_fd));
                // CFRelease is skipped for a zero handle.
                if (socket_fd != 0) AppleMobileDeviceAPI.CFRelease(socket_fd);//释放资源
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);//关闭会话
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);//断开连接
                return (ret == 0 ? true : false);
            }
            else
            {
                if (socket_fd != 0) AppleMobileDeviceAPI.CFRelease(socket_fd);//释放资源
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);//关闭会话
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);//断开连接
                return false;
            }
        }

        /// <summary>
        /// 数据传输中 修改数据之前要用到的一个会话。该方法在修改服务器数据库其中的内容时需要用到。
        /// </summary>
        /// <param name="domainName">服务器的服务名称</param>
        /// <param name="anchor">文件中的锚点数据 </param>
        public void StartModifySessionWithDomain(string domainName, string anchor)
        {
            // Same messages as StartDeleteSessionWithDomain: handshake, sync request with the
            // anchor, change request, acknowledgement loop, ping, then a second change request.
            // Nothing is returned.
            List<object> reply = null;
            string xml = "";
            //加入和服务器的会话 ,告知设备端启动服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            reply = SendMessageGetReply(xml, true);
            //告知启动某个服务服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            reply = SendMessageGetReply(xml, true);
            //获取对应表中所有的内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            reply = SendMessageGetReply(xml, true);
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageAcknowledgeChangesFromDevice", domainName });
            bool isEnd = false;
            while (!isEnd)
            {
                reply = SendMessageGetReply(xml, true);
                if (reply == null)
                    break;
                if (reply != null)
                {
                    foreach (object element in reply)
                    {
                        //如果是False表示已经结束
                        if (typeof(bool).IsAssignableFrom(element.GetType()) && (bool)element == false)
                        {
                            isEnd = true;
                        }
                    }
                }
            }
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            reply = SendMessageGetReply(xml, true);
            //获取对应表中所有的内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            reply = SendMessageGetReply(xml, true);
        }

        public List<object> StartQuerySessionWithDomain(string domainName)
        {
            // A shorter exchange: the anchor is fixed to ---, all records are requested instead of
            // changes, and one acknowledgement is sent with no loop. Only the acknowledgement's
            // reply is returned, which is null when it fails or does not parse as a list.
            string xml = "";
            //加入和服务器的会话 ,告知设备端启动服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            SendMessageGetReply(xml, true);
            //告知启动某个服务服务
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object>() { "SDMessageSyncDataClassWithDevice", domainName, "---", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            SendMessageGetReply(xml, true);
            //获取所有内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageGetAllRecordsFromDevice", domainName });
            SendMessageGetReply(xml, true);
            //告知读取到所有内容
            xml = BriviTec.Plist.PListReadWrite.writeXml(new List<object> { "SDMessageAcknowledgeChangesFromDevice", domainName });
            List<object> reply= SendMessageGetReply(xml, true);
            this.SendMsg = xml;
            return reply;
        }
    }
}
