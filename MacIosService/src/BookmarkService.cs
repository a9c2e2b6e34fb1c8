/*
 * Handles bookmark requests for a device through a bookmark service made by InformationFactory.
 * "GetBookmark" returns every bookmark as a dictionary, or state "cloudOpen" when the service's
 * validity check returns true. "AllMedia" applies optional add, edit and delete batches from the
 * message in that order and echoes the added or edited bookmarks back. Each request ends with an
 * "ok" reply and Close, or with SendErr and Close.
 */
using System;
using System.Collections.Generic;
using LormeMex.Parsers.Information.Factory;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Service;
using LormeMex.Parsers.Information.Model;

namespace MacIosService
{
    public class BookmarkService : ServiceBase
    {
        
        /// <summary>
        /// Runs one request under a lock on this instance. A null message gets an error reply and
        /// is closed, but a message without a command gets no reply at all.
        /// </summary>
        public override void RendMessge()
        {
         
            lock (this)
            {
                try
                {
                    Dictionary<string, object> msg = this.Receive() as Dictionary<string, object>;
                    if (msg != null)
                    {
                        if (this.HastCommand(msg))
                        {
                            string command = msg["Command"].ToString();
                            if (command == "GetBookmark")
                            {
                                IServiceBookmark ServiceBookmark = InformationFactory.CreateServiceBookmark();
                                if (ServiceBookmark != null)
                                {
                                    ServiceBookmark.devicePod = this.device;


                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "GetBookmark");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                                    // The check returning true means bookmarks are not read; the
                                    // client then gets "cloudOpen" with no list.
                                    if (!ServiceBookmark.CheckBookmarkValid())
                                    {
                                        var datas = ServiceBookmark.QueryBookmarks();
                                        Service_Bookmark objd = ServiceBookmark.getBookmarkObject() as Service_Bookmark;
                                        if (datas != null)
                                        {
                                            // When the query returns null, the reply still goes
                                            // out as "ok", just without a "Trackslist" key.
                                            GetTracksObj(objValue, datas, objd);
                                        }
                                        objValue.Add("state", "ok");
                                    }
                                    else
                                    {
                                        objValue.Add("state", "cloudOpen");
                                    }
                                    if (this.SendData(objValue))
                                        this.Close();

                                }
                                else
                                {
                                    this.SendErr("CreateServiceBookmark fail");
                                    this.Close();
                                }

                            }
                            else if (command == "AllMedia")
                            {
                                IServiceBookmark ServiceBookmark = InformationFactory.CreateServiceBookmark();
                                if (ServiceBookmark != null)
                                {
                                    ServiceBookmark.devicePod = this.device;

                                    Dictionary<object, object> objValue = new Dictionary<object, object>();
                                    objValue.Add("Command", "AllMedia");
                                    objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                    Service_Bookmark _ServiceBookmark = ServiceBookmark.getBookmarkObject() as Service_Bookmark;

                                    // The add batch runs only when the created service is itself a
                                    // Service_Bookmark, because the progress event and the
                                    // converters live on that concrete type.
                                    if (msg.ContainsKey("AddTracks") && (ServiceBookmark is Service_Bookmark))
                                    {
                                        // Each progress callback from the insert sends a
                                        // "ProgressFileName" reply carrying the text the service
                                        // raised.
                                        LormeMex.Parsers.Information.Service.Service_Bookmark.AddBookmarksHandler BookmarkEvent = delegate(string msg1)
                                        {
                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            objValue1.Add("state", "ProgressFileName");
                                            objValue1.Add("fileName", msg1);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            this.SendData(objValue1);
                                        };


                                        Dictionary<string, object> objValue2 = msg["AddTracks"] as Dictionary<string, object>;

                                        // Keys from the message are converted to string keys
                                        // before the dictionary is turned into Bookmark objects.
                                        Dictionary<string, object> _objValue = _ServiceBookmark.ObjectKeyDictToStringKeyDict(objValue2);

                                        var ListBookmark = _ServiceBookmark.ConvertDictionaryToBookmarks(_objValue);

                                        if (ListBookmark.Count > 0)
                                        {
                                            // The handler is attached only around InsertBookmarks
                                            // and removed after it, so progress replies belong to
                                            // this request only.
                                            _ServiceBookmark.AddBookmarksEvent += BookmarkEvent;
                                            ServiceBookmark.InsertBookmarks(ListBookmark);
                                            _ServiceBookmark.AddBookmarksEvent -= BookmarkEvent;

                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            // The added bookmarks are echoed back under
                                            // "AddTracks", each batch in its own reply sent before
                                            // the final "ok".
                                            GetTracksObj(objValue1, ListBookmark, _ServiceBookmark);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            objValue1.Add("state", "AddTracks");
                                            this.SendData(objValue1);
                                        }
                                    }

                                    // Edits are applied after any adds in the same message and
                                    // echoed back with state "EditTracks".
                                    if (msg.ContainsKey("EditTracks"))
                                    {
                                        Dictionary<string, object> objValue2 = msg["EditTracks"] as Dictionary<string, object>;
                                        Dictionary<string, object> _objValue = _ServiceBookmark.ObjectKeyDictToStringKeyDict(objValue2);
                                        var ListBookmark = _ServiceBookmark.ConvertDictionaryToBookmarks(_objValue);
                                        if (ListBookmark.Count > 0)
                                        {
                                            ServiceBookmark.ModifyBookmarks(ListBookmark);
                                            Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                            objValue1.Add("Command", "AllMedia");
                                            GetTracksObj(objValue1, ListBookmark, _ServiceBookmark);
                                            objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                            objValue1.Add("state", "EditTracks");
                                            this.SendData(objValue1);
                                        }
                                    }

                                    if (msg.ContainsKey("DeleteTracks"))
                                    {
                                        Dictionary<string, object> objValue2 = msg["DeleteTracks"] as Dictionary<string, object>;
                                        Dictionary<string, object> _objValue = _ServiceBookmark.ObjectKeyDictToStringKeyDict(objValue2);
                                        var ListBookmark = _ServiceBookmark.ConvertDictionaryToBookmarks(_objValue);
                                        if (ListBookmark.Count > 0)
                                        {
                                            // Deletes run last and send no per-batch reply. Only
                                            // the final "ok" confirms them.
                                            ServiceBookmark.DeleteBookmarks(ListBookmark);
                                        }
                                    }

                                    objValue.Add("state", "ok");

                                    if (this.SendData(objValue))
                                        this.Close();

                                }
                                else
                                {
                                    // This error text is sent when the factory returns null here.
                                    this.SendErr("CreateServiceNote fail");
                                    this.Close();
                                }

                            }
                        }
                    }
                    else
                    {
                        // Reply to a null or non-dictionary message.
                        this.SendErr("包为空");
                        this.Close();

                    }

                }
                catch (SystemException ex)
                {
                    BriviTec.SysLog.LogMessager.WriteDebug("RendMessge" + ex.Message);
                    this.SendErr(ex.Message);
                    this.Close();
                }
            }
        }

        //获取协议中的书签值；
        public void GetTracksObj(Dictionary<object, object> objValue1, List<Bookmark> sourceTracks, Service_Bookmark serviceObj)
        {
            try
            {
                objValue1["Trackslist"] = new Dictionary<string, object>();
                Dictionary<string, object> dict = serviceObj.ConvertBookmarksToDictionary(sourceTracks);
                objValue1["Trackslist"] = dict;
            }
            catch
            {

            }

        }
    }
}
