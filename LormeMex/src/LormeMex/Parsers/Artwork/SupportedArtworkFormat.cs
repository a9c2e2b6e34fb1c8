using System.Drawing.Imaging;

namespace LormeMex.Parsers.Artwork
{
    /// <summary>
    /// 设备支持的封面/图片格式
    /// </summary>
    public class SupportedArtworkFormat
    {
        public int FormatId;
        public PixelFormat PixelFormat;
        public int Size;
        public bool VideoOnly;

        public SupportedArtworkFormat(int formatId, PixelFormat pixelFormat)
            : this(formatId, pixelFormat, 0)
        {
        }

        public SupportedArtworkFormat(int formatId, PixelFormat pixelFormat, int size)
        {
            FormatId = formatId;
            PixelFormat = pixelFormat;
            Size = size;
        }
    }
}
