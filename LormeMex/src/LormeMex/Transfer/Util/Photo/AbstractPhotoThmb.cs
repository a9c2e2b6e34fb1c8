/*
 * Builds photo thumbnails for a connected device: derived classes implement CreateSyncImage, and
 * the helpers here crop, scale and redraw images into new bitmaps, copy out raw pixel bytes and
 * turn asset ID strings into integers. The resizing methods dispose the source Image after drawing
 * it, so callers must not use that Image afterwards. IsOutPut and OutPutFolder decide whether
 * GenerateResizedImage also writes its result to disk, and IsPadDevices picks the background
 * colour in SuchAsScalingSmallImage. CheckDeviceType reads the device info of the _ipod handle
 * given to the constructor.
 */
using LormeMex.Parsers.Photo;
using BriviTec.Plist;
using BriviTec.SysLog;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Drawing;
using BriviTec;

namespace LormeMex.Transfer.Util.Photo
{
    public abstract class AbstractPhotoThmb
    {
        public IPod _ipod;
        protected bool _isToDevice;
        public bool IsOutPut;
        public bool IsPadDevices;
        public abstract bool CreateSyncImage(string targetPath);
        /// <summary>
        /// Format string whose {0} takes a file name; formatting it with an empty string yields the
        /// folder path itself, as the constructor does.
        /// </summary>
        public String OutPutFolder = "C:\\Users\\user\\Desktop\\Out Put\\{0}";
        public AbstractPhotoThmb(IPod ipod)
        {
            this._ipod = ipod;
            if (IsOutPut)
            {
                String _folader = String.Format(OutPutFolder, "");
                if (!Directory.Exists(_folader))
                    Directory.CreateDirectory(_folader);
            }
        }
        /// <summary>
        /// The product type is tested before the family, so a ProType containing "iPad" wins
        /// whatever the family is; a device matching neither test is reported as an iPod.
        /// </summary>
        public DeviceType CheckDeviceType()
        {
            IPodFamily deviceFamily = this._ipod.DeviceInfo.Family;
            if (this._ipod.DeviceInfo.ProType.Contains("iPad"))
                return DeviceType.iPad;
            if (deviceFamily.ToString().Contains("iPhone"))
                return DeviceType.iPhone;
            return DeviceType.iPod;
        }
        /// <summary>
        /// Uses Char.IsNumber, so hex letters such as "A" give false. Null or empty input gives
        /// true, which means GetAirLockImageId sends an empty ID to the decimal parse.
        /// </summary>
        public bool CheckIsNumber(String CheckValues)
        {
            if (!String.IsNullOrEmpty(CheckValues))
            {
                int Lengths = CheckValues.Length;
                for (int i = 0; i < Lengths; i++)
                {
                    if (!Char.IsNumber(CheckValues[i]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: "DCIM\\a.jpg" becomes "/DCIM/a.jpg". Null or empty input returns "" rather than
        /// "/".
        /// </summary>
        public String FilterImagePath(String path)
        {
            if (String.IsNullOrEmpty(path))
                return "";
            path = path.Replace("\\", "/");
            if (path[0].ToString() != "/")
                path = "/" + path;
            return path;
        }

        /// <summary>
        /// Draws a cropped part of originalImage into a new formatWidth x formatHeigth bitmap of
        /// the given pixel format and returns it. On any exception it logs and returns null.
        /// </summary>
        public Bitmap GenerateResizedImage(Image originalImage, int formatWidth, int formatHeigth, string outputPath, PixelFormat pixelformat, String cuttype, bool IsAddline)
        {
            try
            {
                int toWidth = formatWidth;
                int toHeigth = formatHeigth;

                Bitmap resizedImage = new Bitmap(toWidth, toHeigth, pixelformat);
                Graphics g = Graphics.FromImage(resizedImage);
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                g.DrawRectangle(new Pen(Color.Black), 0, 0, resizedImage.Width, resizedImage.Height);
                int width = toWidth;
                int height = toHeigth;

                Rectangle destRect;
                if (IsAddline)
                {
                    // With IsAddline the picture is inset by one pixel and shrunk by three in each
                    // dimension, so the black outline stays visible; a 100x100 target gives a
                    // 97x97 area at (1,1).
                    destRect = new Rectangle(1, 1, width - 3, height - 3);
                }
                else
                {
                    destRect = new Rectangle(0, 0, width, height);
                }
                g.FillRectangle(Brushes.Black, 0, 0, toWidth, toWidth);

                int cutx, cuty;
                int cutheight = 0;
                int cutwidth;
                // "H" takes a centred horizontal crop: a 400x300 source into a 100x100 target
                // gives cutx = 50, cuty = 0 and a 300x300 source region.
                if (cuttype == "H")//横截
                {
                    cutx = (originalImage.Width - originalImage.Height) / 2;
                    cuty = 0;
                    cutheight = originalImage.Height;
                    cutwidth = originalImage.Height * height / width;
                }
                else//竖截
                {
                    // Any cuttype other than "H" takes a centred vertical crop: a 300x400 source
                    // into a 100x100 target gives cutx = 0, cuty = (400 - 300) / 2 = 50 and a
                    // 300x300 region.
                    cutx = 0;
                    cuty = (originalImage.Height - originalImage.Width * height / width) / 2;
                    cutheight = originalImage.Width;
                    cutwidth = originalImage.Width * height / width;
                }

                g.DrawImage(originalImage, destRect, new Rectangle(cutx, cuty, cutheight, cutwidth), GraphicsUnit.Pixel);
                // The file is written only when output is enabled; an existing file at outputPath
                // is deleted first and then replaced.
                if (IsOutPut && !string.IsNullOrEmpty(outputPath))
                {
                    if (File.Exists(outputPath))
                        File.Delete(outputPath);
                    resizedImage.Save(outputPath);
                }
                // The source is disposed only on this success path. If an exception is caught, it
                // stays undisposed and the caller gets null.
                originalImage.Dispose();
                return resizedImage;
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return null;
            }
        }

        /// <summary>
        /// Strips leading '0' and '-' characters, then parses the rest as decimal if it is all
        /// digits and as hex otherwise. Example: "0042" gives 42, "00A1" gives 0xA1 = 161, and "-5"
        /// gives 5.
        /// </summary>
        public int GetAirLockImageId(string AssetID)
        {
            int AirLockWidth = 0;
            try
            {
                if (string.IsNullOrEmpty(AssetID)) return 0;
                AssetID = GetNumberAssetID(AssetID);
                if (AssetID == "0") AirLockWidth = 0;
                if (!CheckIsNumber(AssetID))
                {
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix, so this parses the
                    // same way as the bare hex digits.
                    AssetID = "0x" + AssetID;
                    return Convert.ToInt32(AssetID, 16);
                }
                AirLockWidth = Convert.ToInt32(AssetID);
            }
            catch (Exception ex)
            {
                // An all-zero ID such as "000" strips to "", and Convert.ToInt32("") throws here,
                // so the result is 0 with an error logged.
                AirLockWidth = 0;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
            return AirLockWidth;
        }

        public byte[] GetByteData(Bitmap bmp)
        {
            // Locks the bitmap in its own pixel format and copies Stride * Height bytes, including
            // row padding. A 3-pixel-wide 16bpp row holds 6 bytes of pixels but has a stride of 8.
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            byte[] bytes = new Byte[bmpData.Stride * bmpData.Height];
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
            bmp.UnlockBits(bmpData);
            return bytes;
        }

        /// <summary>
        /// Returns the input from the first character that is neither '0' nor '-' onward. "0-12"
        /// gives "12", and input made only of those characters, or empty input, gives "".
        /// </summary>
        private string GetNumberAssetID(String FormatString)
        {
            String GetValue = "";
            if (!String.IsNullOrEmpty(FormatString))
            {
                int i = -1;
                for (int j = 0; j < FormatString.Length; j++)
                {
                    char NumberChar = FormatString[j];
                    if (NumberChar.ToString() != "0" && FormatString[j].ToString() != "-")
                    {
                        i = j;
                        break;
                    }
                }
                if (i >= 0)
                {
                    GetValue = FormatString.Substring(i, FormatString.Length - i);
                }
            }
            return GetValue;
        }

        //图片压缩
        public Bitmap iPadSuchAsScalingImage(Image originalImage, int scalwidth, int scalheight)
        {
            // Produces a 16bpp RGB555 bitmap of exactly scalwidth x scalheight.
            Bitmap ressizedImage = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);

            Graphics g = Graphics.FromImage(ressizedImage);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.High;

            Rectangle destRect = new Rectangle(0, 0, scalwidth, scalheight);

            // The whole source is stretched onto the whole target, so the aspect ratio is not
            // kept.
            g.DrawImage(originalImage, destRect, new Rectangle(0, 0, originalImage.Width, originalImage.Height), GraphicsUnit.Pixel);
            try
            {
                originalImage.Dispose();
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
            return ressizedImage;
        }

        public byte[] ReverseByte(int Values, int length)
        {
            byte[] ArrayByte = new byte[length];
            // Takes the low `length` bytes of the value, most significant first. On a
            // little-endian machine, Values 0x01020304 with length 4 reverses to 00 00 00 00 01 02
            // 03 04, and copying from index 4 gives 01 02 03 04.
            Array.Copy(Enumerable.Reverse(BitConverter.GetBytes((ulong)Values)).ToArray(), length, ArrayByte, 0, length);
            return ArrayByte;
        }

        //图片压缩
        public Bitmap SuchAsScalingImage(Image originalImage, int scalwidth, int scalheight, bool isFillRectangle)
        {
            Rectangle destRect;

            Bitmap ressizedImage = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);

            Graphics g = Graphics.FromImage(ressizedImage);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.High;
            g.DrawRectangle(new Pen(Color.White), 0, 0, scalwidth, scalheight);
            if (isFillRectangle)
            {
                // The white fill leaves a margin to the right and below the picture: the source is
                // squeezed into a rectangle 9 pixels narrower and 8 shorter at the top-left, so a
                // 120x90 target puts it in 111x82.
                g.FillRectangle(Brushes.White, 0, 0, ressizedImage.Width, ressizedImage.Height);
                destRect = new Rectangle(0, 0, scalwidth - 9, scalheight - 8);
            }
            else
                destRect = new Rectangle(0, 0, scalwidth, scalheight);
            g.DrawImage(originalImage, destRect, new Rectangle(0, 0, originalImage.Width, originalImage.Height), GraphicsUnit.Pixel);
            try
            {
                originalImage.Dispose();
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
            return ressizedImage;
        }

        public Bitmap SuchAsScalingSmallImage(Image originalImage, int scalwidth, int scalheight)
        {

            Bitmap ressizedImage = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);

            Graphics g = Graphics.FromImage(ressizedImage);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.High;
            // iPad-style targets get a black background, others white; this shows wherever the
            // centred source does not cover the target.
            if (IsPadDevices)
            {
                g.DrawRectangle(new Pen(Color.Black), 0, 0, scalwidth, scalheight);
                g.FillRectangle(Brushes.Black, 0, 0, scalwidth, scalheight);
            }
            else
            {
                g.DrawRectangle(new Pen(Color.White), 0, 0, scalwidth, scalheight);
                g.FillRectangle(Brushes.White, 0, 0, scalwidth, scalheight);
            }

            // Centres the source without scaling: a 40x40 source in an 80x60 target starts at (20,
            // 10).
            int widthX = (scalwidth - originalImage.Width) / 2;
            int heitY = (scalheight - originalImage.Height) / 2;
            // Both rectangles are scalwidth square, so pixels are copied one to one from the
            // source's top-left corner.
            Rectangle destRect = new Rectangle(widthX, heitY, scalwidth, scalwidth);
            g.DrawImage(originalImage, destRect, new Rectangle(0, 0, scalwidth, scalwidth), GraphicsUnit.Pixel);
            try
            {
                originalImage.Dispose();
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
            return ressizedImage;
        }

        /// <summary>
        /// Returns the whole file's bytes, or null for a missing file, an index past the end, or
        /// any exception, including a negative index. The file is opened for Read only.
        /// </summary>
        public byte[] getaImageThumWithIndex(int index, string path)
        {
            try
            {
                // The helper maps path to a list of image files, and index chooses one of them.
                string[] PathArray = PhotoImageSyncPathHelper.getInstence().getImagePaths(path);
                if (index < PathArray.Length)
                {
                    if (File.Exists(PathArray[index]))
                    {
                        FileStream ImageStream = new FileStream(PathArray[index], FileMode.Open, FileAccess.Read);
                        BinaryReader reader = new BinaryReader(ImageStream);
                        Byte[] Datagram = reader.ReadBytes((int)reader.BaseStream.Length);
                        reader.Close();
                        ImageStream.Close();
                        return Datagram;
                    }
                    else
                    {
                        BriviTec.SysLog.LogMessager.WriteInfo("Error:getaImageThumWithIndex[index] - path not found!");
                        return null;
                    }
                }
                else
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("Error:getaImageThumWithIndex[index] - index over range!");
                    return null;
                }
            }
            catch (Exception ex)
            {
                BriviTec.SysLog.LogMessager.WriteInfo("Error:getaImageThumWithIndex[index] -" + ex.Message);
                return null;

            }
        }
    }
}
