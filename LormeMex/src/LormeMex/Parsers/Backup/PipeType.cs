namespace LormeMex.Parsers.Backup
{
    /// <summary>
    /// 通过设备备份服务所做的操作
    /// </summary>
    public enum PipeType
    {
        BackUp
    }
}
