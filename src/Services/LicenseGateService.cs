using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GaldeTro.Helpers;
using GaldeTro.Models;

namespace GaldeTro.Services;

/// <summary>
/// Decide si la app puede usarse. Con servidor: hace falta una licencia activa para este equipo.
/// Sin servidor: decide la copia local, válida durante 7 días desde la última sincronización.
/// </summary>
public sealed class LicenseGateService
{
    private static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(7);
    private readonly LicenseService _service;

    public LicenseGateService(LicenseService service)
    {
        _service = service;
    }

    public async Task<LicenseAccessState> EvaluateAsync(CancellationToken ct = default)
    {
        try
        {
            var licenses = await _service.GetLicensesAsync(false, ct);
            return HasUsableLicense(licenses)
                ? Ok("Licencia activa.")
                : Locked("No hay ninguna licencia activa para este equipo. Activa una licencia para continuar.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode is not null)
        {
            // El servidor respondió: es una respuesta, no un fallo de conexión.
            AppLogger.Warning("El servidor de licencias respondió con error", ex);
            return Locked($"El servidor de licencias no validó la licencia (HTTP {(int)ex.StatusCode}). Activa una licencia para continuar.");
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
        {
            AppLogger.Warning("Servidor de licencias no disponible; se usa la copia local", ex);
            return EvaluateOffline();
        }
        catch (Exception ex)
        {
            // Cualquier otro fallo deja la app bloqueada.
            AppLogger.Error("Error al validar la licencia", ex);
            return Locked($"No se pudo validar la licencia: {ex.Message}");
        }
    }

    private LicenseAccessState EvaluateOffline()
    {
        var cache = _service.LoadCache();
        if (!HasUsableLicense(cache.Licenses))
            return Locked("No se pudo contactar con el servidor de licencias y no hay ninguna licencia válida en este equipo.");

        if (cache.LastSyncUtc is null || _service.Clock.GetUtcNow() - cache.LastSyncUtc.Value > OfflineGracePeriod)
        {
            return new LicenseAccessState
            {
                Kind = LicenseAccessKind.Locked,
                IsOfflineValidationExpired = true,
                Message = "La licencia lleva más de 7 días sin validarse con el servidor. Conéctate a Internet para continuar."
            };
        }

        return Ok("Licencia válida (sin conexión con el servidor).");
    }

    private bool HasUsableLicense(IEnumerable<LicenseInfo> licenses)
    {
        var now = _service.Clock.GetUtcNow();
        return licenses.Any(l =>
            l.Status == LicenseStatus.Active
            && !l.IsExpired(now)
            && string.Equals(l.MachineFingerprint, _service.MachineFingerprint, StringComparison.OrdinalIgnoreCase));
    }

    private static LicenseAccessState Ok(string message) => new() { Kind = LicenseAccessKind.Ok, Message = message };

    private static LicenseAccessState Locked(string message) => new() { Kind = LicenseAccessKind.Locked, Message = message };
}
