/*
 * Drives the license screen: it holds the activation email and key, the license list and a status
 * message, and exposes activate, refresh and revoke as async commands. Each command marks the view
 * model busy, calls LicenseService, updates the list and message, and clears busy in a finally
 * block. The constructor does not load anything, so InitializeAsync must be called to fill the
 * list. Whether activation can run depends on IsBusy and both fields being non-blank, so every
 * change to those re-raises the command's CanExecuteChanged.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Models;
using GaldeTro.Services;

namespace GaldeTro.ViewModels;

public sealed partial class LicenseManagementViewModel : ObservableObject
{
    private readonly LicenseService _licenseService;

    [ObservableProperty]
    private string activationEmail = string.Empty;

    [ObservableProperty]
    private string activationKey = string.Empty;

    [ObservableProperty]
    private string statusMessage = string.Empty;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private int selectedTabIndex;

    public ObservableCollection<LicenseInfo> Licenses { get; } = [];

    public IAsyncRelayCommand ActivateLicenseCommand { get; }
    public IAsyncRelayCommand RefreshLicensesCommand { get; }
    public IAsyncRelayCommand<LicenseInfo> RevokeLicenseCommand { get; }

    public LicenseManagementViewModel(
        LicenseService licenseService,
        LicenseManagementTab initialTab = LicenseManagementTab.Activation)
    {
        _licenseService = licenseService;
        // The enum's numeric value is used directly as the tab index.
        SelectedTabIndex = (int)initialTab;

        ActivateLicenseCommand = new AsyncRelayCommand(ActivateLicenseAsync, CanActivateLicense);
        RefreshLicensesCommand = new AsyncRelayCommand(LoadLicensesAsync);
        // Revoke's can-execute only checks that a license was passed.
        RevokeLicenseCommand = new AsyncRelayCommand<LicenseInfo>(RevokeLicenseAsync, license => license != null);
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await LoadLicensesAsync(cancellationToken);
    }

    private bool CanActivateLicense()
    {
        return !IsBusy
            && !string.IsNullOrWhiteSpace(ActivationEmail)
            && !string.IsNullOrWhiteSpace(ActivationKey);
    }

    private async Task ActivateLicenseAsync(CancellationToken cancellationToken)
    {
        // Repeats the guard so a direct call with blank fields or while busy does nothing.
        if (!CanActivateLicense())
        {
            return;
        }

        SetBusy(true);

        try
        {
            StatusMessage = "Validando licencia...";

            var result = await _licenseService.ActivateLicenseAsync(ActivationEmail, ActivationKey, cancellationToken);

            StatusMessage = result.Message;

            // A result counts only when it is valid and carries a license; otherwise the service's
            // message is shown and the list is left alone.
            if (result.IsValid && result.License != null)
            {
                UpsertLicense(result.License);
                // Only the key is cleared, which also disables activation through
                // OnActivationKeyChanged; the email stays for the next activation.
                ActivationKey = string.Empty;
                SelectedTabIndex = (int)LicenseManagementTab.Management;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error durante la activación: {ex.Message}";
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task LoadLicensesAsync(CancellationToken cancellationToken = default)
    {
        SetBusy(true);

        try
        {
            var licenses = await _licenseService.GetLicensesAsync(false, cancellationToken);

            Licenses.Clear();
            // The list is rebuilt in full, newest IssuedAt first.
            foreach (var license in licenses.OrderByDescending(l => l.IssuedAt))
            {
                Licenses.Add(license);
            }

            // Two suspended and none active or pending gives the "desactivada(s)" message; one
            // active plus two suspended falls back to the total count, 3.
            var active = licenses.Count(l =>
                l.Status is
                    LicenseStatus.Active
                    or LicenseStatus.Pending);
            var suspended = licenses.Count(l => l.Status == LicenseStatus.Suspended);
            StatusMessage = suspended > 0 && active == 0
                ? $"Sincronizado: {suspended} licencia(s) desactivada(s) en el servidor."
                : $"Licencias sincronizadas ({Licenses.Count}).";
        }
        catch (Exception ex)
        {
            // Fallback: mostrar copia local cuando no hay conexión
            try
            {
                // If this local read also throws, the list keeps its earlier contents, because
                // Clear runs only after the await.
                var localLicenses = await _licenseService.GetLocalLicensesAsync();
                Licenses.Clear();
                foreach (var license in localLicenses.OrderByDescending(l => l.IssuedAt))
                {
                    Licenses.Add(license);
                }
                StatusMessage = $"Sin conexión. Mostrando copia local ({Licenses.Count}): {ex.Message}";
            }
            catch
            {
                // Reports the server error, not the local one.
                StatusMessage = $"No se pudieron sincronizar las licencias: {ex.Message}";
            }
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task RevokeLicenseAsync(LicenseInfo? license, CancellationToken cancellationToken)
    {
        if (license == null)
        {
            return;
        }

        SetBusy(true);

        try
        {
            // On false the list is unchanged; on success the item is removed by reference.
            var success = await _licenseService.RevokeLicenseAsync(license.Id, cancellationToken);
            if (success)
            {
                Licenses.Remove(license);
                StatusMessage = "Licencia revocada correctamente.";
            }
            else
            {
                StatusMessage = "No se pudo revocar la licencia. Verifica tu conexión.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error al revocar la licencia: {ex.Message}";
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void UpsertLicense(LicenseInfo license)
    {
        // Matching is by Id, so a replaced license keeps its position, while a new one goes to the
        // top to fit the newest-first order.
        var existing = Licenses.FirstOrDefault(l => l.Id == license.Id);
        if (existing != null)
        {
            var index = Licenses.IndexOf(existing);
            Licenses[index] = license;
        }
        else
        {
            Licenses.Insert(0, license);
        }
    }

    private void SetBusy(bool value)
    {
        IsBusy = value;
        // Activation's can-execute reads IsBusy, so it must be re-evaluated whenever busy changes.
        ActivateLicenseCommand.NotifyCanExecuteChanged();
    }

    partial void OnActivationEmailChanged(string value)
    {
        ActivateLicenseCommand.NotifyCanExecuteChanged();
    }

    partial void OnActivationKeyChanged(string value)
    {
        ActivateLicenseCommand.NotifyCanExecuteChanged();
    }
}
