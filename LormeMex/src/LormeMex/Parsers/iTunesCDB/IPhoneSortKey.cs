/*
 * Registers iPhoneSortKey as a one-argument SQLite scalar function that ignores its argument and
 * always returns the same two-byte array.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
{
    [SqliteFunction(Name = "iPhoneSortKey", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortKey : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return new byte[] { 0x31, 0x2d };
        }
    }
}
