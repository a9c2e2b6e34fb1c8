/*
 * Locates iTunes files on a Windows machine and offers small process and formatting helpers.
 * GetiTunesLibraryItlFilePath and GetiTunesMediaFolder both start with the library folder saved in
 * iTunesPrefs.xml. LastGetiTunesLibraryItlFilePath finds that file under the application data
 * folder that GetUserAppleComputerPath resolves. If that fails, they fall back to the My Music
 * folder from ReadiTunesMuiscFolder and then to guesses under the user profile. Registry reads
 * walk the current user's Explorer Shell Folders key through OpenRegistryPath. KillProc and
 * ProcExsit match running processes by name, and GetTimeString formats a millisecond count.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using BriviTec.Tool;
using BriviTec.Plist;
using System.Linq;
using System.Text;


namespace ObmeNia.Util
{
    public static class UtilTool
    {
        /// <summary>
        /// 获取iTunes资料档/iTunes Library.itl的地址
        /// </summary>
        /// <returns></returns>
        public static string GetiTunesLibraryItlFilePath()
        {
            // Tries three locations in order: the folder stored in iTunesPrefs.xml, then My
            // Music\iTunes, then the profile's Music\iTunes. The first location where iTunes
            // Library.itl exists is returned.
            string iTunesLibraryItlPath = "";


            iTunesLibraryItlPath = LastGetiTunesLibraryItlFilePath();
            if (string.IsNullOrEmpty(iTunesLibraryItlPath) || !File.Exists(iTunesLibraryItlPath))
            {
                BriviTec.SysLog.LogMessager.WriteInfo("didn't find user prefered itunes folder,the we have to use the default music folder");
                string musicFolder = ReadiTunesMuiscFolder();
                if (!string.IsNullOrEmpty(musicFolder))
                {
                    // Path.Combine inserts the separator, so a music folder of C:\Users\x\Music
                    // gives C:\Users\x\Music\iTunes\iTunes Library.itl.
                    iTunesLibraryItlPath = Path.Combine(musicFolder, @"iTunes\iTunes Library.itl");
                }
                if (!string.IsNullOrEmpty(iTunesLibraryItlPath) && File.Exists(iTunesLibraryItlPath))
                    return iTunesLibraryItlPath;
                BriviTec.SysLog.LogMessager.WriteInfo("default music folder doesn't contain iTunesLibrary.itl file");
                string userdir = null;
                try
                {
                    userdir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                }
                catch (Exception exp)
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("system special folder error:" + exp.StackTrace.ToString());
                }

                iTunesLibraryItlPath = Path.Combine(userdir, @"Music\iTunes\iTunes Library.itl");
                if (File.Exists(iTunesLibraryItlPath))
                {
                    return iTunesLibraryItlPath;
                }
                else
                {
                    List<string> allUsers = BriviTec.Tool.CommonTools.GetAllUsersOfSystem();
                    string users = "";
                    if (allUsers != null && allUsers.Count > 0)
                    {
                        foreach (string user in allUsers)
                        {
                            if (string.IsNullOrEmpty(users))
                                users += user;
                            else
                                users = users + "," + user;
                        }
                    }
                }
            }
            // After the fallback branch has run, the value here is the profile-based path, whose
            // file was found missing. A non-empty result therefore does not prove that the file
            // exists.
            return iTunesLibraryItlPath;
        }

        /// <summary>
        /// 获取iTunes的媒体库文件夹
        /// </summary>
        /// <returns></returns>
        public static string GetiTunesMediaFolder()
        {
            string iTunesLibraryItlPath = "";
            iTunesLibraryItlPath = LastGetiTunesLibraryItlFilePath();
            // A valid preferred library location wins, and its own folder is returned, not an
            // iTunes Media subfolder.
            if (!string.IsNullOrEmpty(iTunesLibraryItlPath) &&File.Exists(iTunesLibraryItlPath))
            {
                return Path.GetDirectoryName(iTunesLibraryItlPath);
            }

            string path = "";
            //这里如果音乐文件存放在D盘、E盘或者其他磁盘，那么默认查找会查到媒体文件不存在
            if (!string.IsNullOrEmpty(UtilTool.ReadiTunesMuiscFolder()))
            {
                path = Path.Combine(UtilTool.ReadiTunesMuiscFolder(), @"iTunes\iTunes Media");
            }
            // An empty path, which comes from a missing music folder, fails Directory.Exists and
            // falls through to the profile-based guess.
            if (!Directory.Exists(path))
            {
                string userdir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // This guess joins the profile root directly with iTunes\iTunes Media, with no
                // Music segment in between.
                path = Path.Combine(userdir, @"iTunes\iTunes Media");

                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.UserProfile", userdir));
                if (!Directory.Exists(path))
                {
                    BriviTec.SysLog.LogMessager.WriteDebug("Get iTunes Media folder failed by Environment.SpecialFolder.UserProfile.");
                    // The user list is gathered only for the debug message below; it does not
                    // change the path.
                    List<string> allUsers = BriviTec.Tool.CommonTools.GetAllUsersOfSystem();
                    string users = "";
                    if (allUsers != null && allUsers.Count > 0)
                    {
                        foreach (string user in allUsers)
                        {
                            if (string.IsNullOrEmpty(users))
                                users += user;
                            else
                                users = users + "," + user;

                        }
                    }
                    BriviTec.SysLog.LogMessager.WriteDebug(string.Format("System contant user is {0}, Current users iss {1}", users, BriviTec.Tool.CommonTools.GetCurrentUserOfSystemByAPI()));

                }
            }
            BriviTec.SysLog.LogMessager.WriteDebug(string.Format("Last get iTunes Media folder  path is {0}", path));
            // The path is returned whether or not it exists, so a caller may receive the last
            // guess for a missing folder.
            return path;
        }
        /// <summary>
        /// 将毫秒值转换为分:秒
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string GetTimeString(long seconds)
        {
            // The argument is in milliseconds. Integer division drops the remainder, so 1999
            // counts as 1 second.
            seconds /= 1000;
            int minutes = (int)(seconds / 60);
            int hours = minutes / 60;
            minutes -= hours * 60;
            // For 3,725,000 ms this gives 3725 s, 62 minutes, then hours 1 and minutes 2, and
            // finally seconds 3725 - 120 - 3600 = 5.
            seconds = seconds - minutes * 60 - hours * 3600;

            string result = "";

            // Hours appear only when non-zero, while minutes always take two digits. So 3,725,000
            // ms gives "01:02:05", 65,000 gives "01:05" and 3,600,000 gives "01:00:00".
            if (hours != 0)
                result += hours.ToString("00:");
            if (minutes != 0)
                result += minutes.ToString("00:");
            if (minutes == 0)
            {
                result += "00:";
            }
            result += seconds.ToString("00");

            // Anything under one second would show as 00:00, and an empty string is returned
            // instead.
            if (result == "00:00")
            {
                result = "";
            }

            return result;
        }
        /// <summary>
        /// 获取用户的Apple Computer目录的地址
        /// </summary>
        /// <returns></returns>
        private static string GetUserAppleComputerPath()
        {
            // Looks for the application data folder in three ways and stops at the first non-empty
            // answer. It returns that folder's Apple Computer subfolder, or an empty string when
            // the folder found does not exist.
            string szAppDataDir = "";

            try
            {
                szAppDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + ex.Message);
                szAppDataDir = "";
            }
            if (string.IsNullOrEmpty(szAppDataDir))
            {
                try
                {
                    // The second source is the AppData value under the current user's Explorer
                    // Shell Folders key, read through Register.
                    Register regtool = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", RegDomain.CurrentUser);
                    if (regtool.IsSubKeyExist())
                    {
                        szAppDataDir = regtool.ReadRegeditKey("AppData").ToString();
                    }
                }
                catch (Exception ex)
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("Register FolderPath Error," + ex.Message);
                    szAppDataDir = "";
                }
            }

            if (string.IsNullOrEmpty(szAppDataDir))
            {

                // The last resort is an AppData folder inside the Personal folder. It is created
                // on disk if missing, so this lookup can have a side effect.
                string tmp = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(tmp))
                {
                    tmp = Path.Combine(tmp, "AppData");
                    if (!Directory.Exists(tmp))
                    {
                        Directory.CreateDirectory(tmp);
                    }
                    szAppDataDir = tmp;

                }
            }

            if (!string.IsNullOrEmpty(szAppDataDir) && Directory.Exists(szAppDataDir))
            {
                // Only the application data folder itself is checked. The Apple Computer subfolder
                // may be absent, which LastGetiTunesLibraryItlFilePath tolerates because it tests
                // for the prefs file.
                return Path.Combine(szAppDataDir, "Apple Computer");
            }
            return "";
        }
        /// <summary>
        /// 杀死进程
        /// </summary>
        /// <param name="ProcesssName"></param>
        public static void KillProc(string ProcesssName)
        {
            // Names are compared case-insensitively, and ProcessName has no .exe extension, so
            // pass a name like "iTunes". Every match is killed, and an exception from Kill stops
            // the loop and reaches the caller.
            Process[] p = Process.GetProcesses();
            foreach (Process prc in p)
            {
                if (prc.ProcessName.ToString().ToLower() == ProcesssName.ToLower())
                {
                    prc.Kill();
                }
            }
        }
        /// <summary>
        /// 上一次读取的iTunes资料档/iTunes Library.itl的地址
        /// </summary>
        /// <returns></returns>
        private static string LastGetiTunesLibraryItlFilePath()
        {
            // Builds the library file path from the folder saved in iTunesPrefs.xml. It returns an
            // empty string when the Apple Computer folder, the prefs file, a readable parse, the
            // keys or the saved folder is missing.
            string iTunesLibraryItlPath = "";

            //先获取到Apple Computer,读取User Preferences
            string AppleComputerTempFolder = UtilTool.GetUserAppleComputerPath();
            if (!string.IsNullOrEmpty(AppleComputerTempFolder))
            {
                string iTunesPrefsxmlPath = Path.Combine(AppleComputerTempFolder, @"iTunes\iTunesPrefs.xml");
                if (File.Exists(iTunesPrefsxmlPath))
                {
                    //iTunesPrefs.xml中读取
                    object tryreadre = null;
                    Dictionary<string, object> hashdic = null;
                    try
                    {
                        // Any parse error is swallowed here and then handled the same way as an
                        // unreadable file.
                        tryreadre = BriviTec.Plist.PListReadWrite.readPlist(iTunesPrefsxmlPath);
                    }
                    catch
                    {
                        tryreadre = null;
                    }
                    if (tryreadre != null)
                    {
                        hashdic = tryreadre as Dictionary<string, object>;
                        if (hashdic.ContainsKey("User Preferences"))
                        {
                            Dictionary<string, object> userprefer = hashdic["User Preferences"] as Dictionary<string, object>;
                            if (!userprefer.ContainsKey("iTunes Library Location:1"))
                            {
                                return iTunesLibraryItlPath;
                            }
                            // The saved location is a byte array, which is decoded as UTF-16
                            // little-endian text to get the folder path.
                            byte[] tmpbts = (byte[])userprefer["iTunes Library Location:1"];
                            string musicLibDir = System.Text.Encoding.Unicode.GetString(tmpbts);

                            // Only the folder's existence is checked here; whether iTunes
                            // Library.itl is inside it is left to the callers.
                            if (!string.IsNullOrEmpty(musicLibDir) && Directory.Exists(musicLibDir))
                            {
                                iTunesLibraryItlPath = Path.Combine(musicLibDir, "iTunes Library.itl");
                            }
                        }
                        return iTunesLibraryItlPath;
                    }
                    else
                    {
                        BriviTec.SysLog.LogMessager.WriteInfo("Read iTunesPrefs.xml File Failed!");
                    }

                }
                else
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("iTunesPrefs.xml File Not Exist!");
                }
            }
            else
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Get User Apple Temp Path Error!");
            }

            return iTunesLibraryItlPath;
        }
        /// <summary>
        /// 按path获取注册表项
        /// </summary>
        /// <param name="root"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            // Drops the leading separator and appends a trailing one, then opens one segment per
            // pass from the key reached so far. For example, "\software\microsoft" opens software,
            // then microsoft under it. A missing segment makes OpenSubKey return null, so the next
            // pass throws, or null is returned if it was the last segment.
            s = s.Remove(0, 1) + "\\";
            while (s.IndexOf("\\") != -1)
            {
                root = root.OpenSubKey(s.Substring(0, s.IndexOf("\\")));
                s = s.Remove(0, s.IndexOf("\\") + 1);
            }
            return root;
        }
        /// <summary>
        /// 获取进程是否存在
        /// </summary>
        /// <param name="ProcesssName"></param>
        /// <returns></returns>
        public static bool ProcExsit(string ProcesssName)
        {
            bool isexsit = false;
            Process[] p = Process.GetProcesses();
            // Uses the same case-insensitive, extension-free name test as KillProc, applied to a
            // snapshot of the running processes.
            IEnumerable<Process> processes = from c in p
                                             where c.ProcessName.ToString().ToLower() ==
                                             ProcesssName.ToLower()
                                             select c;
            // A LINQ query is never null, so the result is simply whether any process matched.
            if (processes != null)
            {
                int count = processes.ToList<Process>().Count;
                isexsit = count > 0 ? true : false;
            }
            return isexsit;
        }
        /// <summary>
        /// 读取文件夹注册表项
        /// </summary>
        /// <returns></returns>
        public static RegistryKey ReadExplorerRegistryKey()
        {
            // The keys are opened read-only. The returned key is the caller's to dispose, and it
            // is null if any segment is missing.
            return OpenRegistryPath(Registry.CurrentUser, "\\software\\microsoft\\windows\\currentversion\\explorer\\shell folders");
        }
        /// <summary>
        /// 默认的文件夹地址
        /// </summary>
        /// <returns></returns>
        public static string ReadiTunesMuiscFolder()
        {
            // Returns the My Music folder from the environment, or else the My Music value of the
            // Shell Folders key. A failed registry read yields an empty string, so the result is
            // never null.
            string userMusicDir = null;
            try
            {
                userMusicDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            }
            catch (Exception exp)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("get system specialFolder error:" + exp.StackTrace.ToString());
            }

            BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.MyMusic", userMusicDir));
            if (string.IsNullOrEmpty(userMusicDir))
            {
                BriviTec.SysLog.LogMessager.WriteDebug("Get music folder failed by Environment.SpecialFolder.MyMusic.");

                try
                {
                    // GetValue returns null for a missing value, and calling ToString on that
                    // throws. The catch turns this, or a missing key, into an empty string.
                    userMusicDir = OpenRegistryPath(Registry.CurrentUser, "\\software\\microsoft\\windows\\currentversion\\explorer\\shell folders").GetValue("My Music").ToString();
                }
                catch
                {
                    BriviTec.SysLog.LogMessager.WriteDebug("Get music folder failed by Registry.");
                    userMusicDir = "";
                }
                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} from Registry", userMusicDir));
            }
            return userMusicDir;
        }
    }
}
