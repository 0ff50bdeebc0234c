// Stand-in for Microsoft.Win32.SafeHandles.SafeAccessTokenHandle, compiled into WatchLib only off
// Windows, where the framework's constructor throws. It only holds the handle value.
namespace Microsoft.Win32.SafeHandles;

using System;
using System.Runtime.InteropServices;

public sealed class SafeAccessTokenHandle : SafeHandle {
    public SafeAccessTokenHandle(IntPtr handle) : base(IntPtr.Zero, true) {
        SetHandle(handle);
    }

    public override bool IsInvalid => handle == IntPtr.Zero;

    protected override bool ReleaseHandle() => true;
}
