namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// 同步的数据类别；名称即 lockdown 域 com.apple.mobile.data_sync 中的键
    /// </summary>
    public enum ServiceType
    {
        Contacts,
        Calendars,
        Bookmarks,
        Notes
    }
}
