/*
 * Declares kernel32's SetDllDirectory for managed callers; it returns false on failure, and
 * SetLastError keeps the Win32 error readable through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace LogCollectorTool.BrowserHandler
{
    static class NativeMethods
    {
        // SetDllDirectory will alter the search order for LoadLibrary
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetDllDirectory")]
        public static extern bool SetDllDirectory(String lpPathName);
    }
}
