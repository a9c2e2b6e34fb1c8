namespace GarbeVex
{
    /// <summary>
    /// 备份中可克隆、合并的数据库（相册为 CameraRoll 目录）
    /// </summary>
    public enum BackupDataBaseEnum
    {
        Message,
        Contact,
        Note,
        CallHistory,
        Calendar,
        VoiceMail,
        Bookmark,
        KVS,
        Itunesstore2,
        Accounts3,
        CameraRoll
    }
}
