namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// InformationFactory 的返回类型；没有经由它的调用
    /// </summary>
    public interface IBackupContact
    {
    }
}
