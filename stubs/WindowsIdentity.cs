// Stand-in for System.Security.Principal.WindowsIdentity, compiled into WatchService only off
// Windows, where there is no impersonation: the current identity is the process user, and an
// impersonated action runs as that user.
namespace System.Security.Principal;

using System.Runtime.InteropServices;
using System.Threading.Tasks;

public sealed class WindowsIdentity : IDisposable {
    WindowsIdentity(string name) {
        Name = name;
    }

    public string Name { get; }

    public static WindowsIdentity GetCurrent() {
        return new WindowsIdentity(Environment.UserDomainName + "\\" + Environment.UserName);
    }

    public static Task RunImpersonatedAsync(SafeHandle safeAccessTokenHandle, Func<Task> func) {
        return func();
    }

    public static Task<T> RunImpersonatedAsync<T>(SafeHandle safeAccessTokenHandle, Func<Task<T>> func) {
        return func();
    }

    public void Dispose() {
    }
}
