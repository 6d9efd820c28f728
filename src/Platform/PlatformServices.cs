/*
 * Picks the Windows implementations of sound playback and data protection at run time. On other
 * systems it returns fallbacks whose methods do nothing or return their input.
 */
using System.Security.Cryptography;

namespace GaldeTro.Platform;

public static class PlatformServices
{
    public static ISoundPlayer CreateSoundPlayer() =>
        OperatingSystem.IsWindows() ? new Windows.WindowsSoundPlayer() : new FallbackSoundPlayer();
    public static IDataProtection CreateDataProtection() =>
        OperatingSystem.IsWindows() ? new Windows.WindowsDataProtection() : new FallbackDataProtection();
}

internal class FallbackSoundPlayer : ISoundPlayer
{
    public void Load(string filePath) { }
    public void Play() { }
    public void Dispose() { }
}

internal class FallbackDataProtection : IDataProtection
{
    /// <summary>
    /// Protect and Unprotect return the same array they receive, so a round trip yields the
    /// original bytes.
    /// </summary>
    public byte[] Protect(byte[] data) => data;
    public byte[] Unprotect(byte[] data) => data;
}
