/*
 * Carries the encoded media result to handlers of an encode-finished event.
 */
namespace LormeMex.Converter.FFMPEGEncoderAsync
{
    using System;

    public class EncodeFinishedEventArgs : EventArgs
    {
        public EncodedMedia EncodedMediaInfo { get; set; }
    }
}
