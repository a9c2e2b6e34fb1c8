using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Backup
{
    /// <summary>
    /// Has no members beyond an empty parameterless constructor.
    /// </summary>
    public class Backup_Message
    {
        public Backup_Message()
        {
        }
    }
}
