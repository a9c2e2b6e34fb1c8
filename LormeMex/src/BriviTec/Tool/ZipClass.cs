using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace BriviTec.Tool
{
    /// <summary>
    /// Zip helpers for app packages (.ipa files are zip archives).
    /// </summary>
    public static class ZipClass
    {
        /// <summary>
        /// Extracts the entry named entryName (e.g. "iTunesMetadata.plist" at the package root)
        /// into destDir, which is created when missing, and returns the extracted file's path.
        /// Returns "" when the archive has no such file. A non-empty password opens encrypted
        /// entries.
        /// </summary>
        public static string UnZipExtractMetadata(string archive, string entryName, string destDir, string password)
        {
            using (ZipFile zip = new ZipFile(archive))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                ZipEntry entry = zip.GetEntry(entryName);
                if (entry == null || !entry.IsFile)
                {
                    return "";
                }
                Directory.CreateDirectory(destDir);
                string target = Path.Combine(destDir, Path.GetFileName(entryName));
                using (Stream input = zip.GetInputStream(entry))
                using (FileStream output = File.Create(target))
                {
                    input.CopyTo(output);
                }
                return target;
            }
        }
    }
}
