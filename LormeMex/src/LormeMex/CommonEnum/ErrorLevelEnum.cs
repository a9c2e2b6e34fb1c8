namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 提示的级别：Confrim 为需要用户确认的提示
    /// </summary>
    public enum ErrorLevelEnum
    {
        Confrim
    }
}
