/*
 * Probes a media file through a MediaTypeDll handle held by one shared instance and copies what it
 * reports into a MediaFile. On first use, GetMediaInfo opens the handle through OpenMediaInfo.
 * Only if that succeeded does it read general, video, audio and image fields as strings and parse
 * them, treating an empty string as zero. CloseMediaInfo drops the handle and clears the success
 * flag, so the next GetMediaInfo call opens it again. Nothing in the class guards the shared
 * handle or getInstence against concurrent calls.
 */
using System;
using System.Text.RegularExpressions;
using LormeMex.Converter.MediaEntity;
using BriviTec.SysLog;
using BriviTec.MediaInfo;

namespace LormeMex.Converter.MediaInfo
{
    /// <summary>
    ///     使用MediaInfo获取视频相关数据
    /// </summary>
    public class MediaInfoTool : IDisposable
    {
        private static MediaInfoTool _instence = null;
        /// <summary>
        /// True only after OpenMediaInfo passes its version check. It gates every read in
        /// GetMediaInfo.
        /// </summary>
        private bool IsInitSuccesss;
        private MediaTypeDll MediaType;


        private MediaInfoTool()
        {
        }

        /// <summary>
        ///     关闭MediaInfo的工作
        /// </summary>
        public void CloseMediaInfo()
        {
            // The flag is cleared before Close, so any later GetMediaInfo call reopens the handle
            // instead of using a closed one.
            if (MediaType != null)
            {
                IsInitSuccesss = false;
                MediaType.Close();
                MediaType = null;
            }
        }

