using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LormeMex.Converter.MediaEntity;

namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    /// <summary>
    /// 调用 ffmpeg 程序：读取媒体信息，或在后台线程中转换一个文件并报告进度与结果。
    /// FFmpegPath 为相对路径时按程序所在目录解析。
    /// </summary>
    public class ConvertEncoder
    {
        private Process _process;
        private bool _cancelled;

        public string FFmpegPath { get; set; }

        public event EventHandler<EncodeProgressEventArgs> OnEncodeProgress;

        public event EventHandler<EncodeFinishedEventArgs> OnEncodeFinished;

        /// <summary>
        /// Kills the running encode; its finished event then reports a failure.
        /// </summary>
        public void CancelConvertProcess()
        {
            _cancelled = true;
            try
            {
                var process = _process;
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("CancelConvertProcess exception {0}", ex.Message));
            }
        }

        /// <summary>
        /// Fills media from "ffmpeg -i" output: duration, overall bitrate (kb/s), the first video and audio
        /// stream, and the media type; RawInfo keeps the whole output.
        /// </summary>
        public void GetMediaInfo(MediaFile media)
        {
            string output;
            RunFFmpeg(string.Format("-nostdin -hide_banner -i \"{0}\"", media.Path), null, out output);
            media.RawInfo = output;

            var duration = Regex.Match(output, @"Duration: (\d+):(\d+):(\d+(?:\.\d+)?)");
            if (duration.Success)
            {
                media.Duration = TimeSpan.FromHours(int.Parse(duration.Groups[1].Value)) +
                                 TimeSpan.FromMinutes(int.Parse(duration.Groups[2].Value)) +
                                 TimeSpan.FromSeconds(double.Parse(duration.Groups[3].Value, CultureInfo.InvariantCulture));
                media.InfoGathered = true;
            }
            var bitrate = Regex.Match(output, @"Duration: .*bitrate: (\d+) kb/s");
            if (bitrate.Success)
            {
                media.BitRate = Convert.ToDouble(bitrate.Groups[1].Value);
            }

            var video = Regex.Match(output, @"Stream #.*?: Video: (\w+)(.*)");
            if (video.Success && !video.Groups[2].Value.Contains("(attached pic)"))
            {
                media.MediaType = MediaTypeEnum.Video;
                media.RawVideoFormat = video.Groups[1].Value;
                if (media.RawVideoFormat == "h264")
                {
                    media.VideoFormat = MediaFormatEnum.H264;
                }
                else if (media.RawVideoFormat == "mpeg4")
                {
                    media.VideoFormat = MediaFormatEnum.MPEG4;
                }
                var details = video.Groups[2].Value;
                var size = Regex.Match(details, @", (\d+)x(\d+)");
                if (size.Success)
                {
                    media.Width = int.Parse(size.Groups[1].Value);
                    media.Height = int.Parse(size.Groups[2].Value);
                }
                var aspect = Regex.Match(details, @"SAR (\d+:\d+) DAR (\d+:\d+)");
                if (aspect.Success)
                {
                    media.SAR = aspect.Groups[1].Value;
                    media.DAR = aspect.Groups[2].Value;
                }
                var videoBitrate = Regex.Match(details, @"(\d+) kb/s");
                if (videoBitrate.Success)
                {
                    media.VideoBitRate = Convert.ToDouble(videoBitrate.Groups[1].Value) * 1000;
                }
                var fps = Regex.Match(details, @"([\d.]+) fps");
                if (fps.Success)
                {
                    media.FrameRate = double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture);
                    media.TotalFrames = Convert.ToInt64(media.FrameRate * media.Duration.TotalSeconds);
                }
            }

            var audio = Regex.Match(output, @"Stream #.*?: Audio: (\w+)(.*)");
            if (audio.Success)
            {
                if (media.MediaType == MediaTypeEnum.Unknown)
                {
                    media.MediaType = MediaTypeEnum.Audio;
                }
                media.RawAudioFormat = audio.Groups[1].Value;
                if (media.RawAudioFormat.StartsWith("mp"))
                {
                    media.AudioFormat = MediaFormatEnum.MP;
                }
                else if (media.RawAudioFormat == "aac")
                {
                    media.AudioFormat = MediaFormatEnum.AAC;
                }
                var details = audio.Groups[2].Value;
                var rate = Regex.Match(details, @"(\d+) Hz");
                if (rate.Success)
                {
                    media.SamplingRate = Convert.ToInt64(rate.Groups[1].Value);
                }
                var audioBitrate = Regex.Match(details, @"(\d+) kb/s");
                if (audioBitrate.Success)
                {
                    media.AudioBitRate = Convert.ToDouble(audioBitrate.Groups[1].Value) * 1000;
                }
            }

            media.ConvertStart = 0;
            media.ConvertLength = media.Duration.TotalSeconds;
        }

        /// <summary>
        /// Converts media to outPath with the given ffmpeg output arguments on a background thread. When
        /// thumbnailSize ("WxH") is given, a frame at thumbnailSecond (0 for shorter media) of the output is
        /// saved as "Thumbnail Folder/&lt;name&gt;.jpg" beside it. OnEncodeFinished is raised on that thread.
        /// </summary>
        public void EncodeVideoAsync(MediaFile media, string args, string outPath, int thumbnailSecond, string thumbnailSize)
        {
            _cancelled = false;
            var thread = new Thread(() => Encode(media, args, outPath, thumbnailSecond, thumbnailSize));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Encode(MediaFile media, string args, string outPath, int thumbnailSecond, string thumbnailSize)
        {
            var result = new EncodedMedia();
            result.SourceMediaPath = media.Path;
            result.EncodedMediaPath = outPath;
            string log;
            var mediaName = Path.GetFileName(media.Path);
            var totalSeconds = media.ConvertLength;
            var exitCode = RunFFmpeg(string.Format("-nostdin -hide_banner -i \"{0}\" {1}\"{2}\"", media.Path, args, outPath),
                line => ReportProgress(line, mediaName, totalSeconds, media.TotalFrames), out log);
            result.EncodingLog = log;
            result.Success = exitCode == 0 && !_cancelled && File.Exists(outPath) && new FileInfo(outPath).Length > 0;

            if (result.Success && !string.IsNullOrEmpty(thumbnailSize))
            {
                var thumbnailFolder = Path.Combine(Path.GetDirectoryName(outPath), "Thumbnail Folder");
                Directory.CreateDirectory(thumbnailFolder);
                var thumbnailPath = Path.Combine(thumbnailFolder, Path.GetFileNameWithoutExtension(outPath) + ".jpg");
                var second = media.ConvertLength > thumbnailSecond ? thumbnailSecond : 0;
                string thumbnailLog;
                if (RunFFmpeg(string.Format("-nostdin -hide_banner -y -ss {0} -i \"{1}\" -frames:v 1 -s {2} \"{3}\"",
                        second, outPath, thumbnailSize, thumbnailPath), null, out thumbnailLog) == 0 && File.Exists(thumbnailPath))
                {
                    result.ThumbnailPath = thumbnailPath;
                }
            }

            if (OnEncodeFinished != null)
            {
                OnEncodeFinished(this, new EncodeFinishedEventArgs { EncodedMediaInfo = result });
            }
        }

        /// <summary>
        /// ffmpeg's status lines ("frame= 12 fps=0.0 ... time=00:00:01.50 ...") become progress events.
        /// </summary>
        private void ReportProgress(string line, string mediaName, double totalSeconds, long totalFrames)
        {
            var time = Regex.Match(line, @"time=(\d+):(\d+):(\d+(?:\.\d+)?)");
            if (!time.Success || OnEncodeProgress == null)
            {
                return;
            }
            var seconds = int.Parse(time.Groups[1].Value) * 3600 + int.Parse(time.Groups[2].Value) * 60 +
                          double.Parse(time.Groups[3].Value, CultureInfo.InvariantCulture);
            var args = new EncodeProgressEventArgs();
            args.MediaName = mediaName;
            args.RawOutputLine = line;
            args.CurrDateTime = Convert.ToInt64(seconds);
            args.TotalDateTime = Convert.ToInt64(totalSeconds);
            args.TotalFrames = totalFrames;
            args.Percentage = totalSeconds > 0 ? (short)Math.Min(100, Math.Floor(seconds * 100 / totalSeconds)) : (short)0;
            var frame = Regex.Match(line, @"frame=\s*(\d+)");
            if (frame.Success)
            {
                args.CurrentFrame = Convert.ToInt64(frame.Groups[1].Value);
            }
            var fps = Regex.Match(line, @"fps=\s*([\d.]+)");
            if (fps.Success)
            {
                args.FPS = (short)double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            OnEncodeProgress(this, args);
        }

        /// <summary>
        /// Runs ffmpeg to its end; every line it writes to stderr goes to onLine and into output.
        /// Returns the exit code, or -1 when ffmpeg can't be started.
        /// </summary>
        private int RunFFmpeg(string arguments, Action<string> onLine, out string output)
        {
            var path = FFmpegPath;
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
            var text = new StringBuilder();
            try
            {
                var info = new ProcessStartInfo(path, arguments);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.RedirectStandardError = true;
                using (var process = Process.Start(info))
                {
                    _process = process;
                    string line;
                    while ((line = process.StandardError.ReadLine()) != null)
                    {
                        text.AppendLine(line);
                        if (onLine != null)
                        {
                            onLine(line);
                        }
                    }
                    process.WaitForExit();
                    _process = null;
                    output = text.ToString();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                _process = null;
                text.AppendLine(ex.Message);
                BriviTec.SysLog.LogMessager.WriteDebug(string.Format("ffmpeg {0} exception {1}", arguments, ex.Message));
                output = text.ToString();
                return -1;
            }
        }
    }
}
