/*
 * Registers an SQLite collation named ML3SearchCollation whose Invoke override returns null on
 * every call.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
{
    [SqliteFunction(Name = "ML3SearchCollation", FuncType = FunctionType.Collation)]
    public class ML3SearchCollation : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
