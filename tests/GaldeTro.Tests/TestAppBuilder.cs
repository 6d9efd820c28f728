/*
 * Starts the Avalonia app on the headless platform for AvaloniaFact tests and runs tests one at a
 * time, because the data folder override is a static setting. Each DataFolderTest instance points
 * that override at a new temp folder and clears it on dispose.
 */
using Avalonia;
using Avalonia.Headless;
using GaldeTro.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GaldeTro.Tests;

public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Each test class gets its own data folder through AppPaths.SetDataDirectoryOverride.
/// </summary>
public abstract class DataFolderTest : IDisposable
{
    /// <summary>
    /// A GUID in "N" format gives every instance its own folder name.
    /// </summary>
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "galdetro-tests", Guid.NewGuid().ToString("N"));

    protected DataFolderTest()
    {
        Directory.CreateDirectory(DataDir);
        GaldeTro.Helpers.AppPaths.SetDataDirectoryOverride(DataDir);
    }

    public virtual void Dispose()
    {
        GaldeTro.Helpers.AppPaths.SetDataDirectoryOverride(null);
        // An IOException while deleting, such as from a file still in use, is ignored so that
        // cleanup cannot fail a test.
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
