/*
 * Finds the Apple device-support DLLs on Windows, loads them and puts their folders on this
 * process's PATH. It then subscribes to native device notifications and turns each attach or
 * detach into an IPhone object, an entry in the shared Connections list, and a Connected,
 * Disconnected or FailToConnect event. ListenForEvents must run before WaitForSingleConnection,
 * because it creates the Connections list that the notification callback and the waiter share. The
 * remaining methods convert between managed values and CoreFoundation property-list objects.
 * CFTypeFromManagedType and its array and dictionary helpers build native objects, and
 * ManagedTypeFromCFType and the Read helpers walk them back. The CreatePlist methods and
 * ManagedPropertyListFromXMLData serialize and parse XML plists through those two paths.
 */
using LormeMex;
using BriviTec.RegisterInfo;
using BriviTec.SysLog;
using BriviTec.Tool;
using IPhoneConnector.Exceptions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

#pragma warning disable 618

namespace IPhoneConnector
{
	public static class IPhoneConnectionListener
	{
		/// <summary>
		/// Access mode last passed to ListenForEvents; it starts as Standard.
		/// </summary>
		private static FileSystemAccess _access = FileSystemAccess.Standard;

		/// <summary>
		/// Keeps the callback handed to the native subscribe call in a static field, so the garbage
		/// collector does not reclaim the delegate while native code can still invoke it; a
		/// non-null value also makes IsListening true.
		/// </summary>
		private static DeviceNotificationCallback _deviceNotificationDelegate = null;

		/// <summary>
		/// When true, DeviceNotificationCallback opens each connected device a second time with
		/// RootIfAvailable access.
		/// </summary>
		public static bool IsSupportJailbreak = false;

		/// <summary>
		/// Passed to every IPhone constructor in DeviceNotificationCallback.
		/// </summary>
		public static bool IsSupportWifi = false;

		/// <summary>
		/// Load sets this from the Mobile Device Support InstallDir registry value. When that value
		/// is empty and iTunes.dll is present, it is set to the startup folder with a trailing
		/// backslash instead.
		/// </summary>
		public static string iTunesMobileDeviceFile;

		private static string AppleApplicationSupportDir = null;

		/// <summary>
		/// Maps a lower-cased DLL file name to the handle LoadLibrary returned for it, so Load
		/// never loads two files with the same name, even when it runs again.
		/// </summary>
		private static Dictionary<string, nint> m_dllLoaded = new Dictionary<string, nint>();

		public static List<string> m_list = null;

		/// <summary>
		/// Becomes true only when Load reaches the end of its try block.
		/// </summary>
		private static bool m_evnInited = false;

		public delegate void IPhoneConnected(object sender);

		public delegate void IPhoneDisconnected(object sender);

		public delegate void IPhoneFailToConnect(string message);

		public delegate void OpenServiceFaildHandler();

		public delegate void FailToConnectHandler(string udid, string errMsg);

		/// <summary>
		/// Raised with the new IPhone as sender and null event arguments.
		/// </summary>
		public static event EventHandler Connected;

		public static event EventHandler Disconnected;

		/// <summary>
		/// Receives the device serial number and a message id or text saying why the connection
		/// failed.
		/// </summary>
		public static event FailToConnectHandler FailToConnect;

		/// <summary>
		/// Raised by ListenForEvents when the device libraries cannot be loaded or the notification
		/// subscription fails.
		/// </summary>
		public static event OpenServiceFaildHandler OpenServiceFaildEvent;

		[DllImport("kernel32.dll")]
		public static extern nint LoadLibrary(string lpFileName);

		/// <summary>
		/// Runs once before any static member is used and caches the CoreFoundation type IDs that
		/// ManagedTypeFromCFType compares against; if one of these native calls throws, the whole
		/// class fails to initialize.
		/// </summary>
		static IPhoneConnectionListener()
		{
			kCFStringTypeID = AppleMobileDeviceAPI.CFStringGetTypeID();
			kCFNumberTypeID = AppleMobileDeviceAPI.CFNumberGetTypeID();
			kCFBooleanTypeID = AppleMobileDeviceAPI.CFBooleanGetTypeID();
			kCFDateTypeID = AppleMobileDeviceAPI.CFDateGetTypeID();
			kCFDataTypeID = AppleMobileDeviceAPI.CFDataGetTypeID();
			kCFArrayTypeID = AppleMobileDeviceAPI.CFArrayGetTypeID();
			kCFDictionaryTypeID = AppleMobileDeviceAPI.CFDictionaryGetTypeID();
		}

