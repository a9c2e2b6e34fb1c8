namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 联系人条目的类别；名称原样在协议中传送（ToString 与按名称解析），不可更改
    /// </summary>
    public enum ContactInfoCategoryEnum
    {
        none,
        Contact_Date,
        Contact_EmailAddressNumber,
        Contact_IM,
        Contact_PhoneNumber,
        Contact_RelatedName,
        Contact_StreetAddress,
        Contact_URL
    }
}
