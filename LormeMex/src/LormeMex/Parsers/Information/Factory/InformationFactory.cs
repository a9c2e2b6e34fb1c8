/*
 * Creates the backup and device readers by reflection. Each Create method formats a full type name
 * from typeName, a FactoryType value and a fixed class name, and CreateInstance has the executing
 * assembly build that type with its parameterless constructor. Callers receive the object through
 * its interface and never name the concrete class. A type name that matches nothing gives null
 * rather than an exception. Exceptions raised while creating are logged with a fixed message and
 * also turned into null, so callers must check the result for null before use.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Reflection;
using LormeMex.Parsers.Information.Interface;
using BriviTec;

namespace LormeMex.Parsers.Information.Factory
{
    public class InformationFactory
    {
       

        #region Private field

        private static string assemblyName = "LormeMex";
        private static string folerName = "Backup";

        /// <summary>
        /// First slot takes the FactoryType name, second the class name; e.g. Backup and
        /// "Backup_Bookmark" give "LormeMex.Parsers.Information.Backup.Backup_Bookmark". The result
        /// must match the namespace and class name exactly, or no instance is created.
        /// </summary>
        private static string typeName = "LormeMex.Parsers.Information.{0}.{1}";

        #endregion

        #region Public Method

        /// <summary>
        /// Create Backup Bookmark Object
        /// </summary>
        /// <returns></returns>
        public static IBackupBookmark CreateBackupBookmark()
        {
            object retObj = null;
            try
            {
                // Formats to "LormeMex.Parsers.Information.Backup.Backup_Bookmark". The other
                // Backup methods differ only in the class-name argument.
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_Bookmark"));
            }
            catch (Exception ex)
            {
                // Only a fixed message is written, and the exception's own details are not logged.
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup Bookmark Instance Is Error.");
                retObj = null;
            }
            // The cast sits outside the try, so an instance that did not implement the interface
            // would throw here instead of returning null.
            return retObj == null ? null : (IBackupBookmark)retObj;
        }

        /// <summary>
        /// Create Backup Calendar Object
        /// </summary>
        /// <returns></returns>
        public static IBackupCalendar CreateBackupCalendar()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_Calendar"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup Calendar Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IBackupCalendar)retObj;
        }

        /// <summary>
        /// Create Backup CallHistory Object
        /// </summary>
        /// <returns></returns>
        public static IBackupCallHistory CreateBackupCallHistory()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_CallHistory"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup CallHistory Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IBackupCallHistory)retObj;
        }

        /// <summary>
        /// Create Backup Contact Object
        /// </summary>
        /// <returns></returns>
        public static IBackupContact CreateBackupContact()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_Contact"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup Contact Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IBackupContact)retObj;
        }

        /// <summary>
        /// Create Backup Note Object
        /// </summary>
        /// <returns></returns>
        public static IBackupNote CreateBackupNote()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_Note"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup Note Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IBackupNote)retObj;
        }

        /// <summary>
        /// Create Backup SafariHistory Object
        /// </summary>
        /// <returns></returns>
        public static IBackupSafariHistory CreateBackupSafariHistory()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Backup.ToString(), "Backup_SafariHistory"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Backup SafariHistory Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IBackupSafariHistory)retObj;
        }
        #endregion

        #region Help Method
        /// <summary>
        /// Create Instance
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static object CreateInstance(string type)
        {
            // GetExecutingAssembly returns the assembly that holds this factory, so only types
            // compiled into it can be created. CreateInstance(string) looks the name up
            // case-sensitively and returns null when no such type exists.
            Assembly tempAssembly = Assembly.GetExecutingAssembly();
            if (tempAssembly == null)
                return null;
            return tempAssembly.CreateInstance(type);
        }
        #endregion

        #region Device Method

        /// <summary>
        /// Create Service Bookmark Object
        /// </summary>
        /// <returns></returns>
        public static IServiceBookmark CreateServiceBookmark()
        {
            object retObj = null;
            try
            {
                // FactoryType.Service puts these types in the Service namespace, for example
                // "LormeMex.Parsers.Information.Service.Service_Bookmark".
                retObj = CreateInstance(string.Format(typeName, FactoryType.Service.ToString(), "Service_Bookmark"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Service Bookmark Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IServiceBookmark)retObj;
        }

        /// <summary>
        /// Create Service Calendar Object
        /// </summary>
        /// <returns></returns>
        public static IServiceCalendar CreateServiceCalendar()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Service.ToString(), "Service_Calendar"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Service Calendar Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IServiceCalendar)retObj;
        }

        /// <summary>
        /// Create Service Contact Object
        /// </summary>
        /// <returns></returns>
        public static IServiceContact CreateServiceContact()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Service.ToString(), "Service_Contact"));
            }
            catch (System.SystemException ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Service Contact Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IServiceContact)retObj;
        }

        /// <summary>
        /// Create Service Note Object
        /// </summary>
        /// <returns></returns>
        public static IServiceNote CreateServiceNote()
        {
            object retObj = null;
            try
            {
                retObj = CreateInstance(string.Format(typeName, FactoryType.Service.ToString(), "Service_Note"));
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create Service Note Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IServiceNote)retObj;
        }

        /// <summary>
        /// Create VoiceMail Object
        /// </summary>
        /// <returns></returns>
        public static IVoiceMail CreateVoiceMail()
        {
            object retObj = null;
            try
            {
                // This name bypasses typeName, so VoiceMailManager must sit directly in
                // LormeMex.Parsers.Information for the lookup to find it.
                retObj = CreateInstance("LormeMex.Parsers.Information.VoiceMailManager");
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Create VoiceMail Instance Is Error.");
                retObj = null;
            }
            return retObj == null ? null : (IVoiceMail)retObj;
        }

        #endregion
    }
}
