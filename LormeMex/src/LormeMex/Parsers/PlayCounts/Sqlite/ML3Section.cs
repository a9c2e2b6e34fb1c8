/*
 * Exposes a one-argument SQL scalar function, ML3Section, that maps text to a section number taken
 * from its first character.
 */
using System;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    //CREATE FUNCTION ML3Section(text) returns int
    [SqliteFunction(Name = "ML3Section", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class ML3Section : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // NULL or empty text gives section 0.
            if (args[0] is System.DBNull)
            {
                return 0;
            }
            string arg0 = (string)args[0];
            if (arg0.Length == 0)
            {
                return 0;
            }
            // The first character is uppercased and, if it is at or above 'A', reduced by '@'
            // (64). For example, "beatles" gives 'B', 66 - 64 = 2, while "7up" stays 55, the code
            // of '7'.
            int c = arg0.ToUpperInvariant()[0];
            if (c >= 'A')
                c -= '@';
            return c;
        }
    }
}
