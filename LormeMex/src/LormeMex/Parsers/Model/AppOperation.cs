namespace LormeMex.Parsers.Model
{
    /// <summary>
    /// 应用同步记录的操作（名称写入同步记录）
    /// </summary>
    public enum AppOperation
    {
        Install
    }
}
