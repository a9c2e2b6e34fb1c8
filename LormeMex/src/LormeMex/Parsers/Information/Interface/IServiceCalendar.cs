using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 设备上的日程（同步服务）
    /// </summary>
    public interface IServiceCalendar
    {
        IPod devicePod { get; set; }

        /// <summary>
        /// true：日历已与 iCloud 同步
        /// </summary>
        bool CheckCalendarValid();

        List<CalendarEvent> QueryCalendar();

        object getCalendarObject();

        bool InsertCalendars(List<CalendarEvent> events);

        bool ModifyCalendars(List<CalendarEvent> events, string calendarKey);

        bool DeleteCalendars(List<CalendarEvent> events);
    }
}
