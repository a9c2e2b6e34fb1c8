/*
 * Loads an image file from disk by copying its bytes into a MemoryStream and decoding it with
 * Image.FromStream, so on the normal path the file is closed before decoding. Files larger than
 * 3670182 bytes are copied in 1 MiB chunks, smaller ones in a single read.
 */
using System;
using System.Drawing;
using System.IO;
using BriviTec.SysLog;

namespace LormeMex.Transfer.Util.Photo
{
    public static class ImageReadHelper
    {

        /// <summary>
        /// Returns null for an empty path, a missing file, an empty file or data that cannot be
        /// decoded. The file is opened for Read only.
        /// </summary>
        public static Image GetOriginalImageObject(string ImagePath)
        {
            Image sourceImage = null;
            if (!string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath))
            {
                FileStream fsFile = new FileStream(ImagePath, FileMode.Open, FileAccess.Read);
                if (fsFile == null) return sourceImage;
                try
                {
                    // Chunked path: a 5,000,000-byte file takes four full 1,048,576-byte reads and
                    // one of 805,696 bytes before Position equals Length.
                    if (fsFile.Length > 3670182L)
                    {
                        int BufferMax = 1048576;
                        MemoryStream mstream = new MemoryStream();
                        while (fsFile.Position != fsFile.Length)
                        {
                            byte[] bytes = new byte[BufferMax];
                            fsFile.Seek((int)fsFile.Position, SeekOrigin.Begin);
                            int bytesRead = fsFile.Read(bytes, 0, bytes.Length);
                            mstream.Seek((int)mstream.Position, SeekOrigin.Begin);
                            mstream.Write(bytes, 0, bytesRead);
                            bytes = null;
                        }
                        fsFile.Close();
                        if (mstream != null && mstream.Length > 0)
                        {
                            try
                            {
                                mstream.Position = 0;
                                // A decode error here is swallowed without logging, and the method
                                // returns null.
                                sourceImage = Image.FromStream(mstream, true);
                            }
                            catch (Exception ex) { }
                        }
                        else
                        {
                            sourceImage = null;
                        }
                        if (sourceImage == null)
                        {
                            // The MemoryStream is closed only when decoding failed. A returned
                            // image keeps its stream alive, because GDI+ reads from it later.
                            mstream.Close();
                            mstream.Dispose();
                        }

                        return sourceImage;
                    }
                    else
                    {
                        // Single-read path: the whole file goes into one array, and an empty file
                        // returns null before any decode.
                        Byte[] Datagram = new Byte[(int)fsFile.Length];
                        fsFile.Read(Datagram, 0, (int)fsFile.Length);
                        fsFile.Close();
                        if (Datagram == null || Datagram.Length == 0) { return sourceImage; }
                        try
                        {
                            // The stream stays open for as long as the image uses it.
                            sourceImage = Image.FromStream(new MemoryStream(Datagram), true);
                            return sourceImage;
                        }
                        catch (Exception ex)
                        {
                            // A decode failure here is not logged and falls through to return
                            // null; only exceptions outside the decode reach the logging catch.
                            sourceImage = null;
                        }
                    }
                }
                catch (Exception ex) { LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error); }

            }
            return sourceImage;
        }
    }
}
