/*
 * Builds a fixed capability profile for one device family: which video codecs and audio formats it
 * accepts, bitrate caps for each, and its screen and maximum video dimensions. The constructor
 * stores the family, runs Init, whose switch fills every property for the families it lists, and
 * then runs UnknownInitSupport, which fills them only for IPodFamily.Unknown. Init has no Unknown
 * case, so each family is written by at most one of the two switches. A family matched by neither
 * keeps the field defaults (false, 0, enum value 0). Every property is a plain get/set pair with
 * no checks, so the table supplies starting values that any caller can later overwrite.
 */
#region

using System;

#endregion

namespace LormeMex.Converter.MediaEntity
{
    public class DeviceEntity
    {
        /// <summary>
        /// Backing fields for the public properties below. Each holds its type's default (false, 0,
        /// enum value 0) until Init or UnknownInitSupport writes it, and stays that way for a
        /// family that neither switch lists.
        /// </summary>
        private long _audioMaxBitrate;
        private MediaFormatEnum _H264AudioFormat;
        private long _H264AudioMaxBitrate;
        private long _H264VideoMaxBitrate;
        private IPodFamily _iPodFamilyType;
        private bool _isSupportAAC;
        private bool _isSupportH264;
        private bool _isSupportMP3;
        private bool _isSupportMPEG4;
        private MediaFormatEnum _MPEG4AudioFormat;
        private long _MPEG4AudioMaxBitrate;
        private long _MPEG4VideoMaxBitrate;
        private int _screenHeight;
        private int _screenWidth;
        private int _videoMaxHeight;
        private int _videoMaxWidth;

        /// <summary>
        /// The family is stored before either switch runs, and both switches receive it through the
        /// property. UnknownInitSupport runs last, so if a case for Unknown were ever added to
        /// Init, these Unknown values would overwrite it.
        /// </summary>
        public DeviceEntity(IPodFamily iPodFamily)
        {
            this.IPodFamilyType = iPodFamily;
            this.Init(this.IPodFamilyType);
            this.UnknownInitSupport(this.IPodFamilyType);
        }

        /// <summary>
        /// Gives Unknown the same profile as iPod_Touch_5 and the iPhone_5 group. Both codecs are
        /// on with a 2500000 video cap and AAC audio capped at 160000, the screen is 0x470 x 0x280
        /// (1136 x 640), the video cap is 0x780 x 0x438 (1920 x 1080) and the audio cap is 0x4e200
        /// (320000). Any other family matches no case and changes nothing. The parameter shadows
        /// the property of the same name, and the constructor passes the property's own value.
        /// </summary>
        private void UnknownInitSupport(IPodFamily IPodFamilyType)
        {
            switch (IPodFamilyType)
            {
                case IPodFamily.Unknown:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x470;
                    this.ScreenHeight = 0x280;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;
            }
        }

