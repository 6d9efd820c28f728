using System.Security.Cryptography;

namespace GaldeTro.Platform;

public static class PlatformServices
{
    public static ISoundPlayer CreateSoundPlayer() => new Windows.WindowsSoundPlayer();
    public static IDataProtection CreateDataProtection() => new Windows.WindowsDataProtection();
}

internal class FallbackSoundPlayer : ISoundPlayer
{
    public void Load(string filePath) { }
    public void Play() { }
    public void Dispose() { }
}

internal class FallbackDataProtection : IDataProtection
{
    public byte[] Protect(byte[] data) => data;
    public byte[] Unprotect(byte[] data) => data;
}
