using System;
using System.IO;

namespace IPhoneConnector
{
    /// <summary>
    /// 设备上的一个文件（AFC 文件流）
    /// </summary>
    public class IPhoneFile : Stream
    {
        private readonly IntPtr _afc;
        private readonly OpenMode _mode;
        private long _fileRef;

        /// <summary>
        /// 打开结果，0 为成功
        /// </summary>
        public int _openState;

        public IPhoneFile(IPhone iphone, string path, OpenMode mode)
        {
            _afc = iphone.AFCHandle;
            _mode = mode;
            _openState = AppleMobileDeviceAPI.AFCFileRefOpen(_afc, path, (int)mode, ref _fileRef);
            if (_openState != 0)
            {
                throw new IOException("AFCFileRefOpen " + path + " failed: " + _openState);
            }
        }

        public override bool CanRead
        {
            get { return _mode != OpenMode.WriteNew; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return _mode != OpenMode.Read; }
        }

        public override long Length
        {
            get
            {
                long current = Position;
                AppleMobileDeviceAPI.AFCFileRefSeek(_afc, _fileRef, 0, (int)SeekOrigin.End);
                long length = Position;
                Position = current;
                return length;
            }
        }

        public override long Position
        {
            get
            {
                long offset = 0;
                AppleMobileDeviceAPI.AFCFileRefTell(_afc, _fileRef, ref offset);
                return offset;
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] data = offset == 0 ? buffer : new byte[count];
            uint length = (uint)count;
            int ret = AppleMobileDeviceAPI.AFCFileRefRead(_afc, _fileRef, data, ref length);
            if (ret != 0)
            {
                throw new IOException("AFCFileRefRead failed: " + ret);
            }
            if (offset != 0)
            {
                Array.Copy(data, 0, buffer, offset, (int)length);
            }
            return (int)length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
            }
            int ret = AppleMobileDeviceAPI.AFCFileRefWrite(_afc, _fileRef, data, (uint)count);
            if (ret != 0)
            {
                throw new IOException("AFCFileRefWrite failed: " + ret);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            AppleMobileDeviceAPI.AFCFileRefSeek(_afc, _fileRef, offset, (int)origin);
            return Position;
        }

        public override void SetLength(long value)
        {
            AppleMobileDeviceAPI.AFCFileRefSetFileSize(_afc, _fileRef, value);
        }

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_fileRef != 0)
            {
                AppleMobileDeviceAPI.AFCFileRefClose(_afc, _fileRef);
                _fileRef = 0;
            }
            base.Dispose(disposing);
        }
    }
}
