namespace LormeMex.Transfer.MediaTrans
{
    /// <summary>
    /// 向设备传输（同步）的基类：传输的进度、文件名、错误与完成都通过事件通知
    /// </summary>
    public abstract class AbstractProgress
    {
        /// <summary>
        /// 取得同步签名库（Cig）失败的原因
        /// </summary>
        public enum SyncCigError
        {
            SyncCigError_Download_Exception = -1,
            SyncCigError_Download_Failed = -2
        }

        public delegate void SyncCigErrorMsgHandler(int errorCode);

        public delegate void TransferFileCountHandler(double transCount);

        public delegate void CurrentTransferTypeHandler(string typeName);

        public delegate void StartProgressHandler();

        public delegate void FileProgressMessageHandler(string messID, params object[] parms);

        public delegate void FileErrorMessageHandler(string messID, params object[] parms);

        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);

        public delegate void ProgressFileNameHandler(string fileName);

        public delegate void TrackCreateCompletedHandler(object track);

        public delegate void FileProgressCompleteHandle(string messID, params object[] parms);

        /// <summary>
        /// 设备需要先输入密码（解锁）才能同步
        /// </summary>
        public delegate void InputPassCodeMessageHandler(IPod ipod);

        public event SyncCigErrorMsgHandler SyncCigErrorMsgEvent;

        /// <summary>
        /// 要传输的文件数
        /// </summary>
        public event TransferFileCountHandler TransferFileCountEvent;

        public event CurrentTransferTypeHandler CurrentTransferTypeEvent;

        /// <summary>
        /// 开始传输文件
        /// </summary>
        public event StartProgressHandler StartProgressEvent;

        public event FileProgressMessageHandler FileProgressMessageEvent;

        public event FileErrorMessageHandler FileErrorMessageEvent;

        /// <summary>
        /// 一个文件传输完成
        /// </summary>
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;

        public event ProgressFileNameHandler ProgressFileNameEvent;

        /// <summary>
        /// 一个新的媒体已建立在设备上
        /// </summary>
        public event TrackCreateCompletedHandler TrackCreateCompletedEvent;

        /// <summary>
        /// 全部传输完成
        /// </summary>
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        /// <summary>
        /// 开始传输
        /// </summary>
        public abstract void startProgress();

        protected void OnSyncCigErrorMsgEvent(SyncCigError error)
        {
            if (SyncCigErrorMsgEvent != null)
            {
                SyncCigErrorMsgEvent((int)error);
            }
        }

        protected void OnTransferFileCountEvent(double transCount)
        {
            if (TransferFileCountEvent != null)
            {
                TransferFileCountEvent(transCount);
            }
        }

        protected void OnCurrentTransferTypeEvent(string typeName)
        {
            if (CurrentTransferTypeEvent != null)
            {
                CurrentTransferTypeEvent(typeName);
            }
        }

        protected void OnStartProgressEvent()
        {
            if (StartProgressEvent != null)
            {
                StartProgressEvent();
            }
        }

        protected void OnFileProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileProgressMessageEvent != null)
            {
                FileProgressMessageEvent(messID, parms);
            }
        }

        protected void OnFileErrorMessageEvent(string messID, params object[] parms)
        {
            if (FileErrorMessageEvent != null)
            {
                FileErrorMessageEvent(messID, parms);
            }
        }

        protected void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileTotalProgressMessageEvent != null)
            {
                FileTotalProgressMessageEvent(messID, parms);
            }
        }

        protected void OnProgressFileNameEvent(string fileName)
        {
            if (ProgressFileNameEvent != null)
            {
                ProgressFileNameEvent(fileName);
            }
        }

        protected void OnTrackCreateCompletedEvent(object track)
        {
            if (TrackCreateCompletedEvent != null)
            {
                TrackCreateCompletedEvent(track);
            }
        }

        protected void OnFileProgressCompleteEvent(string messID, params object[] parms)
        {
            if (FileProgressCompleteEvent != null)
            {
                FileProgressCompleteEvent(messID, parms);
            }
        }
    }
}
