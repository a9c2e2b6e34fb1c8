/*
 * Relays device arrival, loading and removal events from a connection library to one local client
 * as plist dictionaries, sent through the framed send in ServiceBase. When the client can't be
 * reached, each event is kept in a dictionary keyed by udid with a sent flag. RendMessge replays
 * those entries each time a client is accepted. For every loaded device it binds a CreateService
 * listener on a random loopback port and sends that port to the client. StartIos must run first to
 * hook the event handlers and start device listening, and a heartbeat timer started from
 * RendMessge counts failed sends.
 */
using System;
using System.Net.Sockets;
using LormeMex;
using LormeMex.CPod;
using BriviTec.SysLog;
using BriviTec;
using BriviTec.Tool;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using IPhoneConnector;
namespace MacIosService
{
    /// <summary>
    /// The top-level service. It tracks device arrival and removal and reports each one to the
    /// local client. For each loaded device it creates a CreateService listener on a random port.
    /// </summary>
    public class ListenIphoneService : ServiceBase
    {
        /// <summary>
        /// Heartbeat timer, created lazily by StartShakeHands and reused afterwards, so repeated
        /// RendMessge calls never attach a second Elapsed handler.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Shared connection object returned by GetInstance. StartIos subscribes this service's
        /// handlers to its events and starts its device listening.
        /// </summary>
        LormeMex.CPod.CIPodConnect _conn = LormeMex.CPod.CIPodConnect.GetInstance();//Conn类
        /// <summary>
        /// Maps udid to a flag. The flag is false until the client has been told that this device
        /// needs a passcode or pass step.
        /// </summary>
        private Dictionary<String, Boolean> passLisst = new Dictionary<string, bool>();    //当前连接上的设备
        /// <summary>
        /// Maps udid to that device's CreateService listener, so OnMonitorCloseConnected can close
        /// the listener and release its port when the device goes away.
        /// </summary>
        private Dictionary<String, ServiceBase> ServiceList = new Dictionary<string, ServiceBase>();//当前连接上的设备
        /// <summary>
        /// Loaded devices keyed by udid. Each device's IsSend flag records whether the client has
        /// received the port of its CreateService listener.
        /// </summary>
        private Dictionary<String, LormeMex.IPod> Ipodlist = new Dictionary<string, LormeMex.IPod>();   
        /// <summary>
        /// Basic device info keyed by udid, filled on connect. IsSend records whether the IpodAdd
        /// "start" message for that entry reached the client.
        /// </summary>
        private Dictionary<String, DeviceBaseInfo> DeivceBaselist = new Dictionary<string, DeviceBaseInfo>();//当前连接上的设备缓冲
        /// <summary>
        /// Removal notices that could not be sent, so RendMessge can send them again after a
        /// reconnect.
        /// </summary>
        private Dictionary<String, Boolean> DeleteDeivceList = new Dictionary<string, bool>();    //当前连接上的设备

        /// <summary>
        /// 服务
        /// </summary>
        public ListenIphoneService()
        {
            // On every new accept, the handshake goes to the previous client. A send-level failure
            // marks it offline so Listen lets the new socket replace it.
            NewListen = delegate()
            {
                try
                {
                    if (_client != null)
                    {
                        Dictionary<Object, Object> dic = new Dictionary<object, object>();
                        dic.Add("Command", "ShakeHands");
                        // SendDataRenad waits for a reply. Only its "sendnot" result, a socket
                        // error, marks the link offline; "not" or an empty string leave the flag
                        // as it is.
                        if (SendDataRenad(dic) == "sendnot")
                        {
                            Isoffice = true;
                        }
                    }
                }
                catch (SystemException ex)
                {
                    // The failure is only logged, so the accept that triggered this delegate still
                    // goes ahead.
                    LogMessager.WriteDebug("NewListen" + ex.Message);
                }
            };
        }

