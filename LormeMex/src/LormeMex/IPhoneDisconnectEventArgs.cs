/*
 * Event data holding one IPhone instance in a public field.
 */
using System;
using IPhoneConnector;

namespace LormeMex
{
    public class IPhoneDisconnectEventArgs : EventArgs
    {
        public IPhone Device;
    }
}
