using System;

namespace GaldeTro.Services;

/// <summary>
/// Dirección y token del servidor de licencias y actualizaciones, tomados del entorno
/// (LICENSE_API_URL, LICENSE_API_TOKEN). Sin LICENSE_API_URL apunta al servidor local de stubs/.
/// </summary>
public static class LicenseApiConfig
{
    public const string DefaultBaseUrl = "http://localhost:5080/";

    public static string BaseUrl
    {
        get
        {
            var url = Environment.GetEnvironmentVariable("LICENSE_API_URL");
            return string.IsNullOrWhiteSpace(url) ? DefaultBaseUrl : url.Trim();
        }
    }

    public static string? ApiToken => Environment.GetEnvironmentVariable("LICENSE_API_TOKEN");
}
