namespace GaldeTro.Services;

public enum LicenseAccessKind
{
    Ok,
    Locked
}

/// <summary>
/// Resultado de evaluar la licencia: si la app puede usarse y el mensaje que se muestra al usuario.
/// </summary>
public sealed class LicenseAccessState
{
    public LicenseAccessKind Kind { get; init; }
    public string Message { get; init; } = string.Empty;
    public bool IsOfflineValidationExpired { get; init; }
    public bool CanUseApp => Kind == LicenseAccessKind.Ok;
    public bool RequiresGateDialog => !CanUseApp;
}
