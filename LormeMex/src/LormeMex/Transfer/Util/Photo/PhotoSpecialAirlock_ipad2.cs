/*
 * Builds the file that holds one photo for a pad device. CreateSyncImage reads the full source
 * image, either from the sync job's source device or from local disk, and asks the base class for
 * five thumbnails by index. It then writes the source bytes, three zero bytes, the five thumbnails
 * and a fixed 124-byte trailer to the target path on _ipod. The trailer records each thumbnail's
 * start offset, size and format code, the source length and the image id derived from the asset id
 * in the constructor. The sync job's ThreadBreak flag is polled between steps, so a cancelled sync
 * returns false. The private Createithmb_* methods turn image bytes into square thumbnails of
 * fixed sides, either by squaring and scaling or, for small images, by a two-pass scale through a
 * temporary file.
 */
using System;
using System.Text;
using BriviTec.SysLog;
using SysLog = BriviTec.SysLog;
using IPhoneConnector;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using LormeMex.Transfer.MediaTrans;



namespace LormeMex.Transfer.Util.Photo
{
    /// <summary>
    /// Holds the state of one photo conversion between the constructor and CreateSyncImage. The
    /// source bytes and their length are read once, then reused both as the file body and as the
    /// base of the offsets in the trailer.
    /// </summary>
    public class PhotoSpecialAirlock_ipad2 : AbstractPhotoThmb
    {
        #region 变量声明


        /// <summary>
        /// On the to-device path, CreateSyncImage replaces this with the FilterImagePath result
        /// before opening it and passing it on for thumbnails.
        /// </summary>
        private string _sourceImgPath = "";                     //源图片路径
        /// <summary>
        /// Derived from the asset id in the constructor. CreateSyncImage refuses to run while it is
        /// 0, and writes it into the trailer as the picture id.
        /// </summary>
        private int _airlockImgId = 0;                           //AirLock ID
        /// <summary>
        /// Supplies the source device, the direction flag and the ThreadBreak cancel flag that
        /// CreateSyncImage polls.
        /// </summary>
        private AirSync _photoSync;

        /// <summary>
        /// Filled by CreateSyncImage and written unchanged at the start of the target file; set to
        /// null when reading throws.
        /// </summary>
        private byte[] imgByte;     //源图片字节数组
        /// <summary>
        /// Also the file offset where the three padding bytes begin, so the first thumbnail starts
        /// at this value plus 3.
        /// </summary>
        private int sourceoffset;   //源图片大小（offset）

        #endregion


        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="SourceImagePath">源文件路径</param>
        /// <param name="ipod">iPod</param>
        /// <param name="AssetID">AssetID</param>
        public PhotoSpecialAirlock_ipad2(string SourceImagePath, IPod ipod, string AssetID, AirSync airSync)
            : base(ipod)
        {
            // airSync.IsToDevice is read here, so airSync must be non-null when the object is
            // built. GetAirLockImageId runs once, and its result is fixed for this instance.
            this.IsPadDevices = true;
            this._airlockImgId = GetAirLockImageId(AssetID);
            this._ipod = ipod;
            this._sourceImgPath = SourceImagePath;
            this._photoSync = airSync;
            this._isToDevice = airSync.IsToDevice;
        } 

        #endregion


        #region override Createithmb

