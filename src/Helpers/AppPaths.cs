using System;
using System.IO;
using System.Linq;

namespace GaldeTro.Helpers;

/// <summary>
/// Centralizes application path resolution, including user data and content assets.
/// </summary>
public static class AppPaths
{
    private static string? _dataDirectoryOverride;

    /// <summary>
    /// Gets the root directory where writable application data should live.
    /// </summary>
    public static string DataDirectory
    {
        get
        {
            // The override is returned as given; no directory is created here.
            if (_dataDirectoryOverride != null)
            {
                return _dataDirectoryOverride;
            }

            // AppLogger builds its folder from ApplicationData directly, so the override does not
            // move the logs.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, "GaldeTro");
        }
    }

    /// <summary>
    /// Builds a path within the primary data directory.
    /// </summary>
    public static string GetFile(string fileName) => Path.Combine(DataDirectory, fileName);

    /// <summary>
    /// Gets or creates the directory that stores security/config material.
    /// </summary>
    public static string SecurityDirectory
    {
        // Created on every read; CreateDirectory does nothing when the folder exists.
        get
        {
            var dir = Path.Combine(DataDirectory, "security");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Resolves an asset path located under the application base directory (web assets, fonts, etc.).
    /// </summary>
    public static string GetContentPath(params string[] relativeParts)
    {
        // GetContentPath("fonts", "a.ttf") gives BaseDirectory/fonts/a.ttf; with no parts it
        // returns BaseDirectory. A rooted part discards everything before it.
        return Path.Combine(
            new[] { AppContext.BaseDirectory }.Concat(relativeParts).ToArray());
    }

    /// <summary>
    /// Overrides the data directory, mostly for tests or alternate deployments.
    /// </summary>
    public static void SetDataDirectoryOverride(string? path)
    {
        _dataDirectoryOverride = path;
    }
}
