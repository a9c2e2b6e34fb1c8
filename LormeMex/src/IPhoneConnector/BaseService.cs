using System;
using System.Collections.Generic;
using System.Text;
using BriviTec.Plist;

namespace IPhoneConnector
{
    /// <summary>
    /// Subclasses must set socket_fd to an open service connection before sending or reading
    /// messages.
    /// </summary>
    public class BaseService
    {
        protected int socket_fd;

        /// <summary>
        /// Separate locks let one thread send while another reads, but each direction handles only
        /// one message at a time.
        /// </summary>
        private object readReply = new object();
        private object sendReques = new object();

        //读取服务应答
        protected byte[] ReadXMLReply()
        {
            byte[] data = null;
            lock (readReply)
            {
                byte[] tDatalen = new byte[4];
                int r = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, tDatalen, 4);
                if (r != 4) return data;

                // The length prefix arrives big-endian; reversing it lets BitConverter read it on
                // a little-endian host.
                var tDatalen2 = ReByte(tDatalen);

                int len = BitConverter.ToInt32(tDatalen2, 0);
                int nRecv = 0;
                // A zero or negative length is treated as no reply and returns null.
                if (len <= 0) return data;
                List<byte> rByte = new List<byte>();
                try
                {
                    // The buffer is capped at 124288 bytes, so a large reply is read in several
                    // chunks.
                    byte[] buf = new byte[Math.Min(len, 124288)];
                    int i;
                    while (len > 0)
                    {
                        nRecv = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buf, Math.Min(len, buf.Length));
                        // A short read ends the loop early, so the returned array may be shorter
                        // than the announced length.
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

        /// <summary>
        /// Returns a copy with the byte order reversed, for example {0,0,1,0} becomes {0,1,0,0}.
        /// </summary>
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

        //发送请求
        protected bool SendXMLReques(string message)
        {
            lock (sendReques)
            {
                byte[] bXml = Encoding.UTF8.GetBytes(message);
                int len = bXml.Length;
                // Sends a 4-byte big-endian length, so a 300-byte message is prefixed with 00 00
                // 01 2C.
                byte[] tDatalen = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(len), 0, 4);
                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, tDatalen, 4) != 4)
                {
                    return false;
                }

                // True only if the whole body went out in one send call.
                return AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, bXml, bXml.Length) == len;
            }
        }


    }

}
