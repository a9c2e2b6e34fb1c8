/*
 * Carries one conversion request: the source path, the chosen video bit rate and size as text, and
 * the probed MediaFile. The string fields start as empty strings rather than null, while
 * MediaFileInfo stays null until it is assigned. Every property is a plain get and set with no
 * validation or parsing, so values such as the bit rate are kept exactly as the caller supplies
 * them.
 */
using System;

namespace LormeMex.Converter.MediaEntity
{
    /// <summary>
    /// 用于主窗体和添加转换的窗体之间传递参数
    /// </summary>
   public class ConverDescrible
    {
        //文件地址
        private string _filePath="";

        /// <summary>
        /// 用于转换的视频比特率
        /// </summary>
        private string _vedeoBitrate="";
        /// <summary>
        /// 用于转换的视频尺寸
        /// </summary>
        private string _vedeoSize="";

        /// <summary>
        /// 相关视频文件
        /// </summary>
        private MediaFile _mediaFileInfo;

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// 相关视频文件
        /// </summary>
        public MediaFile MediaFileInfo
        {
            get
            {
                return _mediaFileInfo;
            }
            // Nothing ties MediaFileInfo to FilePath, so the two can describe different files if
            // they are set separately.
            set
            {
                _mediaFileInfo = value;
            }
        }

        /// <summary>
        /// 视频比特率
        /// </summary>
        public string VedeoBitrate
        {
            get
            {
                return _vedeoBitrate;
            }
            set
            {
                _vedeoBitrate = value;
            }
        }

        /// <summary>
        /// 视频尺寸
        /// </summary>
        public string VedeoSize
        {
            get
            {
                return _vedeoSize;
            }
            set
            {
                _vedeoSize = value;
            }
        }

    }
}
