/*
 * Exposes a one-argument SQL scalar function, iPhoneSortSection, that returns 12 for every
 * argument.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    [SqliteFunction(Name = "iPhoneSortSection", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortSection : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return 12;
        }
    }
}
