/*
 * Builds ffmpeg command-line option strings for a chosen output format, quality and ringtone mode.
 * CreateParams is the only public entry; it picks one private builder. Each builder fills fixed
 * flags with the shared static bitrate and sampling-rate strings, plus any bitrate, size, start
 * and length the caller supplies. The static fields are public and writable, so changing one
 * alters every string built afterwards. A format without a case yields an empty string.
 */
namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    using LormeMex.Converter.MediaEntity;
    using System;
    using System.Globalization;

    public class MediaEncoding
    {
        /// <summary>
        /// The HQ audio bitrate is used by the high-quality AAC, MP and ringtone paths; the video
        /// builders use the LQ bitrate (128k) for audio at every quality.
        /// </summary>
        public static string HQAudioBitrate = "256k";
        public static string HQAudioSamplingFrequency = "48000";
        /// <summary>
        /// The LLQ bitrate is used only for ringtones shorter than 40 seconds.
        /// </summary>
        public static string LLQAudioBitrate = "96k";
        public static string LQAudioBitrate = "128k";
        public static string LQAudioSamplingFrequency = "44100";
        public static string Video1000Bitrate = "1000k";
        public static string Video1300Bitrate = "1300k";
        public static string Video1500Bitrate = "1500k";
        public static string Video1600Bitrate = "1600k";
        public static string Video1800Bitrate = "1800k";
        public static string Video2100Bitrate = "2100k";
        public static string Video2500Bitrate = "2500k";
        public static string Video500Bitrate = "500k";
        public static string Video700Bitrate = "700k";
        public static string Video900Bitrate = "900k";

        /// <summary>
        /// -vn drops the video stream; no -acodec or -ar is given, so the codec and sample rate are
        /// left to ffmpeg's defaults.
        /// </summary>
        private static string AACHighQuality()
        {
            return string.Format("-y -vn -ab {0} ", HQAudioBitrate);
        }

        private static string AACLowQuality()
        {
            return string.Format("-y -vn -ab {0} -ar {1} ", LQAudioBitrate, LQAudioSamplingFrequency);
        }

        /// <summary>
        /// Any quality other than Low takes the high-quality path. bitrate and size are used only
        /// for video, startSec and length only for ringtones. Ringtones ignore the format and
        /// always encode with the aac encoder.
        /// </summary>
        public static string CreateParams(string bitrate, string size, double startSec, double length, QualityTypeEnum qualitytype, MediaFormatEnum convertmediatype, bool isRingtone)
        {
            if (!isRingtone)
            {
                switch (convertmediatype)
                {
                    case MediaFormatEnum.H264:
                        if (qualitytype != QualityTypeEnum.LowQuality)
                        {
                            return H264HighQuality(bitrate, size);
                        }
                        return H264LowQuality(bitrate, size);

                    case MediaFormatEnum.MPEG4:
                        if (qualitytype != QualityTypeEnum.LowQuality)
                        {
                            return MPEG4HighQuality(bitrate, size);
                        }
                        return MPEG4LowQuality(bitrate, size);

                    case MediaFormatEnum.MP:
                        if (qualitytype != QualityTypeEnum.LowQuality)
                        {
                            return MPHighQuality();
                        }
                        return MPLowQuality();

                    case MediaFormatEnum.AAC:
                        if (qualitytype != QualityTypeEnum.LowQuality)
                        {
                            return AACHighQuality();
                        }
                        return AACLowQuality();
                }
                // Reached for any MediaFormatEnum value without a case above; the caller gets an
                // empty option string rather than an exception.
                return "";
            }
            // The ringtone threshold looks at length alone. For example, length 40.0 with
            // LowQuality gives RingtoneLowQuality at 128k, while length 39.9 gives
            // RingtoneLLowQuality at 96k whatever the quality.
            if (length >= 40.0)
            {
                if (qualitytype == QualityTypeEnum.LowQuality)
                {
                    return RingtoneLowQuality(startSec, length);
                }
                return RingtoneHighQuality(startSec, length);
            }
            return RingtoneLLowQuality(startSec, length);
        }

        private static string H264HighQuality(string bitrate, string size)
        {
            // The high and low video variants differ only in the -q value and in the low ones
            // adding -ar 44100; frame rate is fixed at 30000/1001 and audio bitrate at 128k.
            return string.Format("-y -vcodec libx264 -r 30000/1001 -q 3 -b:v {0} -ab {1} -s {2} -acodec aac ", bitrate, LQAudioBitrate, size);
        }

        private static string H264LowQuality(string bitrate, string size)
        {
            return string.Format("-y -vcodec libx264 -r 30000/1001 -q 5 -b:v {0} -ab {1} -ar {2} -s {3} -acodec aac ", bitrate, LQAudioBitrate, LQAudioSamplingFrequency, size);
        }

        private static string MPEG4HighQuality(string bitrate, string size)
        {
            return string.Format("-y -vcodec mpeg4 -r 30000/1001 -q 2 -b:v {0} -ab {1} -s {2} -acodec aac ", bitrate, LQAudioBitrate, size);
        }

        private static string MPEG4LowQuality(string bitrate, string size)
        {
            return string.Format("-y -vcodec mpeg4 -r 30000/1001 -q 4 -b:v {0} -ab {1} -ar {2} -s {3} -acodec aac ", bitrate, LQAudioBitrate, LQAudioSamplingFrequency, size);
        }

        private static string MPHighQuality()
        {
            // The MP builders add -acodec libmp3lame and otherwise match the bitrate and
            // sample-rate choices of the AAC audio builders.
            return string.Format("-y -vn -ab {0} -acodec libmp3lame ", HQAudioBitrate);
        }

        private static string MPLowQuality()
        {
            return string.Format("-y -vn -ab {0} -ar {1} -acodec libmp3lame ", LQAudioBitrate, LQAudioSamplingFrequency);
        }

        private static string RingtoneHighQuality(double startSec, double length)
        {
            // InvariantCulture keeps the decimal point in startSec and length as a dot; for
            // example, 12.5 stays "12.5" rather than "12,5" under a comma-decimal culture, which
            // ffmpeg would not read as intended.
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ss {1} -t {2} -acodec aac ", HQAudioBitrate, startSec, length);
        }

        private static string RingtoneLLowQuality(double startSec, double length)
        {
            // Same as RingtoneLowQuality except for the 96k bitrate.
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ar {1} -ss {2} -t {3} -acodec aac ", LLQAudioBitrate, LQAudioSamplingFrequency, startSec, length);
        }

        private static string RingtoneLowQuality(double startSec, double length)
        {
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ar {1} -ss {2} -t {3} -acodec aac ", LQAudioBitrate, LQAudioSamplingFrequency, startSec, length);
        }
    }
}
