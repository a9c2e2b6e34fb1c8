using System;
using IPhoneConnector;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Replies go out through CoreFoundation objects: an int (such as a transfer's TransCount) must come back
    /// as the same integer.
    /// </summary>
    public class ReplyNumberTests
    {
        [Fact]
        public void AnIntKeepsItsValue()
        {
            IntPtr number = IPhoneConnectionListener.CFTypeFromManagedType(12);
            try
            {
                Assert.Equal(12, IPhoneConnectionListener.ManagedTypeFromCFType(ref number));
            }
            finally
            {
                AppleMobileDeviceAPI.CFRelease(number);
            }
        }
    }
}
