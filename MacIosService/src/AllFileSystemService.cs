/*
 * Serves file-system requests for a connected device: each call to RendMessge reads one dictionary
 * message, picks a branch by its "Command" value, and acts on the device file system or the local
 * disk. Every branch first runs IniFile to refresh the file-system handle, the root path and the
 * IPhone provider. Replies go back through SendData as dictionaries tagged with the command name,
 * the device's SerialNumberForHashing under "Udid" and a "state" value, and the connection is then
 * closed. Long transfers send a "FileSize" total first, then one "FileNum" reply per item, then a
 * final "ok".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeMex.Entity;
using LormeMex.IPodDevice;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers.Information;
using BriviTec.SysLog;
using IPhoneConnector;

namespace MacIosService
{
    public class AllFileSystemService : FileSystemService
    {
        public AllFileSystemService ()
        {

        }
       
        /// <summary>
        /// Refreshes the shared fields the branches use: fileSystem from the current device, "/" as
        /// the default listing root, and _iphone as the file system's provider cast to
        /// IPhoneConnector.IPhone. The cast throws InvalidCastException, a SystemException, if the
        /// provider is another type.
        /// </summary>
        private void IniFile ()
        {
            fileSystem = device.FileSystem;
            _userStoragePath = "/";
            _iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider ();
        }

        /// <summary>
        /// The whole request runs under a lock on this instance, so a second message on the same
        /// service waits until the first has replied and closed. A null message or one without a
        /// command gets no reply and no Close. Any SystemException in a branch ends in the catch at
        /// the bottom.
        /// </summary>
        public override void RendMessge ()
        {
            lock (this) {
                try {
                    Dictionary<string, object> msg = this.Receive () as Dictionary<string, object> ;
                    if (msg != null) {
                        if (HastCommand (msg)) {
                            String command = msg ["Command"].ToString ();
                            // Runs before every branch so no command works against a stale device
                            // or provider.
                            this.IniFile ();
                        
                            if (command == "GetUFilelist") {
                                // Without "CurrentPath" the listing starts at "/".
                                string currentPath = _userStoragePath;
                                if (msg.ContainsKey ("CurrentPath")) {
                                    currentPath = msg ["CurrentPath"].ToString ();
                                }
                               

								// One reply holds the whole listing: folder entries first, then
								// file entries, all in the list stored under the "FlieList" key,
								// which the reader must match exactly.
								Dictionary<object, object> ResultObj = new Dictionary<object, object> (); 
								ResultObj.Add("Command", "GetUFilelist"); 
								ResultObj.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
							
                                List<object> AllFileList = new List<object>(); 
                                ResultObj["FlieList"] = AllFileList;
                        
								
                                //文件夹
								List<FileInfoEntity>  _allFoldersave = this.fileSystem.GetAllFolders (currentPath); 
								// A null or empty result just adds no folder entries, so an empty
								// directory still gets a reply with an empty list.
								if (_allFoldersave != null && _allFoldersave.Count > 0){ 




                                    foreach (var item in _allFoldersave)
                                    {
                                        
                                        // The last nine characters of LastEditedTime are dropped
                                        // and the rest is parsed as a whole number of seconds,
                                        // e.g. "1700000000123456789" becomes 1700000000. A value
                                        // of nine characters or fewer, or one with non-digits left
                                        // over, throws and is reported through SendErr.
                                        long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                        // The device's offset from UTC is passed along, so
                                        // ModifyDate shows the device's local time, formatted as
                                        // "yyyy-MM-dd HH:mm:ss".
                                        var dt = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)device.DeviceInfo.TimeZoneOffsetFromUTC);
										Dictionary<object, object> FileentryDict = new Dictionary<object, object>(); 
										FileentryDict.Add("Title", item.FileName); 
                                        FileentryDict.Add("ModifyDate", dt.ToString("yyyy-MM-dd HH:mm:ss")); 
										FileentryDict.Add("ItemSize", item.FileSize.ToString()); 
										FileentryDict.Add("Parent", currentPath); 
										FileentryDict.Add("FilePath", item.FilePath); 
										// Folder entries carry no "bytecount" key; only file
										// entries below add it.
										FileentryDict.Add("IsFolder", true);
                                        AllFileList.Add(FileentryDict);
                                    }
                                    
         
									
								} 
								
								//文件
								List<FileInfoEntity> _allFilesave = this.fileSystem.GetAllFiles(currentPath); 
                                if (_allFilesave != null && _allFilesave.Count > 0)
                                {
                                    foreach (var item in _allFilesave)
                                    {

                                        long unixTimeStamp = long.Parse(item.LastEditedTime.Substring(0, item.LastEditedTime.Length - 9));
                                        var dt = GetDateTimeFromTimeStamp1970(unixTimeStamp, (int)device.DeviceInfo.TimeZoneOffsetFromUTC);
                                        Dictionary<object, object> FileentryDict = new Dictionary<object, object>();
                                        FileentryDict.Add("Title", item.FileName);
                                        FileentryDict.Add("ModifyDate", dt.ToString("yyyy-MM-dd HH:mm:ss"));
                                        FileentryDict.Add("ItemSize", item.FileSize.ToString());
                                        FileentryDict.Add("Parent", currentPath);
                                        FileentryDict.Add("FilePath", item.FilePath);
                                        FileentryDict.Add("bytecount", item.bytecount);
                                        FileentryDict.Add("IsFolder", false);
                                        AllFileList.Add(FileentryDict);

                                    }
                                }



                                // Close is called only when the send reports success.
                                if (this.SendData (ResultObj))
									this.Close (); 
							} 
							else if (command == "CopyFilesToIPhone")
							{
								// Both the size loop and the copy loop read "PathList" directly,
								// so a message without it, or one whose value is not a
								// List<object>, throws.
								List<object> pathlist2 = msg ["PathList"] as List<object> ; 
								List<object> FilePaths=new List<object>();
								// With no "CurrentPath" the destination stays an empty string and
								// is passed as is to CopyItemToDevice.
								string destination = String.Empty; 
								if (msg.ContainsKey("CurrentPath"))
								{ 
								destination = msg ["CurrentPath"].ToString (); 	
								}
								long Allfilelength = 0;
								foreach (object item in pathlist2)
								{
									// Sizes are measured on the local disk, since these are source
									// paths being sent to the device.
									Allfilelength += CalculateLocalFolderSize(item.ToString());
								}
								Dictionary<object, object> FileSizeObjectValue = new Dictionary<object, object>(); 
								FileSizeObjectValue.Add("Command", "CopyFilesToIPhone"); 
								FileSizeObjectValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
								FileSizeObjectValue.Add("FileSize", Allfilelength); 
								FileSizeObjectValue.Add("state", "FileSize"); 
								// The total is sent as a number here, while the export branches
								// send it as a string.
								this.SendData (FileSizeObjectValue);

								for(int i=0;i<pathlist2.Count;i++)
							    {
								// Copies run one at a time in list order. Each result path is both
								// reported at once as "FileNum" and collected for the final
								// "OkPath" array.
								var FilePath=CopyItemToDevice(_iphone,pathlist2[i].ToString(),destination);
								
								     
								Dictionary<object, object> OjbectValue = new Dictionary<object, object>(); 
								OjbectValue.Add("Command", "CopyFilesToIPhone"); 
								OjbectValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
								OjbectValue.Add("FileName",FilePath ); 
								OjbectValue.Add("state", "FileNum"); 
								FilePaths.Add(FilePath);
								this.SendData (OjbectValue); 
								} 
								
								Dictionary<object, object> okValue = new Dictionary<object, object>(); 
								okValue.Add("Command", "CopyFilesToIPhone");
								okValue.Add("OkPath",FilePaths.ToArray());
								okValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
								okValue.Add("state", "ok"); 
								this.SendData (okValue); 
								this.Close ();
	
							
							
							}
                            else if (command == "ExportFolder")
                            {

                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "ExportFolder");
                                // A missing key throws, but a value that is not a list turns into
                                // a null array through ?., and the foreach below then throws on
                                // it.
                                object[] pathlist1 = (msg["File"] as List<object>)?.ToArray();
                                object[] pathlist2 = (msg["Folder"] as List<object>)?.ToArray();
                                string destination = msg["destination"].ToString();

                                long Allfilelength = 0;
                                foreach (var item in pathlist2)
                                {
                                    // Folder sizes are summed recursively on the device through
                                    // CalculateFolderSize, and single files through GetFileLength.
                                    Allfilelength += CalculateFolderSize(fileSystem, item.ToString(), null);
                                }
                                foreach (var item in pathlist1)
                                {
                                    Allfilelength += fileSystem.GetFileLength(item.ToString());
                                }

                                Dictionary<object, object> FileSizeObjectValue = new Dictionary<object, object>();
                                FileSizeObjectValue.Add("Command", "ExportFolder");
                                FileSizeObjectValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                FileSizeObjectValue.Add("FileSize", Allfilelength.ToString());
                                FileSizeObjectValue.Add("state", "FileSize");
                                this.SendData(FileSizeObjectValue);
                                for (int i = 0; i < pathlist1.Length; i++)
                                {
                                    // Any local directory with the same name as the item at the
                                    // destination is removed first, together with its contents.
                                    string exitpath = Path.Combine(destination, Path.GetFileName(pathlist1[i].ToString()));
                                    if (Directory.Exists(exitpath))
                                    {
                                        Directory.Delete(exitpath, true);
                                    }

                                    // The last argument tells ExportFile whether the item is a
                                    // folder: false for this "File" list, true for the "Folder"
                                    // loop below.
                                    this.ExportFile(this.fileSystem, this._iphone, pathlist1[i].ToString(), destination, false);
                                  
                                }

                                for (int i = 0; i < pathlist2.Length; i++)
                                {
                                    string exitpath1 = Path.Combine(destination, Path.GetFileName(pathlist2[i].ToString()));
                                    if (Directory.Exists(exitpath1))
                                    {
                                        Directory.Delete(exitpath1, true);
                                    }
                                    this.ExportFile(this.fileSystem, this._iphone, pathlist2[i].ToString(), destination, true);
                                }
                             

                                objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                this.SendData(objValue);
                                this.Close();
                            }
                            else if (command == "ExportFile")
                            {
                              
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                objValue.Add("Command", "ExportFile");
						
                                List<object> pathlist1 = msg["PathList"] as List<object>;
                                string destination = msg["destination"].ToString();

                                // Each progress callback sends one "FileCopy" reply with the bytes
                                // copied in that step and the file's length as strings, so the
                                // client tracks progress per file.
                                LormeMex.IPodDevice.FileSystems.FileCopyProgressHandler fileProcessEvent = delegate(long fileLength, long bytesTransferred, int byteCopy)
                                {
                                    Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                    objValue1.Add("Command", "ExportFile");
                                    objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue1.Add("byteCopy", byteCopy.ToString());
                                    objValue1.Add("fileLength", fileLength.ToString());
                                    objValue1.Add("state", "FileCopy");
                                    this.SendData(objValue1);
                                };

                                long Allfilelength = 0;
                                foreach (object item in pathlist1)
                                {
                                    Allfilelength += fileSystem.GetFileLength(item.ToString());
                                }

                                Dictionary<object, object> FileSizeObjectValue = new Dictionary<object, object>();
                                FileSizeObjectValue.Add("Command", "ExportFile");
                                FileSizeObjectValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                FileSizeObjectValue.Add("FileSize", Allfilelength.ToString());
                                FileSizeObjectValue.Add("state", "FileSize");
                                this.SendData(FileSizeObjectValue);
                                foreach (object item in pathlist1)
                                {
                                    string exitpath = Path.Combine(destination, Path.GetFileName(item.ToString()));
                                    // An existing local file with the same name is deleted first,
                                    // so the copy never meets a leftover file.
                                    if (File.Exists(exitpath))
                                    {
                                        File.Delete(exitpath);
                                    }
                                    // The handler is attached only for the length of one copy and
                                    // removed right after, so it does not pile up across items or
                                    // stay on the shared FileSystem after the request.
                                    device.FileSystem.FileCopyProgress += fileProcessEvent;
                                    device.FileSystem.CopyFileFromDevice(item.ToString(), exitpath);
                                    device.FileSystem.FileCopyProgress -= fileProcessEvent;
                                    // "FileNum" is sent only when the local file exists after the
                                    // copy, so a copy that leaves no file gets no per-item reply.
                                    // The final "ok" is still sent.
                                    if (File.Exists(exitpath))
                                    {
                                        Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                        objValue1.Add("Command", "ExportFile");
                                        objValue1.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                        objValue1.Add("FileName", item.ToString());
                                        objValue1.Add("state", "FileNum");
                                        this.SendData(objValue1);
                                    }
                                   
                                } 
                               
                                objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing);
                                objValue.Add("state", "ok");
                                this.SendData(objValue);
						        this.Close ();
							}
							else if (command == "DeleteFile")
							{
								Dictionary<object, object> objValue = new Dictionary<object, object>(); 
								objValue.Add("Command", "DeleteFile"); 
								List<object> pathlist2 = msg ["PathList"] as List<object> ; 
								foreach (object item in pathlist2) 
								{ 
								// An item counts as deleted only if, after DeleteItem, neither a
								// file nor a directory exists at that path. Items that survive are
								// skipped without an error reply, and "ok" is still sent at the
								// end.
								bool isok=false;	
								fileSystem.DeleteItem(item.ToString());
								if (!fileSystem.FileExists(item.ToString())) 
								{ 
								isok=true;
								}
								if (fileSystem.DirectoryExists(item.ToString())) 
								{ 
								isok=false;
								}
								if (isok)
								{ 
								Dictionary<object, object> OjbectValue = new Dictionary<object, object>(); 
								OjbectValue.Add("Command", "DeleteFile"); 
								OjbectValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
								OjbectValue.Add("FileName",item.ToString()); 
								OjbectValue.Add("state", "FileNum"); 
								this.SendData (OjbectValue);
								}
								
								} 
								
								objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
								objValue.Add("state", "ok"); 
								this.SendData (objValue); 
								this.Close ();
							}
							else if (command == "CreateFolder")
							{
								// "FolderName" is passed unchanged to CreateDirectory as the full
								// device path, and "ok" follows whatever CreateDirectory does
								// without throwing.
								string foldername = msg ["FolderName"].ToString (); 
								device.FileSystem.CreateDirectory(foldername); 
								
								Dictionary<object, object> objValue = new Dictionary<object, object>(); 
								objValue.Add("Command", "CreateFolder"); 
								objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
								objValue.Add("state", "ok"); 
								this.SendData (objValue); 
								this.Close (); 
							}
							else if (command == "RenameFile")
							{
								String PathOld = msg ["FilePath"].ToString (); 
								String PathNew = msg ["NewPath"].ToString (); 
								// If anything already exists at the new path, no rename is tried
								// and the reply carries state "off".
								if (!_iphone.ItemExists(PathNew)) { 
									try
									{ 
										this.fileSystem.Rename (PathOld, PathNew); 
									}
									catch(Exception ex)
									{
										// A failed rename is logged, reported with the exception
										// text, and the connection is closed. The return then
										// skips the "ok" reply.
										BriviTec.SysLog.LogMessager.WriteDebug ("RendMessge" + ex.Message);
										SendErr (ex.Message);
										this.Close ();
										return;
										
									}
									
									Dictionary<object, object> objValue = new Dictionary<object, object>(); 
									objValue.Add("Command", "RenameFile"); 
									objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
									objValue.Add("state", "ok"); 
									this.SendData (objValue); 
									this.Close ();
								} else { 
									Dictionary<object, object> objValue = new Dictionary<object, object>(); 
									objValue.Add("Command", "RenameFile"); 
									objValue.Add("Udid", this.device.DeviceInfo.SerialNumberForHashing); 
									objValue.Add("state", "off"); 
									this.SendData (objValue); 
									this.Close (); 
								} 
							} 
						} 
					} 
				} 
                catch (SystemException ex) { 
                  
                    // Only SystemException is caught. The client gets its message through SendErr
                    // before the connection closes.
                    BriviTec.SysLog.LogMessager.WriteDebug ("RendMessge" + ex.Message); 
					SendErr (ex.Message); 
					this.Close (); 
				} 
			} 
		}
    }
}
