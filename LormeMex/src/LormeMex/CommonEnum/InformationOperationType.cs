namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 同步服务中对记录的操作
    /// </summary>
    public enum InformationOperationType
    {
        Insert,
        Delete,
        Modify
    }
}
