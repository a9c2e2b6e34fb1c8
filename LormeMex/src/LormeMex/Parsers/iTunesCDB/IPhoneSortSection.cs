/*
 * Registers iPhoneSortSection as a one-argument SQLite scalar function that ignores its argument
 * and always returns the integer 12.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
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
