/*
 * Handles note requests for a device. "GetNote" reads every note and returns it as a list of
 * dictionaries. "AllMedia" applies note additions, edits and deletions sent by the client. Both
 * commands get a note service from InformationFactory, attach the current device to it, and
 * convert data at the edges: GetNotesFromDicts turns client dictionaries into Note models, and
 * GetTracksObj turns models back into reply dictionaries. A null packet gets an error reply;
 * SystemExceptions are logged, sent through SendErr, and the service is closed.
 */
using System;
using LormeMex.Parsers.Information;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Factory;
using System.Collections.Generic;
using LormeMex.Parsers.Information.Service;
using BriviTec.SysLog;
using LormeMex.Parsers.Information.Model;
using System.Windows.Forms;
namespace MacIosService
{
    public class NoteService : ServiceBase
    {

        /// <summary>
        /// 接收客户端发送的通知
        /// </summary>
        public override void RendMessge()
        {
            // Serializes requests on this instance, so two packets never drive the shared device
            // and connection at the same time.
            lock (this)
            {
                try
                {
                    Dictionary<string, object> dictResult = Receive() as Dictionary<string, object>;
                    if (dictResult != null)
                    {
                        if (HastCommand(dictResult))
                        {

                            // The two commands are checked by separate ifs. Any other command
                            // sends no reply and does not call Close.
                            string cmd = dictResult["Command"].ToString();
                            #region 用户现有的通知
                            if (cmd == "GetNote")
                            {
                                IServiceNote noteService = InformationFactory.CreateServiceNote();
                                if (noteService != null)
                                {
                                    // ArtworkPath must be present even though the listing does not
                                    // depend on it; a missing key throws KeyNotFoundException,
                                    // which the outer catch handles.
                                    string iconPath = dictResult["ArtworkPath"].ToString();
                                    noteService.devicePod = this.device;
                                    Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                    objValue1.Add("Command", cmd);
                                    objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                 
                                    // When CheckNoteValid returns false, the notes are queried and
                                    // the state is "ok". When it returns true, no list is built
                                    // and the state is "cloudOpen".
                                    if (!noteService.CheckNoteValid())
                                    {
                                        List<LormeMex.Parsers.Information.Model.Note> Noteslists = noteService.QueryNotes();
                                        // A null query result leaves Trackslist out of the reply
                                        // entirely; no empty list is added.
                                        if (Noteslists != null)
                                        {
                                            this.GetTracksObj(objValue1, Noteslists);
                                        }
                                        objValue1.Add("state", "ok");
                                    }
                                    else
                                    {
                                        objValue1.Add("state", "cloudOpen");
                                    }
                                    if (SendData(objValue1))
                                    {
                                        this.Close();
                                    }
                                }
                                else
                                {
                                    SendErr("CreateServiceNote fail");
                                    this.Close();
                                }

                            }
                            #endregion
                            #region
                            if (cmd == "AllMedia")
                            {
                                 
                                IServiceNote mediaService = InformationFactory.CreateServiceNote();
                                if (mediaService != null)
                                {
                                    mediaService.devicePod = this.device;
                                    Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                                    objValue2.Add("Command", cmd);
                                        objValue2.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    #region 添加曲目
                                    // Additions are applied only when the service is a
                                    // Service_Note, because the progress handler needs its
                                    // AddNoteEvent. If getNoteObject returns something other than
                                    // a Service_Note, note is null, and subscribing to it below
                                    // throws.
                                    if (dictResult.ContainsKey("AddTracks") && mediaService is Service_Note)
                                    {
                                        Service_Note note = mediaService.getNoteObject() as Service_Note;


                                        // During InsertNotes, each message raised by the note
                                        // object is forwarded at once as state "ProgressFileName".
                                        Service_Note.AddNoteHandler handler = (msg) =>
                                        {
                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            objValue1.Add("state", "ProgressFileName");
                                            objValue1.Add("fileName", msg);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            SendData(objValue1);
                                        };
                                        List<object> addTracks = dictResult["AddTracks"] as List<object>;
                                        List<LormeMex.Parsers.Information.Model.Note> Notelists = new List<LormeMex.Parsers.Information.Model.Note>();
                                        this.GetNotesFromDicts(addTracks, Notelists);
                                        if (Notelists.Count > 0)
                                        {
                                            // The handler is attached only around the insert, so
                                            // events from other inserts are not sent to this
                                            // client.
                                            note.AddNoteEvent += handler;
                                            mediaService.InsertNotes(Notelists);
                                            note.AddNoteEvent -= handler;
                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            // After the insert, the added notes are echoed back
                                            // with state "AddTracks".
                                            this.GetTracksObj(objValue1, Notelists);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            objValue1.Add("state", "AddTracks");
                                            SendData(objValue1);
                                        }



                                    }
                                    #endregion
                                    #region 同步曲目
                                    // Additions, edits and deletions run in that fixed order, and
                                    // each runs only when its key is present and yields at least
                                    // one note.
                                    if (dictResult.ContainsKey("EditTracks"))
                                    {
                                        List<object> editTracks = dictResult["EditTracks"] as List<object>;
                                        List<LormeMex.Parsers.Information.Model.Note> Notelists = new List<LormeMex.Parsers.Information.Model.Note>();
                                        this.GetNotesFromDicts(editTracks, Notelists);
                                        if (Notelists.Count > 0)
                                        {
                                            mediaService.ModifyNotes(Notelists);
                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            this.GetTracksObj(objValue1, Notelists);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            // Edited notes are echoed with the same "AddTracks"
                                            // state that additions use.
                                            objValue1.Add("state", "AddTracks");
                                            SendData(objValue1);
                                        }

                                    }
                                    #endregion
                                    #region 删除曲目
                                    if (dictResult.ContainsKey("DeleteTracks"))
                                    {
                                        List<object> deleteTracks = dictResult["DeleteTracks"] as List<object>;

                                        List<LormeMex.Parsers.Information.Model.Note> Notelists = new List<LormeMex.Parsers.Information.Model.Note>();
                                        this.GetNotesFromDicts(deleteTracks, Notelists);
                                        if (Notelists.Count > 0)
                                        {
                                            // Deleted notes are not echoed; the client only
                                            // receives the final "ok".
                                            mediaService.DeleteNotes(Notelists);


                                        }
                                    }
                                    #endregion
                                    // One final "ok" follows whichever change sets were applied.
                                    // Close runs only when that send succeeds.
                                    objValue2.Add("state", "ok");
                                    if (this.SendData(objValue2))
                                    {
                                        this.Close();
                                    }
                                }
                                else
                                {
                                    SendErr("CreateServiceNote fail");
                                    this.Close();
                                }
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        this.SendErr("包为空");
                        this.Close();
                    }
                }
                catch (SystemException se)
                {
                    LogMessager.WriteDebug("RendMessge" + se.Message);
                    this.SendErr(se.Message);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Appends one Note to the caller's list for each element of dicts. Every element must be a
        /// Dictionary&lt;string, object&gt;; otherwise the as-cast gives null and ContainsKey
        /// throws. Keys that are missing leave the Note's default values in place.
        /// </summary>
        public void GetNotesFromDicts(List<object> dicts,List<LormeMex.Parsers.Information.Model.Note> notes)
        {
            foreach (object di in dicts)
            {
                LormeMex.Parsers.Information.Model.Note note = new LormeMex.Parsers.Information.Model.Note();
                Dictionary<string, object> temobj = di as Dictionary<string, object>;
                if (temobj.ContainsKey("Author"))
                {
                    note.Author = temobj["Author"].ToString();
                }
                if (temobj.ContainsKey("RecordEntityName"))
                {
                    note.RecordEntityName = temobj["RecordEntityName"].ToString();
                }
                if (temobj.ContainsKey("Content"))
                {
                    note.Content = temobj["Content"].ToString();
                }
                if (temobj.ContainsKey("ContentType"))
                {
                    note.ContentType = temobj["ContentType"].ToString();
                }
                if (temobj.ContainsKey("DateCreated"))
                {
                    object objss = temobj["DateCreated"];
                  
                        // DateCreated and DateModified are unboxed directly, so the values must
                        // already be boxed DateTime; a string or any other type throws
                        // InvalidCastException.
                        note.DateCreated = (DateTime)objss;
                  
                }
                if (temobj.ContainsKey("DateModified"))
                {
                    object obsj = temobj["DateModified"];
               
                        note.DateModified = (DateTime)obsj;
                   
                }
                if (temobj.ContainsKey("Title"))
                {
                    // The client's "Title" key maps to Subject, and GetTracksObj maps it back the
                    // same way.
                    note.Subject = temobj["Title"].ToString();
                }
                if (temobj.ContainsKey("NoteKey"))
                {
                    note.NoteKey = temobj["NoteKey"].ToString();
                }
                if (temobj.ContainsKey("NID"))
                {
                    note.NID = temobj["NID"].ToString();
                }
                if (temobj.ContainsKey("CreatedDate"))
                {
                    double p = 0;
                    // TryParse uses the current culture, and its failure leaves 0; for example
                    // "abc" becomes 0 and "12.5" becomes 12.5.
                    double.TryParse(temobj["CreatedDate"].ToString(), out p);
                    note.CreatedDate = p;
                }
                if (temobj.ContainsKey("ModifiedDate"))
                {
                    double p = 0;
                    double.TryParse(temobj["ModifiedDate"].ToString(), out p);
                    note.ModifiedDate = p;
                }
                notes.Add(note);
            }
        }
        /// <summary>
        /// Replaces Trackslist in the reply with one dictionary per note. FileIsExist,
        /// RecordEntityName "com.apple.notes.Note" and MediaTypeName "Note" are fixed values.
        /// Author, Content, Title and NoteKey are left out when null or empty, while ContentType is
        /// left out only when null. NID and both DateTime values are always included, and
        /// CreatedDate and ModifiedDate are sent as strings. Any exception stops the loop silently
        /// and keeps the entries built so far.
        /// </summary>
        public void GetTracksObj(Dictionary<object, object> objValue1, List<LormeMex.Parsers.Information.Model.Note> sourceTracks)
        {
            try
            {
                objValue1["Trackslist"] = new List<object>();

                for (int i = 0; i < sourceTracks.Count; i++)
                {
                    Dictionary<object, object> objValue2 = new Dictionary<object, object>();
                    objValue2.Add("FileIsExist", true);
                    if (!String.IsNullOrEmpty(sourceTracks[i].Author))
                    {
                        objValue2.Add("Author", sourceTracks[i].Author);
                    }
                    objValue2.Add("RecordEntityName", "com.apple.notes.Note");
                    if (!String.IsNullOrEmpty(sourceTracks[i].Content))
                    {
                        objValue2.Add("Content", sourceTracks[i].Content);
                    }
                    if (sourceTracks[i].ContentType != null)
                    {
                        objValue2.Add("ContentType", sourceTracks[i].ContentType);
                    }
                    objValue2.Add("DateCreated", sourceTracks[i].DateCreated);
                    objValue2.Add("DateModified", sourceTracks[i].DateModified);
                    if (!String.IsNullOrEmpty(sourceTracks[i].Subject))
                    {
                        objValue2.Add("Title", sourceTracks[i].Subject);
                    }
                    if (!String.IsNullOrEmpty(sourceTracks[i].NoteKey))
                    {
                        objValue2.Add("NoteKey", sourceTracks[i].NoteKey);
                    }
                    objValue2.Add("NID", sourceTracks[i].NID);
                    objValue2.Add("CreatedDate",sourceTracks[i].CreatedDate.ToString());
                    objValue2.Add("ModifiedDate", sourceTracks[i].ModifiedDate.ToString());
                    objValue2.Add("MediaTypeName", "Note");
                    (objValue1["Trackslist"] as List<object>).Add(objValue2);

                }
            }
            catch
            {

            }
        }
    }
}
