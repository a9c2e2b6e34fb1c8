using System;
using System.Runtime.InteropServices;

namespace IPhoneConnector
{
    /// <summary>
    /// Two 32-bit fields with a fixed total size of 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Stringsize
    {
        public int _a;
        public int size;

        public Stringsize(int A_0, int _size)
        {
            this._a = A_0;
            this.size = _size;
        }
    }

    /// <summary>
    /// Thin wrappers over native library loading; Kernel32 handles and addresses are kept as 32-bit ints.
    /// </summary>
    internal class DLLWrapper
    {
        [DllImport("Kernel32", EntryPoint = "FreeLibrary")]
        public static extern int FreeLibrary(int handle);
        [DllImport("Kernel32", EntryPoint = "GetProcAddress")]
        public static extern int GetProcAddress(int handle, string funcname);
        [DllImport("Kernel32", EntryPoint = "LoadLibrary")]
        public static extern int LoadLibrary(string filecname);
        [DllImport("Kernel32", EntryPoint = "LoadLibraryEx")]
        public static extern int LoadLibraryEx(string filecname, long hFile, long dwFlags);

        [DllImport("/usr/lib/libSystem.dylib")]
        public static extern IntPtr dlopen(string filecname, int mode);

        [DllImport("/usr/lib/libSystem.dylib")]
        public static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// A zero address gives null instead of an exception, so callers must check for null.
        /// </summary>
        public static Delegate GetDelegateFromIntPtr(int address, Type t)
        {
            if (address == 0)
                return null;
            return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
        }
        public static Delegate GetDelegateFromIntPtr(IntPtr address,Type t)
        {
            if (address == IntPtr.Zero)
                return null;
            return Marshal.GetDelegateForFunctionPointer(address, t);
        }
        /// <summary>
        /// Returns IntPtr.Zero when the named function is not exported by the module.
        /// </summary>
        public static IntPtr GetFunctionAddress(int dllModule, string functionName)
        {
            int raw = GetProcAddress(dllModule, functionName);
            if (raw == 0)
                return IntPtr.Zero;
            else
                return new IntPtr(raw);
        }
        /// <summary>
        /// Same lookup but wrapped as a delegate of type t; null when the function is missing.
        /// </summary>
        public static Delegate GetFunctionAddress(int dllModule, string functionName, Type t)
        {
            int raw = GetProcAddress(dllModule, functionName);
            if (raw == 0)
                return null;
            else
                return Marshal.GetDelegateForFunctionPointer(new IntPtr(raw), t);
        }
    }
}