        //原始图片Y轴最小的存储方式
        private byte[] Createithmb_32_Image(byte[] imgData)
        {
            //处理图片完整路径
            string imagePath = string.Format(OutPutFolder, "4032_32X32.jpg");
            //加载图片(从本地或者是内存)
            Image img = null;
            // Produces a 32x32 thumbnail from encoded image bytes, or null when the bytes cannot
            // be decoded.
            try
            {
                // The stream is left open after FromStream, because GDI+ may still need it for
                // a lazily loaded Image. Later drawing from img depends on that.
                MemoryStream ms = new MemoryStream(imgData);
                img = Image.FromStream(ms);

            }
            catch (Exception ex)
            {
                img = null;
                // A decode failure is logged and becomes a null result instead of an exception, so
                // callers only need a null check.
                SysLog.LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (img == null)
            {
                return null;
            }

            // Side of the square thumbnail. The same branch logic appears in each Createithmb_*
            // method, with only this size and the output file name changed.
            int f_width = 32;
            int f_heigth = 32;

            //创建大缩略图，作为制作XX的标准
            Bitmap bitmapSrc = null;

            // Images wider than the target are first passed to CutOriginalImage, which requests a
            // square at the shorter edge. For example, a 640x480 source is requested at 480x480.
            if (img.Width > f_width)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = f_width;
                    // The imgx.Height factors cancel, so the height equals f_width. A
                    // 480-pixel-high square gives 480 * 32 / 480 = 32, and the result is square.
                    int heigth = imgx.Height * f_width / imgx.Height;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else if (img.Height > f_heigth)
            {
                // Reached only when the width already fits but the height exceeds the target. A
                // 20x50 image, for example, is requested at 20x20 and then scaled to 32x32.
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    // Same cancellation on the other axis: imgx.Width * 32 / imgx.Width = 32.
                    int width = imgx.Width * f_heigth / imgx.Width;
                    int heigth = f_heigth;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else
            {
                // Images within the target on both axes use the two-pass scale in CreateSmallImg,
                // which also writes a temporary file under the given name.
                bitmapSrc = CreateSmallImg(img, f_width, f_heigth, "4032_32X32.jpg");
            }
            // Only when IsOutPut is set is a copy saved, to a path built from the OutPutFolder
            // format string.
            if (IsOutPut)
            {
                bitmapSrc.Save(imagePath);
            }
            // GetByteData encodes the final bitmap into the bytes the caller receives.
            return GetByteData(bitmapSrc);
        }

        //匹配原始图片宽长比
        private byte[] Createithmb_4031_Image(byte[] imgData)
        {
            //处理图片完整路径
            string imagePath = string.Format(OutPutFolder, "4031_336X336.jpg");
            //加载图片(从本地或者是内存)
            Image img = null;
            // Produces a 336x336 thumbnail by the same steps as the 32x32 method. Here the stream
            // is disposed as soon as decoding returns.
            try
            {
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    img = Image.FromStream(ms);
                }

            }
            catch (Exception ex)
            {
                img = null;
                SysLog.LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (img == null)
            {
                return null;
            }

            // With a side of 336, a 1000x800 source is requested at 800x800 and scaled to 336 x
            // (800 * 336 / 800) = 336x336. A 300x300 source takes the CreateSmallImg path.
            int f_width = 336;
            int f_heigth = 336;

            //创建大缩略图，作为制作XX的标准
            Bitmap bitmapSrc = null;

            if (img.Width > f_width)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = f_width;
                    int heigth = imgx.Height * f_width / imgx.Height;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else if (img.Height > f_heigth)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = imgx.Width * f_heigth / imgx.Width;
                    int heigth = f_heigth;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else
            {
                bitmapSrc = CreateSmallImg(img, f_width, f_heigth, "4031_336X336.jpg");
            }
            if (IsOutPut)
            {
                bitmapSrc.Save(imagePath);
            }
            return GetByteData(bitmapSrc);

        }

        //原始图片X轴最小的存储方式
        private byte[] Createithmb_4131_Image(byte[] imgData)
        {
            // Produces a 120x120 thumbnail. The name passed to string.Format also names the
            // temporary file used for small sources.
            string imagePath = string.Format(OutPutFolder, "4131_120X120.jpg");
            //加载图片(从本地或者是内存)
            Image img = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    img = Image.FromStream(ms);
                }

            }
            catch (Exception ex)
            {
                img = null;
                SysLog.LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (img == null)
            {
                return null;
            }

            // With a side of 120, a 100x150 image takes the height branch: it is requested at
            // 100x100, then scaled to 120x120.
            int f_width = 120;
            int f_heigth = 120;

            //创建大缩略图，作为制作XX的标准
            Bitmap bitmapSrc = null;

            if (img.Width > f_width)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = f_width;
                    int heigth = imgx.Height * f_width / imgx.Height;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else if (img.Height > f_heigth)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = imgx.Width * f_heigth / imgx.Width;
                    int heigth = f_heigth;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else
            {
                bitmapSrc = CreateSmallImg(img, f_width, f_heigth, "4131_120X120.jpg");
            }
            if (IsOutPut)
            {
                bitmapSrc.Save(imagePath);
            }
            return GetByteData(bitmapSrc);
        }

        //原始图片Y轴最小的存储方式  
        private byte[] Createithmb_4132_Image(byte[] imgData)
        {
            // Produces a 240x240 thumbnail by the same square-then-scale steps.
            string imagePath = string.Format(OutPutFolder,"4132_240X240.jpg");
            //加载图片(从本地或者是内存)
            Image img = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    img = Image.FromStream(ms);
                }

            }
            catch (Exception ex)
            {
                img = null;
                SysLog.LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (img == null)
            {
                return null;
            }

            // A source of at most 240 pixels on both sides, such as 200x180, goes to
            // CreateSmallImg instead of being squared.
            int f_width = 240;
            int f_heigth = 240;

            //创建大缩略图，作为制作XX的标准
            Bitmap bitmapSrc = null;

            if (img.Width > f_width)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = f_width;
                    int heigth = imgx.Height * f_width / imgx.Height;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else if (img.Height > f_heigth)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = imgx.Width * f_heigth / imgx.Width;
                    int heigth = f_heigth;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else
            {
                bitmapSrc = CreateSmallImg(img, f_width, f_heigth, "4132_240X240.jpg");
            }
            if (IsOutPut)
            {
                bitmapSrc.Save(imagePath);
            }
            return GetByteData(bitmapSrc);
        }

