using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LormeMex.Converter.MediaEntity;
using BriviTec.SysLog;

namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    /// <summary>
    /// 用 FFmpeg 转换媒体：在后台进程中转换，由其输出的 time= 报告进度，结束时给出结果（视频另截一张封面）
    /// </summary>
    public class ConvertEncoder
    {
        private static readonly Regex TimePattern = new Regex(@"time=\s*(\d+):(\d+):(\d+(?:\.\d+)?)", RegexOptions.Compiled);
        private static readonly Regex DurationPattern = new Regex(@"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)(?:.*bitrate:\s*(\d+)\s*kb/s)?", RegexOptions.Compiled);
        private Process _process;

        public event EventHandler<EncodeProgressEventArgs> OnEncodeProgress;

        public event EventHandler<EncodeFinishedEventArgs> OnEncodeFinished;

        /// <summary>
        /// FFmpeg 程序；相对路径从程序目录算起
        /// </summary>
        public string FFmpegPath { get; set; }

        private string ProgramPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FFmpegPath); }
        }

        /// <summary>
        /// 开始转换：encodingCommand 为 FFmpeg 的编码参数；视频（thumbnailSize 不为空）转换后在第 thumbnailSecond 秒截取该大小的封面
        /// </summary>
        public void EncodeVideoAsync(MediaFile mediaFile, string encodingCommand, string outputPath, int thumbnailSecond, string thumbnailSize)
        {
            EncodedMedia result = new EncodedMedia();
            result.SourceMediaPath = mediaFile.Path;
            result.EncodedMediaPath = outputPath;
            StringBuilder log = new StringBuilder();
            _process = CreateProcess(string.Format("-i \"{0}\" {1} \"{2}\"", mediaFile.Path, encodingCommand, outputPath));
            _process.EnableRaisingEvents = true;
            _process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }
                log.AppendLine(e.Data);
                Match match = TimePattern.Match(e.Data);
                if (match.Success && OnEncodeProgress != null)
                {
                    EncodeProgressEventArgs args = new EncodeProgressEventArgs();
                    args.MediaName = Path.GetFileName(mediaFile.Path);
                    args.RawOutputLine = e.Data;
                    args.CurrDateTime = (long)ToSeconds(match);
                    args.TotalDateTime = (long)mediaFile.ConvertLength;
                    args.Percentage = (short)(mediaFile.ConvertLength > 0 ? Math.Min(100, ToSeconds(match) * 100 / mediaFile.ConvertLength) : 0);
                    OnEncodeProgress(this, args);
                }
            };
            _process.Exited += (sender, e) =>
            {
                Process process = (Process)sender;
                process.WaitForExit();
                result.EncodingLog = log.ToString();
                result.Success = process.ExitCode == 0 && File.Exists(outputPath);
                process.Dispose();
                if (result.Success && !string.IsNullOrEmpty(thumbnailSize))
                {
                    result.ThumbnailPath = CreateThumbnail(outputPath, thumbnailSecond, thumbnailSize);
                }
                LogMessager.WriteDebug(string.Format("Encode {0}: {1}", outputPath, result.Success));
                if (OnEncodeFinished != null)
                {
                    EncodeFinishedEventArgs args = new EncodeFinishedEventArgs();
                    args.EncodedMediaInfo = result;
                    OnEncodeFinished(this, args);
                }
            };
            _process.Start();
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// 停止正在进行的转换（之后照常报告结束，结果为失败）
        /// </summary>
        public void CancelConvertProcess()
        {
            try
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// 由 FFmpeg 读出的文件信息（时长、码率、编码、画面大小、采样率）填入 mediaFile
        /// </summary>
        public void GetMediaInfo(MediaFile mediaFile)
        {
            string output;
            using (Process process = CreateProcess(string.Format("-i \"{0}\"", mediaFile.Path)))
            {
                process.Start();
                output = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            mediaFile.RawInfo = output;
            mediaFile.MediaType = MediaTypeEnum.Unknown;
            Match duration = DurationPattern.Match(output);
            if (duration.Success)
            {
                mediaFile.Duration = TimeSpan.FromSeconds(ToSeconds(duration));
                mediaFile.BitRate = duration.Groups[4].Success ? long.Parse(duration.Groups[4].Value) : 0;
            }
            Match audio = Regex.Match(output, @"Stream #.*Audio:\s*(\w+).*?(\d+) Hz(?:.*?(\d+) kb/s)?");
            if (audio.Success)
            {
                mediaFile.MediaType = MediaTypeEnum.Audio;
                mediaFile.RawAudioFormat = audio.Groups[1].Value;
                mediaFile.AudioFormat = audio.Groups[1].Value.StartsWith("mp") ? MediaFormatEnum.MP : audio.Groups[1].Value == "aac" ? MediaFormatEnum.AAC : MediaFormatEnum.Unknown;
                mediaFile.SamplingRate = long.Parse(audio.Groups[2].Value);
                mediaFile.AudioBitRate = audio.Groups[3].Success ? double.Parse(audio.Groups[3].Value) * 1000 : 0;
            }
            Match video = Regex.Match(output, @"Stream #.*Video:\s*(\w+).*?, (\d{2,5})x(\d{2,5})(?: \[SAR (\d+:\d+) DAR (\d+:\d+)\])?(?:.*?([\d.]+) fps)?");
            if (video.Success)
            {
                mediaFile.MediaType = MediaTypeEnum.Video;
                mediaFile.RawVideoFormat = video.Groups[1].Value;
                mediaFile.VideoFormat = video.Groups[1].Value == "h264" ? MediaFormatEnum.H264 : video.Groups[1].Value == "mpeg4" ? MediaFormatEnum.MPEG4 : MediaFormatEnum.Unknown;
                mediaFile.Width = int.Parse(video.Groups[2].Value);
                mediaFile.Height = int.Parse(video.Groups[3].Value);
                mediaFile.SAR = video.Groups[4].Value;
                mediaFile.DAR = video.Groups[5].Value;
                mediaFile.FrameRate = video.Groups[6].Success ? double.Parse(video.Groups[6].Value, CultureInfo.InvariantCulture) : 0;
            }
            mediaFile.ConvertStart = 0;
            mediaFile.ConvertLength = mediaFile.Duration.TotalSeconds;
            mediaFile.InfoGathered = duration.Success;
        }

        private string CreateThumbnail(string videoPath, int second, string size)
        {
            string thumbnail = Path.ChangeExtension(videoPath, ".jpg");
            using (Process process = CreateProcess(string.Format(CultureInfo.InvariantCulture, "-y -ss {0} -i \"{1}\" -vframes 1 -s {2} \"{3}\"", second, videoPath, size, thumbnail)))
            {
                process.Start();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 && File.Exists(thumbnail) ? thumbnail : "";
            }
        }

        private Process CreateProcess(string arguments)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(ProgramPath, arguments);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            return process;
        }

        private static double ToSeconds(Match match)
        {
            return int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60
                + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        }
    }
}