        /// <summary>
        /// Dispose leaves the handle open, and only CloseMediaInfo closes it.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        ///     单例模式加载该类.
        /// </summary>
        /// <returns></returns>
        public static MediaInfoTool getInstence()
        {
            // The instance is created on the first call without a lock.
            if ((_instence == null))
            {
                _instence = new MediaInfoTool();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        ///     获取信息
        /// </summary>
        /// 本处默认可以正确接收信息。异常操作没有捕获。
        /// <param name="mediaPath">MEDIATYPE文件地址</param>

        public MediaFile GetMediaInfo(string mediaPath)
        {
            MediaFile outputInfo = new MediaFile(mediaPath);
            // An exception from OpenMediaInfo is logged and swallowed. The flag then stays false,
            // and the MediaFile is returned as constructed, with InfoGathered not set here.
            if (!IsInitSuccesss)
            {
                LogMessager.WriteDebug("OpenMediaInfo start");
                try
                {
                    OpenMediaInfo();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug(string.Format("OpenMediaInfo exception {0}", ex.Message));
                }
                LogMessager.WriteDebug(string.Format("OpenMediaInfo end, IsInitSuccesss is {0}", IsInitSuccesss ? "True" : "False"));
            }
            if (IsInitSuccesss)
            {
                LogMessager.WriteDebug("MediaType.Open start");
                // Exceptions from Open are not caught here and reach the caller.
                MediaType.Open(mediaPath);
                LogMessager.WriteDebug("MediaType.Open end");
                outputInfo.RawInfo = "";
                if (MediaType.MediaKind == MediaTypes.Audio)
                {
                    outputInfo.MediaType = MediaTypeEnum.Audio;
                }
                else if (MediaType.MediaKind == MediaTypes.Video)
                {
                    outputInfo.MediaType = MediaTypeEnum.Video;
                }
                else
                {
                    outputInfo.MediaType = MediaTypeEnum.Unknown;
                }
                // Duration is read as milliseconds. For example, "90500" becomes 90.5 seconds.
                // Text that is not an integer makes Convert.ToInt64 throw FormatException.
                string Duration = MediaType.Get(StreamKind.General, 0, "Duration");
                //时长
                outputInfo.Duration = TimeSpan.FromMilliseconds(Convert.ToInt64((string.IsNullOrEmpty(Duration))
                                                                                    ? "0"
                                                                                    : Duration));

                string BitRate = MediaType.Get(StreamKind.Video, 0, "BitRate");
                // This reads the video stream bit rate and integer-divides it by 1024, so
                // "1500000" becomes 1464. VideoBitRate below keeps the same value unscaled.
                outputInfo.BitRate = Convert.ToInt64((string.IsNullOrEmpty(BitRate)) ? "0" : BitRate)/1024;


                outputInfo.RawAudioFormat = "";
                // The name is lowercased before matching, and the "mp" test runs before "aac".
                string AudioFormat = MediaType.Get(StreamKind.Audio, 0, "Format").ToLower();
                if (!string.IsNullOrEmpty(AudioFormat))
                {
                    if (AudioFormat.Contains("mp"))
                    {
                        outputInfo.AudioFormat = MediaFormatEnum.MP;
                    }
                    else if (AudioFormat.Contains("aac"))
                    {
                        outputInfo.AudioFormat = MediaFormatEnum.AAC;
                    }
                    else
                    {
                        outputInfo.AudioFormat = MediaFormatEnum.Unknown;
                    }
                }
                else
                {
                    // An empty audio format overrides the kind set above with Unknown, even for a
                    // video file, and leaves AudioFormat unchanged.
                    outputInfo.MediaType = MediaTypeEnum.Unknown;
                }

                outputInfo.RawVideoFormat = "";
                string VideoFormat = MediaType.Get(StreamKind.Video, 0, "Format").ToLower();
                if (!string.IsNullOrEmpty(VideoFormat))
                {
                    // Lowercasing lets names such as "AVC" match "avc".
                    if (VideoFormat.Contains("h264") || VideoFormat.Contains("avc"))
                    {
                        outputInfo.VideoFormat = MediaFormatEnum.H264;
                    }
                    else if (VideoFormat.Contains("mpeg4") || VideoFormat.Contains("mpeg-4"))
                    {
                        outputInfo.VideoFormat = MediaFormatEnum.MPEG4;
                    }
                    else
                    {
                        outputInfo.VideoFormat = MediaFormatEnum.Unknown;
                    }
                }
                else
                {
                    outputInfo.VideoFormat = MediaFormatEnum.Unknown;
                }

                string Width = MediaType.Get(StreamKind.Video, 0, "Width");
                outputInfo.Width = Convert.ToInt32((string.IsNullOrEmpty(Width)) ? "0" : Width);

                string Height = MediaType.Get(StreamKind.Video, 0, "Height");
                outputInfo.Height = Convert.ToInt32((string.IsNullOrEmpty(Height)) ? "0" : Height);

                string FrameRate = MediaType.Get(StreamKind.Video, 0, "FrameRate");
                outputInfo.FrameRate = Convert.ToDouble((string.IsNullOrEmpty(FrameRate)) ? "0" : FrameRate);

                string FrameCount = MediaType.Get(StreamKind.Video, 0, "FrameCount");
                outputInfo.TotalFrames = Convert.ToInt64((string.IsNullOrEmpty(FrameCount)) ? "0" : FrameCount);

                //音频比特率
                string AudioBitRate = MediaType.Get(StreamKind.Audio, 0, "BitRate");
                outputInfo.AudioBitRate = Convert.ToDouble((string.IsNullOrEmpty(AudioBitRate)) ? "0" : AudioBitRate);

                string VideoBitRate = MediaType.Get(StreamKind.Video, 0, "BitRate");
                outputInfo.VideoBitRate = Convert.ToDouble((string.IsNullOrEmpty(VideoBitRate)) ? "0" : VideoBitRate);

                string SamplingRate = MediaType.Get(StreamKind.Audio, 0, "SamplingRate");
                // (\d)* also matches empty strings, so the first non-empty run of digits is taken.
                // For example, "44.1" gives 44. For an empty input the collection holds one empty
                // match, so the loop assigns nothing and SamplingRate keeps its constructed value.
                Regex r = new Regex(@"(\d)*", RegexOptions.Compiled);
                MatchCollection mc = r.Matches(SamplingRate);
                if (mc != null && mc.Count > 0)
                {
                    foreach (Match item in mc)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            try
                            {
                                outputInfo.SamplingRate = Convert.ToInt64(item.Value);
                                break;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    outputInfo.SamplingRate = 44100;
                }


                // 视频长宽比（SAR）——单元格的大小是指显示设备的单个像素的大小。
                string SAR = MediaType.Get(StreamKind.Video, 0, "PixelAspectRatio");
                if (!string.IsNullOrEmpty(SAR))
                {
                    // ":1" is appended to the reported ratio, so "1.778" becomes "1.778:1".
                    outputInfo.SAR = string.Format("{0}:{1}", SAR, 1);
                }
                else
                {
                    outputInfo.SAR = "";
                }

                // 显示长宽比（DAR）——则表示该像素区域被播放器缩放到何种尺寸。
                string DAR = MediaType.Get(StreamKind.Video, 0, "DisplayAspectRatio");
                if (!string.IsNullOrEmpty(DAR))
                {
                    outputInfo.DAR = string.Format("{0}:{1}", DAR, 1);
                }
                else
                {
                    outputInfo.DAR = "";
                }

                // The image stream value is used as DAR only when the video stream reported no
                // display aspect ratio.
                string Rotation = MediaType.Get(StreamKind.Image, 0, ":Height");
                if (string.IsNullOrEmpty(outputInfo.DAR) && !string.IsNullOrEmpty(Rotation))
                {
                    outputInfo.DAR = string.Format("{0}:{1}", Rotation, 1);
                }
                else if (outputInfo.DAR == null)
                {
                    outputInfo.DAR = "";
                }
                // The conversion window defaults to the whole file. For example, a 90.5 second
                // file gets start 0 and length 90.5.
                outputInfo.ConvertStart = 0;
                outputInfo.ConvertLength = outputInfo.Duration.TotalSeconds;
                outputInfo.InfoGathered = true;
            }
            return outputInfo;
        }

        /// <summary>
        ///     开启MediaInfo的工作
        /// </summary>
        public void OpenMediaInfo()
        {
            // A new handle is created on every call. An empty "Info_Version" reply is taken as a
            // failed load, and the handle is discarded.
            MediaType = new MediaTypeDll();
            if (MediaType.Option("Info_Version", "").Length == 0)
            {
                MediaType = null;
                IsInitSuccesss = false;
                return;
            }
            // The replies to these two option queries are not used. Only the version check decides
            // success.
            MediaType.Option("Info_Parameters");
            MediaType.Option("Info_Codecs");
            IsInitSuccesss = true;
        }
    }
}
