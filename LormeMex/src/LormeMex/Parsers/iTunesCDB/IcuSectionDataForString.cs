/*
 * Registers icu_section_data_for_string as a one-argument SQLite scalar function whose Invoke
 * ignores its argument and returns null on every call.
 */
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.iTunesCDB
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
