/*
 * Carries an EPUB book's name, its local file path and the folder it is extracted into, as plain
 * settable strings.
 */
namespace LormeMex.Transfer.Entity
{
    public class EpubBookInfo
    {
        public string BooksName
        {
            get;
            set;
        }
        public string EpubLocalPath
        {
            get;
            set;
        }
        public string ExtractFolderPath
        {
            get;
            set;
        }
    }
}