        /// <summary>
        /// 开始
        /// </summary>
        public void StartIos()
        {
            // Stores the process name from GetRunProgramName in the shared software info before
            // the connection object is configured.
            BriviTec.RegisterInfo.SoftwareInfo.ProgramAppName = GetRunProgramName();
            //控制类配置
            _conn.VerifyCigSupport();

            //设置回调
            _conn.OnIPodConnected += new LormeMex.CPod.CIPodConnect.DeviceConnectedHandler(OnMonitorConnected);
            // These handlers fire on library threads. They share the dictionaries below with
            // RendMessge and lock them individually.
            _conn.OnIPodDisconnected += new LormeMex.CPod.CIPodConnect.DeviceDisconnectedHandlder(OnMonitorCloseConnected);
            // The load-finished event passes a serial number, which OnIpodFinished turns into a
            // udid before creating that device's service.
            _conn.OnIPodCreatedFinished += new LormeMex.CPod.CIPodConnect.IPodCreatedFinishedEventHander(OnIpodFinished);
            IPhoneConnectionListener.FailToConnect += OnFailToConnect;
            // All handlers are attached before device-change listening, StartListen and
            // ConnectedAllIPod run, so devices found by the first connect pass raise events that
            // are already handled. OnOpenServiceFaild takes no action.
            IPhoneConnectionListener.OpenServiceFaildEvent += OnOpenServiceFaild;
            //注册设备改变
            _conn.ListenForDeviceChanges(IntPtr.Zero);
            //开启监听
            _conn.StartListen();
            //默认方式连接iPod
            _conn.ConnectedAllIPod(default(IPodLoadAction));
        }
        // 用于找不到Aimd时，应答给服务程序
        public void OnFailToConnect(string udid,string errMsg)
        {
            try
            {
                // Records the udid as pending. If the client cannot be reached now, RendMessge
                // sends an IpodAdd "pass" later.
                if (udid != string.Empty)
                {
                    Dictionary<Object, Object> dic = new Dictionary<object, object>();
                    // A repeat failure for the same udid keeps its existing flag, and the
                    // devicepwd message below is sent again.
                    if (!passLisst.ContainsKey(udid))
                    {
                        passLisst.Add(udid, false);
                    }
                    // The immediate message is "devicepwd" with a lower-case "udid" key, while the
                    // replay in RendMessge sends IpodAdd with State "pass" and a "Udid" key.
                    dic.Add("Command", "devicepwd");
                    if (errMsg != null)
                    {
                        dic.Add("Error", errMsg);
                    }
                    dic.Add("udid", udid);
                    // With no client nothing is sent and the flag stays false, so RendMessge sends
                    // the prompt on the next accept.
                    if(_client!=null)
                    if (SendData(dic))
                    {
                        passLisst[udid] = true;
                    }
                }
            }
            catch (SystemException xe)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));
            }
        }

        /// <summary>
        /// Handler for the listener's open-service failure event. It takes no action.
        /// </summary>
        public void OnOpenServiceFaild()
        {
        }



        /// <summary>
        /// IOS 端启动监听
        /// </summary>
        public void StartClientMessge()
        {
        }

        /// <summary>
        /// Starts one 60-second heartbeat per instance. Five failed heartbeats in total raise
        /// NotClient and stop the timer.
        /// </summary>
        protected  void StartShakeHands()
        {  //握手消息
            if (_timer == null)
            {
                _timer = new Timer();
                // Interval in milliseconds: 1 × 60000 gives one heartbeat per minute.
                _timer.Interval = 1 * 60000;
                // Elapsed runs on a thread-pool thread, so this send can overlap sends from
                // RendMessge or the device handlers. The SendObj lock in SendData keeps each frame
                // whole.
                _timer.Elapsed += new ElapsedEventHandler((a, b) =>
                {
                    try
                    {
                        Dictionary<Object, Object> dic = new Dictionary<object, object>();
                        dic.Add("Command", "ShakeHands");
                        // SendData also returns false while Isoffice is already true or _client is
                        // null. Once the link is down, every tick counts another failure: after
                        // five ticks, about five minutes, NotClient fires.
                        if (SendData(dic) == false)
                        {
                            // Ofcount is only reset when a new client is accepted. Failures
                            // therefore add up across separate outages, not only consecutive ones.
                            Ofcount++;
                            Isoffice = true;
                        }
                        // For example, failures on ticks 1, 2, 4, 7 and 9 with no new client in
                        // between bring Ofcount to 5 on tick 9.
                        if (Ofcount >= 5)
                        {
                            if (NotClient != null)
                            {
                                // NotClient is a public Action on ServiceBase and runs here on the
                                // timer thread.
                                NotClient();
                            }
                            // Stopping leaves _timer set with Enabled false, so the next
                            // StartShakeHands call starts the same timer again.
                            _timer.Stop();
                        }
                    }
                    catch (SystemException xe)
                    {
                        LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));
                    }
                });
            }
            if (!_timer.Enabled)
                _timer.Start();
        }

        /// <summary>
        /// IOS刷新的东西
        /// 设备连接
        /// </summary>
        public override void RendMessge()
        {
            // Runs on each accepted client. It replays state the previous client may have missed:
            // removals first, then pass prompts, then basic info, then per-device services.
            try
            {
                LogMessager.WriteDebug("RendMessge() ========> start");
                // The heartbeat starts on the first accepted client and is restarted here only if
                // it was stopped.
                StartShakeHands();
                // While the link is marked offline nothing is replayed, and every pending flag
                // stays false for a later call.
                if (Isoffice == false)
                {
                    // The DeleteDeivceList lock stays held for the whole replay, including the
                    // sections for the other dictionaries.
                    lock (DeleteDeivceList)
                    {
                        #region 发送返删除设备
                        if (DeleteDeivceList.Count > 0)
                        {
                            // Iterating over a copy lets the loop set a dictionary value to true
                            // without breaking the enumeration.
                            foreach (var item in new List<KeyValuePair<String, Boolean>>(DeleteDeivceList))
                            {
                                if (item.Value == false)
                                {
                                    Dictionary<Object, Object> dic = new Dictionary<object, object>();
                                    dic.Add("Command", "IpodDelete");
                                    dic.Add("Udid", item.Key);
                                    if (_client != null)
                                    {
                                        LogMessager.WriteDebug("RendMessge() ========> IpodDelete");
                                        if (SendData(dic))
                                        {
                                            DeleteDeivceList[item.Key] = true;
                                        }
                                    }
                                }
                            }
                        }


                        //移除已发送
                        foreach (var item in new List<KeyValuePair<String, Boolean>>(DeleteDeivceList))
                        {
                            // Entries confirmed as sent are dropped, and failed ones stay false
                            // for the next replay.
                            if (item.Value)
                            {
                                DeleteDeivceList.Remove(item.Key);
                            }
                        }
                        #endregion

                        #region 发送设备验证
                        if (passLisst.Count > 0)
                        {
                            List<String> delIndex = null;
                            // Flags are updated after the loop because changing a dictionary value
                            // while enumerating it would throw.
                            foreach (var passDevice in passLisst)
                            {
                                // Only undelivered prompts are sent. Delivered ones stay in the
                                // dictionary as true until the device is removed.
                                if (passDevice.Value == false)
                                {
                                    Dictionary<Object, Object> dic = new Dictionary<object, object>();
                                    dic.Add("State", "pass");
                                    dic.Add("Command", "IpodAdd");
                                    dic.Add("Udid", passDevice.Key);

                                    if (_client != null)
                                    {
                                        LogMessager.WriteDebug("RendMessge() ========> IpodAdd  pass");
                                        if (SendData(dic))
                                        {
                                            if (delIndex == null)
                                            {
                                                delIndex = new List<string>();
                                            }
                                            delIndex.Add(passDevice.Key);
                                        }
                                    }
                                }
                            }
                            if (delIndex != null && delIndex.Count > 0)
                            {
                                for (int i = 0; i < delIndex.Count; i++)
                                {
                                    passLisst[delIndex[i]] = true;
                                }
                            }
                        }
                        #endregion

                        #region 发送设备基本信息devicestart
                        //后发送基本信息
                        lock (DeivceBaselist)
                        if (DeivceBaselist.Count > 0)
                        {
                            // Entries here are added and read under the DeivceBaselist
                            // lock.
                            foreach (var item in DeivceBaselist)
                            {

                                // DeviceBaseInfo is a class, so setting IsSend on thedet marks the
                                // stored entry itself.
                                DeviceBaseInfo thedet = item.Value;
                                if (thedet.IsSend == false)
                                {
                                    Dictionary<Object, Object> dic = new Dictionary<object, object>();
                                    dic.Add("State", "start");
                                    dic.Add("Command", "IpodAdd");
                                    dic.Add("Udid", thedet.Udid.ToString());
                                    dic.Add("Devicename", thedet.Devicename.ToString());
                                    dic.Add("Devicetype", thedet.Devicetype.ToString());
                                    dic.Add("Serialnumber", thedet.Serialnumber.ToString());
                                    dic.Add("Connecttype", thedet.Connecttype.ToString());
                                    if (_client != null)
                                    {
                                        LogMessager.WriteDebug("RendMessge() ========> IpodAdd  start");
                                        if (SendData(dic))
                                        {
                                            thedet.IsSend = true;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region 设备创建服务 SendObj CreateSerivce
                        // One port variable is shared across devices and reset before each bind
                        // attempt, so the IpodAdd message carries the port that bound.
                        int port = 0;
                        lock (Ipodlist)
                        if (Ipodlist.Count > 0)
                        {
                            foreach (var item in Ipodlist)
                            {
                                // Only devices whose port message has not yet been delivered get a
                                // listener. Once SendData succeeds, IsSend stays true.
                                if (item.Value.IsSend == false)
                                {
                                    CreateService serivce = new CreateService();
                                    if (serivce != null)
                                    {
                                        // The seed ORs the low 32 bits of the ticks with the high
                                        // 32 bits. For example, ticks 0x100000002 give 2 | 1 =
                                        // seed 3.
                                        long ticks = DateTime.Now.Ticks;
                                        // Seeded from the clock ticks. The loop retries random
                                        // ports in 200–59999 until one binds and has no upper
                                        // bound on attempts.
                                        Random random = new Random((int)(ticks & 0xffffffffL) | (int)(ticks >> 32));
                                        while (true)
                                        {
                                            port = 0;
                                            port = random.Next(200, 60000);
                                            if (serivce.CreateService(port))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Name, device and IsHost are set before Listen, because the
                                    // first-accept step in Listen(true, true) reads
                                    // device.DeviceInfo for its acknowledgement.
                                    serivce.Name = "CreateService";
                                    serivce.device = item.Value;
                                    // An existing entry for the udid is kept, so the new service
                                    // is then not tracked and is never closed on removal.
                                    if (!ServiceList.ContainsKey(item.Key))
                                    {
                                        ServiceList.Add(item.Key, serivce);
                                    }
                                    serivce.IsHost = true;
                                    // Listen(true, true) returns at once and accepts in the
                                    // background. The device service's first client gets a
                                    // CreateSerivce acknowledgement.
                                    serivce.Listen(true, true);
                                    Dictionary<Object, Object> dic = new Dictionary<object, object>();
                                    dic.Add("State", "ok");
                                    dic.Add("Command", "IpodAdd");
                                    // The port travels as a decimal string, and the client
                                    // connects to it on 127.0.0.1.
                                    dic.Add("CreateService", port.ToString());
                                    dic.Add("Udid", item.Key);
                                    LogMessager.WriteDebug("RendMessge() ========> IpodAdd  CreateService Udid:" + item.Key);
                                    // If this send fails, IsSend stays false, so the next replay
                                    // builds another listener for the same udid on a new port.
                                    if (SendData(dic))
                                    {
                                        item.Value.IsSend = true;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                LogMessager.WriteDebug("RendMessge() ========> end");
            }
            catch (SystemException xe)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));
                // SendErr goes through SendData, so the error text reaches the client only if the
                // link is still up.
                SendErr(xe.Message);
            }
        }

        /// <summary>
        /// 设备监听 过程中，加入设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnMonitorConnected(object sender, EventArgs e)
        {
            LogMessager.WriteDebug("OnMonitorConnected :设备介入完成");
            try
            {
                lock (DeivceBaselist)
                {
                    //接收设备识别码　
                    DeviceBaseInfo devicetail = (DeviceBaseInfo)sender; //设备基础数据
                    // The sender is cast directly, so anything that is not a DeviceBaseInfo throws
                    // before this null check. A udid that is already present makes Add throw.
                    if (devicetail != null )
                    {
                        // The entry is stored before sending, so if the client is absent or the
                        // send fails, RendMessge can send it on a later accept.
                        DeivceBaselist.Add(devicetail.Udid, devicetail);
                        Dictionary<Object, Object> dic = new Dictionary<object, object>();
                        dic.Add("Command", "IpodAdd");
                        dic.Add("State", "start"); //应答消息
                        dic.Add("Udid", devicetail.Udid);
                        dic.Add("Devicename", devicetail.Devicename.ToString());
                        dic.Add("Devicetype", devicetail.Devicetype.ToString());
                        dic.Add("Serialnumber", devicetail.Serialnumber.ToString());
                        dic.Add("Connecttype", devicetail.Connecttype.ToString());
                        // With no client IsSend stays false, and the basic-info section of
                        // RendMessge sends the message later.
                        if (_client != null)
                        if (SendData(dic))
                        {
                            devicetail.IsSend = true;
                        }
                    }
                }
            }
            catch (SystemException xe)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));
                SendErr(xe.Message);
            }
        }
        /// <summary>
        /// Linear scan of the basic info under its lock that maps a udid to its serial number. It
        /// returns an empty string when no entry matches.
        /// </summary>
        private String GetSerialnumber(String s)
        {
            lock (DeivceBaselist)
            foreach (var item in DeivceBaselist)
            {
                DeviceBaseInfo det = item.Value;
                if (det.Udid == s)
                {
                    return det.Serialnumber;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Reverse lookup from serial number to udid under the same lock. OnMonitorCloseConnected
        /// needs it because the removal event carries only the serial number.
        /// </summary>
        private String GetUdid(String s)
        {
            lock (DeivceBaselist)
            foreach (var item in DeivceBaselist)
            {
                DeviceBaseInfo det = item.Value;
                if (det.Serialnumber == s)
                {
                    return det.Udid;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 过程中，移除设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            try
            {

                // sender is the serial number, not the udid. GetUdid maps it back and returns an
                // empty string if basic info was never recorded.
                String serialNumber = sender as String;  //SERIVCE
                LogMessager.WriteDebug("OnMonitorCloseConnected 移除设备: " + serialNumber);
                // Looked up by serial number, the same key OnIpodFinished uses to fetch the
                // device.
                IPod theDevice = CIPodManager.getInstence().GetCIPodByKey(serialNumber);
                String udid = GetUdid(serialNumber);
                Dictionary<Object, Object> dic = new Dictionary<object, object>();
                dic.Add("Command", "IpodDelete");
                dic.Add("Udid", udid);
                // With no client or an offline link, SendData returns false and the udid is queued
                // for the removal section of RendMessge.
                if (SendData(dic) == false)
                {
                    // A repeated udid in this list just keeps its pending entry.
                    lock (DeleteDeivceList)
                    DeleteDeivceList[udid] = false;
                }
                // Eject and destroy run only for a device the manager still knows. Their errors
                // are logged at info level, and the dictionary cleanup below still runs.
                if (theDevice != null)
                {
                    try
                    {
                        theDevice.Eject();
                        CIPodManager.getInstence().DestoryCIPodByKey(serialNumber);
                    }
                    catch (Exception exp)
                    {
                        LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.INFO);
                    }
                }
                {
                    // Each dictionary is cleaned under its own lock, one at a time, so this
                    // handler never holds two of these locks at once.
                    lock (Ipodlist)
                    {
                        if (Ipodlist.ContainsKey(udid))
                        {
                            Ipodlist.Remove(udid);
                        }
                    }
                    lock (DeivceBaselist)
                    {
                        if (DeivceBaselist.ContainsKey(udid))
                        {
                            DeivceBaselist.Remove(udid);
                        }
                    }
                    lock (passLisst)
                    {
                        if (passLisst.ContainsKey(udid))
                        {
                            passLisst.Remove(udid);
                        }
                    }
                    lock (ServiceList)
                    {
                        if (ServiceList.ContainsKey(udid))
                        {
                            // Closes the device's own listener so its port is released.
                            ServiceList[udid].Close();
                            ServiceList.Remove(udid);
                        }
                    }
                }
            }
            catch (SystemException xe)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));

                SendErr(xe.Message);
            }
        }
        
        /// <summary>
        /// Appends three fixed subfolders to the roaming application-data folder. For example,
        /// dataPath "C:\Data" gives "C:\Data\Apple Computer\MobileSync\Backup".
        /// </summary>
        public static string GetBackupFolderPath()
        {
            String dataPath = "";
            try
            {
                dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + exp.Message);
                dataPath = "";
            }
            // Falls back to the Shell Folders registry value when the known-folder lookup fails or
            // returns empty.
            if (String.IsNullOrEmpty(dataPath))
            {
                try
                {
                    // Reads the current user's "AppData" value through the library's registry
                    // wrapper, and only if the key exists.
                    Register Tregister = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", RegDomain.CurrentUser);
                    if (Tregister.IsSubKeyExist())
                    {
                        dataPath = Tregister.ReadRegeditKey("AppData").ToString();
                    }
                }
                catch (Exception exp)
                {
                    LogMessager.WriteInfo("Register FolderPath Error," + exp.Message);
                    dataPath = "";
                }
            }

            if(!String.IsNullOrEmpty(dataPath))
            {
                
                   return   Path.Combine(Path.Combine(Path.Combine(dataPath, @"Apple Computer"),"MobileSync"),"Backup");
            }
            // Returns null when neither source yields a path.
            return null;
        }


        /// <summary>
        /// 设备加载完成后的处理
        /// </summary>
        /// <param name="serialnumber"></param>
        private void OnIpodFinished(String serialnumber)
        {
            LogMessager.WriteDebug("OnIpodFinished 设备加载完成： "+ serialnumber);
            try
            {
                // An empty serial number skips all work. No message is sent and nothing is stored.
                if (serialnumber != string.Empty)
                {
                    lock (Ipodlist)
                    {
                        // Keyed by serial number. A device that is not found makes theDevice null,
                        // and the next line then throws.
                        IPod theDevice = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
                        // The udid comes from the file-system provider's DeviceId, as in HastUDID,
                        // so the key matches the Udid checks made by device services.
                        String udid = ((IPhone)theDevice.FileSystem.GetProvider()).DeviceId;
                        // Add throws if the udid is already present. RendMessge creates the
                        // service later when no client is online now.
                        Ipodlist.Add(udid, theDevice);
                        // ContainsKey is already true after the Add above. The real condition is a
                        // connected client that is not marked offline; otherwise RendMessge
                        // creates the listener later.
                        if (Ipodlist.ContainsKey(udid) && _client != null && Isoffice == false)
                        {
                            // Locking on this instance keeps two load-finished events from
                            // creating listeners and writing ServiceList at the same time.
                            lock (this)
                            {
                            int port = 0;
                            CreateService serivce = new CreateService();
                            if (serivce != null)
                            {
                                long ticks = DateTime.Now.Ticks;
                                Random random = new Random((int)(ticks & 0xffffffffL) | (int)(ticks >> 32));
                                while (true)
                                {
                                    port = 0;
                                    port = random.Next(200, 60000);
                                    if (serivce.CreateService(port))
                                    {
                                        break;
                                    }
                                }
                            }
                            serivce.Name = "CreateService";
                            serivce.device = theDevice;
                            // Overwrites any previous service for the udid without closing it, so
                            // its port stays bound.
                            ServiceList[udid] = serivce;
                            serivce.IsHost = true;
                            serivce.Listen(true, true);   //启动服务
                            Dictionary<Object, Object> dic = new Dictionary<object, object>();
                            dic.Add("State", "ok");
                            dic.Add("Command", "IpodAdd");
                            dic.Add("CreateService", port.ToString());
                            dic.Add("Udid", udid);
                            if (SendData(dic))
                            {
                                // theDevice is the same object stored in Ipodlist, so setting
                                // IsSend here stops RendMessge from creating a second listener for
                                // it.
                                theDevice.IsSend = true;
                            }
                            LogMessager.WriteDebug("发送设备： " + udid);
                        }
                    }
                    }
                }
            }
            catch (SystemException xe)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", xe.StackTrace, xe.Message));

                // The error text goes to the client through SendData, which does nothing while the
                // link is offline.
                SendErr(xe.Message);
            }
        }
        /// <summary>
        /// 获取运行程序的名称
        /// </summary>
        /// <returns></returns>
        public  static String GetRunProgramName()
        {
            // Returns the lower-case module name without ".exe". Otherwise it uses the text before
            // the first dot of the AppDomain name, then the assembly module name, and finally an
            // empty string.
            string RunPName = "";
            try
            {
                System.Diagnostics.Process CurProgress = System.Diagnostics.Process.GetCurrentProcess();

                if (CurProgress != null)
                {
                    // Any exception in this block leaves RunPName empty, and the AppDomain name is
                    // tried next.
                    string runModuleName = CurProgress.MainModule.ModuleName;
                    if (!string.IsNullOrEmpty(runModuleName))
                    {
                        // Lower-casing comes before the replace, so "Service.EXE" becomes
                        // "service.exe" and then "service".
                        RunPName = (runModuleName.ToLower()).Replace(".exe", "");
                    }
                }
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("GetCurrentProcess ModuleName Exception:" + exp.Message);
                RunPName = "";
            }
            if (String.IsNullOrEmpty(RunPName))
            {
                try
                {
                    if (System.AppDomain.CurrentDomain != null && !String.IsNullOrEmpty(System.AppDomain.CurrentDomain.FriendlyName))
                    {
                        // Split always returns at least one element, so the else branch below
                        // never runs.
                        String[] arrTmp = System.AppDomain.CurrentDomain.FriendlyName.Split('.');

                        if (arrTmp != null && arrTmp.Length > 0)
                        {
                            // Case is kept here, unlike the module branch. A FriendlyName of
                            // "MacIosService.exe" gives "MacIosService".
                            RunPName = arrTmp[0];
                        }
                        else
                        {
                            RunPName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

                            if (!String.IsNullOrEmpty(RunPName))
                            {
                                RunPName = RunPName.Replace(".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        // Removes every dot and then every "exe". For example, "Svc.exe" becomes
                        // "Svcexe" and then "Svc".
                        RunPName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

                        if (!String.IsNullOrEmpty(RunPName))
                        {
                            RunPName = RunPName.Replace(".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception exp)
                {
                    LogMessager.WriteInfo("GetExecutingAssembly ManifestModule Name Exception:" + exp.Message);
                    RunPName = "";
                }
            }
            // An empty string is returned only when every source failed or yielded nothing.
            return RunPName;
        }
    }
}
