// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), compiled into WatchLib
// only off Windows. It hands on to ASP.NET Core Data Protection, whose keys live in the user's
// profile; a blob that was not protected by those keys throws CryptographicException.
namespace System.Security.Cryptography;

using Microsoft.AspNetCore.DataProtection;

public enum DataProtectionScope {
    CurrentUser = 0,
    LocalMachine = 1
}

public static class ProtectedData {
    static readonly IDataProtectionProvider Provider = DataProtectionProvider.Create("CR Watch");

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope) {
        return Protector(optionalEntropy, scope).Protect(userData);
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope) {
        return Protector(optionalEntropy, scope).Unprotect(encryptedData);
    }

    // The scope and the entropy select the purpose, so a blob only opens with the same pair.
    static IDataProtector Protector(byte[]? optionalEntropy, DataProtectionScope scope) {
        return Provider.CreateProtector(scope.ToString(), Convert.ToBase64String(optionalEntropy ?? []));
    }
}
