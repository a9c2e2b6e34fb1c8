namespace LormeMex.Parsers.Information.Factory
{
    /// <summary>
    /// 读取器的来源；名称即读取器所在的命名空间 LormeMex.Parsers.Information.&lt;名称&gt;
    /// </summary>
    public enum FactoryType
    {
        Backup,
        Service
    }
}
