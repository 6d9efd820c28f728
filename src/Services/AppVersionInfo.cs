using System.Reflection;

namespace GaldeTro.Services;

public static class AppVersionInfo
{
    /// <summary>
    /// La versión informativa del ensamblado sin el sufijo "+…" de compilación ("1.0.0").
    /// </summary>
    public static string InformationalVersion
    {
        get
        {
            var version = typeof(AppVersionInfo).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? typeof(AppVersionInfo).Assembly.GetName().Version?.ToString(3)
                ?? "0.0.0";
            var plus = version.IndexOf('+');
            return plus >= 0 ? version[..plus] : version;
        }
    }
}
