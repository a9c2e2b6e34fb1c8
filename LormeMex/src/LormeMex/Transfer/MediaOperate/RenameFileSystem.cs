/*
 * Renames an item on a device's file system, and the constructor chooses between the jailbroken
 * and the regular file system. InitProcedure fails with MSG_COM_Detect_Data when the device key
 * finds nothing. DoProcedure checks the source and target through the connector, renames, and
 * reports the outcome with newname as the message argument.
 */
using System;
using LormeMex.CPod;
using LormeMex.IPodDevice;
using LormeMex.IPodDevice.FileSystems;
using BriviTec.SysLog;

namespace LormeMex.Transfer.MediaOperate
{
    /// <summary>
    /// 更名操作
    /// </summary>
    public class RenameFileSystem : AbstractProcedure
    {

        #region [Fields]
        private DeviceFileSystem FileSystem;

        private IPhoneConnector.IPhone iphone;

        /// <summary>
        /// newname is used only as the message argument, while the rename itself uses olderpath and
        /// newpath.
        /// </summary>
        private string newname = "";

        private string newpath = "";

        private string olderpath = "";

        #endregion [Fields]



        #region [Constructors]
        public RenameFileSystem(string serialnumber, string olderpath, string newpath, string newname, bool isJailbreaked)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            this.olderpath = olderpath;
            this.newpath = newpath;
            this.newname = newname;
            // When no device matches serialnumber, FileSystem and iphone both stay null.
            if (pod != null)
            {
                if (isJailbreaked)
                {
                    FileSystem = pod.JailbreakFileSystem;
                }
                else
                {
                    FileSystem = pod.FileSystem;
                }
            }
            if (FileSystem != null)
            {
                // The provider is cast to IPhoneConnector.IPhone, so a provider of any other type
                // makes this cast throw InvalidCastException.
                iphone = (IPhoneConnector.IPhone)FileSystem.GetProvider();
            }
        }
        #endregion [Constructors]


        #region [Methods]



        protected override void DoProcedure()
        {            
            // When the source is missing or the target already exists, the "exist" error is raised.
            // Completion is raised with the success message only after a successful rename.
            if (iphone.ItemExists(olderpath))
            {
                if (!iphone.ItemExists(newpath))
                {
                    // Any exception from Rename is caught and reported as
                    // MSG_NewFolder_Failed_UnKnown; it is not rethrown or logged.
                    try
                    {
                        FileSystem.Rename(olderpath, newpath);
                    }
                    catch (Exception )
                    {
                        this.OnProcedureErrorEvent("MSG_NewFolder_Failed_UnKnown", newname);
                        return;
                    }
                }
                else
                {
                    this.OnProcedureErrorEvent("MSG_NewFolder_Failed_Exist", newname);
                    return;
                }
            }
            else
            {
                this.OnProcedureErrorEvent("MSG_NewFolder_Failed_Exist", newname);
                return;
            }
            this.OnProcedureCompeleteEvent("MSG_NewFolder_Success", newname);
        }

        protected override bool InitProcedure()
        {
            if (pod != null)
            {
                // Passing init only needs a device to be found, and the item existence checks
                // happen in DoProcedure.
                this.OnProcedureMessageEvent("MSG_Rename_Progress_Message", null);
                return true;
            }
            this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
            LogMessager.WriteInfo("Renaming init failed.");
            return false;
        }


        #endregion [Methods]
    }
}
