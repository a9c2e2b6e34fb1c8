namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// Backup_VoiceMail 的基类型；没有经由它的调用
    /// </summary>
    public interface IBackupVoiceMail
    {
    }
}
