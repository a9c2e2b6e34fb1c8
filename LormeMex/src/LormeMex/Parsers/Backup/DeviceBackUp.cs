using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BriviTec.Plist;
using BriviTec.SysLog;
using IPhoneConnector;

namespace LormeMex.Parsers.Backup
{
    /// <summary>
    /// 通过设备的备份服务 com.apple.mobilebackup2（DeviceLink 消息）把设备备份为 iTunes 备份，
    /// 存到本机 iTunes 备份目录（AppData\Apple Computer\MobileSync\Backup）下以设备标识命名的文件夹。
    /// 设备以 DLMessageUploadFiles 上传文件：其后的数据流中每个文件为 4 字节大端长度前缀的
    /// 备份内相对路径与设备上的路径，再是若干块（长度 + 代码 + 数据，代码 0x0C 为文件数据，
    /// 0x00 为文件结束，其它为设备端错误），长度 0 表示这一批结束
    /// </summary>
    public class DeviceBackUp
    {
        public delegate void ProgressErrorHandler(string messID, params object[] parms);
        public delegate void ProgressValueHandler(int progressValue);
        public delegate void ProgressCompleteHandler();

        public event ProgressErrorHandler ProgressErrorEvent = null;
        public event ProgressValueHandler ProgressValueEvent = null;
        public event ProgressCompleteHandler ProgressCompleteEvent = null;

        private const string SERVICE_NAME = "com.apple.mobilebackup2";
        private const string EMPTY_PARAMETER = "___EmptyParameterString___";
        private const byte CODE_SUCCESS = 0x00;
        private const byte CODE_FILE_DATA = 0x0C;

        /// <summary>
        /// 各操作在备份服务上的请求名
        /// </summary>
        private static readonly Dictionary<PipeType, string> RequestNames = new Dictionary<PipeType, string>() { { PipeType.BackUp, "Backup" } };

        private readonly string _serialNumber;
        private readonly PipeType _pipeType;
        private long _connection = 0;

        public DeviceBackUp(string serialNumber, PipeType pipeType)
        {
            _serialNumber = serialNumber;
            _pipeType = pipeType;
        }

