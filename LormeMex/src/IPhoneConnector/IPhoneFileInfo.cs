/*
 * Plain settable record for one device file or app entry: identifiers, numeric times and sizes, a
 * size string, icon bytes, name, path and FileType.
 */
using System;

namespace IPhoneConnector
{
    public class IPhoneFileInfo
    {
        public string AppKey { get; set; }
        public string AppleID { get; set; }
        public long BirthTime { get; set; }
        public string bundleVersion { get; set; }
        public string FileSize { get; set; }
        public byte[] Icon { get; set; }
        public long LastEdited { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public FileType Type { get; set; }
    }
}
