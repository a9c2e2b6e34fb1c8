namespace BriviTec.RegisterInfo
{
    /// <summary>
    /// Usage counts recorded for one device serial number.
    /// </summary>
    public class DeviceRegEntity
    {
        public string SerialNumber { get; set; }
        public int ImportNum { get; set; }
        public int ExportNum { get; set; }
        public int DeleteNum { get; set; }
        public int ImportAppNum { get; set; }
        public int ExportAppNum { get; set; }
    }
}
