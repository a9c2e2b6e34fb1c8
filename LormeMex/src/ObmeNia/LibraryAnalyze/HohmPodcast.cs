using System;
using System.IO;

namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// The podcast part of a podcast playlist (hohm type 103): the address of the feed the
    /// playlist follows, laid out as the other hohm text fields.
    /// </summary>
    public class HohmPodcast
    {
        private String feedUrl;

        private HohmPodcast(String feedUrl)
        {
            this.feedUrl = feedUrl;
        }

        public String FeedUrl
        {
            get { return feedUrl; }
        }

        /// <summary>
        /// Reads the block body after its 16-byte hohm header: 8 ignored bytes, the encoding flag,
        /// the text length, 8 zero bytes and the text, which must fit in length.
        /// </summary>
        public static HohmPodcast parse(BinaryReader reader, int length, bool isMustReverse)
        {
            if (length < 24)
            {
                throw new ItlException("Podcast block too short: " + length);
            }
            reader.ReadBytes(8);
            int encodingFlag = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            int textLength = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            if (textLength < 0 || 24 + textLength > length)
            {
                throw new ItlException("Podcast feed of " + textLength + " bytes does not fit its " + length + "-byte block");
            }
            ParseLibrary.expectZeroBytes(reader, 8, " in podcast block");
            return new HohmPodcast(ParseLibrary.ToString(reader.ReadBytes(textLength), encodingFlag, isMustReverse));
        }
    }
}
