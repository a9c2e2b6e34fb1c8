/*
 * Declares a collation named ML3SearchCollation for SQL that refers to it; its Invoke returns null
 * for any arguments.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    [SqliteFunction(Name = "ML3SearchCollation", FuncType = FunctionType.Collation)]    
    public class ML3SearchCollation:SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
