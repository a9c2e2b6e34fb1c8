/*
 * Writes the device's playlist database by handing a BinaryWriter on ITunesSDPath to Header, which
 * produces the whole content. Backup copies any existing file to the same path plus ".spbackup".
 * NewITunesSD writes the same path with its own layout and backup suffix.
 */
using System.IO;
using LormeMex.Parsers.iTunesSD.Shuffle3Gen;

namespace LormeMex.Parsers.iTunesSD
{
    internal class ITunesSD
    {
        private Header _header;
        private IPod _iPod;

        public ITunesSD(IPod iPod)
        {
            _iPod = iPod;
            _header = new Header(iPod);
        }

        public void Backup()
        {
            string path = _iPod.FileSystem.ITunesSDPath;
            if (_iPod.FileSystem.FileExists(path))
            {
                _iPod.FileSystem.CopyFile(path, path + ".spbackup");
            }
        }

        public void Generate()
        {
            var writer = new BinaryWriter(new IPhoneConnector.IPhoneFile((IPhoneConnector.IPhone)_iPod.FileSystem.GetProvider(), _iPod.FileSystem.ITunesSDPath, IPhoneConnector.OpenMode.WriteNew));
            _header.Write(writer);
            writer.Flush();
            writer.Close();
        }
    }
}
