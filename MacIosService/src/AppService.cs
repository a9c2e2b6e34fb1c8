/*
 * Serves one connected iOS device's app operations to a client that sends dictionary messages.
 * RendMessge reads one message, picks a branch by its "Command" value (GetApp, AddApps, ExportApp,
 * DeleteApp, AllMedia or GetTracksArtwork) and runs it through the shared AppManager for the
 * inherited device. Results and progress go back as dictionaries through SendData. Most branches
 * then call Close. GetTracksObj and ToIPodTrackSize turn app entries into the plain dictionaries
 * the client reads, and GetMessageText turns message keys into display text.
 */
using LormeMex;
using LormeMex.Applications;
using LormeMex.CommonEnum;
using LormeMex.DataTypes;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers.Application;
using LormeMex.Parsers.Recordings;
using BriviTec.SysLog;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace MacIosService
{
    /// <summary>
    /// Inherits the message channel (Receive, HastCommand, SendData, SendErr, Close) and the device
    /// field from ServiceBase. Every command branch reads device information and the device file
    /// system through that field.
    /// </summary>
    public class AppService : ServiceBase
    {
        public AppService() : base() { }

        /// <summary>
        /// Handles one incoming message per call. Each branch gets the shared AppManager and calls
        /// initDevice on it before any app work. Replies are built as Dictionary&lt;Object,
        /// Object&gt; with at least a "Command" key so the client can match them to its request.
        /// </summary>
        public override void RendMessge()
        {
            // Locking on the instance means two calls on the same service never run their device
            // operations or sends at the same time.
            lock (this)
            {
                // Only SystemException and its subclasses are caught below. A missing key, a wrong
                // cast or a null list in the request therefore ends in an error reply and Close
                // instead of escaping the lock.
                try
                {
                    // A null result, or a payload that is not a Dictionary<string, Object>, makes
                    // the call return without a reply.
                    Object obj = this.Receive();
                    #region

                    if (obj != null)
                    {
                        Dictionary<string, Object> dicClient = obj as Dictionary<string, Object>;
                        if (dicClient != null)
                        {
                            // HastCommand comes from the base class. Only when it returns true is
                            // the "Command" key indexed below.
                            if (this.HastCommand(dicClient))
                            {
                                // Matching is exact and case-sensitive. An unknown command sends
                                // nothing and leaves the connection open.
                                string command = dicClient["Command"].ToString();
                                if (command == "GetApp")
                                {
                                    Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                    backValue.Add("Command", "GetApp");
                                    // SerialNumberForHashing is returned as "Udid" in every final
                                    // reply, so the client can tell which device answered.
                                    backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    
                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);
                                    // The app list may come back null. The reply is still sent,
                                    // just without a "Trackslist" key.
                                    List<ApplicationEntry> apps = appManager.LoadDeviceApps(true);
                                    if (apps != null)
                                    {
                                        GetTracksObj(backValue, apps);
                                    }
                                    // Close runs only when SendData reports success, so a failed
                                    // send leaves the connection open.
                                    if (SendData(backValue))
                                    {
                                        Close();
                                    }
                                }
                                else if (command == "AddApps")
                                {

                                    // "path" must hold a List<Object> of local file paths. Each
                                    // element is turned into a string before any install starts.
                                    List<Object> fileNames = dicClient["path"] as List<Object>;
                                    String[] fileexportname = new String[fileNames.Count()];
                                    Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                    List<Object> BackTrackslist = new List<Object>();
                                    // The list is put into the reply first and filled during the
                                    // loop. Each path is added only after its InstallApplication
                                    // call returns.
                                    backValue["Trackslist"] = BackTrackslist;

                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);

                                    // The list is copied into a string array so the install loop
                                    // works on fixed strings. For example, a path such as
                                    // "C:\Apps\Foo.ipa" becomes the entry "Foo" with that
                                    // location.
                                    for (Int32 t = 0; t < fileNames.Count(); t++)  
                                    {
                                        fileexportname[t] = fileNames[t].ToString();                                        
                                    }
                                    for (Int32 t = 0; t < fileexportname.Length; t++)
                                    {   
                                        string location = fileexportname[t];
                                        string name = Path.GetFileNameWithoutExtension(location);

                                        AppModel entry = new AppModel();
                                        entry.AppName = name;
                                        entry.LocationPath = location;

                                        // Installs run one at a time in request order. An
                                        // exception here reaches the outer catch, and the files
                                        // after it are never tried.
                                        appManager.InstallApplication(ArchiveTypeEnum.FromiTunes, entry, true);

                                        // A per-file "ProgressFileName" message is sent after each
                                        // install returns, carrying the file name without its
                                        // extension.
                                        Dictionary<Object, Object> onlyprocess = new Dictionary<Object, Object>();
                                        onlyprocess.Add("Command", "AddApps");
                                        onlyprocess.Add("fileName", name);
                                        onlyprocess.Add("state", "ProgressFileName");
                                        SendData(onlyprocess);
                                        (backValue["Trackslist"] as List<Object>).Add(location);
                                    }
                                    // The keys are added after the loop, so the final reply holds
                                    // every installed path plus "Command", "Udid" and "state" =
                                    // "ok".
                                    backValue.Add("Command", "AddApps");
                                    backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    backValue.Add("state", "ok");
                                    SendData(backValue);
                                }
                                else if (command == "ExportApp")
                                {
                                    Dictionary<Object, Object> objValue = new Dictionary<Object, Object>();
                                    objValue.Add("Command", "ExportApp");
                                    objValue["pathList"] = new List<Object>();
                                    objValue["DBId"] = new List<Object>();

                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);

                                    // "destination" is a local folder. Each exported archive is
                                    // written there as <AppKey>.zip.
                                    String destination = dicClient["destination"].ToString();
                                    // Forwards each file-copy progress event as a "FileCopy"
                                    // message with the latest chunk size and the total length,
                                    // both as strings. It is attached only during
                                    // CopyFileFromDevice, so only the archive copy reports
                                    // progress.
                                    FileCopyProgressHandler progressHanlder = (
                                    (long fileLength, long bytesTransferred, int byteCopy) =>
                                    {
                                        Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                        backValue.Add("Command", "ExportApp");
                                        backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        backValue.Add("byteCopy", byteCopy.ToString());
                                        backValue.Add("fileLength", fileLength.ToString());
                                        backValue.Add("state", "FileCopy");
                                        SendData(backValue);
                                    });
                                    // "source" lists AppKeys to export. A key with no match in
                                    // DeviceApplist is skipped silently and does not appear in
                                    // pathList.
                                    List<Object> fileNames = dicClient["source"] as List<Object>;
                                    String[] fileexportname = new String[fileNames.Count()];
                                    for (Int32 i = 0; i < fileNames.Count(); i++)
                                    {
                                        fileexportname[i] = fileNames[i].ToString();
                                    }

                                    for (Int32 i = 0; i < fileexportname.Length; i++)
                                    {
                                        // The scan does not stop at the first match. If several
                                        // entries share an AppKey, the app is compressed and
                                        // copied once for each of them.
                                        for (Int32 j = 0; j < appManager.DeviceApplist.Count; j++)
                                        {
                                            if (appManager.DeviceApplist[j].AppKey == fileexportname[i])
                                            {
                                                // This handler has an empty body, so compression
                                                // progress is received but not passed on to the
                                                // client.
                                                AppManager.TransAppValueHanlder single =
                                                (long transValue) =>
                                                {
                                                };
                                                appManager.TransAppValueEvent += single;
                                                // CompressSingleApp is expected to leave an archive
                                                // on the device. Its path is built on the next line
                                                // from the same key.
                                                appManager.CompressSingleApp(appManager.DeviceApplist[j], ArchiveTypeEnum.FromiTunes);
                                                appManager.TransAppValueEvent -= single;

                                                // For key "abc" the device path is
                                                // "/ApplicationArchives/abc.zip", and with
                                                // destination "C:\Out" the local path becomes
                                                // "C:\Out\abc.zip". If no archive exists there, the
                                                // app is left out of the reply.
                                                String sourcePath = "/ApplicationArchives/" + fileexportname[i] + ".zip";
                                                if (device.FileSystem.FileExists(sourcePath))
                                                {
                                                    String localPath = Path.Combine(destination, fileexportname[i] + ".zip");
                                                    // The handler is attached only around the copy and
                                                    // removed afterwards, so later copies on the same
                                                    // file system do not send ExportApp messages.
                                                    device.FileSystem.FileCopyProgress += progressHanlder;
                                                    device.FileSystem.CopyFileFromDevice(sourcePath, localPath);
                                                    device.FileSystem.FileCopyProgress -= progressHanlder;
                                                    (objValue["pathList"] as List<Object>).Add(localPath);
                                                    (objValue["DBId"] as List<Object>).Add(fileexportname[i]);
                                                }

                                            }
                                        }

                                    }
                                    // The final reply pairs pathList and DBId by index. Each local
                                    // path sits at the same position as the AppKey it came from.
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    objValue.Add("state", "ok");
                                    SendData(objValue);
                                    Close();
                                }
                                else if (command == "DeleteApp")
                                {
                                    // The short pause runs before any of the request is read.
                                    Thread.Sleep(300);
                                    this.ToNodes(dicClient["nodes"].ToString());
                                    // Each element must be a Dictionary<String, Object>. Elements
                                    // missing "AppKey" or "Title" are skipped, while a
                                    // non-dictionary element gives a null reference and ends in
                                    // the outer catch.
                                    List<Object> fileexportname = dicClient["DeleteApps"] as List<Object>;
                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);
                                    foreach (Object o in fileexportname)
                                    {

                                        Dictionary<String, Object> delValue = o as Dictionary<String, Object>;
                                        if (delValue.ContainsKey("AppKey") && delValue.ContainsKey("Title"))
                                        {
                                            string appKey = delValue["AppKey"].ToString();
                                            string title = delValue["Title"].ToString();
                                            appManager.RemoveApplication(appKey, title, true);
                                        }
                                    }
                                    Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                    backValue.Add("Command", "DeleteApp");
                                    backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    backValue.Add("state", "ok");
                                    SendData(backValue);
                                    Close();
                                }
                                else if (command == "AllMedia")
                                {
                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);
                                    // Both "AddTracks" and "DeleteTracks" are optional. When both
                                    // are present, all installs finish before any removal starts,
                                    // and a single "ok" reply follows.
                                    if (dicClient.ContainsKey("AddTracks"))
                                    {
                                        List<Object> fileexportname = dicClient["AddTracks"] as List<Object>;
                                        // Forwards the AppManager's running value as a
                                        // "FileTotalProgress" message with the raw long in "num".
                                        AppManager.TransSingleValueHanlder single =
                                                (long transValue) =>
                                                {
                                                    Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                                    backValue.Add("Command", "AllMedia");
                                                    backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                    backValue.Add("state", "FileTotalProgress");
                                                    backValue.Add("num", transValue);
                                                    SendData(backValue);
                                                };
                                        // Each element needs "LocalPath" and "Title". Here the app
                                        // name comes from the given Title, not from the file name
                                        // as in AddApps.
                                        foreach (Object o in fileexportname)
                                        {
                                            Dictionary<String, Object> delValue = o as Dictionary<String, Object>;
                                            if (delValue.ContainsKey("LocalPath") && delValue.ContainsKey("Title"))
                                            {
                                                string location = delValue["LocalPath"].ToString();
                                                string name = delValue["Title"].ToString();
                                                AppModel entry = new AppModel();
                                                entry.AppName = name;
                                                entry.LocationPath = location;
                                                Dictionary<Object, Object> onlyprocess = new Dictionary<Object, Object>();
                                                onlyprocess.Add("Command", "AllMedia");
                                                onlyprocess.Add("fileName", name);
                                                onlyprocess.Add("state", "ProgressFileName");
                                                SendData(onlyprocess);
                                                // The progress handler is attached only for this one
                                                // install and removed straight after, so each app's
                                                // progress is reported separately.
                                                appManager.TransSingleValueEvent += single;
                                                appManager.InstallApplication(ArchiveTypeEnum.FromiTunes, entry, true);
                                                appManager.TransSingleValueEvent -= single;
                                            }
                                        }
                                    }
                                    // Removal uses the same element format and skip rules as the
                                    // DeleteApp branch.
                                    if (dicClient.ContainsKey("DeleteTracks"))
                                    {
                                        List<Object> fileexportname = dicClient["DeleteTracks"] as List<Object>;
                                        foreach (Object o in fileexportname)
                                        {
                                            Dictionary<String, Object> delValue = o as Dictionary<String, Object>;
                                            if (delValue.ContainsKey("AppKey") && delValue.ContainsKey("Title"))
                                            {
                                                string appKey = delValue["AppKey"].ToString();
                                                string title = delValue["Title"].ToString();
                                                appManager.RemoveApplication(appKey, title, true);
                                            }
                                        }
                                    }
                                    // The "ok" reply is sent even if a list was absent or every
                                    // element was skipped.
                                    Dictionary<Object, Object> backValue = new Dictionary<Object, Object>();
                                    backValue.Add("Command", "AllMedia");
                                    backValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    backValue.Add("state", "ok");
                                    SendData(backValue);
                                    Close();
                                }
                                else if (command == "GetTracksArtwork")
                                {

                                    // ArtworkListArt is stored in the reply by reference, so
                                    // entries added in the loop below show up in the reply that is
                                    // sent.
                                    Dictionary<Object, Object> sendValueArt = new Dictionary<Object, Object>();
                                    sendValueArt.Add("Command", "GetTracksArtwork");
                                    sendValueArt.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    Dictionary<Object, Object> ArtworkListArt = new Dictionary<Object, Object>();

                                    AppManager appManager = AppManager.getSharedAppManager(device);
                                    appManager.initDevice(device);
                                    sendValueArt["ArtworkList"] = ArtworkListArt;
                                    
                                    // "dbid" holds AppKeys, despite the name. "ArtworkPath" is the
                                    // local folder where each icon is saved as a file named after
                                    // its key, with no extension.
                                    List<Object> dbidArr = dicClient["dbid"] as List<Object>;
                                    String[] fileexportname = new String[dbidArr.Count()];
                                    for (Int32 i = 0; i < dbidArr.Count(); i++)
                                    {
                                        fileexportname[i] = dbidArr[i].ToString();
                                    }
                                    string savePath = dicClient["ArtworkPath"].ToString();
                                    for (Int32 i = 0; i < fileexportname.Length; i++)
                                    {
                                        for (Int32 j = 0; j < appManager.DeviceApplist.Count; j++)
                                        {
                                            // Only the first matching app is handled for each key.
                                            // The break statements below end the inner scan both
                                            // on success and on any exception.
                                            if (appManager.DeviceApplist[j].AppKey == fileexportname[i])
                                            {
                                                try
                                                {
                                                    string keystr = appManager.DeviceApplist[j].AppKey;
                                                    string pathstr = System.IO.Path.Combine(savePath, keystr);
                                                    // Any old file for this key is deleted first, so a
                                                    // key whose icon data is null ends with no file at
                                                    // that path.
                                                    if (File.Exists(pathstr))
                                                    {
                                                        File.Delete(pathstr);
                                                    }                                                   
                                                    // The icon bytes are written only when data is
                                                    // returned. A "ProgressFileName" message with the
                                                    // full saved path follows each file written.
                                                    byte[] data = appManager.GetAppIconData(fileexportname[i]);
                                                    if (data != null)
                                                    {
                                                        FileStream fs = File.Create(pathstr);
                                                        fs.Write(data, 0, data.Count());
                                                        fs.Close();
                                                        Dictionary<Object, Object> onlyprocess = new Dictionary<Object, Object>();
                                                        onlyprocess.Add("Command", "GetTracksArtwork");
                                                        onlyprocess.Add("fileName", pathstr);
                                                        onlyprocess.Add("state", "ProgressFileName");
                                                        SendData(onlyprocess);
                                                    }
                                                    // The key-to-path entry is added even when no icon
                                                    // was written. A key repeated in the request throws
                                                    // on this Add, and the inner catch ends that key's
                                                    // scan.
                                                    ArtworkListArt.Add(fileexportname[i].ToString(), pathstr);

                                                    break;
                                                }
                                                catch
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // The reply maps each found key to its path. Close runs only
                                    // when that reply is sent successfully.
                                    sendValueArt.Add("state", "ok");
                                    if (SendData(sendValueArt))
                                    {
                                        Close();
                                    }
                                    
                                }
                            }
                        }
                    }
                    #endregion
                }
                catch (SystemException ex)
                {
                    // The error text is logged with a "RendMessge" prefix, but only the bare
                    // exception message is sent to the client before the connection is closed.
                    string errMsg = "RendMessge" + ex.Message;
                    LogMessager.WriteDebug(errMsg);
                    this.SendErr(ex.Message);
                    Close();
                }
            }
        }
        
        /// <summary>
        /// Turns a recording entry into a reply dictionary. Name, Path, Recordingkey, Size and Time
        /// are added only when they are non-empty, while Pid, Recorded, Sizelength, Timelength and
        /// Z_PK are always present.
        /// </summary>
        private Dictionary<Object, Object> GetDicRec(RecordingEntry Entry)
        {
            Dictionary<Object, Object> TrackObj = new Dictionary<Object, Object>();
            if (!String.IsNullOrEmpty(Entry.Name))
            {
                TrackObj.Add("Name", Entry.Name);
            }
            if (!String.IsNullOrEmpty(Entry.Path))
            {
                TrackObj.Add("Path", Entry.Path);
            }
            TrackObj.Add("Pid", Entry.Pid);
            TrackObj.Add("Recorded", Entry.Recorded);
            if (!String.IsNullOrEmpty(Entry.Recordingkey))
            {
                TrackObj.Add("Recordingkey", Entry.Recordingkey);
            }
            if (!String.IsNullOrEmpty(Entry.Size))
            {
                TrackObj.Add("Size", Entry.Size);
            }
            TrackObj.Add("Sizelength", Entry.Sizelength);
            if (!String.IsNullOrEmpty(Entry.Time))
            {
                TrackObj.Add("Time", Entry.Time);
            }
            TrackObj.Add("Timelength", Entry.Timelength);
            TrackObj.Add("Z_PK", Entry.Z_PK);
            return TrackObj;
        }
        /// <summary>
        /// Replaces objValue1["Trackslist"] with a new list holding one dictionary per app, in
        /// source order. Any exception stops the loop silently and leaves only the entries built
        /// before it.
        /// </summary>
        public void GetTracksObj(Dictionary<Object, Object> objValue1, List<ApplicationEntry> sourceTracks)
        {
            try
            {
                objValue1["Trackslist"] = new List<Object>();

                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    Dictionary<Object, Object> TrackObj = new Dictionary<Object, Object>();


                    // "FileIsExist" is always true, "DBId" is always "0" and "MediaTypeName" is
                    // always "Applications" for every app entry.
                    TrackObj.Add("FileIsExist", true);
                    TrackObj.Add("UIFileSharingEnabled", sourceTracks[i].UIFileSharingEnabled);
                    TrackObj.Add("LSSupportsOpeningDocumentsInPlace", sourceTracks[i].LSSupportsOpeningDocumentsInPlace);
                    TrackObj.Add("UISupportsDocumentBrowser", sourceTracks[i].UISupportsDocumentBrowser);
                    // The size dictionary is added only for a positive AppSize. The size goes
                    // through its string form and is parsed back in ToIPodTrackSize.
                    if (sourceTracks[i].AppSize > 0)
                    {
                        TrackObj.Add("IPodTrackSize", this.ToIPodTrackSize(sourceTracks[i].AppSize.ToString()));
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].AppKey))
                    {
                        TrackObj.Add("AppKey", sourceTracks[i].AppKey);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].Version))
                    {
                        TrackObj.Add("AppVersion", sourceTracks[i].Version);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].AppStoreID))
                    {
                        TrackObj.Add("AppStoreID", sourceTracks[i].AppStoreID);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].Copyright))
                    {
                        TrackObj.Add("Copyright", sourceTracks[i].Copyright);
                    }
                    if (sourceTracks[i].DocumentSize > 0)
                    {
                        TrackObj.Add("DocumentSize", sourceTracks[i].DocumentSize.ToString());
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].DTPlatformName))
                    {
                        TrackObj.Add("DTPlatformName", sourceTracks[i].DTPlatformName);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].MinimumOSVersion))
                    {
                        TrackObj.Add("MinimumOSVersion", sourceTracks[i].MinimumOSVersion);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].PurchaseDate))
                    {
                        TrackObj.Add("PurchaseDate", sourceTracks[i].PurchaseDate);
                    }
                    TrackObj.Add("DBId", "0");
                    if (!String.IsNullOrEmpty(sourceTracks[i].AppName))
                    {
                        TrackObj.Add("Title", sourceTracks[i].AppName);
                    }
                    TrackObj["UIDeviceFamily"] = new List<Object>();
                    // UIDeviceFamily must be a List<Object>. If it is anything else, the cast
                    // throws and the catch below ends the whole listing at this app.
                    for (int j = 0; j < ((List<Object>)sourceTracks[i].UIDeviceFamily).Count; j++)
                    {
                        (TrackObj["UIDeviceFamily"] as List<Object>).Add(((List<Object>)sourceTracks[i].UIDeviceFamily)[j].ToString());
                    }
                    TrackObj.Add("MediaTypeName", "Applications");
                    (objValue1["Trackslist"] as List<Object>).Add(TrackObj);
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Builds the client's size dictionary (ByteCount, ReviseSize, TrackSizeMB) from an
        /// IPodTrackSize made from the parsed byte count.
        /// </summary>
        private Object ToIPodTrackSize(string size)
        {
            Int64 totalSize = 0;
            // A null or unparsable string leaves totalSize at 0. For example, "1048576" parses to
            // 1048576 bytes before IPodTrackSize is built.
            Int64.TryParse(size, out totalSize);
            IPodTrackSize tracksize = new IPodTrackSize(totalSize);
            // The IPodTrackSize is built even for a null input, but only a non-null string gets a
            // dictionary back. Null input returns null.
            if (size != null)
            {
                Dictionary<Object, Object> value1 = new Dictionary<object, object>();
                value1.Add("ByteCount", tracksize.NewByteCount);
                value1.Add("ReviseSize", tracksize.ReviseSize);
                value1.Add("TrackSizeMB", tracksize.TrackSizeMB);
                return value1;
            }
            return null;
        }
        /// <summary>
        /// Maps a category name to the Nodes member with exactly the same name, compared
        /// case-sensitively.
        /// </summary>
        private Nodes ToNodes(string s)
        {

            if (s == "Category_Playlist")
            {
                return Nodes.Category_Playlist;
            }
            if (s == "Category_AllMedia")
            {
                return Nodes.Category_AllMedia;
            }
            if (s == "Category_iBooks")
            {
                return Nodes.Category_iBooks;
            }
            if (s == "Category_Movies")
            {
                return Nodes.Category_Movies;
            }
            if (s == "Category_Music")
            {
                return Nodes.Category_Music;
            }
            if (s == "Category_MusicVideo")
            {
                return Nodes.Category_MusicVideo;
            }
            if (s == "Category_HomeVideo")
            {
                return Nodes.Category_HomeVideo;
            }
            if (s == "Category_PodCasts")
            {
                return Nodes.Category_PodCasts;
            }
            if (s == "Category_Ringtone")
            {
                return Nodes.Category_Ringtone;
            }
            if (s == "Category_TVShow")
            {
                return Nodes.Category_TVShow;
            }
            if (s == "Category_VoiceMemos")
            {
                return Nodes.Category_VoiceMemos;
            }
            if (s == "Category_Audiobook")
            {
                return Nodes.Category_Audiobook;
            }
            if (s == "Category_FileSystem")
            {
                return Nodes.Category_FileSystem;
            }
            if (s == "Category_Applications")
            {
                return Nodes.Category_Applications;
            }
            if (s == "Category_iTunesLib")
            {
                return Nodes.Category_iTunesLib;
            }
            if (s == "Category_iTunesU")
            {
                return Nodes.Category_iTunesU;
            }
            if (s == "Category_Storage")
            {
                return Nodes.Category_Storage;
            }
            if (s == "Category_Photos")
            {
                return Nodes.Category_Photos;
            }
            if (s == "Category_Bookmark")
            {
                return Nodes.Category_Bookmark;
            }
            if (s == "Category_Note")
            {
                return Nodes.Category_Note;
            }
            if (s == "Category_Contact")
            {
                return Nodes.Category_Contact;
            }
            if (s == "Category_Calendar")
            {
                return Nodes.Category_Calendar;
            }           
            // Any other string, including null or a name differing only in case, gives
            // Category_Calendar.
            return Nodes.Category_Calendar;
        }

        /// <summary>
        /// Created on the first GetMessageText call and shared by later calls on this instance.
        /// </summary>
        private Dictionary<String, String> msglist;
        /// <summary>
        /// Returns display text for a message key. It falls back to the key itself when the key is
        /// not in msglist, and fills in placeholders only when arguments are passed.
        /// </summary>
        public String GetMessageText(String message, params object[] parms)
        {
            // The raw key is written to the console on every call, before any lookup.
            Console.WriteLine(message);
            // The table is filled only once. Adding keys here means editing this block, since no
            // other method adds to msglist.
            if (this.msglist == null)
            {
                this.msglist = new Dictionary<String, String>();
                this.msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                this.msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                this.msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                this.msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");           
            }
            String str;
            // Called with no extra arguments, the params array is empty rather than null, so this
            // branch handles almost every call. The else branch runs only for an explicit null
            // parms or an empty message.
            if ((parms != null) && (!String.IsNullOrEmpty(message)))
            {
                var mmm = message;
                // For "MSG_COM_Transfer_Result" the lookup key becomes "MSG_Transfer_Success".
                // That key is not in msglist, so the missing-key catch returns
                // "MSG_Transfer_Success" as the text.
                if (message == "MSG_COM_Transfer_Result")
                {
                    mmm = "MSG_Transfer_Success";
                }
                try
                {

                    // A missing key throws KeyNotFoundException. The catch turns that into using
                    // the lookup key itself as the text.
                    str = this.msglist[mmm];
                }
                catch
                {
                    str = mmm;
                }
                if (String.IsNullOrEmpty(str)) str = message;
                // Formatting happens only when at least one argument is given. With an empty
                // params array the looked-up text is returned unchanged.
                if (parms.Length > 0) str = String.Format(str, parms);
            }
            else
            {
                // This branch does no formatting. A null or empty message is returned as it came,
                // and any other message is looked up with the same fallback to itself.
                str = message;
                if (!String.IsNullOrEmpty(str))
                {
                    try
                    {
                        str = this.msglist[message];
                    }
                    catch
                    {
                        str = message;
                    }
                }
            }
            return str;
        }
    }
}
