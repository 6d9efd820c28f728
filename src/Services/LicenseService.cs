using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GaldeTro.Helpers;
using GaldeTro.Models;
using GaldeTro.Platform;

namespace GaldeTro.Services;

/// <summary>
/// Respuesta del servidor a una activación.
/// </summary>
public sealed class LicenseActivationResult
{
    [JsonPropertyName("isValid")]
    public bool IsValid { get; init; }

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("license")]
    public LicenseInfo? License { get; init; }
}

/// <summary>
/// Talks to the licence server and keeps a local copy of the licences (security/licenses.dat,
/// protected with the platform's data protection) for the offline check of the gate.
/// </summary>
public sealed class LicenseService : IDisposable
{
    private const string ApiTokenHeader = "X-GaldeTro-Token";
    private const string ProductCode = "galdetro";
    private const string CacheFileName = "licenses.dat";

    private readonly HttpClient _httpClient;
    private readonly IDataProtection _protection = PlatformServices.CreateDataProtection();

    public LicenseService(HttpClient? httpClient = null, string? apiBaseUrl = null, string? apiToken = null, TimeProvider? clock = null)
    {
        _httpClient = httpClient ?? new HttpClient();
        Clock = clock ?? TimeProvider.System;

        var baseUrl = apiBaseUrl ?? LicenseApiConfig.BaseUrl;
        if (!baseUrl.EndsWith('/')) baseUrl += "/";
        if (_httpClient.BaseAddress is null) _httpClient.BaseAddress = new Uri(baseUrl);
        apiToken ??= LicenseApiConfig.ApiToken;
        if (!string.IsNullOrWhiteSpace(apiToken))
        {
            _httpClient.DefaultRequestHeaders.Remove(ApiTokenHeader);
            _httpClient.DefaultRequestHeaders.Add(ApiTokenHeader, apiToken);
        }
    }

    internal TimeProvider Clock { get; }

    /// <summary>
    /// SHA-256 del nombre del equipo, el usuario y el sistema operativo.
    /// </summary>
    public string MachineFingerprint { get; } = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        $"{Environment.MachineName}|{Environment.UserName}|{System.Runtime.InteropServices.RuntimeInformation.OSDescription}")));

    private static string CachePath => Path.Combine(AppPaths.SecurityDirectory, CacheFileName);

    public async Task<LicenseActivationResult> ActivateLicenseAsync(string email, string key, CancellationToken ct = default)
    {
        var request = new
        {
            email = email.Trim(),
            licenseKey = key.Trim(),
            productCode = ProductCode,
            machineFingerprint = MachineFingerprint
        };
        using var response = await _httpClient.PostAsJsonAsync("licenses/activate", request, ct);
        LicenseActivationResult? result = null;
        try
        {
            result = await response.Content.ReadFromJsonAsync<LicenseActivationResult>(ct);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            // Cuerpo sin JSON: se usa el mensaje genérico de abajo.
        }

        if (!response.IsSuccessStatusCode)
        {
            var message = string.IsNullOrWhiteSpace(result?.Message)
                ? $"El servidor rechazó la activación (HTTP {(int)response.StatusCode})."
                : result.Message;
            return new LicenseActivationResult { IsValid = false, Message = message };
        }

        result ??= new LicenseActivationResult { Message = "Respuesta vacía del servidor de licencias." };
        if (result.IsValid && result.License != null)
        {
            var cache = LoadCache();
            cache.Licenses.RemoveAll(l => l.Id == result.License.Id);
            cache.Licenses.Add(result.License);
            SaveCache(cache);
        }
        return result;
    }

    /// <summary>
    /// Sincroniza con el servidor; el resultado sustituye la copia local. Lanza HttpRequestException
    /// (con StatusCode si el servidor respondió) cuando no se puede sincronizar.
    /// </summary>
    public async Task<IReadOnlyList<LicenseInfo>> GetLicensesAsync(bool includeRevoked, CancellationToken ct = default)
    {
        var url = $"licenses?productCode={Uri.EscapeDataString(ProductCode)}" +
                  $"&machineFingerprint={Uri.EscapeDataString(MachineFingerprint)}" +
                  $"&includeRevoked={(includeRevoked ? "true" : "false")}";
        using var response = await _httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(
                $"El servidor de licencias respondió HTTP {(int)response.StatusCode}.", null, response.StatusCode);

        var licenses = await response.Content.ReadFromJsonAsync<List<LicenseInfo>>(ct) ?? [];
        SaveCache(new LicenseCache { Licenses = licenses, LastSyncUtc = Clock.GetUtcNow() });
        return licenses;
    }

    public Task<IReadOnlyList<LicenseInfo>> GetLocalLicensesAsync() =>
        Task.FromResult<IReadOnlyList<LicenseInfo>>(LoadCache().Licenses);

    public async Task<bool> RevokeLicenseAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            using var response = await _httpClient.PostAsync($"licenses/{id}/revoke", null, ct);
            if (!response.IsSuccessStatusCode)
                return false;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            AppLogger.Warning("No se pudo revocar la licencia", ex);
            return false;
        }

        var cache = LoadCache();
        cache.Licenses.RemoveAll(l => l.Id == id);
        SaveCache(cache);
        return true;
    }

    internal LicenseCache LoadCache()
    {
        try
        {
            if (!File.Exists(CachePath))
                return new LicenseCache();
            var json = _protection.Unprotect(File.ReadAllBytes(CachePath));
            return JsonSerializer.Deserialize<LicenseCache>(json) ?? new LicenseCache();
        }
        catch (Exception ex)
        {
            AppLogger.Warning("No se pudo leer la copia local de licencias", ex);
            return new LicenseCache();
        }
    }

    private void SaveCache(LicenseCache cache)
    {
        try
        {
            File.WriteAllBytes(CachePath, _protection.Protect(JsonSerializer.SerializeToUtf8Bytes(cache)));
        }
        catch (Exception ex)
        {
            AppLogger.Warning("No se pudo guardar la copia local de licencias", ex);
        }
    }

    public void Dispose() => _httpClient.Dispose();
}

internal sealed class LicenseCache
{
    public List<LicenseInfo> Licenses { get; set; } = [];
    public DateTimeOffset? LastSyncUtc { get; set; }
}
