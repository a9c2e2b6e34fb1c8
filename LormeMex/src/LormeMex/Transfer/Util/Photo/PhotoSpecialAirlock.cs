/*
 * Builds one device file that holds the source photo's bytes, then two thumbnails, then a trailer
 * of 4-byte fields recording format ids, lengths and offsets. The constructor stores the source
 * path, the target device, an id derived from the asset id, and the shared sync object.
 * CreateSyncImage uses that sync object's direction to read the source, either from a separate
 * source device or from the local disk. It then gets thumbnails 0 and 1 from
 * getaImageThumWithIndex and writes everything to targetPath on _ipod in one pass. The sync
 * object's ThreadBreak flag is polled between stages so that a cancelled sync returns false early.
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
    public class PhotoSpecialAirlock : AbstractPhotoThmb
    {
        /// <summary>
        /// Id derived from the asset id in the constructor. A value of 0 makes CreateSyncImage
        /// refuse to run; otherwise it is written into the trailer as a 4-byte field.
        /// </summary>
        int _airlockImgId;
        /// <summary>
        /// Shared sync object. It supplies the transfer direction, the source device used for
        /// device-side reads, and the ThreadBreak flag that is checked between stages.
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
        /// Only stores state; nothing is read or checked here, so a missing file or a zero id shows
        /// up later as a false result from CreateSyncImage. airSync cannot be null, because
        /// IsToDevice is read from it straight away.
        /// </summary>
        public PhotoSpecialAirlock(string SourceImagePath, IPod ipod, string AssetID, AirSync airSync)
            : base(ipod)
        {
            _sourceImgPath = string.Empty;
            _airlockImgId = GetAirLockImageId(AssetID);
            _ipod = ipod;
            _sourceImgPath = SourceImagePath;
            _photoSync = airSync;
            // Picks which branch of CreateSyncImage reads the source: true reads through
            // _photoSync.sourcePod, false reads from the local file system.
            _isToDevice = airSync.IsToDevice;
        }

        /// <summary>
        /// Create iPhone/iTouch that can read 120X120 to the image data. (High resolution retina display of the 58x58 image)
        /// </summary>
        private byte[] Createithmb_120_Image(byte[] imgData)
        {
            // OutPutFolder is used as a format string with the file name filling its placeholder;
            // the resulting path is only written to when IsOutPut is set.
            string tempimg = string.Format(OutPutFolder, "4032_120X120.jpg");

            Image originalImage = null;
            // A decode failure is logged and turned into a null return rather than being thrown to
            // the caller.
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

            int f_width = 120; int f_heigth = 120;
            System.Drawing.Image _originalImage = null;
            // Asks GenerateResizedImage for a square whose side is the shorter dimension. A
            // 4000x3000 landscape image gets 3000x3000 with mode "H"; a portrait or square image
            // uses its width with mode "W".
            if (originalImage.Width > originalImage.Height)
                _originalImage = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, tempimg, PixelFormat.Format16bppRgb555, "H", false);
            else
                _originalImage = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, tempimg, PixelFormat.Format16bppRgb555, "W", false);

            // The square is then scaled to 120x120 and encoded by GetByteData; with IsOutPut set,
            // a copy is also saved at tempimg.
            Bitmap bitmap = SuchAsScalingImage(_originalImage, f_width, f_heigth, false);
            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Create iPhone/iTouch that can read 79X79 to the image data.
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

            // Same crop-then-scale flow as Createithmb_120_Image; only the output name and the
            // 79x79 target size differ.
            int f_width = 79; int f_heigth = 79;
            System.Drawing.Image _originalImage = null;
            if (originalImage.Width > originalImage.Height)
                _originalImage = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, tempimg, PixelFormat.Format16bppRgb555, "H", false);
            else
                _originalImage = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, tempimg, PixelFormat.Format16bppRgb555, "W", false);

            Bitmap bitmap = SuchAsScalingImage(_originalImage, f_width, f_heigth, false);
            if (IsOutPut) bitmap.Save(tempimg);

            return GetByteData(bitmap);
        }

        /// <summary>
        /// Create an airlock pictures
        /// </summary>
        public override bool CreateSyncImage(string targetPath)
        {
            // The precondition checks run in order. Each failure logs and returns false before any
            // file is opened.
            if (_ipod == null)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - IPod IsNull!");
                return false;
            }

            // A zero id counts as missing, since this id ends up as one of the trailer fields.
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

            // This ThreadBreak check and the later ones stop a cancelled sync before any further
            // reading, thumbnail work or writing.
            if (_photoSync.ThreadBreak) return false;

            #region Read Source Image

            try
            {
                // When copying to a device, the source lives on the sync object's source device,
                // not on _ipod. Both the existence check and the read go through that device's
                // connection.
                if (_isToDevice)
                {//pc to device
                    if (_photoSync.sourcePod == null) return false;
                    IPod newipod = _photoSync.sourcePod;
                    if (!newipod.FileSystem.FileExists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return false;
                    }
                    // FilterImagePath runs only after the existence check, so FileExists sees the
                    // unfiltered path while IPhoneFile opens the filtered one. The filtered value
                    // also stays in _sourceImgPath and is what getaImageThumWithIndex receives
                    // later.
                    _sourceImgPath = FilterImagePath(_sourceImgPath);
                    IPhoneFile _sourceImgFile = new IPhoneFile(newipod.iPhoneObject, _sourceImgPath, OpenMode.Read);
                    // The buffer is sized from the device file's reported Length and filled by a
                    // single Read call.
                    this.imgByte = new byte[_sourceImgFile.Length];
                    _sourceImgFile.Read(this.imgByte, 0, this.imgByte.Length);
                    _sourceImgFile.Close();
                }
                else
                {//device to pc
                    if (!File.Exists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 1");
                        return false;
                    }
                    // The local file is opened with Read access only. The (int) cast limits the
                    // source to int range.
                    FileStream imgStream = new FileStream(_sourceImgPath, FileMode.Open, FileAccess.Read);
                    BinaryReader imgReader = new BinaryReader(imgStream);
                    this.imgByte = imgReader.ReadBytes((int)imgReader.BaseStream.Length);
                    imgReader.Close();
                    imgStream.Close();
                }

                // An empty read counts as failure. Otherwise sourceoffset keeps the source length,
                // which is where the first thumbnail begins in the output file.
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
                // Any exception while reading is logged with its stack trace and reduced to
                // imgByte = null, which the check below turns into false.
                this.imgByte = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            if (imgByte == null) return false;

            #endregion

            if (_photoSync.ThreadBreak) return false;

            #region Create Image Data

            //Create Image Data
            byte[] _Createithmb_4031_Image = getaImageThumWithIndex(0, _sourceImgPath);
            // Index 0 gives the thumbnail written right after the source bytes, named 4031 in the
            // log. A null or empty result aborts before the target file is touched.
            if (_Createithmb_4031_Image == null || _Createithmb_4031_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;

            //Create Image Data
            byte[] _Createithmb_120_Image = getaImageThumWithIndex(1, _sourceImgPath);
            // Index 1 gives the second thumbnail, named 120X120 in the log; it follows the first
            // one in the data section.
            if (_Createithmb_120_Image == null || _Createithmb_120_Image.Length == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '120X120' failure!");
                return false;
            }

            if (_photoSync.ThreadBreak) return false;
            #endregion

            #region Write To Device

            // Any existing file at targetPath is removed first. The unfiltered path is kept in
            // deviceTargetPath because the cancellation cleanup checks and deletes by that path,
            // while the file itself is opened at the filtered one.
            if (_ipod.FileSystem.FileExists(targetPath)) _ipod.FileSystem.DeleteFile(targetPath);
            string deviceTargetPath = targetPath;
            targetPath = FilterImagePath(targetPath);

            IPhoneFile file = new IPhoneFile(_ipod.iPhoneObject, targetPath, OpenMode.WriteNew);
            // A nonzero _openState means the device file could not be opened for writing, and the
            // method returns false with nothing written.
            if (file._openState != 0) return false;

            //write image 

            //write byte
            file.Write(imgByte, 0, imgByte.Length);
            //write Createithmb_4031_Image
            file.Write(_Createithmb_4031_Image, 0, _Createithmb_4031_Image.Length);
            //write Createithmb_120_Image
            file.Write(_Createithmb_120_Image, 0, _Createithmb_120_Image.Length);
            //write block[@format_id="4036"]
            var format_4036 = ReverseByte(4036, 4);
            // The data section is complete: source bytes, first thumbnail, second thumbnail. From
            // here on the trailer is a run of 4-byte fields made by ReverseByte, starting with the
            // id 4036.
            file.Write(format_4036, 0, format_4036.Length);
            //write block data
            var buffer = new byte[4];
            // Four zero bytes follow the 4036 id, and then the source length.
            file.Write(buffer, 0, buffer.Length);
            //Write Source Image Lenght
            var imgLength = ReverseByte(imgByte.Length, 4);
            file.Write(imgLength, 0, imgLength.Length);
            //write block[@format_id="3041"]
            var format_3041 = ReverseByte(3041, 4);
            // The 3041 id is followed by the source length again, then the first thumbnail's
            // length, the id 4031 and an offset.
            file.Write(format_3041, 0, format_3041.Length);
            //write block data
            var imgLength1 = ReverseByte(imgByte.Length, 4);
            file.Write(imgLength1, 0, imgLength1.Length);
            var format_4031_len = ReverseByte(_Createithmb_4031_Image.Length, 4);
            file.Write(format_4031_len, 0, format_4031_len.Length);
            var format_4031 = ReverseByte(4031, 4);
            file.Write(format_4031, 0, format_4031.Length);
            //
            var index = sourceoffset + _Createithmb_4031_Image.Length;
            // The offset is sourceoffset plus the first thumbnail's length, which is the byte
            // position where the second thumbnail begins. With a 2,000,000-byte source and a
            // 6,000-byte first thumbnail it is 2,006,000.
            var format_4031_offset = ReverseByte(index, 4);
            file.Write(format_4031_offset, 0, format_4031_offset.Length);

            // A break here closes and removes the partly written file on the device.
            if (_photoSync.ThreadBreak)
            {
                file.Close();
                // Deletion uses deviceTargetPath, the unfiltered form, matching the existence
                // check made before the file was opened.
                if (_ipod.FileSystem.FileExists(deviceTargetPath)) _ipod.FileSystem.DeleteFile(deviceTargetPath);
                return false;
            }

            // These six values are written in the order declared: four go through ReverseByte and
            // two are 4-byte zero blocks.
            int unknown1 = 28800;
            var unknown2 = new byte[4];
            int unknown3 = 32;
            var unknown4 = new byte[4];
            int unknown5 = 3;
            int unknown6 = 12;

            //Lenght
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
            int mhiLen = (imgByte.Length + _Createithmb_4031_Image.Length + _Createithmb_120_Image.Length + 88);
            // mhiLen is the total of the source and both thumbnails plus 88, so x1 is just that
            // data total. For example, 2,000,000 + 6,000 + 4,000 gives x1 = 2,010,000 and mhiLen =
            // 2,010,088.
            int x1 = mhiLen - 88;
            var img_size = ReverseByte(x1, 4);
            file.Write(img_size, 0, img_size.Length);
            var airlock_id = _airlockImgId;
            // This freshly allocated 8-byte array adds eight zero bytes. The stored _airlockImgId
            // goes out two writes later, as image_type.
            byte[] _airlock_id = new byte[8];
            file.Write(_airlock_id, 0, _airlock_id.Length);
            var cccc = new byte[4];
            file.Write(cccc, 0, cccc.Length);
            var image_type = ReverseByte(airlock_id, 4);
            file.Write(image_type, 0, image_type.Length);
            // The data total plus 88 is written right after the id.
            var img_size1 = ReverseByte(mhiLen, 4);
            file.Write(img_size1, 0, img_size1.Length);
            int count1 = 2;
            // The constant 2 and the bytes of "imth" under Encoding.Default end the file.
            var ff = ReverseByte(count1, 4);
            file.Write(ff, 0, ff.Length);
            var imth = Encoding.Default.GetBytes("imth");
            file.Write(imth, 0, imth.Length);

            file.Close();

            #endregion

            // This last check runs after Close, so a cancellation at this point returns false but
            // leaves the completed file on the device.
            if (_photoSync.ThreadBreak) return false;

            return true;
        }
    }
}
