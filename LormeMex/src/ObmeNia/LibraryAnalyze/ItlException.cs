using System;

namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// An iTunes library file that does not follow the format: bad header, wrong length, a block
    /// that cannot be read.
    /// </summary>
    public class ItlException : Exception
    {
        public ItlException(string message)
            : base(message)
        {
        }
    }
}