		/// <summary>
		/// Native code invokes this for each device notification. Only Connected and Disconnected
		/// messages are acted on; every other message is only logged.
		/// </summary>
		public static void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback)
		{
			LogMessager.WriteInfo("Device NotificationCall Type:" + callback.msg.ToString());
			if (callback.msg == NotificationMessage.Connected)
			{
				nint devicePtr = callback.dev_ptr;
				try
				{
					bool passcodeRequested = false;
					IPhone phone = null;
					IPhone jailbreakPhone;
					// Retries construction until it succeeds or fails in a way that ends the
					// attempt; only a passcode request keeps the loop going.
					while (true)
					{
						try
						{
							phone = new IPhone(devicePtr, FileSystemAccess.Standard, IsSupportWifi);
							passcodeRequested = false;
							break;
						}
						catch (IPhoneNeedInputPasscodeException ex)
						{
							string serialNumber = GetSerialNumber(devicePtr);
							LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
							phone = null;
							// On a locked device, the first failure raises FailToConnect once and
							// sets passcodeRequested. Later attempts sleep one second and retry
							// with no time limit. Example: throw, report, throw, sleep 1000 ms,
							// success, which clears the flag and breaks.
							if (passcodeRequested)
							{
								Thread.Sleep(1000);
								continue;
							}
							if (IPhoneConnectionListener.FailToConnect != null)
							{
								IPhoneConnectionListener.FailToConnect(serialNumber, ex.MessageId);
							}
							passcodeRequested = true;
						}
						catch (IPhoneNeedUpdateiTunesException ex)
						{
							// A request to update iTunes is reported with its message id and ends
							// the loop with phone null.
							string serialNumber = GetSerialNumber(devicePtr);
							LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
							phone = null;
							if (IPhoneConnectionListener.FailToConnect != null)
							{
								IPhoneConnectionListener.FailToConnect(serialNumber, ex.MessageId);
							}
							break;
						}
						catch (Exception ex)
						{
							// Any other construction failure is only logged; the general report
							// further down then fires unless a passcode prompt was already
							// reported.
							LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
							phone = null;
							break;
						}
					}
					jailbreakPhone = null;
					// The root-access connection is tried only when jailbreak support is on and
					// the standard connection succeeded. It is attached to phone only if it
					// reports connectJailbreakedStatus.
					if (IsSupportJailbreak && phone != null)
					{
						try
						{
							jailbreakPhone = new IPhone(devicePtr, FileSystemAccess.RootIfAvailable, IsSupportWifi);
						}
						catch (Exception ex)
						{
							LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
							jailbreakPhone = null;
						}
						if (jailbreakPhone != null && jailbreakPhone.connectJailbreakedStatus)
						{
							phone.JailbreakIPhone = jailbreakPhone;
						}
						else
						{
							phone.JailbreakIPhone = null;
						}
					}
					else
					{
						LogMessager.WriteInfo("Software Not Support Jailbreak");
					}
					if (phone != null)
					{
						// Only connected devices enter Connections, but Connected is raised for
						// any non-null phone, so a subscriber may receive a phone that is not in
						// the list.
						if (phone.IsConnected)
						{
							Connections.Add(phone);
						}
						if (IPhoneConnectionListener.Connected != null)
						{
							IPhoneConnectionListener.Connected(phone, null);
						}
					}
					else if (!passcodeRequested)
					{
						// Reached when no phone was created and no passcode message was sent.
						// After an update-iTunes failure, the caller therefore receives both that
						// message id and this one.
						string serialNumber = GetSerialNumber(devicePtr);
						IPhoneConnectionListener.FailToConnect?.Invoke(serialNumber, "text_id_305");
					}
				}
				catch (BaseIPhoneConnectorException ex)
				{
					// Exceptions that escape the whole attempt, including those thrown by the
					// jailbreak step or by Connected handlers, are reported by serial number with
					// the exception's message id or a fixed text.
					LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
					string serialNumber = GetSerialNumber(devicePtr);
					IPhoneConnectionListener.FailToConnect?.Invoke(serialNumber, ex.MessageId);
				}
				catch (Exception ex)
				{
					LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
					string serialNumber = GetSerialNumber(devicePtr);
					IPhoneConnectionListener.FailToConnect?.Invoke(serialNumber, "unknown exception");
				}
			}
			else if (callback.msg == NotificationMessage.Disconnected)
			{
				nint devPtr = callback.dev_ptr;
				// Devices are matched by the native handle from the notification; a detach for a
				// handle not in Connections is ignored.
				IPhone phone = Connections.Find(item => item.DeviceHandle == devPtr);
				if (phone != null)
				{
					// OnDisconnect runs before the phone is removed and before Disconnected is
					// raised.
					phone.OnDisconnect();
					Connections.Remove(phone);
					if (IPhoneConnectionListener.Disconnected != null)
					{
						IPhoneConnectionListener.Disconnected(phone, null);
					}
				}
			}
		}

		/// <summary>
		/// Reads a null-terminated ANSI string starting 9 bytes past the given handle, without
		/// making any CoreFoundation call; GetSerialNumber uses it for the device identifier.
		/// </summary>
		public static string CFStringRefToString(IntPtr stringRef)
		{
			return Marshal.PtrToStringAnsi(new IntPtr(stringRef.ToInt64() + 9));
		}

		/// <summary>
		/// Returns the identifier copied from the device handle; it serves as the udid in
		/// FailToConnect reports.
		/// </summary>
		public static string GetSerialNumber(nint device)
		{
			return CFStringRefToString(AppleMobileDeviceAPI.AMDeviceCopyDeviceIdentifier(device));
		}

