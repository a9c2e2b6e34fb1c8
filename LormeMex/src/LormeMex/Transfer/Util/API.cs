/*
 * Declares kernel32 and WinINet entry points, together with the constants, structures and delegate
 * types they take. Together they let callers create processes and pipes, load native libraries,
 * parse URLs and send HTTP requests. GetAddress works on a module handle such as LoadLibrary
 * returns. It looks up an export by name and wraps it as a managed delegate of one of the delegate
 * types declared here. Every member is static, so the class only groups these declarations.
 */
using System;
using System.Runtime.InteropServices;

namespace LormeMex.Transfer.Util
{
	public class API
	{
		[DllImport("kernel32.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Fills both handles by reference; nSize 0 asks for the system default pipe buffer size.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool CreatePipe(ref IntPtr hReadPipe, ref IntPtr hWritePipe, API.SECURITY_ATTRIBUTES lpPipeAttributes, int nSize);

		/// <summary>
		/// dwCreationFlags takes values such as NORMAL_PRIORITY_CLASS. lpStartupInfo.dwFlags
		/// selects which STARTUPINFO fields are honoured, for example STARTF_USESTDHANDLES for the
		/// three standard handles.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, API.SECURITY_ATTRIBUTES lpProcessAttributes, API.SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, int dwCreationFlags, string lpEnvironment, string lpCurrentDirectory, ref API.STARTUPINFO lpStartupInfo, ref API.PROCESS_INFORMATION lpProcessInformation);

		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>
		/// Blocks until data arrives when lpOverlapped is IntPtr.Zero; the count actually read
		/// comes back in lpNumberOfBytesRead, which can be smaller than the buffer.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, IntPtr lpOverlapped);

		/// <summary>
		/// Reads dwStructSize and each length field of lpUrlComponents to decide which URL parts to
		/// return, so those fields must be set before the call.
		/// </summary>
		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern bool InternetCrackUrl(string lpszUrl, int dwUrlLength, uint dwFlags, ref API.URL_COMPONENTS lpUrlComponents);

		[DllImport("Kernel32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetLastError();

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern IntPtr InternetOpen(string lpszAgent, uint dwAccessType, string lpszProxy, string lpszProxyBypass, uint dwFlags);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern IntPtr InternetConnect(IntPtr hInternet, string lpszServerName, uint nServerPort, string lpszUserName, string lpszPassword, uint dwService, uint dwFlags, IntPtr dwContext);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern IntPtr HttpOpenRequest(IntPtr hConnect, string lpszVerb, string lpszObjectName, string lpszVersion, string lpszReferrer, IntPtr lplpszAcceptTypes, uint dwFlags, IntPtr dwContext);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern bool InternetCloseHandle(IntPtr hInternet);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern bool HttpAddRequestHeaders(IntPtr hRequest, string lpszHeaders, int dwHeadersLength, uint dwModifiers);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern bool HttpSendRequest(IntPtr hRequest, string lpszHeaders, int dwHeadersLength, byte[] lpOptional, int dwOptionalLength);

		[DllImport("Wininet.dll", SetLastError = true)]
		public static extern bool InternetReadFile(IntPtr hFile, byte[] lpBuffer, uint dwNumberOfBytesToRead, ref uint lpdwNumberOfBytesRead);

		/// <summary>
		/// dwOption takes one of the INTERNET_OPTION_* values below; for the timeout options
		/// lpBuffer holds milliseconds and dwBufferLength is sizeof(int), 4.
		/// </summary>
		[DllImport("wininet.dll", EntryPoint = "InternetSetOptionA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, ref int lpBuffer, int dwBufferLength);

		/// <summary>
		/// Returns null when the export is missing from dllModule. Otherwise t must be a delegate
		/// type whose signature matches the native function, such as Encode or GetPercent, or the
		/// marshaller throws.
		/// </summary>
		public static Delegate GetAddress(IntPtr dllModule, string functionName, Type t)
		{
			IntPtr procAddress = API.GetProcAddress(dllModule, functionName);
			if (procAddress == IntPtr.Zero)
			{
				return null;
			}
			return Marshal.GetDelegateForFunctionPointer(procAddress, t);
		}

		/// <summary>
		/// Priority flag for the dwCreationFlags argument of CreateProcess.
		/// </summary>
		public const int NORMAL_PRIORITY_CLASS = 32;

		/// <summary>
		/// STARTF_* values are bit flags combined into STARTUPINFO.dwFlags; for example, 1 | 256 =
		/// 257 applies both wShowWindow and the standard handles.
		/// </summary>
		public const int STARTF_FORCEOFFFEEDBACK = 128;

		public const int STARTF_FORCEONFEEDBACK = 64;

		public const int STARTF_RUNFULLSCREEN = 32;

		public const int STARTF_USECOUNTCHARS = 8;

		public const int STARTF_USEFILLATTRIBUTE = 16;

		public const int STARTF_USEPOSITION = 4;

		public const int STARTF_USESHOWWINDOW = 1;

		public const int STARTF_USESIZE = 2;

		public const int STARTF_USESTDHANDLES = 256;

		/// <summary>
		/// SW_* values go in STARTUPINFO.wShowWindow and take effect only when STARTF_USESHOWWINDOW
		/// is set; several are aliases, such as SW_NORMAL and SW_SHOWNORMAL, both 1.
		/// </summary>
		public const int SW_FORCEMINIMIZE = 11;

		public const int SW_HIDE = 0;

		public const int SW_MAX = 11;

		public const int SW_MAXIMIZE = 3;

		public const int SW_MINIMIZE = 6;

		public const int SW_NORMAL = 1;

		public const int SW_RESTORE = 9;

		public const int SW_SHOW = 5;

		public const int SW_SHOWDEFAULT = 10;

		public const int SW_SHOWMAXIMIZED = 3;

		public const int SW_SHOWMINIMIZED = 2;

		public const int SW_SHOWMINNOACTIVE = 7;

		public const int SW_SHOWNA = 8;

		public const int SW_SHOWNORMAL = 1;

		public const int SW_SHOWNOACTIVATE = 4;

		public const int INTERNET_OPTION_CONNECT_TIMEOUT = 2;

		public const int INTERNET_OPTION_CONNECT_RETRIES = 3;

		public const int INTERNET_OPTION_SEND_TIMEOUT = 5;

		public const int INTERNET_OPTION_RECEIVE_TIMEOUT = 6;

		/// <summary>
		/// Declared as a class, so passing it by value marshals a pointer to it; nLength must hold
		/// the marshalled size of this type.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SECURITY_ATTRIBUTES
		{
			public int nLength;

			public string lpSecurityDescriptor;

			public bool bInheritHandle;
		}

		public struct PROCESS_INFORMATION
		{
			/// <summary>
			/// True only while all four fields are zero, as in a default instance that
			/// CreateProcess has not filled.
			/// </summary>
			public bool IsEmpty
			{
				get
				{
					return this.hProcess == IntPtr.Zero && this.hThread == IntPtr.Zero && this.dwProcessId == 0 && this.dwThreadId == 0;
				}
			}

			public IntPtr hProcess;

			public IntPtr hThread;

			public int dwProcessId;

			public int dwThreadId;
		}

		/// <summary>
		/// Delegate types for the t argument of GetAddress; each must match the signature of the
		/// native export it wraps.
		/// </summary>
		public delegate bool Close();

		public delegate bool Decode(string sourceFileMp3, string destFileWav);

		public delegate bool Encode(string sourceFileWav, string destFileMp3);

		public delegate int GetDecodePercent();

		public delegate double GetLValue(double secondTime);

		public delegate int GetPercent();

		public delegate bool Open(string fileWavName);

		/// <summary>
		/// cb must be set to Marshal.SizeOf of this struct before CreateProcess reads it.
		/// </summary>
		public struct STARTUPINFO
		{
			public int cb;

			public string lpReserved;

			public string lpDesktop;

			public string lpTitle;

			public int dwX;

			public int dwY;

			public int dwXSize;

			public int dwYSize;

			public int dwXCountChars;

			public int dwYCountChars;

			public int dwFillAttribute;

			public int dwFlags;

			public short wShowWindow;

			public short cbReserved2;

			public IntPtr lpReserved2;

			public IntPtr hStdInput;

			public IntPtr hStdOutput;

			public IntPtr hStdError;
		}

		public delegate bool Split(string fileWavOut, double begin, double end, double in_time, double out_time);

		/// <summary>
		/// Each length field paired with a string asks InternetCrackUrl for that component;
		/// dwStructSize must hold the marshalled size.
		/// </summary>
		public struct URL_COMPONENTS
		{
			public uint dwStructSize;

			public string lpszScheme;

			public uint dwSchemeLength;

			public int nScheme;

			public string lpszHostName;

			public uint dwHostNameLength;

			public uint nPort;

			public string lpszUserName;

			public uint dwUserNameLength;

			public string lpszPassword;

			public uint dwPasswordLength;

			public string lpszUrlPath;

			public uint dwUrlPathLength;

			public string lpszExtraInfo;

			public uint dwExtraInfoLength;
		}
	}
}
