/*
 * Tests LicenseService and LicenseGateService without a network. FakeHandler answers every request
 * through _server, which each test swaps to change what the server says, and TestClock lets a test
 * move time forward. The gate is checked against a live server list, an unreachable server with a
 * cached result, and an HTTP error status. Activation runs through the view model of
 * LicenseGateWindow, and revoke is checked when the server refuses it.
 */
using System.Net;
using System.Net.Http.Json;
using Avalonia.Headless.XUnit;
using GaldeTro.Models;
using GaldeTro.Services;
using GaldeTro.ViewModels;
using GaldeTro.Views;

namespace GaldeTro.Tests;

/// <summary>Answers every request with the test's own function.</summary>
internal sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    /// <summary>
    /// Runs the function synchronously and returns an already completed task; the cancellation
    /// token is not consulted.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
        Task.FromResult(answer(request));

    public static HttpResponseMessage Json(HttpStatusCode code, object body) => new(code) { Content = JsonContent.Create(body) };
}

public class LicenseTests : DataFolderTest
{
    private sealed class TestClock : TimeProvider
    {
        /// <summary>
        /// Public field so a test can set the time directly; the service reads it through
        /// GetUtcNow.
        /// </summary>
        public DateTimeOffset Now = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private readonly TestClock _clock = new();
    private readonly LicenseService _service;
    private readonly LicenseGateService _gate;
    /// <summary>
    /// The default answer is a lost connection. The handler built in the constructor calls _server
    /// on each request, so reassigning it changes the answers mid-test.
    /// </summary>
    private Func<HttpResponseMessage> _server = () => throw new HttpRequestException("sin conexión");

    public LicenseTests()
    {
        _service = new LicenseService(new HttpClient(new FakeHandler(_ => _server())), "http://licencias.test/", "", _clock);
        _gate = new LicenseGateService(_service);
    }

    public override void Dispose() { _service.Dispose(); base.Dispose(); }

    /// <summary>
    /// Defaults to an active licence bound to this machine, so a test overrides only the property
    /// it wants to fail.
    /// </summary>
    private LicenseInfo License(LicenseStatus status = LicenseStatus.Active, string? fingerprint = null) => new()
    {
        Id = Guid.NewGuid(), LicenseKey = "ABCD-1234-EFGH", Status = status,
        MachineFingerprint = fingerprint ?? _service.MachineFingerprint
    };

    private void ServerLists(params LicenseInfo[] licenses) => _server = () => FakeHandler.Json(HttpStatusCode.OK, licenses);

    [Fact]
    public async Task Gate_SyncWithoutActiveLicenceForThisMachine_IsLocked()
    {
        var expired = License();
        expired.ExpiresAt = _clock.Now.AddDays(-1);
        // Three licences, each ruled out one way: suspended, bound to another machine, and expired
        // a day before the clock. The server did answer, so the lock is not an offline expiry.
        ServerLists(License(LicenseStatus.Suspended), License(fingerprint: "OTRO-EQUIPO"), expired);

        var state = await _gate.EvaluateAsync();

        Assert.False(state.CanUseApp);
        Assert.True(state.RequiresGateDialog);
        Assert.False(state.IsOfflineValidationExpired);
    }

    [Fact]
    public async Task Gate_ServerUnreachable_CacheValidForSevenDaysSinceLastSync()
    {
        ServerLists(License());
        Assert.True((await _gate.EvaluateAsync()).CanUseApp);
        _server = () => throw new HttpRequestException("sin conexión");

        // Six days after the last successful sync the cached result still grants access. Two more
        // days make eight, past the seven-day window, so the gate locks with the offline flag set.
        _clock.Now = _clock.Now.AddDays(6);
        Assert.Equal(LicenseAccessKind.Ok, (await _gate.EvaluateAsync()).Kind);

        _clock.Now = _clock.Now.AddDays(2);
        var state = await _gate.EvaluateAsync();
        Assert.Equal(LicenseAccessKind.Locked, state.Kind);
        Assert.True(state.IsOfflineValidationExpired);
    }

    [Fact]
    public async Task Gate_ServerErrorStatus_IsLockedNotOffline()
    {
        ServerLists(License());
        await _gate.EvaluateAsync();
        // An error status is an answer, not a lost connection, so the fresh cache does not apply
        // and the lock has no offline flag.
        _server = () => new HttpResponseMessage(HttpStatusCode.InternalServerError);

        var state = await _gate.EvaluateAsync();

        Assert.Equal(LicenseAccessKind.Locked, state.Kind);
        Assert.False(state.IsOfflineValidationExpired);
    }

    private async Task<(LicenseGateWindow, LicenseManagementViewModel)> ActivateThroughGate()
    {
        // Shown so the tests can check IsVisible afterwards; the view model is taken from
        // DataContext to fill the form and run the command.
        var window = new LicenseGateWindow(_service, new LicenseAccessState { Kind = LicenseAccessKind.Locked });
        window.Show();
        var vm = (LicenseManagementViewModel)window.DataContext!;
        vm.ActivationEmail = "ana@ejemplo.com";
        vm.ActivationKey = "ABCD-1234-EFGH";
        await vm.ActivateLicenseCommand.ExecuteAsync(null);
        return (window, vm);
    }

    [AvaloniaFact]
    public async Task GateWindow_ActivationAccepted_UnlocksAndCachesLicence()
    {
        var license = License();
        _server = () => FakeHandler.Json(HttpStatusCode.OK, new { isValid = true, message = "Activada", license });

        var (window, _) = await ActivateThroughGate();

        Assert.True(window.WasUnlocked);
        Assert.False(window.IsVisible);
        Assert.Equal(license.Id, Assert.Single(await _service.GetLocalLicensesAsync()).Id);
    }

    [AvaloniaFact]
    public async Task GateWindow_ActivationRefused_ShowsServerMessageAndStaysLocked()
    {
        _server = () => FakeHandler.Json(HttpStatusCode.Forbidden, new { isValid = false, message = "Clave no válida." });

        var (window, vm) = await ActivateThroughGate();

        Assert.Equal("Clave no válida.", vm.StatusMessage);
        Assert.False(window.WasUnlocked);
        // A refused activation leaves the window open, so the test closes it.
        Assert.True(window.IsVisible);
        window.Close();
    }

    [Fact]
    public async Task Revoke_ServerAnswersError_IsFalseAndKeepsLocalCopy()
    {
        var license = License();
        ServerLists(license);
        // Fills the local copy from the server list before the revoke is refused.
        await _service.GetLicensesAsync(false);
        _server = () => new HttpResponseMessage(HttpStatusCode.NotFound);

        Assert.False(await _service.RevokeLicenseAsync(license.Id));
        Assert.Single(await _service.GetLocalLicensesAsync());
    }
}
