using System;
using System.Collections.Generic;
using BriviTec.SysLog;
using IPhoneConnector;

namespace LormeMex.CPod
{
    /// <summary>
    /// 加载方式
    /// </summary>
    public enum IPodLoadAction
    {
        Default
    }

    /// <summary>
    /// 设备监听：设备接入时建立 IPod 并登记，拔出时通知
    /// </summary>
    public class CIPodConnect
    {
        public delegate void DeviceConnectedHandler(object sender, EventArgs e);

        public delegate void DeviceDisconnectedHandlder(object sender, EventArgs e);

        public delegate void IPodCreatedFinishedEventHander(string serialnumber);

        public event DeviceConnectedHandler OnIPodConnected;

        public event DeviceDisconnectedHandlder OnIPodDisconnected;

        public event IPodCreatedFinishedEventHander OnIPodCreatedFinished;

        private static readonly CIPodConnect _instance = new CIPodConnect();
        private CIPodConnect()
        {
        }

        public static CIPodConnect GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// 读取当前 iTunes 版本的同步签名（Cig）偏移量，同步时使用；取不到时为 0
        /// </summary>
        public void VerifyCigSupport()
        {
            BriviTec.RegisterInfo.SoftwareInfo.iTunesCigOffset = LormeMex.Util.GlobalTools.GetCigOffset();
            LogMessager.WriteInfo("Cig offset: " + BriviTec.RegisterInfo.SoftwareInfo.iTunesCigOffset);
        }

        /// <summary>
        /// 注册设备接入、拔出通知
        /// </summary>
        public void ListenForDeviceChanges(IntPtr windowHandle)
        {
            IPhoneConnectionListener.Connected -= OnPhoneConnected;
            IPhoneConnectionListener.Disconnected -= OnPhoneDisconnected;
            IPhoneConnectionListener.Connected += OnPhoneConnected;
            IPhoneConnectionListener.Disconnected += OnPhoneDisconnected;
        }

        /// <summary>
        /// 开始监听设备
        /// </summary>
        public void StartListen()
        {
            IPhoneConnectionListener.Load();
            IPhoneConnectionListener.ListenForEvents(FileSystemAccess.Standard);
        }

        /// <summary>
        /// 加载已接入而未加载的设备
        /// </summary>
        public void ConnectedAllIPod(IPodLoadAction action)
        {
            if (IPhoneConnectionListener.Connections == null)
            {
                return;
            }
            foreach (IPhone phone in new List<IPhone>(IPhoneConnectionListener.Connections))
            {
                if (phone.IsConnected && CIPodManager.getInstence().GetCIPodByKey(phone.SerialNumber) == null)
                {
                    LoadIPod(phone);
                }
            }
        }

        private void OnPhoneConnected(object sender, EventArgs e)
        {
            IPhone phone = sender as IPhone;
            if (phone != null && phone.IsConnected)
            {
                LoadIPod(phone);
            }
        }

        private void LoadIPod(IPhone phone)
        {
            try
            {
                lock (this)
                {
                    if (CIPodManager.getInstence().GetCIPodByKey(phone.SerialNumber) != null)
                    {
                        return;
                    }
                    IPod ipod = new IPod(phone);
                    DeviceBaseInfo baseInfo = new DeviceBaseInfo();
                    baseInfo.Udid = phone.DeviceId;
                    baseInfo.Devicename = ipod.DeviceInfo.DeviceName;
                    baseInfo.Devicetype = ipod.DeviceInfo.DeviceType;
                    baseInfo.Serialnumber = phone.SerialNumber;
                    baseInfo.Connecttype = phone.ConnectType;
                    CIPodManager.getInstence().AddCIPod(phone.SerialNumber, ipod);
                    if (OnIPodConnected != null)
                    {
                        OnIPodConnected(baseInfo, EventArgs.Empty);
                    }
                }
                if (OnIPodCreatedFinished != null)
                {
                    OnIPodCreatedFinished(phone.SerialNumber);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        private void OnPhoneDisconnected(object sender, EventArgs e)
        {
            IPhone phone = sender as IPhone;
            if (phone != null && OnIPodDisconnected != null)
            {
                OnIPodDisconnected(phone.SerialNumber, EventArgs.Empty);
            }
        }
    }
}
