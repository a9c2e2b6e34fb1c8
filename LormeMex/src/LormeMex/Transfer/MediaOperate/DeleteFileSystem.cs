/*
 * Deletes a list of paths from a device file system, using the jailbroken or the normal file
 * system as chosen when the job is built. DoProcedure checks each path in turn. A directory goes
 * to DeleteFolder, which deletes the files directly inside it, recurses into its subfolders, then
 * removes the folder itself through the IPhone provider. A plain file goes to DeleteFile. Each
 * delete call raises "MSG_iBook_Delete" with the item's name and checks threadBreak on entry.
 * Paths that are neither a directory nor a file are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.IPodDevice.FileSystems;
using BriviTec.SysLog;
using LormeMex.CPod;


namespace LormeMex.Transfer.MediaOperate
{
    public class DeleteFileSystem:AbstractProcedure
    {
        private List<string> deleteFileList;
        private DeviceFileSystem FileSystem;
        private IPhoneConnector.IPhone iphone;

        public DeleteFileSystem(string identify, List<string> deleteFileList,bool IsJailbreaked)
        {
            // If no device matches, FileSystem stays null, and DoProcedure then does nothing and
            // raises no event.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.deleteFileList = deleteFileList;
            if (pod != null)
            {
                if (IsJailbreaked)
                    FileSystem = pod.JailbreakFileSystem;
                else
                    FileSystem = pod.FileSystem;
            }

            if (FileSystem != null)
            {
                // The provider is cast to IPhone. A null provider leaves iphone null, and
                // DeleteFile then deletes without raising the name message.
                iphone = FileSystem.GetProvider() != null ?  (IPhoneConnector.IPhone) FileSystem.GetProvider() : null;
            }
        }


        void DeleteFile(string delPath)
        {
            if (!threadBreak)
            {
                if (iphone != null)
                {
                    IPhoneConnector.IPhoneFileInfo fileinofo = iphone.GetFileInfo(delPath);
                    base.OnProcedureMessageEvent("MSG_iBook_Delete", new object[] { fileinofo.Name });
                }

                FileSystem.DeleteFile(delPath);
            }
        }

        void DeleteFolder(string delPath)
        {
            if (!threadBreak)
            {
                List<IPhoneConnector.IPhoneFileInfo> fileList = null;
                if (iphone != null)
                    fileList = iphone.GetItemsInDirectory(delPath, IPhoneConnector.DirectoryItems.All);

                // Files are deleted in a first pass and subfolders in a second, recursive pass.
                // For /A holding f1 and subfolder B with f2, f1 is deleted first, then f2 and B,
                // and A last.
                foreach (var item in fileList)
                {
                    if (item.Type == IPhoneConnector.FileType.File)
                    {
                        base.OnProcedureMessageEvent("MSG_iBook_Delete", new object[] { item.Name });
                        FileSystem.DeleteItem(item.Path);
                    }
                }

                foreach (var item in fileList)
                {
                    if (item.Type == IPhoneConnector.FileType.Folder)
                    {
                        DeleteFolder(item.Path);
                    }
                }

                if (iphone != null)
                {
                    // The folder's info is read while the folder still exists, so its name can be
                    // reported before removal.
                    IPhoneConnector.IPhoneFileInfo fileinofo = iphone.GetFileInfo(delPath);
                    base.OnProcedureMessageEvent("MSG_iBook_Delete", new object[] { fileinofo.Name });
                }

                // FullPath joins delPath onto the root "/". This runs last, after the folder's
                // contents have been removed.
                iphone.DeleteFolder(iphone.FullPath("/", delPath));
            }
        }

        protected override void DoProcedure()
        {
            if (FileSystem != null && deleteFileList != null && deleteFileList.Count() > 0)
            {
                foreach (string delPath in deleteFileList)
                {
                    // A directory test comes first, so a path that is a directory never reaches
                    // DeleteFile.
                    if (FileSystem.DirectoryExists(delPath))
                        DeleteFolder(delPath);
                    else if (FileSystem.FileExists(delPath))
                        DeleteFile(delPath);
                }

                // Completion is raised only when FileSystem exists and the list has at least one
                // entry.
                base.OnProcedureCompeleteEvent("MSG_COM_Completed");
            }
        }

        protected override bool InitProcedure()
        {
            // Only the device is checked here; a null FileSystem is handled by DoProcedure's
            // guard.
            if (pod != null)
            {
                base.OnProcedureMessageEvent("MSG_Delete_Progress_Message");
                return true;
            }
            else
            {
                base.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                LogMessager.WriteInfo("Deletint init failed.");
                return false;
            }
        }
    }
}
