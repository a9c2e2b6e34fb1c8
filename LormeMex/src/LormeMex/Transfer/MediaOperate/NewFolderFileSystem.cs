/*
 * Creates one directory on a device's normal or jailbroken file system. The constructor looks up
 * the device and picks the file system. InitProcedure reports progress, or reports a detection
 * failure when no device was found. DoProcedure creates the directory at path and raises exactly
 * one of three keyed events: already exists, unknown failure, or success, each with name as the
 * argument.
 */
using System;
using LormeMex.CPod;
using LormeMex.IPodDevice.FileSystems;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    public class NewFolderFileSystem : AbstractProcedure
    {
        private DeviceFileSystem FileSystem;
        /// <summary>
        /// name is used only as the message argument; the directory created comes from path.
        /// </summary>
        private string name = "";
        private string path = "";

        public NewFolderFileSystem(string serialnumber, string path,string name,bool isJailbreaked)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            this.path = path;
            this.name = name;
            if (pod != null)
            {
                if (isJailbreaked)
                    FileSystem = pod.JailbreakFileSystem;
                else
                    FileSystem = pod.FileSystem;
            }
        }

        protected override void DoProcedure()
        {
            // An existing path is reported as an error rather than treated as success.
            if (!FileSystem.DirectoryExists(path))
            {
                try
                {
                    FileSystem.CreateDirectory(path);
                }
                catch (Exception)
                {
                    // Any exception from CreateDirectory leads to the same unknown-failure error,
                    // and the exception itself is not logged.
                    LogMessager.WriteInfo("Creating new folder failed. unknown reason.");
                    base.OnProcedureErrorEvent("MSG_NewFolder_Failed_UnKnown", name);
                    return;
                }
            }
            else
            {
                base.OnProcedureErrorEvent("MSG_NewFolder_Failed_Exist", name);
                return;
            }

            // The success key is raised only when neither error above occurred, so listeners receive
            // either an error or a completion.
            base.OnProcedureCompeleteEvent("MSG_NewFolder_Success", name);
        }

        protected override bool InitProcedure()
        {
            // Only the device is checked, not the chosen file system.
            if (pod != null)
            {
                base.OnProcedureMessageEvent("MSG_NewFolder_Progress_Message");
                return true;
            }
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                LogMessager.WriteInfo("Creating new folder init failed.");
                return false;
            }
        }
    }
}
