namespace BriviTec.Enum
{
    /// <summary>
    /// How a licence is verified.
    /// </summary>
    public enum VerifyEnum
    {
        LocalVerify,
        OnLineVerify
    }
}
