/*
 * Builds ContactEntity objects from an address book SQLite database in three passes. QueryContacts
 * opens the base class connection and makes one entry per abperson row. QueryAllValue then reads
 * each contact's abmultivalue rows, names them through the label list from GetAllLabel, and fills
 * addresses and IM entries from abmultivalueentry through QueryAddressDetail and QueryIMService.
 * All of these share dbConnection, so they must run before CloseDBCon. QueryImage then opens
 * imagedbConnection on its own, collects image blobs keyed by record_id, and attaches them to the
 * contacts by RowID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeMex.Parsers.Information.Interface;
using LormeMex.CommonEnum;
using LormeMex.Parsers.Information.Model;
using BriviTec.SysLog;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Information.Backup
{
    /// <summary>
    /// Reads contacts from the address book database at databasePath and their photos from a second
    /// SQLite file at ImageDataPath.
    /// </summary>
    public class Backup_Contact : SqliteBase, IBackupContact
    {
        /// <summary>
        /// Backing field for ImageDataPath. While it stays null or empty, OpenImageDBCon returns
        /// false and no contact gets an Image.
        /// </summary>
        private string _imageDataPath = null;
        /// <summary>
        /// Kept apart from the base class dbConnection so photos can be read after the address book
        /// connection is closed. It is null until OpenImageDBCon succeeds, and it is set back to
        /// null when the open fails.
        /// </summary>
        private SqliteConnection imagedbConnection = null;

        /// <summary>
        /// Label texts in the order GetAllLabel read them. QueryAllValue treats position i as label
        /// id i+1. It is replaced on every QueryAllValue call that gets a non-empty contact list.
        /// </summary>
        private List<string> labelList = null;

        /// <summary>
        /// 检查表格是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool CheckImageTableExist(string tableName)
        {
            // No image connection exists before OpenImageDBCon or after a failed open, so every
            // table is reported missing.
            if (imagedbConnection == null)
            {
                return false;
            }
            bool isExist = false;

            // The LIKE pattern has '%' on both sides, so any table whose name contains tableName
            // counts. ExecuteScalar gives null only when no table matches.
            string sql = "SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%' || @tableName || '%'";

            using (SqliteCommand command = new SqliteCommand(sql, imagedbConnection))
            {
                command.Parameters.AddWithValue("@tableName", tableName);
                // ExecuteScalar yields the first column of the first matching row, so one match is
                // enough, and the returned name is not compared with tableName.
                object obj = command.ExecuteScalar();
                if (obj != null)
                {
                    isExist = true;
                }
            }
            return isExist;

        }

        /// <summary>
        /// The field still refers to the closed connection afterwards, so image queries must go
        /// through OpenImageDBCon again first.
        /// </summary>
        private void CloseImageDBCon()
        {
            // Does nothing when no image connection was ever opened.
            if (imagedbConnection != null)
            {
                imagedbConnection.Close();
                imagedbConnection.Dispose();
            }
        }

        /// <summary>
        /// 取得联系人对应的Label
        /// </summary>
        /// <returns></returns>
        private List<string> GetAllLabel()
        {
            List<string> retLabelList = new List<string>();
            // When abmultivaluelabel is missing, the list is empty and QueryAllValue labels every
            // entry "Other".
            if (!CheckTableExist("abmultivaluelabel"))
            {
                return retLabelList;
            }
            string label = "";
            // There is no ORDER BY, so the list follows the order in which SQLite returns rows.
            // That order is what maps a label id to its text in QueryAllValue.
            string sql = "select * from abmultivaluelabel ";
            using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
            {
                using (SqliteDataReader dataReader = command.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            label = dataReader["value"] != null ? dataReader["value"].ToString() : "Other";
                            // Built-in label names are stored wrapped in markers; for example
                            // "_$!<Mobile>!$_" becomes "Mobile". Custom labels without the markers
                            // pass through unchanged.
                            label = label.Replace("_$!<", "").Replace(">!$_", "");
                            // Each row adds exactly one entry, so list positions line up with the
                            // rows as they were read.
                            retLabelList.Add(label);
                        }
                    }
                    // Returned inside the using blocks, which still dispose the reader and the
                    // command. With no rows, the list is empty.
                    return retLabelList;
                }
            }
        }

        /// <summary>
        /// Opens imagedbConnection on ImageDataPath and reports whether that worked. QueryImage is
        /// the only caller, and it closes the connection again through CloseImageDBCon.
        /// </summary>
        private bool OpenImageDBCon()
        {
            // An empty path or a missing file is not an error here; the contacts simply get no
            // photos.
            if (string.IsNullOrEmpty(this.ImageDataPath))
            {
                return false;
            }
            if (!System.IO.File.Exists(this.ImageDataPath))
            {
                return false;
            }

            // If the open fails, the connection is disposed and the field is set to null, so
            // CheckImageTableExist then returns false.
            try
            {
                imagedbConnection = new SqliteConnection("Data Source=" + this.ImageDataPath + ";Version=3;");
                imagedbConnection.Open();
                return true;
            }
            catch
            {
                imagedbConnection.Dispose();
                imagedbConnection = null;
                return false;
            }
        }

        /// <summary>
        /// 查询地址详细
        /// </summary>
        /// <param name="entity"></param>
        private void QueryAddressDetail(ContactAddressEntity entity)
        {
            // A null entity is ignored. Otherwise its address fields are filled from
            // abmultivalueentry rows whose parent_id equals its UID.
            if (entity != null)
            {
                // Without abmultivalueentry, the address keeps only the UID, Type and
                // ContactCategory set by QueryAllValue.
                if (CheckTableExist("abmultivalueentry"))
                {
                    string sql = "select key,value from abmultivalueentry where parent_id=@parentId";
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        // UID is the uid text read from abmultivalue in QueryAllValue, bound here
                        // as a parameter.
                        command.Parameters.AddWithValue("@parentId", entity.UID);
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    //这里做了一个转换,根据key找到字段值
                                    int infoKey = dataReader["key"] != null ? Convert.ToInt32(dataReader["key"]) : 0;
                                    string dataValue = dataReader["value"] != null ? dataReader["value"].ToString() : "";
                                    // Each row sets at most one field; for example, a row with key
                                    // 4 and value Paris sets City to Paris. Keys not listed are
                                    // ignored, and when two rows share a key, the one read later
                                    // wins.
                                    switch (infoKey)
                                    {
                                        case 1://Country
                                            entity.Country = dataValue;
                                            break;
                                        case 2://字符串地址, 可能超过两行
                                            entity.Street = dataValue;
                                            break;
                                        case 3://Postal Code
                                            entity.PostalCode = dataValue;
                                            break;
                                        case 4://City
                                            entity.City = dataValue;
                                            break;
                                        case 5://State
                                            entity.State = dataValue;
                                            break;
                                        case 8://CountryCode
                                            entity.CountryCode = dataValue;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询联系人其他信息
        /// Query All The ContactValue:eg
        /// Address
        /// Phones
        /// IM
        /// URL
        /// Email
        /// Date
        /// </summary>
        private void QueryAllValue(List<ContactEntity> modelList)
        {
            // A null or empty list returns at once and leaves labelList as it was.
            if (modelList != null && modelList.Count > 0)
            {
                //获取联系人的Label
                labelList = GetAllLabel();

                int rowID = 0;
                foreach (ContactEntity contact in modelList)
                {
                    // One query runs per contact, selecting the abmultivalue rows whose record_id
                    // equals the contact's abperson rowid.
                    rowID = contact.RowID;
                    // record_id comes from an int, so formatting it into the SQL needs no quoting.
                    string sql = string.Format("select uid, property,identifier,label,value from abmultivalue where record_id={0}", rowID);
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    // uid is what QueryAddressDetail and QueryIMService use as
                                    // parent_id to find the entry details.
                                    string uid = dataReader["uid"] != null ? dataReader["uid"].ToString() : "";

                                    // Entries with an empty label column, or with an id outside
                                    // labelList, keep this default.
                                    string label = "Other";
                                    if (dataReader["label"] != null && !string.IsNullOrEmpty(dataReader["label"].ToString()))
                                    {
                                        // The label column is a 1-based id into labelList; for
                                        // example, label 3 reads labelList[2]. Zero, negative or
                                        // out-of-range ids keep "Other", and non-numeric text
                                        // makes Convert.ToInt32 throw.
                                        int aLabel = Convert.ToInt32(dataReader["label"].ToString());
                                        if (labelList != null && aLabel > 0 && aLabel <= labelList.Count)
                                        {
                                            //实际的Index为aLabel-1;
                                            label = labelList[aLabel - 1];
                                        }
                                    }
                                    //值
                                    string value = dataReader["value"] != null ? dataReader["value"].ToString() : "";
                                    //类型
                                    int property = dataReader["property"] != null ? Convert.ToInt32(dataReader["property"]) : 0;
                                    // The property code decides which list of the contact the
                                    // entry joins and which category it gets. Phone, email, URL
                                    // and related-name entries store value directly, while
                                    // address, date and IM entries build their content differently
                                    // below.
                                    switch (property)
                                    {
                                        //PhoneNumber
                                        case 3:
                                            {
                                                ContactKeyValueEntity keyValue = new ContactKeyValueEntity() { Type = label, Value = value, ContactCategory = ContactInfoCategoryEnum.Contact_PhoneNumber };
                                                contact.PhoneNumberList.Add(keyValue);
                                                break;
                                            }
                                        //EmailAddress
                                        case 4:
                                            {
                                                ContactKeyValueEntity keyValue = new ContactKeyValueEntity() { Type = label, Value = value, ContactCategory = ContactInfoCategoryEnum.Contact_EmailAddressNumber };
                                                contact.EmailAddressList.Add(keyValue);
                                                break;
                                            }
                                        //Address
                                        case 5:
                                            {
                                                // Address entries carry uid instead of value,
                                                // because their parts are stored in
                                                // abmultivalueentry.
                                                ContactAddressEntity keyValue = new ContactAddressEntity() { UID = uid, Type = label, ContactCategory = ContactInfoCategoryEnum.Contact_StreetAddress };
                                                // The detail lookup runs a second command on
                                                // dbConnection while this reader is still open.
                                                QueryAddressDetail(keyValue);
                                                contact.AddressLit.Add(keyValue);
                                                break;
                                            }
                                        //Date
                                        case 12:
                                            {
                                                ContactDateEntity keyValue = new ContactDateEntity() { Type = label, ContactCategory = ContactInfoCategoryEnum.Contact_Date };
                                                if (dataReader["value"] != null && dataReader["value"] != System.DBNull.Value)
                                                {
                                                    // The date is stored as a number and converted by
                                                    // GetDateTimeFromTimeStamp2001. The entry is added
                                                    // even when no value was read.
                                                    double val = Convert.ToDouble(dataReader["value"]);
                                                    keyValue.Value = GetDateTimeFromTimeStamp2001(val);
                                                }
                                                contact.DateList.Add(keyValue);
                                                break;
                                            }
                                        //IM
                                        case 13:
                                            {
                                                // Like addresses, IM entries get their user and
                                                // service from abmultivalueentry through uid. The
                                                // abmultivalue value itself is not stored.
                                                ContactIMEntity keyValue = new ContactIMEntity() { UID = uid, Type = label, ContactCategory = ContactInfoCategoryEnum.Contact_IM };
                                                // Runs a nested query on dbConnection while this
                                                // reader is still open, as QueryAddressDetail does.
                                                QueryIMService(keyValue);
                                                contact.IMList.Add(keyValue);
                                                break;
                                            }
                                        //Url
                                        case 22:
                                            {
                                                ContactKeyValueEntity keyValue = new ContactKeyValueEntity() { Type = label, Value = value, ContactCategory = ContactInfoCategoryEnum.Contact_URL };
                                                contact.UrlList.Add(keyValue);
                                                break;
                                            }
                                        //Related Name
                                        case 23:
                                            {
                                                ContactKeyValueEntity keyValue = new ContactKeyValueEntity() { Type = label, Value = value, ContactCategory = ContactInfoCategoryEnum.Contact_RelatedName };
                                                contact.RelatedNameList.Add(keyValue);
                                                break;
                                            }
                                        // Any property code not listed above is added to the phone
                                        // list.
                                        default:
                                            // Such entries also get the Contact_PhoneNumber
                                            // category, so later they look the same as property 3
                                            // entries.
                                            ContactKeyValueEntity keyValue1 = new ContactKeyValueEntity() { Type = label, Value = value, ContactCategory = ContactInfoCategoryEnum.Contact_PhoneNumber };
                                            contact.PhoneNumberList.Add(keyValue1);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the database cannot be opened, ABPerson is
        /// missing, or it has no rows. Multi-value data is read before CloseDBCon because it uses
        /// dbConnection. Photos are read after it, over their own connection.
        /// </summary>
        public List<ContactEntity> QueryContacts()
        {
            // Stays null on every failure path. Later steps test it for null and Count before
            // using it.
            List<ContactEntity> contactList = null;
            // When the database cannot be opened, neither the multi-value pass nor the photo pass
            // runs, and the method logs and returns null.
            if (OpenDBCon())
            {
                if (CheckTableExist("ABPerson"))
                {
                    // The rowid selected here is the key that both QueryAllValue and QueryImage
                    // use to reach a contact's other rows.
                    string sql = "select rowid,displayname,first,last,middle,nickname,organization,department,jobtitle,note,birthday from abperson";
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                // Created only when the reader has rows.
                                contactList = new List<ContactEntity>();
                                while (dataReader.Read())
                                {
                                    ContactEntity model = new ContactEntity()
                                    {
                                        RowID = dataReader["rowid"] != null ? Convert.ToInt32(dataReader["rowid"]) : 0,
                                        DisplayAsCompany = dataReader["displayname"] != null ? dataReader["displayname"].ToString() : "",
                                        FirstName = dataReader["first"] != null ? dataReader["first"].ToString() : "",
                                        MiddleName = dataReader["middle"] != null ? dataReader["middle"].ToString() : "",
                                        LastName = dataReader["last"] != null ? dataReader["last"].ToString() : "",
                                        Nickname = dataReader["nickname"] != null ? dataReader["nickname"].ToString() : "",
                                        CompanyName = dataReader["organization"] != null ? dataReader["organization"].ToString() : "",
                                        Department = dataReader["department"] != null ? dataReader["department"].ToString() : "",
                                        JobTitle = dataReader["jobtitle"] != null ? dataReader["jobtitle"].ToString() : "",
                                        Notes = dataReader["note"] != null ? dataReader["note"].ToString() : ""
                                    };
                                    // A NULL or empty birthday leaves Birthday unset. Otherwise
                                    // the stored number goes through GetDateTimeFromTimeStamp2001,
                                    // as dates do in QueryAllValue.
                                    if (dataReader["birthday"] != null && !string.IsNullOrEmpty(dataReader["birthday"].ToString()))
                                    {
                                        double timeSpan = Convert.ToDouble(dataReader["birthday"]);
                                        model.Birthday = GetDateTimeFromTimeStamp2001(timeSpan);
                                    }
                                    contactList.Add(model);
                                }
                            }
                        }
                    }
                }

                if (contactList != null && contactList.Count > 0)
                {
                    //开始查询联系人的其他信息
                    QueryAllValue(contactList);
                }
                // Runs even when ABPerson is missing, since the open succeeded.
                CloseDBCon();
            }
            // Tested again outside the open block, because contactList stays null when OpenDBCon
            // failed.
            if (contactList != null && contactList.Count > 0)
            {
                //开始查询Image
                QueryImage(contactList);
            }
            // Logged on every path, including when null is returned.
            LogMessager.WriteInfo("---------Query Contact Datas End----------");

            return contactList;
        }

        /// <summary>
        /// Photos are matched to contacts by comparing record_id with the text of RowID, so
        /// record_id must equal the abperson rowid.
        /// </summary>
        private void QueryImage(List<ContactEntity> contactList)
        {
            if (contactList != null && contactList.Count() > 0)
            {
                // Maps the text of record_id to its image bytes. It stays empty when the image
                // file cannot be opened or has no usable rows, and the contacts then keep their
                // Image unchanged.
                Dictionary<string, byte[]> imageDic = new Dictionary<string, byte[]>();
                if (OpenImageDBCon())
                {
                    // CheckImageTableExist matches by substring, so passing here means some table
                    // name contains abfullsizeimage.
                    if (CheckImageTableExist("abfullsizeimage"))
                    {
                        string sql = "select record_id, data from abfullsizeimage";
                        using (SqliteCommand command = new SqliteCommand(sql, imagedbConnection))
                        {
                            using (SqliteDataReader dataReader = command.ExecuteReader())
                            {
                                if (dataReader.HasRows)
                                {
                                    while (dataReader.Read())
                                    {
                                        string record_id = dataReader["record_id"] != System.DBNull.Value ? dataReader["record_id"].ToString() : "";
                                        // The data column is cast straight to byte[], so it must
                                        // hold a blob whenever it is not NULL.
                                        byte[] byteData = dataReader["data"] != System.DBNull.Value ? (byte[])dataReader["data"] : null;

                                        // Rows with a NULL or empty record_id, or with no image
                                        // data, are skipped.
                                        if (!string.IsNullOrEmpty(record_id) && byteData != null)
                                        {
                                            // When one record has several images, the first row
                                            // read is kept.
                                            if (!imageDic.ContainsKey(record_id))
                                            {
                                                imageDic.Add(record_id, byteData);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs whenever the open succeeded, including when the table was missing.
                    CloseImageDBCon();
                }

                // imageDic is never null here, so only the Count test matters.
                if (imageDic != null && imageDic.Count > 0)
                {
                    foreach (var item in contactList)
                    {
                        // For example, RowID 7 becomes "7" and picks the image stored under
                        // record_id 7. Contacts without a match keep whatever Image they had.
                        if (imageDic.ContainsKey(item.RowID.ToString()))
                        {
                            item.Image = imageDic[item.RowID.ToString()];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询IM，这里做了转换
        /// </summary>
        /// <param name="entity"></param>
        private void QueryIMService(ContactIMEntity entity)
        {
            // A null entity is ignored.
            if (entity != null)
            {
                if (CheckTableExist("abmultivalueentry"))
                {
                    string sql = "select key,value from abmultivalueentry where parent_id=@parentId";
                    using (SqliteCommand command = new SqliteCommand(sql, dbConnection))
                    {
                        // UID links the IM entry to its detail rows, as in QueryAddressDetail.
                        command.Parameters.AddWithValue("@parentId", entity.UID);
                        using (SqliteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    //这里做了一个转换,根据key找到字段值
                                    int infoKey = dataReader["key"] != null ? Convert.ToInt32(dataReader["key"]) : 0;
                                    string dataValue = dataReader["value"] != null ? dataReader["value"].ToString() : "";

                                    // Key 6 sets User. Every other key goes to Service, so when
                                    // there are several such rows, the last one read is kept.
                                    switch (infoKey)
                                    {
                                        //Username
                                        case 6:
                                            entity.User = dataValue;
                                            break;
                                        //Service
                                        default:
                                            entity.Service = dataValue;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the interface property onto the base class's dbPath.
        /// </summary>
        public string databasePath
        {
            get
            {
                return dbPath;
            }
            set
            {
                dbPath = value;
            }
        }
        /// <summary>
        /// Must be set before QueryContacts for photos to be loaded.
        /// </summary>
        public string ImageDataPath
        {
            get { return _imageDataPath; }
            set { _imageDataPath = value; }
        }
    }
}