		/// <summary>
		/// Returns the InstallDir value under the given HKEY_LOCAL_MACHINE subkey, or an empty
		/// string when the key or the value is missing.
		/// </summary>
		private static string GetRegisterPath(string regPath)
		{
			string result = string.Empty;
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(regPath))
			{
				if (registryKey != null && registryKey.GetValue("InstallDir") != null)
				{
					result = registryKey.GetValue("InstallDir").ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the folder that holds dllname. It checks the given path first, then the Apple
		/// Application Support and Mobile Device Support folders under Common Files, and returns an
		/// empty string when nothing matches.
		/// </summary>
		private static string GetDllRealPath(string path, string dllname, bool enableLog)
		{
			string text = string.Empty;
			if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
			{
				// Only the top level is searched, after trailing slashes and backslashes are
				// trimmed.
				string[] files = Directory.GetFiles(path.TrimEnd("/\\".ToCharArray()), dllname, SearchOption.TopDirectoryOnly);
				if (files.Length > 0)
				{
					text = Path.GetDirectoryName(files[0]);
				}
			}
			if (string.IsNullOrEmpty(text) || !Directory.Exists(text))
			{
				string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
				// Example: C:\Program Files\Common Files becomes C:\Program Files (x86)\Common
				// Files. When the special folder already is the x86 one, the text does not match
				// and both names stay equal.
				string text2 = folderPath.Replace("Program Files\\Common Files", "Program Files (x86)\\Common Files");
				string[] array = new string[2]
				{
					"Apple\\Apple Application Support",
					"Apple\\Mobile Device Support"
				};
				foreach (string text3 in array)
				{
					string[] array2 = null;
					string text4 = Path.Combine(text2, text3);
					if (Directory.Exists(text4))
					{
						array2 = Directory.GetFiles(text4, dllname, SearchOption.TopDirectoryOnly);
					}
					// When the x86 folder lacks the DLL, the same subfolder under the unmodified
					// Common Files path is tried.
					if (array2 == null || array2.Length == 0)
					{
						text4 = text4.Replace(text2, folderPath);
						if (Directory.Exists(text4))
						{
							array2 = Directory.GetFiles(text4, dllname, SearchOption.TopDirectoryOnly);
						}
					}
					if (array2 != null && array2.Length > 0)
					{
						// The first subfolder that holds the DLL wins, so Application Support is
						// preferred over Mobile Device Support.
						return Path.GetDirectoryName(array2[0]);
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Makes file from dir available beside the executable, unless a module with that exact
		/// path is already loaded in the process; every failure is swallowed.
		/// </summary>
		private static void LoadSQLiteAssembly(string dir, string file)
		{
			try
			{
				string text = string.Empty;
				try
				{
					string text2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
					// Returning here leaves a file already loaded from the base folder in place.
					foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
					{
						if (module.FileName == text2)
						{
							return;
						}
					}
					text = Path.Combine(dir, file);
					if (File.Exists(text))
					{
						// Overwrites any existing copy in the base folder.
						File.Copy(text, text2, true);
					}
				}
				catch (Exception)
				{
					// On failure, the copy in the system folder is refreshed only if one already
					// exists there and the source path was resolved; the copy in the base folder
					// is then deleted.
					string text3 = Path.Combine(Environment.SystemDirectory, file);
					if (File.Exists(text3) && File.Exists(text))
					{
						File.Copy(text, text3, true);
					}
					string text4 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
					if (File.Exists(text4))
					{
						File.Delete(text4);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the full path of iTunes.dll in the iTunes program folder, or an empty string
		/// when the folder is unknown or the file is absent.
		/// </summary>
		public static string GetiTunesPath()
		{
			string text = CommonTools.iTunesFolderPath(CommonTools.FolderType.ProgramFolder);
			if (!string.IsNullOrEmpty(text))
			{
				text = Path.Combine(text, "iTunes.dll");
			}
			if (File.Exists(text))
			{
				return text;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the file version of iTunes.dll from the iTunes program folder, or an empty
		/// string when the file is not found; Load treats a non-empty result as a sign that iTunes
		/// is installed.
		/// </summary>
		public static string GetiTunesVersion()
		{
            string text = CommonTools.iTunesFolderPath(CommonTools.FolderType.ProgramFolder);
            string text2 = "";
			if (!string.IsNullOrEmpty(text))
			{
				text = Path.Combine(text, "iTunes.dll");
			}
			if (File.Exists(text))
			{
				text2 = FileVersionInfo.GetVersionInfo(text).FileVersion;
			}
			return text2;
		}

		/// <summary>
		/// Locates the Apple support and mobile device DLL folders and preloads selected DLLs from
		/// them. It also copies SQLite3 and zlib1 next to the executable and prepends the folders
		/// to this process's PATH. A SystemException silently skips the remaining steps.
		/// </summary>
		public static void Load()
		{
			try
			{
				// Registry.GetValue yields null when the key is missing, hence the
				// null-conditional, and yields the current directory when only the value is
				// missing.
				AppleApplicationSupportDir = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir", Environment.CurrentDirectory)?.ToString();
				if (m_list == null)
				{
					m_list = new List<string>();
				}
				// Folder of CoreFoundation.dll, taken from the registry hint or from the Common
				// Files fallback.
				string registerPath = GetRegisterPath("SOFTWARE\\Apple Inc.\\Apple Application Support");
				registerPath = GetDllRealPath(registerPath, "CoreFoundation.dll", true);
				if (string.IsNullOrEmpty(registerPath))
				{
					m_evnInited = false;
				}
				bool flag = false;
                iTunesMobileDeviceFile = GetRegisterPath("Software\\Apple Inc.\\Apple Mobile Device Support");
				string text = iTunesMobileDeviceFile;
                // With no Mobile Device Support entry but an installed iTunes.dll, the startup
                // folder is searched instead, and flag later adds a fixed Common Files path to
                // PATH.
                if (iTunesMobileDeviceFile == string.Empty && GetiTunesVersion() != string.Empty)
                {
                    iTunesMobileDeviceFile = text = Application.StartupPath + "\\";
                    flag = true;
                }
				text = GetDllRealPath(text, "iTunesMobileDevice.dll", true);
				if (string.IsNullOrEmpty(text))
				{
					m_evnInited = false;
				}
				string systemDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
				// An empty text makes GetFiles throw ArgumentException, which is a
				// SystemException, so Load stops here. PATH is left unchanged and m_evnInited,
				// already set false above, stays false.
				string[] files = Directory.GetFiles(text, "*.dll");
				foreach (string text2 in files)
				{
					string text3 = Path.GetFileName(text2).ToLower();
					// A DLL is loaded only if a file with the same name also exists in the system
					// folder and that name has not been loaded yet.
					if (m_dllLoaded.ContainsKey(text3) || !File.Exists(Path.Combine(systemDirectory, text3)))
					{
						continue;
					}
					nint num = LoadLibrary(text2);
					m_dllLoaded.Add(text3, num);
				}
				// The support folder is scanned only when it differs from the mobile device
				// folder, compared case-insensitively.
				if (string.Compare(registerPath, text, true) != 0)
				{
					files = Directory.GetFiles(registerPath, "*.dll");
					foreach (string text4 in files)
					{
						string text5 = Path.GetFileName(text4).ToLower();
						if (m_dllLoaded.ContainsKey(text5) || !File.Exists(Path.Combine(systemDirectory, text5)))
						{
							continue;
						}
						nint num2 = LoadLibrary(text4);
						m_dllLoaded.Add(text5, num2);
					}
				}
				LoadSQLiteAssembly(registerPath, "SQLite3.dll");
				LoadSQLiteAssembly(registerPath, "zlib1.dll");
				string environmentVariable = Environment.GetEnvironmentVariable("Path");
				// The check looks for the folder followed by a semicolon, so an entry at the very
				// end of PATH without one is added again.
				if (!environmentVariable.Contains(registerPath + ";"))
				{
					environmentVariable = $"{registerPath};{environmentVariable}";
				}
				if (!environmentVariable.Contains(text + ";"))
				{
					environmentVariable = $"{text};{environmentVariable}";
				}
                if (flag)
                {
                    environmentVariable = $"{"C:\\Program Files (x86)\\Common Files\\Apple\\Mobile Device Support\\"};{environmentVariable}";
                }
				// Each prepend pushes the earlier ones back. The final order is the iTunes folder,
				// the fixed path when flag is set, the mobile device folder, the support folder,
				// then the original PATH. The change applies to this process only.
				environmentVariable = $"{CommonTools.iTunesFolderPath(CommonTools.FolderType.ProgramFolder)};{environmentVariable}";
				Environment.SetEnvironmentVariable("Path", environmentVariable);
				m_evnInited = true;
			}
			catch (SystemException)
			{
			}
		}

		/// <summary>
		/// Optionally loads the self-provided device libraries, then subscribes once to native
		/// device notifications; any failure raises OpenServiceFaildEvent instead of throwing.
		/// </summary>
		public static void ListenForEvents(FileSystemAccess access)
		{
			LogMessager.WriteInfo("Listen For Ios Events");
			_access = access;
			SoftwareInfo instence = SoftwareInfo.getInstence();
			// With SelfDll set, both libraries must load; if either file is missing, both flags
			// stay false.
			if (instence.SelfDll)
			{
				string calrivioDevicePath = SoftwareInfo.CalrivioDevicePath;
				bool flag = false;
				bool flag2 = false;
				try
				{
					LogMessager.WriteInfo("Load iTunes Mobile Library.");
					if (File.Exists(instence.iTunesMobileDeviceDllPath) && File.Exists(instence.AirTrafficHostDllPath))
					{
						flag = AppleMobileDeviceAPI.LoadiTunesMobileDevice(instence.iTunesMobileDeviceDllPath, instence.CoreFoundationDevicePath, calrivioDevicePath);
						flag2 = AppleMobileDeviceAPI.LoadAirTrafficHost(instence.AirTrafficHostDllPath, instence.CoreFoundationDevicePath);
					}
				}
				catch
				{
					flag = false;
					flag2 = false;
				}
				LogMessager.WriteInfo($"iTunesMobileDeviceLoadStatus init result is {flag}, AirTrafficHostLoadStatus init result is {flag2}");
				if (!flag || !flag2)
				{
					LogMessager.WriteInfo("iTunes mobile dll init error.");
					// Whichever of the two libraries did load is unloaded again before returning,
					// so no half-loaded state remains.
					if (flag)
					{
						AppleMobileDeviceAPI.UnLoadiTunesMobileDeviec();
					}
					if (flag2)
					{
						AppleMobileDeviceAPI.UnLoadAirTrafficHost();
					}
					if (IPhoneConnectionListener.OpenServiceFaildEvent != null)
					{
                        IPhoneConnectionListener.OpenServiceFaildEvent();
					}
					return;
				}
			}
			// A second call while already listening does nothing more and keeps the existing
			// Connections list.
			if (!IsListening)
			{
				LogMessager.WriteInfo("Device Notification Callback Listen.");
				// Connections is created only here, so WaitForSingleConnection and the callback's
				// list access depend on this step having run.
				Connections = new List<IPhone>();
				_deviceNotificationDelegate = DeviceNotificationCallback;
				AMDeviceNotification aMDeviceNotification = default(AMDeviceNotification);
				int num = 0;
				try
				{
					// A non-zero return unloads both libraries; an exception is treated as a
					// return value of 1.
					num = AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(_deviceNotificationDelegate, 0u, 0u, 0u, ref aMDeviceNotification);
					if (num != 0)
					{
						AppleMobileDeviceAPI.UnLoadiTunesMobileDeviec();
						AppleMobileDeviceAPI.UnLoadAirTrafficHost();
					}
				}
				catch (Exception ex)
				{
					LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
					num = 1;
				}
				LogMessager.WriteInfo("AMDeviceNotificationSubscribe ret:" + num);
				if (num != 0)
				{
					// Clearing the delegate makes IsListening false, so a later call tries the
					// subscription again.
					_deviceNotificationDelegate = null;
					if (IPhoneConnectionListener.OpenServiceFaildEvent != null)
					{
                        IPhoneConnectionListener.OpenServiceFaildEvent();
					}
				}
			}
		}

		/// <summary>
		/// Lets other code raise FailToConnect with its own device id and message.
		/// </summary>
		public static void RevertErrorMessage(string udid, string message)
		{
			if (IPhoneConnectionListener.FailToConnect != null)
			{
                IPhoneConnectionListener.FailToConnect(udid, message);
			}
		}

		/// <summary>
		/// Unsubscribes and clears the delegate whatever the outcome. The libraries are unloaded
		/// only when SelfDll is set and the result was not 1, which is also the value assigned on
		/// an exception.
		/// </summary>
		public static void StopListeningForEvents()
		{
			int num = 0;
			try
			{
				num = AppleMobileDeviceAPI.AMDeviceNotificationUnsubscribe();
			}
			catch
			{
				num = 1;
			}
			_deviceNotificationDelegate = null;
			Trace.WriteLine("AMDeviceNotificationUnsubscribe: " + num, "IPhoneConnector");
			if (num == 1 || !SoftwareInfo.getInstence().SelfDll)
			{
				return;
			}
			try
			{
				AppleMobileDeviceAPI.UnLoadiTunesMobileDeviec();
				AppleMobileDeviceAPI.UnLoadAirTrafficHost();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// True when the native layer reports a non-empty mobile device DLL path.
		/// </summary>
		public static bool TestingEnvironment()
		{
			bool result = true;
			if (string.IsNullOrEmpty(AppleMobileDeviceAPI.GetMobileDeviceDllPathInfo()))
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Polls Connections every 100 ms for timeoutSeconds seconds and looks only at the first
		/// entry; timeoutSeconds 3 gives 30 polls. A connected device returns at once. A device
		/// still connecting ends polling, is waited for without a time limit, and is returned
		/// whatever its final state. A first entry that is neither is returned after the timeout.
		/// Null comes back only if Connections stayed empty.
		/// </summary>
		public static IPhone WaitForSingleConnection(int timeoutSeconds)
		{
			IPhone iPhone = null;
			for (int i = 0; i < timeoutSeconds * 1000; i += 100)
			{
				if (Connections.Count > 0)
				{
					iPhone = Connections[0];
					if (iPhone.IsConnecting)
					{
						break;
					}
					if (iPhone.IsConnected)
					{
						return iPhone;
					}
				}
				Thread.Sleep(100);
			}
			if (iPhone != null)
			{
				while (iPhone.IsConnecting)
				{
					Thread.Sleep(100);
				}
				return iPhone;
			}
			return null;
		}

		/// <summary>
		/// Set by ListenForEvents and null until then.
		/// </summary>
		public static List<IPhone> Connections { get; private set; }

		/// <summary>
		/// True from the moment ListenForEvents stores the delegate until StopListeningForEvents or
		/// a failed subscribe clears it.
		/// </summary>
		public static bool IsListening => _deviceNotificationDelegate != null;

		/// <summary>
		/// This and the other type-ID properties are filled by the static constructor.
		/// </summary>
		public static long kCFStringTypeID { get; set; }

		public static long kCFNumberTypeID { get; set; }

		public static long kCFBooleanTypeID { get; set; }

		public static long kCFDateTypeID { get; set; }

		public static long kCFDictionaryTypeID { get; set; }

		public static long kCFDataTypeID { get; set; }

		public static long kCFArrayTypeID { get; set; }

		/// <summary>
		/// Converts a managed value into a CoreFoundation object, writes it as an XML property list
		/// into a memory-backed stream, and returns the UTF-8 text with NUL characters removed. Any
		/// failed step or exception gives null.
		/// </summary>
		public static string CreatePlistString(object objPlist)
		{
			string result = null;
			try
			{
				nint num = CFTypeFromManagedType(objPlist);
				nint num2 = AppleMobileDeviceAPI.CFWriteStreamCreateWithAllocatedBuffers(IntPtr.Zero, IntPtr.Zero);
				if (num2 == IntPtr.Zero)
				{
					return result;
				}
				if (!AppleMobileDeviceAPI.CFWriteStreamOpen(num2))
				{
					return result;
				}
				nint value = IntPtr.Zero;
				// A positive return is the number of bytes written; the stream's DataWritten
				// property then holds the whole buffer as CFData.
				if (AppleMobileDeviceAPI.CFPropertyListWriteToStream(num, num2, AppleMobileDeviceAPI.CFPropertyListFormat.kCFPropertyListXMLFormat_v1_0, ref value) > 0)
				{
					nint kCFStreamPropertyDataWritten = AppleMobileDeviceAPI.kCFStreamPropertyDataWritten;
					nint propertyValue = AppleMobileDeviceAPI.CFWriteStreamCopyProperty(num2, kCFStreamPropertyDataWritten);
					AppleMobileDeviceAPI.CFDataGetBytePtr(propertyValue);
					if (AppleMobileDeviceAPI.CFDataGetLength(propertyValue) > 0)
					{
						byte[] bytes = ReadCFDataFromIntPtr(propertyValue);
						object obj = Encoding.UTF8.GetString(bytes);
                        result = obj.ToString().Replace("\0", "");
						MemoryStream memoryStream = new MemoryStream();
						memoryStream.Write(bytes, 0, bytes.Length);
						memoryStream.Dispose();
						bytes = null;
					}
					AppleMobileDeviceAPI.CFRelease(propertyValue);
				}
				AppleMobileDeviceAPI.CFWriteStreamClose(num2);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
			return result;
		}

		/// <summary>
		/// Follows the same steps as CreatePlistString but returns the raw UTF-8 bytes, and
		/// releases the converted object after a successful write.
		/// </summary>
		public static byte[] CreatePlistStringdata(object objPlist)
		{
			byte[] result = null;
			try
			{
				nint num = CFTypeFromManagedType(objPlist);
				nint num2 = AppleMobileDeviceAPI.CFWriteStreamCreateWithAllocatedBuffers(IntPtr.Zero, IntPtr.Zero);
				if (num2 == IntPtr.Zero)
				{
					return result;
				}
				if (!AppleMobileDeviceAPI.CFWriteStreamOpen(num2))
				{
					return result;
				}
				nint value = IntPtr.Zero;
				if (AppleMobileDeviceAPI.CFPropertyListWriteToStream(num, num2, AppleMobileDeviceAPI.CFPropertyListFormat.kCFPropertyListXMLFormat_v1_0, ref value) > 0)
				{
					nint kCFStreamPropertyDataWritten = AppleMobileDeviceAPI.kCFStreamPropertyDataWritten;
					nint propertyValue = AppleMobileDeviceAPI.CFWriteStreamCopyProperty(num2, kCFStreamPropertyDataWritten);
					AppleMobileDeviceAPI.CFDataGetBytePtr(propertyValue);
					if (AppleMobileDeviceAPI.CFDataGetLength(propertyValue) > 0)
					{
						result = ReadCFDataFromIntPtr(propertyValue);
					}
					AppleMobileDeviceAPI.CFRelease(num);
					AppleMobileDeviceAPI.CFRelease(propertyValue);
				}
				AppleMobileDeviceAPI.CFWriteStreamClose(num2);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();

            }
			return result;
		}

		public static byte[] CreatePlistStringdataa(object objPlist)
		{
			byte[] result = null;
			try
			{
				nint ptr = CFTypeFromManagedType(objPlist);
				AppleMobileDeviceAPI.CFRelease(ptr);
				_ = IntPtr.Zero;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
			return result;
		}

		/// <summary>
		/// Copies a CFData's bytes into a managed array of the same length; a zero handle gives
		/// null and a zero length gives an empty array.
		/// </summary>
		public static byte[] ReadCFDataFromIntPtr(nint sourceRef)
		{
			byte[] result = null;
			if (sourceRef == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				int num = AppleMobileDeviceAPI.CFDataGetLength(sourceRef);
				nint source = AppleMobileDeviceAPI.CFDataGetBytePtr(sourceRef);
				// num - 1 + 1 equals num, so the array matches the data length exactly.
				result = new byte[num - 1 + 1];
				Marshal.Copy(source, result, 0, num);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
			return result;
		}

		/// <summary>
		/// Builds a CoreFoundation object from a managed value, choosing by exact runtime type and
		/// recursing into arrays, lists and dictionaries. Subclasses and other generic
		/// instantiations do not match. Null, unsupported types and caught SystemExceptions yield
		/// IntPtr.Zero.
		/// </summary>
		public static nint CFTypeFromManagedType(object inObject)
		{
			if (inObject == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			Type type = inObject.GetType();
			try
			{
				nint num = IntPtr.Zero;
				if (type == typeof(string))
				{
					return AppleMobileDeviceAPI.StringToCFString(inObject.ToString());
				}
				if (type == typeof(nint))
				{
					return AppleMobileDeviceAPI.CFNumberCreate(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt32Type, (nint)inObject);
				}
				if (type == typeof(short))
				{
					short value = short.Parse(inObject.ToString());
					return AppleMobileDeviceAPI.CFNumberCreate_1(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt16Type, ref value);
				}
				if (type == typeof(int))
				{
					int value2 = int.Parse(inObject.ToString());
					return AppleMobileDeviceAPI.CFNumberCreate_2(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt32Type, ref value2);
				}
				if (type == typeof(ulong))
				{
					// The unchecked cast wraps values above long.MaxValue; for example,
					// ulong.MaxValue becomes -1.
					long value3 = (long)(ulong)inObject;
					return AppleMobileDeviceAPI.CFNumberCreate_3(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt64Type, ref value3);
				}
				if (type == typeof(ushort))
				{
					// A ushort is widened to a 32-bit signed number, which holds its full range.
					int value4 = ushort.Parse(inObject.ToString());
					return AppleMobileDeviceAPI.CFNumberCreate_2(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt32Type, ref value4);
				}
				if (type == typeof(long))
				{
					long value5 = long.Parse(inObject.ToString());
					return AppleMobileDeviceAPI.CFNumberCreate_3(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt64Type, ref value5);
				}
				if (type == typeof(uint))
				{
					// A uint is widened to a 64-bit signed number, so values above int.MaxValue
					// keep their sign.
					long value6 = uint.Parse(inObject.ToString());
					return AppleMobileDeviceAPI.CFNumberCreate_3(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberSInt64Type, ref value6);
				}
				if (type == typeof(float))
				{
					float value7 = (float)inObject;
					return AppleMobileDeviceAPI.CFNumberCreate_4(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberFloat32Type, ref value7);
				}
				if (type == typeof(double))
				{
					double value8 = (double)inObject;
					return AppleMobileDeviceAPI.CFNumberCreate_5(AppleMobileDeviceAPI.kCFAllocatorDefault, AppleMobileDeviceAPI.CFNumberType.kCFNumberFloat64Type, ref value8);
				}
				if (type == typeof(bool))
				{
					// Booleans map to the shared constant objects rather than to new ones.
					return BooleanToCFBoolean(Conversions.ToBoolean(inObject));
				}
				if (type == typeof(DateTime))
				{
					// Seconds are counted from the CoreFoundation reference date of 1 January
					// 2001; for example, 2001-01-01 00:01:30 becomes 90. DateDiff counts whole
					// seconds, so fractions are lost.
					DateTime d = new DateTime(2001, 1, 1, 0, 0, 0);
					double at = DateAndTime.DateDiff(DateInterval.Second, d, Conversions.ToDate(inObject), FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
					return AppleMobileDeviceAPI.CFDateCreate(num, at);
				}
				if (type == typeof(byte[]))
				{
					byte[] array = (byte[])inObject;
					nint source = Marshal.UnsafeAddrOfPinnedArrayElement(array, 0);
					return AppleMobileDeviceAPI.CFDataCreate(num, source, array.Length);
				}
				// Any array type whose base is Array passes this test, but only reference-type
				// arrays survive the object[] cast. An int[] throws InvalidCastException, which
				// the catch turns into IntPtr.Zero; byte[] was handled above.
				if (type == typeof(object[]) || type.BaseType == typeof(Array))
				{
					result = CFArrayFromManagedArray((object[])inObject);
				}
				else if (type == typeof(ArrayList))
				{
					result = CFArrayFromManagedArrayList((ArrayList)inObject);
				}
				else if (type == typeof(List<object>))
				{
					result = CFArrayFromManagedList((List<object>)inObject);
				}
				else
				{
					// Only Dictionary<object, object> and Dictionary<string, object> are
					// converted; other dictionary types yield IntPtr.Zero.
					if (type == typeof(Dictionary<object, object>))
					{
						result = CFDictionaryFromManagedDictionary((Dictionary<object, object>)inObject);
					}
					if (type == typeof(Dictionary<string, object>))
					{
						result = CFDictionaryFromManagedDictionary((Dictionary<string, object>)inObject);
					}
				}
			}
			catch (SystemException)
			{
			}
			return result;
		}

		/// <summary>
		/// Creates a mutable CFArray sized to the input and appends each element, in order, after
		/// converting it with CFTypeFromManagedType. Exceptions are swallowed and the partly built
		/// array is returned.
		/// </summary>
		public static nint CFArrayFromManagedArray(object[] sourceArray)
		{
			if (sourceArray == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			try
			{
				result = AppleMobileDeviceAPI.CFArrayCreateMutable(AppleMobileDeviceAPI.kCFAllocatorDefault, sourceArray.Length, AppleMobileDeviceAPI.kCFTypeArrayCallBacks);
				object[] array = sourceArray;
				foreach (object inObject in array)
				{
					AppleMobileDeviceAPI.CFArrayAppendValue(result, CFTypeFromManagedType(inObject));
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Creates a mutable CFDictionary and adds each pair whose key and value both convert to
		/// non-zero handles, so null values and unsupported types are silently dropped.
		/// </summary>
		public static nint CFDictionaryFromManagedDictionary(Dictionary<string, object> sourceDict)
		{
			if (sourceDict == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			try
			{
				result = AppleMobileDeviceAPI.CFDictionaryCreateMutable(AppleMobileDeviceAPI.kCFAllocatorDefault, sourceDict.Count, AppleMobileDeviceAPI.kCFTypeDictionaryKeyCallBacks, AppleMobileDeviceAPI.kCFTypeDictionaryValueCallBacks);
				Dictionary<string, object>.Enumerator enumerator = sourceDict.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, object> current = enumerator.Current;
					nint num = CFTypeFromManagedType(current.Key);
					nint num2 = CFTypeFromManagedType(current.Value);
					if (num != IntPtr.Zero && num2 != IntPtr.Zero)
					{
						AppleMobileDeviceAPI.CFDictionaryAddValue(result, num, num2);
					}
				}
				enumerator.Dispose();
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Object-keyed counterpart of the string-keyed overload; keys also go through
		/// CFTypeFromManagedType, so any supported type can act as a key.
		/// </summary>
		public static nint CFDictionaryFromManagedDictionary(Dictionary<object, object> sourceDict)
		{
			if (sourceDict == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			try
			{
				result = AppleMobileDeviceAPI.CFDictionaryCreateMutable(AppleMobileDeviceAPI.kCFAllocatorDefault, sourceDict.Count, AppleMobileDeviceAPI.kCFTypeDictionaryKeyCallBacks, AppleMobileDeviceAPI.kCFTypeDictionaryValueCallBacks);
				Dictionary<object, object>.Enumerator enumerator = sourceDict.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<object, object> current = enumerator.Current;
					nint num = CFTypeFromManagedType(current.Key);
					nint num2 = CFTypeFromManagedType(current.Value);
					if (num != IntPtr.Zero && num2 != IntPtr.Zero)
					{
						AppleMobileDeviceAPI.CFDictionaryAddValue(result, num, num2);
					}
				}
				enumerator.Dispose();
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Returns the shared true or false constant; nothing is allocated.
		/// </summary>
		public static nint BooleanToCFBoolean(bool blnValue)
		{
			if (blnValue)
			{
				return AppleMobileDeviceAPI.kCFBooleanTrue;
			}
			return AppleMobileDeviceAPI.kCFBooleanFalse;
		}

		/// <summary>
		/// ArrayList counterpart of CFArrayFromManagedArray; the enumerator is disposed only if it
		/// implements IDisposable.
		/// </summary>
		public static nint CFArrayFromManagedArrayList(ArrayList sourceArray)
		{
			if (sourceArray == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			try
			{
				IEnumerator enumerator = null;
				result = AppleMobileDeviceAPI.CFArrayCreateMutable(AppleMobileDeviceAPI.kCFAllocatorDefault, sourceArray.Count, AppleMobileDeviceAPI.kCFTypeArrayCallBacks);
				try
				{
					enumerator = sourceArray.GetEnumerator();
					while (enumerator.MoveNext())
					{
						AppleMobileDeviceAPI.CFArrayAppendValue(result, CFTypeFromManagedType(enumerator.Current));
					}
				}
				finally
				{
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// IList&lt;object&gt; counterpart; CFTypeFromManagedType calls it only for an exact
		/// List&lt;object&gt;.
		/// </summary>
		public static nint CFArrayFromManagedList(IList<object> sourceArray)
		{
			if (sourceArray == null)
			{
				return IntPtr.Zero;
			}
			nint result = IntPtr.Zero;
			try
			{
				IEnumerator<object> enumerator = null;
				result = AppleMobileDeviceAPI.CFArrayCreateMutable(AppleMobileDeviceAPI.kCFAllocatorDefault, sourceArray.Count, AppleMobileDeviceAPI.kCFTypeArrayCallBacks);
				try
				{
					enumerator = sourceArray.GetEnumerator();
					while (enumerator.MoveNext())
					{
						AppleMobileDeviceAPI.CFArrayAppendValue(result, CFTypeFromManagedType(enumerator.Current));
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Copies the bytes into a mutable CFData, parses them as an immutable property list,
		/// converts the result with ManagedTypeFromCFType, and releases both native objects. Null
		/// input, a parse failure or an exception gives null.
		/// </summary>
		public static object ManagedPropertyListFromXMLData(byte[] inBytes)
		{
			object result = null;
			if (inBytes == null)
			{
				return result;
			}
			try
			{
				nint allocator = IntPtr.Zero;
				nint errorString = IntPtr.Zero;
				int length = inBytes.Length;
				nint ptr = AppleMobileDeviceAPI.CFDataCreateMutable(allocator, length);
				nint source = Marshal.UnsafeAddrOfPinnedArrayElement(inBytes, 0);
				AppleMobileDeviceAPI.CFDataAppendBytes(ptr, source, (uint)length);
				nint num = AppleMobileDeviceAPI.CFPropertyListCreateFromXMLData(AppleMobileDeviceAPI.kCFAllocatorDefault, ptr, AppleMobileDeviceAPI.CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref errorString);
				if (num != IntPtr.Zero)
				{
					result = ManagedTypeFromCFType(ref num);
				}
				if (ptr != IntPtr.Zero)
				{
					AppleMobileDeviceAPI.CFRelease(ptr);
				}
				if (num != IntPtr.Zero)
				{
    				AppleMobileDeviceAPI.CFRelease(num);
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
			return result;
		}

		/// <summary>
		/// Picks a reader by comparing the object's type ID with the cached IDs. Dictionaries
		/// become Dictionary&lt;object, object&gt;, arrays object[], numbers int, long, float or
		/// double, dates DateTime and data byte[].
		/// </summary>
		public static object ManagedTypeFromCFType(ref IntPtr sourceRef)
		{
			object obj = null;
			if (sourceRef == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				int num = AppleMobileDeviceAPI.CFGetTypeID(sourceRef);
				if (num == kCFStringTypeID)
				{
					return ReadCFStringFromIntPtr(sourceRef);
				}
				if (num == kCFNumberTypeID)
				{
					return ReadCFNumberFromIntPtr(sourceRef);
				}
				if (num == kCFBooleanTypeID)
				{
					// A CFBoolean is recognised by identity with the shared true constant;
					// anything else of that type reads as false.
					return sourceRef == AppleMobileDeviceAPI.kCFBooleanTrue;
				}
				if (num == kCFDateTypeID)
				{
					return ReadCFDateFromIntPtr(sourceRef);
				}
				if (num == kCFArrayTypeID)
				{
					return ReadCFArrayFromIntPtr(sourceRef);
				}
				if (num == kCFDictionaryTypeID)
				{
					return ReadCFDictionaryFromIntPtr(sourceRef);
				}
				if (num == kCFDataTypeID)
				{
					return ReadCFDataFromIntPtr(sourceRef);
				}
				// For an unrecognised type, the string reader is tried first; if it gives null,
				// the data reader is tried next.
				obj = ReadCFStringFromIntPtr(sourceRef);
				if (Operators.ConditionalCompareObjectEqual(obj, null, false))
				{
					obj = ReadCFDataFromIntPtr(sourceRef);
				}
			}
			catch
			{
			}
			return obj;
		}

		/// <summary>
		/// Converts a CFDictionary entry by entry, converting keys and values recursively; an empty
		/// dictionary yields null, not an empty Dictionary. If Add throws, for example on a null
		/// key or on two keys that convert to equal values, the exception is swallowed and the
		/// entries added so far are returned.
		/// </summary>
		public static object ReadCFDictionaryFromIntPtr(nint sourceRef)
		{
			object result = null;
			if (sourceRef != IntPtr.Zero)
			{
				try
				{
					result = new Dictionary<object, object>();
					int num = AppleMobileDeviceAPI.CFDictionaryGetCount(sourceRef);
					if (num == 0)
					{
						return null;
					}
					if (num < 0)
					{
						return result;
					}
					if (num <= 0)
					{
						return result;
					}
					// These two unmanaged buffers receive the key handles and the value handles
					// from CFDictionaryGetKeysAndValues.
					nint num2 = Marshal.AllocCoTaskMem(num * 4 * 2);
					nint num3 = Marshal.AllocCoTaskMem(num * 4 * 2);
					AppleMobileDeviceAPI.CFDictionaryGetKeysAndValues(sourceRef, num2, num3);
					int num4 = num - 1;
					for (int i = 0; i <= num4; i++)
					{
						// Entries are read at the native pointer size.
						nint num5 = Marshal.ReadIntPtr(num2, i * IntPtr.Size);
						nint num6 = Marshal.ReadIntPtr(num3, i * IntPtr.Size);
						object value = ManagedTypeFromCFType(ref num5);
						object value2 = ManagedTypeFromCFType(ref num6);
						((Dictionary<object, object>)result).Add(value, value2);
					}
					Marshal.FreeCoTaskMem(num2);
					Marshal.FreeCoTaskMem(num3);
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
                    Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                }
			}
			return result;
		}

		/// <summary>
		/// Converts a CFArray to object[], converting each element recursively. An empty array
		/// yields a zero-length array; a negative count or a zero handle yields null.
		/// </summary>
		public static object ReadCFArrayFromIntPtr(nint sourceRef)
		{
			object[] array = null;
			if (sourceRef == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				int num = AppleMobileDeviceAPI.CFArrayGetCount(sourceRef);
				if (num == 0)
				{
					return new object[0];
				}
				if (num < 0)
				{
					return null;
				}
				array = new object[num - 1 + 1];
				// One pointer-sized slot is reserved per element; for example, 4 elements in a
				// 64-bit process take 32 bytes.
				nint arrayBuffer = Marshal.AllocCoTaskMem(num * IntPtr.Size);
				CFRange range = new CFRange(0L, num);
				AppleMobileDeviceAPI.CFArrayGetValues(sourceRef, range, arrayBuffer);
				int num2 = num - 1;
				for (int i = 0; i <= num2; i++)
				{
					int num3 = i * IntPtr.Size;
					nint num4 = Marshal.ReadIntPtr(arrayBuffer, num3);
					array[i] = ManagedTypeFromCFType(ref num4);
				}
				Marshal.FreeCoTaskMem(arrayBuffer);
			}
			catch
			{
			}
			return array;
		}

		/// <summary>
		/// Converts CoreFoundation absolute time, counted in seconds since 1 January 2001, to a
		/// DateTime; for example, 86400 gives 2 January 2001. A zero handle or an exception gives
		/// default(DateTime).
		/// </summary>
		public static DateTime ReadCFDateFromIntPtr(nint sourceRef)
		{
			DateTime result = default(DateTime);
			if (sourceRef != IntPtr.Zero)
			{
				try
				{
					double interval = AppleMobileDeviceAPI.CFDateGetAbsoluteTime(sourceRef);
					DateTime dateTime = new DateTime(2001, 1, 1, 0, 0, 0);
					result = dateTime.AddSeconds(interval);
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					result = default(DateTime);
                    Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                }
			}
			return result;
		}

		/// <summary>
		/// Reads a CFNumber into a managed value chosen by the number type it reports. Each group
		/// of case values is read into an int, long, float or double by passing a fixed type code
		/// to the matching native getter. Unknown types or a failed read give null.
		/// </summary>
		public static object ReadCFNumberFromIntPtr(nint sourceRef)
		{
			object result = null;
			if (sourceRef == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				int num = AppleMobileDeviceAPI.CFNumberGetType(sourceRef);
				switch (num)
				{
				case 1:
				case 2:
				case 3:
				case 7:
				case 8:
				case 9:
				case 10:
				case 14:
				case 15:
				{
					int value = 0;
					if (!AppleMobileDeviceAPI.CFNumberGetValue_2(sourceRef, 9, ref value))
					{
						return result;
					}
					return value;
				}
				case 4:
				case 11:
				{
					long value2 = 0L;
					if (!AppleMobileDeviceAPI.CFNumberGetValue_1(sourceRef, 4, ref value2))
					{
						return result;
					}
					return value2;
				}
				case 5:
				case 12:
				case 16:
				{
					float value3 = 0f;
					if (!AppleMobileDeviceAPI.CFNumberGetValue(sourceRef, 12, ref value3))
					{
						return result;
					}
					return value3;
				}
				case 6:
				case 13:
				{
					double value4 = 0.0;
					if (AppleMobileDeviceAPI.CFNumberGetValue_3(sourceRef, 13, ref value4))
					{
						result = value4;
					}
					return result;
				}
				default:
					return result;
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Returns the string's UTF-16 characters, using the internal buffer when
		/// CFStringGetCharactersPtr exposes one. Otherwise it copies into a temporary buffer of
		/// length times two bytes that is freed after use; length 5 needs 10 bytes. Unlike the
		/// other readers, it has no exception handler.
		/// </summary>
		public unsafe static string ReadCFStringFromIntPtr(nint sourceRef)
		{
			if (sourceRef == IntPtr.Zero)
			{
				return null;
			}
			int length = AppleMobileDeviceAPI.CFStringGetLength(sourceRef);
			nint charactersPtr = AppleMobileDeviceAPI.CFStringGetCharactersPtr(sourceRef);
			nint num = IntPtr.Zero;
			if (charactersPtr == IntPtr.Zero)
			{
				CFRange range = new CFRange(0L, length);
				num = Marshal.AllocCoTaskMem(length * 2);
				AppleMobileDeviceAPI.CFStringGetCharacters(sourceRef, range, num);
				charactersPtr = num;
			}
			string result = new string((char*)(void*)charactersPtr, 0, length);
			if (num != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(num);
			}
			return result;
		}
	}
}
#pragma warning restore 618
