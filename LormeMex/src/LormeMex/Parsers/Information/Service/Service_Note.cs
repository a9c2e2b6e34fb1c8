/*
 * Reads, counts, inserts, modifies and deletes notes on a device through a mobile-sync session.
 * Every operation opens the sync service, starts a session for the note domain, exchanges plist
 * messages, ends the session and closes the service. The write operations build their message with
 * PrepareNotesPlist and serialize it with PListReadWrite.writeXml. ConvertNoteToDictionary and
 * ConvertDictionaryToNotes translate between Note objects and the keyed record dictionaries those
 * messages carry. Insert rewrites note keys before sending and then swaps in the keys the device
 * replies with, and ModifyNotes falls back to delete-then-insert when its reply is missing or
 * marked as a deleted connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using LormeMex.CommonEnum;  
using BriviTec.SysLog;
using BriviTec.Plist;

namespace LormeMex.Parsers.Information.Service
{
    public class Service_Note:MobieSyncBase, IServiceNote, INoteBase
    {
        /// <summary>
        /// Holds the record dictionary read by the most recent QueryNotes call, keyed by note key.
        /// Each query replaces it rather than merging into it.
        /// </summary>
        private Dictionary<string, Object> AllNotesDict = new Dictionary<string,object>();     
        
        public delegate void AddNoteHandler(string message);
        /// <summary>
        /// Raised once per note, with that note's subject, when ConvertNoteToDictionary runs in
        /// insert mode. It fires before that note's record is built and is not raised for modify.
        /// </summary>
        public event AddNoteHandler AddNoteEvent;
        
        public bool CheckNoteValid()
        {
            return IsICloudOpen(ServiceType.Notes);
        }        

        public object getNoteObject()
        {
            return this;
        }

        /// <summary>
        /// Builds one Note per dictionary entry and uses the entry key as NoteKey. An entry whose
        /// value is not a string-keyed dictionary still yields a Note that carries only the
        /// constructor's values plus that key. A null or empty input gives an empty list, never
        /// null.
        /// </summary>
        public List<Note> ConvertDictionaryToNotes(Dictionary<string, Object> noteDict)
        {
            List<Note> notes = new List<Note>();

            if (noteDict != null && noteDict.Count != 0)
            { 
                foreach(var record in noteDict)
                {
                    Note note = new Note();
                    // Overwrites the random key that the Note constructor generated.
                    note.NoteKey = record.Key;
                    Dictionary<string, Object> noteDetails = new Dictionary<string, object>();
                    if (record.Value != null && record.Value is Dictionary<string, Object>) 
                    { 
                        noteDetails = (Dictionary<string, Object>)(record.Value);
                    
                        if (noteDetails != null)
                        { 
                            foreach(string key in noteDetails.Keys)
                            {
                                if (key != null)
                                {
                                    // Unrecognised keys are ignored. Fields absent from the record
                                    // keep the constructor's values, such as ContentType
                                    // text/html. A value of another runtime type makes the cast
                                    // throw InvalidCastException, which is not caught here.
                                    switch (key)
                                    { 
                                        case "subject":
                                            note.Subject = noteDetails[key] != null ? (string)noteDetails[key] : "";
                                            break;
                                        case "author":
                                            note.Author = noteDetails[key] != null ? (string)noteDetails[key] : "";
                                            break;
                                        case "content":
                                            note.Content = noteDetails[key] != null ? (string)noteDetails[key] : "";
                                            break;
                                        case "dateCreated":
                                            // A null date falls back to DateTime.Now in local
                                            // time, whereas the constructor's default is built
                                            // from UtcNow.
                                            note.DateCreated = noteDetails[key] != null ? (DateTime)noteDetails[key] : DateTime.Now;
                                            break;   
                                        case "com.apple.syncservices.RecordEntityName":
                                            note.RecordEntityName = noteDetails[key] != null ? (string)noteDetails[key] : "";
                                            break;
                                        case "dateModified":
                                            note.DateModified = noteDetails[key] != null ? (DateTime)noteDetails[key] : DateTime.Now;
                                            break;
                                        case "contentType":
                                            note.ContentType = noteDetails[key] != null ? (string)noteDetails[key] : "";
                                            break;                                     
                                    }                                
                                }
                            }

                        }                     

                    }
                    notes.Add(note);
                }
            }
            return notes;
        }

        /// <summary>
        /// Adds d seconds to 2001-01-01 00:00 after converting that base to local time. Appending
        /// seven zeros multiplies by 10,000,000 ticks per second, so d = 60 gives one minute past
        /// the converted base. A negative d makes the string unparseable for long.Parse only when
        /// the sign lands wrongly; large d overflows the parse.
        /// </summary>
        public DateTime ConvertLongDateTime(long d)
        {
            DateTime dt = new DateTime(2001, 1, 1, 0, 0, 0);
            dt = TimeZone.CurrentTimeZone.ToLocalTime(dt);//转换为当前时区时间
            long lTime = long.Parse(d + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dt.Add(toNow);
        }

        /// <summary>
        /// Turns each note into a record dictionary keyed by NoteKey. The entity name is always
        /// written as com.apple.notes.Note, whatever note.RecordEntityName holds. Author and
        /// content are omitted when null or empty, and contentType only when it is null. If two
        /// notes end up with the same key, Dictionary.Add throws ArgumentException.
        /// </summary>
        public Dictionary<string, object> ConvertNoteToDictionary(List<Note> notesConverted, bool isInsert)
        { 
            Dictionary<string, Object> notesDict = new Dictionary<string, object>();
            
            foreach(Note note in notesConverted)
            {
                if (isInsert && AddNoteEvent != null)
                {
                    AddNoteEvent(note.Subject);
                }     

                Dictionary<string, Object> dictContent = new Dictionary<string, Object>();
                if (!string.IsNullOrEmpty(note.Author))
                {
                    dictContent.Add("author", note.Author);
                } 
                
                dictContent.Add("com.apple.syncservices.RecordEntityName", "com.apple.notes.Note");

                if(!string.IsNullOrEmpty(note.Content))
                {
                    dictContent.Add("content", note.Content);
                }
                if (note.ContentType != null)
                {
                    dictContent.Add("contentType", note.ContentType);
                }

                dictContent.Add("dateCreated", note.DateCreated);

                dictContent.Add("dateModified", note.DateModified);

                // A subject entry is written only when the note has a subject. Insert mode sends
                // that subject as it is, while modify mode replaces it with the first 20
                // characters of the content, or with Sunshine when the content is empty. For
                // example, content "Buy milk and eggs today please" gives the subject "Buy milk
                // and eggs to".
                string subject = "";
                if(!string.IsNullOrEmpty(note.Subject))
                {   
                    if (isInsert)
                    {
                        dictContent.Add("subject", note.Subject);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(note.Content))
                        {
                            if (note.Content.Length > 20)
                            {
                                subject = note.Content.Substring(0, 20);
                            }
                            else
                            {
                                subject = note.Content;
                            }
                        }
                        else
                        {
                            subject = "Sunshine";
                        }
                        dictContent.Add("subject", subject);
                    }
                
                }
                 
                // Insert mode raises the numeric tail of the key by one and writes the result back
                // to the note, so Note/41 becomes Note/42. InsertNotes later looks up the reply
                // with this rewritten key. Split always returns at least one element, so the parse
                // always runs, and a non-numeric tail throws FormatException.
                if (isInsert)
                {
                    string[] keySplit = note.NoteKey.Split('/');
                    if (keySplit.Length != 0)
                    { 
                        int keyFirst = Convert.ToInt32(keySplit[keySplit.Length - 1]) + 1;
                        note.NoteKey = "Note/" + keyFirst.ToString();
                    }
                }

                notesDict.Add(note.NoteKey, dictContent);                

            }   
            
            return notesDict;
        }

        /// <summary>
        /// Sends delete records in a delete session and returns true in every case, including when
        /// the service fails to open. The device reply is not inspected, and CloseMobileSync runs
        /// on both branches.
        /// </summary>
        public bool DeleteNotes(List<Note> notes)
        {   
            string dataToSend = "";
            if (OpenMobileSync())
            {
                DeleteSession(ServiceParameter.NoteDomain, ServiceParameter.NoteAnchor);
                List<Object> tmpList = PrepareNotesPlist(notes, InformationOperationType.Delete);

                dataToSend = PListReadWrite.writeXml(tmpList);

                SendMessageGetReply(dataToSend, true);
                EndSession(ServiceParameter.NoteDomain);
            }
            else
            {
                LogMessager.WriteInfo("Open Notes Mobile Sycn Service Is Error.");
            }
            CloseMobileSync();
            return true;            
        }

        /// <summary>
        /// Sends the notes as new records and copies the key the device reports for each one back
        /// onto the note. Any exception makes it close the service and return false.
        /// </summary>
        public bool InsertNotes(List<Note> notes)
        {
            try
            {
                string dataToSend = "";
                if (OpenMobileSync())
                {
                    InsertSession(ServiceParameter.NoteDomain, ServiceParameter.NoteAnchor);
                    List<Object> tmpList = PrepareNotesPlist(notes, InformationOperationType.Insert);
                    dataToSend = PListReadWrite.writeXml(tmpList);
                    List<Object> replyFromIpod = SendMessageGetReply(dataToSend, true);
                    if (replyFromIpod != null)
                    {
                        // Only the last reply element is read, as a map from the key each note was
                        // sent under to the key the device assigned. A note missing from that map
                        // makes the indexer throw KeyNotFoundException, which the catch turns into
                        // false. A null or empty key leaves the sent key in place.
                        Dictionary<string, Object> dictReplyFromIpod = replyFromIpod.Last() as Dictionary<string, Object>;
                        if (dictReplyFromIpod != null)
                        {
                            for (int i = 0; i < notes.Count; i++)
                            {
                                string syncId = dictReplyFromIpod[notes[i].NoteKey] as string;
                                if (!String.IsNullOrEmpty(syncId))
                                {
                                    notes[i].NoteKey = syncId;
                                }
                            }
                        }
                    }
                    EndSession(ServiceParameter.NoteDomain);
                }
                else
                {
                    LogMessager.WriteInfo("Open Notes Mobile Sycn Service Is Error.");
                }
            }
            catch
            {
                CloseMobileSync();
                return false;
            }            
            CloseMobileSync();
            return true;
        }

        /// <summary>
        /// If the service fails to open, nothing else happens. If the modify reply is null or
        /// contains the connection-deleted marker, the service is closed first and the change is
        /// then replayed as DeleteNotes followed by InsertNotes, each of which opens and closes the
        /// service itself. After that fallback the notes carry the device's new keys. The method
        /// always returns true.
        /// </summary>
        public bool ModifyNotes(List<Note> notes)
        {
            List<Object> replyFromIPod = null;
            string dataToSend = "";
            bool IscloudOpenNow = true;
            if (OpenMobileSync())
            {                
                ModifySession(ServiceParameter.NoteDomain, ServiceParameter.NoteAnchor);

                List<Object> tmpList = PrepareNotesPlist(notes, InformationOperationType.Modify);

                dataToSend = PListReadWrite.writeXml(tmpList);

                replyFromIPod = SendMessageGetReply(dataToSend, true);
                EndSession(ServiceParameter.NoteDomain);

                // List.Contains compares whole elements, so the marker matches only a reply
                // element equal to this string, not one that merely contains it.
                if (replyFromIPod==null || replyFromIPod.Contains("Connection is being deleted"))
                {
                    IscloudOpenNow = false;
                }
            }
            CloseMobileSync();
            
            if (!IscloudOpenNow)
            {
                DeleteNotes(notes);
                InsertNotes(notes);
            }
            
            return true;
        }

        /// <summary>
        /// Builds a five-element message: the command name, the note domain, the record dictionary,
        /// false, and then the empty-parameter marker. Delete maps each key to that marker, and a
        /// repeated key simply overwrites the earlier one. An operation type not listed here sends
        /// an empty dictionary.
        /// </summary>
        public List<object> PrepareNotesPlist(List<Note> notes, InformationOperationType operationType)
        { 
            List<Object> fList = new List<object>();
            fList.Add("SDMessageProcessChanges");
            fList.Add(ServiceParameter.NoteDomain);

            Dictionary<string, Object> dictReResult = new Dictionary<string, object>();

            switch(operationType)
            { 
                case InformationOperationType.Insert:
                    dictReResult = ConvertNoteToDictionary(notes, true);
                    break;
                case InformationOperationType.Delete:
                    foreach(var note in notes)
                    { 
                        dictReResult[note.NoteKey] = "___EmptyParameterString___";
                    }
                    
                    break;
                case InformationOperationType.Modify:
                    dictReResult = ConvertNoteToDictionary(notes, false);
                    break;
            }
            fList.Add(dictReResult);
            fList.Add(false);

            fList.Add("___EmptyParameterString___");  

            return fList;
        }

        /// <summary>
        /// Stores the record dictionary from the first query reply, then resends mobieSync.SendMsg
        /// until a reply is null or its first element is SDMessageDeviceReadyToReceiveChanges.
        /// Replies received inside that loop are not added to AllNotesDict, so only the first
        /// reply's records are converted. Returns null, not an empty list, when the service fails
        /// to open.
        /// </summary>
        public List<Note> QueryNotes()
        {
            List<Note> notes = null;
            if (OpenMobileSync())
            {
                List<Object> replyFromIpod = StartQuerySession(ServiceParameter.NoteDomain);
                Dictionary<string, Object> notesDict = GetDictionaryFromReply(replyFromIpod);

                AllNotesDict = notesDict;
                do
                {
                    replyFromIpod = SendMessageGetReply(mobieSync.SendMsg, true);
                } while (replyFromIpod != null && replyFromIpod[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges");

                EndSession(ServiceParameter.NoteDomain);
                notes = ConvertDictionaryToNotes(AllNotesDict);
            }
            else
            {
                LogMessager.WriteInfo("Open Notes Mobile Sycn Service Is Error.");
            }
            CloseMobileSync();
            return notes;
        }

        /// <summary>
        /// Counts records without converting them. When the reply holds several dictionaries, the
        /// loop keeps the last one; a null reply or one with no dictionary gives 0.
        /// </summary>
        public int QueryNotesCount()
        {
            int reCountVal = 0;
            if (OpenMobileSync())
            {
                List<object> replyFromIpod = StartQuerySession(ServiceParameter.NoteDomain);
                Dictionary<string, Object> notesDict = null;

                if (replyFromIpod != null && replyFromIpod.Count > 0)
                {
                    foreach (var item in replyFromIpod)
                    {
                        if (typeof(Dictionary<string, Object>).IsAssignableFrom(item.GetType()))
                        {
                            notesDict = (Dictionary<string, Object>)item;
                        }
                    }
                }
                reCountVal = notesDict != null ? notesDict.Count : 0;
                EndSession(ServiceParameter.NoteDomain);
            }
            else
            {
                LogMessager.WriteInfo("Open Notes Mobile Sycn Service Is Error.");
            }
            CloseMobileSync();
            return reCountVal;
        }

        public IPod devicePod
        {
            get { return ipod; }
            set { ipod = value; }
        }
    }
}
