/*
 * Wraps a device mobile-sync connection and checks whether iCloud is enabled for a data class.
 * ServiceParameter holds the domain and anchor strings that callers pass into the session methods.
 * MobieSyncBase needs ipod set first. OpenMobileSync stores a service in mobieSync, the session
 * and send methods act on that shared field, and CloseMobileSync stops the service and clears the
 * field. IsICloudOpen runs the whole open, read and close cycle itself and parses the device's
 * data-sync value as a plist.
 */
using BriviTec.Plist;
using BriviTec.SysLog;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LormeMex.Parsers.Information
{
    public class ServiceParameter
    {
        /// <summary>
        /// Static and writable, so reassigning one changes it for every later reader in the
        /// process.
        /// </summary>
        public static string BookmarkAnchor = "Bookmarks-Devcie-Anchor";
        public static string BookmarkDomain = "com.apple.Bookmarks";
        public static string CalendarsAnchor = "Calenders-Device-Anchor";
        public static string CalendarsDomain = "com.apple.Calendars";
        public static string ContactAnchor = "Contacts-Device-Anchor";
        public static string ContactDomain = "com.apple.Contacts";
        /// <summary>
        /// IsICloudOpen reads the device value stored under this key and parses it as a plist.
        /// </summary>
        public static string iCloudService = "com.apple.mobile.data_sync";
        public static string NoteAnchor = "Notes-Device-Anchor";
        public static string NoteDomain = "com.apple.Notes";

        public ServiceParameter()
        {
        }
    }
    public class MobieSyncBase
    {
        /// <summary>
        /// IsICloudOpen caches this lazily from ipod and then reuses it, so a later change to ipod
        /// does not replace it.
        /// </summary>
        private IPhone iphone = null;
        public IPod ipod;
        /// <summary>
        /// Shared by every session and send method; it is null until OpenMobileSync succeeds and
        /// null again after CloseMobileSync.
        /// </summary>
        public MobileSyncService mobieSync = null;
        private object lockMsg = new object();

        /// <summary>
        /// Close Mobie Sync
        /// </summary>
        public void CloseMobileSync()
        {
            // The null check makes the call idempotent: a second close, or a close without an
            // open, does nothing.
            if (mobieSync != null)
            {
                mobieSync.StopMobileSyncService();
                mobieSync = null;
            }
        }

        /// <summary>
        /// Delete Session
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        public void DeleteSession(string domainName, string anchor)
        {
            if (mobieSync != null)
            {
                // An empty or null domain or anchor turns the call into a silent no-op, as does a
                // closed service; InsertSession and ModifySession follow the same rule.
                if (!string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(anchor))
                {
                    mobieSync.StartDeleteSessionWithDomain(domainName, anchor);
                }
            }
        }

        /// <summary>
        /// End Session
        /// </summary>
        public void EndSession(string domain)
        {
            if (mobieSync != null)
            {
                // Unlike the start-session methods, this passes the domain on without an empty
                // check.
                mobieSync.EndSessionWidthDomain(domain);
            }
        }

        /// <summary>
        /// Scans the whole reply and returns the last element that is a Dictionary&lt;string,
        /// object&gt;. It returns null for a null or empty list, or when no element matches. For a
        /// reply of ["A", dict1, dict2] it returns dict2.
        /// </summary>
        public Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> dic = null;
            if (replyMessage != null && replyMessage.Count > 0)
            {
                foreach (object o in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(o.GetType()))
                    {
                        dic = (Dictionary<string, object>)o;
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Insert Session
        /// </summary>
        /// <param name="domainName">domain Name</param>
        /// <param name="anchor"></param>
        public void InsertSession(string domainName, string anchor)
        {
            if (mobieSync != null)
            {
                if (!string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(anchor))
                {
                    mobieSync.StartInsertSessionWithDomain(domainName, anchor);
                }
            }
        }

        /// <summary>
        /// Returns false at once, without opening or logging, when ipod is unset. Otherwise it
        /// always closes the sync service and logs before returning, even when the open failed.
        /// </summary>
        public bool IsICloudOpen(ServiceType serviceType)
        {
            if (ipod == null)
            {
                return false;
            }
            bool open = false;
            if (OpenMobileSync())
            {
                object object1 = null;
                Dictionary<string, object> result = null;

                try
                {
                    if (iphone == null)
                    {
                        iphone = ipod.iPhoneObject;
                    }
                    // The value is read as a plist XML string and parsed from its UTF-8 bytes. Any
                    // failure while reading or parsing leaves object1 null, which ends in false.
                    string sxml = iphone.CopyValueForStr(null, ServiceParameter.iCloudService);
                    object1 = PListReadWrite.readPlist(Encoding.UTF8.GetBytes(sxml));
                }
                catch
                {
                    object1 = null;
                }
                if (object1 != null)
                {
                    result = object1 as Dictionary<string, object>;
                }

                if (result != null && result.Keys.Count() > 0)
                {             
                    // The enum's name is used as the dictionary key, so a ServiceType value only
                    // matches a top-level key spelled exactly the same.
                    if (result.ContainsKey(serviceType.ToString()))
                    {
                        Dictionary<string, object> mails = (Dictionary<string, object>)result[serviceType.ToString()];
                        if (mails != null && mails.Count > 0)
                        {
                            List<object> AccountNames = null;
                            if (mails.ContainsKey("AccountNames"))
                            {
                                AccountNames = (List<object>)mails["AccountNames"];
                            }
                            // iCloud counts as open if the exact string "iCloud" appears in
                            // AccountNames; Sources is checked only when it does not.
                            if (AccountNames != null && AccountNames.Contains("iCloud"))
                            {
                                open = true;
                            }
                            if (!open)
                            {
                                List<object> Sources = null;
                                if (mails.ContainsKey("Sources"))
                                {
                                    Sources = (List<object>)mails["Sources"];
                                }
                                if ((Sources != null) && Sources.Contains("iCloud"))
                                {
                                    open = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    open = false;
                }
            }
            CloseMobileSync();
            LogMessager.WriteInfo(serviceType.ToString() + "iCloud Is Open:" + open.ToString());
            return open;
        }

        /// <summary>
        /// Modify Session
        /// </summary>
        /// <param name="domainName">Domain</param>
        /// <param name="anchor">Anchor</param>
        public void ModifySession(string domainName, string anchor)
        {
            if (mobieSync != null)
            {
                if (!string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(anchor))
                {
                    mobieSync.StartModifySessionWithDomain(domainName, anchor);
                }
            }
        }

        /// <summary>
        /// Each successful call replaces mobieSync with a new service and does not stop the earlier
        /// one, so pair each open with CloseMobileSync.
        /// </summary>
        public bool OpenMobileSync()
        {
            bool isOpen = false;
            if (ipod == null)
            {
                return isOpen;
            }
            IPhone IPhoneObject = ipod.iPhoneObject;
            if (IPhoneObject != null)
            {
                try
                {
                    mobieSync = IPhoneObject.CreateMobileSync();
                }
                catch
                {
                    // A failed create is logged and reported as false rather than thrown.
                    mobieSync = null;
                    LogMessager.WriteInfo("Open Mobile Sync Is Error.");
                }                    
                return (mobieSync != null);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Send Message Get Reply
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <returns></returns>
        public List<object> SendMessageGetReply(string SendMsg,bool waitingReply)
        {
            List<object> ReplyObj = null;
            byte[] returnMessage = null;
            // This uses mobieSync directly, so OpenMobileSync must have succeeded first.
            returnMessage = mobieSync.SendReciveMessage(SendMsg, waitingReply);
            
            if (returnMessage != null)
            {
                try
                {
                    // A reply that is not a plist array fails the cast; that is logged like a
                    // parse error and returns null.
                    ReplyObj = (List<object>)PListReadWrite.readPlist(returnMessage);
                }
                catch (Exception error)
                {
                    ReplyObj = null;
                    LogMessager.WriteInfo("Send Message Get Rely Is Error. Exception:" + error.Message);
                }
                return ReplyObj;
            }
            else
            {
                // When no reply arrives, this returns null after a 100 ms pause, which also paces
                // a caller that polls in a loop.
                System.Threading.Thread.Sleep(100);
                return ReplyObj;
            }
        }

        /// <summary>
        /// Start QuerySession
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public List<object> StartQuerySession(string domain)
        {
            // Returns null instead of throwing when no service is open.
            if (mobieSync == null)
            {
                return null;
            }
            else
            {
                return mobieSync.StartQuerySessionWithDomain(domain);
            }
        }
    }
}
