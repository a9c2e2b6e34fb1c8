/*
 * Maps device kinds to picture files in a DeviceImg folder under the application base directory,
 * as a closed set of static instances that each wrap one path. The explicit conversion from string
 * compares a full path against the known paths in a fixed order and returns the matching instance,
 * or null when nothing matches. Conversion to string and ToString both return the wrapped path.
 * Static fields initialise in textual order, so every path field is set before any instance is
 * built from it.
 */
using System;
using System.IO;
using System.Management;
using iTunesLib;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.CPod
{
    public class DevicePicture
    {
        /// <summary>
        /// BasePath is this AppDomain base directory with surrounding whitespace trimmed, and every
        /// picture path below is combined under it.
        /// </summary>
        private static DirectoryInfo mDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

        private static String BasePath = mDir.FullName.Trim();

        private static String iphonetouchblack = Path.Combine(BasePath,"DeviceImg\\IPhone_Touch_Black.jpg");

        private static String iphonetouchwhite = Path.Combine(BasePath, "DeviceImg\\IPhone_Touch_White.jpg");

        private static String ipodclassic = Path.Combine(BasePath, "DeviceImg\\IPod_Classic.jpg");

        private static String ipodgen = Path.Combine(BasePath, "DeviceImg\\IPod_Classic.jpg");

        private static String ipodnano = Path.Combine(BasePath, "DeviceImg\\IPod_Nano.jpg");

        private static String ipodshuffle = Path.Combine(BasePath, "DeviceImg\\IPod_Shuffle.jpg");

        private static String ipodtouchblack = Path.Combine(BasePath, "DeviceImg\\IPod_Touch_Black.jpg");

        private static String ipodtouchwhite = Path.Combine(BasePath, "DeviceImg\\IPod_Touch_White.jpg");

        private static String unknownPath = Path.Combine(BasePath, "DeviceImg\\unknown.jpg");

        /// <summary>
        /// The constructor is private, so the only instances are the static readonly fields below.
        /// </summary>
        private DevicePicture(string value)
        {
            p_Value = value;
        }

        public static explicit operator DevicePicture(string value)
        {
            // String equality is ordinal and case-sensitive, so a path only converts if it matches
            // the combined path exactly, including case and separators.
            if (value == unknownPath)
                return DevicePicture.Unknown;

            if (value == iphonetouchwhite)
                return DevicePicture.IPhone_Touch_White;

            if (value == iphonetouchblack)
                return DevicePicture.IPhone_Touch_Black;

            if (value == ipodtouchwhite)
                return DevicePicture.IPod_Touch_White;

            if (value == ipodtouchblack)
                return DevicePicture.IPod_Touch_Black;

            if (value == ipodclassic)
                return DevicePicture.IPod_Classic;

            if (value == ipodnano)
                return DevicePicture.IPod_Nano;

            if (value == ipodshuffle)
                return DevicePicture.IPod_Shuffle;

            // ipodgen uses the same file name as ipodclassic, so that string is already matched
            // above and converts to IPod_Classic.
            if (value == ipodgen)
                return DevicePicture.IPod_Gen;
            return null;
        }

        public static explicit operator String(DevicePicture value)
        {
            // A null DevicePicture throws NullReferenceException here because the field is read
            // directly.
            return value.p_Value;
        }

        public static readonly DevicePicture IPhone_Touch_Black = new DevicePicture(iphonetouchblack);

        public static readonly DevicePicture IPhone_Touch_White = new DevicePicture(iphonetouchwhite);

        public static readonly DevicePicture IPod_Classic = new DevicePicture(ipodclassic);

        public static readonly DevicePicture IPod_Gen = new DevicePicture(ipodgen);

        public static readonly DevicePicture IPod_Nano = new DevicePicture(ipodnano);

        public static readonly DevicePicture IPod_Shuffle = new DevicePicture(ipodshuffle);

        public static readonly DevicePicture IPod_Touch_Black = new DevicePicture(ipodtouchblack);

        public static readonly DevicePicture IPod_Touch_White = new DevicePicture(ipodtouchwhite);

        public static readonly DevicePicture Unknown = new DevicePicture(unknownPath);

        private string p_Value;

        public override string ToString()
        {
            return this.p_Value;
        }
    }

}
