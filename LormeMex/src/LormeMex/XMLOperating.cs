/*
 * Keeps a transaction log of file imports in one XML file whose root is Transaction, holding
 * ImporterFileAction entries and a Status attribute. Load must run first, since it sets the static
 * xDoc and VisitPath that every other method reads, and each change is saved back to VisitPath at
 * once. SaveXML adds an entry only when IsExist reports its Id as absent, UpdateXml edits one
 * field of matching entries, ReadXml returns unfinished entries, and UpdateXmlAttributes marks the
 * whole transaction Completed. All state is static, so only one file is handled at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
namespace LormeMex
{
    public static class XMLOperating
    {
        /// <summary>
        /// These names are compared with the UpdateType string in UpdateXml; All matches none of
        /// its branches.
        /// </summary>
        public enum Operat
        {
            All,
            DestinationName,
            Status,
            CompletedTime,
            DestinationPath
        }
        /// <summary>
        /// Values are stored by name, e.g. "NotStart", in entry Status elements and in the root
        /// Status attribute.
        /// </summary>
        public enum Status
        {
            NotStart,  //处于未开始状态
            Start,    //已经开始
            Completed //已经完成
        }
         /// <summary>
         /// Set by UpdateXml to the ImporterId it was last given; nothing here resets it.
         /// </summary>
         public static  int OperatNum = 0;

        private static string VisitPath = "";
        private static XDocument xDoc = null;

        public static bool CreateUseDB(string UserDBName)
        {
            // Throws NullReferenceException if Load has not run; AddFirst puts the new element
            // before existing children.
            xDoc.Element("Transaction").AddFirst(
                new XElement("ImportDBAction", new XAttribute("type", UserDBName))
                );
            xDoc.Save(VisitPath);
            return true;
        }
        public static bool IsExist(string MarkId)
        {
            // Returns true when no entry has this Id and false when one does; SaveXML relies on
            // that to skip duplicates.
            if (xDoc.Descendants("ImporterFileAction").Where(Opsystem => Opsystem.Element("Id").Value == MarkId).Select(Opsystem => new { Name = Opsystem.Element("Name").Value }).Count() > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>读取xml文件</summary> 
        public static void Load(string XMLPath)
        {
            try
            {
                System.IO.FileInfo fi=new System.IO.FileInfo(XMLPath);
                // Clears the read-only flag so later Save calls can overwrite the file.
                if (fi.Exists)
                    fi.IsReadOnly = false;
                else//自动创建xml文件
                    new XDocument(new XElement("Transaction", new XAttribute("Status", "NotStart"))).Save(XMLPath);

                xDoc = XDocument.Load(XMLPath);
                VisitPath = XMLPath;
            }
            catch (System.Xml.XmlException)//自动创建xml文件
            {
                // A file that exists but is not well-formed XML is replaced by an empty
                // transaction, discarding its contents, and then loaded again; other exceptions
                // are not caught.
                XDocument doc = new XDocument(
                                               new XElement("Transaction",
                                               new XAttribute("Status", "NotStart")));

                doc.Save(XMLPath);
                Load(XMLPath);
                
            }


        }
        public static List<ImportFileModel> ReadXml()
        {           
            List<ImportFileModel> list = null;          
            if (xDoc != null)
            {
                list = new List<ImportFileModel>();

                   // Only entries whose Status is NotStart or Start are returned, so Completed
                   // entries drop out; a null list comes back when Load has not run.
                   var TransactionContent = from Opsystem in xDoc.Descendants("ImporterFileAction") where Opsystem.Element("Status").Value == "NotStart" || Opsystem.Element("Status").Value == "Start" select Opsystem;
                   if (TransactionContent == null)
                   {
                       return list;
                   }
                
                   foreach (XElement TransElem in TransactionContent)
                {
                    
                    ImportFileModel _importFile = new ImportFileModel();
                    string id = TransElem.Element("Id").Value;
                    // An empty Id maps to 0; a non-numeric Id throws FormatException, which is not
                    // caught.
                    _importFile.ImporterId = (id != "") ? Convert.ToInt32(id) : 0;
                    // Each child element must exist, or reading .Value on null throws.
                    _importFile.ImporterFileName = TransElem.Element("Name").Value;
                    _importFile.DestinationName = TransElem.Element("DestinationName").Value;
                    _importFile.ImporterFileStatus = TransElem.Element("Status").Value;
                    _importFile.ImporterFileTime = TransElem.Element("CompletedTime").Value;
                    _importFile.DeviceSerialNumber = TransElem.Element("SerialNumber").Value;
                    _importFile.ImporterFilePath = TransElem.Element("Path").Value;
                    _importFile.DestinationPath = TransElem.Element("DestinationPath").Value;
                    list.Add(_importFile);
                }
            }
            return list;
        }

        public static bool SaveXML(ImportFileModel FileModel)
        {
            if (xDoc != null)
            {
                if (IsExist(FileModel.ImporterId.ToString()))
                {
                    
                    try
                    {
                        // The newest entry goes first; ImporterId becomes the Id text that IsExist
                        // and UpdateXml match against.
                        xDoc.Element("Transaction").AddFirst(
                            new XElement("ImporterFileAction", new XElement("Id", FileModel.ImporterId), new XElement("Name", FileModel.ImporterFileName), new XElement("DestinationName", FileModel.DestinationName), new XElement("Status", FileModel.ImporterFileStatus), new XElement("CompletedTime", FileModel.ImporterFileTime), new XElement("SerialNumber", FileModel.DeviceSerialNumber), new XElement("Path", FileModel.ImporterFilePath), new XElement("DestinationPath", FileModel.DestinationPath))
                            );
                        xDoc.Save(VisitPath);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            // Also reached when the Id already exists, so false means either not loaded or a
            // duplicate.
            return false;
        }
        public static bool UpdateXml( ImportFileModel FileModel,string UpdateType)
        {    

                try
                {
                    if (xDoc == null)
                    {
                      
                        return false;
                    }
                    if (string.IsNullOrEmpty(VisitPath) )
                    {
                       
                        return false;
                    }

                    OperatNum = FileModel.ImporterId;
                    // Ids are compared as strings, and every entry with a matching Id is updated,
                    // e.g. two entries with Id 5 both get the new value.
                    var transaction = from Opsystem in xDoc.Descendants("ImporterFileAction") where Opsystem.Element("Id").Value == FileModel.ImporterId.ToString() select Opsystem;
                    foreach (XElement elements in transaction)
                    {
                        if (UpdateType == Operat.DestinationName.ToString())
                        {
                            elements.Element("DestinationName").Value = FileModel.DestinationName;                           
                        }
                        else if (UpdateType == Operat.DestinationPath.ToString())
                        {
                            elements.Element("DestinationPath").Value = FileModel.DestinationPath;
                        }
                        else if (UpdateType == Operat.CompletedTime.ToString())
                        {
                            elements.Element("CompletedTime").Value = FileModel.ImporterFileTime;                           
                        }
                        else if (UpdateType == Operat.Status.ToString())
                        {
                            elements.Element("Status").Value = FileModel.ImporterFileStatus;                            
                        }
                    }
                    // Saves and returns true even when no entry matched or UpdateType named no
                    // field, such as "All".
                    xDoc.Save(VisitPath);
                    return true;
                }
                catch
                {
                    // Any failure, including a missing child element or a save error, yields
                    // false; edits made in memory before it stay in xDoc.
                    return false;
                }
            
        }
        public static bool UpdateXmlAttributes()
        {
            try
            {
             
                // Throws inside the try when Load has not run or the root lacks a Status
                // attribute, so those cases return false.
                xDoc.Root.Attribute("Status").Value = Status.Completed.ToString();

                xDoc.Save(VisitPath);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        
        }
    }
}
