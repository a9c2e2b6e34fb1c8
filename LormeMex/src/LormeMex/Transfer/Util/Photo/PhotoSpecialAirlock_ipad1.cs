/*
 * A variant of the airlock photo writer for pad devices. It flags the base class as a pad device,
 * reads the source photo from a source device or the local disk, and asks getaImageThumWithIndex
 * for five thumbnails, indices 0 to 4. The source and all five thumbnails are written to one
 * device file, followed by a trailer of 4-byte fields. That trailer records the ids 4035, 3041,
 * 3141, 4040, 4031 and 4032 with lengths and running offsets counted from the end of the source
 * bytes. The private Createithmb helpers crop to a square with CutOriginalImage and scale it, or
 * fall back to CreateSmallImg for images that already fit their box. ThreadBreak on the shared
 * sync object is polled between most stages.
 */
using System.IO;
using System.Text;
using System.Drawing;
using LormeMex.Transfer.MediaTrans;
using IPhoneConnector;
using BriviTec.SysLog;
using System.Drawing.Imaging;

namespace LormeMex.Transfer.Util.Photo
{
     /// <summary>
    /// The original photos, including GPS tag the original image file. 
    /// </summary>
    public class PhotoSpecialAirlock_ipad1 : AbstractPhotoThmb
    {
        /// <summary>
        /// Id derived from the asset id. Zero makes CreateSyncImage return false; otherwise it is
        /// written into the trailer through ReverseByte.
        /// </summary>
        int _airlockImgId;
        /// <summary>
        /// Shared sync object: its IsToDevice picks the read branch, sourcePod serves device-side
        /// reads, and ThreadBreak is polled between stages.
        /// </summary>
        AirSync _photoSync;

        /// <summary>
        /// The original image path
        /// </summary>
        string _sourceImgPath;
        /// <summary>
        /// original image binary data
        /// </summary>
        private byte[] imgByte;
        /// <summary>
        /// original image length
        /// </summary>
        private int sourceoffset;

        /// <summary>
        /// Only stores state; the source file and id are checked later by CreateSyncImage. A null
        /// airSync fails here, because IsToDevice is read immediately.
        /// </summary>
        public PhotoSpecialAirlock_ipad1(string SourceImagePath, IPod ipod, string AssetID, AirSync airSync)
            : base(ipod)
        {
            _sourceImgPath = string.Empty;
            // Setting IsPadDevices on the base class is the one step that differs from the
            // PhotoSpecialAirlock constructor.
            IsPadDevices = true;
            _airlockImgId = GetAirLockImageId(AssetID);
            _ipod = ipod;
            _sourceImgPath = SourceImagePath;
            _photoSync = airSync;
            // True routes CreateSyncImage through _photoSync.sourcePod; false routes it through
            // the local file system.
            _isToDevice = airSync.IsToDevice;
        }

