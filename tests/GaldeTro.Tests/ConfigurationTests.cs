/*
 * Tests ConfigurationExporter in three cases: a full export read back by import, files that are
 * not a configuration at all, and files with some settings sections left out. Every file is
 * written under DataDir from DataFolderTest.
 */
using GaldeTro.Helpers;
using GaldeTro.Models;
using GaldeTro.Settings;

namespace GaldeTro.Tests;

public class ConfigurationTests : DataFolderTest
{
    [Fact]
    public async Task ExportThenImport_GivesSamePresetsPlaylistAndSettings()
    {
        var path = Path.Combine(DataDir, "new", "settings.json");
        await ConfigurationExporter.ExportConfigurationAsync(path,
            new[] { new CustomPreset("Charla", TimeSpan.FromMinutes(25)) },
            new[] { new TimerItem("Intro", 1, 2, 3) { IsCompleted = true, IsRenaming = true } },
            new RemoteControlSettings { Host = "0.0.0.0", Port = 9090 },
            new RemoteDisplaySettings { IsEnabled = true, RefreshIntervalMs = 500, BackgroundColor = "#112233" },
            new ExtendedDisplaySettings { StartInCountUpMode = true, DangerTextColor = "#ABCDEF" });

        var data = await ConfigurationExporter.ImportConfigurationAsync(path);

        var preset = Assert.Single(data.CustomPresets);
        Assert.Equal(("Charla", TimeSpan.FromMinutes(25)), (preset.Name, preset.Duration));
        var item = Assert.Single(data.Playlist);
        // TimerItem("Intro", 1, 2, 3) is 1 h 2 min 3 s. IsCompleted survives the round trip, while
        // IsRenaming, set true before export, comes back false.
        Assert.Equal(("Intro", new TimeSpan(1, 2, 3), true, false), (item.Name, item.Duration, item.IsCompleted, item.IsRenaming));
        Assert.Equal(("0.0.0.0", 9090), (data.RemoteControlSettings!.Host, data.RemoteControlSettings.Port));
        Assert.Equal((true, 500, "#112233"), (data.RemoteDisplaySettings!.IsEnabled, data.RemoteDisplaySettings.RefreshIntervalMs, data.RemoteDisplaySettings.BackgroundColor));
        Assert.Equal((true, "#ABCDEF"), (data.ExtendedDisplaySettings!.StartInCountUpMode, data.ExtendedDisplaySettings.DangerTextColor));
    }

    /// <summary>
    /// Plain text, and JSON holding only a Playlist, both fail with the same exception type and
    /// message.
    /// </summary>
    [Theory]
    [InlineData("esto no es JSON")]
    [InlineData("{ \"Playlist\": [] }")]
    public async Task Import_FileThatIsNotAConfiguration_Throws(string content)
    {
        var path = Path.Combine(DataDir, "broken.json");
        await File.WriteAllTextAsync(path, content);

        // ThrowsAsync passes only on exactly InvalidDataException, not on a subclass.
        var ex = await Assert.ThrowsAsync<InvalidDataException>(() => ConfigurationExporter.ImportConfigurationAsync(path));
        Assert.Equal("El archivo no contiene una configuración válida de GaldeTro.", ex.Message);
    }

    [Fact]
    public async Task Import_MissingSettingsPart_IsNull()
    {
        var path = Path.Combine(DataDir, "partial.json");
        // Only Port is given for remote control, and both display sections are absent.
        await File.WriteAllTextAsync(path, "{ \"CustomPresets\": [], \"Playlist\": [], \"RemoteControlSettings\": { \"Port\": 7000 } }");

        var data = await ConfigurationExporter.ImportConfigurationAsync(path);

        Assert.Equal(7000, data.RemoteControlSettings!.Port);
        // Absent sections come back null rather than as default objects, so callers of the import
        // must check them.
        Assert.Null(data.RemoteDisplaySettings);
        Assert.Null(data.ExtendedDisplaySettings);
    }
}
