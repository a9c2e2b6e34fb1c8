/*
 * Carries encoding progress figures to event handlers: frame counts, percentage, frame rate, media
 * name and the raw output line they came from.
 */
namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    using System;

    public class EncodeProgressEventArgs : EventArgs
    {
        public long CurrDateTime { get; set; }

        public long CurrentFrame { get; set; }

        public short FPS { get; set; }

        public string MediaName { get; set; }

        public short Percentage { get; set; }

        public string RawOutputLine { get; set; }

        public long TotalDateTime { get; set; }

        public long TotalFrames { get; set; }
    }
}
