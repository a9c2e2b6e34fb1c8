/*
 * Describes a connected device as an abstract record. Subclasses supply identity, storage, battery
 * and version data through the abstract members. The virtual capability flags here are computed
 * only from three of those values: Family, IsIosDevice and Version. Callers read flags such as
 * IsSupportVideo or NeedHashABChkSum to decide which media kinds and which checksum handling
 * apply. The movie, music-video and TV-show flags all return IsSupportVideo, so overriding that
 * one property in a subclass changes all four.
 */
using System;
using System.Collections.Generic;
using LormeMex.Parsers.Artwork;

namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// The capability getters below read Family, IsIosDevice and Version, so their answers are only
    /// as accurate as the values a subclass returns for those three.
    /// </summary>
    public abstract class IDeviceInfo
    {
        public string InternationalMobileEquipmentIdentity;

        internal bool _isairsync;

        /// <summary>
        /// Backs TimeZoneOffsetFromUTC; being private with no setter here, only this class or an
        /// override of the property decides what callers see.
        /// </summary>
        private long _timeZoneOffsetFromUTC;

        protected IDeviceInfo()
        {
        }

        public string RegionInfo { get; set; }

        public string ModelNumber { get; set; }

        public string BluetoothAddress { get; set; }

        public string WiFiAddress { get; set; }

        public string BasebandVersion { get; set; }

        /// <summary>
        /// True for the four shuffle generations only; every other family returns false unless a
        /// subclass overrides.
        /// </summary>
        public virtual bool IsShuffle
        {
            get
            {
                return Family == IPodFamily.iPod_Shuffle_Gen1 ||
                       Family == IPodFamily.iPod_Shuffle_Gen2 ||
                       Family == IPodFamily.iPod_Shuffle_Gen3 ||
                       Family == IPodFamily.iPod_Shuffle_Gen4;
            }
        }

        public virtual bool IsSupportAudioBook
        {
            get { return true; }
        }

        public virtual bool IsSupportIBook
        {
            get { return IsIosDevice; }
        }

        public virtual bool IsSupportiTunesU
        {
            // iTunes U needs an iOS device or a sixth- or seventh-generation nano; older nanos and
            // classics return false even where they play video.
            get { return IsIosDevice || Family == IPodFamily.iPod_Nano_Gen6 || Family == IPodFamily.iPod_Nano_Gen7; }
        }

        public virtual bool IsSupportMovie
        {
            get { return IsSupportVideo; }
        }

        public virtual bool IsSupportMusic
        {
            get { return true; }
        }

        public abstract bool ActivationState { get; set; }

        public virtual bool IsSupportMV
        {
            get { return IsSupportVideo; }
        }

        public virtual bool IsSupportRingtone
        {
            get
            {
                // Both conditions must hold: the device is iOS and its family is one of the listed
                // iPad, iPhone or iPod touch models; iOS families outside the list, such as
                // iPhone_1 or iPod_Touch_3G, never get ringtones.
                if (IsIosDevice && (Family == IPodFamily.iPad_1 || Family == IPodFamily.iPad_2 ||
                                    Family == IPodFamily.The_New_iPad || Family == IPodFamily.iPad_4 ||
                                    Family == IPodFamily.iPad_Air || Family == IPodFamily.iPad_Air2 ||
                                    Family == IPodFamily.iPad_mini || Family == IPodFamily.iPad_mini_2 ||
                                    Family == IPodFamily.iPad_mini_3 || Family == IPodFamily.iPhone_3GS ||
                                    Family == IPodFamily.iPhone_4 || Family == IPodFamily.iPhone_4S ||
                                    Family == IPodFamily.iPhone_5 || Family == IPodFamily.iPhone_5C ||
                                    Family == IPodFamily.iPhone_5S || Family == IPodFamily.iPod_Touch_4 ||
                                    Family == IPodFamily.iPod_Touch_5 || Family == IPodFamily.iPhone_6 ||
                                    Family == IPodFamily.iPhone_6_Plus))
                {
                    // System.Version compares part by part as numbers: "10.0" beats "4.0" although
                    // an ordinal string comparison would not, exactly "4.0" gives false, and
                    // "4.0.1" gives true because a missing third part ranks lower. Version has to
                    // parse here; null or text like "4.x" makes the constructor throw.
                    return new Version(Version) > new Version("4.0");
                }
                return false;
            }
        }

        public virtual bool IsSupportTVShow
        {
            get { return IsSupportVideo; }
        }

        public virtual bool IsSupportVideo
        {
            get
            {
                // Nano Gen6 is absent, so it reports no video while Gen3, Gen4, Gen5 and Gen7 do.
                return Family == IPodFamily.iPod_Nano_Gen3 ||
                       Family == IPodFamily.iPod_Nano_Gen4 ||
                       Family == IPodFamily.iPod_Nano_Gen5 ||
                       Family == IPodFamily.iPod_Nano_Gen7 ||
                       Family == IPodFamily.iPod_Gen5 ||
                       Family == IPodFamily.iPod_Classic ||
                       IsIosDevice;
            }
        }

        public bool NeedHashABChkSum
        {
            get
            {
                bool needhash = false;
                // Sixth- and seventh-generation nanos need the hash whatever their Version, which
                // is not read for them.
                if (Family == IPodFamily.iPod_Nano_Gen6 || Family == IPodFamily.iPod_Nano_Gen7)
                    return true;
                // The null check comes first, so a device with no reported version yields false
                // rather than an exception; as in IsSupportRingtone, exactly "4.0" does not
                // qualify.
                if (IsIosDevice && Version != null && new Version(Version) > new Version("4.0"))
                {
                    switch (Family)
                    {
                        // This list goes beyond the ringtone list with iPhone_1, iPhone_3G and
                        // iPod touch generations one to three; any family not named leaves
                        // needhash false.
                        case IPodFamily.iPhone_1:
                        case IPodFamily.iPhone_3G:
                        case IPodFamily.iPhone_3GS:
                        case IPodFamily.iPhone_4:
                        case IPodFamily.iPhone_4S:
                        case IPodFamily.iPhone_5:
                        case IPodFamily.iPhone_5C:
                        case IPodFamily.iPhone_5S:
                        case IPodFamily.iPhone_6:
                        case IPodFamily.iPhone_6_Plus:
                        case IPodFamily.iPod_Touch_1G:
                        case IPodFamily.iPod_Touch_2G:
                        case IPodFamily.iPod_Touch_3G:
                        case IPodFamily.iPod_Touch_4:
                        case IPodFamily.iPod_Touch_5:
                        case IPodFamily.iPad_1:
                        case IPodFamily.iPad_2:
                        case IPodFamily.The_New_iPad:
                        case IPodFamily.iPad_4:
                        case IPodFamily.iPad_Air:
                        case IPodFamily.iPad_Air2:
                        case IPodFamily.iPad_mini:
                        case IPodFamily.iPad_mini_2:
                        case IPodFamily.iPad_mini_3:
                            needhash = true;
                            break;
                    }
                }
                return needhash;
            }
        }

        public virtual long TimeZoneOffsetFromUTC
        {
            get { return _timeZoneOffsetFromUTC; }
        }

        public abstract string TimeZoneString { get; set; }

        public abstract bool BarreyCharging { get; set; }

        public abstract long CurrentCapacity { get; set; }

        public abstract string DeviceColor { get; set; }

        public abstract string DeviceName { get; set; }

        public abstract string BuildVersion { get; set; }

        public abstract DeviceTypeEnum DeviceType { get; set; }

        public abstract IPodFamily Family { get; }

        public abstract int FamilyId { get; }

        public abstract string FirewireId { get; }

        public abstract bool IsAirSync { get; }

        public abstract bool IsIosDevice { get; }

        public abstract bool IsSupportiPodcast { get; }

        public abstract bool IsSupportPlaylist { get; }

        public abstract bool IsWifiConnection { get; }

        public abstract long MobileApplicationUsage { get; set; }

        public abstract string PhoneNumber { get; set; }

        public abstract string ProType { get; set; }

        public abstract string RawDeviceDescriptor { get; }

        public abstract Exception ReadException { get; }

        public abstract string SerialNumber { get; }

        public abstract string SerialNumberForHashing { get; }

        public abstract List<SupportedArtworkFormat> SupportedArtworkFormats { get; }

        public abstract List<SupportedArtworkFormat> SupportedPhotoFormats { get; }

        public abstract long TotalDataAvailable { get; set; }

        public abstract long TotalDataCapacity { get; set; }

        public abstract long TotalDiskCapacity { get; set; }

        public abstract long TotalSystemAvailable { get; set; }

        public abstract long TotalSystemCapacity { get; set; }

        public abstract string TotalVolume { get; set; }

        public abstract long UniqueChipID { get; set; }

        public abstract string Version { get; set; }

        public abstract bool iTunesBackupPasswordProtected { get; set; }

        public abstract bool isFindIphone { get; set; }
    }
}
