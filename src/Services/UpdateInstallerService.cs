/*
 * Downloads a release's installer into a temporary folder and reports percent progress, then
 * launches it in a platform-specific way and shuts the app down. DownloadApplyAndRestartAsync
 * chains the two steps. ApplyAndRestart can also be called alone with the path of an earlier
 * download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace GaldeTro.Services;

public sealed class UpdateInstallerService
{
    private readonly HttpClient _httpClient;

    public UpdateInstallerService(HttpClient? httpClient = null)
    {
        // The 30-minute timeout applies only to the client created here; a supplied client keeps
        // its own timeout.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
    }

    public async Task<string> DownloadInstallerAsync(
        ReleaseInfoDto release,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(release.DownloadUrl))
            throw new InvalidOperationException("La actualización no tiene URL de descarga.");

        var folder = Path.Combine(Path.GetTempPath(), "GaldeTro", "updates");
        Directory.CreateDirectory(folder);
        var extension = GetInstallerExtension(release.DownloadUrl);
        // For version "1.2.3" and a URL ending in ".exe", the file is GaldeTroSetup-1.2.3.exe. A
        // later download of the same version overwrites it.
        var fileName = $"GaldeTroSetup-{SanitizeVersion(release.Version)}{extension}";
        var destinationPath = Path.Combine(folder, fileName);

        // Reading the headers first lets the body be streamed in chunks, and that is what makes
        // the progress reports possible.
        using var response = await _httpClient.GetAsync(release.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var total = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using var target = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);

        var buffer = new byte[81920];
        long readTotal = 0;
        int read;
        while ((read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            readTotal += read;
            // Progress is reported only when the length is known and positive, so 40960 of 81920
            // bytes reports 50. Without a length, only the final 100 is sent.
            if (total is > 0)
                progress?.Report(Math.Clamp(100.0 * readTotal / total.Value, 0, 100));
        }

        progress?.Report(100);
        return destinationPath;
    }

    public void ApplyAndRestart(string installerPath)
    {
        if (!File.Exists(installerPath))
            throw new FileNotFoundException("No se encontró el instalador descargado.", installerPath);

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            LaunchWindowsSilentInstaller(installerPath);
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            Process.Start(new ProcessStartInfo { FileName = "open", ArgumentList = { installerPath }, UseShellExecute = false });
        else
            Process.Start(new ProcessStartInfo { FileName = installerPath, UseShellExecute = true });

        // If launching throws, for example when the elevation prompt is declined, the exception
        // propagates before this call and the app keeps running.
        ShutdownApplication();
    }

    public async Task DownloadApplyAndRestartAsync(
        ReleaseInfoDto release,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var path = await DownloadInstallerAsync(release, progress, cancellationToken).ConfigureAwait(false);
        ApplyAndRestart(path);
    }

    private static void LaunchWindowsSilentInstaller(string installerPath)
    {
        const string silentArgs = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS";
        // The runas verb requests elevation. The switches ask the installer to run without dialogs
        // and to close and restart running applications itself.
        Process.Start(new ProcessStartInfo
        {
            FileName = installerPath,
            Arguments = silentArgs,
            UseShellExecute = true,
            Verb = "runas"
        });
    }

    private static void ShutdownApplication()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Shutdown is posted to the UI thread because this can run on a pool thread after the
            // ConfigureAwait(false) awaits in DownloadApplyAndRestartAsync.
            Dispatcher.UIThread.Post(() => desktop.Shutdown());
            return;
        }

        Environment.Exit(0);
    }

    private static string GetInstallerExtension(string downloadUrl)
    {
        try
        {
            // The query string is excluded, so a URL ending in "setup.dmg?x=1" gives ".dmg". If
            // Uri rejects the URL or it has no extension, the platform default below is used.
            var ext = Path.GetExtension(new Uri(downloadUrl).AbsolutePath);
            if (!string.IsNullOrWhiteSpace(ext))
                return ext;
        }
        catch
        {
            // ignored
        }

        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? ".dmg" : ".exe";
    }

    private static string SanitizeVersion(string version)
    {
        foreach (var c in Path.GetInvalidFileNameChars())
            version = version.Replace(c, '_');
        // Invalid file name characters become underscores, so "1.0/beta" gives "1.0_beta", and a
        // blank version gives "latest".
        return string.IsNullOrWhiteSpace(version) ? "latest" : version.Trim();
    }
}
