using System;
using IPhoneConnector;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Replies go out through CoreFoundation objects: an int (such as a transfer's TransCount) must come back
    /// as the same integer, and other numbers as the same value.
    /// </summary>
    public class ReplyNumberTests
    {
        [Fact]
        public void NumbersKeepTheirValue()
        {
            // Sent value, then what comes back: CoreFoundation has no unsigned numbers, so these widen.
            foreach (object[] pair in new[] { new object[] { 12, 12 }, new object[] { (ushort)40000, 40000 },
                new object[] { 40000UL, 40000L }, new object[] { 1.5f, 1.5f } })
            {
                IntPtr number = IPhoneConnectionListener.CFTypeFromManagedType(pair[0]);
                try
                {
                    Assert.Equal(pair[1], IPhoneConnectionListener.ManagedTypeFromCFType(ref number));
                }
                finally
                {
                    AppleMobileDeviceAPI.CFRelease(number);
                }
            }
        }
    }
}
