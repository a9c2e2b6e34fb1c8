/*
 * Exposes a one-argument SQL scalar function, iPhoneSortKey, that returns the same fixed two-byte
 * blob for every argument and ignores its value.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    //CREATE FUNCTION iPhoneSortKey(text) returns blob
    [SqliteFunction(Name = "iPhoneSortKey", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortKey : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return new byte[] {0x31,0x2d};
        }
    }
}
