/*
 * Holds one result: its type, a reason text, a progress event name and arguments for formatting a
 * message.
 */
using LormeMex.CommonEnum;

namespace LormeMex.Transfer.Entity
{
    public class RsultInfoEntity
    {
        public object[] FormatArgument { get; set; }
        public string ProgressEventName { get; set; }
        public string ReasonText { get; set; }
        public ResultTypeEnum ResultType { get; set; }
    }
}
