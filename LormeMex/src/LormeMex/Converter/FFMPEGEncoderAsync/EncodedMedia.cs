/*
 * Holds the outcome of one encode: source, output and thumbnail paths, the log text and a success
 * flag. All of these are plain get/set properties with no checks between them.
 */
namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    using System;

    public class EncodedMedia
    {
        /// <summary>
        /// The string fields start as empty strings, so an unset path or log reads as "" rather
        /// than null; the setters accept null and store it as is.
        /// </summary>
        private string _encodedMediaPath = "";
        private string _encodingLog = "";
        private string _sourceMediaPath = "";
        /// <summary>
        /// Defaults to false, so a result reports failure until Success is set.
        /// </summary>
        private bool _success;
        private string _thumbnailPath = "";

        public string EncodedMediaPath
        {
            get
            {
                return this._encodedMediaPath;
            }
            set
            {
                this._encodedMediaPath = value;
            }
        }

        public string EncodingLog
        {
            get
            {
                return this._encodingLog;
            }
            set
            {
                this._encodingLog = value;
            }
        }

        public string SourceMediaPath
        {
            get
            {
                return this._sourceMediaPath;
            }
            set
            {
                this._sourceMediaPath = value;
            }
        }

        public bool Success
        {
            get
            {
                return this._success;
            }
            set
            {
                this._success = value;
            }
        }

        public string ThumbnailPath
        {
            get
            {
                return this._thumbnailPath;
            }
            set
            {
                this._thumbnailPath = value;
            }
        }
    }
}
