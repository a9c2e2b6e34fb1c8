namespace LormeMex.Transfer.Util
{
    /// <summary>
    /// Windows 特殊文件夹编号 (CSIDL)
    /// </summary>
    public enum CSIDL_Folder
    {
        CSIDL_COMMON_PROGRAMS = 0x17
    }
}
