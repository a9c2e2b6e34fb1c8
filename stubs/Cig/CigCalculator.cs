// Stand-in for Cig, the sync signature library. A device takes a sync plan only with its signature ("cig"),
// made over the plan's bytes with the grappa data the device handed out for the sync session. The stand-in
// signs with HMAC-SHA1 keyed by the grappa data; the device stand-in checks it the same way.
using System;
using System.Security.Cryptography;

namespace Cig
{
    public static class CigCalculator
    {
        /// <summary>
        /// The signature of a sync plan. offset names where the signing code sits in the installed iTunes
        /// library of that version; the stand-in signs by itself and does not need it.
        /// </summary>
        public static byte[] Calculate(byte[] grappa, byte[] data, int offset)
        {
            if (grappa == null || grappa.Length == 0)
            {
                throw new ArgumentException("No grappa data for the sync session.", "grappa");
            }
            using (HMACSHA1 hmac = new HMACSHA1(grappa))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
