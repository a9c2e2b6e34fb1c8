/*
 * Wraps a lazily created iTunesLib.iTunesApp COM object and the media folders that sit beside its
 * library file. InitiTunesInstence creates the object on first use and, while the music or app
 * folder path is empty, works out the folder paths from the library file's location, creating
 * missing folders. The constructor does nothing, so subclasses such as PlaylistCOM call
 * InitiTunesInstence before touching itApp. ControliTunesBrowserWindow sets one flag on the
 * player's browser window, and subclasses supply SetiTunesWindowMinmized on top of it.
 */
using System;

using BriviTec.SysLog;
using System.IO;
using ObmeNia.iTunesLibCom.Model;
using ObmeNia.Util;

namespace ObmeNia.iTunesLibCom
{
    /// <summary>
    /// Base for the COM wrappers: holds the player instance and the media folders beside the
    /// library file.
    /// </summary>
    public abstract class iTunesLibCOM
    {
        private string _saveAppPath;

        /// <summary>
        /// Starts as "" while the other two paths start null; InitiTunesInstence does not test this
        /// one, so it is only filled in when the music or app path triggers a lookup.
        /// </summary>
        private string _saveBookPath = "";
        private string _saveMediaPath;

        /// <summary>
        /// Null until InitiTunesInstence runs; GetiTunesFileSavePath dereferences it without a
        /// check, so it relies on that order.
        /// </summary>
        public iTunesLib.iTunesApp itApp;

        protected iTunesLibCOM()
        {
        }

        //设置iTunes窗口大小
        /// <summary>
        /// 设置iTunes窗口大小
        /// </summary>
        /// <param name="windowType">窗口类型</param>
        /// <param name="SetVal">是否设置true/false</param>
        /// <returns></returns>
        public bool ControliTunesBrowserWindow(WindowType windowType, bool SetVal)
        {
            // Each matched case returns true at once, so this false comes back only when there is
            // no browser window, the setter throws, or windowType matches none of the four cases.
            bool bResult = false;
            InitiTunesInstence();
            if (itApp.BrowserWindow != null)
            {
                try
                {
                    switch (windowType)
                    {
                        case WindowType.Minimized:
                            {
                                itApp.BrowserWindow.Minimized = SetVal;
                                return true;
                            }
                        case WindowType.Maximized:
                            {
                                itApp.BrowserWindow.Maximized = SetVal;
                                return true;
                            }
                        case WindowType.Zoomed:
                            {
                                itApp.BrowserWindow.Zoomed = SetVal;
                                return true;
                            }
                        case WindowType.Visible:
                            {
                                itApp.BrowserWindow.Visible = SetVal;
                                return true;
                            }
                    }
                }
                catch (Exception exp)
                {
                    bResult = false;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Creates the Media, Music, Mobile Applications and Books folders under the library folder
        /// when they are missing, then stores their paths.
        /// </summary>
        private void GetiTunesFileSavePath()
        {
            //1.获取Itl文件地址
            string ItlFilePath = itApp.LibraryXMLPath;

            if (string.IsNullOrEmpty(ItlFilePath))
            {
                // Falls back to a path found elsewhere when the player reports no library file.
                ItlFilePath = UtilTool.GetiTunesLibraryItlFilePath();
            }
            //2.获取iTunes文件目录
            if (!string.IsNullOrEmpty(ItlFilePath))
            {
                // For a library file at C:\Music\iTunes\iTunes Library.xml this gives
                // C:\Music\iTunes, and the folders below become C:\Music\iTunes\iTunes Media\Music
                // and so on.
                string ItlDir = Path.GetDirectoryName(ItlFilePath);
                if (!string.IsNullOrEmpty(ItlDir) && Directory.Exists(ItlDir))//文件存在
                {
                    string iTunesMediaDir = Path.Combine(ItlDir, "iTunes Media");
                    if (!Directory.Exists(iTunesMediaDir))
                    {
                        Directory.CreateDirectory(iTunesMediaDir);
                    }
                    //歌曲保存目录
                    SaveMediaPath = Path.Combine(iTunesMediaDir, "Music");
                    if (!Directory.Exists(SaveMediaPath))
                    {
                        Directory.CreateDirectory(SaveMediaPath);
                    }

                    //App保存目录
                    SaveAppPath = Path.Combine(iTunesMediaDir, "Mobile Applications");
                    if (!Directory.Exists(SaveAppPath))
                    {
                        Directory.CreateDirectory(SaveAppPath);
                    }

                    SaveBookPath=Path.Combine(iTunesMediaDir, "Books");
                    if(!Directory.Exists(SaveBookPath))
                    {
                        Directory.CreateDirectory(SaveBookPath);
                    }
                  
                }
                else//文件不存在
                {
                    // The save paths stay unset here, so every later InitiTunesInstence call tries
                    // the lookup again.
                    LogMessager.WriteInfo("iTunesLirary iTunes Directory Not Exist.");
                }

            }
        }

        #region Public 方法

        #region Track

        /// <summary>
        /// 初始化iTunes实例
        /// </summary>
        public void InitiTunesInstence()
        {
            // Only the first call builds the COM object; later calls reuse it.
            if (itApp == null)
            {
                itApp = new iTunesLib.iTunesApp();
            }

            //获取存储目录
            if (string.IsNullOrEmpty(SaveMediaPath)||string.IsNullOrEmpty(SaveAppPath))
            {
                // Needs itApp to be set, which is why it comes after the creation step.
                GetiTunesFileSavePath();
            }
        }

        /// <summary>
        /// PlaylistCOM implements this by passing WindowType.Minimized and true to
        /// ControliTunesBrowserWindow.
        /// </summary>
        public abstract bool SetiTunesWindowMinmized();

        #endregion Track

        #endregion Public 方法

        /// <summary>
        /// These are plain stores; a value set from outside survives later InitiTunesInstence calls
        /// as long as both the music and app paths are non-empty.
        /// </summary>
        public string SaveAppPath
        {
            get
            {
                return _saveAppPath;
            }

            set
            {
                _saveAppPath = value;
            }
        }

        public string SaveBookPath
        {
            get
            {
                return _saveBookPath;
            }

            set
            {
                _saveBookPath = value;
            }
        }

        public string SaveMediaPath
        {
            get
            {
                return _saveMediaPath;
            }

            set
            {
                _saveMediaPath = value;
            }
        }
    }
}
