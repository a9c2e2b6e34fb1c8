/*
 * Answers contact, group and message-backup requests for one connected iOS device. RendMessge
 * takes one request dictionary from Receive and branches on its "Command" string. Each branch
 * creates a contact service from InformationFactory, binds it to the inherited device, runs the
 * device call, and returns an object-keyed reply through SendData; Close follows a successful
 * final send. Incoming contacts pass through ConversionObj and the To… readers into entities.
 * Outgoing contacts pass through the Add… writers and ConversionContactsbj back into dictionaries,
 * and every key the readers look up is one those writers emit.
 */
using LormeMex;
using CommonEnum = LormeMex.CommonEnum;
using LormeMex.Parsers.Information.Factory;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Service;
using LormeMex.Transfer.MediaTrans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using LormeMex.Parsers.Information;
using IPhoneConnector;

namespace MacIosService
{
    /// <summary>
    /// Uses Receive, HastCommand, SendData, SendErr, Close, the device field and the
    /// CloseWithCreateService flag from its base class. This class declares no fields of its own,
    /// so anything a request builds lives in locals of RendMessge or in the closures it creates.
    /// </summary>
    public class ContactsService : ServiceBase
    {
        /// <summary>
        /// 处理消息
        /// </summary>
        public override void RendMessge()
        {
            // Serializes requests on this service instance. The SyncSms branch keeps holding this
            // lock while it waits for its handlers to finish.
            lock (this)
            {
                // The catch below handles any SystemException from the branches. That includes bad
                // casts, missing dictionary keys and null references from a malformed request.
                // Each of these is logged, sent back as an error and followed by Close.
                try
                {
                    // A request that is not a string-keyed dictionary becomes null here and gets
                    // the "empty packet" error.
                    Dictionary<string, object> obj = Receive() as Dictionary<string, object>;
                    if (obj != null)
                    {
                        // When HastCommand returns false, the request falls through every branch.
                        // Nothing is sent and Close is not called on that path.
                        if (HastCommand(obj))
                        {
                            // Commands are matched by exact, case-sensitive string comparison. A
                            // name that matches no branch below, such as "getcontactslist", sends
                            // nothing and makes no Close call.
                            string command = obj["Command"].ToString();
                            // The listing reply is built in Dic. It gets Command and Udid first,
                            // then either Contactslist (plus GroupList when groups exist) or a
                            // cloudOpen state. It is sent once, at the end of the branch.
                            if (command == "GetContactsList")
                            {
                               
                                // Each branch makes its own instance from the factory and binds it
                                // to the current device before any call.
                                IServiceContact Instance = InformationFactory.CreateServiceContact();
                                // A null instance from the factory ends this branch with no reply
                                // and no Close call.
                                if (Instance != null)
                                {
                                    // ImgPath is read before the iCloud check, so a request
                                    // without it fails even when cloud sync is on.
                                    string ImgPath = obj["ImgPath"].ToString();
                                    // devicePod is assigned before any other call on the instance.
                                    // Every branch below uses the same order, so the service works
                                    // against the device this request arrived for.
                                    Instance.devicePod = device;
                                    // Reply dictionaries are keyed by object, while incoming
                                    // requests are read as Dictionary<string, object>. Both shapes
                                    // appear side by side throughout this method.
                                    Dictionary<object, object> Dic = new Dictionary<object, object>();
                                    Dic.Add("Command", "GetContactsList");
                                    // Every reply carries the command name and the device's
                                    // SerialNumberForHashing, so the client can match the reply to
                                    // its device.
                                    Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                                    // When cloud sync is on, no contacts are read. The reply
                                    // carries only state "cloudOpen" and has no Contactslist.
                                    if (Instance.CheckIsIcloudOpen() == false)
                                    {
                                        // The list is created before the query, so the reply
                                        // includes an empty Contactslist even when QueryContacts
                                        // returns null.
                                        Dic["Contactslist"] = new List<object>();

                                        // The n-th entity returned here becomes the n-th
                                        // dictionary in Contactslist, so order is preserved. A
                                        // null result skips the copy loop, the group section and
                                        // the Clear call, and leaves the empty list already placed
                                        // in the reply.
                                        List<LormeMex.Parsers.Information.ContactEntity> AllContacts = Instance.QueryContacts();

                                        if (AllContacts != null)
                                        {
                                            for (int i = 0; i < AllContacts.Count; i++)
                                            {
                                                // Dicc holds only the fields that have a value. A
                                                // client reading the reply has to treat a missing
                                                // key the same as an empty field.
                                                Dictionary<object, object> Dicc = new Dictionary<object, object>();
                                                if (AllContacts[i].Birthday.HasValue)
                                                {
                                                    // The boxed DateTime value goes into the reply, not
                                                    // a formatted string. ConversionObj's cast on
                                                    // "Birthday" expects that same boxed form when a
                                                    // contact comes back.
                                                    Dicc.Add("Birthday", AllContacts[i].Birthday.Value);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].CompanyName))
                                                {
                                                    // Like every string field here, CompanyName first
                                                    // passes string.IsNullOrEmpty. A value that is an
                                                    // empty string on the device therefore looks the
                                                    // same to the client as one that was never set.
                                                    Dicc.Add("CompanyName", AllContacts[i].CompanyName);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].Department))
                                                {
                                                    Dicc.Add("Department", AllContacts[i].Department);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].DisplayAsCompany))
                                                {
                                                    // DisplayAsCompany is passed through as the string
                                                    // the entity holds. Nothing here interprets it, and
                                                    // ConversionObj reads it back with ToString.
                                                    Dicc.Add("DisplayAsCompany", AllContacts[i].DisplayAsCompany);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].FirstName))
                                                {
                                                    Dicc.Add("FirstName", AllContacts[i].FirstName);
                                                }
                                                // The Yomi fields are separate keys from the names
                                                // they belong to. A contact may carry one without
                                                // the other, because each is written on its own
                                                // test.
                                                if (!string.IsNullOrEmpty(AllContacts[i].FirstNameYomi))
                                                {
                                                    Dicc.Add("FirstNameYomi", AllContacts[i].FirstNameYomi);
                                                }
                                                // A photo is written only when the key has no
                                                // characters that are invalid in a file name. This
                                                // keeps the key from adding separators to the path.
                                                // A null or empty key also passes, and gives a file
                                                // named ".png".
                                                if (AllContacts[i].Image != null && IsPlainFileName(AllContacts[i].Key))
                                                {

                                                    // For example, ImgPath "C:\img" and key "12" give
                                                    // "C:\img/12.png". The reply sends this path, not
                                                    // the image bytes.
                                                    string imgpath_tmp = ImgPath + "/" + AllContacts[i].Key + ".png";
                                                    // FileMode.Create overwrites an earlier photo saved
                                                    // under the same key.
                                                    FileStream filename = new FileStream(imgpath_tmp, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                                                    // The whole byte array is written in one call. A
                                                    // zero-length Image is not null, so it still creates
                                                    // an empty .png file and reports that file's path.
                                                    filename.Write(AllContacts[i].Image, 0, AllContacts[i].Image.Length);
                                                    // Close releases the file handle before the path
                                                    // goes into the reply. The file is therefore fully
                                                    // written before SendData runs at the end of the
                                                    // branch.
                                                    filename.Close();
                                                    // "Image" in this reply holds the saved path string.
                                                    // On incoming requests ConversionObj reads the same
                                                    // key into ImagePath, and ConversionContactsbj later
                                                    // sends ImagePath back under "Image".
                                                    Dicc.Add("Image", imgpath_tmp);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].JobTitle))
                                                {
                                                    Dicc.Add("JobTitle", AllContacts[i].JobTitle);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].Key))
                                                {
                                                    // Key is the value matched against group members
                                                    // below, and the one used for the photo file name
                                                    // above. The edit and delete replies echo the
                                                    // incoming Key values.
                                                    Dicc.Add("Key", AllContacts[i].Key);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].LastName))
                                                {
                                                    Dicc.Add("LastName", AllContacts[i].LastName);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].LastNameYomi))
                                                {
                                                    Dicc.Add("LastNameYomi", AllContacts[i].LastNameYomi);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].MiddleName))
                                                {
                                                    Dicc.Add("MiddleName", AllContacts[i].MiddleName);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].Nickname))
                                                {
                                                    Dicc.Add("Nickname", AllContacts[i].Nickname);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].Notes))
                                                {
                                                    Dicc.Add("Notes", AllContacts[i].Notes);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].RecordEntityName))
                                                {
                                                    // RecordEntityName is sent with each contact, but
                                                    // ConversionObj does not read it when contacts come
                                                    // back in a request.
                                                    Dicc.Add("RecordEntityName", AllContacts[i].RecordEntityName);
                                                }

                                                // RowID is always sent, even when it is zero. The
                                                // string fields are sent only when non-empty.
                                                Dicc.Add("RowID", AllContacts[i].RowID);
                                                if (!string.IsNullOrEmpty(AllContacts[i].Suffix))
                                                {
                                                    Dicc.Add("Suffix", AllContacts[i].Suffix);
                                                }
                                                if (!string.IsNullOrEmpty(AllContacts[i].Title))
                                                {
                                                    Dicc.Add("Title", AllContacts[i].Title);
                                                }

                                                // Each list key appears only when the contact has at
                                                // least one entry of that kind.
                                                AddContactKeyValueEntity(AllContacts[i].EmailAddressList, Dicc, "EmailAddressList");
                                                // IM entries have a writer of their own because they
                                                // carry Service, UID and User instead of Value. All
                                                // list writers add their key only when the list has
                                                // entries.
                                                AddContactIMEntity(AllContacts[i].IMList, Dicc, "IMList");
                                                AddContactKeyValueEntity(AllContacts[i].PhoneNumberList, Dicc, "PhoneNumberList");
                                                AddContactKeyValueEntity(AllContacts[i].RelatedNameList, Dicc, "RelatedNameList");
                                                AddContactKeyValueEntity(AllContacts[i].UrlList, Dicc, "UrlList");
                                                AddContactAddressEntity(AllContacts[i].AddressLit, Dicc, "AddressLit");
                                                // Dates have a writer of their own because their
                                                // Value is a nullable DateTime rather than a string.
                                                // The value is sent as a boxed DateTime.
                                                AddContactDateEntity(AllContacts[i].DateList, Dicc, "DateList");


                                                (Dic["Contactslist"] as List<object>).Add(Dicc);
                                            }

                                            // Groups are attached only when the contact query
                                            // returned a list. An empty group set adds no
                                            // GroupList key.
                                            if (Instance.GroupList != null && Instance.GroupList.Count > 0)
                                            {

                                                Dic["GroupList"] = new List<object>();
                                                // Groups are copied in GroupList order. Each group's
                                                // dictionary goes into the reply first, and then its
                                                // members are matched against all contacts already
                                                // in Contactslist.
                                                for (int i = 0; i < Instance.GroupList.Count; i++)
                                                {
                                                    Dictionary<object, object> Dicc = new Dictionary<object, object>();
                                                    if (!string.IsNullOrEmpty(Instance.GroupList[i].GroupName))
                                                    {
                                                        // GroupName and GroupId are each written only when
                                                        // non-empty. A group with neither still adds a
                                                        // dictionary, possibly an empty one, to GroupList.
                                                        Dicc.Add("GroupName", Instance.GroupList[i].GroupName);
                                                    }
                                                    if (!string.IsNullOrEmpty(Instance.GroupList[i].GroupId))
                                                    {
                                                        Dicc.Add("GroupId", Instance.GroupList[i].GroupId);
                                                    }
                                                    // A group with no members gets no "members" key.
                                                    if (Instance.GroupList[i].members.Count > 0)
                                                    {
                                                        // Member values go into the reply as the objects
                                                        // GroupList holds, with no ToString. The matching
                                                        // below compares their string forms instead.
                                                        List<object> fenzhubj = new List<object>();
                                                        Dicc.Add("members", fenzhubj);
                                                        for (int ig = 0; ig < Instance.GroupList[i].members.Count; ig++)
                                                        {
                                                            fenzhubj.Add(Instance.GroupList[i].members[ig]);
                                                        }
                                                    }
                                                    (Dic["GroupList"] as List<object>).Add(Dicc);



                                                    // This links contacts to the group being added. The
                                                    // contact's Key and the member value are compared by
                                                    // their string forms.
                                                    List<object> ListContact = Dic["Contactslist"] as List<object>;
                                                    // Every contact is checked against every member of
                                                    // the current group. The work is contacts times
                                                    // members for each group, repeated over all groups.
                                                    for (int n = 0; n < ListContact.Count; n++)
                                                    {
                                                        // Every entry in Contactslist is one of the Dicc
                                                        // dictionaries built above, so this as-cast yields a
                                                        // dictionary.
                                                        Dictionary<object, object> tmpContact = ListContact[n] as Dictionary<object, object>;
                                                        for (int m = 0; m < Instance.GroupList[i].members.Count; m++)
                                                        {
                                                            // Comparing ToString forms lets a numeric member
                                                            // match a string key. For example, member 12 and Key
                                                            // "12" both become "12" and match.
                                                            if (tmpContact["Key"].ToString() == Instance.GroupList[i].members[m].ToString())
                                                            {
                                                                // Each match assigns a new dictionary, so a contact
                                                                // found in several groups ends with the last one
                                                                // processed. A contact in group A and then group B
                                                                // ends with B in GroupInfo.
                                                                Dictionary<object, object> tmpfenzhu = new Dictionary<object, object>();
                                                                // GroupInfo holds a single group per contact.
                                                                tmpContact["GroupInfo"] = tmpfenzhu;
                                                                // GroupInfo uses the same empty-string tests as the
                                                                // group entry above, so both carry the same subset
                                                                // of GroupName and GroupId.
                                                                if (!string.IsNullOrEmpty(Instance.GroupList[i].GroupName))
                                                                {
                                                                    tmpfenzhu.Add("GroupName", Instance.GroupList[i].GroupName);
                                                                }
                                                                if (!string.IsNullOrEmpty(Instance.GroupList[i].GroupId))
                                                                {
                                                                    tmpfenzhu.Add("GroupId", Instance.GroupList[i].GroupId);
                                                                }
                                                            }
                                                        }
                                                    }



                                                }

                                            }

                                            // The contact entities are dropped once they have been
                                            // copied into the reply dictionaries.
                                            AllContacts.Clear();
                                            AllContacts = null;
                                           

                                        }
                                    }
                                    else
                                    {
                                        // This is the only case in the listing branch that sets a
                                        // state key. A normal listing reply carries no state at
                                        // all.
                                        Dic.Add("state", "cloudOpen");
                                    }

                                    // Close runs only after a successful send.
                                    if (SendData(Dic))
                                    {
                                        // If SendData fails, Close is skipped and the method
                                        // returns normally without sending an error reply.
                                        Close();
                                    }
                                }
                            }

                            else if (command == "AddGroupList")
                            {
                                // The direct cast throws if GroupList is missing or is not a list,
                                // and the catch below reports that.
                                List<object> AllGroupbj = (List<object>)obj["GroupList"];
                                // Because of the direct cast above, null here only means the
                                // GroupList key was present and held null. A missing key throws at
                                // the cast instead.
                                if (AllGroupbj != null)
                                {
                                    // ConversionGrobj returns null for an empty list. In that case
                                    // nothing is inserted and no reply is sent.
                                    List<GroupInfo> AllGroup = ConversionGrobj(AllGroupbj);
                                    // For a non-empty GroupList, ConversionGrobj builds one
                                    // GroupInfo per entry, filling GroupId, GroupName and members
                                    // only where they were sent.
                                    if (AllGroup != null)
                                    {
                                        IServiceContact Instance = InformationFactory.CreateServiceContact();
                                        Instance.devicePod = device;
                                        // The reply returns the groups as InsertGroup returned
                                        // them.
                                        AllGroup = Instance.InsertGroup(AllGroup);
                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "AddGroupList");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        // GroupList in this reply holds the GroupInfo objects
                                        // themselves, not dictionaries. SendData receives them in
                                        // that form.
                                        Dic.Add("GroupList", AllGroup);
                                        // The "ok" state is written only once InsertGroup has
                                        // returned. An exception inside InsertGroup goes to the
                                        // catch and produces an error reply instead.
                                        Dic.Add("state", "ok");

                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }
                                    }

                                }
                                else
                                {
                                    // This error is sent only when GroupList held null. A request
                                    // with no GroupList key fails at the cast and reports the
                                    // exception message through the catch instead.
                                    SendErr("分组为空");
                                }
                            }
                            else if (command == "UpdateGroupList")
                            {
                                // Update takes the same GroupList shape as AddGroupList and passes
                                // through the same ConversionGrobj mapping.
                                List<object> AllGroupbj = (List<object>)obj["GroupList"];
                                if (AllGroupbj != null)
                                {
                                    List<GroupInfo> AllGroup = ConversionGrobj(AllGroupbj);
                                    if (AllGroup != null)
                                    {
                                        IServiceContact Instance = InformationFactory.CreateServiceContact();
                                        Instance.devicePod = device;
                                        // UpdateGroup has no result. The reply is "ok" once the
                                        // call returns.
                                        Instance.UpdateGroup(AllGroup);
                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "UpdateGroupList");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        // An update reply echoes no groups. It holds only Command,
                                        // Udid and state.
                                        Dic.Add("state", "ok");

                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }
                                    }

                                }
                                else
                                {
                                    SendErr("分组为空");
                                }
                            }
                            else if (command == "SyncSms")
                            {

                                // This is the only branch that assigns the inherited
                                // CloseWithCreateService flag. The other commands leave it as it
                                // was.
                                CloseWithCreateService = false;
                                // The event starts unsignalled and is local to this request, so
                                // the WaitOne below blocks until one of the transfer handlers
                                // calls Set.
                                ManualResetEvent hand = new ManualResetEvent(false);
                                // Path names the message backup that is pushed to the device.
                                string tmpPath = obj["Path"].ToString();
                                // Both transfers in this branch use the same device and the same
                                // message node. Only the sync type differs: this one pushes to the
                                // device, the second empties and pulls.
                                AirSync iProgress = new AirSync(this.device, SyncCtrType.SyncFileToIpod, CommonEnum.Nodes.ConstantSms, null, tmpPath);
                                // The handler is declared first so that the lambda can refer to
                                // itself when it unsubscribes.
                                AbstractProgress.FileProgressCompleteHandle devProgress = null;
                                // This handler runs when the push reports completion. It starts
                                // the second transfer from inside the callback rather than from
                                // the request thread.
                                devProgress = new AbstractProgress.FileProgressCompleteHandle((messID, parms) =>
                                {
                                    // The handler unsubscribes before doing anything else, so a
                                    // repeated completion event cannot start a second pull.
                                    iProgress.FileProgressCompleteEvent -= devProgress;
                                    // There is a 500 ms pause between the push finishing and the
                                    // second transfer starting.
                                    Thread.Sleep(500);
                                    // The second transfer empties the PC-side copy and syncs the
                                    // messages back from the device.
                                    AirSync trit = new AirSync(this.device, SyncCtrType.EmptyAndSyncFileToPC, CommonEnum.Nodes.ConstantSms);
                                    // The finished handler receives the device wrapper, and the
                                    // phone connection used for the home screen restart is taken
                                    // from it.
                                    trit.SyncFinishedEvent += new AirSync.SyncFinishedHandler((iPod) =>
                                    {
                                        IPhone phone = iPod.iPhoneObject;
                                        // The home screen is restarted so the device reloads its
                                        // data after the push. The restart connection is closed
                                        // before the reply is sent.
                                        phone.InitRestartDeviceSpringBoard(true);
                                        phone.CloseRestartDeviceconnect();
                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "SyncSms");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        Dic.Add("state", "ok");
                                        // This reply is sent from the transfer's callback, not
                                        // from the request thread, which is still blocked in
                                        // WaitOne and still holds the lock.
                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }
                                        // Releases the WaitOne below. Both the finished handler
                                        // and the error handler must set the event.
                                        hand.Set();
                                    });
                                    // On a transfer error the reply carries state "FileError" and
                                    // msg "err" under the command name shown. The home screen is
                                    // not restarted on this path.
                                    trit.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler((messIDa, parmsa) =>
                                    {

                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "AddTracks");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        Dic.Add("state", "FileError");
                                        Dic.Add("msg", "err");

                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }

                                        // The error path also releases the waiting request thread.
                                        hand.Set();

                                    });
                                    // startProgress runs only after both the finished and the
                                    // error handlers are attached, so neither event can fire
                                    // before it has a listener.
                                    trit.startProgress();
                                });
                                // Subscribe before starting the transfer, so the completion event
                                // cannot be missed.
                                iProgress.FileProgressCompleteEvent += devProgress;
                                iProgress.startProgress();

                                // Blocks this request thread, which still holds the lock, until
                                // one of the handlers above sets the event.
                                hand.WaitOne();

                            } 
                            else if (command == "DeleteGroupList")
                            {
                                // Delete takes the same GroupList shape and the same converter as
                                // add and update.
                                List<object> AllGroupbj = (List<object>)obj["GroupList"];
                                if (AllGroupbj != null)
                                {
                                    List<string> deletedGroups = new List<string>();
                                    List<GroupInfo> AllGroup = ConversionGrobj(AllGroupbj);
                                    if (AllGroup != null)
                                    {
                                        IServiceContact Instance = InformationFactory.CreateServiceContact();
                                        Instance.devicePod = device;
                                        // DeleteGroup has no result. The reply is sent once the
                                        // call returns.
                                        Instance.DeleteGroup(AllGroup);

                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "DeleteGroupList");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        Dic.Add("GroupList", deletedGroups);
                                        Dic.Add("state", "ok");

                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }
                                    }

                                }
                                else
                                {
                                    SendErr("分组为空");
                                }
                            }
                            else if (command == "AddContactsList")
                            {
                                // Contacts arrive as a list of string-keyed dictionaries, which
                                // ConversionObj maps to entities.
                                List<object> AllContactsbj = (List<object>)obj["Contactslist"];
                                // Null here means the Contactslist key was present and held null.
                                // A missing key throws at the cast above and ends in the catch.
                                if (AllContactsbj != null)
                                {
                                    // ConversionObj returns null for an empty list.
                                    List<LormeMex.Parsers.Information.ContactEntity> AllContacts = ConversionObj(AllContactsbj);
                                    IServiceContact Instance = InformationFactory.CreateServiceContact();
                                    // A null factory result ends the branch with no reply and no
                                    // Close, the same as in the listing branch.
                                    if (Instance != null)
                                    {
                                        Instance.devicePod = device;
                                        // getContactObject exposes the concrete object behind the
                                        // interface, and the type test below reaches its
                                        // AddContactEvent through it.
                                        object obj1 = Instance.getContactObject();
                                        // Insertion and progress messages run only inside this
                                        // branch. Otherwise the reply echoes the converted input.
                                        if (obj1 is Service_Contact)
                                        {
                                            Service_Contact obj2 = obj1 as Service_Contact;
                                            // Sends one "progress" reply for each message raised
                                            // during insertion, before the final "ok" reply. These
                                            // sends do not close the connection.
                                            Service_Contact.AddContactHandler contactakkc = (msg) =>
                                            {
                                                Dictionary<object, object> Dica = new Dictionary<object, object>();
                                                Dica.Add("Command", "AddContactsList");
                                                Dica.Add("state", "progress");
                                                Dica.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                                // msg carries the handler's argument unchanged. The
                                                // client can tell these progress messages from the
                                                // final reply only by state "progress" versus "ok".
                                                Dica.Add("msg", msg);
                                                SendData(Dica);
                                            };
                                            // The handler is attached only for the length of
                                            // InsertContacts. Messages raised after that call do
                                            // not produce progress replies for this request.
                                            obj2.AddContactEvent += new Service_Contact.AddContactHandler(contactakkc);
                                            // The converted entities go to InsertContacts, and the
                                            // reply is built from its returned list.
                                            AllContacts = Instance.InsertContacts(AllContacts);
                                            // Removing with a new delegate of the same lambda
                                            // works because delegate equality compares target and
                                            // method.
                                            obj2.AddContactEvent -= new Service_Contact.AddContactHandler(contactakkc);
                                        }

                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "AddContactsList");
                                        // ImagePath and CID are echoed back, so the client can map
                                        // sent contacts to the stored ones.
                                        object Contactslist = ConversionContactsbj(AllContacts);
                                        // This Contactslist holds full contact dictionaries in the
                                        // ConversionContactsbj form. The edit and delete replies
                                        // return only lists of keys.
                                        Dic.Add("Contactslist", Contactslist);
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);
                                        Dic.Add("state", "ok");
                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }

                                    }
                                }
                                else
                                {
                                    // This branch and the other contact branches close right after
                                    // the error. The group branches do not.
                                    SendErr("联系人为空");
                                    Close();

                                }

                            }
                            else if (command == "EditContactsList")
                            {
                                List<object> AllContactsbj = (List<object>)obj["Contactslist"];
                                List<object> okedit = new List<object>();
                                if (AllContactsbj != null)
                                {
                                    // ConversionObj returns null for an empty list.
                                    List<LormeMex.Parsers.Information.ContactEntity> AllContacts = ConversionObj(AllContactsbj);

                                    // Each contact is modified in its own call, so one failure
                                    // does not hide the others. Only keys whose call returned true
                                    // go into the reply.
                                    for (int i = 0; i < AllContacts.Count; i++)
                                    {
                                        // A new factory instance is created and bound for each
                                        // contact, not once for the whole batch.
                                        IServiceContact Instance = InformationFactory.CreateServiceContact();
                                        if (Instance != null)
                                        {
                                            Instance.devicePod = device;
                                            // ModifyContacts takes a list, so each contact is
                                            // wrapped in a one-element list of its own.
                                            List<LormeMex.Parsers.Information.ContactEntity> Allcon = new List<LormeMex.Parsers.Information.ContactEntity>();
                                            Allcon.Add(AllContacts[i]);
                                            // A false result drops only that contact's key from
                                            // the reply. An exception thrown by the call stops the
                                            // loop and goes to the catch, and no "ok" reply is
                                            // sent.
                                            if (Instance.ModifyContacts(Allcon))
                                            {
                                                // For three contacts where only the second call
                                                // returns false, Contactslist in the reply holds the
                                                // first and third keys.
                                                okedit.Add(AllContacts[i].Key);
                                            }
                                        }
                                    }

                                    Dictionary<object, object> Dic = new Dictionary<object, object>();
                                    Dic.Add("Command", "EditContactsList");
                                    // Here Contactslist is a list of key strings, not contact
                                    // dictionaries as in the listing reply.
                                    Dic.Add("Contactslist", okedit);
                                    Dic.Add("state", "ok");
                                    Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                                    if (SendData(Dic))
                                    {
                                        Close();
                                    }

                                }
                                else
                                {
                                    SendErr("联系人为空");
                                    Close();
                                }
                            }
                            else if (command == "DeleteContactsList")
                            {

                                List<object> AllContactsbj = (List<object>)obj["Contactslist"];
                                if (AllContactsbj != null)
                                {
                                    List<object> okDelete = new List<object>();

                                    // Each entity gets Key and whatever other fields the request
                                    // entry held. Only the Key values are used for the reply
                                    // below.
                                    List<LormeMex.Parsers.Information.ContactEntity> AllContacts = ConversionObj(AllContactsbj);
                                    IServiceContact Instance = InformationFactory.CreateServiceContact();
                                    // A null factory result skips both the delete and the reply,
                                    // and Close is not called.
                                    if (Instance != null)
                                    {
                                        Instance.devicePod = device;
                                        // The result of DeleteContacts is not read.
                                        Instance.DeleteContacts(AllContacts);
                                        // The reply lists the key of every contact in the request.
                                        for (int i = 0; i < AllContacts.Count; i++)
                                        {
                                            // Keys are echoed in request order, one for each
                                            // converted contact.
                                            okDelete.Add(AllContacts[i].Key);
                                        }
                                        Dictionary<object, object> Dic = new Dictionary<object, object>();
                                        Dic.Add("Command", "DeleteContactsList");
                                        Dic.Add("Contactslist", okDelete);
                                        Dic.Add("state", "ok");
                                        Dic.Add("Udid", device.DeviceInfo.SerialNumberForHashing);

                                        if (SendData(Dic))
                                        {
                                            Close();
                                        }
                                    }
                                }
                                else
                                {
                                    SendErr("联系人为空");
                                    Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Sent when the request is not a dictionary. A dictionary that fails
                        // HastCommand gets no reply.
                        SendErr("包为空");
                        Close();
                    }
                }
                catch (System.SystemException e)
                {
                    // The log entry joins "RendMessge" and the exception message with no separator
                    // between them.
                    BriviTec.SysLog.LogMessager.WriteDebug("RendMessge" + e.Message);
                    // The client receives the raw exception message as its error text, whichever
                    // branch threw.
                    SendErr(e.Message);
                    // Close follows every caught exception, so a request that fails anywhere
                    // inside the try ends its connection.
                    Close();
                }
            }
        }



        /// <summary>
        /// True when the name can be used as a single file name. Null and empty count as plain.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            // A key such as "12" passes, and the photo is saved as "12.png". A key such as "a/b"
            // fails on every platform, because "/" is among the invalid file-name characters, so
            // no photo is written for it.
            return string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Maps incoming group dictionaries to GroupInfo. An empty list gives null, not an empty
        /// list. Each entry must be a Dictionary&lt;object, object&gt;, and its "members" value an
        /// object[].
        /// </summary>
        public List<GroupInfo> ConversionGrobj(List<object> list)
        {
            List<GroupInfo> AllGroup = null;
            // list must not be null, because Count is read directly. Every caller checks its
            // GroupList for null before calling.
            if (list.Count > 0)
            {
                AllGroup = new List<GroupInfo>();
                for (int n = 0; n < list.Count; n++)
                {
                    GroupInfo obj = new GroupInfo();

                    // Entries are read as Dictionary<string, object>. Any other type becomes null
                    // here, and the ContainsKey call below then throws into RendMessge's catch.
                    Dictionary<string, object> groupDic = list[n] as Dictionary<string, object>;




                    // Each field is guarded by ContainsKey. A group sent with only GroupName keeps
                    // GroupInfo's default GroupId.
                    if (groupDic.ContainsKey("GroupId"))
                    {
                        // GroupId and GroupName are kept only when present. Absent keys leave the
                        // GroupInfo defaults.
                        obj.GroupId = groupDic["GroupId"].ToString();
                    }
                    if (groupDic.ContainsKey("GroupName"))
                    {
                        obj.GroupName = groupDic["GroupName"].ToString();
                    }
                    if (groupDic.ContainsKey("members"))
                    {
                        // The members value is read as a List<object> and copied to an array
                        // before it is appended. A value of another type makes the as-cast null,
                        // and ToArray then throws.
                        object[] members = (groupDic["members"] as List<object>).ToArray();

                        for (int A = 0; A < members.Length; A++)
                        {
                            // Members are appended to the list the new GroupInfo already holds,
                            // which is not replaced.
                            obj.members.Add(members[A]);
                        }

                    }
                    // Groups keep request order. One GroupInfo is added for every incoming entry,
                    // even an entry with none of the three keys.
                    AllGroup.Add(obj);
                }

            }
            return AllGroup;
        }


        /// <summary>
        /// Builds the reply form of the contacts. It reads ImagePath and CID where the listing
        /// branch writes photos from Image bytes.
        /// </summary>
        private object ConversionContactsbj(List<LormeMex.Parsers.Information.ContactEntity> AllContacts)
        {

            // The result is a plain List<object> of object-keyed dictionaries, the same form the
            // listing branch builds for its Contactslist.
            List<object> Contactslist = new List<object>();
            // AllContacts must not be null here, because Count is read directly.
            for (int i = 0; i < AllContacts.Count; i++)
            {
                Dictionary<object, object> Dic = new Dictionary<object, object>();
                // Birthday is sent as the DateTime value only when one is set.
                if (AllContacts[i].Birthday.HasValue)
                {
                    // Birthday goes out as a boxed DateTime, the form ConversionObj's cast
                    // expects, so it survives a round trip through the client.
                    Dic.Add("Birthday", AllContacts[i].Birthday.Value);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].CompanyName))
                {
                    Dic.Add("CompanyName", AllContacts[i].CompanyName);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].Department))
                {
                    Dic.Add("Department", AllContacts[i].Department);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].DisplayAsCompany))
                {
                    Dic.Add("DisplayAsCompany", AllContacts[i].DisplayAsCompany);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].FirstName))
                {
                    Dic.Add("FirstName", AllContacts[i].FirstName);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].FirstNameYomi))
                {
                    Dic.Add("FirstNameYomi", AllContacts[i].FirstNameYomi);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].ImagePath))
                {
                    Dic.Add("Image", AllContacts[i].ImagePath);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].JobTitle))
                {
                    Dic.Add("JobTitle", AllContacts[i].JobTitle);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].Key))
                {
                    // Key and CID are both optional. A contact with neither still produces a
                    // dictionary, because RowID is added unconditionally below.
                    Dic.Add("Key", AllContacts[i].Key);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].CID))
                {
                    // CID is written only by this builder. The listing reply never includes it.
                    Dic.Add("CID", AllContacts[i].CID);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].LastName))
                {
                    Dic.Add("LastName", AllContacts[i].LastName);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].LastNameYomi))
                {
                    Dic.Add("LastNameYomi", AllContacts[i].LastNameYomi);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].MiddleName))
                {
                    Dic.Add("MiddleName", AllContacts[i].MiddleName);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].Nickname))
                {
                    Dic.Add("Nickname", AllContacts[i].Nickname);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].Notes))
                {
                    Dic.Add("Notes", AllContacts[i].Notes);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].RecordEntityName))
                {
                    Dic.Add("RecordEntityName", AllContacts[i].RecordEntityName);
                }
                // RowID is always included, as in the listing branch.
                Dic.Add("RowID", AllContacts[i].RowID);
                if (!string.IsNullOrEmpty(AllContacts[i].Suffix))
                {
                    Dic.Add("Suffix", AllContacts[i].Suffix);
                }
                if (!string.IsNullOrEmpty(AllContacts[i].Title))
                {
                    Dic.Add("Title", AllContacts[i].Title);
                }

                // The list writers run in the same order as in the listing branch, so both replies
                // give the client one layout for contact lists.
                AddContactKeyValueEntity(AllContacts[i].EmailAddressList, Dic, "EmailAddressList");
                AddContactIMEntity(AllContacts[i].IMList, Dic, "IMList");
                AddContactKeyValueEntity(AllContacts[i].PhoneNumberList, Dic, "PhoneNumberList");
                AddContactKeyValueEntity(AllContacts[i].RelatedNameList, Dic, "RelatedNameList");
                AddContactKeyValueEntity(AllContacts[i].UrlList, Dic, "UrlList");
                AddContactAddressEntity(AllContacts[i].AddressLit, Dic, "AddressLit");
                AddContactDateEntity(AllContacts[i].DateList, Dic, "DateList");


                Contactslist.Add(Dic);
            }
            return Contactslist;
        }





        /// <summary>
        /// Adds the IM entries under name only when there is at least one, so an empty or null list
        /// leaves the key out.
        /// </summary>
        private void AddContactIMEntity(List<ContactIMEntity> list, Dictionary<object, object> obj, string name)
        {
            if (list != null && list.Count > 0)
            {
                // One dictionary per IM entry is collected here, in the entity list's order, and
                // the list is added under name only after the loop.
                List<object> addcontactsKey = new List<object>();
                for (int i = 0; i < list.Count; i++)
                {
                    // Each entry gets its own dictionary even when all its fields are empty. The
                    // number of entries sent therefore equals the number in the entity list.
                    Dictionary<object, object> dicc = new Dictionary<object, object>();
                    // A category whose string form is "0" is left out. Any other value is sent by
                    // its enum name, which ToCategoryEnum reads back.
                    if (list[i].ContactCategory.ToString() != "0")
                    {
                        dicc.Add("ContactCategory", list[i].ContactCategory.ToString());
                    }
                    if (!string.IsNullOrEmpty(list[i].ContactKey))
                    {
                        dicc.Add("ContactKey", list[i].ContactKey);
                    }
                    if (!string.IsNullOrEmpty(list[i].Key))
                    {
                        dicc.Add("Key", list[i].Key);
                    }
                    if (!string.IsNullOrEmpty(list[i].Label))
                    {
                        dicc.Add("Label", list[i].Label);
                    }
                    if (!string.IsNullOrEmpty(list[i].RecordEntityName))
                    {
                        dicc.Add("RecordEntityName", list[i].RecordEntityName);
                    }
                    // Service, UID and User are the fields that set IM entries apart from the
                    // key-value entries, which carry Value instead.
                    if (!string.IsNullOrEmpty(list[i].Service))
                    {
                        dicc.Add("Service", list[i].Service);
                    }
                    if (!string.IsNullOrEmpty(list[i].UID))
                    {
                        dicc.Add("UID", list[i].UID);
                    }
                    if (!string.IsNullOrEmpty(list[i].User))
                    {
                        dicc.Add("User", list[i].User);
                    }
                    if (!string.IsNullOrEmpty(list[i].Type))
                    {
                        dicc.Add("Type", list[i].Type);
                    }
                    addcontactsKey.Add(dicc);
                }

                // Dictionary.Add throws if name is already present on the contact dictionary.
                obj.Add(name, addcontactsKey);
            }
        }


        /// <summary>
        /// Serves the email, phone, related-name and URL lists. The caller passes each list's own
        /// key name.
        /// </summary>
        private void AddContactKeyValueEntity(List<ContactKeyValueEntity> list, Dictionary<object, object> obj, string name)
        {
            // The rule matches the IM writer: a null or empty list adds no key under name.
            if (list != null && list.Count > 0)
            {
                List<object> addcontactsKey = new List<object>();
                for (int i = 0; i < list.Count; i++)
                {
                    Dictionary<object, object> dicc = new Dictionary<object, object>();
                    // For a phone entry whose category is Contact_PhoneNumber, the dictionary gets
                    // "ContactCategory" = "Contact_PhoneNumber".
                    if (list[i].ContactCategory.ToString() != "0")
                    {
                        dicc.Add("ContactCategory", list[i].ContactCategory.ToString());
                    }
                    if (!string.IsNullOrEmpty(list[i].ContactKey))
                    {
                        dicc.Add("ContactKey", list[i].ContactKey);
                    }
                    if (!string.IsNullOrEmpty(list[i].Key))
                    {
                        dicc.Add("Key", list[i].Key);
                    }
                    if (!string.IsNullOrEmpty(list[i].Label))
                    {
                        dicc.Add("Label", list[i].Label);
                    }
                    if (!string.IsNullOrEmpty(list[i].RecordEntityName))
                    {
                        dicc.Add("RecordEntityName", list[i].RecordEntityName);
                    }
                    if (!string.IsNullOrEmpty(list[i].Type))
                    {
                        dicc.Add("Type", list[i].Type);
                    }
                    // Value holds the entry's text, such as the email address or phone number, and
                    // is written only when non-empty.
                    if (!string.IsNullOrEmpty(list[i].Value))
                    {
                        dicc.Add("Value", list[i].Value);
                    }
                    addcontactsKey.Add(dicc);
                }

                obj.Add(name, addcontactsKey);

            }
        }


        /// <summary>
        /// Same shape as the key-value form, except Value is a nullable DateTime.
        /// </summary>
        private void AddContactDateEntity(List<ContactDateEntity> list, Dictionary<object, object> obj, string name)
        {
            if (list != null && list.Count > 0)
            {
                List<object> addcontactsKey = new List<object>();
                for (int i = 0; i < list.Count; i++)
                {
                    Dictionary<object, object> dicc = new Dictionary<object, object>();
                    if (list[i].ContactCategory.ToString() != "0")
                    {
                        dicc.Add("ContactCategory", list[i].ContactCategory.ToString());
                    }
                    if (!string.IsNullOrEmpty(list[i].ContactKey))
                    {
                        dicc.Add("ContactKey", list[i].ContactKey);
                    }
                    if (!string.IsNullOrEmpty(list[i].Key))
                    {
                        dicc.Add("Key", list[i].Key);
                    }
                    if (!string.IsNullOrEmpty(list[i].Label))
                    {
                        dicc.Add("Label", list[i].Label);
                    }
                    if (!string.IsNullOrEmpty(list[i].RecordEntityName))
                    {
                        dicc.Add("RecordEntityName", list[i].RecordEntityName);
                    }
                    if (!string.IsNullOrEmpty(list[i].Type))
                    {
                        dicc.Add("Type", list[i].Type);
                    }
                    // A date entry without a value is sent with no "Value" key.
                    if (list[i].Value.HasValue)
                    {
                        // Boxing a DateTime? that has a value stores a plain DateTime. That is the
                        // type ToContactDateEntity casts back from.
                        dicc.Add("Value", list[i].Value);
                    }
                    addcontactsKey.Add(dicc);
                }

                obj.Add(name, addcontactsKey);

            }
        }


        /// <summary>
        /// Address entries add the postal fields. Like the others, empty strings are omitted.
        /// </summary>
        private void AddContactAddressEntity(List<ContactAddressEntity> list, Dictionary<object, object> obj, string name)
        {
            // Address entries carry no Value field. Their content is spread across the postal keys
            // written after the shared ones.
            if (list != null && list.Count > 0)
            {
                List<object> addcontactsKey = new List<object>();
                for (int i = 0; i < list.Count; i++)
                {
                    Dictionary<object, object> dicc = new Dictionary<object, object>();
                    if (list[i].ContactCategory.ToString() != "0")
                    {
                        dicc.Add("ContactCategory", list[i].ContactCategory.ToString());
                    }
                    if (!string.IsNullOrEmpty(list[i].ContactKey))
                    {
                        dicc.Add("ContactKey", list[i].ContactKey);
                    }
                    if (!string.IsNullOrEmpty(list[i].Key))
                    {
                        dicc.Add("Key", list[i].Key);
                    }
                    if (!string.IsNullOrEmpty(list[i].Label))
                    {
                        dicc.Add("Label", list[i].Label);
                    }
                    if (!string.IsNullOrEmpty(list[i].RecordEntityName))
                    {
                        dicc.Add("RecordEntityName", list[i].RecordEntityName);
                    }
                    if (!string.IsNullOrEmpty(list[i].Type))
                    {
                        dicc.Add("Type", list[i].Type);
                    }
                    // Each postal field is tested on its own, so a partial address such as one
                    // with only City still produces an entry holding that key.
                    if (!string.IsNullOrEmpty(list[i].City))
                    {
                        dicc.Add("City", list[i].City);
                    }
                    if (!string.IsNullOrEmpty(list[i].Country))
                    {
                        dicc.Add("Country", list[i].Country);
                    }
                    if (!string.IsNullOrEmpty(list[i].CountryCode))
                    {
                        dicc.Add("CountryCode", list[i].CountryCode);
                    }
                    if (!string.IsNullOrEmpty(list[i].PostalCode))
                    {
                        dicc.Add("PostalCode", list[i].PostalCode);
                    }
                    if (!string.IsNullOrEmpty(list[i].State))
                    {
                        dicc.Add("State", list[i].State);
                    }
                    if (!string.IsNullOrEmpty(list[i].Street))
                    {
                        dicc.Add("Street", list[i].Street);
                    }
                    if (!string.IsNullOrEmpty(list[i].UID))
                    {
                        // UID appears on addresses and on IM entries. The key-value and date
                        // entries do not carry it.
                        dicc.Add("UID", list[i].UID);
                    }
                    addcontactsKey.Add(dicc);
                }

                obj.Add(name, addcontactsKey);

            }
        }



        /// <summary>
        /// Maps incoming contact dictionaries to entities. These are string-keyed, unlike the
        /// object-keyed reply dictionaries. An empty list returns null.
        /// </summary>
        private List<LormeMex.Parsers.Information.ContactEntity> ConversionObj(List<object> list)
        {

            // list must not be null, because Count is read directly. Each contact branch checks
            // its Contactslist for null before calling.
            if (list.Count > 0)
            {
                List<LormeMex.Parsers.Information.ContactEntity> AllContacts = new List<LormeMex.Parsers.Information.ContactEntity>();
                for (int i = 0; i < list.Count; i++)
                {
                    // Each entity starts from its constructor defaults, and only keys present in
                    // the entry overwrite them.
                    LormeMex.Parsers.Information.ContactEntity obj = new LormeMex.Parsers.Information.ContactEntity();

                    // Each entry must be a Dictionary<string, object>.
                    Dictionary<string, object> dicc = list[i] as Dictionary<string, object>;


                    // Each field is guarded by ContainsKey, so an entry may send any subset of
                    // keys.
                    if (dicc.ContainsKey("Birthday"))
                    {
                        // The direct cast requires a boxed DateTime or null under "Birthday".
                        obj.Birthday = (DateTime?)dicc["Birthday"];
                    }
                    if (dicc.ContainsKey("CompanyName"))
                    {
                        // String fields go through ToString. A number sent under a name key
                        // becomes its text form, for example 5 becomes "5".
                        obj.CompanyName = dicc["CompanyName"].ToString();

                    }
                    if (dicc.ContainsKey("Department"))
                    {
                        obj.Department = dicc["Department"].ToString();
                    }
                    if (dicc.ContainsKey("DisplayAsCompany"))
                    {
                        obj.DisplayAsCompany = dicc["DisplayAsCompany"].ToString();
                    }
                    if (dicc.ContainsKey("FirstName"))
                    {
                        obj.FirstName = dicc["FirstName"].ToString();
                    }
                    if (dicc.ContainsKey("FirstNameYomi"))
                    {
                        obj.FirstNameYomi = dicc["FirstNameYomi"].ToString();
                    }
                    // The incoming "Image" value is a path, stored as ImagePath, not image bytes.
                    if (dicc.ContainsKey("Image"))
                    {
                        obj.ImagePath = dicc["Image"].ToString();
                    }

                    if (dicc.ContainsKey("JobTitle"))
                    {
                        obj.JobTitle = dicc["JobTitle"].ToString();
                    }
                    if (dicc.ContainsKey("Key"))
                    {
                        // Key is the value the edit and delete replies echo back to the client.
                        obj.Key = dicc["Key"].ToString();
                    }
                    if (dicc.ContainsKey("CID"))
                    {
                        obj.CID = dicc["CID"].ToString();
                    }
                    if (dicc.ContainsKey("LastName"))
                    {
                        obj.LastName = dicc["LastName"].ToString();
                    }
                    if (dicc.ContainsKey("LastNameYomi"))
                    {
                        obj.LastNameYomi = dicc["LastNameYomi"].ToString();
                    }
                    if (dicc.ContainsKey("MiddleName"))
                    {
                        obj.MiddleName = dicc["MiddleName"].ToString();
                    }
                    if (dicc.ContainsKey("Nickname"))
                    {
                        obj.Nickname = dicc["Nickname"].ToString();
                    }
                    if (dicc.ContainsKey("Notes"))
                    {
                        obj.Notes = dicc["Notes"].ToString();
                    }
                    if (dicc.ContainsKey("RowID"))
                    {
                        // A RowID that does not parse as an int becomes 0.
                        int id = 0;
                        // TryParse writes 0 to id when it fails. "42" therefore gives 42, while
                        // "4.2" or "abc" gives 0.
                        int.TryParse(dicc["RowID"].ToString(), out id);
                        obj.RowID = id;
                    }
                    if (dicc.ContainsKey("Suffix"))
                    {
                        obj.Suffix = dicc["Suffix"].ToString();
                    }
                    if (dicc.ContainsKey("Title"))
                    {
                        obj.Title = dicc["Title"].ToString();
                    }

                    // The third argument is passed to each entry's constructor and differs per
                    // list type. The list key names must match those used in the reply builders.
                    obj.EmailAddressList = ToContactKeyValueEntity(dicc, "EmailAddressList", "com.apple.contacts.Email Address");
                    // IM entries are built without a constructor argument, unlike the key-value
                    // lists around this call.
                    obj.IMList = ToContactIMEntity(dicc, "IMList");
                    obj.PhoneNumberList = ToContactKeyValueEntity(dicc, "PhoneNumberList", "com.apple.contacts.Phone Number");
                    obj.RelatedNameList = ToContactKeyValueEntity(dicc, "RelatedNameList", "com.apple.contacts.Related Name");
                    obj.UrlList = ToContactKeyValueEntity(dicc, "UrlList", "com.apple.contacts.URL");
                    // "AddressLit" is spelled the same way in the reply builder, so it
                    // round-trips.
                    obj.AddressLit = ToContactAddressEntity(dicc, "AddressLit");
                    // Date entries also use the parameterless constructor. Their Value must arrive
                    // as a boxed DateTime.
                    obj.DateList = ToContactDateEntity(dicc, "DateList");
                    AllContacts.Add(obj);
                }
                return AllContacts;
            }
            else
            {
                return null;
            }

        }



        #region 此处是为pc端专用
        /// <summary>
        /// Always returns a list, empty when the key is absent or the list has no entries.
        /// </summary>
        private List<ContactAddressEntity> ToContactAddressEntity(Dictionary<string, object> obj, string name)
        {
            List<ContactAddressEntity> addlist = new List<ContactAddressEntity>();
            if (obj.ContainsKey(name))
            {
                // The value must be a List<object> of string-keyed dictionaries.
                List<object> valobj = obj[name] as List<object>;
                // The value under name must be a List<object>. Any other type makes valobj null,
                // and Count then throws into RendMessge's catch.
                if (valobj.Count > 0)
                {

                    for (int i = 0; i < valobj.Count; i++)
                    {
                        ContactAddressEntity listadd = new ContactAddressEntity();
                        // Each address entry must be a string-keyed dictionary. The as-cast gives
                        // null for any other type, and the ContainsKey call below then throws.
                        Dictionary<string, object> addaddobj = valobj[i] as Dictionary<string, object>;
                        if (addaddobj.ContainsKey("ContactCategory"))
                        {
                            listadd.ContactCategory = ToCategoryEnum(addaddobj["ContactCategory"]);
                        }
                        if (addaddobj.ContainsKey("ContactKey"))
                        {
                            listadd.ContactKey = addaddobj["ContactKey"].ToString();
                        }
                        if (addaddobj.ContainsKey("Key"))
                        {
                            listadd.Key = addaddobj["Key"].ToString();
                        }
                        if (addaddobj.ContainsKey("Label"))
                        {
                            listadd.Label = addaddobj["Label"].ToString();
                        }
                        if (addaddobj.ContainsKey("Type"))
                        {
                            // Addresses keep Type as sent. The other list readers replace a Type
                            // equal to the Label with "other".
                            listadd.Type = addaddobj["Type"].ToString();
                        }
                        if (addaddobj.ContainsKey("City"))
                        {
                            listadd.City = addaddobj["City"].ToString();
                        }
                        if (addaddobj.ContainsKey("Country"))
                        {
                            listadd.Country = addaddobj["Country"].ToString();
                        }
                        if (addaddobj.ContainsKey("CountryCode"))
                        {
                            listadd.CountryCode = addaddobj["CountryCode"].ToString();
                        }
                        if (addaddobj.ContainsKey("PostalCode"))
                        {
                            listadd.PostalCode = addaddobj["PostalCode"].ToString();
                        }
                        if (addaddobj.ContainsKey("State"))
                        {
                            listadd.State = addaddobj["State"].ToString();
                        }
                        if (addaddobj.ContainsKey("Street"))
                        {
                            listadd.Street = addaddobj["Street"].ToString();
                        }
                        if (addaddobj.ContainsKey("UID"))
                        {
                            listadd.UID = addaddobj["UID"].ToString();
                        }
                        // Addresses keep request order. One entity is added for every incoming
                        // entry, even an entry with none of the known keys.
                        addlist.Add(listadd);
                    }

                }
            }
            return addlist;
        }
        /// <summary>
        /// Matches the exact enum member names written by the reply builders. Any other string maps
        /// to none.
        /// </summary>
        private CommonEnum.ContactInfoCategoryEnum ToCategoryEnum(object obj)
        {
            // Comparison is exact and case-sensitive. "contact_im" matches no branch and gives
            // none.
            if (obj.ToString() == "Contact_Date")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_Date;
            }
            else if (obj.ToString() == "Contact_EmailAddressNumber")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_EmailAddressNumber;
            }
            else if (obj.ToString() == "Contact_IM")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_IM;
            }
            else if (obj.ToString() == "Contact_PhoneNumber")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_PhoneNumber;
            }
            else if (obj.ToString() == "Contact_RelatedName")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_RelatedName;
            }
            else if (obj.ToString() == "Contact_StreetAddress")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_StreetAddress;
            }
            else if (obj.ToString() == "Contact_URL")
            {
                return CommonEnum.ContactInfoCategoryEnum.Contact_URL;
            }
            // Callers assign this result directly. A ContactCategory key holding an unrecognised
            // name therefore sets the entry's category to none rather than leaving the entity's
            // default.
            return CommonEnum.ContactInfoCategoryEnum.none;
        }
        /// <summary>
        /// Returns an empty list, not null, when the key is absent or the list is empty.
        /// </summary>
        private List<ContactIMEntity> ToContactIMEntity(Dictionary<string, object> obj, string name)
        {
            List<ContactIMEntity> UrlList = new List<ContactIMEntity>();

            if (obj.ContainsKey(name))
            {

                // The same shape rule as the address reader applies: the value must be a
                // List<object> whose entries are string-keyed dictionaries.
                List<object> EmailAddressListval = obj[name] as List<object>;

                if (EmailAddressListval.Count > 0)
                {

                    for (int i = 0; i < EmailAddressListval.Count; i++)
                    {
                        ContactIMEntity listadd = new ContactIMEntity();
                        // Each IM entry must be a string-keyed dictionary. Any other type becomes
                        // null here, and ContainsKey then throws.
                        Dictionary<string, object> addadd = EmailAddressListval[i] as Dictionary<string, object>;
                        if (addadd.ContainsKey("ContactCategory"))
                        {
                            listadd.ContactCategory = ToCategoryEnum(addadd["ContactCategory"]);
                        }
                        if (addadd.ContainsKey("ContactKey"))
                        {
                            listadd.ContactKey = addadd["ContactKey"].ToString();
                        }
                        if (addadd.ContainsKey("Key"))
                        {
                            listadd.Key = addadd["Key"].ToString();
                        }
                        if (addadd.ContainsKey("Label"))
                        {
                            listadd.Label = addadd["Label"].ToString();
                        }
                        if (addadd.ContainsKey("Type"))
                        {
                            listadd.Type = addadd["Type"].ToString();
                        }
                        // Service, UID and User are read only for IM entries, matching the keys
                        // AddContactIMEntity writes.
                        if (addadd.ContainsKey("Service"))
                        {
                            listadd.Service = addadd["Service"].ToString();
                        }
                        if (addadd.ContainsKey("UID"))
                        {
                            listadd.UID = addadd["UID"].ToString();
                        }
                        if (addadd.ContainsKey("User"))
                        {
                            listadd.User = addadd["User"].ToString();
                        }
                        // A Type equal to its Label becomes "other". This also applies when both
                        // are absent and null.
                        if (listadd.Type == listadd.Label)
                        {
                            listadd.Type = "other";
                        }
                        UrlList.Add(listadd);
                    }
                }

            }
            return UrlList;

        }

        /// <summary>
        /// Same rules as the IM reader. Value must be a boxed DateTime or null.
        /// </summary>
        private List<ContactDateEntity> ToContactDateEntity(Dictionary<string, object> obj, string name)
        {
            List<ContactDateEntity> UrlList = new List<ContactDateEntity>();

            if (obj.ContainsKey(name))
            {

                List<object> EmailAddressListval = obj[name] as List<object>;

                if (EmailAddressListval.Count > 0)
                {

                    for (int i = 0; i < EmailAddressListval.Count; i++)
                    {
                        ContactDateEntity listadd = new ContactDateEntity();
                        Dictionary<string, object> addadd = EmailAddressListval[i] as Dictionary<string, object>;
                        if (addadd.ContainsKey("ContactCategory"))
                        {
                            listadd.ContactCategory = ToCategoryEnum(addadd["ContactCategory"]);
                        }
                        if (addadd.ContainsKey("ContactKey"))
                        {
                            listadd.ContactKey = addadd["ContactKey"].ToString();
                        }
                        if (addadd.ContainsKey("Key"))
                        {
                            listadd.Key = addadd["Key"].ToString();
                        }
                        if (addadd.ContainsKey("Label"))
                        {
                            listadd.Label = addadd["Label"].ToString();
                        }
                        if (addadd.ContainsKey("Type"))
                        {
                            listadd.Type = addadd["Type"].ToString();
                        }
                        // Value is optional. Without the key, the entity keeps its constructor
                        // default.
                        if (addadd.ContainsKey("Value"))
                        {
                            // The direct cast fails on a date sent as a string, and the request
                            // then ends in the catch.
                            listadd.Value = (DateTime?)addadd["Value"];
                        }
                        // For example, Type "work" with Label "work" is stored as "other", while
                        // Type "work" with Label "office" is kept as "work".
                        if (listadd.Type == listadd.Label)
                        {
                            listadd.Type = "other";
                        }
                        UrlList.Add(listadd);
                    }
                }

            }
            return UrlList;

        }
        /// <summary>
        /// Reads email, phone, related-name and URL entries. rname is passed to each new entry's
        /// constructor.
        /// </summary>
        private List<ContactKeyValueEntity> ToContactKeyValueEntity(Dictionary<string, object> obj, string name, string rname)
        {
            List<ContactKeyValueEntity> UrlList = new List<ContactKeyValueEntity>();

            // The same shape rules as the address and IM readers apply to the value under name.
            if (obj.ContainsKey(name))
            {

                List<object> EmailAddressListval = obj[name] as List<object>;

                if (EmailAddressListval.Count > 0)
                {

                    for (int i = 0; i < EmailAddressListval.Count; i++)
                    {
                        // Only this reader builds entries with a constructor argument. It is the
                        // rname that ConversionObj picks for each of the four lists.
                        ContactKeyValueEntity listadd = new ContactKeyValueEntity(rname);
                        Dictionary<string, object> addadd = EmailAddressListval[i] as Dictionary<string, object>;
                        if (addadd.ContainsKey("ContactCategory"))
                        {
                            listadd.ContactCategory = ToCategoryEnum(addadd["ContactCategory"]);
                        }
                        if (addadd.ContainsKey("ContactKey"))
                        {
                            listadd.ContactKey = addadd["ContactKey"].ToString();
                        }
                        if (addadd.ContainsKey("Key"))
                        {
                            listadd.Key = addadd["Key"].ToString();
                        }
                        if (addadd.ContainsKey("Label"))
                        {
                            listadd.Label = addadd["Label"].ToString();
                        }
                        if (addadd.ContainsKey("Type"))
                        {
                            listadd.Type = addadd["Type"].ToString();
                        }
                        if (addadd.ContainsKey("Value"))
                        {
                            // Value is taken through ToString, so non-string values are accepted.
                            listadd.Value = addadd["Value"].ToString();
                        }
                        // The same Type rule as the IM and date readers: a Type equal to its Label
                        // becomes "other".
                        if (listadd.Type == listadd.Label)
                        {
                            listadd.Type = "other";
                        }
                        UrlList.Add(listadd);
                    }
                }

            }
            return UrlList;

        }
        #endregion
    }

}