        /// <summary>
        /// Each case writes the same fifteen properties, so a profile never keeps a leftover value
        /// from another branch. In every case IsSupportMP3 is true and AudioMaxBitrate is 0x4e200
        /// (320000). The families differ in video support, video and audio caps, AAC support and
        /// dimensions. There is no default branch, so an unlisted family leaves every field at its
        /// default.
        /// </summary>
        private void Init(IPodFamily IPodFamilyType)
        {
            switch (IPodFamilyType)
            {
                // Only MPEG4 is on, with video capped at 2500000 and audio at 160000. H264 is off
                // with both caps 0, yet H264AudioFormat stays AAC, so IsSupportH264, not the
                // format, shows whether H264 applies. The screen is 480 x 320 and video is capped
                // at 640 x 480. iPhone_3G and iPhone_3GS get identical values.
                case IPodFamily.iPod_Touch_1:
                case IPodFamily.iPod_Touch_2:
                case IPodFamily.iPod_Touch_3:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 480;
                    this.ScreenHeight = 320;
                    this.VideoMaxWidth = 640;
                    this.VideoMaxHeight = 480;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Both codecs are on at 2500000 video and 160000 audio. The screen is 960 x 640
                // and the video cap is 0x780 x 0x438 (1920 x 1080). iPhone_4 and iPhone_4S get
                // identical values.
                case IPodFamily.iPod_Touch_4:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 960;
                    this.ScreenHeight = 640;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Same as iPod_Touch_4 except for the screen, which is 0x470 x 0x280 (1136 x 640).
                // These are also the exact values UnknownInitSupport gives Unknown and the values
                // the iPhone_5 group gets.
                case IPodFamily.iPod_Touch_5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x470;
                    this.ScreenHeight = 0x280;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Audio-only profile. Both video flags are false, both video audio formats are
                // Unknown, every bitrate cap except AudioMaxBitrate is 0, and all four dimensions
                // are 0. Only MP3 is accepted, since IsSupportAAC is false here; iPod_Shuffle_Gen1
                // gets the same values.
                case IPodFamily.iPod_Gen1_Gen2:
                case IPodFamily.iPod_Gen3:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = false;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Same audio-only profile as the iPod_Gen1_Gen2 and iPod_Gen3 case, except that
                // IsSupportAAC is true. The iPod_Nano_Gen6 and iPod_Shuffle group gets identical
                // values.
                case IPodFamily.iPod_Mini:
                case IPodFamily.iPod_Gen4:
                case IPodFamily.iPod_Gen4_2:
                case IPodFamily.iPod_Nano_Gen1:
                case IPodFamily.iPod_Nano_Gen2:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // H264 is capped at 0xbb800 (768000), below the 2500000 MPEG4 cap. The screen is
                // 0x140 x 240 (320 x 240) and video is capped at 800 x 600.
                case IPodFamily.iPod_Gen5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 0xbb800L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x140;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Same as iPod_Gen5 except that the H264 cap is 0x16e360 (1500000). The iPhone
                // case uses the same H264 cap.
                case IPodFamily.iPod_Classic:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 0x16e360L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x140;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Only MPEG4 is on, capped at 2500000. Unlike the iPod_Touch_1 to 3 case, the
                // disabled H264 also gets audio format Unknown. The screen is 0x140 x 240 (320 x
                // 240) and video is capped at 800 x 600.
                case IPodFamily.iPod_Nano_Gen3:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0x140;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Both codecs are on at 2500000 video and 160000 audio, with the same 320 x 240
                // screen and 800 x 600 video cap as iPod_Nano_Gen3.
                case IPodFamily.iPod_Nano_Gen4:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x140;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Both codecs are on at 2500000 video and 160000 audio. The screen is 376 x 240
                // and the video cap is 768 x 576.
                case IPodFamily.iPod_Nano_Gen5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 376;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 768;
                    this.VideoMaxHeight = 576;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Audio-only profile accepting MP3 and AAC. The values match the iPod_Mini group
                // value for value, so either group can be changed without touching the other.
                case IPodFamily.iPod_Nano_Gen6:
                case IPodFamily.iPod_Shuffle_Gen2:
                case IPodFamily.iPod_Shuffle_Gen3:
                case IPodFamily.iPod_Shuffle_Gen4:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Both codecs are on at 2500000 video and 160000 audio. The screen is 0x1b0 x 240
                // (432 x 240) and the video cap is 720 x 0x240 (720 x 576).
                case IPodFamily.iPod_Nano_Gen7:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x1b0;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 720;
                    this.VideoMaxHeight = 0x240;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Audio-only profile accepting MP3 but not AAC, identical to the iPod_Gen1_Gen2
                // and iPod_Gen3 case.
                case IPodFamily.iPod_Shuffle_Gen1:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = false;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;


                // MPEG4 is capped at 2500000 and H264 at 0x16e360 (1500000). The screen is 0x1e0 x
                // 0x140 (480 x 320) and video is capped at 640 x 480.
                case IPodFamily.iPhone:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 0x16e360L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x1e0;
                    this.ScreenHeight = 0x140;
                    this.VideoMaxWidth = 640;
                    this.VideoMaxHeight = 480;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Both codecs are on at 2500000 video and 160000 audio. The screen is 0x400 x
                // 0x300 (1024 x 768) and the video cap is 0x780 x 0x438 (1920 x 1080).
                case IPodFamily.iPad_1:
                case IPodFamily.iPad_2:
                case IPodFamily.iPad_mini:
                case IPodFamily.iPad_mini_2:
                case IPodFamily.iPad_mini_3:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x400;
                    this.ScreenHeight = 0x300;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // The screen is 0x800 x 0x600 (2048 x 1536), while the video cap stays 0x780 x
                // 0x438 (1920 x 1080). This is the only group whose screen is larger than its
                // video cap in both directions.
                case IPodFamily.The_New_iPad:
                case IPodFamily.iPad_4:
                case IPodFamily.iPad_Air:
                case IPodFamily.iPad_Air2:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x800;
                    this.ScreenHeight = 0x600;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Identical to the iPod_Touch_1 to 3 case: MPEG4 only, H264 off with 0 caps but
                // audio format AAC, a 480 x 320 screen and a 640 x 480 video cap.
                case IPodFamily.iPhone_3G:
                case IPodFamily.iPhone_3GS:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 480;
                    this.ScreenHeight = 320;
                    this.VideoMaxWidth = 640;
                    this.VideoMaxHeight = 480;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Identical to iPod_Touch_4: both codecs at 2500000, a 960 x 0x280 (960 x 640)
                // screen and a 1920 x 1080 video cap.
                case IPodFamily.iPhone_4:
                case IPodFamily.iPhone_4S:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 960;
                    this.ScreenHeight = 0x280;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;

                // Identical to iPod_Touch_5 and to the Unknown profile: both codecs at 2500000, a
                // 0x470 x 0x280 (1136 x 640) screen and a 0x780 x 0x438 (1920 x 1080) video cap.
                case IPodFamily.iPhone_5:
                case IPodFamily.iPhone_5C:
                case IPodFamily.iPhone_5S:
                case IPodFamily.iPhone_6:
                case IPodFamily.iPhone_6_Plus:
                case IPodFamily.iPhone_6S:
                case IPodFamily.iPhone_6S_Plus:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 0x470;
                    this.ScreenHeight = 0x280;
                    this.VideoMaxWidth = 0x780;
                    this.VideoMaxHeight = 0x438;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 0x4e200L;
                    break;
            }
        }

