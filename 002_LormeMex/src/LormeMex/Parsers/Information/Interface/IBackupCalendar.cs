using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的日历数据库读取日程；iosVersion 决定表结构
    /// </summary>
    public interface IBackupCalendar
    {
        string iosVersion { get; set; }

        List<CalendarEvent> QueryCalendar();

        string databasePath { get; set; }
    }
}
