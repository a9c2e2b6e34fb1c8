/*
 * Handles calendar requests for a device through a calendar service made by InformationFactory.
 * "GetCalendar" returns every calendar event as a dictionary, or state "cloudOpen" when the
 * service's validity check returns true. "AllMedia" applies optional add, edit and delete batches
 * from the message, in that order, through the concrete Service_Calendar and echoes added or
 * edited events back. Each request ends with an "ok" reply and Close, or with SendErr and Close.
 */
using LormeMex.Parsers.Information;
using LormeMex.Parsers.Information.Factory;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using LormeMex.Parsers.Information.Service;
using System;
using System.Collections.Generic;



namespace MacIosService
{
    public class CalendarService : ServiceBase
    {
        
        /// <summary>
        /// Runs one request under a lock on this instance. A null message is answered with an error
        /// and closed. A message without a command gets no reply and no Close.
        /// </summary>
        public override void RendMessge()
        {
          
            lock (this)
            {
                try
                {
                    Dictionary<string, object> msg = this.Receive() as Dictionary<string, object>;
                    if(msg!=null)
                    {
                        if (this.HastCommand(msg))
                        {
                            string command = msg["Command"].ToString();
                        if (command == "GetCalendar")
                        {
                                
                                IServiceCalendar serviceCalendar = InformationFactory.CreateServiceCalendar();
                            if (serviceCalendar!=null)
                            {
                                serviceCalendar.devicePod = this.device;
                         
                                Dictionary<object, object> objValue = new Dictionary<object, object>();
                                // The reply's "Command" echoes the incoming command string, here
                                // always "GetCalendar".
                                objValue.Add("Command", command);
                                objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                // The check returning true means events are not read; the client
                                // then gets "cloudOpen" with no list.
                                if (!serviceCalendar.CheckCalendarValid())
                                {
                                    var datas = serviceCalendar.QueryCalendar();
                                    Service_Calendar objd = serviceCalendar.getCalendarObject() as Service_Calendar;
                                    if (datas != null)
                                    {
                                        // A null query result still gives an "ok" reply, just
                                        // without a "Trackslist" key.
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
                                // Sent when the factory returns null. The text names a note
                                // service although this is the calendar branch.
                                this.SendErr("CreateServiceNote fail");
                                this.Close();  
                            }
                               
                            }
                         else if (command == "AllMedia")
                                {
                                    IServiceCalendar serviceCalendar = InformationFactory.CreateServiceCalendar();
                                    if (serviceCalendar != null)
                                    {
                                        serviceCalendar.devicePod = this.device; 
                          
                                        Dictionary<object, object> objValue = new Dictionary<object, object>(); 
                                        objValue.Add("Command", "AllMedia"); 
                                        objValue.Add("Udid", device.DeviceInfo.SerialNumberForHashing); 
                                       
                                        Service_Calendar _ServiceCalendar = serviceCalendar.getCalendarObject() as Service_Calendar;

                                        // Adds run only when the created service is itself a
                                        // Service_Calendar, since the progress event and
                                        // converters belong to that type.
                                        if (msg.ContainsKey("AddTracks") && (serviceCalendar is Service_Calendar))
                                        {
                                            // Each progress callback from InsertCalendars sends
                                            // one "ProgressFileName" reply carrying the text the
                                            // service raised.
                                            LormeMex.Parsers.Information.Service.Service_Calendar.AddCalendarsHandler CalendarEvent = delegate(string msg1)
                                            {
                                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                                objValue1.Add("Command", "AllMedia");
                                                objValue1.Add("state", "ProgressFileName");
                                                objValue1.Add("fileName", msg1);
                                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                this.SendData(objValue1);
                                            };


                                            Dictionary<string, object> objValue2 = msg["AddTracks"] as Dictionary<string, object>;

                                            Dictionary<string, object> _objValue = _ServiceCalendar.ObjectKeyDictToStringKeyDict(objValue2);

                                            // Add, edit and delete batches all convert their
                                            // dictionaries with the same second argument, true.
                                            var ListTracks = _ServiceCalendar.ConvertDictionaryToEventCalenders(_objValue, true);

                                            if (ListTracks.Count > 0)
                                            {
                                                // The handler is attached only around
                                                // InsertCalendars and removed after, so later
                                                // requests do not send stray progress replies.
                                                _ServiceCalendar.AddCalendarsEvent += CalendarEvent;
                                                serviceCalendar.InsertCalendars(ListTracks);
                                                _ServiceCalendar.AddCalendarsEvent -= CalendarEvent;

                                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                                objValue1.Add("Command", "AllMedia");
                                                GetTracksObj(objValue1, ListTracks, _ServiceCalendar);
                                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                // Added events are echoed back in their own
                                                // "AddTracks" reply before the final "ok".
                                                objValue1.Add("state", "AddTracks");
                                                this.SendData(objValue1);
                                            }
                                        }

                                        if (msg.ContainsKey("EditTracks"))
                                        {
                                            Dictionary<string, object> objValue2 = msg["EditTracks"] as Dictionary<string, object>;
                                            Dictionary<string, object> _objValue = _ServiceCalendar.ObjectKeyDictToStringKeyDict(objValue2);
                                            var ListTracks = _ServiceCalendar.ConvertDictionaryToEventCalenders(_objValue, true);
                                            if (ListTracks.Count > 0)
                                           
                                            {
                                                // The second argument to ModifyCalendars is passed
                                                // as null. The edited events are then echoed with
                                                // state "EditTracks".
                                                serviceCalendar.ModifyCalendars(ListTracks,null);
                                                Dictionary<object, object> objValue1 = new Dictionary<object, object>();
                                                objValue1.Add("Command", "AllMedia");
                                                GetTracksObj(objValue1, ListTracks, _ServiceCalendar);
                                                objValue1.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                objValue1.Add("state", "EditTracks");
                                                this.SendData(objValue1);
                                            }
                                        }

                                        if (msg.ContainsKey("DeleteTracks"))
                                        {
                                            Dictionary<string, object> objValue2 = msg["DeleteTracks"] as Dictionary<string, object>;
                                            Dictionary<string, object> _objValue = _ServiceCalendar.ObjectKeyDictToStringKeyDict(objValue2);
                                            var ListTracks = _ServiceCalendar.ConvertDictionaryToEventCalenders(_objValue, true);
                                            if (ListTracks.Count > 0)
                                            {
                                                // Deletions run after adds and edits and send no
                                                // reply of their own; the final "ok" covers them.
                                                serviceCalendar.DeleteCalendars(ListTracks);
                                            }
                                        }

                                        // This "ok" is sent after every batch present in the
                                        // message has been handled. It is followed by Close only
                                        // if the send succeeds.
                                        objValue.Add("state", "ok");

                                        if (this.SendData(objValue))
                                            this.Close();

                                    }
                                    else
                                    {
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

        //获取协议中的日程值；
        public void GetTracksObj(Dictionary<object, object> objValue1, List<CalendarEvent> sourceTracks, Service_Calendar serviceObj)
        {
            try
            {
                objValue1["Trackslist"] = new Dictionary<string, object>();
                Dictionary<string, object> dict = serviceObj.ConvertCalendarEventToDictionary(sourceTracks);
                objValue1["Trackslist"] = dict;
            }
            catch  
            {
               
            }
        }
    }
}