        /// <summary>
        /// Every family the two switches set gets 0x4e200 (320000) here. A family matched by
        /// neither switch is left with 0.
        /// </summary>
        public long AudioMaxBitrate
        {
            get
            {
                return this._audioMaxBitrate;
            }
            set
            {
                this._audioMaxBitrate = value;
            }
        }

        public MediaFormatEnum H264AudioFormat
        {
            get
            {
                return this._H264AudioFormat;
            }
            set
            {
                this._H264AudioFormat = value;
            }
        }

        /// <summary>
        /// In the table this is 0 wherever IsSupportH264 is false and 160000 wherever it is true.
        /// </summary>
        public long H264AudioMaxBitrate
        {
            get
            {
                return this._H264AudioMaxBitrate;
            }
            set
            {
                this._H264AudioMaxBitrate = value;
            }
        }

        /// <summary>
        /// In the table this is 0 exactly where IsSupportH264 is false. Otherwise it is 2500000,
        /// except for iPod_Gen5 (768000) and for iPod_Classic and iPhone (1500000).
        /// </summary>
        public long H264VideoMaxBitrate
        {
            get
            {
                return this._H264VideoMaxBitrate;
            }
            set
            {
                this._H264VideoMaxBitrate = value;
            }
        }

        /// <summary>
        /// Setting this after construction only changes the stored family. Init is not rerun, so
        /// the capability values stay those of the family passed to the constructor.
        /// </summary>
        public IPodFamily IPodFamilyType
        {
            get
            {
                return this._iPodFamilyType;
            }
            set
            {
                this._iPodFamilyType = value;
            }
        }

        public bool IsSupportAAC
        {
            get
            {
                return this._isSupportAAC;
            }
            set
            {
                this._isSupportAAC = value;
            }
        }

        public bool IsSupportH264
        {
            get
            {
                return this._isSupportH264;
            }
            set
            {
                this._isSupportH264 = value;
            }
        }

        public bool IsSupportMP3
        {
            get
            {
                return this._isSupportMP3;
            }
            set
            {
                this._isSupportMP3 = value;
            }
        }

        public bool IsSupportMPEG4
        {
            get
            {
                return this._isSupportMPEG4;
            }
            set
            {
                this._isSupportMPEG4 = value;
            }
        }

        public MediaFormatEnum MPEG4AudioFormat
        {
            get
            {
                return this._MPEG4AudioFormat;
            }
            set
            {
                this._MPEG4AudioFormat = value;
            }
        }

        public long MPEG4AudioMaxBitrate
        {
            get
            {
                return this._MPEG4AudioMaxBitrate;
            }
            set
            {
                this._MPEG4AudioMaxBitrate = value;
            }
        }

        public long MPEG4VideoMaxBitrate
        {
            get
            {
                return this._MPEG4VideoMaxBitrate;
            }
            set
            {
                this._MPEG4VideoMaxBitrate = value;
            }
        }

        public int ScreenHeight
        {
            get
            {
                return this._screenHeight;
            }
            set
            {
                this._screenHeight = value;
            }
        }

        public int ScreenWidth
        {
            get
            {
                return this._screenWidth;
            }
            set
            {
                this._screenWidth = value;
            }
        }

        public int VideoMaxHeight
        {
            get
            {
                return this._videoMaxHeight;
            }
            set
            {
                this._videoMaxHeight = value;
            }
        }

        public int VideoMaxWidth
        {
            get
            {
                return this._videoMaxWidth;
            }
            set
            {
                this._videoMaxWidth = value;
            }
        }
    }
}
