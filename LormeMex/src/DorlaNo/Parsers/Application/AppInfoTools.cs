/*
 * Reads app display names and icon data from a connected device through the IPhone provider taken
 * from the IPod's file system. Names are cached in a dictionary keyed by app key, such as
 * "com.apple.iBooks". GetDeskTopAppNames fills the cache by opening the springboard icon service,
 * querying it and closing it again. Icon reads also open the service first, and OpenAppSpringBoard
 * returns false when there is no IPod.
 */
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorlaNo.Parsers.Application
{
    public class AppInfoTools
    {
        //声明一个全局变量（字段）
        private IPhone _iphone = null;
        private LormeMex.IPod _ipod;


        //声明一个字段（全局变量）
        //字段在声明的时候尽量不要去初始化
        private Dictionary<string, string> appNameDicts = null;

        /// <summary>
        /// 构造函数:类名+()+{}
        /// </summary>
        public AppInfoTools(LormeMex.IPod ipod)
        {
            _ipod = ipod;
            appNameDicts = new Dictionary<string, string>();



            if (_ipod != null)
            {
                _iphone = (IPhone)_ipod.FileSystem.GetProvider();
            }
        }



        


        /// <summary>
        /// 是否安装了IBooks 应用程序
        /// </summary>
        public bool CheckInstalliBooksApp()
        {
            if (appNameDicts == null)
            {
                appNameDicts = new Dictionary<string, string>();
            }
            if (appNameDicts.Count == 0)
            {
                // The cache is loaded lazily. If the device reports no apps, the cache stays empty
                // and the next call reloads it again.
                GetDeskTopAppNames(false);
            }

            return (appNameDicts != null && appNameDicts.ContainsKey("com.apple.iBooks"));
        }


        /// <summary>
        /// 关闭应用程序图标界面
        /// </summary>
        public void CloseAppSpringBoard()
        {
            _iphone.CloseAppIconconnect();
        }
        /// <summary>
        /// 获取程序显示的名称
        /// </summary>
        public string GetAppDisplayName(string AppKey)
        {
            string AppName = "";
            // This does not load names itself, so it returns an empty string until
            // GetDeskTopAppNames or CheckInstalliBooksApp has filled the cache, or when the key is
            // unknown.
            if (appNameDicts.Count > 0)
            {
                if (appNameDicts.ContainsKey(AppKey))
                {
                    AppName = appNameDicts[AppKey];
                }
            }
            return AppName;
        }

        /// <summary>
        /// 获取程序的图标数据
        /// </summary>
        public byte[] GetAppIconData(string AppKey)
        {
            byte[] ImageDatas = null;
            try
            {
                ImageDatas = _iphone.GetAppIconDatas(AppKey);
                // A null or empty result gets one retry: the service is closed and reopened, then
                // queried again. If reopening fails, the empty result is kept.
                if (ImageDatas == null || ImageDatas.Count() == 0)
                {
                    CloseAppSpringBoard();
                    if (OpenAppSpringBoard())
                    {
                        ImageDatas = _iphone.GetAppIconDatas(AppKey);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a null return.
                BriviTec.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), BriviTec.SysLog.LogMessager.LogMessageType.Error);
                ImageDatas = null;
            }

            return ImageDatas;
        }

        /// <summary>
        /// 获取主屏幕的所有App 的AppKey 和显示名称
        /// </summary>
        public void GetDeskTopAppNames(bool isRefresh)
        {
            if (isRefresh == false)
            {
                // Without refresh, an existing cache is kept and only an empty one is reloaded.
                if ((appNameDicts == null || appNameDicts.Count == 0) )
                {
                    if (OpenAppSpringBoard())
                    {
                        // The provider's dictionary replaces the cache. The service is closed only
                        // when opening succeeded.
                        appNameDicts = _iphone.GetAppKeyAndDisplayName();
                        CloseAppSpringBoard();
                    }                                
                    
                }
            }
            else
            {
                // Refresh clears the cache first, so if opening fails the cache is left empty.
                appNameDicts.Clear();
                if (OpenAppSpringBoard())
                {
                    appNameDicts = _iphone.GetAppKeyAndDisplayName();
                    CloseAppSpringBoard();
                }
                  
            }

        }

        #region IPhone 的图标读取方法
        /// <summary>
        /// 启动桌面程序图标的服务
        /// </summary>
        public bool OpenAppSpringBoard()
        {
            if (_ipod == null)
            {
                return false;
            }

            if (_iphone == null)
            {
                // This fetches the provider when it was not set by the constructor.
                _iphone = (IPhone)_ipod.FileSystem.GetProvider();
            }

            return _iphone.InitAppIconSpringBoard();
        }

        /// <summary>
        /// 读取导入iPad 中的程序数据
        /// </summary>
        public byte[] ReadImportAppIconData(string Appkey)
        {
            byte[] ImageDatas = null;
            if (OpenAppSpringBoard())
            {
                ImageDatas = GetAppIconData(Appkey);
                // GetAppIconData may already have closed and reopened the service, so it is closed
                // here once the read is done.
                _iphone.CloseAppIconconnect();
            }
            return ImageDatas;


        }
        #endregion



    }
}
