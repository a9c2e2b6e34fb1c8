/*
 * Handles one request per call on a backup-restore channel. It reads a dictionary message and
 * dispatches on its Command value, either to build an Info.plist for a backup folder or to stage
 * or remove an application restore list on the device. It answers with a dictionary holding
 * Command, Udid and state. The lock on the instance makes concurrent calls on the same object run
 * one at a time. Failures inside the file steps become state "fail"; any other SystemException,
 * including a missing request key or a bad cast, is logged, sent through SendErr and followed by
 * Close.
 */
using System;
using System.Collections.Generic;
using LormeMex.Parsers.Backup;
using BriviTec.SysLog;


namespace MacIosService
{
    /// <summary>
    /// 设备恢复服务(恢复程序卸载数据)
    /// </summary>
    public class BackUpService : ServiceBase
    {
        public BackUpService()
        {

        }

        public override void RendMessge()
        {
            lock (this)
            {

                try
                {
                    // The "as" cast yields null when Receive returns anything other than a
                    // Dictionary<string, object>, which routes to the empty-packet error branch at
                    // the end.
                    Dictionary<string, object> recieve = this.Receive() as Dictionary<string, object>;
                
                    if(recieve!=null)
                    {
                                // A request that fails HastCommand, or carries a command other
                                // than the two handled here, gets no reply and is not closed in
                                // this method.
                                if (this.HastCommand(recieve))
                                {
                                    string recieveCommand = recieve["Command"].ToString();

                                    if (recieveCommand == "NewInfoPlist")
                                    {
                                        // BackupPath is required: if it is absent, the indexer
                                        // throws KeyNotFoundException, which the outer
                                        // SystemException handler catches.
                                        string recieveBackupPath = recieve["BackupPath"].ToString();

                                        Dictionary<object, object> dictionary = new Dictionary<object, object>();
                                        dictionary.Add("Command", "NewInfoPlist");

                                        dictionary.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                                        InfoPlistCreator infoPlistCreator = new InfoPlistCreator();

                                        // If CreateInfoPlist throws, the "ok" Add is skipped, so
                                        // the "fail" Add in the catch cannot collide with an
                                        // existing key.
                                        try
                                        {
                                            infoPlistCreator.CreateInfoPlist(device, recieveBackupPath);
                                            dictionary.Add("state", "ok");

                                        }
                                        catch (System.Exception)
                                        {
                                            dictionary.Add("state", "fail");
                                        }

                                        // Close runs only when SendData reports success.
                                        if (this.SendData(dictionary))
                                        {
                                            this.Close();
                                        }
                                    }
                                    else if (recieveCommand == "RecoveryApp")
                                    {
                                        string restoreFolderPath = "/iTunesRestore";
                                        string restorePath = "/iTunesRestore/RestoreApplications.plist";

                                        // This unboxing cast needs isRecoverApp stored as a bool;
                                        // a missing key or another type throws into the outer
                                        // handler. Path and BackupPath are read before the branch,
                                        // so they are required even when isRecoverApp is false.
                                        bool recieveisRecoverApp = (bool)recieve["isRecoverApp"];
                                        string recieveBackupPath = recieve["BackupPath"].ToString();
                                        string recievePath = recieve["Path"].ToString();


                                        Dictionary<object, object> dictionary = new Dictionary<object, object>();
                                        dictionary.Add("Command", "RecoveryApp");

                                        dictionary.Add("Udid", device.DeviceInfo.SerialNumberForHashing);


                                        if (recieveisRecoverApp)
                                        {
                                            InfoPlistCreator infoPlistCreator = new InfoPlistCreator();
                                            
                                            try
                                            {
                                                // "ok" is added before the device file steps, so a
                                                // failure in any of them later overwrites it with
                                                // "fail".
                                                string savePath = infoPlistCreator.CreateApplicationPlist(device, recieveBackupPath, recievePath);
                                                dictionary.Add("state", "ok");

                                                // The folder must exist before the plist can be
                                                // copied into it.
                                                if (!device.FileSystem.DirectoryExists(restoreFolderPath))
                                                {
                                                    device.FileSystem.CreateDirectory(restoreFolderPath);

                                                }

                                                // Any previous restore list is deleted first, so the
                                                // freshly generated plist is the one left at
                                                // restorePath.
                                                if (device.FileSystem.FileExists(restorePath))
                                                {
                                                    device.FileSystem.DeleteFile(restorePath);
                                                }

                                                device.FileSystem.CopyFileToDevice(savePath, restorePath);
                                            }
                                            catch (System.Exception)
                                            {
                                                // This uses the indexer rather than Add because
                                                // "state" may already hold "ok"; Add would throw
                                                // ArgumentException on the duplicate key.
                                                dictionary["state"] = "fail";
                                            }

                                        }
                                        else
                                        {
                                            // "ok" is set before the delete, so an exception from
                                            // DeleteFile skips this dictionary and the outer
                                            // handler sends an error instead.
                                            dictionary.Add("state", "ok");
                                            if (device.FileSystem.FileExists(restorePath))
                                            {
                                                device.FileSystem.DeleteFile(restorePath);
                                            }
                                        }

                                        if (this.SendData(dictionary))
                                        {
                                            this.Close();
                                        }
                                    }
                                }
                    }
                    else
                    {
                        // Reached when the received message was not a dictionary with string keys.
                        this.SendErr("包为空");
                        this.Close();
                    }
                }
                catch (System.SystemException e)
                {
                    LogMessager.WriteDebug("RendMessge"+e.Message);
                    this.SendErr(e.Message);
                    this.Close();
                }
             }
        }
       
    }

   
}
