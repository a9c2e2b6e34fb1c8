/*
 * Decides whether a media file must be re-encoded for the connected device, queues files and
 * encodes them one at a time through a ConvertEncoder, reporting progress and results through its
 * events. Callers take the single instance from getInstence and then call ReInit, which creates
 * the encoder and resets state. They call LoadDeviceSupportEntity to set the device limits,
 * CreateConvertInfo for each file, and then ConvertMedia. ConvertMedia starts the first file, and
 * each encoder finish callback starts the next, so a batch runs as a chain of callbacks until the
 * queue is empty or cancellation is seen. Counters and the second totals are shared along that
 * chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LormeMex;
using LormeMex.CommonEnum;
using LormeMex.Converter.DeviceConfig;
using LormeMex.Converter.FFMPEGEncoderAsync;
using LormeMex.Converter.MediaEntity;
using LormeMex.Converter.MediaInfo;

namespace LormeMex.Converter.ConvertTools
{
    /// <summary>
    /// The constructor is private, so the one instance comes from getInstence. Its fields keep
    /// their values from batch to batch until ReInit resets them.
    /// </summary>
    public class MediaConverter
    {
        private static MediaConverter _instence = null;

        public AutoResetEvent _EventSemaphore = new AutoResetEvent(false);
        private int CancelCount = 0;
        public object[] completeParms;
        private ConfigPlist config;
        private ConvertEncoder ConvEnc;
        private bool ConvertCancel;
        /// <summary>
        /// Maps each successfully encoded output path to its thumbnail path. It is filled by
        /// WriteArtworkToFile and is not cleared by ReInit, so entries persist across batches.
        /// </summary>
        public Dictionary<string, string> ConvertArtwork = new Dictionary<string, string>();
        /// <summary>
        /// This resolves to the linked Queue declared in this same namespace, which takes
        /// precedence over the imported System.Collections.Generic one. That is why it exposes
        /// Length, EnQueue and DeQueue.
        /// </summary>
        public Queue<MediaFile> ConvertDescrQueue = new Queue<MediaFile>();
        /// <summary>
        /// Output folder. ConverterSingleMedia fills it with the app-data temp path when it is
        /// empty, and appends a ConvertCache folder unless the path already ends with that name.
        /// </summary>
        public string ConvertTempPath = null;
        /// <summary>
        /// Seconds of media started so far in this batch, including the file now encoding. Each
        /// file's seconds are added before its encode begins, which is why the progress handler
        /// subtracts the seconds still remaining.
        /// </summary>
        private long CurrCompleteDatetime = 0L;
        private int CurrentItemCount = 0;
        private DeviceEntity DeviceMediaDisc;
        private int FaildCount = 0;
        private IPod ipod;
        public bool? IsChangeCachePath = null;
        /// <summary>
        /// When true, each file becomes a low-quality AAC clip that is renamed from .m4a to .m4r
        /// after encoding, and progress counts each file's ConvertLength instead of its full
        /// duration.
        /// </summary>
        public bool IsRingtone = false;
        /// <summary>
        /// Output paths of finished encodes in this batch. ConverterSingleMedia also checks them to
        /// give later outputs unique names.
        /// </summary>
        public List<string> OutputPathList = new List<string>();

        private RingtoneConfigPlist ringtoneConfig;
        private int SuccessCount = 0;
        /// <summary>
        /// Total seconds for the whole batch, computed once in ConvertMedia. It is the denominator
        /// of every total percentage.
        /// </summary>
        private long TotalDatetime;
        private int TotalItemCount = 0;

        public event AllEncodeFinishedHandler AllEncodeFinishedEvent;

        public event EncodeFinishedHandler EncodeFinishedEvent;

        public event EncodePopupHandler EncodePopupEvent;

        public event EncodeProgressHandler EncodeProgressEvent;

        public event EncodeProgressMessageHandler EncodeProgressMessageEvent;

        public event EncodeTotalProgressHandler EncodeTotalProgressEvent;

        /// <summary>
        /// ConvEnc_OnEncodeFinished and ConverterSingleMedia pass the success, failed and cancelled
        /// counts in parms, in that order, with the message id MSG_COM_Convert_Result.
        /// </summary>
        public delegate void AllEncodeFinishedHandler(string messID, params object[] parms);

        public delegate void EncodeFinishedHandler(bool Success, string EncodedMediaPath, string ThumbnailPath,
            string EncodingLog);

        public delegate void EncodePopupHandler(string messID, ErrorLevelEnum errLevel, params object[] parms);

        /// <summary>
        /// Times are in seconds: the position and length of the current item, then the batch
        /// position and total. TotalProgressValue is a floored percentage of the batch.
        /// </summary>
        public delegate void EncodeProgressHandler(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime,
            long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue);

        public delegate void EncodeProgressMessageHandler(string fileName);

        public delegate void EncodeTotalProgressHandler(int currCount, int totalCount);

        private MediaConverter()
        {
        }

        /// <summary>
        /// Returns the target frame size as "WxH". When the source exceeds the screen and has a
        /// usable DAR, the frame is shrunk to fit; otherwise the source size is kept. The result is
        /// empty if either computed side is 0. Example, landscape screen 480x320 with source
        /// 720x576: the height becomes 320 and the width floor(720*320/576) = 400, giving
        /// "400x320". Example, portrait screen 320x480 with source 1280x720: the width becomes 320
        /// and the height floor(720*0.25) = 180, giving "320x180".
        /// </summary>
        private string CalculateMediaSize(ref MediaFile Media)
        {
            var result = "";
            double newWidth = 0;
            double newHeight = 0;

            double arWidth = 0;
            double arHeight = 0;
            var isSizeGreater = true;

            if (!string.IsNullOrEmpty(Media.DAR))
            {
                var widthArHeight = Media.DAR.Trim().Split(':');
                if (widthArHeight.Length == 2)
                {
                    arWidth = string.IsNullOrEmpty(widthArHeight[0]) ? 0 : Convert.ToDouble(widthArHeight[0]);
                    arHeight = string.IsNullOrEmpty(widthArHeight[1]) ? 0 : Convert.ToDouble(widthArHeight[1]);

                    if (arWidth != 0 && arHeight != 0)
                    {
                        // Scaling happens only when either side exceeds the screen. The first fit
                        // pins the screen's shorter side and scales the other side by the source's
                        // own width/height ratio, not by the DAR.
                        if (Media.Width > DeviceMediaDisc.ScreenWidth || Media.Height > DeviceMediaDisc.ScreenHeight)
                        {
                            if (DeviceMediaDisc.ScreenWidth < DeviceMediaDisc.ScreenHeight)
                            {
                                newWidth = DeviceMediaDisc.ScreenWidth;
                                newHeight =
                                    Math.Floor(Media.Height*((double) DeviceMediaDisc.ScreenWidth/Media.Width));
                            }
                            else
                            {
                                newHeight = DeviceMediaDisc.ScreenHeight;
                                newWidth =
                                    Math.Floor(Media.Width*((double) DeviceMediaDisc.ScreenHeight/Media.Height));
                            }

                            // If the first fit still overflows, the overflowing side is snapped
                            // down to a multiple of 4 and the other side is recomputed from the
                            // DAR, also snapped to 4. Example: screen 480x320, source 1920x800,
                            // DAR 12:5. The first fit gives width 768, which exceeds 480, so width
                            // = 480 and height = floor(480*5/12/4)*4 = 200.
                            if (newWidth > DeviceMediaDisc.ScreenWidth)
                            {
                                newWidth = Math.Floor(DeviceMediaDisc.ScreenWidth/4.0)*4;
                                newHeight = Math.Floor(newWidth*(arHeight/arWidth)/4)*4;
                            }

                            if (newHeight > DeviceMediaDisc.ScreenHeight)
                            {
                                newHeight = Math.Floor(DeviceMediaDisc.ScreenHeight/4.0)*4;
                                newWidth = Math.Floor(newHeight*(arWidth/arHeight)/4)*4;
                            }
                        }
                        else
                        {
                            isSizeGreater = false;
                        }
                    }
                    else
                    {
                        isSizeGreater = false;
                    }
                }
                else
                {
                    isSizeGreater = false;
                }
            }
            else
            {
                isSizeGreater = false;
            }


            // Covers a missing, malformed or zero DAR and a source that already fits. In all of
            // these the source dimensions pass through unchanged.
            if (!isSizeGreater)
            {
                newWidth = Media.Width;
                newHeight = Media.Height;
            }

            if (newWidth != 0 && newHeight != 0)
            {
                result = string.Format("{0}x{1}", newWidth, newHeight);
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the file must be converted for the loaded device, -1 when it can be used
        /// as is, and -2 when no device has been loaded or its media info cannot be read. Example:
        /// a 1920x1080 H264 video on a device whose VideoMaxWidth is 640 returns 0.
        /// </summary>
        public int CheckDeviceConvert(IPod pod, string mediapath, bool ConvertVideo, bool ConvertAudio,
            bool SupportVideo, bool SupportAudio)
        {
            var result = false;
            if (DeviceMediaDisc == null)
            {
                return -2;
            }
            MediaFile mFile = null;
            try
            {
                mFile = GetMediaInfo(mediapath);
            }
            catch (Exception ex)
            {
                mFile = null;
                // A reader exception is logged and handled like missing info, so the method
                // returns -2.
                BriviTec.SysLog.LogMessager.WriteInfo(string.Format("GetMediaInfo exception is {0}", ex.Message));
            }

            if (mFile == null)
            {
                return -2;
            }

            if (mFile.MediaType == MediaTypeEnum.Video)
            {
                // H264 and MPEG4 each need conversion if the device lacks that codec, if the frame
                // exceeds VideoMaxWidth or VideoMaxHeight, or if the video bit rate exceeds that
                // codec's maximum. The checks are tried in that order.
                if (mFile.VideoFormat == MediaFormatEnum.H264)
                {
                    if (!DeviceMediaDisc.IsSupportH264)
                    {
                        result = true;
                    }
                    else if ((DeviceMediaDisc.VideoMaxWidth < mFile.Width) || (DeviceMediaDisc.VideoMaxHeight < mFile.Height))
                    {
                        result = true;
                    }
                    else if (DeviceMediaDisc.H264VideoMaxBitrate < mFile.VideoBitRate)
                    {
                        result = true;
                    }
                }
                else if (mFile.VideoFormat == MediaFormatEnum.MPEG4)
                {
                    if (!DeviceMediaDisc.IsSupportMPEG4)
                    {
                        result = true;
                    }
                    else if ((DeviceMediaDisc.VideoMaxWidth < mFile.Width) || (DeviceMediaDisc.VideoMaxHeight < mFile.Height))
                    {
                        result = true;
                    }
                    else if (DeviceMediaDisc.MPEG4VideoMaxBitrate < mFile.VideoBitRate)
                    {
                        result = true;
                    }
                }
                else if ((DeviceMediaDisc.VideoMaxWidth < mFile.Width) || (DeviceMediaDisc.VideoMaxHeight < mFile.Height))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else if (mFile.MediaType == MediaTypeEnum.Audio)
            {
                // MP and AAC audio need conversion when the device lacks the format or the audio
                // bit rate exceeds AudioMaxBitrate.
                if (mFile.AudioFormat == MediaFormatEnum.MP)
                {
                    if (!DeviceMediaDisc.IsSupportMP3)
                    {
                        result = true;
                    }
                    else if (DeviceMediaDisc.AudioMaxBitrate < mFile.AudioBitRate)
                    {
                        result = true;
                    }
                }
                else if (mFile.AudioFormat == MediaFormatEnum.AAC)
                {
                    if (!DeviceMediaDisc.IsSupportAAC)
                    {
                        result = true;
                    }
                    else if (DeviceMediaDisc.AudioMaxBitrate < mFile.AudioBitRate)
                    {
                        result = true;
                    }
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            if (result)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Deletes the Thumbnail Folder under ConvertTempPath together with its contents. Every
        /// exception is swallowed, including the one Path.Combine throws when ConvertTempPath is
        /// null.
        /// </summary>
        public void CleanConvertThumbnail()
        {
            try
            {
                var thumbnailFolderPath = Path.Combine(ConvertTempPath, "Thumbnail Folder");
                if (Directory.Exists(thumbnailFolderPath))
                {
                    Directory.Delete(thumbnailFolderPath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when the encoder finishes one file. It counts the outcome, raises
        /// EncodeFinishedEvent, then dequeues and starts the next file, so the batch advances only
        /// through this callback. When DeQueue returns null, the queue is empty and the summary
        /// event is raised instead.
        /// </summary>
        private void ConvEnc_OnEncodeFinished(object sender, EncodeFinishedEventArgs e)
        {
            if (e.EncodedMediaInfo.Success)
            {
                SuccessCount++;
                // The artwork pair is recorded under the encoder's output path, before any
                // ringtone rename below.
                WriteArtworkToFile(e.EncodedMediaInfo);
                if (IsRingtone)
                {
                    var fnPath = e.EncodedMediaInfo.EncodedMediaPath;
                    if (File.Exists(fnPath))
                    {
                        // The file is copied and then deleted rather than moved. File.Copy
                        // overwrites an existing .m4r. If the delete fails, the .m4a remains, but
                        // the reported and listed path is the .m4r either way.
                        var m4rPath = Path.Combine(Path.GetDirectoryName(fnPath),
                            Path.GetFileNameWithoutExtension(fnPath) + ".m4r");
                        File.Copy(fnPath, m4rPath, true);
                        try
                        {
                            File.Delete(fnPath);
                        }
                        catch
                        {
                        }
                        e.EncodedMediaInfo.EncodedMediaPath = m4rPath;
                    }
                }
                OutputPathList.Add(e.EncodedMediaInfo.EncodedMediaPath);
            }
            else
            {
                FaildCount++;

                // A failed encode's output file is removed when it exists; delete errors are
                // ignored.
                if (File.Exists(e.EncodedMediaInfo.EncodedMediaPath))
                {
                    try
                    {
                        File.Delete(e.EncodedMediaInfo.EncodedMediaPath);
                    }
                    catch
                    {
                    }
                }
            }

            if (EncodeFinishedEvent != null)
            {
                EncodeFinishedEvent(e.EncodedMediaInfo.Success, e.EncodedMediaInfo.EncodedMediaPath,
                    e.EncodedMediaInfo.ThumbnailPath, e.EncodedMediaInfo.EncodingLog);
                // The finish is logged only when EncodeFinishedEvent has a subscriber.
                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} convert finish",
                    e.EncodedMediaInfo.EncodedMediaPath));
            }

            // remove EventHandler if convert complete
            if (ConvEnc != null && (ConvertDescrQueue.Length == 0))
            {
                ConvEnc.OnEncodeProgress -= ConvEnc_OnEncodeProgress;
                ConvEnc.OnEncodeFinished -= ConvEnc_OnEncodeFinished;
            }

            // DeQueue returns null on an empty queue, and the null check below uses that to detect
            // the end of the batch.
            var mediaFile = ConvertDescrQueue.DeQueue();
            BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} remaining unconverted file",
                ConvertDescrQueue.Length));
            if (mediaFile != null)
            {
                // CurrCompleteDatetime does not yet include the next file, so this is the finished
                // share. Example: 60 of 240 seconds gives floor(25.0) = 25.
                var totalprodouble = Math.Floor(((double) CurrCompleteDatetime/TotalDatetime)*100);
                if (EncodeProgressEvent != null)
                {
                    EncodeProgressEvent(Path.GetFileName(mediaFile.Path), 0, Convert.ToInt64(mediaFile.ConvertLength),
                        CurrCompleteDatetime, TotalDatetime, 0, totalprodouble);
                }

                ConverterSingleMedia(mediaFile, config);
            }
            else
            {
                // Whatever is neither a success nor a failure counts as cancelled. Example: 5
                // items with 3 successes and 1 failure gives 1.
                CancelCount = TotalItemCount - SuccessCount - FaildCount;
                if (AllEncodeFinishedEvent != null)
                {
                    AllEncodeFinishedEvent("MSG_COM_Convert_Result",
                        new object[] {SuccessCount, FaildCount, CancelCount});
                }
            }
        }

        /// <summary>
        /// Turns the encoder's per-file position into batch figures. Example: a batch of 300 s
        /// where a 60 s file is done and a 120 s file is current, so CurrCompleteDatetime is 180,
        /// with the encoder at 30 of 120. The batch position is 180 - 90 = 90, and the total is
        /// floor(90/300*100) = 30.
        /// </summary>
        private void ConvEnc_OnEncodeProgress(object sender, EncodeProgressEventArgs e)
        {
            // convert percentage rate use resuming tech
            // convert formula:  previous CurrCompleteDatetime + now Convert progress alreay complete datetime
            // devide Total Datetime, times 100 equals total percentage
            var totalprodouble =
                Math.Floor(((double) (CurrCompleteDatetime - (e.TotalDateTime - e.CurrDateTime))/
                            TotalDatetime)*100);
            if (EncodeProgressEvent != null)
            {
                EncodeProgressEvent(e.MediaName, e.CurrDateTime, e.TotalDateTime,
                    CurrCompleteDatetime - (e.TotalDateTime - e.CurrDateTime), TotalDatetime, e.Percentage,
                    totalprodouble);
            }
        }


        /// <summary>
        /// Sets the flag that ConverterSingleMedia checks before each file, and asks the encoder to
        /// stop its running process. When the next file would start, the summary is raised with the
        /// unprocessed files counted as cancelled.
        /// </summary>
        public void ConverterCancel()
        {
            ConvertCancel = true;
            if (ConvEnc != null)
            {
                ConvEnc.CancelConvertProcess();
            }
        }


        /// <summary>
        /// Prepares and starts one encode. It resolves the cache folder, checks free space, adds
        /// the file's seconds to CurrCompleteDatetime, builds encoder arguments and a unique output
        /// name, then hands off to the encoder. Completion arrives in ConvEnc_OnEncodeFinished.
        /// config may be null for ringtones, because only the non-ringtone branch reads it.
        /// </summary>
        private void ConverterSingleMedia(MediaFile mediaFile, ConfigPlist config)
        {
            BriviTec.SysLog.LogMessager.WriteDebug("ConverterSingleMedia method enter");
            var fileName = "";
            var outputExt = "";
            var outputFileName = "";
            var convertParms = "";
            DriveInfo d = null;

            CurrentItemCount++;

            fileName = Path.GetFileName(mediaFile.Path);

            // Cancellation is checked once per file. The file about to start is neither a success
            // nor a failure, so the subtraction counts it among the cancelled.
            if (ConvertCancel)
            {
                CancelCount = TotalItemCount - SuccessCount - FaildCount;
                if (AllEncodeFinishedEvent != null)
                {
                    AllEncodeFinishedEvent("MSG_COM_Convert_Result",
                        new object[] {SuccessCount, FaildCount, CancelCount});
                }
                BriviTec.SysLog.LogMessager.WriteDebug("ConverterSingleMedia method out");
                return;
            }

            if (string.IsNullOrEmpty(ConvertTempPath))
            {
                ConvertTempPath = BriviTec.Tool.CommonTools.GetAppDataTempPath();
            }

            // The suffix check ignores case, so running this again does not nest another folder.
            // "Temp" becomes "Temp\ConvertCache" once and then stays that way.
            if (!ConvertTempPath.ToLower().EndsWith("convertcache"))
            {
                ConvertTempPath = Path.Combine(ConvertTempPath, "ConvertCache");
            }

            if (EncodeProgressMessageEvent != null)
            {
                EncodeProgressMessageEvent(fileName);
            }


            // Both paths through the body end in break, so it runs once. Free space is divided by
            // 1024 and compared with ConvertLength times BitRate plus a 30% margin. Example: a
            // length of 600 and a bit rate of 1000 need 780,000.
            while (true)
            {
                d = new DriveInfo(Path.GetPathRoot(ConvertTempPath));
                var driveavailablespace = d.AvailableFreeSpace/1024;

                long WholeSize = 0;
                WholeSize = Convert.ToInt64(mediaFile.ConvertLength*mediaFile.BitRate*1.30);
                if (driveavailablespace >= WholeSize)
                {
                    break;
                }

                if (EncodePopupEvent != null)
                {
                    EncodePopupEvent("MSG_Convert_Driver_OutofSpace", ErrorLevelEnum.Confrim, new object[] {d.Name});
                }
                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("{0} freespace size not Enough", d.Name));
                // Nothing here answers the out-of-space prompt (no caller sets _EventSemaphore), so
                // the current cache path is kept.
                break;
            }
            IsChangeCachePath = null;

            if (mediaFile != null)
            {
                // Adds this file's duration (the clip length for ringtones) before encoding so
                // progress reports can subtract what remains.
                CurrCompleteDatetime += IsRingtone
                    ? Convert.ToInt64(mediaFile.ConvertLength)
                    : Convert.ToInt64(mediaFile.Duration.TotalSeconds);
            }

            ConvEnc.FFmpegPath = "ffmpeg.static.exe";

            // The source name without its extension is reused so that the extension of the chosen
            // output format replaces the source's.
            fileName = Path.GetFileNameWithoutExtension(mediaFile.Path);

            var mediaSize = "";
            // Ringtones always use AAC at low quality in an .m4a container. The finish handler
            // later renames the result to .m4r.
            if (IsRingtone)
            {
                outputExt = ".m4a";
                convertParms = CreateConvertParms(MediaFormatEnum.AAC, true, MediaFormatEnum.AAC,
                    QualityTypeEnum.LowQuality, mediaFile, out mediaSize);
            }
            else
            {
                outputExt = GetConvertMediaExt(mediaFile, config);
                convertParms = CreateConvertParms(config.MediaFormat, config.AutoSize, config.AudioFormat,
                    config.Quality, mediaFile, out mediaSize);
            }
            if (!Directory.Exists(ConvertTempPath))
            {
                Directory.CreateDirectory(ConvertTempPath);
            }
            outputFileName = Path.Combine(ConvertTempPath, fileName + outputExt);
            // Names are compared without extension and ignoring case, so an earlier song.m4r or
            // song.mp4 also counts as taken. Example: if "song" exists, the next output is "song
            // (1)" and the one after that "song (2)".
            var dupIndex = 1;
            while (OutputPathList.Any(p => string.Equals(Path.ChangeExtension(p, null),
                Path.ChangeExtension(outputFileName, null), StringComparison.OrdinalIgnoreCase)))
            {
                outputFileName = Path.Combine(ConvertTempPath,
                    string.Format("{0} ({1}){2}", fileName, dupIndex++, outputExt));
            }

            // Results come back through the OnEncodeProgress and OnEncodeFinished handlers
            // attached in ConvertMedia.
            ConvEnc.EncodeVideoAsync(mediaFile, convertParms, outputFileName, 4, mediaSize);
            BriviTec.SysLog.LogMessager.WriteDebug("ConverterSingleMedia method out");
        }

        /// <summary>
        /// Starts a batch from the queued files and encodes only the first one; the rest follow
        /// from the finish callback. It needs ConvEnc from ReInit and the device from
        /// LoadDeviceSupportEntity, because ConfigPlist is built from that device and video sizing
        /// reads DeviceMediaDisc. With an empty queue it only sets the folder and attaches the
        /// handlers.
        /// </summary>
        public void ConvertMedia(string FolderPath, bool isRingtone)
        {
            BriviTec.SysLog.LogMessager.WriteDebug("ConvertMedia method enter");
            ConvertTempPath = FolderPath;
            // Removing the handlers before adding them keeps a single subscription when
            // ConvertMedia runs again on the same encoder.
            ConvEnc.OnEncodeProgress -= ConvEnc_OnEncodeProgress;
            ConvEnc.OnEncodeFinished -= ConvEnc_OnEncodeFinished;
            ConvEnc.OnEncodeProgress += ConvEnc_OnEncodeProgress;
            ConvEnc.OnEncodeFinished += ConvEnc_OnEncodeFinished;

            MediaFile mediaFile = null;
            if (ConvertDescrQueue.Length > 0)
            {
                IsRingtone = isRingtone;
                if (!IsRingtone)
                {
                    config = new ConfigPlist(ipod);
                    // Totals are taken before the first dequeue so that they cover the whole
                    // batch. CurrCompleteDatetime is 0 after ReInit, so the first report shows 0%.
                    TotalDatetime = GetTotalDateTime();
                    TotalItemCount = ConvertDescrQueue.Length;

                    mediaFile = ConvertDescrQueue.DeQueue();
                    var totalprodouble = Math.Floor(((double) CurrCompleteDatetime/TotalDatetime)*100);
                    if (EncodeProgressEvent != null)
                    {
                        EncodeProgressEvent(Path.GetFileName(mediaFile.Path), 0,
                            Convert.ToInt64(mediaFile.ConvertLength),
                            CurrCompleteDatetime, TotalDatetime, 0, totalprodouble);
                    }
                    ConverterSingleMedia(mediaFile, config);
                }
                else
                {
                    ringtoneConfig = new RingtoneConfigPlist(ipod);
                    TotalItemCount = ConvertDescrQueue.Length;
                    // Besides summing seconds, this sets each ringtone's clip start and length, so
                    // it must run before any file is encoded.
                    TotalDatetime = GetRingtoneTotalDateTime();
                    mediaFile = ConvertDescrQueue.DeQueue();
                    var totalprodouble = Math.Floor(((double) CurrCompleteDatetime/TotalDatetime)*100);
                    if (EncodeProgressEvent != null)
                    {
                        EncodeProgressEvent(Path.GetFileName(mediaFile.Path), 0,
                            Convert.ToInt64(mediaFile.ConvertLength),
                            CurrCompleteDatetime, TotalDatetime, 0, totalprodouble);
                    }
                    ConverterSingleMedia(mediaFile, null);
                }
            }
            BriviTec.SysLog.LogMessager.WriteDebug("ConvertMedia method out");
        }

        /// <summary>
        /// Enqueues the file only if it is video with both ConvertVideo and SupportVideo true, or
        /// audio or ringtone with both ConvertAudio and SupportAudio true. Returns whether the file
        /// was queued. A path that does not exist returns false without being read.
        /// </summary>
        public bool CreateConvertInfo(string mediapath, bool ConvertVideo, bool ConvertAudio, bool SupportVideo,
            bool SupportAudio)
        {
            BriviTec.SysLog.LogMessager.WriteDebug("CreateConvertInfo method enter");
            var result = false;
            if (File.Exists(mediapath))
            {
                var convertable = false;
                MediaFile mFile = null;
                mFile = GetMediaInfo(mediapath);
                if (mFile != null && mFile.MediaType == MediaTypeEnum.Video)
                {
                    convertable = ConvertVideo;
                    // With two bools, & is a plain AND (evaluating both operands), so both flags
                    // must be true.
                    if (SupportVideo & convertable)
                    {
                        convertable = true;
                    }
                    else
                    {
                        convertable = false;
                    }
                }
                else if ((mFile != null && mFile.MediaType == MediaTypeEnum.Audio) ||
                         mFile.MediaType == MediaTypeEnum.Ringtone)
                {
                    convertable = ConvertAudio;
                    if (SupportAudio & convertable)
                    {
                        convertable = true;
                    }
                    else
                    {
                        convertable = false;
                    }
                }

                if (convertable)
                {
                    ConvertDescrQueue.EnQueue(mFile);
                    result = true;
                }
                BriviTec.SysLog.LogMessager.WriteDebug(
                    string.Format(
                        "mediaFile info: AudioBitRate is {0}, AudioFormat is {1}, BitRate is {2}, ConvertLength is {3}, DAR is {4}, Duration is {5}, FrameRate is {6}, MediaType is {7}, Path is {8}, RawAudioFormat is {9}, RawVideoFormat is {10}, SamplingRate is {11}, SAR is {12}, TotalFrames is {13}, VideoBitRate is {14}, VideoFormat is {15}, Width is {16}, Height is {17}, ConvertStart is {18}",
                        mFile.AudioBitRate, mFile.AudioFormat.ToString(), mFile.BitRate, mFile.ConvertLength, mFile.DAR,
                        mFile.Duration, mFile.FrameRate,
                        mFile.MediaType.ToString(), mFile.Path, mFile.RawAudioFormat, mFile.RawVideoFormat,
                        mFile.SamplingRate, mFile.SAR, mFile.TotalFrames, mFile.VideoBitRate, mFile.VideoFormat,
                        mFile.Width, mFile.Height, mFile.ConvertStart));
            }
            BriviTec.SysLog.LogMessager.WriteDebug("CreateConvertInfo method out");
            return result;
        }

        /// <summary>
        /// Builds the encoder argument string through MediaEncoding.CreateParams, and returns the
        /// chosen video frame size in ThumbnailSize. ThumbnailSize is empty for audio and
        /// ringtones. For video, the frame is fitted by CalculateMediaSize when AutoSize is set or
        /// the source exceeds the device maximum; otherwise the source size is kept.
        /// </summary>
        private string CreateConvertParms(MediaFormatEnum ConvertFormat, bool AutoSize, MediaFormatEnum AudioFormat,
            QualityTypeEnum Quality, MediaFile Media, out string ThumbnailSize)
        {
            var param = "";
            var MediaSize = "";
            ThumbnailSize = "";
            if (IsRingtone)
            {
                return MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength,
                    Quality, ConvertFormat, IsRingtone);
            }

            if (Media.MediaType == MediaTypeEnum.Video)
            {
                if (AutoSize)
                {
                    MediaSize = CalculateMediaSize(ref Media);
                }
                else if ((Media.Width > DeviceMediaDisc.VideoMaxWidth) || (Media.Height > DeviceMediaDisc.VideoMaxHeight))
                {
                    MediaSize = CalculateMediaSize(ref Media);
                }
                else
                {
                    MediaSize = string.Format("{0}x{1}", Media.Width, Media.Height);
                }

                #region H264

                if (ConvertFormat == MediaFormatEnum.H264)
                {
                    // The video bit rate is the device maximum for the codec divided by 1000 with
                    // a k suffix. Example: 1500000 becomes "1500k".
                    param = MediaEncoding.CreateParams(string.Format("{0}k", DeviceMediaDisc.H264VideoMaxBitrate/1000),
                        MediaSize, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }

                #endregion

                #region MPEG4

                else if (ConvertFormat == MediaFormatEnum.MPEG4)
                {
                    param = MediaEncoding.CreateParams(string.Format("{0}k", DeviceMediaDisc.MPEG4VideoMaxBitrate/1000),
                        MediaSize, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }

                #endregion

                // An empty size from CalculateMediaSize leaves ThumbnailSize empty as well.
                if (MediaSize != "")
                {
                    ThumbnailSize = MediaSize;
                }
            }
            else
            {
                // For audio, the audio format replaces the video format. Any format other than MP
                // or AAC, like any video format other than H264 or MPEG4, leaves param empty.
                ConvertFormat = AudioFormat;
                if (ConvertFormat == MediaFormatEnum.MP)
                {
                    param = MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength, Quality
                        , ConvertFormat, false);
                }
                else if (ConvertFormat == MediaFormatEnum.AAC)
                {
                    param = MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength, Quality
                        , ConvertFormat, false);
                }
            }
            return param;
        }

        /// <summary>
        /// Video always maps to .mp4, whatever format is chosen. Audio maps to .mp3 only for MP,
        /// and every other audio format and media type maps to .m4a.
        /// </summary>
        private string GetConvertMediaExt(MediaFile mediaFile, ConfigPlist config)
        {
            if (mediaFile.MediaType == MediaTypeEnum.Video)
            {
                if (config.MediaFormat == MediaFormatEnum.H264)
                {
                    return ".mp4";
                }
                else if (config.MediaFormat == MediaFormatEnum.MPEG4)
                {
                    return ".mp4";
                }
                else
                {
                    return ".mp4";
                }
            }
            else if (mediaFile.MediaType == MediaTypeEnum.Audio)
            {
                if (config.AudioFormat == MediaFormatEnum.MP)
                {
                    return ".mp3";
                }
                else
                {
                    return ".m4a";
                }
            }
            else
            {
                return ".m4a";
            }
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static MediaConverter getInstence()
        {
            if (_instence == null)
            {
                _instence = new MediaConverter();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Reads media info with MediaInfoTool. If the reading is missing or incomplete, it probes
        /// the file again with a new ConvertEncoder, keeping the first reading's DAR, SAR and media
        /// type where they fill gaps. Video is incomplete when width, height, bit rate or sampling
        /// rate is 0, or DAR or SAR is empty. Audio is incomplete only when both bit rate and
        /// sampling rate are 0.
        /// </summary>
        private MediaFile GetMediaInfo(string mediapath)
        {
            var media = MediaInfoTool.getInstence();
            MediaFile mFile = null;
            var isInfocorrect = true;
            var DAR = "";
            var SAR = "";
            var MediaType = MediaTypeEnum.Unknown;
            try
            {
                mFile = media.GetMediaInfo(mediapath);
                DAR = mFile.DAR;
                SAR = mFile.SAR;
                MediaType = mFile.MediaType;
            }
            catch
            {
                mFile = null;
            }
            if (mFile == null)
            {
                isInfocorrect = false;
            }
            else if (mFile.MediaType == MediaTypeEnum.Unknown)
            {
                isInfocorrect = false;
            }
            else if (mFile.MediaType == MediaTypeEnum.Video)
            {
                if ((mFile.Width == 0) || (mFile.Height == 0) || (mFile.BitRate == 0) || (mFile.SamplingRate == 0) ||
                    (string.IsNullOrEmpty(DAR)) || (string.IsNullOrEmpty(SAR)))
                {
                    isInfocorrect = false;
                }
            }
            else
            {
                if ((mFile.BitRate == 0) && (mFile.SamplingRate == 0))
                {
                    isInfocorrect = false;
                }
            }
            if (!isInfocorrect)
            {
                try
                {
                    var convEnc = new ConvertEncoder();
                    convEnc.FFmpegPath = "ffmpeg.static.exe";
                    mFile = new MediaFile(mediapath);
                    convEnc.GetMediaInfo(mFile);
                }
                catch
                {
                }

                // A non-empty DAR or SAR from the first reading replaces the probe's value.
                if ((!string.IsNullOrEmpty(DAR)) && (DAR != mFile.DAR))
                {
                    mFile.DAR = DAR;
                }

                if ((!string.IsNullOrEmpty(SAR)) && (SAR != mFile.SAR))
                {
                    mFile.SAR = SAR;
                }

                // A ratio still missing is derived from the frame, rounded to two places, as
                // "x:1". Example: 1280x720 gives "1.78:1".
                if (string.IsNullOrEmpty(mFile.DAR))
                {
                    mFile.DAR = string.Format("{0}:{1}",
                        Math.Round((double) mFile.Width/mFile.Height, 2), "1");
                }

                if (string.IsNullOrEmpty(mFile.SAR))
                {
                    mFile.SAR = string.Format("{0}:{1}",
                        Math.Round((double) mFile.Width/mFile.Height, 2), "1");
                }


                // A type the probe left Unknown falls back to the first reading's type.
                if ((mFile.MediaType == MediaTypeEnum.Unknown) && (MediaType != mFile.MediaType))
                {
                    mFile.MediaType = MediaType;
                }

                // If the type is still unknown, the probe's raw text decides. "video" anywhere,
                // case-insensitive, means Video; everything else becomes Audio, whether or not
                // "audio" appears.
                if (mFile.MediaType == MediaTypeEnum.Unknown)
                {
                    if (mFile.RawInfo.ToLower().Contains("video"))
                    {
                        mFile.MediaType = MediaTypeEnum.Video;
                        return mFile;
                    }
                    if (mFile.RawInfo.ToLower().Contains("audio"))
                    {
                        mFile.MediaType = MediaTypeEnum.Audio;
                        return mFile;
                    }
                    mFile.MediaType = MediaTypeEnum.Audio;
                    return mFile;
                }
            }

            return mFile;
        }

        /// <summary>
        /// Rotates through the queue once, dequeuing and re-enqueuing each item, so the order and
        /// Length are unchanged. Along the way it sets each clip's start and length from
        /// ringtoneConfig and sums the clip seconds. With SecRest, the start is StartSecond and the
        /// existing ConvertLength is counted. Otherwise, a file no longer than the clip size is
        /// taken whole.
        /// </summary>
        private long GetRingtoneTotalDateTime()
        {
            long result = 0L;
            var mediaQueueLen = ConvertDescrQueue.Length;
            MediaFile media = null;
            if (mediaQueueLen > 0)
            {
                for (var i = 0; i < mediaQueueLen; i++)
                {
                    media = ConvertDescrQueue.DeQueue();
                    if (media != null)
                    {
                        if (ringtoneConfig.ConvertSize == RingtoneSizeEnum.SecRest)
                        {
                            media.ConvertStart = ringtoneConfig.StartSecond;
                            result += Convert.ToInt64(media.ConvertLength);
                        }
                        else
                        {
                            if (media.Duration.TotalSeconds < (int) ringtoneConfig.ConvertSize + 0.01)
                            {
                                result += Convert.ToInt64(media.Duration.TotalSeconds);
                            }
                            else
                            {
                                // When fewer than clip-size seconds remain after StartSecond, the
                                // clip is taken from the end instead. Example with size 30: a
                                // duration of 200 and StartSecond 180 give start 169.99 and length
                                // 30.01. StartSecond 60 gives start 60. Each adds 30.
                                if (media.Duration.TotalSeconds - ringtoneConfig.StartSecond <
                                    (int) ringtoneConfig.ConvertSize + 0.01)
                                {
                                    media.ConvertStart = media.Duration.TotalSeconds - ((int) ringtoneConfig.ConvertSize + 0.01);
                                    media.ConvertLength = (int) ringtoneConfig.ConvertSize + 0.01;
                                    result += Convert.ToInt64((int) ringtoneConfig.ConvertSize);
                                }
                                else
                                {
                                    media.ConvertStart = ringtoneConfig.StartSecond;
                                    media.ConvertLength = (int) ringtoneConfig.ConvertSize + 0.01;
                                    result += Convert.ToInt64((int) ringtoneConfig.ConvertSize);
                                }
                            }
                        }
                    }
                    // Null items are re-enqueued too, so the count stays the same.
                    ConvertDescrQueue.EnQueue(media);
                }
            }
            return result;
        }

        /// <summary>
        /// Sums the whole-file seconds by the same single rotation, leaving the queue order intact.
        /// Convert.ToInt64 rounds halves to even, so 59.5 counts as 60 and 60.5 also as 60.
        /// </summary>
        private long GetTotalDateTime()
        {
            long result = 0L;

            var mediaQueueLen = ConvertDescrQueue.Length;
            MediaFile media = null;
            if (mediaQueueLen > 0)
            {
                for (var i = 0; i < mediaQueueLen; i++)
                {
                    media = ConvertDescrQueue.DeQueue();
                    if (media != null)
                    {
                        result += Convert.ToInt64(media.Duration.TotalSeconds);
                    }
                    ConvertDescrQueue.EnQueue(media);
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the device and builds DeviceMediaDisc from its family. CheckDeviceConvert returns
        /// -2 until this has run.
        /// </summary>
        public void LoadDeviceSupportEntity(IPod pod)
        {
            ipod = pod;
            DeviceMediaDisc = new DeviceEntity(ipod.DeviceInfo.Family);
        }

        /// <summary>
        /// Resets for a new batch. It empties the queue, creates the encoder only once and reuses
        /// it afterwards, and clears the output list, every counter and flag, and all event
        /// subscribers. ConvertArtwork and ConvertTempPath keep their values.
        /// </summary>
        public void ReInit()
        {
            if (ConvertDescrQueue.Length > 0)
            {
                ConvertDescrQueue.InitQueue();
            }

            if (ConvEnc == null)
            {
                ConvEnc = new ConvertEncoder();
            }

            OutputPathList.Clear();

            TotalItemCount = 0;
            CurrentItemCount = 0;
            TotalDatetime = 0;
            CurrCompleteDatetime = 0L;
            SuccessCount = 0;
            FaildCount = 0;
            CancelCount = 0;
            IsChangeCachePath = null;
            ConvertCancel = false;
            IsRingtone = false;
            // The callers subscribe anew for each batch; handlers of an earlier batch (another request) must not run.
            AllEncodeFinishedEvent = null;
            EncodeFinishedEvent = null;
            EncodePopupEvent = null;
            EncodeProgressEvent = null;
            EncodeProgressMessageEvent = null;
            EncodeTotalProgressEvent = null;
        }

        /// <summary>
        /// Writes no file itself. It records the output-to-thumbnail pair in ConvertArtwork only if
        /// the thumbnail path is set and both files exist. If Add throws because the output path is
        /// already a key, the new thumbnail file is deleted and false is returned.
        /// </summary>
        private bool WriteArtworkToFile(EncodedMedia media)
        {
            if (!string.IsNullOrEmpty(media.ThumbnailPath))
            {
                if (File.Exists(media.EncodedMediaPath) && File.Exists(media.ThumbnailPath))
                {
                    try
                    {
                        ConvertArtwork.Add(media.EncodedMediaPath, media.ThumbnailPath);
                        return true;
                    }
                    catch
                    {
                        try
                        {
                            File.Delete(media.ThumbnailPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return false;
        }
    }
}