        /// <summary>
        /// 备份设备；完成时触发 ProgressCompleteEvent，失败时触发 ProgressErrorEvent
        /// </summary>
        public void PrepareBackUp()
        {
            IPhone phone = IPhoneConnectionListener.Connections == null ? null : IPhoneConnectionListener.Connections.Find(p => p.DeviceId == _serialNumber);
            if (phone == null)
            {
                LogMessager.WriteInfo("BackUp device not connected:" + _serialNumber);
                OnProgressError("BackUp_DeviceNotFound", _serialNumber);
                return;
            }
            IntPtr device = phone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(device) != 0)
            {
                OnProgressError("BackUp_ConnectFailed", _serialNumber);
                return;
            }
            try
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(device) != 0)
                {
                    OnProgressError("BackUp_ConnectFailed", _serialNumber);
                    return;
                }
                int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(device, SERVICE_NAME, 0, ref _connection);
                AppleMobileDeviceAPI.AMDeviceStopSession(device);
                if (ret != 0)
                {
                    LogMessager.WriteInfo("Start service failed: " + SERVICE_NAME);
                    OnProgressError("BackUp_ConnectFailed", _serialNumber);
                    return;
                }
                try
                {
                    RunBackUp();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("BackUp error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                    OnProgressError("BackUp_Failed", ex.Message);
                }
                finally
                {
                    AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_connection));
                    AppleMobileDeviceAPI.CFRelease(_connection);
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(device);
            }
        }

        /// <summary>
        /// 本机 iTunes 备份目录
        /// </summary>
        private static string GetBackupFolderPath()
        {
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(Path.Combine(Path.Combine(dataPath, "Apple Computer"), "MobileSync"), "Backup");
        }

        private void RunBackUp()
        {
            List<object> message = ReceiveMessage();
            if (message.Count < 2 || !"DLMessageVersionExchange".Equals(message[0]))
            {
                throw new IOException("no DeviceLink version exchange");
            }
            SendMessage(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", message[1] });
            message = ReceiveMessage();
            if (!"DLMessageDeviceReady".Equals(message[0]))
            {
                throw new IOException("device not ready");
            }
            Dictionary<string, object> hello = new Dictionary<string, object>();
            hello.Add("MessageName", "Hello");
            hello.Add("SupportedProtocolVersions", new List<object> { 2.0, 2.1 });
            SendMessage(new List<object> { "DLMessageProcessMessage", hello });
            Dictionary<string, object> result = ReceiveMessage()[1] as Dictionary<string, object>;
            if (result == null || Convert.ToInt64(result["ErrorCode"]) != 0)
            {
                throw new IOException("backup protocol version not accepted");
            }

            string backupRoot = GetBackupFolderPath();
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("MessageName", RequestNames[_pipeType]);
            request.Add("TargetIdentifier", _serialNumber);
            SendMessage(new List<object> { "DLMessageProcessMessage", request });
            while (true)
            {
                message = ReceiveMessage();
                if ("DLMessageUploadFiles".Equals(message[0]))
                {
                    // 第三项为整个备份已完成的百分比
                    if (message.Count > 2)
                    {
                        OnProgressValue((int)Convert.ToDouble(message[2]));
                    }
                    ReceiveFiles(backupRoot);
                    SendMessage(new List<object> { "DLMessageStatusResponse", 0, EMPTY_PARAMETER, new Dictionary<string, object>() });
                }
                else if ("DLMessageProcessMessage".Equals(message[0]))
                {
                    result = message[1] as Dictionary<string, object>;
                    SendMessage(new List<object> { "DLMessageDisconnect", EMPTY_PARAMETER });
                    long errorCode = Convert.ToInt64(result["ErrorCode"]);
                    if (errorCode == 0)
                    {
                        OnProgressValue(100);
                        if (ProgressCompleteEvent != null)
                        {
                            ProgressCompleteEvent();
                        }
                    }
                    else
                    {
                        string description = result.ContainsKey("ErrorDescription") ? result["ErrorDescription"].ToString() : "";
                        LogMessager.WriteInfo(string.Format("BackUp failed on device. ErrorCode:{0},{1}", errorCode, description));
                        OnProgressError("BackUp_Failed", errorCode, description);
                    }
                    return;
                }
                else
                {
                    throw new IOException("unexpected backup message:" + message[0]);
                }
            }
        }

        /// <summary>
        /// 读取设备上传的一批文件，写到备份目录 backupRoot 下
        /// </summary>
        private void ReceiveFiles(string backupRoot)
        {
            string root = Path.GetFullPath(backupRoot) + Path.DirectorySeparatorChar;
            while (true)
            {
                int length = ReadLength();
                if (length == 0)
                {
                    return;
                }
                string name = Encoding.UTF8.GetString(ReadBytes(length));
                string devicePath = Encoding.UTF8.GetString(ReadBytes(ReadLength()));
                string target = Path.GetFullPath(Path.Combine(root, name));
                if (!target.StartsWith(root))
                {
                    throw new IOException("file outside the backup folder:" + name);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream fs = File.Create(target))
                {
                    while (true)
                    {
                        byte[] block = ReadBytes(ReadLength());
                        if (block[0] == CODE_FILE_DATA)
                        {
                            fs.Write(block, 1, block.Length - 1);
                        }
                        else if (block[0] == CODE_SUCCESS)
                        {
                            break;
                        }
                        else
                        {
                            throw new IOException(devicePath + ":" + Encoding.UTF8.GetString(block, 1, block.Length - 1));
                        }
                    }
                }
            }
        }

        private List<object> ReceiveMessage()
        {
            List<object> message = PListReadWrite.readPlist(ReadBytes(ReadLength())) as List<object>;
            if (message == null || message.Count == 0)
            {
                throw new IOException("not a DeviceLink message");
            }
            return message;
        }

        private void SendMessage(List<object> message)
        {
            byte[] body = Encoding.UTF8.GetBytes(PListReadWrite.writeXml(message));
            byte[] length = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(body.Length), 0, 4);
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(_connection, length, 4) != 4
                || AppleMobileDeviceAPI.AMDServiceConnectionSend(_connection, body, body.Length) != body.Length)
            {
                throw new IOException("send to backup service failed");
            }
        }

        private int ReadLength()
        {
            return BigEndianBitConverter.ToInt32(ReadBytes(4), 0);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                byte[] buffer = new byte[count - done];
                int received = AppleMobileDeviceAPI.AMDServiceConnectionReceive(_connection, buffer, buffer.Length);
                if (received <= 0)
                {
                    throw new IOException("backup service connection closed");
                }
                Array.Copy(buffer, 0, data, done, received);
                done += received;
            }
            return data;
        }

        private void OnProgressValue(int progressValue)
        {
            if (ProgressValueEvent != null)
            {
                ProgressValueEvent(progressValue);
            }
        }

        private void OnProgressError(string messID, params object[] parms)
        {
            if (ProgressErrorEvent != null)
            {
                ProgressErrorEvent(messID, parms);
            }
        }
    }
}
