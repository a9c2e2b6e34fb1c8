#!/bin/sh
# Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
# iPhones behind it: makes a blank device folder for the stand-in to serve.
# Usage: new-device.sh <devices-folder> [udid] [name]
#   <devices-folder>/<udid>/lockdown.plist  lockdown values (top level + "Domains")
#   <devices-folder>/<udid>/Media/          the media partition served over com.apple.afc, with an empty
#                                           photo library (PhotoData/Photos.sqlite, schema Photos.sql)
set -e
[ -n "$1" ] || { echo "usage: $0 <devices-folder> [udid] [name]" >&2; exit 2; }
hex() { od -An -N"$1" -tx1 /dev/urandom | tr -d ' \n'; }
# pick N ALPHABET: N random characters of ALPHABET
pick() { od -An -N"$1" -tu1 /dev/urandom | awk -v a="$2" '{ for (i = 1; i <= NF; i++) printf "%s", substr(a, $i % length(a) + 1, 1) }'; }
udid=${2:-$(hex 20)}
name=$(printf '%s' "${3:-iPhone}" | sed 's/&/\&amp;/g; s/</\&lt;/g; s/>/\&gt;/g')
serial=$(pick 12 ABCDEFGHJKLMNPQRSTUVWXYZ0123456789)
chip=$(pick 1 123456789)$(pick 14 0123456789)
mac=$(hex 6 | sed 's/../&:/g; s/:$//')
bt=$(hex 6 | sed 's/../&:/g; s/:$//')
dir="$1/$udid"
mkdir -p "$dir/Media/PhotoData"
sqlite3 "$dir/Media/PhotoData/Photos.sqlite" <"$(dirname "$0")/Photos.sql"
cat >"$dir/lockdown.plist" <<EOF
<?xml version="1.0" encoding="UTF-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
<dict>
	<key>DeviceName</key><string>$name</string>
	<key>DeviceClass</key><string>iPhone</string>
	<key>ProductType</key><string>iPhone10,4</string>
	<key>ProductVersion</key><string>14.8</string>
	<key>BuildVersion</key><string>18H17</string>
	<key>HardwareModel</key><string>D201AP</string>
	<key>ModelNumber</key><string>MQ6K2</string>
	<key>RegionInfo</key><string>LL/A</string>
	<key>SerialNumber</key><string>$serial</string>
	<key>UniqueDeviceID</key><string>$udid</string>
	<key>UniqueChipID</key><integer>$chip</integer>
	<key>CPUArchitecture</key><string>arm64</string>
	<key>ActivationState</key><string>Activated</string>
	<key>DeviceColor</key><string>1</string>
	<key>DeviceEnclosureColor</key><string>1</string>
	<key>PhoneNumber</key><string>+1 (555) 010-0000</string>
	<key>InternationalMobileEquipmentIdentity</key><string>35$(pick 13 0123456789)</string>
	<key>BasebandVersion</key><string>5.00.00</string>
	<key>WiFiAddress</key><string>$mac</string>
	<key>BluetoothAddress</key><string>$bt</string>
	<key>TimeZone</key><string>UTC</string>
	<key>TimeZoneOffsetFromUTC</key><real>0.0</real>
	<key>PasswordProtected</key><false/>
	<key>ConnectionType</key><string>USB</string>
	<key>Domains</key>
	<dict>
		<key>com.apple.disk_usage</key>
		<dict>
			<key>TotalDiskCapacity</key><integer>64000000000</integer>
			<key>TotalSystemCapacity</key><integer>6000000000</integer>
			<key>TotalSystemAvailable</key><integer>1000000000</integer>
			<key>TotalDataCapacity</key><integer>58000000000</integer>
			<key>TotalDataAvailable</key><integer>40000000000</integer>
			<key>AmountDataAvailable</key><integer>40000000000</integer>
		</dict>
		<key>com.apple.mobile.battery</key>
		<dict>
			<key>BatteryCurrentCapacity</key><integer>80</integer>
			<key>BatteryIsCharging</key><false/>
		</dict>
		<key>com.apple.mobile.data_sync</key><dict/>
		<key>com.apple.mobile.backup</key>
		<dict>
			<key>WillEncrypt</key><false/>
		</dict>
		<key>com.apple.fmip</key>
		<dict>
			<key>IsAssociated</key><false/>
		</dict>
		<key>com.apple.mobile.iTunes</key>
		<dict>
			<key>MinITunesVersion</key><string>12.6</string>
			<key>SupportsAirTraffic</key><true/>
		</dict>
	</dict>
</dict>
</plist>
EOF
echo "$dir"
