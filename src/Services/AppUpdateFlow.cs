using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using GaldeTro.Helpers;
using GaldeTro.Localization;
using GaldeTro.ViewModels;

namespace GaldeTro.Services;

/// <summary>
/// Comprobación de actualizaciones desde el menú y descarga e instalación de una versión nueva.
/// </summary>
public static class AppUpdateFlow
{
    private const string Title = "Actualizaciones";

    /// <param name="checker">The service to ask; a new one (disposed here) when null.</param>
    public static async Task CheckFromMenuAsync(Window owner, UpdateCheckService? checker = null)
    {
        var ownChecker = checker is null;
        checker ??= new UpdateCheckService();
        try
        {
            var result = await checker.CheckForUpdatesAsync();
            if (!result.CheckedSuccessfully)
            {
                NotificationService.ShowWarning($"No se pudo comprobar si hay actualizaciones.\n\n{result.Error}", Title);
                return;
            }

            if (!result.UpdateAvailable || result.Release is null)
            {
                NotificationService.ShowInfo(
                    $"GaldeTro está actualizado. Versión instalada: {AppVersionInfo.InformationalVersion}.", Title);
                return;
            }

            var release = result.Release;
            if (owner.DataContext is MainViewModel vm)
            {
                vm.ApplyUpdateAvailability(release);
            }

            // La misma pregunta que la comprobación al arrancar (MainWindow.CheckForUpdatesAsync).
            var notes = string.IsNullOrWhiteSpace(release.ReleaseNotes) ? string.Empty : $"\n\n{release.ReleaseNotes}";
            var shouldDownload = await NotificationService.ShowQuestionAsync(
                string.Format(
                    LocalizationManager.Instance.GetString("Update.AvailableMessage"),
                    release.Version,
                    AppVersionInfo.InformationalVersion) + notes,
                LocalizationManager.Instance.GetString("Update.AvailableTitle"));

            if (shouldDownload)
            {
                await DownloadAndInstallAsync(release, owner);
            }
        }
        finally
        {
            if (ownChecker) checker.Dispose();
        }
    }

    /// <summary>
    /// Downloads the installer with its progress in the owner's status line, then launches it and
    /// closes the app. Any failure is shown to the user and the app stays open.
    /// </summary>
    public static async Task DownloadAndInstallAsync(ReleaseInfoDto release, Window owner)
    {
        var vm = owner.DataContext as MainViewModel;
        // Progress<T> posts its reports to the UI thread it was created on.
        var progress = new Progress<double>(percent =>
        {
            if (vm != null) vm.UpdateStatusText = $"Descargando actualización {release.Version}... {percent:0}%";
        });

        try
        {
            await new UpdateInstallerService().DownloadApplyAndRestartAsync(release, progress);
        }
        catch (Exception ex)
        {
            AppLogger.Error("Error al descargar o instalar la actualización", ex);
            if (vm != null) vm.UpdateStatusText = $"No se pudo instalar la actualización {release.Version}";
            NotificationService.ShowError($"No se pudo instalar la actualización: {ex.Message}", "Error de actualización");
        }
    }
}
