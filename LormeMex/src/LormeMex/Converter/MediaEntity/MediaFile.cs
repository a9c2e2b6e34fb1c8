/*
 * Holds the description of one media file: its path plus audio, video, aspect and timing figures
 * that other code fills in through the setters. The constructor only stores the path and checks
 * that it names an existing file, throwing System.Exception if not. No other property is computed
 * here, so each one keeps its initial value until a setter is called. InfoGathered starts false,
 * and nothing in this class sets it to true.
 */
#region

using System;
using System.IO;


#endregion

namespace LormeMex.Converter.MediaEntity
{
    public class MediaFile
    {

        #region 媒体信息属性

        /// <summary>
        /// The string fields start as "" so their getters never return null before being set. The
        /// numeric, TimeSpan and enum fields start at their defaults.
        /// </summary>
        private double _audioBitRate;
        private MediaFormatEnum _audioFormat;
        private double _bitRate;
        private double _convertLength;
        private double _convertStart;
        private string _dar = "";
        private TimeSpan _duration;
        private double _frameRate;
        private int _height;
        private string _imagePath = "";
        private bool _infoGathered;
        private MediaTypeEnum _mediaType;
        /// <summary>
        /// Has no initializer. It is always set from the constructor argument before Initialize
        /// reads it through Path.
        /// </summary>
        private string _path;
        private string _rawAudioFormat = "";
        private string _rawInfo = "";
        private string _rawVideoFormat = "";
        private long _samplingRate;
        private string _sar = "";
        private long _totalFrames;
        private double _videoBitRate;
        private MediaFormatEnum _videoFormat;
        private int _width;

        #endregion

        /// <summary>
        /// The path is stored before Initialize runs because the checks read it through the Path
        /// property. For example, new MediaFile("") throws "Media file Path not set or empty.", and
        /// a path to a missing file throws with that path in the message.
        /// </summary>
        public MediaFile(string path)
        {
            _path = path;
            this.Initialize();
        }


        /// <summary>
        /// The checks run only once, from the constructor. File.Exists also returns false for a
        /// directory path, so a folder is rejected the same way as a missing file.
        /// </summary>
        private void Initialize()
        {
            _infoGathered = false;

            //make sure we have a valid path
            if (string.IsNullOrEmpty(this.Path))
            {
                //throw error
                throw new Exception("Media file Path not set or empty.");
            }

            //make sure the media file exists
            if (!File.Exists(this.Path))
            {
                //throw error
                throw new Exception("The Media file " + this.Path + " does not exist.");
            }
        }




        public double AudioBitRate
        {
            get { return _audioBitRate; }
            set { _audioBitRate = value; }
        }

        public MediaFormatEnum AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }

        public double BitRate
        {
            get { return _bitRate; }
            set { _bitRate = value; }
        }

        public double ConvertLength
        {
            get { return _convertLength; }
            set { _convertLength = value; }
        }

        public double ConvertStart
        {
            get { return _convertStart; }
            set { _convertStart = value; }
        }


        /// <summary>
        /// Display Aspect Ratio
        /// </summary>
        public string DAR
        {
            get { return _dar; }
            set { _dar = value; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public double FrameRate
        {
            get { return _frameRate; }
            set { _frameRate = value; }
        }


        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        /// <summary>
        /// Reset to false by Initialize. It only changes when a caller sets it.
        /// </summary>
        public bool InfoGathered
        {
            get { return _infoGathered; }
            set { _infoGathered = value; }
        }

        public MediaTypeEnum MediaType
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }

        /// <summary>
        /// The setter does not repeat the constructor's checks, so a later assignment can point
        /// this at an empty or missing path.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string RawAudioFormat
        {
            get { return _rawAudioFormat; }
            set { _rawAudioFormat = value; }
        }

        public string RawInfo
        {
            get { return _rawInfo; }
            set { _rawInfo = value; }
        }

        public string RawVideoFormat
        {
            get { return _rawVideoFormat; }
            set { _rawVideoFormat = value; }
        }

        public long SamplingRate
        {
            get { return _samplingRate; }
            set { _samplingRate = value; }
        }

        /// <summary>
        /// Source Aspect Ratio
        /// </summary>
        public string SAR
        {
            get { return _sar; }
            set { _sar = value; }
        }

        public long TotalFrames
        {
            get { return _totalFrames; }
            set { _totalFrames = value; }
        }

        public double VideoBitRate
        {
            get { return _videoBitRate; }
            set { _videoBitRate = value; }
        }

        public MediaFormatEnum VideoFormat
        {
            get { return _videoFormat; }
            set { _videoFormat = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

    }
}
