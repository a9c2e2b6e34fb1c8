/*
 * A plain data record of strings and one integer id. The five-argument constructor fills the id,
 * name, status, serial number and path from its arguments. It sets the time and both destination
 * fields to empty strings.
 */
namespace LormeMex
{
    public class ImportFileModel
    {
        /// <summary>
        /// Sets nothing, so every string property stays null and the id is zero, unlike the
        /// five-argument constructor.
        /// </summary>
        public ImportFileModel()
        {
        }

        public ImportFileModel(int Id,string Name,string Status,string SerialNumber,string FilePath)
        {
            ImporterId = Id;
            ImporterFileName = Name;
            ImporterFileStatus = Status;
            DeviceSerialNumber = SerialNumber;
            ImporterFilePath = FilePath;
            // These three start as empty strings rather than null until a caller sets them.
            ImporterFileTime = "";
            DestinationName = "";
            DestinationPath = "";
        }

        public string DestinationName
        {
            get;
            set;
        }

        public string DestinationPath
        {
            get;
            set;
        }

        public string DeviceSerialNumber
        {
            get;
            set;
        }

        public string ImporterFileName
        {
            get;
            set;
        }

        public string ImporterFilePath
        {
            get;
            set;
        }

        public string ImporterFileStatus
        {
            get;
            set;
        }

        public string ImporterFileTime
        {
            get;
            set;
        }

        public int ImporterId
        {
            get;
            set;
        }
    }
}
