/*
 * Tests MainViewModel with its real timer under the Avalonia headless runner. It covers counting
 * to zero, overtime, count-up mode, pause and reset, parsing of time adjustments, and playlist
 * navigation. Finished runs are read back from UsageStatistics. A second MainViewModel built on
 * the same test data folder shows what the first one saved.
 */
using Avalonia.Headless.XUnit;
using GaldeTro.Helpers;
using GaldeTro.Models;
using GaldeTro.Settings;
using GaldeTro.ViewModels;

namespace GaldeTro.Tests;

public class MainViewModelTests : DataFolderTest
{
    private readonly MainViewModel _vm;

    // Built after DataFolderTest has moved the data folder, so it never reads the user's settings.
    public MainViewModelTests() => _vm = new MainViewModel();

    public override void Dispose()
    {
        _vm.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Polls every 50 ms until the condition holds or time runs out. A timeout returns quietly, so
    /// the assertion after the call is what fails.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition, double seconds = 5)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end)
        {
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// Reloads statistics every 50 ms until at least count sessions exist or five seconds pass,
    /// then returns whatever is there. Internal so MainWindowTests can use it.
    /// </summary>
    internal static async Task<List<UsageSession>> WaitForSessions(int count)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        var sessions = (await UsageStatistics.LoadStatisticsAsync()).Sessions;
        while (sessions.Count < count && DateTime.UtcNow < end)
        {
            await Task.Delay(50);
            sessions = (await UsageStatistics.LoadStatisticsAsync()).Sessions;
        }
        return sessions;
    }

    // A one-second playlist item, selected, started and run until the clock stops at zero.
    private async Task<TimerItem> RunOneSecondItemToZero()
    {
        var item = new TimerItem("Charla", 0, 0, 1);
        _vm.Playlist.Add(item);
        _vm.SelectPlaylistItemCommand.Execute(item);
        _vm.StartCommand.Execute(null);
        Assert.True(_vm.IsRunning);

        await WaitUntil(() => !_vm.IsRunning);
        return item;
    }

    [AvaloniaFact]
    public async Task ShortRun_ReachesZero_MarksItemCompleted_AndRecordsCompletedSession()
    {
        var item = await RunOneSecondItemToZero();

        Assert.True(item.IsCompleted);
        Assert.Equal("00:00:00", _vm.TimeText);
        Assert.Equal(TimerState.Danger, _vm.State);
        var session = Assert.Single(await WaitForSessions(1));
        Assert.True(session.Completed);
        Assert.Equal("Charla", session.PresetName);
        Assert.Equal(TimeSpan.FromSeconds(1), session.Duration);
        // A new view model reads the saved playlist, so the completion was persisted.
        using var reloaded = new MainViewModel();
        Assert.True(Assert.Single(reloaded.Playlist).IsCompleted);
    }

    [AvaloniaFact]
    public async Task TimeAddedAfterZero_CountsDownToANewZero_WithOrWithoutOvertime()
    {
        var item = await RunOneSecondItemToZero();
        // Cleared by hand so that a later assertion proves a second zero sets it again.
        item.IsCompleted = false;

        _vm.AdjustTimeCommand.Execute("1s");
        Assert.Equal("00:00:01", _vm.TimeText);
        _vm.StartCommand.Execute(null);
        Assert.True(_vm.IsRunning);
        await WaitUntil(() => !_vm.IsRunning);
        Assert.True(item.IsCompleted);

        // In overtime the clock runs on; time that brings it back above zero gives a new zero.
        _vm.UpdateExtendedDisplaySettings(new ExtendedDisplaySettings { ContinueCountingAfterZero = true }, false);
        // Starts from zero with overtime on. Once the text is negative, adding 2s lifts it to
        // 00:00:0x, and the next zero records a third completed session.
        _vm.StartCommand.Execute(null);
        await WaitUntil(() => _vm.TimeText.StartsWith('-'));
        _vm.AdjustTimeCommand.Execute("2s");
        Assert.StartsWith("00:00:0", _vm.TimeText);
        await WaitUntil(() => _vm.TimeText.StartsWith('-'));

        // The three sessions are the first run, the 1s added after it, and the overtime run. The
        // last one's length depends on how far below zero the clock was when 2s were added, hence
        // a range.
        var sessions = await WaitForSessions(3);
        Assert.Equal(3, sessions.Count);
        Assert.All(sessions, s => Assert.True(s.Completed));
        Assert.Equal(TimeSpan.FromSeconds(1), sessions[1].Duration);
        Assert.InRange(sessions[2].Duration.TotalSeconds, 0.5, 2);
    }

    [AvaloniaFact]
    public async Task Pause_KeepsRemainingTime_AndResetAfterPartialRunRecordsIncompleteSession()
    {
        _vm.AdjustTimeCommand.Execute("5min");
        _vm.StartCommand.Execute(null);
        // About 1.3 s of running leaves the text at 00:04:5x; the 1.1 s wait after the pause shows
        // that it no longer changes.
        await Task.Delay(1300);
        _vm.PauseCommand.Execute(null);
        var paused = _vm.TimeText;
        Assert.StartsWith("00:04:5", paused);
        await Task.Delay(1100);
        Assert.Equal(paused, _vm.TimeText);
        Assert.False(_vm.IsRunning);

        _vm.ResetCommand.Execute(null);

        Assert.Equal("00:05:00", _vm.TimeText);
        var session = Assert.Single(await WaitForSessions(1));
        // Reset records the partial run as incomplete; with no playlist item the session name is
        // empty.
        Assert.False(session.Completed);
        Assert.Equal("", session.PresetName);
        Assert.InRange(session.Duration.TotalSeconds, 1.2, 5);
    }

    [AvaloniaFact]
    public async Task ContinueCountingAfterZero_GivesOvertimeText()
    {
        _vm.UpdateExtendedDisplaySettings(new ExtendedDisplaySettings { ContinueCountingAfterZero = true }, false);
        _vm.AdjustTimeCommand.Execute("1s");
        _vm.StartCommand.Execute(null);

        await WaitUntil(() => _vm.TimeText == "-00:00:01");

        Assert.Equal("-00:00:01", _vm.TimeText);
        Assert.True(_vm.IsRunning);
        // The timer keeps running into negative text and stays in Danger.
        Assert.Equal(TimerState.Danger, _vm.State);
    }

    [AvaloniaFact]
    public async Task CountUpMode_ShowsElapsedTime()
    {
        _vm.UpdateExtendedDisplaySettings(new ExtendedDisplaySettings { StartInCountUpMode = true }, false);
        _vm.AdjustTimeCommand.Execute("5min");
        // Count-up shows elapsed time, so adding five minutes still shows zero.
        Assert.Equal("00:00:00", _vm.TimeText);
        _vm.StartCommand.Execute(null);

        await WaitUntil(() => _vm.TimeText == "00:00:01");

        Assert.Equal("00:00:01", _vm.TimeText);
    }

    [AvaloniaFact]
    public void AdjustTime_ParsesSignNumberAndUnit_WithFloorAtZero()
    {
        // 1 h plus 30 s minus 5 min gives 55 min 30 s.
        _vm.AdjustTimeCommand.Execute("1h");
        _vm.AdjustTimeCommand.Execute("+30s");
        _vm.AdjustTimeCommand.Execute("-5min");
        Assert.Equal(new TimeSpan(0, 55, 30), _vm.Duration);
        Assert.Equal(TimerState.Normal, _vm.State);

        // A spelled-out unit and a unit with no number are both ignored, leaving 55:30.
        _vm.AdjustTimeCommand.Execute("5 minutes");
        _vm.AdjustTimeCommand.Execute("min");
        Assert.Equal(new TimeSpan(0, 55, 30), _vm.Duration);

        // Taking away more than remains floors at zero; 45 s then gives Warning.
        _vm.AdjustTimeCommand.Execute("-2h");
        Assert.Equal(TimeSpan.Zero, _vm.Duration);
        Assert.Equal("00:00:00", _vm.TimeText);

        _vm.AdjustTimeCommand.Execute("45s");
        Assert.Equal(TimerState.Warning, _vm.State);
    }

    [AvaloniaFact]
    public void Playlist_NavigationAndMoves_StopAtTheEnds_AndRemovingCurrentLeavesPlaylistMode()
    {
        var a = new TimerItem("A", 0, 1, 0);
        var b = new TimerItem("B", 0, 2, 0);
        _vm.Playlist.Add(a);
        _vm.Playlist.Add(b);

        _vm.SelectPlaylistItemCommand.Execute(a);
        // Previous at the first item and Next at the last do nothing; moving to B loads its two
        // minutes into Duration.
        _vm.PreviousPlaylistItemCommand.Execute(null);
        Assert.Same(a, _vm.CurrentPlaylistItem);
        _vm.NextPlaylistItemCommand.Execute(null);
        _vm.NextPlaylistItemCommand.Execute(null);
        Assert.Same(b, _vm.CurrentPlaylistItem);
        Assert.Equal(TimeSpan.FromMinutes(2), _vm.Duration);

        // Moving the first item up is ignored, one move down swaps the items, and a second move
        // down at the end is ignored, giving [b, a].
        _vm.MovePlaylistItemUpCommand.Execute(a);
        _vm.MovePlaylistItemDownCommand.Execute(a);
        _vm.MovePlaylistItemDownCommand.Execute(a);
        Assert.Equal(new[] { b, a }, _vm.Playlist);

        _vm.RemoveFromPlaylistCommand.Execute(b);
        Assert.Null(_vm.CurrentPlaylistItem);
        Assert.False(_vm.IsPlaylistMode);
        Assert.Equal(new[] { a }, _vm.Playlist);
    }

    [AvaloniaFact]
    public void SettingsPresetsAndPlaylist_AreReadBackByANewViewModel()
    {
        _vm.CustomPresets.Add(new CustomPreset("Keynote", TimeSpan.FromMinutes(45)));
        var item = new TimerItem("Sesión 1", 0, 20, 0);
        _vm.Playlist.Add(item);
        // Renamed after being added, and a fresh view model reads back the new name.
        item.Name = "Apertura";
        _vm.UpdateRemoteControlSettings(new RemoteControlSettings { Host = "127.0.0.1", Port = 9123 });
        // Saved with true, then changed in memory with false. The reload sees #123456, so only the
        // call with true persisted.
        _vm.UpdateExtendedDisplaySettings(new ExtendedDisplaySettings { PrimaryTextColor = "#123456" }, true);
        _vm.UpdateExtendedDisplaySettings(new ExtendedDisplaySettings { PrimaryTextColor = "#654321" }, false);

        using var reloaded = new MainViewModel();

        Assert.Equal("Keynote", Assert.Single(reloaded.CustomPresets).Name);
        Assert.Equal("Apertura", Assert.Single(reloaded.Playlist).Name);
        Assert.Equal(9123, reloaded.RemoteSettings.Port);
        Assert.Equal("#123456", reloaded.ExtendedDisplaySettings.PrimaryTextColor);
    }
}
