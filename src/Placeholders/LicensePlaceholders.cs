// PLACEHOLDER: replaced by the licence work (issue 6); deleted when the real types land.
using GaldeTro.Models;
using Avalonia.Controls;
namespace GaldeTro.Services
{
    public sealed class LicenseActivationResult
    {
        public bool IsValid { get; init; }
        public string Message { get; init; } = string.Empty;
        public LicenseInfo? License { get; init; }
    }
    public sealed class LicenseService : IDisposable
    {
        public LicenseService(HttpClient? httpClient = null) { }
        public Task<LicenseActivationResult> ActivateLicenseAsync(string email, string key, CancellationToken ct = default) => throw new NotImplementedException();
        public Task<IReadOnlyList<LicenseInfo>> GetLicensesAsync(bool includeRevoked, CancellationToken ct = default) => throw new NotImplementedException();
        public Task<IReadOnlyList<LicenseInfo>> GetLocalLicensesAsync() => throw new NotImplementedException();
        public Task<bool> RevokeLicenseAsync(Guid id, CancellationToken ct = default) => throw new NotImplementedException();
        public void Dispose() { }
    }
    public sealed class LicenseGateService
    {
        public LicenseGateService(LicenseService service) { }
        public Task<LicenseAccessState> EvaluateAsync(CancellationToken ct = default) => throw new NotImplementedException();
    }
}
namespace GaldeTro.Views
{
    public class LicenseGateWindow : Window
    {
        public LicenseGateWindow(GaldeTro.Services.LicenseService s, GaldeTro.Services.LicenseAccessState st) { }
        public bool WasUnlocked { get; private set; }
    }
    public class LicenseManagementWindow : Window
    {
        public LicenseManagementWindow(GaldeTro.Services.LicenseService s, LicenseManagementTab tab) { }
    }
}
