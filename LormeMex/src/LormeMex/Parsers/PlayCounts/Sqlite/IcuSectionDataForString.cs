/*
 * Exposes a one-argument SQL scalar function, icu_section_data_for_string, whose Invoke returns
 * null for every argument.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.PlayCounts.Sqlite
{
    [SqliteFunction(Name = "icu_section_data_for_string", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IcuSectionDataForString : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
