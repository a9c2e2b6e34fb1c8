namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 一步操作的结果类型（RsultInfoEntity.ResultType）
    /// </summary>
    public enum ResultTypeEnum
    {
    }
}
