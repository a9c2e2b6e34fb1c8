/*
 * Declares a collation named ML3SortCollation; its Invoke returns null for any arguments.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    [SqliteFunction(Name = "ML3SortCollation", FuncType = FunctionType.Collation)]
    public class ML3SortCollation: SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
