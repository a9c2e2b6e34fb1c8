/*
 * Handles one voice-memo request per RendMessge call: it reads a command dictionary from Receive,
 * then lists the device's recordings, copies chosen recordings to a local folder, or deletes them,
 * and sends a reply dictionary back through SendData before closing. Listing and deleting go
 * through a RecordingFile obtained for the shared device and prepared with initDevice first.
 * Export copies each file with the device file system and streams progress messages while copying.
 * GetTracksObj and ToIPodTrackSize shape recording data for the reply, GetExportPath keeps export
 * targets under the destination folder, and GetMessageText maps message keys to display text from
 * a lazily built table.
 */
using LormeMex;
using LormeMex.CommonEnum;
using LormeMex.DataTypes;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers.Recordings;
using BriviTec.SysLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace MacIosService
{
    public class VoiceMemosService : ServiceBase
    {     
        public VoiceMemosService()
        {
        }        

        /// <summary>
        /// Runs the command found under "Command"; unknown commands produce no reply. Most replies
        /// carry "Command", "Udid" and a "state" of "ok" or "off".
        /// </summary>
        public override void RendMessge()
        {
            // Locks on the instance so that two calls on the same service never work on the device
            // or the reply at once.
            lock (this)
            {
                try
                {
                    // A payload that is not a string-keyed dictionary, or has no command, is
                    // ignored without a reply.
                    Dictionary<string, object> dicValue = this.Receive() as Dictionary<string, object>;

                    if (dicValue != null && HastCommand(dicValue))
                    {
                        string commands = dicValue["Command"].ToString();

                        LogMessager.WriteInfo("voiceSeverce:" + commands);

                        if (commands == "GetVoiceMemos")
                        {
                            #region Get DB Files

                            Dictionary<object, object> result = new Dictionary<object, object>();
                            result.Add("Command", "GetVoiceMemos");
                            result.Add("Udid", device.DeviceInfo.SerialNumberForHashing);


                            // initDevice is called right after GetRecordingFile and before any
                            // recording access; both the list and delete paths keep this order.
                            RecordingFile recfile = RecordingFile.GetRecordingFile(device);
                            recfile.initDevice(device);
                            
                             
                            // When the recording database check fails, the reply holds only
                            // Command, Udid and "state" = "off", with no track list.
                            if (!recfile.CheckRecordingDB())
                            {
                                result.Add("state", "off");
                                // Close runs only when SendData reports success.
                                if (this.SendData(result))
                                { this.Close(); }
                            }
                            else
                            {
                                // A null list still sends a reply, but it has no "Trackslist" key.
                                List<RecordingEntry> re = recfile.GetRecordingFile(true);

                                if (re != null)
                                {
                                    GetTracksObj(result, re);
                                }
                                if (this.SendData(result))
                                { this.Close(); }
                            }

                            #endregion
                        }
                        else if (commands == "ExportVoiceMemos")
                        {
                            #region Export

                            Dictionary<object, object> result = new Dictionary<object, object>();
                            result.Add("Command", "ExportVoiceMemos");
                            // pathList and DBId grow in step, so index n in both describes the
                            // same exported file.
                            result["pathList"] = new List<object>();
                            result["DBId"] = new List<object>();

                            // Each source entry is keyed by the export base name; its value is a
                            // dictionary whose first entry maps a database id (key) to the file
                            // path on the device (value). Only that first entry is used.
                            Dictionary<string, object>  newValueSource=dicValue["source"] as Dictionary<string, object>;
                            string destination= dicValue["destination"].ToString();

                            // Each progress callback is sent as its own message with "state" =
                            // "FileCopy" and the byte counts as strings, ahead of the final reply.
                            FileCopyProgressHandler OnProgress = (fileLength, bytesTransferred, byteCopy) =>
                            {
                                Dictionary<object, object> progress = new Dictionary<object, object>();
                                progress.Add("Command", "ExportVoiceMemos");
                                progress.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                progress.Add("byteCopy", byteCopy.ToString());
                                progress.Add("fileLength", fileLength.ToString());
                                progress.Add("state", "FileCopy");
                                this.SendData(progress);
                            };

                            foreach (var res in newValueSource)
                            {
                                Dictionary<string, object> reValue = res.Value as Dictionary<string, object>;
                               
                                // The target name is the source key plus the extension of the
                                // device path, for example key "12" and path ".../a.m4a" give
                                // "12.m4a" in the destination.
                                if (!File.Exists(GetExportPath(destination, res.Key.ToString() + Path.GetExtension(reValue.First().Value.ToString()))))
                                {
                                    string PathOut = GetExportPath(destination, res.Key.ToString() + Path.GetExtension(reValue.First().Value.ToString()));
                                    // The handler is attached only for this one copy and removed
                                    // afterwards, so later copies do not raise it twice.
                                    device.FileSystem.FileCopyProgress += OnProgress;
                                    // An exception here is not caught locally; it reaches the
                                    // outer catch, which sends an error through SendErr and
                                    // closes.
                                    device.FileSystem.CopyFileFromDevice(reValue.First().Value.ToString(), PathOut);
                                    device.FileSystem.FileCopyProgress -= OnProgress;
                                    (result["pathList"] as List<object>).Add(PathOut);
                                    (result["DBId"] as List<object>).Add(reValue.First().Key);
                                }
                                else
                                {
                                    // When the plain name is taken, suffixes (0), (1), … are tried
                                    // in order until a free name is found, for example "12.m4a"
                                    // existing gives "12(0).m4a", and if that exists too,
                                    // "12(1).m4a".
                                    int i = 0;                                   
                                    while (true)
                                    {

                                        // GetExportPath throws UnauthorizedAccessException when
                                        // the combined name escapes the destination; that reaches
                                        // the outer catch rather than the local one.
                                        string PathOut = GetExportPath(destination, res.Key.ToString() + "(" + i + ")" + Path.GetExtension(reValue.First().Value.ToString()));

                                        if (!File.Exists(PathOut))
                                        {
                                            try
                                            {
                                                (result["pathList"] as List<object>).Add(PathOut);
                                                (result["DBId"] as List<object>).Add(reValue.First().Key);
                                                // The path and id were recorded before this copy, so
                                                // a failed copy still leaves them in the failure
                                                // reply.
                                                device.FileSystem.FileCopyProgress += OnProgress;
                                                device.FileSystem.CopyFileFromDevice(reValue.First().Value.ToString(), PathOut);
                                                device.FileSystem.FileCopyProgress -= OnProgress;

                                                break;
                                            }
                                            catch (SystemException esf)
                                            {
                                                // A SystemException during a suffixed copy ends the
                                                // whole export: the reply carries "state" = "off",
                                                // the exception message and the lists built so far,
                                                // and the remaining sources are skipped.
                                                result.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                result.Add("state", "off");
                                                result.Add("msg", esf.Message);
                                                this.SendData(result);
                                                this.Close();
                                                return;
                                            }
                                        }
                                        i++;
                                    }

                                }
                            }

                            // Udid and state are added only here at the end, so the success reply
                            // always follows every progress message.
                            result.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            result.Add("state", "ok");
                            this.SendData(result);
                            this.Close();

                            #endregion
                        }
                        else if (commands == "DeleteVoiceMemos")
                        {
                            #region Del
                            Thread.Sleep(300);

                            LormeMex.CommonEnum.Nodes nodes;

                            // Unrecognised node names fall back to Category_Voicemail inside
                            // ToNodes.
                            nodes = this.ToNodes(dicValue["nodes"].ToString());

                            LogMessager.WriteInfo("1111");

                            // dbidlist and pathlist are paired by position; a missing list throws
                            // at Count and lands in the outer catch.
                            List<object> dbidList = dicValue["dbidlist"] as List<object>;
                            string[] dbidstr = new string[dbidList.Count];
                            for (int i = 0; i < dbidList.Count; i++)
                            {
                                dbidstr[i] = dbidList[i].ToString();
                            }

                            LogMessager.WriteInfo("3333");

                            List<object> pathList = dicValue["pathlist"] as List<object>;
                            string[] pathliststr = new string[pathList.Count];
                            for (int i = 0; i < pathList.Count; i++)
                            {
                                pathliststr[i] = pathList[i].ToString();

                            }


                            // Each id is parsed as an int and mapped to the path at the same
                            // index, for example ids ["5","9"] with paths ["a","b"] give {5:"a",
                            // 9:"b"}. A non-numeric id, a repeated id, or a path list shorter than
                            // the id list throws a SystemException, so nothing is deleted and an
                            // error is sent instead.
                            Dictionary<int, string> dic = new Dictionary<int, string>();
                            for (int j = 0; j < dbidstr.Length; j++)
                            {
                                dic.Add(int.Parse(dbidstr[j]), pathliststr[j]);
                            }

                            RecordingFile recfile = RecordingFile.GetRecordingFile(device);
                            recfile.initDevice(device);
                            // DeleteRecording gets the whole id-to-path map at once; the "ok"
                            // reply is sent only after it returns without throwing.
                            recfile.DeleteRecording(device.iPhoneObject, dic);


                            LogMessager.WriteInfo("444");


                            Dictionary<object, object> result = new Dictionary<object, object>();
                            result.Add("Command", "DeleteVoiceMemos");
                            result.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                            result.Add("state", "ok");

                            this.SendData(result);
                            this.Close();

                            #endregion
                        }

                    }
                }
                catch (SystemException sysEx)
                {
                    // Every SystemException from any command ends here: it is logged, reported
                    // through SendErr and the connection is closed.
                    LogMessager.WriteDebug("RendMessge" + sysEx.Message);
                    this.SendErr(sysEx.Message);
                    this.Close();
                }
            }
        }
        /// <summary>
        /// Filled on the first GetMessageText call and reused afterwards.
        /// </summary>
        Dictionary<string, string> msglist;

        /// <summary>
        /// Returns the combined path, not the full one, only after checking that its full form
        /// starts with the destination's full path. An empty destination is checked against the
        /// current directory.
        /// </summary>
        private static string GetExportPath(string destination, string fileName)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(destination) ? "." : destination);
            // Appending a separator makes the prefix test match whole folder names only, for
            // example base "C:\Out\" does not accept "C:\Output\x".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string target = Path.Combine(destination, fileName);
            string full = Path.GetFullPath(target);
            // The comparison ignores case, so a difference only in letter case is treated as the
            // same folder.
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Export path is outside the destination folder.");
            return target;
        }

        /// <summary>
        /// Copies the recording's fields into a dictionary, skipping any empty string fields while
        /// always adding the non-string ones.
        /// </summary>
        private Dictionary<object, object> GetDicRec(RecordingEntry Entry)
        {
            Dictionary<object, object> dic = new Dictionary<object, object>();

            if (!String.IsNullOrEmpty(Entry.Name))
            {
                dic.Add("Name", Entry.Name);
            }
            if (!String.IsNullOrEmpty(Entry.Path))
            {
                dic.Add("Path", Entry.Path);
            }
            dic.Add("Pid", Entry.Pid);
            dic.Add("Recorded", Entry.Recorded);
            if (!String.IsNullOrEmpty(Entry.Recordingkey))
            {
                dic.Add("Recordingkey", Entry.Recordingkey);
            }
            if (!String.IsNullOrEmpty(Entry.Size))
            {
                dic.Add("Size", Entry.Size);
            }
            dic.Add("Size", Entry.Sizelength);
            if (!String.IsNullOrEmpty(Entry.Time))
            {
                dic.Add("Time", Entry.Time);
            }
            dic.Add("Timelength", Entry.Timelength);
            dic.Add("Z_PK", Entry.Z_PK);

            return dic;
        }

        /// <summary>
        /// Writes a "Trackslist" entry into the given reply, one dictionary per recording, in the
        /// same order as the source list.
        /// </summary>
        public void GetTracksObj(Dictionary<object, object> objValue1, List<RecordingEntry> sourceTracks)
        {
            // Any exception is swallowed, so the reply keeps the tracks added before the failing
            // one, and the rest are dropped.
            try
            {
                objValue1["Trackslist"] = new List<object>();
                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    Dictionary<object, object> track = new Dictionary<object, object>();

                    // FileIsExist is set to true for every track without checking the file.
                    track.Add("FileIsExist", true);

                    if (!string.IsNullOrEmpty(sourceTracks[i].Path))
                        track.Add("FilePath", sourceTracks[i].Path);
                    // The Size string is preferred; when it is null, Sizelength converted to a
                    // string is used instead.
                    if (sourceTracks[i].Size != null)
                    {
                        track.Add("IPodTrackSize", ToIPodTrackSize(sourceTracks[i].Size));
                    }
                    else
                    {
                        track.Add("IPodTrackSize", ToIPodTrackSize(sourceTracks[i].Sizelength.ToString()));
                    }
                    if (!string.IsNullOrEmpty(sourceTracks[i].Recordingkey))
                        track.Add("Recordingkey", sourceTracks[i].Recordingkey);
                    track.Add("Recorded", sourceTracks[i].Recorded.ToString());
                    track.Add("Z_PK", sourceTracks[i].Z_PK.ToString());

                    DateTime timelist;

                    // When Time cannot be parsed, timelist stays DateTime.MinValue, and that value
                    // goes into all three date fields.
                    DateTime.TryParse(sourceTracks[i].Time, out timelist);

                    track.Add("DateAdded", timelist);
                    track.Add("DateLastModified", timelist);
                    track.Add("DateLastPlayed", timelist);
                    track.Add("MediaTypeName", "VoiceMemo");
                    // DBId comes from Pid, while Z_PK is sent separately as a string.
                    track.Add("DBId", sourceTracks[i].Pid);
                    if (!string.IsNullOrEmpty(sourceTracks[i].Name))
                        track.Add("Title", sourceTracks[i].Name);

                    track.Add("Length", (sourceTracks[i].Timelength.ToString()));
                    (objValue1["Trackslist"] as List<object>).Add(track);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses the size as a byte count, where text that cannot be parsed counts as 0, and
        /// returns the three size views from IPodTrackSize. It returns null only when the input is
        /// null.
        /// </summary>
        private object ToIPodTrackSize(string size)
        {
            long x = 0;
            long.TryParse(size, out x);
            IPodTrackSize iPods = new IPodTrackSize(x);
            if (size != null)
                return new Dictionary<object, object>
                {
                    {"ByteCount", iPods.NewByteCount },
                    {"ReviseSize", iPods.ReviseSize },
                    {"TrackSizeMB", iPods.TrackSizeMB }
                };
            else
                return null;
        }

        /// <summary>
        /// Maps an exact, case-sensitive node name to its enum value; any other string, including
        /// an empty one, gives Category_Voicemail.
        /// </summary>
        private Nodes ToNodes(string s)
        {
            switch (s)
            {
                case "Category_Playlist": return Nodes.Category_Playlist;
                case "Category_AllMedia": return Nodes.Category_AllMedia;
                case "Category_iBooks": return Nodes.Category_iBooks;
                case "Category_Movies": return Nodes.Category_Movies;
                case "Category_Music": return Nodes.Category_Music;
                case "Category_MusicVideo": return Nodes.Category_MusicVideo;
                case "Category_HomeVideo": return Nodes.Category_HomeVideo;
                case "Category_PodCasts": return Nodes.Category_PodCasts;
                case "Category_Ringtone": return Nodes.Category_Ringtone;
                case "Category_TVShow": return Nodes.Category_TVShow;
                case "Category_VoiceMemos": return Nodes.Category_VoiceMemos;
                case "Category_Audiobook": return Nodes.Category_Audiobook;
                case "Category_FileSystem": return Nodes.Category_FileSystem;
                case "Category_Applications": return Nodes.Category_Applications;
                case "Category_iTunesLib": return Nodes.Category_iTunesLib;
                case "Category_iTunesU": return Nodes.Category_iTunesU;
                case "Category_Storage": return Nodes.Category_Storage;
                case "Category_Photos": return Nodes.Category_Photos;
                case "Category_Bookmark": return Nodes.Category_Bookmark;
                case "Category_Note": return Nodes.Category_Note;
                case "Category_Contact": return Nodes.Category_Contact;
                default: return Nodes.Category_Voicemail;
            }
        }

        /// <summary>
        /// Resolves a message key to text from msglist, falling back to the key itself when it is
        /// not in the table, and formats it with any arguments. For example, "ImportSync_id_1" with
        /// no arguments gives "Preparing Sync, Please wait...".
        /// </summary>
        public string GetMessageText(string message, params object[] parms)
        {
            Console.WriteLine(message);
            // The table is built once and kept in the field for later calls.
            if (msglist == null)
            {
                msglist = new Dictionary<string, string>();
                msglist.Add("ImportSync_id_1", "Preparing Sync, Please wait...");
                msglist.Add("ImportSync_id_20", "Preparing Transfer..");
                msglist.Add("ImportSync_id_2", "Device Preparing Data, Please wait...");
                msglist.Add("MSG_COM_Update_DataBase", "Updating database data, please wait…");
                
            }
            string mesg;
            // A params call with no arguments passes an empty array, not null, so it takes this
            // branch too. Only an explicit null array or an empty message goes to the else branch.
            if (parms != null && !string.IsNullOrEmpty(message))
            {
                // This key is replaced by the fixed text "MSG_Transfer_Success" instead of being
                // looked up.
                if (message == "MSG_COM_Transfer_Result")
                    mesg = "MSG_Transfer_Success";
                else
                {
                    try
                    {
                        // An unknown key throws KeyNotFoundException, which the catch turns into
                        // the key itself.
                        mesg =  msglist[message];
                    }
                    catch
                    {
                        mesg =  message;
                    }
                }

                if (string.IsNullOrEmpty(mesg))
                    mesg = message;

                // Formatting happens only when arguments were given, so text with braces passes
                // through unchanged otherwise.
                if (parms.Length > 0)
                    mesg = string.Format(mesg, parms);
            }
            else
            {
                // A null or empty message is returned as it is, without any lookup.
                mesg = message;
                if (!string.IsNullOrEmpty(mesg))
                {
                    try
                    {
                        mesg = msglist[message];
                    }
                    catch
                    {
                        mesg = message;
                    }
                }
            }
            return mesg;
        }
    }
}