        /// <summary>
        /// Produces the 158x158 thumbnail. Unlike the other sizes, it checks bitmapSrc for null
        /// before encoding and returns null in that case.
        /// </summary>
        private byte[] Createithmb_4140_Image(byte[] imgData)
        {
            string imagePath = string.Format(OutPutFolder, "4140_158X158.jpg");
            //加载图片(从本地或者是内存)
            Image img = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    img = Image.FromStream(ms);
                }

            }
            catch (Exception ex)
            {
                img = null;
                SysLog.LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (img == null)
            {
                return null;
            }

            byte[] _4140 = null;
            int f_width = 158;
            int f_heigth = 158;

            //创建大缩略图，作为制作XX的标准
            Bitmap bitmapSrc = null;

            if (img.Width > f_width)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = f_width;
                    int heigth = imgx.Height * f_width / imgx.Height;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else if (img.Height > f_heigth)
            {
                Image imgx = CutOriginalImage(img);
                if (imgx != null)
                {
                    int width = imgx.Width * f_heigth / imgx.Width;
                    int heigth = f_heigth;
                    bitmapSrc = iPadSuchAsScalingImage(imgx, width, heigth);
                }
            }
            else
            {
                bitmapSrc = CreateSmallImg(img, f_width, f_heigth, "4140_158X158.jpg");
            }
            if (IsOutPut)
            {
                bitmapSrc.Save(imagePath);
            }
            // bitmapSrc is null when CutOriginalImage returns null or CreateSmallImg finds no
            // temporary file, and then _4140 stays null.
            if (bitmapSrc != null)
            {
                _4140 = GetByteData(bitmapSrc);
            }
            return _4140;
        } 
        /// <summary>
        /// Handles images no larger than the target. It scales to f_width + 6 by f_heigth (38x32
        /// for the 32 size), saves the result in the session's temp folder and disposes it. It then
        /// reloads the file and scales again to a square of side f_heigth.
        /// </summary>
        private Bitmap CreateSmallImg(System.Drawing.Image originalImage, int f_width, int f_heigth, string ImageName)
        {
            Bitmap ohgImg = null;
            Bitmap bitmapSrced = SuchAsScalingSmallImage(originalImage, f_width + 6, f_heigth);
            string tempPath = Path.Combine(_ipod.Session.TempFilesPath, ImageName);
            bitmapSrced.Save(tempPath);
            bitmapSrced.Dispose();
            // If the saved file is not found, no bitmap is made and the method returns null.
            if (File.Exists(tempPath))
            {
                // Image.FromFile keeps the temporary file open for as long as im exists.
                Image im = System.Drawing.Image.FromFile(tempPath);
                // im.Width cancels, so the width equals f_heigth. A 38-pixel-wide reload gives 38
                // * 32 / 38 = 32.
                int width = im.Width * f_heigth / im.Width;
                int heigth = f_heigth;
                ohgImg = iPadSuchAsScalingImage(im, width, heigth);
            }
            return ohgImg;
        }
        #endregion