        /// <summary>
        /// Create iTouch 3, iTouch 4 can be read 80X80 data
        /// </summary>
        private byte[] Createithmb_3141_Image(byte[] imgData)
        {
            // The file name fills OutPutFolder's placeholder; this path is written only when
            // IsOutPut is set.
            string tempimg = string.Format(OutPutFolder, "3141_80X80.jpg");

            Image originalImage = null;
            // Decode errors are logged and reduced to a null return.
            try
            {
                using (MemoryStream stream = new MemoryStream(imgData))
                {
                    originalImage = Image.FromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (originalImage == null) return null;

            byte[] data = null;
            // The box is 79 wide by 78 high, and one of three cases applies. An image taller than
            // 78 is cropped square and scaled to height 78. Otherwise, an image wider than 79 is
            // cropped and scaled to width 79. An image within both limits goes through
            // CreateSmallImg.
            int f_width = 79; int f_heigth = 78;
            Bitmap bitmap = null;
            if (originalImage.Height > f_heigth)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    // img.Width * f_heigth / img.Width reduces to f_heigth, so this asks for a
                    // 78x78 result. For example, a 3000-wide crop gives 3000 * 78 / 3000 = 78.
                    int _f_width = img.Width * f_heigth / img.Width;
                    int _f_heigth = f_heigth;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else if (originalImage.Width > f_width)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    int _f_width = f_width;
                    // Likewise img.Height * f_width / img.Height reduces to f_width, which asks
                    // for 79x79.
                    int _f_heigth = img.Height * f_width / img.Height;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else
            {
                // Images no larger than 79x78 are enlarged through CreateSmallImg instead of being
                // cropped.
                bitmap = CreateSmallImg(originalImage, f_width, f_heigth, "3141_80X80.jpg");
            }
                
            if (IsOutPut) bitmap.Save(tempimg);
            // data stays null when CutOriginalImage gave null, so the caller receives a null
            // thumbnail.
            if (bitmap != null) data = GetByteData(bitmap);

            return data;
        }

        /// <summary>
        /// Create iTouch 3, iTouch 4 can read 32X32 data
        /// </summary>
        private byte[] Createithmb_32_Image(byte[] imgData)
        {
            string tempimg = string.Format(OutPutFolder, "4032_32X32.jpg");

            Image originalImage = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(imgData))
                {
                    originalImage = Image.FromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (originalImage == null) return null;

            // Same three-way choice as Createithmb_3141_Image with a 32x32 box, so a large image
            // comes out as a 32x32 square.
            int f_width = 32; int f_heigth = 32;
            Bitmap bitmap = null;
            if (originalImage.Height > f_heigth)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    // Reduces to 32, since the width cancels out of the integer expression.
                    int _f_width = img.Width * f_heigth / img.Width;
                    int _f_heigth = f_heigth;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else if (originalImage.Width > f_width)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    int _f_width = f_width;
                    int _f_heigth = img.Height * f_width / img.Height;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else
            {
                // Images no larger than 32x32 go through CreateSmallImg, which first scales them
                // to 38x32.
                bitmap = CreateSmallImg(originalImage, f_width, f_heigth, "4032_32X32.jpg");
            }

            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Create iTouch 3, iTouch 4 can be read 168 X 168 image data
        /// </summary>
        private byte[] Createithmb_4031_Image(byte[] imgData)
        {
            string tempimg = string.Format(OutPutFolder, "4031_168X168.jpg");

            Image originalImage = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(imgData))
                {
                    originalImage = Image.FromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (originalImage == null) return null;

            // The box is 169 wide by 168 high. A taller-than-168 image comes out 168x168, a short
            // but wider-than-169 image comes out 169x169, and anything smaller goes to
            // CreateSmallImg.
            int f_width = 169; int f_heigth = 168;
            Bitmap bitmap = null;
            if (originalImage.Height > f_heigth)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    // Reduces to f_heigth, making the request square at 168.
                    int _f_width = img.Width * f_heigth / img.Width;
                    int _f_heigth = f_heigth;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else if (originalImage.Width > f_width)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    int _f_width = f_width;
                    // Reduces to f_width, so the request is 169x169.
                    int _f_heigth = img.Height * f_width / img.Height;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else
            {
                bitmap = CreateSmallImg(originalImage, f_width, f_heigth, "4031_168X168.jpg");
            }

            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Create iTouch 3, iTouch 4 can be read 120 X 120 image data
        /// </summary>
        private byte[] Createithmb_4032_Image(byte[] imgData)
        {
            string tempimg = string.Format(OutPutFolder, "4032_120X120.jpg");

            Image originalImage = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(imgData))
                {
                    originalImage = Image.FromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (originalImage == null) return null;

            // A 120x120 box: large images end up as 120x120 squares via the crop and scale
            // branches, and small ones go through CreateSmallImg.
            int f_width = 120; int f_heigth = 120;
            Bitmap bitmap = null;
            if (originalImage.Height > f_heigth)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    // Reduces to 120 whatever the crop's width.
                    int _f_width = img.Width * f_heigth / img.Width;
                    int _f_heigth = f_heigth;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else if (originalImage.Width > f_width)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    int _f_width = f_width;
                    int _f_heigth = img.Height * f_width / img.Height;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else
            {
                bitmap = CreateSmallImg(originalImage, f_width, f_heigth, "4032_120X120.jpg");
            }

        

            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Create iTouch 3, iTouch 4 can be read 158X158 image data
        /// </summary>
        private byte[] Createithmb_4040_Image(byte[] imgData)
        {
            string tempimg = string.Format(OutPutFolder, "4040_158X158.jpg");

            Image originalImage = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(imgData))
                {
                    originalImage = Image.FromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            if (originalImage == null) return null;

            // The box is 159 wide by 158 high. Tall images come out 158x158, wide ones 159x159,
            // and smaller ones go to CreateSmallImg.
            int f_width = 159; int f_heigth = 158;
            Bitmap bitmap = null;
            if (originalImage.Height > f_heigth)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    // Reduces to f_heigth, so tall images are asked for at 158x158.
                    int _f_width = img.Width * f_heigth / img.Width;
                    int _f_heigth = f_heigth;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else if (originalImage.Width > f_width)
            {
                var img = CutOriginalImage(originalImage);
                if (img != null)
                {
                    int _f_width = f_width;
                    // Reduces to f_width, giving 159x159 for wide but short images.
                    int _f_heigth = img.Height * f_width / img.Height;
                    bitmap = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
                }
            }
            else
            {
                bitmap = CreateSmallImg(originalImage, f_width, f_heigth, "4040_158X158.jpg");
            }

            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Enlarges an image that already fits its box. It scales to (f_width + 6) by f_heigth,
        /// saves that to a temp file in the session's temp folder, then reloads the file and scales
        /// it to an f_heigth square. For the 79x78 box the first pass asks for 85x78 and the second
        /// for 78x78. Returns null if the temp file is not found after saving.
        /// </summary>
        private Bitmap CreateSmallImg(Image originalImage,int f_width,int f_heigth,string ImageName)
        {
            Bitmap data = null;
            Bitmap bitmap1 = SuchAsScalingSmallImage(originalImage, f_width + 6, f_heigth);
            // The file name comes from ImageName alone, so every call with the same name targets
            // the same path under TempFilesPath.
            string tempimg = Path.Combine(_ipod.Session.TempFilesPath, ImageName); 
            bitmap1.Save(tempimg);
            // The in-memory bitmap is disposed once saved; the second scaling pass works from the
            // file on disk.
            bitmap1.Dispose();

            if (File.Exists(tempimg))
            {
                var img = Image.FromFile(tempimg);
                // Reduces to f_heigth, so the final result is square at the box height.
                int _f_width = img.Width * f_heigth / img.Width;
                int _f_heigth = f_heigth;
                data = iPadSuchAsScalingImage(img, _f_width, _f_heigth);
            }
            return data;
        }

        /// <summary>
        /// Create an airlock pictures
        /// </summary>
        public override bool CreateSyncImage(string targetPath)
        {
            // The guards run in order, and each failure logs and returns false before anything is
            // opened.
            if (_ipod == null)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - IPod IsNull!");
                return false;
            }

            // Zero counts as missing because the id is written into the trailer.
            if (_airlockImgId == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - AirlockImgId IsNull!");
                return false;
            }

            if (string.IsNullOrEmpty(_sourceImgPath))
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath IsNull!");
                return false;
            }

            // ThreadBreak checks here and between the later stages let a cancelled sync stop
            // without reading or writing further.
            if (_photoSync.ThreadBreak) return false;

            #region Read Source Image
            try
            {
                if (_isToDevice)
                {//pc to device
                    // In the to-device direction the source file sits on the sync object's source
                    // device, not on _ipod.
                    if (_photoSync.sourcePod == null) return false;
                    IPod newipod = _photoSync.sourcePod;
                    if (!newipod.FileSystem.FileExists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return false;
                    }
                    // The path is filtered only after FileExists has checked the raw form. The
                    // filtered value replaces _sourceImgPath and is the one passed to
                    // getaImageThumWithIndex later.
                    _sourceImgPath = FilterImagePath(_sourceImgPath);
                    IPhoneFile _sourceImgFile = new IPhoneFile(newipod.iPhoneObject, _sourceImgPath, OpenMode.Read);
                    // Sized from the device file's reported Length and filled by one Read.
                    this.imgByte = new byte[_sourceImgFile.Length];
                    _sourceImgFile.Read(this.imgByte, 0, this.imgByte.Length);
                    _sourceImgFile.Close();
                }
                else
                {//device to pc
                    if (!File.Exists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return false;
                    }
                    // The local source is opened with Read access only.
                    FileStream imgStream = new FileStream(_sourceImgPath, FileMode.Open, FileAccess.Read);
                    BinaryReader imgReader = new BinaryReader(imgStream);
                    this.imgByte = imgReader.ReadBytes((int)imgReader.BaseStream.Length);
                    imgReader.Close();
                    imgStream.Close();
                }

                // An empty result counts as failure; otherwise sourceoffset records the source
                // length, which is where the first thumbnail starts in the output.
                if (this.imgByte != null && this.imgByte.Length != 0)
                {
                    this.sourceoffset = this.imgByte.Length;
                }
                else
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Source Image Read Faild!");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while reading is logged and reduced to imgByte = null, which the
                // check below turns into false.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                this.imgByte = null;
            }

            if (imgByte == null) return false;
            #endregion

            if (_photoSync.ThreadBreak) return false;

            #region Create Image

            //Create Image Data
            byte[] _Createithmb_3141_Image = getaImageThumWithIndex(0,_sourceImgPath);
            // Indices 0 to 4 are requested in turn, named 3141, 4040, 4031, 4032 and 32X32 in the
            // log. The first null or empty result returns false before the target file is created.
            if (_Createithmb_3141_Image == null || _Createithmb_3141_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '3141' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;

            //Create Image Data
            byte[] _Createithmb_4040_Image = getaImageThumWithIndex(1, _sourceImgPath);
            if (_Createithmb_4040_Image == null || _Createithmb_4040_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4040' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;

            //Create Image Data
            byte[] _Createithmb_4031_Image = getaImageThumWithIndex(2, _sourceImgPath);
            if (_Createithmb_4031_Image == null || _Createithmb_4031_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                return false;
            }

            //Create Image Data
            byte[] _Createithmb_4032_Image = getaImageThumWithIndex(3, _sourceImgPath);
            if (_Createithmb_4032_Image == null || _Createithmb_4032_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4032' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;

            //Create Image Data
            byte[] _Createithmb_32_Image = getaImageThumWithIndex(4, _sourceImgPath);
            if (_Createithmb_32_Image == null || _Createithmb_32_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '32X32' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;
            #endregion

            #region Write To Device

            // An existing file at targetPath is deleted, and the new file is then opened at the
            // filtered path.
            if (_ipod.FileSystem.FileExists(targetPath)) _ipod.FileSystem.DeleteFile(targetPath);
            targetPath = FilterImagePath(targetPath);

            IPhoneFile file = new IPhoneFile(_ipod.iPhoneObject, targetPath, OpenMode.WriteNew);
            // A nonzero _openState means the open failed, and false is returned with nothing
            // written.
            if (file._openState != 0) return false;

            //write image 

            //write byte
            file.Write(imgByte, 0, imgByte.Length);
            //write Createithmb_3141_Image
            file.Write(_Createithmb_3141_Image, 0, _Createithmb_3141_Image.Length);
            //write Createithmb_4040_Image
            file.Write(_Createithmb_4040_Image, 0, _Createithmb_4040_Image.Length);
            //write Createithmb_4031_Image
            file.Write(_Createithmb_4031_Image, 0, _Createithmb_4031_Image.Length);
            //write Createithmb_4032_Image
            file.Write(_Createithmb_4032_Image, 0, _Createithmb_4032_Image.Length);
            //write Createithmb_32_Image
            file.Write(_Createithmb_32_Image, 0, _Createithmb_32_Image.Length);

            //write format[4035]
            var format_4035 = ReverseByte(4035, 4);
            // The data section ran source, 3141, 4040, 4031, 4032, then the 32X32 thumbnail. The
            // trailer starts here with the id 4035 and four zero bytes.
            file.Write(format_4035, 0, format_4035.Length);
            var buffer = new byte[4];
            file.Write(buffer, 0, buffer.Length);
            //Write Source Image Lenght
            var imgLength = ReverseByte(imgByte.Length, 4);
            // The same imgLength bytes are written twice: after the 4035 header and again after
            // the 3041 id.
            file.Write(imgLength, 0, imgLength.Length);
            //
            var format_3041 = ReverseByte(3041, 4);
            file.Write(format_3041, 0, format_3041.Length);
            file.Write(imgLength, 0, imgLength.Length);
            ////////////
            var format_3141_len = ReverseByte(_Createithmb_3141_Image.Length, 4);
            // Each thumbnail entry from here on is its length, its format id, then an offset.
            file.Write(format_3141_len, 0, format_3141_len.Length);
            var format_3141 = ReverseByte(3141, 4);
            file.Write(format_3141, 0, format_3141.Length);
            //
            var index = sourceoffset + _Createithmb_3141_Image.Length;
            // The 3141 offset is sourceoffset plus the 3141 length, which is where the 4040
            // thumbnail begins. index holds the same sum and seeds the running total below.
            var format_3141_offset = ReverseByte((int)(sourceoffset + _Createithmb_3141_Image.Length), 4);
            file.Write(format_3141_offset, 0, format_3141_offset.Length);
            //4040
            var format_4040_len = ReverseByte(_Createithmb_4040_Image.Length, 4);
            file.Write(format_4040_len, 0, format_4040_len.Length);
            var format_4040 = ReverseByte(4040, 4);
            file.Write(format_4040, 0, format_4040.Length);
            //
            var format_4040_offset = index + _Createithmb_4040_Image.Length;
            // Offsets accumulate by adding each described thumbnail's length. With a
            // 1,000,000-byte source and 3141, 4040, 4031 and 4032 thumbnails of 3,000, 5,000,
            // 8,000 and 6,000 bytes, the offsets written are 1,003,000, 1,008,000, 1,016,000 and
            // 1,022,000. The last one is where the 32X32 thumbnail starts; that thumbnail gets no
            // entry of its own.
            var format_4040_offset1 = ReverseByte((int)format_4040_offset, 4);
            file.Write(format_4040_offset1, 0, format_4040_offset1.Length);
            //4031
            var format_4031_len = ReverseByte(_Createithmb_4031_Image.Length, 4);
            file.Write(format_4031_len, 0, format_4031_len.Length);
            var format_4031 = ReverseByte(4031, 4);
            file.Write(format_4031, 0, format_4031.Length);
            //
            var format_4031_offset = format_4040_offset + _Createithmb_4031_Image.Length;
            var format_4031_offset1 = ReverseByte((int)format_4031_offset, 4);
            file.Write(format_4031_offset1, 0, format_4031_offset1.Length);
            //4032
            var format_4032_len = ReverseByte(_Createithmb_4032_Image.Length, 4);
            file.Write(format_4032_len, 0, format_4032_len.Length);
            var format_4032 = ReverseByte(4032, 4);
            file.Write(format_4032, 0, format_4032.Length);
            //
            var format_4032_offset = format_4031_offset + _Createithmb_4032_Image.Length;
            var format_4032_offset1 = ReverseByte((int)format_4032_offset, 4);
            file.Write(format_4032_offset1, 0, format_4032_offset1.Length);

            //write final 
            int unknown1 = 2048;
            // Six values are written in declared order: four through ReverseByte and two as 4-byte
            // zero blocks. Compared with PhotoSpecialAirlock, only the first (2048) and fifth (6)
            // differ.
            var unknown2 = new byte[4];
            int unknown3 = 32;
            var unknown4 = new byte[4];
            int unknown5 = 6;
            int unknown6 = 12;

            var fnUnknown1 = ReverseByte(unknown1, 4);
            file.Write(fnUnknown1, 0, fnUnknown1.Length);
            file.Write(unknown2, 0, unknown2.Length);
            var fnUnknown3 = ReverseByte(unknown3, 4);
            file.Write(fnUnknown3, 0, fnUnknown3.Length);
            file.Write(unknown4, 0, unknown4.Length);
            var fnUnknown5 = ReverseByte(unknown5, 4);
            file.Write(fnUnknown5, 0, fnUnknown5.Length);
            var fnUnknown6 = ReverseByte(unknown6, 4);
            file.Write(fnUnknown6, 0, fnUnknown6.Length);

            //
            var mhiLen = (imgByte.Length + _Createithmb_3141_Image.Length + _Createithmb_4040_Image.Length + _Createithmb_4031_Image.Length +
                _Createithmb_4032_Image.Length + _Createithmb_32_Image.Length + 124);
            // mhiLen is the source plus all five thumbnails plus 124, so img_size is the plain
            // data total. For example, 1,000,000 + 3,000 + 5,000 + 8,000 + 6,000 + 1,000 gives
            // img_size 1,023,000 and mhiLen 1,023,124.
            var img_size = mhiLen - 124;
            var img_size1 = ReverseByte(img_size, 4);
            file.Write(img_size1, 0, img_size1.Length);
            var airlock_id = this._airlockImgId;
            var _airlock_id = new byte[8];
            // Eight zero bytes from the new array, then four more from cccc, come before the id is
            // written as image_type.
            file.Write(_airlock_id, 0, _airlock_id.Length);
            var cccc = new byte[4];
            file.Write(cccc, 0, cccc.Length);
            var image_type = ReverseByte(airlock_id, 4);
            file.Write(image_type, 0, image_type.Length);
            var mhiLen1 = ReverseByte(mhiLen, 4);
            // mhiLen, the data total plus 124, follows the id.
            file.Write(mhiLen1, 0, mhiLen1.Length);
            int count1 = 2;
            var _count1 = ReverseByte(count1, 4);
            // The constant 2 and the bytes of "imth" under Encoding.Default end the file.
            file.Write(_count1, 0, _count1.Length);
            var imth = Encoding.Default.GetBytes("imth");
            file.Write(imth, 0, imth.Length);

            file.Close();
            #endregion

            // Checked after Close, so a cancellation at this point returns false but leaves the
            // written file on the device.
            if (_photoSync.ThreadBreak) return false;

            return true;
        }

        /// <summary>
        /// Crops to a square whose side is the shorter dimension, with no output file path. A
        /// 1920x1080 image gives a 1080x1080 request with mode "H"; portrait or square images use
        /// the width with mode "W".
        /// </summary>
        private Image CutOriginalImage(Image originalImage)
        {
            if (originalImage.Width > originalImage.Height)
                return GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, string.Empty, PixelFormat.Format16bppRgb555, "H", false);
            else
                return GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, string.Empty, PixelFormat.Format16bppRgb555, "W", false);
        }
    }
}
