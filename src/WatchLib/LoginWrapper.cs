namespace WatchLib;

using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

public static class LoginWrapper {
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool LogonUser(
        string lpszUsername,
        string? lpszDomain,
        string lpszPassword,
        uint dwLogonType,
        uint dwLogonProvider,
        out SafeAccessTokenHandle phToken);

    public static SafeAccessTokenHandle Login(string userName, string domain, string password) {
        if (!LogonUser(userName, domain, password, (uint)LogonType.Interactive, (uint)LogonProvider.Default, out var token)) {
            int error = Win32Error.GetLastError();
            string errorMessage = $"Logon failed for user {domain}\\{userName}. {Win32Error.GetLastErrorMessage()}";
            throw new Win32Exception(error, errorMessage);
        }

        return token;
    }

    public static SafeAccessTokenHandle GetAccessTokenForService(bool useCurrentUser) {
        if (useCurrentUser) {
            return new SafeAccessTokenHandle(IntPtr.Zero);
        }

        var username = AppSecrets.GetRequired(AppSecrets.ServiceUsername);
        var password = AppSecrets.GetRequired(AppSecrets.ServicePassword);
        // Example: "LAB\svc" gives ["LAB", "svc"] and passes; "svc" gives one part, "LAB\" gives a
        // blank user and "A\B\C" gives three parts, so all three fail the check below.
        var pathParts = username.Split(@"\");
        if (pathParts.Length != 2 || string.IsNullOrWhiteSpace(pathParts[0]) || string.IsNullOrWhiteSpace(pathParts[1])) {
            throw new InvalidOperationException($"Secret '{AppSecrets.ServiceUsername}' must be in DOMAIN\\user format when UseCurrentUser is false.");
        }

        return Login(pathParts[1], pathParts[0], password);
    }

    enum LogonType {
        Interactive = 2,
        Network = 3
    }

    enum LogonProvider {
        Default = 0
    }
}
