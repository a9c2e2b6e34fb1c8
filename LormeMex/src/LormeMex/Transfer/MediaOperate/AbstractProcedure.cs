using System;
using System.Collections.Generic;
using System.Threading;
using LormeMex.Parsers.iTunesDB;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    /// <summary>
    /// 设备上的一项操作（播放列表、删除媒体、文件夹...）：StartProcedure 在工作线程上先 InitProcedure，
    /// 成功后 DoProcedure；进度、错误与完成通过事件通知
    /// </summary>
    public abstract class AbstractProcedure
    {
        public delegate void ProductLimitShowHandle(IPod pod, string shareDialogName);

        public delegate void ProcedureMessageHandler(string messID, params object[] parms);

        public delegate void ProcedureErrorHandler(string messID, params object[] parms);

        public delegate void ProcedureCompeleteHandler(string messID, params object[] parms);

        public delegate void RemoveCollectionHandler(long dbId);

        public event ProductLimitShowHandle ProductLimitShowEvent;

        public event ProcedureMessageHandler ProcedureMessageEvent;

        public event ProcedureErrorHandler ProcedureErrorEvent;

        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;

        /// <summary>
        /// 一个媒体已从设备的列表中移除（参数为其 DBId）
        /// </summary>
        public event RemoveCollectionHandler RemoveCollectionEvent;

        protected IPod pod;

        /// <summary>
        /// 为 true 时操作停止
        /// </summary>
        protected bool threadBreak = false;

        protected int currCount = 0;

        protected int totalCount = 0;

        /// <summary>
        /// 要删除的媒体
        /// </summary>
        protected List<Track> DelTracks = new List<Track>();

        /// <summary>
        /// 内容有变化、需重新绑定显示的媒体类型
        /// </summary>
        protected HashSet<MediaType> rebindSet = new HashSet<MediaType>();

        /// <summary>
        /// 检查操作的条件；返回 false 时不执行 DoProcedure
        /// </summary>
        protected abstract bool InitProcedure();

        protected abstract void DoProcedure();

        /// <summary>
        /// 在工作线程上执行操作。检查未通过而操作已停止（threadBreak）时、或操作出现异常时，发出错误事件
        /// </summary>
        public void StartProcedure()
        {
            Thread thread = new Thread(RunProcedure);
            thread.IsBackground = true;
            thread.Start();
        }

        private void RunProcedure()
        {
            try
            {
                if (InitProcedure())
                {
                    DoProcedure();
                }
                else if (threadBreak)
                {
                    OnProcedureErrorEvent("MSG_COM_Operation_Stopped");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(String.Format("Procedure error. ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                OnProcedureErrorEvent("MSG_SystemError_Unknown_Error");
            }
        }

        protected void OnProcedureMessageEvent(string messID, params object[] parms)
        {
            if (ProcedureMessageEvent != null)
            {
                ProcedureMessageEvent(messID, parms);
            }
        }

        protected void OnProcedureErrorEvent(string messID, params object[] parms)
        {
            if (ProcedureErrorEvent != null)
            {
                ProcedureErrorEvent(messID, parms);
            }
        }

        protected void OnProcedureCompeleteEvent(string messID, params object[] parms)
        {
            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent(messID, parms);
            }
        }

        protected void OnRemoveCollectionEvent(long dbId)
        {
            if (RemoveCollectionEvent != null)
            {
                RemoveCollectionEvent(dbId);
            }
        }
    }
}
