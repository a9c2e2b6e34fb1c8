/*
 * Plain property bags for device transfer work: service session values with raw native pointers,
 * an imported file-system object, per-file transfer details and an iBook import record; none of
 * them validates or copies what it is given.
 */
using System;

namespace LormeMex.Transfer.Entity
{
    public class AthServiceEntity
    {
        /// <summary>
        /// The IntPtr properties only store addresses; this class never allocates or releases what
        /// they point to.
        /// </summary>
        public IntPtr CFBoolean { get; set; }
        public string ComputerName { get; set; }
        public string iTunesLibID { get; set; }
        public string iTunesVer { get; set; }
        public IntPtr kCFTypeDictionaryKeyCallBacks { get; set; }
        public IntPtr kCFTypeDictionaryValueCallBacks { get; set; }
        public long ThreadValue { get; set; }
    }


    public class FileSystemEntity
    {
        public string ImportObjName { get; set; }

        public string ImportObjPath { get; set; }

        public long ImportObjSize { get; set; }

        /// <summary>
        /// Type and archiveType use enums from IPhoneConnector, so their valid values are those
        /// enums' members.
        /// </summary>
        public IPhoneConnector.FileType Type { get; set; }
    }

    public class FileTransInfo
    {
        public string AppKey { get; set; }
        public IPhoneConnector.ArchiveTypeEnum archiveType { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        /// <summary>
        /// 媒体类型
        /// </summary>
        public LormeMex.Parsers.iTunesDB.MediaType FileType { get; set; }
        public bool IsDirectory { get; set; }
        public string SourcePath { get; set; }
        public string TargetPath { get; set; }
    }

    public class iBookImportDescribe
    {
        public string iBookCategory { get; set; }
        public string iBookFileName { get; set; }
        public string iBookFilePath { get; set; }
        public string iBoolLocalPath { get; set; }
        public Int32 TrackId { get; set; }
    }
}
