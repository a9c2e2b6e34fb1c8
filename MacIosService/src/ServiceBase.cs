/*
 * Runs a loopback TCP endpoint that serves one client at a time and exchanges length-framed
 * property-list messages with it. CreateService binds the listener. One of the Listen overloads
 * then accepts a connection, stores it in _client and hands control to the subclass's RendMessge,
 * which reads with Receive and answers with SendData or SendDataRenad. Each frame is eight ASCII
 * hex digits giving the body length in bytes, followed by the body. Socket failures in sending or
 * receiving set the shared Isoffice flag, sends refuse while it is set, and the accept paths can
 * reset it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LormeMex;
using BriviTec;
using BriviTec.Plist;
using BriviTec.SysLog;
using IPhoneConnector;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;
namespace MacIosService
{
    /// <summary>
    /// 服务类
    /// </summary>
    public abstract class ServiceBase
    {
        #region 属性
        /// <summary>
        /// CreateService closes the services it made only while this is true.
        /// </summary>
        public Boolean CloseWithCreateService = true;
        /// <summary>
        /// Listening socket. Once it is closed, Accept or EndAccept throws inside the Listen
        /// overloads, which swallow the exception and stop accepting.
        /// </summary>
        protected Socket _serivcesocket = null;      //服务
        /// <summary>
        /// Set true when a send or receive hits a socket error. While it is true, SendData and
        /// SendDataRenad refuse to send, and an accept that replaces the client clears it.
        /// </summary>
        protected Boolean Isoffice = false;         ///断开连接///
        /// <summary>
        /// Each accepted socket overwrites this field, and every send and receive uses whichever
        /// socket it holds at that moment.
        /// </summary>
        protected Socket _client = null;             //与本机相连的socket
        public String Name = ""; //服务的名称
        /// <summary>
        /// Serializes SendData and SendDataRenad so their frames never interleave. SendDataRenad
        /// keeps it held while it waits for the reply, so a request and its answer stay paired.
        /// </summary>
        protected Object SendObj = new Object();
        protected Object redobj = new Object();
        /// <summary>
        /// Supplies the Udid sent in the connect handshake and the id that HastUDID compares with,
        /// so it must be set before either is used.
        /// </summary>
        public LormeMex.IPod device;
        #endregion

        #region 事件
        /// <summary>
        /// 新客户端 链接
        /// </summary>
        protected Action NewListen = null;

        /// <summary>
        /// 是与Agent通讯的
        /// </summary>
        public Boolean IsHost = false;

        /// <summary>
        /// 服务---断开来连接
        /// </summary>
        public Action NotClient = null;
        /// <summary>
        /// 离线次数
        /// </summary>
        protected int Ofcount = 0;

        /// <summary>
        /// 注册成功
        /// </summary>
        public Action RendYes;
        #endregion

        #region 函数
        public ServiceBase()
        {

        } 

        /// <summary>
        /// 创建服务
        /// </summary>
        /// <returns></returns>
        public Boolean CreateService(int port)
        {
            try
            {

                // A repeated call replaces the earlier listener instead of leaving it open beside
                // the new one.
                if (_serivcesocket != null)
                {
                    _serivcesocket.Close();
                }

                _serivcesocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Only processes on the same machine can connect, because the socket binds to the
                // loopback address.
                IPEndPoint point = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);

                _serivcesocket.Bind(point);

                // Up to 10 connections may wait here while the current client is being served.
                _serivcesocket.Listen(10);

                LogMessager.WriteInfo("开启服务成功");
                return true;
            }
            catch (SystemException xe)
            {
                // Failures such as a port already in use arrive as a SocketException, which is a
                // SystemException, so the caller gets false rather than an exception.
                LogMessager.WriteInfo("开启服务失败"+xe.ToString());
                return false;
            }
        }

        /// <summary>
        /// 开始监听--阻塞式
        /// </summary>
        public  void Listen()
        {
            // Blocking variant: it drops any current client before it starts accepting.
            if (_client != null)
                _client.Close();
            try
            {
                // The loop ends only when Accept or RendMessge throws a SystemException, for
                // example after Close disposes the listener. The exception is swallowed and Listen
                // returns.
                while (true)
                {
                    Socket acceptSocket = null;
                    acceptSocket = _serivcesocket.Accept();
                    // The handler runs before _client is replaced, so it still sees the previous
                    // client.
                    if (NewListen != null)
                        NewListen();
                    //如果已有接受
                    if (IsHost && _client != null && Isoffice)
                    {
                        Isoffice = false;
                        Ofcount = 0;
                        _client = acceptSocket;
                    }
                    // Isoffice is reset here only in the IsHost branch above. Otherwise the new
                    // client inherits the flag's current value.
                    _client = acceptSocket;
                    LogMessager.WriteDebug("客户端接入 1");
                    // RendMessge runs on this thread, so the next Accept happens only after it
                    // returns.
                    RendMessge();
                }
            }
            catch (SystemException)
            {
            }
        }
        /// <summary>
        /// flg--第一次连接
        /// 开始监听
        /// </summary>
        public void Listen(Boolean flg,Boolean flg1)
        {
            try
            {
                // The callback runs on a thread-pool thread, and each callback posts the next
                // accept itself, so there is only ever one pending accept.
                _serivcesocket.BeginAccept(new AsyncCallback(o => {
                    try
                    {
                        Socket acceptSocket = _serivcesocket.EndAccept(o); //获取收到的Socket  
                        if (NewListen != null)
                            NewListen();
                        //如果已有接受
                        if (IsHost && _client != null)
                        {
                            // In host mode a second connection is accepted only if the first one
                            // has gone offline. Otherwise the newcomer is closed and a fresh
                            // accept is posted.
                            if (Isoffice == true)
                            {
                                Isoffice = false;
                                Ofcount = 0;
                                _client = acceptSocket;
                            }
                            else
                            {
                                acceptSocket.Close();
                                Listen(flg,flg1);
                                return;
                            }
                        }
                        // The next accept is posted only at the end of this callback, after
                        // RendMessge returns. If anything here throws, the exception is swallowed
                        // and no further accept is posted.
                        Isoffice = false;
                        Ofcount = 0;
                        _client = acceptSocket;
                        LogMessager.WriteDebug("客户端接入 2");
                        // When flg is true the client first receives a CreateSerivce reply
                        // carrying the device's hashing serial number and state "ok".
                        if (flg == true)
                        {
                            Dictionary<object, object> dic = new Dictionary<object, object>();
                            dic.Add("Command", "CreateSerivce");
                            dic.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                            dic.Add("state", "ok"); //应答消息
                            // RendMessge starts only if the handshake frame was sent completely.
                            if (SendData(dic))
                            {
                                LogMessager.WriteDebug("SendData1111");
                                LogMessager.WriteDebug("GetType" + this.GetType().ToString());
                                RendMessge();
                                LogMessager.WriteDebug("SendData22222");
                            }
                            else
                            {
                                LogMessager.WriteInfo("fffffff");
                            }
                            // RendYes fires whether or not the handshake send succeeded.
                            if (RendYes != null)
                                RendYes();
                        }
                        else
                        {
                            RendMessge();
                        }
                        //继续监听
                        Listen(flg,flg1);
                    }
                    catch (SystemException)
                    {
                    }
                }), _serivcesocket);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 传送消息
        /// </summary>
        public abstract void RendMessge();  //要刷新的东西

        /// <summary>
        /// 发送字典数据
        /// </summary>
        /// <param name="_msg"></param>
        /// <returns></returns>
        public Boolean SendData(Object _msg)
        {
            LogMessager.WriteInfo("SendData :" + _msg.ToString());
            lock (SendObj)
            {
                if (Isoffice == false)
                {
                    try
                    {
                        if (_client != null)
                        {
                            // A send that blocks for 20 seconds throws a SocketException, which
                            // marks the client offline below.
                            _client.SendTimeout = 20000;
                            Byte[] senddate = IPhoneConnectionListener.CreatePlistStringdata(_msg);
                            _msg = null;
                            // The header is the body length in uppercase hex padded to 8 digits.
                            // For example, a 300-byte body gives "12C", then "0000012C".
                            string length = senddate.Length.ToString("X");
                            for (int i = length.Length; i < 8; i++)
                            {
                                length = "0" + length;
                            }
                            // The header holds only hex digits, so it encodes to exactly 8 bytes.
                            Byte[] bytes = Encoding.Default.GetBytes(length);
                            _client.Send(bytes);
                            // The body goes out in chunks of at most 1024 bytes. Each iteration
                            // copies the next slice so a partial Send resumes at the count sent.
                            Byte[] sendbyte = new Byte[1024];
                            // A body shorter than 1024 bytes is copied into an exactly sized first
                            // chunk. An empty body leaves total at 0, so only the "00000000"
                            // header is sent.
                            if (senddate.Length < 1024)
                            {
                                sendbyte = new byte[senddate.Length];
                                Array.Copy(senddate, 0, sendbyte, 0, senddate.Length);
                            }
                            else
                            {
                                Array.Copy(senddate, 0, sendbyte, 0, 1024);
                            }
                            int total = senddate.Length;
                            int sent = 0;
                            // A 2500-byte body goes out as 1024, 1024 and 452 bytes when each Send
                            // writes its whole buffer.
                            while (sent < total)
                            {
                                sent += _client.Send(sendbyte, 0, sendbyte.Length, SocketFlags.None);
                                sendbyte = null;
                                if (sent < total)
                                {
                                    if ((total - sent) >= 1024)
                                    {
                                        sendbyte = new byte[1024];
                                        Array.Copy(senddate, sent, sendbyte, 0, 1024);
                                    }
                                    else if ((total - sent) > 0)
                                    {
                                        sendbyte = new byte[(total - sent)];
                                        Array.Copy(senddate, sent, sendbyte, 0, (total - sent));
                                    }
                                }
                            }
                            senddate = null;
                            LogMessager.WriteInfo("aaaaa");
                            return true;
                        }

                    }
                    catch (SystemException e)
                    {
                        // A non-socket SystemException leaves Isoffice unchanged and falls through
                        // to the return false below.
                        if (e is SocketException)
                        {
                            Isoffice = true;
                            LogMessager.WriteInfo("ccccccc");
                            return false;
                        }
                    }
                    // This is also reached when no client is connected.
                    LogMessager.WriteInfo("ddddddddddd");
                    return false;
                }
                else
                {
                    LogMessager.WriteInfo("eeeeeeeeee");
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends one request frame and blocks for one reply frame. It returns the reply text,
        /// "sendnot" on a SocketException, "not" on any other SystemException, or an empty string
        /// when offline. Unlike SendData, it never sets Isoffice.
        /// </summary>
        public string SendDataRenad(Object _msg)
        {
            lock (SendObj)
            {
                if (Isoffice == false)
                {
                    try
                    {
                        _client.SendTimeout = 1000;
                        if (_client != null)
                        {
                            string msg = IPhoneConnectionListener.CreatePlistString(_msg);
                            // The length is counted in UTF-8 bytes, not characters. For example,
                            // "é" counts as 2.
                            String length = Encoding.UTF8.GetBytes(msg).Length.ToString("X");
                            for (int i = length.Length; i < 8; i++)
                            {
                                length = "0" + length;
                            }
                            byte[] bytes = Encoding.Default.GetBytes(length);
                            _client.Send(bytes);
                            byte[] sendbyte = Encoding.UTF8.GetBytes(msg);
                            int total = sendbyte.Length;
                            int sent = 0;

                            // Each Send continues from the offset already written until every byte
                            // has gone out.
                            while (sent != total)
                            {
                                sent += _client.Send(sendbyte, sent, total - sent, SocketFlags.None);
                            }
                            // The reply is read while the send lock is still held, so no other
                            // frame can go out between the request and its answer.
                            byte[] bytes2 = ReceiveExact(8);
                            // A header that is not valid hex throws a FormatException, and the
                            // method returns "not".
                            int length3 = int.Parse(Encoding.Default.GetString(bytes2), System.Globalization.NumberStyles.HexNumber);

                            bytes2 = ReceiveExact(length3);
                            return Encoding.UTF8.GetString(bytes2);
                        }

                    }
                    catch (SystemException xe)
                    {
                        if (xe is SocketException)
                        {
                            return "sendnot";
                        }
                        return "not";
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
        }
       
        /// <summary>
        /// 处理从外网收入到的数据包中含有低位字符串&#x后跟1~2个字节，
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetLowOrderASCIICharacters(string input)
        {
            // Turns hex character references for control codes, written as "&#x" plus one or two
            // hex digits and ";", into the actual characters. All other text is copied unchanged.
            if (string.IsNullOrEmpty(input)) { return string.Empty; }

            int num = input.Length;
            // Inputs of four characters or fewer are returned unchanged.
            if (num <= 4) { return input; }

            int startIndex = 0, index;
            StringBuilder sbResult = new StringBuilder();
            // startIndex marks the end of the text already copied to sbResult. Each pass copies up
            // to the end of the current reference or search window.
            while ((index = input.IndexOf("&#x", startIndex)) >= 0)
            {
                bool result = false;
                string sParam = string.Empty;
                string asciicharacter = string.Empty;
                // Looks for the semicolon only within 6 characters from "&#x", which allows at
                // most 2 hex digits. For example, "&#x1F;" is 6 characters and matches.
                int iLength = num - index < 6 ? num - index : 6;
                int iIndexofSemi = input.IndexOf(";", index, iLength);
                if (iIndexofSemi >= 0)
                {
                    sParam = input.Substring(index, iIndexofSemi - index + 1);
                    short tempParam;
                    // The digits between "&#x" and ";" are parsed as hex. "&#x;" (no digits) and
                    // non-hex digits fail to parse, so that text is kept as is.
                    if (short.TryParse(sParam.Substring(3, iIndexofSemi - index - 3), System.Globalization.NumberStyles.AllowHexSpecifier, null, out tempParam))
                    {
                        // 0x09, 0x0A and 0x0D (tab, line feed, carriage return) are left as
                        // references. 0x20 is converted, so "&#x20;" becomes a space.
                        if ((tempParam >= 0x00 && tempParam <= 0x08) || (tempParam >= 0x0B && tempParam <= 0x0C) || (tempParam >= 0x0E && tempParam <= 0x20))
                        {
                            result = true;
                            asciicharacter = Convert.ToChar(tempParam).ToString();
                        }
                    }

                    // Scanning resumes right after the semicolon whether or not the reference was
                    // converted.
                    index = iIndexofSemi + 1;
                }
                else
                {
                    // With no semicolon in the window, scanning skips the whole window and copies
                    // that text unchanged.
                    index += iLength;
                }

                // For "a&#x1F;b", the first pass takes sSub "a&#x1F;", swaps the reference for the
                // character 0x1F, and leaves startIndex at 7. Then "b" is appended after the loop.
                string sSub = input.Substring(startIndex, index - startIndex);
                if (result)
                {
                    sbResult.Append(sSub.Replace(sParam, asciicharacter));
                }
                else
                {
                    sbResult.Append(sSub);
                }

                startIndex = index;
            }

            // Appends the text after the last reference or window.
            sbResult.Append(input.Substring(startIndex));

            return sbResult.ToString();
        }
        /// <summary>
        /// 接受信息
        /// </summary>
        /// <returns></returns>
        protected Object Receive()
        {
            try
            {
                // Reads one frame. The header is decoded as 8 hex digits and the body as UTF-8.
                Byte[] b = ReceiveExact(8);
                string Bytelength = Encoding.Default.GetString(b);
                if (Bytelength != string.Empty)
                {
                    // A header that is not valid hex throws a FormatException, which is caught
                    // below without marking the client offline.
                    int length = int.Parse(Bytelength, System.Globalization.NumberStyles.HexNumber);
                    LogMessager.WriteInfo("recedlen:" + length);
                    b = ReceiveExact(length);
                    int i = b.Length;
                    string xml=Encoding.UTF8.GetString(b);
                    LogMessager.WriteInfo("xml:" + xml);
                    // The order matters. References for control codes are first turned into raw
                    // characters, and the regex then strips them. For example, "&#x1F;" disappears
                    // entirely, while "&#x20;" stays as a space.
                    xml = GetLowOrderASCIICharacters(xml);
                    xml = Regex.Replace(xml, "[\x00-\x08]|[\x0B-\x0C]|[\x0E-\x1F]", "");
                    // When the text does not parse as a plist, the declared and received lengths
                    // are logged and null is returned.
                    Object Obj = PListReadWrite.readPlist(Encoding.UTF8.GetBytes(xml));
                    if (Obj != null)
                    {
                        return Obj;
                    }
                    else
                    {
                        LogMessager.WriteDebug("读取错误"+length+"实际："+i);
                        return null;
                    }
                }
            }
            catch (SystemException ex)
            {
                LogMessager.WriteDebug("读取消息出错" + ex.Message);
                // A closed or disposed client socket marks the client offline, so later sends
                // refuse until a new accept resets the flag.
                if(ex is SocketException||ex is  ObjectDisposedException)
                {
                    Isoffice = true;
                    return null;
                }
            }
            // Also reached after non-socket errors such as a malformed header. Those leave
            // Isoffice as it was.
            LogMessager.WriteDebug("读取错误nullnullnullnullnullnull");
            return null;
        }

        /// <summary>
        /// Blocks until exactly length bytes have arrived from _client, and returns them. A
        /// negative length throws a FormatException, so callers treat it like a malformed header.
        /// </summary>
        private Byte[] ReceiveExact(int length)
        {
            if (length < 0)
            {
                throw new FormatException("length");
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // Reads in pieces of at most 8192 bytes. For example, 20000 bytes take at least
                // three reads. A length of 0 returns an empty array without calling Receive.
                Byte[] chunk = new Byte[Math.Min(length, 8192)];
                while (ms.Length < length)
                {
                    int n = _client.Receive(chunk, 0, (int)Math.Min(chunk.Length, length - ms.Length), SocketFlags.None);
                    // Receive returns 0 when the peer has closed the connection. That is reported
                    // as ConnectionReset so callers handle it as a socket failure.
                    if (n <= 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    ms.Write(chunk, 0, n);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Sends an "err" frame carrying the given text and ignores whether the send succeeded.
        /// </summary>
        protected void SendErr(String cmdtext)
        {
            Dictionary<Object, Object> dic = new Dictionary<Object, Object>();
            dic.Add("Command", "err");
            dic.Add("Text", cmdtext);
            LogMessager.WriteDebug("发送错误" + cmdtext);
            SendData(dic);
        }
        /// <summary>
        /// 是否有命令
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        protected Boolean HastCommand(Object o)
        {
            // Returns true only for a dictionary that has both "Command" and "Udid" keys and whose
            // Udid matches the device id through HastUDID.
            if (o != null)
            {
                Dictionary<string, Object> dic = o as Dictionary<string, Object>;
                if (dic.ContainsKey("Command"))
                {
                    if (dic.ContainsKey("Udid") && HastUDID(dic["Udid"].ToString()))
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// 关闭
        /// </summary>
        public virtual void Close()
        {
            // Any exception is swallowed, including the one raised when no listener was ever
            // created. Closing the listener also ends a blocking Listen loop.
            try
            {
                // Closes the client, if any, then the listener.
                if (_client != null)
                    _client.Close();
                _serivcesocket.Close();
            }
            catch
            {

            }
        }
        #endregion
        #region 辅助函数
        /// <summary>
        /// Compares the given string, case-sensitively, with the DeviceId from the device's
        /// file-system provider.
        /// </summary>
        public Boolean HastUDID(String udid)
        {
            String IUDID = ((IPhone)device.FileSystem.GetProvider()).DeviceId;
            if (udid == IUDID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
