using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BriviTec.Plist;
using LormeMex;
using LormeMex.Converter.ConvertTools;
using LormeMex.Converter.DeviceConfig;
using LormeMex.Converter.MediaEntity;
using LormeMex.Converter.MediaInfo;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The conversion library on Debian's ffmpeg and libmediainfo: probing, converting for a device family,
    /// the per-device conversion and ringtone settings, and a file that is no media.
    /// </summary>
    [Collection("Service")]
    public class MediaConverterTests
    {
        private readonly ServiceFixture _service;

        public MediaConverterTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Runs a program to its end and gives its standard output.</summary>
        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, program + " " + arguments);
                return output;
            }
        }

        /// <summary>A media file made by ffmpeg from its lavfi test sources.</summary>
        private static string MakeMedia(string folder, string name, string sources)
        {
            string path = Path.Combine(folder, name);
            Run("ffmpeg", "-nostdin -hide_banner -loglevel error -y " + sources + " \"" + path + "\"");
            return path;
        }

        private static string Probe(string path, string entries)
        {
            return Run("ffprobe", "-v error -show_entries " + entries + " -of default=noprint_wrappers=1 \"" + path + "\"");
        }

        /// <summary>
        /// Converts what is queued, as the services do after PrepareImport has loaded the device; gives the
        /// summary (successes, failures, cancelled), the names of the files announced and the percentages
        /// reported for each file.
        /// </summary>
        private static object[] ConvertQueued(MediaConverter converter, string folder, bool isRingtone, List<string> announced,
            List<double> progress = null)
        {
            object[] summary = null;
            var done = new ManualResetEvent(false);
            MediaConverter.AllEncodeFinishedHandler finished = (messID, parms) =>
            {
                summary = parms;
                done.Set();
            };
            MediaConverter.EncodeProgressMessageHandler message = fileName => announced.Add(fileName);
            MediaConverter.EncodeProgressHandler percent = (fileName, itemTime, itemTotal, time, total, single, all) =>
            {
                if (progress != null)
                {
                    progress.Add(single);
                }
            };
            converter.AllEncodeFinishedEvent += finished;
            converter.EncodeProgressMessageEvent += message;
            converter.EncodeProgressEvent += percent;
            try
            {
                converter.ConvertMedia(folder, isRingtone);
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(120)), "conversion finished");
                return summary;
            }
            finally
            {
                converter.AllEncodeFinishedEvent -= finished;
                converter.EncodeProgressMessageEvent -= message;
                converter.EncodeProgressEvent -= percent;
            }
        }

        [Fact]
        public void MediaInfoToolReadsAudioAndVideoFiles()
        {
            string folder = ServiceFixture.NewPcFolder();
            string flac = MakeMedia(folder, "tone.flac", "-f lavfi -i sine=frequency=440:duration=1");
            string mp4 = MakeMedia(folder, "clip.mp4", "-f lavfi -i testsrc=size=320x240:rate=25:duration=1 -f lavfi -i sine=duration=1 -shortest -c:v libx264 -c:a aac");

            MediaFile audio = MediaInfoTool.getInstence().GetMediaInfo(flac);
            Assert.True(audio.InfoGathered);
            Assert.Equal(MediaTypeEnum.Audio, audio.MediaType);
            Assert.Equal(1.0, audio.Duration.TotalSeconds, 1);
            Assert.Equal(audio.Duration.TotalSeconds, audio.ConvertLength);
            Assert.Equal(44100, audio.SamplingRate);

            MediaFile video = MediaInfoTool.getInstence().GetMediaInfo(mp4);
            Assert.Equal(MediaTypeEnum.Video, video.MediaType);
            Assert.Equal(320, video.Width);
            Assert.Equal(240, video.Height);
            Assert.Equal(25.0, video.FrameRate);
            Assert.Equal(MediaFormatEnum.AAC, video.AudioFormat);
            Assert.Equal(MediaFormatEnum.H264, video.VideoFormat);
            Assert.Equal("1.333:1", video.DAR);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void VideoTheDeviceFamilyCannotPlayIsConvertedToMpeg4WithAThumbnail()
        {
            using (var session = new DeviceSession(_service, "00008030-CONVERT00001"))
            {
                string folder = ServiceFixture.NewPcFolder();
                string clip = MakeMedia(folder, "clip.mp4", "-f lavfi -i testsrc=size=320x240:rate=25:duration=1 -f lavfi -i sine=duration=1 -shortest -c:v libx264 -c:a aac");
                IPod pod = session.Pod;
                MediaConverter converter = MediaConverter.getInstence();

                // The stand-in's iPhone (a family the table doesn't list) plays H.264 up to 1920x1080.
                converter.LoadDeviceSupportEntity(pod);
                Assert.Equal(-1, converter.CheckDeviceConvert(pod, clip, true, true, true, true));

                // A first iPod touch plays MPEG-4 video only.
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "ProductType", "iPod1,1");
                pod.LightweightRefresh();
                Assert.Equal(IPodFamily.iPod_Touch_1, pod.DeviceInfo.Family);
                converter.LoadDeviceSupportEntity(pod);
                Assert.Equal(0, converter.CheckDeviceConvert(pod, clip, true, true, true, true));

                converter.ReInit();
                converter.ConvertArtwork.Clear();
                Assert.True(converter.CreateConvertInfo(clip, true, true, true, true));
                var announced = new List<string>();
                var progress = new List<double>();
                object[] summary = ConvertQueued(converter, folder, false, announced, progress);

                Assert.Equal(new object[] { 1, 0, 0 }, summary);
                Assert.Equal(new[] { "clip.mp4" }, announced);
                // The queue's start reports 0; ffmpeg's status lines report the encode's own progress.
                Assert.Equal(0, progress.First());
                Assert.Contains(progress, p => p > 0 && p <= 100);
                string output = converter.OutputPathList.Single();
                Assert.Equal(Path.Combine(folder, "ConvertCache", "clip.mp4"), output);
                string streams = Probe(output, "stream=codec_name,width,height");
                Assert.Contains("codec_name=mpeg4", streams);
                Assert.Contains("width=320", streams);
                Assert.Contains("height=240", streams);
                Assert.Contains("codec_name=aac", streams);
                Assert.True(File.Exists(converter.ConvertArtwork[output]));

                converter.ConvertTempPath = Path.Combine(folder, "ConvertCache");
                converter.CleanConvertThumbnail();
                Assert.False(Directory.Exists(Path.Combine(folder, "ConvertCache", "Thumbnail Folder")));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ConversionSettingsWrittenToTheDeviceChooseTheAudioFormat()
        {
            using (var session = new DeviceSession(_service, "00008030-CONVERT00002"))
            {
                string folder = ServiceFixture.NewPcFolder();
                string flac = MakeMedia(folder, "tone.flac", "-f lavfi -i sine=frequency=440:duration=1:sample_rate=48000");
                IPod pod = session.Pod;

                new ConfigPlist(pod).CreateConfigFile(MediaFormatEnum.H264, false, MediaFormatEnum.MP, QualityTypeEnum.LowQuality);
                Assert.True(File.Exists(Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "calriVioConfig", "calriVioConvertConfig.plist")));
                var config = new ConfigPlist(pod);
                Assert.Equal(MediaFormatEnum.H264, config.MediaFormat);
                Assert.False(config.AutoSize);
                Assert.Equal(MediaFormatEnum.MP, config.AudioFormat);
                Assert.Equal(QualityTypeEnum.LowQuality, config.Quality);

                MediaConverter converter = MediaConverter.getInstence();
                converter.LoadDeviceSupportEntity(pod);
                converter.ReInit();
                Assert.True(converter.CreateConvertInfo(flac, true, true, true, true));
                // A second source of the same name gets an output of its own.
                string other = MakeMedia(Directory.CreateDirectory(Path.Combine(folder, "b")).FullName, "tone.flac",
                    "-f lavfi -i sine=frequency=880:duration=1:sample_rate=48000");
                Assert.True(converter.CreateConvertInfo(other, true, true, true, true));
                object[] summary = ConvertQueued(converter, folder, false, new List<string>());

                Assert.Equal(new object[] { 2, 0, 0 }, summary);
                Assert.Equal(2, converter.OutputPathList.Distinct().Count(File.Exists));
                string output = converter.OutputPathList.First();
                Assert.Equal(".mp3", Path.GetExtension(output));
                MediaFile mp3 = MediaInfoTool.getInstence().GetMediaInfo(output);
                Assert.Equal(MediaFormatEnum.MP, mp3.AudioFormat);
                // Low quality resamples to 44.1 kHz.
                Assert.Equal(44100, mp3.SamplingRate);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RingtoneIsCutAsTheDeviceRingtoneSettingsSay()
        {
            using (var session = new DeviceSession(_service, "00008030-CONVERT00003"))
            {
                string folder = ServiceFixture.NewPcFolder();
                string song = MakeMedia(folder, "song.flac", "-f lavfi -i sine=frequency=440:duration=30:sample_rate=22050");
                IPod pod = session.Pod;

                new RingtoneConfigPlist(pod).CreateConfigFile(2.5, RingtoneSizeEnum.Sec25, true);
                var settings = new RingtoneConfigPlist(pod);
                Assert.Equal(2.5, settings.StartSecond);
                Assert.Equal(RingtoneSizeEnum.Sec25, settings.ConvertSize);
                Assert.True(settings.AllSkip);

                MediaConverter converter = MediaConverter.getInstence();
                converter.LoadDeviceSupportEntity(pod);
                converter.ReInit();
                Assert.True(converter.CreateConvertInfo(song, true, true, true, true));
                object[] summary = ConvertQueued(converter, folder, true, new List<string>());

                Assert.Equal(new object[] { 1, 0, 0 }, summary);
                string output = converter.OutputPathList.Single();
                Assert.Equal(Path.Combine(folder, "ConvertCache", "song.m4r"), output);
                Assert.False(File.Exists(Path.Combine(folder, "ConvertCache", "song.m4a")));
                MediaFile ringtone = MediaInfoTool.getInstence().GetMediaInfo(output);
                Assert.Equal(MediaFormatEnum.AAC, ringtone.AudioFormat);
                Assert.Equal(25.0, ringtone.Duration.TotalSeconds, 0);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FileThatIsNoMediaEndsAsAFailedConversion()
        {
            using (var session = new DeviceSession(_service, "00008030-CONVERT00004"))
            {
                string folder = ServiceFixture.NewPcFolder();
                string text = Path.Combine(folder, "notes.txt");
                File.WriteAllText(text, "not a song");
                IPod pod = session.Pod;
                MediaConverter converter = MediaConverter.getInstence();
                converter.LoadDeviceSupportEntity(pod);
                converter.ReInit();

                // Neither MediaInfo nor ffmpeg finds a stream, so it is taken for audio and queued.
                Assert.True(converter.CreateConvertInfo(text, true, true, true, true));
                object[] summary = ConvertQueued(converter, folder, false, new List<string>());

                Assert.Equal(new object[] { 0, 1, 0 }, summary);
                Assert.Empty(converter.OutputPathList);
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "ConvertCache")));
                Directory.Delete(folder, true);
            }
        }
    }
}
