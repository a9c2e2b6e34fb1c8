namespace BriviTec.RegisterInfo
{
    /// <summary>
    /// Edition of the program. The names are stored as ini sections and registry keys.
    /// </summary>
    public enum AppNameEnum
    {
        AnyTrans,
        PodTrans,
        PhoneTrans,
        PodTrans_Pro,
        PhoneTrans_Pro
    }
}
