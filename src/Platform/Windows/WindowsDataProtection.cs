/*
 * Wraps DPAPI with CurrentUser scope and no extra entropy, so only the same Windows user can
 * unprotect the bytes.
 */
using System.Security.Cryptography;

namespace GaldeTro.Platform.Windows;

public class WindowsDataProtection : IDataProtection
{
    public byte[] Protect(byte[] data) => ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
    public byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
}
