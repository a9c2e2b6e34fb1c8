/*
 * Registers ML3Section as a one-argument SQLite scalar function that turns a string into a section
 * number taken from its first character.
 */
using Mono.Data.Sqlite;
using System;

namespace LormeMex.Parsers.iTunesCDB
{
    [SqliteFunction(Name = "ML3Section", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class ML3Section : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull)
            {
                return 0;
            }
            // A non-null argument that is not a string makes this cast throw InvalidCastException.
            string str = (string) args[0];
            if (str.Length == 0)
            {
                return 0;
            }
            // For example, "beta" gives 'B' = 0x42, so the result is 2, and A to Z map to 1 to 26;
            // characters below 0x41, such as digits, keep their own code.
            int num = str.ToUpperInvariant()[0];
            if (num >= 0x41)
            {
                num -= 0x40;
            }
            return num;
        }
    }
}
