// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. The structs, enums and the notification delegate of the Apple API.
using System;
using System.Runtime.InteropServices;

namespace IPhoneConnector
{
    /// <summary>CoreFoundation CFRange (location, length).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CFRange
    {
        public long location;
        public long length;

        public CFRange(long location, int length)
        {
            this.location = location;
            this.length = length;
        }
    }

    /// <summary>The notification record filled by AMDeviceNotificationSubscribe.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDeviceNotification
    {
        public uint unknown0;
        public uint unknown1;
        public uint unknown2;
        public IntPtr callback;
        public uint cookie;
    }

    /// <summary>What the notification callback receives: the device and what happened to it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDeviceNotificationCallbackInfo
    {
        public nint dev_ptr;
        public NotificationMessage msg;
    }

    public enum NotificationMessage
    {
        Connected = 1,
        Disconnected = 2,
        Unknown = 3
    }

    public delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo info);

    /// <summary>MobileDevice / lockdown error codes (kAMD...Error).</summary>
    public enum DeviceError
    {
        Success = 0,
        UndefinedError = unchecked((int)0xE8000001),
        InvalidArgument = unchecked((int)0xE8000007),
        NotFound = unchecked((int)0xE8000008),
        NotConnected = unchecked((int)0xE800000B),
        TimeOut = unchecked((int)0xE800000C),
        MissingValue = unchecked((int)0xE8000015),
        SetProhibited = unchecked((int)0xE8000017),
        PasswordProtected = unchecked((int)0xE800001A),
        InvalidHostID = unchecked((int)0xE800001C),
        SessionActive = unchecked((int)0xE800001D),
        SessionInactive = unchecked((int)0xE800001E),
        ServiceInvalid = unchecked((int)0xE8000022),
        MissingPairRecord = unchecked((int)0xE8000025),
        DeviceDisconnected = unchecked((int)0xE8000084)
    }

    public static partial class AppleMobileDeviceAPI
    {
        public enum CFNumberType
        {
            kCFNumberSInt8Type = 1,
            kCFNumberSInt16Type = 2,
            kCFNumberSInt32Type = 3,
            kCFNumberSInt64Type = 4,
            kCFNumberFloat32Type = 5,
            kCFNumberFloat64Type = 6,
            kCFNumberCharType = 7,
            kCFNumberShortType = 8,
            kCFNumberIntType = 9,
            kCFNumberLongType = 10,
            kCFNumberLongLongType = 11,
            kCFNumberFloatType = 12,
            kCFNumberDoubleType = 13,
            kCFNumberCFIndexType = 14,
            kCFNumberNSIntegerType = 15,
            kCFNumberCGFloatType = 16
        }

        public enum CFPropertyListFormat
        {
            kCFPropertyListOpenStepFormat = 1,
            kCFPropertyListXMLFormat_v1_0 = 100,
            kCFPropertyListBinaryFormat_v1_0 = 200
        }

        public enum CFPropertyListMutabilityOptions
        {
            kCFPropertyListImmutable = 0,
            kCFPropertyListMutableContainers = 1,
            kCFPropertyListMutableContainersAndLeaves = 2
        }
    }
}
