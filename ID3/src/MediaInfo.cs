/*
 * Reads an MPEG audio buffer, or a whole file, to find where the audio starts and ends, decode one
 * frame header and estimate the play time. Each constructor except the one taking a duration calls
 * Load, which runs this order: skip a leading ID3 block and an APE block, find a run of three
 * valid frames, set the tail before any 128-byte trailing tag and APE footer, hash, then compute
 * the duration. ParseHeader stores the header bits as strings of '0' and '1'. GetXingOffset, the
 * rate lookups and the display properties all read those strings. Load swallows every exception,
 * so a bad input leaves fields at their defaults.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ID3
{
    public class MediaInfo : IDisposable
    {
        // Fields
        private static readonly string[] BitRateIndexes = new string[] {
            "0001", "0010", "0011", "0100", "0101", "0110", "0111",
            "1000", "1001", "1010", "1011", "1100", "1101", "1110"
        };

        // kbit/s per index: MPEG-1 layer 1, layer 2, layer 3; MPEG-2/2.5 layer 1, layer 2/3
        private static readonly int[,] BitRateTable = new int[,] {
            { 32, 32, 32, 32, 8 },
            { 64, 48, 40, 48, 16 },
            { 96, 56, 48, 56, 24 },
            { 128, 64, 56, 64, 32 },
            { 160, 80, 64, 80, 40 },
            { 192, 96, 80, 96, 48 },
            { 224, 112, 96, 112, 56 },
            { 256, 128, 112, 128, 64 },
            { 288, 160, 128, 144, 80 },
            { 320, 192, 160, 160, 96 },
            { 352, 224, 192, 176, 112 },
            { 384, 256, 224, 192, 128 },
            { 416, 320, 256, 224, 144 },
            { 448, 384, 320, 256, 160 }
        };

        /// <summary>
        /// Set by CheckXingHead when the tag was found by its 250-byte scan rather than at the
        /// computed offset. TryReadFrameHeader then parses the header of the frame after the tag
        /// frame.
        /// </summary>
        private bool xingFoundByScan;
        private bool loadPlayTime;
        /// <summary>
        /// Set by GetMp3Duration when frame walking stops on an invalid header but FindFrameChain
        /// finds a valid run later. It switches the duration to the byte-count estimate and is
        /// never cleared afterwards.
        /// </summary>
        private bool frameChainBroken;
        private double duration;
        /// <summary>
        /// Offset of the first frame of the three-frame run that TryReadFrameHeader accepted, or -1
        /// if none was accepted.
        /// </summary>
        private int head;
        /// <summary>
        /// Inclusive index of the first audio byte. It starts at 0, is moved past leading tags, and
        /// moves one frame further when that frame carries a Xing-style tag.
        /// </summary>
        private int audioBegin;
        /// <summary>
        /// Inclusive index of the last audio byte, so a span holds audioTail - audioBegin + 1
        /// bytes.
        /// </summary>
        private int audioTail;
        /// <summary>
        /// Offset of the Xing-style tag found by CheckXingHead, or -1. GetMp3Duration uses it to
        /// pick the tag-based path first.
        /// </summary>
        private int xingHead;
        private int bitRate;
        private int sampling;
        /// <summary>
        /// Header fields here and below hold raw bit strings such as "11", not decoded values. They
        /// stay empty until ParseHeader runs, and every lookup returns -1 or an empty label for an
        /// empty string.
        /// </summary>
        private string version;
        private string lameTag;
        /// <summary>
        /// Base64 MD5 of the audio span alone, so retagging a file leaves it unchanged, unlike
        /// hash.
        /// </summary>
        private string dna;
        /// <summary>
        /// Base64 MD5 of the whole buffer, tags included.
        /// </summary>
        private string hash;
        private string filePath;
        private string layer;
        private string protection;
        private string bitRateIndex;
        private string samplingIndex;
        private string paddingBit;
        private string channelMode;

        // Methods
        public MediaInfo(byte[] buffer)
        {
            // Every constructor seeds these same defaults, so an instance whose parsing fails or
            // is skipped still reports empty strings and -1 heads rather than nulls.
            this.version = string.Empty;
            this.layer = string.Empty;
            this.protection = string.Empty;
            this.bitRateIndex = string.Empty;
            this.samplingIndex = string.Empty;
            this.paddingBit = string.Empty;
            this.channelMode = string.Empty;
            this.lameTag = string.Empty;
            this.head = -1;
            this.xingHead = -1;
            this.loadPlayTime = true;
            this.dna = string.Empty;
            this.hash = string.Empty;
            this.filePath = string.Empty;
            this.Load(buffer);
        }

        /// <summary>
        /// Delegates with loadPlayTime true, so duration, sampling and bit rate are computed.
        /// </summary>
        public MediaInfo(string file) : this(file, true)
        {
        }


        /// <summary>
        /// With loadPlayTime false, Load still locates the audio and hashes it, but leaves
        /// duration, sampling and bitRate at 0.
        /// </summary>
        public MediaInfo(string file, bool loadPlayTime)
        {
            this.version = string.Empty;
            this.layer = string.Empty;
            this.protection = string.Empty;
            this.bitRateIndex = string.Empty;
            this.samplingIndex = string.Empty;
            this.paddingBit = string.Empty;
            this.channelMode = string.Empty;
            this.lameTag = string.Empty;
            this.head = -1;
            this.xingHead = -1;
            this.loadPlayTime = true;
            this.dna = string.Empty;
            this.hash = string.Empty;
            this.filePath = string.Empty;
            // A failure to open or read the file is swallowed, leaving the defaults above and
            // filePath set.
            try
            {
                this.filePath = file;
                this.loadPlayTime = loadPlayTime;
                byte[] buffer = null;
                // The whole stream is loaded into one buffer sized by its Length, because every
                // later step indexes the buffer directly.
                using (var tagStream = new TagStream(file, System.IO.FileMode.Open))
                {
                    buffer = new byte[tagStream.Length];
                    tagStream.Read(buffer, 0, buffer.Length);
                }
                this.Load(buffer);
                buffer = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an instance from known values without parsing anything, so Head and XingHead stay
        /// -1 and DNA and Hash stay empty.
        /// </summary>
        public MediaInfo(double duration, int bitrate, int sampling)
        {
            this.version = string.Empty;
            this.layer = string.Empty;
            this.protection = string.Empty;
            this.bitRateIndex = string.Empty;
            this.samplingIndex = string.Empty;
            this.paddingBit = string.Empty;
            this.channelMode = string.Empty;
            this.lameTag = string.Empty;
            this.head = -1;
            this.xingHead = -1;
            this.loadPlayTime = true;
            this.dna = string.Empty;
            this.hash = string.Empty;
            this.filePath = string.Empty;
            this.duration = duration;
            this.bitRate = bitrate;
            this.sampling = sampling;
        }

        /// <summary>
        /// Looks for either of two four-byte signatures at the offset GetXingOffset computes from
        /// the current header fields, then scans 250 positions starting four bytes later. When
        /// called from TryReadFrameHeader during Load it runs before ParseHeader, so the fields are
        /// empty and the offset is 21. A tag at frame start + 36 is then missed directly, found by
        /// the scan, and marked with xingFoundByScan.
        /// </summary>
        public bool CheckXingHead(byte[] info, int frameHead)
        {
            int num = this.GetXingOffset();
            Encoding.ASCII.GetString(info, frameHead + num, 4);
            int num2 = frameHead + num;
            if (((((info[num2] == 0x58) && (info[num2 + 1] == 0x69)) && (info[num2 + 2] == 110)) && (info[num2 + 3] == 0x67)) || ((((info[num2] == 0x49) && (info[num2 + 1] == 110)) && (info[num2 + 2] == 0x66)) && (info[num2 + 3] == 0x6f)))
            {
                this.xingHead = frameHead + num;
                return true;
            }
            // The scan starts past the four bytes already compared, and a signature straddling
            // those positions is not checked again.
            num2 += 4;
            for (int i = 0; i < 250; i++)
            {
                if (((info[num2] == 0x58) && (info[num2 + 1] == 0x69)) && ((info[num2 + 2] == 110) && (info[num2 + 3] == 0x67)))
                {
                    this.xingHead = num2;
                    this.xingFoundByScan = true;
                    return true;
                }
                if (((info[num2] == 0x49) && (info[num2 + 1] == 110)) && ((info[num2 + 2] == 0x66) && (info[num2 + 3] == 0x6f)))
                {
                    this.xingHead = num2;
                    this.xingFoundByScan = true;
                    return true;
                }
                num2++;
            }
            return false;
        }

        /// <summary>
        /// The class holds no unmanaged resources. Dispose only takes the instance off the
        /// finalization queue, and the finalizer calls it for the same effect.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        ~MediaInfo()
        {
            this.Dispose();
        }

        /// <summary>
        /// Searches backwards from the last byte for a six-byte signature, matched from its final
        /// byte down, in two passes. The second pass starts just before the first match. skipped
        /// counts every byte stepped over in both passes.
        /// </summary>
        public int GetAPELength(byte[] Info)
        {
            int round = 0;
            int length = Info.Length - 1;
            int skipped = 0;

            bool matched = false;
            while (round != 2)
            {
                bool found = true;
                while (!(((Info[length] == 0x47) && (Info[length - 1] == 0x41)) && (((Info[length - 2] == 0x54) && (Info[length - 3] == 0x45)) && ((Info[length - 4] == 80) && (Info[length - 5] == 0x41)))))
                {
                    skipped++;
                    length--;
                    if (length < 5)
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    // Steps past the match so the second pass finds an earlier occurrence. This
                    // step is not counted in skipped.
                    length--;
                    matched = true;
                }
                round++;
            }
            if (matched)
            {
                // For a 1000-byte buffer with matches ending at 990 and 800: the first pass skips
                // 9, the second skips 189, and 198 - 121 gives 77.
                return (skipped - 0x79);
            }
            return 0;
        }

        /// <summary>
        /// Hashes at most byteCount bytes from the audio start, clamped to the audio span.
        /// </summary>
        public string GetHashByByteCount(byte[] buffer, int byteCount)
        {
            int count = byteCount;
            // For audioBegin 100, audioTail 999 and byteCount 2000, the sum 2100 exceeds 999, so
            // count becomes 900, the whole span.
            if ((this.audioBegin + count) > this.audioTail)
            {
                count = (this.audioTail - this.audioBegin) + 1;
            }
            if (count <= 0)
            {
                return string.Empty;
            }
            return this.ComputeHash(buffer, this.audioBegin, count);
        }

        /// <summary>
        /// Walks frameCount frames from audioBegin using GetFrameLength, stopping at Tail, then
        /// hashes from the audio start to where the walk ended.
        /// </summary>
        public string GetHashByFrameCount(byte[] buffer, int frameCount)
        {
            int count = (this.Tail - this.audioBegin) + 1;
            int offset = this.audioBegin;
            for (int i = 0; i < frameCount; i++)
            {
                if (offset >= this.Tail)
                {
                    break;
                }
                offset += this.GetFrameLength(buffer, offset);
            }
            // With audioBegin 100 and two 417-byte frames, offset ends at 934, so count is 835. If
            // that is below the span size it replaces it.
            if ((offset - this.audioBegin + 1) < count)
            {
                count = (offset - this.audioBegin) + 1;
            }
            return this.ComputeHash(buffer, this.audioBegin, count);
        }

        /// <summary>
        /// Tries three sources in order: the frame count in a Xing-style tag, the frame count in a
        /// tag checked by HasVBRiTag, and a frame-by-frame walk. A broken frame chain overrides all
        /// three with a byte-count estimate. Any exception returns -1.
        /// </summary>
        public double GetMp3Duration(byte[] info)
        {
            double num = -1.0;
            try
            {
                int num2;
                int num6;
                int num3 = 0;
                int frameLength;
                double samplingRate;
                // xingHead is set only when TryReadFrameHeader found a tag, so this path depends
                // on Load having run first.
                if (this.xingHead >= 0)
                {
                    num2 = this.GetSamplePerFrame(this.version, this.layer);
                    double num4 = this.GetSamplingRate(this.version, this.samplingIndex);
                    num3 = this.GetXingFrames(info, this.xingHead);
                    if (num3 > 0)
                    {
                        // For 10000 frames of 1152 samples at 44100 Hz: 11,520,000 / 44100 is
                        // about 261.2 seconds.
                        num = (num3 * num2) / num4;
                    }
                    else
                    {
                        // When the tag carries no frame count, this estimates the duration from
                        // the whole buffer length and the first header's bit rate. A
                        // 4,000,000-byte buffer at 128000 bit/s gives 250 seconds.
                        float num5 = this.GetBitRate(this.bitRateIndex, this.version, this.layer);
                        num = info.Length / num5 * 8f;
                    }
                }
                else if (this.HasVBRiTag(info, this.audioBegin))
                {
                    num2 = this.GetSamplePerFrame(this.version, this.layer);
                    double sampling = this.GetSamplingRate(this.version, this.samplingIndex);
                    num = (this.GetVBRiFrames(info, this.audioBegin) * num2) / sampling;
                }
                else
                {
                    // Counts frames by hopping by each frame length until Tail. The count stops at
                    // the first offset without a valid header.
                    num6 = this.audioBegin;
                    while (num6 < this.Tail)
                    {
                        frameLength = this.GetFrameLength(info, num6);
                        if (frameLength < 0)
                        {
                            // A valid three-frame run after the bad offset means the audio
                            // continues past damage, so the frame count is not trusted.
                            if (this.FindFrameChain(info, num6))
                            {
                                this.frameChainBroken = true;
                            }
                            break;
                        }
                        num6 += frameLength;
                        num3++;
                    }

                    num2 = this.GetSamplePerFrame(this.version, this.layer);
                    samplingRate = this.GetSamplingRate(this.version, this.samplingIndex);

                    num = (num3 * num2) / samplingRate;
                }
                if (this.frameChainBroken)
                {
                    float num8 = this.GetBitRate(this.bitRateIndex, this.version, this.layer);
                    num2 = this.GetSamplePerFrame(this.version, this.layer);

                    // Uses the audio span rather than the buffer length. A 2,000,000-byte span at
                    // 64000 bit/s gives 250 seconds.
                    num = (this.audioTail - this.audioBegin) / num8 * 8f;
                }
            }
            catch
            {
            }
            return num;
        }

        /// <summary>
        /// Returns samples per frame from the version and layer bit strings, where layer "11", "10"
        /// and "01" are shown elsewhere as Layers 1, 2 and 3. MPEG-1 gives 384, 1152 and 1152, and
        /// every other version gives 384, 1152 and 576. An unknown layer returns -1.
        /// </summary>
        public int GetSamplePerFrame(string version, string layer)
        {
            int num = -1;
            switch (version)
            {
                case "11":
                    switch (layer)
                    {
                        case "11":
                            return 0x180;

                        case "10":
                            return 0x480;

                        case "01":
                            return 0x480;
                    }
                    break;

                case "10":
                    {
                        switch (layer)
                        {
                            case "11":
                                return 0x180;

                            case "10":
                                return 0x480;

                            case "01":
                                return 0x240;
                        }
                        return num;
                    }
                default:
                    {
                        switch (layer)
                        {
                            case "11":
                                return 0x180;

                            case "10":
                                return 0x480;

                            case "01":
                                return 0x240;
                        }
                        break;
                    }
            }
            return num;
        }

        /// <summary>
        /// Reads the big-endian frame count 14 bytes past the "VBRI" tag that HasVBRiTag expects at
        /// frameHead + 4, so at frameHead + 18.
        /// </summary>
        public int GetVBRiFrames(byte[] info, int frameHead)
        {
            byte[] bytes = new byte[] {
					info[frameHead + 0x12], info[frameHead + 0x13], info[frameHead + 20], info[frameHead + 0x15]
				};
            // Bytes 00 00 27 10 combine to 0x2710, that is 10000 frames.
            return (((((bytes[0] & 0xff) << 0x18) | ((bytes[1] & 0xff) << 0x10)) | ((bytes[2] & 0xff) << 8)) | (bytes[3] & 0xff));
        }

        /// <summary>
        /// Reads the tag's flag word and, when bit 0 is set, the big-endian frame count at xingHead
        /// + 8. It then looks for an encoder marker within 250 bytes to fill lameTag. Returns -1
        /// when the flag is clear or the read fails.
        /// </summary>
        public int GetXingFrames(byte[] info, int xingHead)
        {
            int num = -1;
            try
            {
                // BitConverter reads in host order; reversing the bytes turns the big-endian flags
                // into a usable value on a little-endian host.
                byte[] bytes = BitConverter.GetBytes(BitConverter.ToInt32(info, xingHead + 4));
                Array.Reverse(bytes);
                int num2 = BitConverter.ToInt32(bytes, 0);
                if ((num2 & 1) != 1)
                {
                    return num;
                }
                byte[] buffer2 = new byte[] {
						info[xingHead + 8], info[xingHead + 9], info[xingHead + 10], info[xingHead + 11]
					};
                // The frame count is assigned before the marker search, so a failure in that
                // search still returns the count through the catch.
                num = (((((buffer2[0] & 0xff) << 0x18) | ((buffer2[1] & 0xff) << 0x10)) | ((buffer2[2] & 0xff) << 8)) | (buffer2[3] & 0xff));

                // An index of 0 is treated like not found, so a marker at the tag start itself is
                // ignored.
                int index = Encoding.ASCII.GetString(info, xingHead, 250).ToUpper().ToUpper().IndexOf("LAME");
                if (index <= 0)
                {
                    return num;
                }
                // Parses the four characters after the marker as a number with the current
                // culture. Text that does not parse throws, which the catch absorbs, so lameTag is
                // left unchanged.
                float num4 = Convert.ToSingle(Encoding.ASCII.GetString(info, xingHead + index + 4, 4).ToUpper());
                if (num4 < 3.9f)
                {
                    Encoding.ASCII.GetString(info, xingHead + index, 20).ToUpper();
                }
                // Stores the marker and the following four characters, uppercased, as the LAME
                // tag.
                this.lameTag = Encoding.ASCII.GetString(info, xingHead + index, 8).ToUpper();
            }
            catch
            {
            }
            return num;
        }

        /// <summary>
        /// Fills every parsed field from the buffer in a fixed order. Each step reads positions set
        /// by the one before, and an exception at any step leaves the rest undone.
        /// </summary>
        private void Load(byte[] data)
        {
            try
            {
                // Moves audioBegin to the big-endian 32-bit value at byte 6 when the buffer starts
                // with an ID3 marker. Otherwise it stays 0.
                this.SkipId3Tag(data, ref this.audioBegin);
                this.SkipApeHeader(data, ref this.audioBegin);
                // When no three-frame run starts right after the skipped tags, the search restarts
                // from byte 0. A failed search leaves audioBegin at the tag-skipped value and the
                // header fields empty.
                if ((this.audioBegin + 2 > data.Length) || !this.TryReadFrameHeader(data, this.audioBegin))
                {
                    this.SearchMp3FrameHeader(data, 0);
                }
                // The tail is set after the head, and TrimApeFooter depends on the tail
                // FindAudioTail has just set.
                this.FindAudioTail(data, ref this.audioTail);
                this.TrimApeFooter(data, ref this.audioTail);
                // A non-positive span leaves dna empty rather than hashing nothing.
                int count = (this.audioTail - this.audioBegin) + 1;
                if (count > 0)
                {
                    this.dna = this.ComputeHash(data, this.audioBegin, count);
                }
                this.hash = this.ComputeHash(data, 0, data.Length);
                // The duration and rates need header fields parsed above. Skipping them leaves 0
                // in duration, sampling and bitRate.
                if (this.loadPlayTime)
                {
                    this.duration = this.GetMp3Duration(data);
                    this.sampling = this.GetSamplingRate(this.version, this.samplingIndex);
                    this.bitRate = this.GetBitRate(this.bitRateIndex, this.version, this.layer);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-reads the file and tries each offset from 0 up to audioBegin. It returns the first
        /// offset that holds a valid frame and either a Xing-style tag or a three-frame run, and
        /// returns 0 when none qualifies or reading fails.
        /// </summary>
        private int FindAudioBegin()
        {
            int num = 0;
            try
            {
                byte[] buffer = null;
                using (var stream = new TagStream(this.filePath, System.IO.FileMode.Open))
                {
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                }
                if (buffer != null)
                {
                    for (int i = 0; i <= this.audioBegin; i++)
                    {
                        int frameSize = this.GetFrameLength(buffer, i);
                        if (frameSize > 0)
                        {
                            if (this.CheckXingHead(buffer, i))
                            {
                                return i;
                            }
                            if (((this.GetFrameLength(buffer, i + frameSize) > 0) && (this.GetFrameLength(buffer, (i + frameSize) + this.GetFrameLength(buffer, i + frameSize)) > 0)))
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            catch { }
            return num;
        }

        /// <summary>
        /// Spreads the four header bytes into 32 characters, most significant bit first, and copies
        /// fixed bit ranges into the field strings. Bits 11-12 are the version, 13-14 the layer, 15
        /// protection, 16-19 bit-rate index, 20-21 sampling index, 22 padding and 24-25 channel
        /// mode.
        /// </summary>
        private void ParseHeader(byte[] data, int offset)
        {
            // PadLeft keeps each byte at eight characters. For FF FB, characters 8-15 are
            // 11111011, giving version "11", layer "01" and protection "1".
            char[] chArray = (Convert.ToString(data[offset], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 1], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 2], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 3], 2).PadLeft(8, '0')).ToCharArray();
            this.version = this.GetBits(chArray, 11, 2);
            this.layer = this.GetBits(chArray, 13, 2);
            this.protection = this.GetBits(chArray, 15, 1);
            this.bitRateIndex = this.GetBits(chArray, 0x10, 4);
            this.samplingIndex = this.GetBits(chArray, 20, 2);
            this.paddingBit = this.GetBits(chArray, 0x16, 1);
            this.channelMode = this.GetBits(chArray, 0x18, 2);
        }

        /// <summary>
        /// Copies count characters from start and returns a shorter string when the array ends
        /// first, rather than throwing.
        /// </summary>
        private string GetBits(char[] bits, int start, int count)
        {
            string str = string.Empty;
            for (int i = 0; i < count; i++)
            {
                if ((bits.Length - start) <= i)
                {
                    return str;
                }
                str = str + bits[i + start].ToString();
            }
            return str;
        }

        /// <summary>
        /// Maps version and sampling bits to Hz. Version "11" gives 44100, 48000 and 32000 for
        /// "00", "01" and "10", version "10" gives 22050, 24000 and 16000, and any other version
        /// gives 11025, 12000 and 8000. Index "11", null or empty gives -1.
        /// </summary>
        private int GetSamplingRate(string versionBits, string samplingBits)
        {
            float num = -1f;
            switch (versionBits)
            {
                case "11":
                    {
                        string str;
                        if ((str = samplingBits) == null)
                        {
                            break;
                        }
                        if (!(str == "00"))
                        {
                            if (str == "01")
                            {
                                num = 48f;
                            }
                            else
                            {
                                if (str == "10")
                                {
                                    num = 32f;
                                }
                                break;
                            }
                            break;
                        }
                        num = 44.1f;
                        break;
                    }
                case "10":
                    {
                        string str2;
                        if ((str2 = samplingBits) == null)
                        {
                            break;
                        }
                        if (!(str2 == "00"))
                        {
                            if (str2 == "01")
                            {
                                num = 24f;
                            }
                            else
                            {
                                if (str2 == "10")
                                {
                                    num = 16f;
                                }
                                break;
                            }
                            break;
                        }
                        num = 22.05f;
                        break;
                    }
                // The default branch covers both version "00" and the unlisted "01", so they share
                // the lowest rate set.
                default:
                    {
                        string str3;
                        if ((str3 = samplingBits) == null)
                        {
                            break;
                        }
                        if (str3 != "00")
                        {
                            if (str3 == "01")
                            {
                                num = 12f;
                            }
                            else
                            {
                                if (str3 == "10")
                                {
                                    num = 8f;
                                }
                            }
                        }
                        else
                        {
                            num = 11.025f;
                        }
                        break;
                    }
            }
            // Rates are kept in kHz as floats and scaled here. Convert.ToInt32 rounds to the
            // nearest integer, so 44.1f × 1000 becomes exactly 44100.
            return Convert.ToInt32((num > 0f) ? (num * 1000f) : num);
        }

        /// <summary>
        /// Looks up kbit/s in BitRateTable by row from the index bits and by column from version
        /// and layer, then converts to bit/s. Version "01", an unknown layer or an absent index
        /// gives -1.
        /// </summary>
        private int GetBitRate(string bitRateBits, string versionBits, string layerBits)
        {
            int num = -1;
            int row = Array.IndexOf(BitRateIndexes, bitRateBits);
            if (row >= 0)
            {
                int column = -1;
                // Column choice: MPEG-1 takes columns 0-2 for Layers 1-3, while versions "10" and
                // "00" share column 3 for Layer 1 and column 4 for Layers 2 and 3.
                if (versionBits == "11")
                {
                    if (layerBits == "11")
                    {
                        column = 0;
                    }
                    else if (layerBits == "10")
                    {
                        column = 1;
                    }
                    else if (layerBits == "01")
                    {
                        column = 2;
                    }
                }
                else if ((versionBits == "10") || (versionBits == "00"))
                {
                    if (layerBits == "11")
                    {
                        column = 3;
                    }
                    else if ((layerBits == "10") || (layerBits == "01"))
                    {
                        column = 4;
                    }
                }
                if (column >= 0)
                {
                    num = BitRateTable[row, column];
                }
            }
            if (num <= 0)
            {
                return num;
            }
            // Index "1001" is row 8. For MPEG-1 Layer 3 that gives 128 kbit/s, returned as 128000.
            return num * 1000;
        }

        /// <summary>
        /// Returns the byte length of the frame whose header starts at offset, or -1 when there is
        /// no valid header there. Every frame walk and chain check in the class is built on this.
        /// </summary>
        private int GetFrameLength(byte[] data, int offset)
        {
            int num = -1;
            // Requires four readable bytes, a first byte of 0xFF, and the top three bits of the
            // second byte set.
            if (((data.Length > (offset + 3)) && (data[offset] == 0xff)) && ((data[offset + 1] & 0xe0) == 0xe0))
            {
                // A third byte whose top nibble is all ones has bit-rate index "1111", which is
                // rejected before any lookup.
                if ((data[offset + 2] & 240) == 240)
                {
                    return num;
                }
                char[] chArray = (Convert.ToString(data[offset], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 1], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 2], 2).PadLeft(8, '0') + Convert.ToString(data[offset + 3], 2).PadLeft(8, '0')).ToCharArray();
                string versionBits = this.GetBits(chArray, 11, 2);
                string layerBits = this.GetBits(chArray, 13, 2);
                string bitRateBits = this.GetBits(chArray, 0x10, 4);
                string samplingBits = this.GetBits(chArray, 20, 2);
                string str6 = this.GetBits(chArray, 0x16, 1);
                int num2 = this.GetBitRate(bitRateBits, versionBits, layerBits);
                float num3 = this.GetSamplingRate(versionBits, samplingBits);
                int num4 = this.GetSamplePerFrame(versionBits, layerBits);
                if (((num2 > 0) && (num3 > 0f)) && (num4 > 0))
                {
                    // Integer division runs first. For 1152 samples, 128000 bit/s and 44100 Hz:
                    // 1152 / 8 = 144, then 144 × 128000 / 44100 ≈ 417.96, floored to 417, plus 1
                    // when the padding bit is set.
                    return (int)Math.Floor(num4 / 8 * num2 / num3) + ((str6 == "1") ? 1 : 0);
                }
            }
            return num;
        }

        /// <summary>
        /// Reverses four bytes so BitConverter on a little-endian host yields the big-endian value.
        /// Returns 0 when the bytes fall outside the array.
        /// </summary>
        private int ReadBigEndianInt32(byte[] data, int offset)
        {
            int num = 0;
            try
            {
                byte[] buffer = new byte[4];
                buffer[0] = data[offset + 3];
                buffer[1] = data[offset + 2];
                buffer[2] = data[offset + 1];
                buffer[3] = data[offset];
                num = BitConverter.ToInt32(buffer, 0);
            }
            catch
            {
            }
            return num;
        }

        /// <summary>
        /// The marker test is case-insensitive. The value read at byte 6 replaces position, so it
        /// is treated as an absolute offset.
        /// </summary>
        private void SkipId3Tag(byte[] data, ref int position)
        {
            if (Encoding.ASCII.GetString(data, 0, 3).ToUpper() == "ID3")
            {
                position = this.ReadBigEndianInt32(data, 6);
            }
        }

        private void SkipApeHeader(byte[] data, ref int position)
        {
            // Skips the block only when "APETAGEX" appears at both its start and its end. The size
            // at +12 is read with BitConverter in host byte order.
            if (((data.Length > (position + 0x20)) && (Encoding.ASCII.GetString(data, position, 8).ToUpper() == "APETAGEX")) && (Encoding.ASCII.GetString(data, (position + BitConverter.ToInt32(data, position + 12)) - 0x20, 8).ToUpper() == "APETAGEX"))
            {
                position += BitConverter.ToInt32(data, position + 12);
            }
        }

        /// <summary>
        /// position is the inclusive last audio byte, so a 32-byte footer ending there begins at
        /// position - 31. The block is removed only when the same signature also appears size bytes
        /// earlier.
        /// </summary>
        private void TrimApeFooter(byte[] data, ref int position)
        {
            if (Encoding.ASCII.GetString(data, position - 0x1f, 8).ToUpper() == "APETAGEX")
            {
                int num = BitConverter.ToInt32(data, (position - 0x1f) + 12);
                if (Encoding.ASCII.GetString(data, (position - num) - 0x1f, 8).ToUpper() == "APETAGEX")
                {
                    // With position 9999 and a size field of 200, the second check reads at 9768
                    // and the tail moves to 9767, dropping 232 bytes.
                    position -= num + 0x20;
                }
            }
        }

        /// <summary>
        /// Sets the inclusive last audio index. A 128-byte trailing block starting with "TAG" is
        /// excluded, so a 5000-byte buffer with one ends at 4871.
        /// </summary>
        private void FindAudioTail(byte[] data, ref int position)
        {
            if (((data.Length >= 0x80) && (Encoding.ASCII.GetString(data, data.Length - 0x80, 3).ToUpper() == "TAG")))
            {
                position = (data.Length - 0x80) - 1;
            }
            else
            {
                position = data.Length - 1;
            }
        }

        /// <summary>
        /// Accepts offset only when three frames chain from it. It records head, sets audioBegin
        /// one frame later when the first frame carries a Xing-style tag, and parses the header
        /// that the tag search points to.
        /// </summary>
        private bool TryReadFrameHeader(byte[] data, int offset)
        {
            int num = this.GetFrameLength(data, offset);
            if ((num > 0) && (this.GetFrameLength(data, offset + num) > 0) && (this.GetFrameLength(data, (offset + num) + this.GetFrameLength(data, offset + num)) > 0))
            {
                // CheckXingHead runs before ParseHeader here, so it sees the fields left from
                // before this header was parsed.
                if (this.CheckXingHead(data, offset))
                {
                    this.audioBegin = offset + num;
                }
                else
                {
                    this.audioBegin = offset;
                }
                this.head = offset;
                // After a scanned hit, the header is taken from the frame after the tag frame,
                // which is now audioBegin, instead of the tag frame itself.
                if (this.xingFoundByScan)
                {
                    this.ParseHeader(data, this.audioBegin);
                    return true;
                }
                this.ParseHeader(data, offset);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when three consecutive valid frames start at offset. This test filters out stray
        /// 0xFF bytes that merely look like a header.
        /// </summary>
        private bool HasFrameChain(byte[] data, int offset)
        {
            int num = this.GetFrameLength(data, offset);
            return (((num > 0) && (this.GetFrameLength(data, offset + num) > 0)) && (this.GetFrameLength(data, (offset + num) + this.GetFrameLength(data, offset + num)) > 0));
        }

        /// <summary>
        /// Steps one byte at a time up to audioTail looking for a three-frame run. It returns only
        /// whether one exists, not where.
        /// </summary>
        private bool FindFrameChain(byte[] data, int offset)
        {
            while (offset < this.audioTail)
            {
                if (this.HasFrameChain(data, offset))
                {
                    return true;
                }
                offset++;
            }
            return false;
        }

        /// <summary>
        /// Side-info size before the Xing-style tag: MPEG-1 uses 17 for mono and 32 otherwise,
        /// other versions 9 and 17. Four header bytes are added, plus two more when protection is
        /// "0".
        /// </summary>
        private int GetXingOffset()
        {
            int num = 0;

            if (this.version == "11")
            {
                if (this.channelMode == "11")
                {
                    num = 0x11;
                }
                else
                {
                    num = 0x20;
                }
            }
            else
            {
                if (this.channelMode == "11")
                {
                    num = 9;
                }
                else
                {
                    num = 0x11;
                }
            }
            // For MPEG-1 stereo with protection "1", 32 + 4 gives 36. With empty fields it is 17 +
            // 4 = 21.
            if (this.protection == "0")
            {
                return (6 + num);
            }
            return (4 + num);
        }

        /// <summary>
        /// Compares the four bytes after the four header bytes, trimmed and lowercased, against
        /// "vbri". Returns false when fewer than eight bytes remain.
        /// </summary>
        public bool HasVBRiTag(byte[] info, int frameHead)
        {
            byte[] buffer = new byte[4];
            if ((frameHead + 7) >= info.Length)
            {
                return false;
            }
            buffer[0] = info[frameHead + 4];
            buffer[1] = info[frameHead + 5];
            buffer[2] = info[frameHead + 6];
            buffer[3] = info[frameHead + 7];
            return (Encoding.Default.GetString(buffer).Trim().ToLower() == "vbri");
        }

        public double GetDurationFromBitRate(byte[] info, int frameHead)
        {
            int num = this.GetAPELength(info);
            // Removes 128 bytes and GetAPELength from the length and divides by BitRate in bit/s.
            // 4,000,128 bytes at 128000 bit/s with no APE data gives 250 seconds, and a BitRate of
            // 0 yields infinity or NaN under double division.
            return ((((double)(info.Length - 0x80)) - num) / this.BitRate) * 8.0;
        }

        /// <summary>
        /// Records the index just after each 0xFF byte followed by a byte above 0xFB, plus closing
        /// indices near the end, along with each gap from the previous index. It returns true only
        /// when every gap equals the next one.
        /// </summary>
        public bool HasEqualFrameGaps(byte[] Info)
        {
            int num = 0;
            bool flag = true;
            int[] numArray = new int[Info.Length];
            int[] numArray2 = new int[Info.Length];
            int num2 = 0;
            while (true)
            {
                if (((Info[num] == 0xff) && (Info[num + 1] > 0xfb)))
                {
                    flag = false;
                }
                num++;
                if ((num < (Info.Length - 2)) && flag)
                {
                    continue;
                }
                numArray[num2] = num;
                if (num2 > 0)
                {
                    numArray2[num2] = num - numArray[num2 - 1];
                }
                else
                {
                    numArray2[num2] = num;
                }
                flag = true;
                num2++;
                if (num >= Info.Length)
                {
                    break;
                }
            }
            bool flag2 = true;
            for (int i = 0; i < num2 - 1; i++)
            {
                if (numArray2[i] != numArray2[i + 1])
                {
                    flag2 = false;
                }
            }
            return flag2;
        }

        /// <summary>
        /// Returns the MD5 of the byte range as Base64, which is always 24 characters. A null or
        /// empty buffer gives an empty string, and a range outside the buffer throws to the caller.
        /// </summary>
        private string ComputeHash(byte[] data, int offset, int count)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            return Convert.ToBase64String(provider.ComputeHash(data, offset, count));
        }

        /// <summary>
        /// Tries every offset from index onward and stops at the first TryReadFrameHeader success,
        /// which has already set head, audioBegin and the header fields. No success leaves them
        /// unchanged.
        /// </summary>
        public void SearchMp3FrameHeader(byte[] Info, int index)
        {
            for (int i = index; i < Info.Length; i++)
            {
                if (this.TryReadFrameHeader(Info, i))
                {
                    return;
                }
            }
        }

        // Properties
        public int BitRate
        {
            get
            {
                return this.bitRate;
            }
        }

        public string CopyRight
        {
            get
            {
                string str = "";

                string str2 = this.channelMode;
                if (str2 != null)
                {
                    if (str2 != "00")
                    {
                        if (str2 == "01")
                        {
                            str = "合法";
                        }
                    }
                    else
                    {
                        str = "不合法";
                    }
                }
                return str;
            }
        }

        public string DNA
        {
            get
            {
                return this.dna;
            }
        }

        public double Duration
        {
            get
            {
                return this.duration;
            }
        }

        /// <summary>
        /// Estimates the frame size from the version, layer, BitRate and Sampling rather than
        /// reading a header. A division by a Sampling of 0 throws, which the catch turns into -1.
        /// </summary>
        public long FrameLength
        {
            get
            {
                long num = -1L;
                try
                {
                    long num2 = 0L;
                    if (this.version == "11")
                    {
                        if (this.layer == "11")
                        {
                            num2 = 0x30L;
                        }
                        else
                        {
                            num2 = 0x90L;
                        }
                    }
                    else if (this.layer == "11")
                    {
                        num2 = 0x18L;
                    }
                    else
                    {
                        num2 = 0x48L;
                    }
                    // MPEG-1 Layer 3 at 128000 bit/s and 44100 Hz: 144 × 128000 / 44100 truncates
                    // to 417, plus 1 gives 418.
                    num = (num2 * this.BitRate) / this.Sampling + 1L;
                }
                catch
                {
                }
                return num;
            }
        }

        public string Hash
        {
            get
            {
                return this.hash;
            }
        }

        public int Head
        {
            get
            {
                return this.head;
            }
        }

        public int XingHead
        {
            get
            {
                return this.xingHead;
            }
        }

        /// <summary>
        /// Normalizes a null tag to an empty string, so callers never receive null.
        /// </summary>
        public string LameTag
        {
            get
            {
                if (string.IsNullOrEmpty(this.lameTag))
                {
                    this.lameTag = "";
                }
                return this.lameTag;
            }
        }

        public string LayerVersion
        {
            get
            {
                string str = string.Empty;
                if (this.layer == "11")
                {
                    return (str + "Layer 1");
                }
                if (this.layer == "10")
                {
                    return (str + "Layer 2");
                }
                if (this.layer == "01")
                {
                    str = str + "Layer 3";
                }
                return str;
            }
        }

        /// <summary>
        /// Computes the start lazily with FindAudioBegin when audioBegin is negative and caches the
        /// result in the field.
        /// </summary>
        public int Mp3Begin
        {
            get
            {
                if (this.audioBegin < 0)
                {
                    this.audioBegin = this.FindAudioBegin();
                }
                return this.audioBegin;
            }
        }

        public string MpegVersion
        {
            get
            {
                string str = string.Empty;
                if (this.version == "11")
                {
                    return (str + "MPEG-1");
                }
                if (this.version == "10")
                {
                    return (str + "MPEG-2");
                }
                if (this.version == "00")
                {
                    str = str + "MPEG-2.5";
                }
                return str;
            }
        }

        public string Original
        {
            get
            {
                string str = "";
                string str2 = this.channelMode;
                if (str2 != null)
                {
                    if (str2 != "00")
                    {
                        if (str2 == "01")
                        {
                            str = "原版";
                        }
                    }
                    else
                    {
                        str = "非原版";
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Converts the padding bit string to 1 or 0. Empty or unparsed fields give 0.
        /// </summary>
        public int Padding
        {
            get
            {
                int num = 0;
                if (this.paddingBit == "1")
                {
                    num = 1;
                }
                return num;
            }
        }

        public int Sampling
        {
            get
            {
                return this.sampling;
            }
        }

        /// <summary>
        /// Maps each of the four channel-mode bit strings to its own fixed label. An empty, null or
        /// unknown value gives an empty string.
        /// </summary>
        public string SoundTrack
        {
            get
            {
                string str = "";
                string str2 = this.channelMode;
                if (str2 == null)
                {
                    return str;
                }
                if (str2 == "00")
                {
                    return "立体声";
                }
                if (str2 == "01")
                {
                    return "联合立体声";
                }
                if (str2 == "10")
                {
                    return "双声道";
                }
                if (str2 == "11")
                {
                    str = "单声道";
                }
                return str;
            }
        }

        /// <summary>
        /// Inclusive last audio index, so frame walks that stop at offset &gt;= Tail never start a
        /// frame at the final byte.
        /// </summary>
        public int Tail
        {
            get
            {
                return this.audioTail;
            }
        }
    }
}
