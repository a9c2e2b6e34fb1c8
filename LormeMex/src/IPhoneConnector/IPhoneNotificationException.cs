/*
 * Exception with a fixed message reporting that listening for device connections failed; carries
 * nothing else.
 */
using System;

namespace IPhoneConnector
{
    public class IPhoneNotificationException : Exception
    {
        public IPhoneNotificationException()
            : base("Couldn't listen for iPhone connections. Please check that the Apple Mobile Device service is installed and running.")
        {
        }
    }
}
