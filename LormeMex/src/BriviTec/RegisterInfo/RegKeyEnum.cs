namespace BriviTec.RegisterInfo
{
    /// <summary>
    /// Registration keys. The names (ToString) are the key names in the registry, ini and plist.
    /// </summary>
    public enum RegKeyEnum
    {
        calriVio,
        AppName,
        VersionNumber,
        SerialNumber,
        RegDateTime,
        SoftData,
        ImportNum,
        ExportNum,
        DeleteNum,
        ImportAppNum,
        ExportAppNum
    }
}
