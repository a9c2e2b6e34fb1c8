namespace LormeMex.CommonEnum
{
    /// <summary>
    /// 联系人条目的类别；名称经 ToString() 传给 Agent 并按名称解析回来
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