        #region override CreatneSync
        /// <summary>
        /// 制作 AirLock 图片文件
        /// </summary>
        /// <param name="targetPath">目标路径</param>
        /// <returns>制作是否成功</returns>
        public override bool CreateSyncImage(string targetPath)
        {
            // Preconditions are checked in order. Each failure except cancellation logs a message,
            // and all of them return false before anything is read or written.
            if (_ipod == null)
                {
                    SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - IPod IsNull!");
                    return false;
                }
            // An id of 0 from GetAirLockImageId is treated as missing.
            if (_airlockImgId == 0)
                {
                    SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - AirlockImgId IsNull!");
                    return false;
                }
            if (string.IsNullOrEmpty(_sourceImgPath))
                {
                    SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath IsNull!");
                    return false;
                }
            // ThreadBreak is the cancel signal. It is checked before reading, after reading,
            // between most thumbnail steps and after writing.
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            #region 读取源图片

            try
            {
                // For a to-device sync, the source is read from the sync job's source device. The
                // existence check uses the unfiltered path, while the open uses the
                // FilterImagePath result.
                if (_isToDevice)
                {
                    if (_photoSync.sourcePod == null)
                    {
                        return false;
                    }
                    IPod m_ipod = _photoSync.sourcePod;
                    if (m_ipod.FileSystem.FileExists(this._sourceImgPath) == false)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return false;
                    }
                    this._sourceImgPath = FilterImagePath(this._sourceImgPath);
                    // The device file's length sets the buffer size, and a single Read fills it
                    // from offset 0.
                    IPhoneConnector.IPhoneFile phoFile = new IPhoneConnector.IPhoneFile(m_ipod.iPhoneObject, this._sourceImgPath, IPhoneConnector.OpenMode.Read);
                    this.imgByte = new byte[phoFile.Length];
                    phoFile.Read(this.imgByte, 0, this.imgByte.Length);
                    phoFile.Close();
                }
                else
                {
                    if (!File.Exists(this._sourceImgPath))
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists!");
                        return false;
                    }
                    // The local file is opened with read access only and shared with other
                    // programs, since it is only read here.
                    FileStream fs = new FileStream(this._sourceImgPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    BinaryReader br = new BinaryReader(fs);
                    this.imgByte = br.ReadBytes((int)br.BaseStream.Length);
                    br.Close();
                    fs.Close();
                }
                // An empty source is rejected here, so sourceoffset is positive whenever writing
                // starts.
                if (this.imgByte != null && this.imgByte.Length > 0)
                {
                    this.sourceoffset = this.imgByte.Length;
                }
                else
                {
                    SysLog.LogMessager.WriteInfo(string.Format("Error:CreatePhotoAirlock[WriterImage] - Source Image Read Faild!"));
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while reading is logged with its stack trace, then becomes a false
                // result through the null check below.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                this.imgByte = null;
            }
            if (this.imgByte == null)
            {
                return false;
            }

            #endregion
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            #region 处理五种格式

            //********************************取出标准格式********************************
            //4140
            byte[] tmpData_4140 = this.getaImageThumWithIndex(0, this._sourceImgPath);
            // Thumbnails come from the base class by index 0 to 4, in the order 4140, 4031, 4131,
            // 4132, 32x32, which is also their order in the file. A null or empty result aborts
            // before the target is touched.
            if (tmpData_4140 == null || tmpData_4140.Length == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4140' failure!");
                return false;
            }
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            //4031
            byte[] tmpData_4031 = this.getaImageThumWithIndex(1, this._sourceImgPath);
            if (tmpData_4031 == null || tmpData_4031.Length == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                return false;
            }
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            //4131
            byte[] tmpData_4131 = this.getaImageThumWithIndex(2, this._sourceImgPath);
            if (tmpData_4131 == null || tmpData_4131.Length == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4131' failure!");
                return false;
            }

            //4132
            byte[] tmpData_4132 = this.getaImageThumWithIndex(3, this._sourceImgPath);
            if (tmpData_4132 == null || tmpData_4132.Length == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4132' failure!");
                return false;
            }
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            //32X32
            byte[] tmpData_32 = this.getaImageThumWithIndex(4, this._sourceImgPath);
            if (tmpData_32 == null || tmpData_32.Length == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '32X32' failure!");
                return false;
            }
            if (_photoSync.ThreadBreak)
                {
                    return false;
                }
            #endregion

            #region 写 .that 文件

            // An existing target is deleted before the new file is opened with WriteNew. If that
            // open then fails, the old file is already gone.
            if (_ipod.FileSystem.FileExists(targetPath))
            {
                _ipod.FileSystem.DeleteFile(targetPath);
            }
            targetPath = FilterImagePath(targetPath);
            IPhoneFile phoTargetFile = new IPhoneFile(_ipod.iPhoneObject, targetPath, OpenMode.WriteNew);
            // A nonzero _openState means the device file could not be opened for writing, and
            // nothing is written.
            if (phoTargetFile._openState != 0) //操作权限
            {
                return false;
            }

            //建立写入.that文件
            phoTargetFile.Write(this.imgByte, 0, this.imgByte.Length);
            // The body is laid out as source bytes, three zero bytes, then the five thumbnails
            // back to back. Each offset in the trailer is computed from this order.
            byte[] padding = new byte[3];
            phoTargetFile.Write(padding, 0, padding.Length);
            phoTargetFile.Write(tmpData_4140, 0, tmpData_4140.Length);
            phoTargetFile.Write(tmpData_4031, 0, tmpData_4031.Length);
            phoTargetFile.Write(tmpData_4131, 0, tmpData_4131.Length);
            phoTargetFile.Write(tmpData_4132, 0, tmpData_4132.Length);
            phoTargetFile.Write(tmpData_32, 0, tmpData_32.Length);
            //***********************图片信息部分下一级信息偏移，解析次数 4个 ***********************
            byte[] _parNum = ReverseByte(4037, 4);
            // The trailer starts here. Each value passes through ReverseByte(value, 4) and is
            // written as a four-byte field.
            phoTargetFile.Write(_parNum, 0, _parNum.Length);
            //***********************源图片MD5***********************
            byte[] _sourceMd5 = new byte[4];
            // The field labelled MD5 is written as four zero bytes.
            phoTargetFile.Write(_sourceMd5, 0, _sourceMd5.Length);
            //***********************源图片Offset***********************
            byte[] _sourceoffset = ReverseByte(this.sourceoffset, 4);
            phoTargetFile.Write(_sourceoffset, 0, _sourceoffset.Length);
            //***********************标识***********************
            byte[] _text = ReverseByte(3141, 4);
            phoTargetFile.Write(_text, 0, _text.Length);
            //***********************4140起始地址***********************
            int tmpaddress_4140 = this.sourceoffset + 3;                        //偏移
            // Worked offsets: with a 100000-byte source and a 5000-byte 4140 thumbnail, 4140
            // starts at 100000 + 3 = 100003, and 4031 starts at 100003 + 5000 = 105003.
            byte[] _ADR = ReverseByte(tmpaddress_4140, 4);
            phoTargetFile.Write(_ADR, 0, _ADR.Length);
            //***********************4140外部大小***********************
            byte[] _OTHsize = ReverseByte(tmpData_4140.Length, 4);
            phoTargetFile.Write(_OTHsize, 0, _OTHsize.Length);
            //***********************图片格式***********************
            byte[] _FORM = ReverseByte(4140, 4);
            // Each of the first four thumbnails gets a start, size and format-code triple. The
            // 32x32 entry below has only a start address.
            phoTargetFile.Write(_FORM, 0, _FORM.Length);
            //***********************4031起始地址***********************
            int tmpaddress_4031 = tmpaddress_4140 + tmpData_4140.Length;            //偏移
            byte[] _ADR4031 = ReverseByte(tmpaddress_4031, 4);
            phoTargetFile.Write(_ADR4031, 0, _ADR4031.Length);
            //***********************4031外部大小***********************
            byte[] _OTHsize4031 = ReverseByte(tmpData_4031.Length, 4);
            phoTargetFile.Write(_OTHsize4031, 0, _OTHsize4031.Length);
            //***********************图片格式***********************
            byte[] _FORM4031 = ReverseByte(4031, 4);
            phoTargetFile.Write(_FORM4031, 0, _FORM4031.Length);
            //***********************4131起始地址***********************
            int tmpaddress_4131 = tmpaddress_4031 + tmpData_4031.Length;            //偏移
            byte[] _ADR4131 = ReverseByte(tmpaddress_4131, 4);
            phoTargetFile.Write(_ADR4131, 0, _ADR4131.Length);
            //***********************4131外部大小***********************
            byte[] _OTHsize4131 = ReverseByte(tmpData_4131.Length, 4);
            phoTargetFile.Write(_OTHsize4131, 0, _OTHsize4131.Length);
            //***********************图片格式***********************
            byte[] _FORM4131 = ReverseByte(4131, 4);
            phoTargetFile.Write(_FORM4131, 0, _FORM4131.Length);
            //***********************4132起始地址***********************
            int tmpaddress_4132 = tmpaddress_4131 + tmpData_4131.Length;            //偏移
            byte[] _ADR4132 = ReverseByte(tmpaddress_4132, 4);
            phoTargetFile.Write(_ADR4132, 0, _ADR4132.Length);
            //***********************4132外部大小***********************
            byte[] _OTHsize4132 = ReverseByte(tmpData_4132.Length, 4);
            phoTargetFile.Write(_OTHsize4132, 0, _OTHsize4132.Length);
            //***********************图片格式***********************
            byte[] _FORM4132 = ReverseByte(4132, 4);
            phoTargetFile.Write(_FORM4132, 0, _FORM4132.Length);
            //***********************32X32起始地址***********************
            int tmpaddress_32 = tmpaddress_4132 + tmpData_4132.Length;            //偏移
            byte[] _ADR32 = ReverseByte(tmpaddress_32, 4);
            phoTargetFile.Write(_ADR32, 0, _ADR32.Length);

            //***********************写内部********************
            int bitmapSize = 8192;
            // _test and _unKn stay zero, so each is written as four zero bytes.
            byte[] _test = new byte[4];
            int _testSize = 32;
            byte[] _unKn = new byte[4];
            int Unknow = 6;
            int Format = 12;
            //写内部大小
            byte[] _sizeIN = ReverseByte(bitmapSize, 4);
            phoTargetFile.Write(_sizeIN, 0, _sizeIN.Length);
            //未知
            phoTargetFile.Write(_test, 0, _test.Length);
            //内部Out的大小
            byte[] _insize = ReverseByte(_testSize, 4);
            phoTargetFile.Write(_insize, 0, _insize.Length);
            //全0
            phoTargetFile.Write(_unKn, 0, _unKn.Length);
            //******************************************************
            //Unkn
            byte[] _Unknown = ReverseByte(Unknow, 4);
            phoTargetFile.Write(_Unknown, 0, _Unknown.Length);
            //未知格式
            byte[] _Format = ReverseByte(Format, 4);
            phoTargetFile.Write(_Format, 0, _Format.Length);

            //写入外部大小
            int infoSize = this.imgByte.Length + 3 + tmpData_4140.Length + tmpData_4031.Length + tmpData_4131.Length + tmpData_4132.Length + tmpData_32.Length + 124;
            // infoSize is the whole file length. The trailer is 16 header bytes, 48 for the four
            // triples, 4 for the last address, 28 for the seven fields from here on, and 28 for
            // the closing block with its 8-byte run, 124 bytes in all. outSize is therefore the
            // offset where the trailer begins. For example, a 100000-byte source with thumbnails
            // totalling 20000 bytes gives an outSize of 120003 and an infoSize of 120127.
            int outSize = infoSize - 124;
            byte[] _outsize = ReverseByte(outSize, 4);
            phoTargetFile.Write(_outsize, 0, _outsize.Length);

            //***********************外部信息********************
            //*************图片ID****************
            int tmppicID = _airlockImgId;
            byte[] unknown = new byte[8];
            phoTargetFile.Write(unknown, 0, unknown.Length);
            //全0
            byte[] test = new byte[4];
            phoTargetFile.Write(test, 0, test.Length);
            //图片ID
            byte[] tmppicIDByte = ReverseByte(tmppicID, 4);
            // The picture id is the value GetAirLockImageId derived from the asset id.
            phoTargetFile.Write(tmppicIDByte, 0, tmppicIDByte.Length);

            //*************图片大小****************
            byte[] _imageExtSizeVal = ReverseByte(infoSize, 4);
            phoTargetFile.Write(_imageExtSizeVal, 0, _imageExtSizeVal.Length);

            //*************图片格式****************
            int tmpFormatName = 2;
            byte[] FormatNameBytes = ReverseByte(tmpFormatName, 4);
            phoTargetFile.Write(FormatNameBytes, 0, FormatNameBytes.Length);

            //**************图片类型***************
            byte[] types = System.Text.Encoding.Default.GetBytes("imth");
            // The four ASCII characters of the type tag encode to four bytes, which ends the
            // 124-byte trailer.
            phoTargetFile.Write(types, 0, types.Length);

            // Exceptions from the writes above are not caught in this method and reach the caller.
            phoTargetFile.Close();
            #endregion
            // A cancel seen after the file is closed still returns false, even though the complete
            // file is already on the device.
            if (_photoSync.ThreadBreak)
            {
                return false;
            }
            return true;
        }

        #region private Fcunction


        /// <summary>
        /// Passes the shorter edge as both sizes to GenerateResizedImage, with a 16bpp RGB555 pixel
        /// format and a flag naming the edge kept. A 640x480 image asks for 480x480 with "H".
        /// </summary>
        private Image CutOriginalImage(Image originalImage)
        {
            if (originalImage.Width > originalImage.Height)
            {
                return GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "H", false);
            }
            else
            {
                // Square inputs also take this branch: a 300x300 image asks for 300x300 with "W".
                return GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "W", false);
            }
        }
        #endregion

        #endregion
    }
}
