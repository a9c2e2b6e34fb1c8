using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
{
    /// <summary>
    /// The name must match the sort collation that the library database schema uses.
    /// </summary>
    [SqliteFunction(Name = "ML3SortCollation", FuncType = FunctionType.Collation)]
    public class ML3SortCollation : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
