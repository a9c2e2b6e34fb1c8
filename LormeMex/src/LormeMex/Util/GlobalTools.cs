/*
 * Looks up a per-iTunes-version offset in an INI resource extracted into the AppData cache
 * directory, and also reads file versions and the iTunes library ID. Both GetCigOffset overloads
 * extract the INI through UtilTools.InitResource and read the value under section "iTunes", keyed
 * by version. They then delete the extracted INI, so it does not persist between calls.
 */
using System.Collections.Generic;
using System.Diagnostics;
using LormeMex.Transfer.Util;
using System.IO;

namespace LormeMex.Util
{
    public class GlobalTools
    {
        public static int GetCigOffset()
        {
            string iniPath, tmpPath;
            int iTunesOffset = 0;

            string AppdataPath=GetAppDataTempPath();//获取缓存目录

            if (UtilTools.InitResource(AppdataPath, out iniPath, out tmpPath))
            {
                string curver = GetiTunesVersion();  //获取iTunes版本号
                UtilTools.GetIniValue(iniPath, "iTunes", curver, out iTunesOffset);
            }
            // Runs even when InitResource returned false; File.Exists returns false for a null
            // path, so nothing is deleted in that case.
            if (File.Exists(iniPath))
            {
                File.Delete(iniPath);
            }

            return iTunesOffset;
        }

        /// <summary>
        /// 获取指定iTunes版本的偏移量
        /// </summary>
        /// <param name="iTunesVer"></param>
        /// <returns></returns>
        public static int GetCigOffset(string iTunesVer)
        {
            string iniPath, tmpPath;
            int iTunesOffset = 0;

            string AppdataPath=GetAppDataTempPath();//获取缓存目录

            if (UtilTools.InitResource(AppdataPath, out iniPath, out tmpPath))
            {
                UtilTools.GetIniValue(iniPath, "iTunes", iTunesVer, out iTunesOffset);
            }
            if (File.Exists(iniPath))
            {
                File.Delete(iniPath);
            }
            return iTunesOffset;
        }

        public static string GetiTunesVersion()
        {
            return "11.1.1.11";
        }

        public static string GetFileVersion(string FilePath)
        {
            string FileVersion = "";

            if (File.Exists(FilePath))
            {
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(FilePath);
                FileVersion = fv.FileVersion;
            }

            return FileVersion;
        }

        public static string GetAppDataTempPath()
        {
            return BriviTec.Tool.CommonTools.GetAPPDATAPath();
        }

        public static string GetiTunesLibID()
        {
            string path = BriviTec.Tool.CommonTools.iTunesFolderPath(BriviTec.Tool.CommonTools.FolderType.MusicFolder);
            string libid = "";
            if (!string.IsNullOrEmpty(path))
            {
                // When the music folder path is null or empty it is left as is, File.Exists fails
                // and the method returns an empty string.
                path = Path.Combine(path, "iTunes Music Library.xml");
            }            
            if (File.Exists(path))
            {
                Dictionary<string, object> myDictionary = (Dictionary<string, object>)BriviTec.Plist.PListReadWrite.readPlist(path);
                // Throws if the plist root is not a string-keyed dictionary or lacks the "Library
                // Persistent ID" key; nothing here catches it.
                libid = myDictionary["Library Persistent ID"].ToString();
            }
                        

            return libid;
        }
    }
}
