namespace WatchLib;

using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// The error left by the last P/Invoke call that set SetLastError, as a code and as text.
/// </summary>
public static class Win32Error {
    public static int GetLastError() {
        return Marshal.GetLastWin32Error();
    }

    public static string GetLastErrorMessage() {
        return new Win32Exception(GetLastError()).Message;
    }
}
