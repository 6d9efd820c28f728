/*
 * Asks an update API for the newest release of this product on the current platform and wraps the
 * answer in a result object. The constructor sets up the HttpClient's base address and token
 * header once. CheckForUpdatesAsync then sends a single GET, and any HTTP failure, exception or
 * cancellation becomes an Unavailable result instead of propagating.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GaldeTro.Helpers;

namespace GaldeTro.Services;

public sealed class UpdateCheckService : IDisposable
{
    private const string LatestEndpoint = "updates/latest";
    private const string ApiTokenHeader = "X-GaldeTro-Token";
    private const string ProductCode = "galdetro";
    private readonly HttpClient _httpClient;

    public UpdateCheckService(HttpClient? httpClient = null, string? apiBaseUrl = null, string? apiToken = null)
    {
        _httpClient = httpClient ?? new HttpClient();

        var baseUrl = apiBaseUrl ?? LicenseApiConfig.BaseUrl;
        // The trailing slash keeps the last path segment when the relative endpoint is resolved.
        // Without it, a base ending in "/api" would resolve to "/updates/latest" instead of
        // "/api/updates/latest".
        if (!baseUrl.EndsWith('/')) baseUrl += "/";
        // A base address already set on a supplied client takes precedence over the configured
        // URL.
        if (_httpClient.BaseAddress is null) _httpClient.BaseAddress = new Uri(baseUrl);
        apiToken ??= LicenseApiConfig.ApiToken;
        if (!string.IsNullOrWhiteSpace(apiToken))
        {
            // Removing the header first avoids a second value when a shared client has already
            // been configured.
            if (_httpClient.DefaultRequestHeaders.Contains(ApiTokenHeader))
                _httpClient.DefaultRequestHeaders.Remove(ApiTokenHeader);
            _httpClient.DefaultRequestHeaders.Add(ApiTokenHeader, apiToken);
        }
    }

    /// <summary>
    /// Every platform other than macOS, Linux included, reports as windows.
    /// </summary>
    public static string CurrentPlatform =>
        RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macos" : "windows";

    public async Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var currentVersion = AppVersionInfo.InformationalVersion;
            var endpoint = $"{LatestEndpoint}?product={Uri.EscapeDataString(ProductCode)}&platform={Uri.EscapeDataString(CurrentPlatform)}&currentVersion={Uri.EscapeDataString(currentVersion)}";
            using var response = await _httpClient.GetAsync(endpoint, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return UpdateCheckResult.Unavailable($"HTTP {(int)response.StatusCode}");

            var payload = await response.Content.ReadFromJsonAsync<UpdateCheckResponse>(cancellationToken: cancellationToken).ConfigureAwait(false);
            // A missing body, a missing release or updateAvailable false are all treated as up to
            // date.
            if (payload?.Release is null || !payload.UpdateAvailable)
                return UpdateCheckResult.UpToDate();

            return UpdateCheckResult.Available(payload.Release);
        }
        catch (Exception ex)
        {
            return UpdateCheckResult.Unavailable(ex.Message);
        }
    }

    public static void OpenDownload(string? downloadUrl)
    {
        if (string.IsNullOrWhiteSpace(downloadUrl))
            return;

        // Shell execution lets the operating system open the URL with its default handler, such as
        // a browser.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = downloadUrl,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Disposes the HttpClient even when it was passed in, so a shared client can't be used
    /// afterwards.
    /// </summary>
    public void Dispose() => _httpClient.Dispose();
}

/// <summary>
/// Only the three factories create results: up to date; available with its release; or unavailable
/// with an error message and CheckedSuccessfully false.
/// </summary>
public sealed class UpdateCheckResult
{
    public bool UpdateAvailable { get; private init; }
    public bool CheckedSuccessfully { get; private init; }
    public string? Error { get; private init; }
    public ReleaseInfoDto? Release { get; private init; }

    public static UpdateCheckResult UpToDate() => new() { CheckedSuccessfully = true, UpdateAvailable = false };
    public static UpdateCheckResult Available(ReleaseInfoDto release) => new()
    {
        CheckedSuccessfully = true,
        UpdateAvailable = true,
        Release = release
    };
    public static UpdateCheckResult Unavailable(string error) => new() { CheckedSuccessfully = false, Error = error };
}

public sealed class UpdateCheckResponse
{
    [JsonPropertyName("updateAvailable")]
    public bool UpdateAvailable { get; set; }

    [JsonPropertyName("release")]
    public ReleaseInfoDto? Release { get; set; }
}

public sealed class ReleaseInfoDto
{
    [JsonPropertyName("productCode")]
    public string ProductCode { get; set; } = string.Empty;

    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("platform")]
    public string Platform { get; set; } = string.Empty;

    [JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; set; } = string.Empty;

    [JsonPropertyName("releaseNotes")]
    public string? ReleaseNotes { get; set; }

    [JsonPropertyName("mandatory")]
    public bool Mandatory { get; set; }

    [JsonPropertyName("publishedAt")]
    public string? PublishedAt { get; set; }

    [JsonPropertyName("updateAvailable")]
    public bool UpdateAvailable { get; set; }
}
