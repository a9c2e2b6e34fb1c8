using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 设备上的备忘录（同步服务）
    /// </summary>
    public interface IServiceNote
    {
        IPod devicePod { get; set; }

        /// <summary>
        /// true：备忘录已与 iCloud 同步
        /// </summary>
        bool CheckNoteValid();

        List<Note> QueryNotes();

        object getNoteObject();

        bool InsertNotes(List<Note> notes);

        bool ModifyNotes(List<Note> notes);

        bool DeleteNotes(List<Note> notes);
    }
}
