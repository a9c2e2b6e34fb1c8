using System;
using System.Collections.Generic;
using System.Text;
using BriviTec.Plist;
using BriviTec.SysLog;

namespace IPhoneConnector
{
    /// <summary>
    /// Asks the phone's file relay service for named sources and writes the returned archive to a
    /// local file.
    /// </summary>
    public class FileRelayService
    {
        private bool _fileRelayStatus;
        private IntPtr _service = IntPtr.Zero;
        private bool _used;
        protected int socket_fd;

        /// <summary>
        /// Opens the service during a short connect and session; the connection keeps working after
        /// the session is stopped and the device is disconnected.
        /// </summary>
        public FileRelayService(IPhone iphone)
        {
            IntPtr intptr = iphone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(intptr) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(intptr) == 0)
                {
                    if (AppleMobileDeviceAPI.AMDeviceStartService(intptr, "com.apple.mobile.file_relay", ref this._service, IntPtr.Zero) == 0)
                    {
                        this.socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(this._service, (IntPtr)0, (IntPtr)0);
                        // A zero connection means the service could not be reached, so
                        // FileRelayStatus stays false.
                        if (this.socket_fd != 0)
                        {
                            this.FileRelayStatus = true;
                        }
                        else
                        {
                            this.FileRelayStatus = false;
                        }
                    }
                    AppleMobileDeviceAPI.AMDeviceStopSession(intptr);
                    // Used is reset only when the session started; otherwise it keeps its default
                    // of false.
                    this.Used = false;
                }
                else
                {
                    this.FileRelayStatus = false;
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(intptr);
            }
            else
            {
                this.FileRelayStatus = false;
            }
        }


        /// <summary>
        /// Only one request per instance: after the first call Used stays true and later calls
        /// return false.
        /// </summary>
        public bool GetFiles(List<object> set, string filePath)
        {
            if (this.Used)
            {
                return false;
            }
            this.Used = true;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // The request is a plist dictionary whose "Sources" key holds the list of source
            // names.
            dict.Add("Sources", set);
            string message = PListReadWrite.writeXml(dict);
            if (this.SendXMLReques(message))
            {
                byte[] res = this.ReadXMLReply();
                if (res != null)
                {
                    object plist = null;
                    try
                    {
                        plist = PListReadWrite.readPlist(res);
                    }
                    catch
                    {
                        plist = null;
                    }
                    // The first reply is a status plist; any reply containing "Error" ends the
                    // request before a file is written.
                    if (plist != null && (plist is Dictionary<string, object>))
                    {
                        if ((plist as Dictionary<string, object>).ContainsKey("Error"))
                        {
                            return false;
                        }
                        // An existing file is deleted first so no old bytes remain after the new
                        // data.
                        if (System.IO.File.Exists(filePath))
                        {
                            System.IO.File.Delete(filePath);
                        }
                        using (System.IO.Stream stream = System.IO.File.OpenWrite(filePath))
                        {
                            try
                            {
                                byte[] t = new byte[124288];
                                int k;
                                // After the status reply, raw data follows until the device closes
                                // the stream, which shows up as a zero or negative receive.
                                while (true)
                                {
                                    k = AppleMobileDeviceAPI.AMDServiceConnectionReceive(this.socket_fd, t, 124288);
                                    if (k <= 0)
                                    {
                                        break;
                                    }
                                    stream.Write(t, 0, k);
                                }
                            }
                            catch (Exception err)
                            {
                                Console.WriteLine("FileRelay Get Files Error. Exception:" + err.Message);
                                LogMessager.WriteInfo("FileRelay Get Files Error. Exception:" + err.Message);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // When no status reply arrives, the method still returns true and no file is
                    // written.
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Shortcut for requesting one source by name.
        /// </summary>
        public bool GetFiles(string name, string filePath)
        {
            List<object> pathlist = new List<object>();
            pathlist.Add(name);
            return this.GetFiles(pathlist, filePath);
        }

        private object readReply = new object();
        /// <summary>
        /// Reads one message with a 4-byte big-endian length prefix; returns null when the prefix
        /// is missing or the length is not positive.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            byte[] data = null;
            lock (readReply)
            {
                byte[] tDatalen = new byte[4];
                int r = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, tDatalen, 4);
                if (r != 4) return data;

                var tDatalen2 = ReByte(tDatalen);

                int len = BitConverter.ToInt32(tDatalen2, 0);
                int nRecv = 0;
                if (len <= 0) return data;
                List<byte> rByte = new List<byte>();
                try
                {
                    byte[] buf = new byte[Math.Min(len, 124288)];
                    int i;
                    while (len > 0)
                    {
                        nRecv = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buf, Math.Min(len, buf.Length));
                        if (nRecv <= 0) break;
                        for (i = 0; i < nRecv; i++)
                        { rByte.Add(buf[i]); }
                        len -= nRecv;
                    }
                }
                catch
                {
                    return null;
                }

                return rByte.ToArray();
            }
        }

        private byte[] ReByte(byte[] SourceByte)
        {
            var resultByte = new byte[SourceByte.Length];
            if (SourceByte != null && SourceByte.Length != 0)
            {
                int length = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    resultByte[i] = SourceByte[length];
                    length--;
                }
            }

            return resultByte;
        }

        private object sendReques = new object();
        /// <summary>
        /// Frames the message as a big-endian length followed by its UTF-8 bytes.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            lock (sendReques)
            {
                byte[] bXml = Encoding.UTF8.GetBytes(message);
                int len = bXml.Length;
                byte[] tDatalen = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(len), 0, 4);
                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, tDatalen, 4) != 4)
                {
                    return false;
                }

                return AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, bXml, bXml.Length) == len;
            }
        }

        /// <summary>
        /// Returns false without doing anything when the service was never opened.
        /// </summary>
        public bool StopFileRelayService()
        {
            if (!this.FileRelayStatus)
            {
                return false;
            }
            return (AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(this.socket_fd)) == 0);
        }

        public bool FileRelayStatus
        {
            get
            {
                return _fileRelayStatus;
            }
            set
            {
                _fileRelayStatus = value;
            }
        }

        public bool Used
        {
            get
            {
                return _used;
            }
            set
            {
                _used = value;
            }
        }
    }



}
