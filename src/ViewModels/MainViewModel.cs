/*
 * Drives the countdown timer behind the main and presentation windows. The time is kept by a
 * Stopwatch plus an accumulated offset; a 200 ms DispatcherTimer calls Refresh, which detects the
 * first reach of zero and lets UpdateDisplay compute the text, progress and colour state. Each
 * session, from a start or from time added after a zero, is recorded to usage statistics as
 * complete at zero or incomplete when a run is ended early. Presets and playlist items end the
 * current run before setting a new Duration. Settings load in the constructor and are saved after
 * every preset, playlist or settings change, except during loading or after disposal.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Helpers;
using GaldeTro.Localization;
using GaldeTro.Models;
using GaldeTro.Platform;
using GaldeTro.Services;
using GaldeTro.Settings;

namespace GaldeTro.ViewModels;

/// <summary>
/// Estado del tiempo que las pantallas usan para el color: Warning con un minuto o menos,
/// Danger al llegar a cero y en tiempo extra.
/// </summary>
public enum TimerState
{
    Normal,
    Warning,
    Danger
}

public partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// ChangeOutput accepts only these exact, case-sensitive names.
    /// </summary>
    private static readonly string[] Outputs = { "Timer", "Clock", "Black" };
    /// <summary>
    /// Groups are the sign, the number with optional decimals and the unit, case-insensitive; for
    /// example " +1.5 MIN " gives a delta of 90 seconds.
    /// </summary>
    private static readonly Regex AdjustPattern = new(@"^\s*([+-]?)(\d+(?:\.\d+)?)\s*(s|min|h)\s*$", RegexOptions.IgnoreCase);

    // The clock measures the time; the DispatcherTimer only refreshes the display.
    private readonly Stopwatch _stopwatch = new();
    private readonly DispatcherTimer _refreshTimer;
    private readonly ISoundPlayer _soundPlayer;
    /// <summary>
    /// Time from earlier runs; with the stopwatch's current run it makes up Elapsed.
    /// </summary>
    private TimeSpan _elapsedBeforeRun;
    /// <summary>
    /// Set at the first tick at or past zero so OnZeroReached fires once; cleared by EndRun or by
    /// adding time after zero.
    /// </summary>
    private bool _zeroReached;
    private bool _sessionActive;
    private DateTime _sessionStart;
    /// <summary>
    /// Elapsed at the start of the session, so a session begun after added time measures only from
    /// that point.
    /// </summary>
    private TimeSpan _sessionOffset;
    private string _presetName = string.Empty;
    /// <summary>
    /// Suppresses SaveSettings while LoadSettings adds items, since each Add raises
    /// CollectionChanged.
    /// </summary>
    private bool _loadingSettings;
    private bool _disposed;

    [ObservableProperty] private TimeSpan duration;
    [ObservableProperty] private string timeText = "00:00:00";
    [ObservableProperty] private double progress;
    [ObservableProperty] private TimerState state;
    [ObservableProperty] private bool isRunning;
    [ObservableProperty] private bool isPlaylistMode;
    [ObservableProperty] private TimerItem? currentPlaylistItem;
    [ObservableProperty] private string selectedOutput = "Timer";
    [ObservableProperty] private string message = string.Empty;
    [ObservableProperty] private string currentMessage = string.Empty;
    [ObservableProperty] private string currentTimeText = DateTime.Now.ToString("HH:mm:ss");
    [ObservableProperty] private string licenseStatusText = string.Empty;
    [ObservableProperty] private bool canUseApp;
    [ObservableProperty] private string? updateDownloadUrl;
    [ObservableProperty] private string updateStatusText = string.Empty;
    [ObservableProperty] private RemoteControlSettings remoteSettings = new();
    [ObservableProperty] private RemoteDisplaySettings remoteDisplaySettings = new();
    [ObservableProperty] private ExtendedDisplaySettings extendedDisplaySettings = new();

    public ObservableCollection<CustomPreset> CustomPresets { get; } = new();
    public ObservableCollection<TimerItem> Playlist { get; } = new();

    private TimeSpan Elapsed => _elapsedBeforeRun + _stopwatch.Elapsed;
    /// <summary>
    /// Negative during overtime.
    /// </summary>
    private TimeSpan Remaining => Duration - Elapsed;

    /// <summary>
    /// The collection handlers are attached before LoadSettings, so loaded playlist items get their
    /// PropertyChanged hooks, while _loadingSettings keeps those adds from saving.
    /// </summary>
    public MainViewModel()
    {
        _soundPlayer = PlatformServices.CreateSoundPlayer();

        CustomPresets.CollectionChanged += (_, _) => SaveSettings();
        Playlist.CollectionChanged += Playlist_CollectionChanged;
        LoadSettings();

        _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        _refreshTimer.Tick += (_, _) => Refresh();
        _refreshTimer.Start();
        UpdateDisplay();
    }

    // ==================== TIMER ====================

    [RelayCommand]
    private void Start()
    {
        if (IsRunning || Duration <= TimeSpan.Zero)
        {
            return;
        }

        // Stopped at zero without overtime: nothing left to count until a reset or more time.
        if (_zeroReached && !ExtendedDisplaySettings.ContinueCountingAfterZero)
        {
            return;
        }

        // After a pause the active session continues; resuming in overtime after a zero starts no
        // new session.
        if (!_sessionActive && !_zeroReached)
        {
            BeginSession();
        }

        // Restart, because StopClock has already moved earlier stopwatch time into
        // _elapsedBeforeRun.
        _stopwatch.Restart();
        IsRunning = true;
        UpdateDisplay();
    }

    // A session counts from its start, or from time added after a zero, to its own zero.
    private void BeginSession()
    {
        _sessionActive = true;
        _sessionStart = DateTime.Now;
        // Example: running in overtime at 10:20 elapsed, "+5min" makes Duration 15:00; the session
        // starts here with offset 10:20 and is later recorded as 4:40.
        _sessionOffset = Elapsed;
    }

    [RelayCommand]
    private void Pause()
    {
        if (!IsRunning)
        {
            return;
        }

        // The session stays active, so a later Start resumes it.
        StopClock();
        UpdateDisplay();
    }

    [RelayCommand]
    private void Reset()
    {
        EndRun();
        UpdateDisplay();
    }

    /// <summary>
    /// "5min", "-5min", "30s", "+1h": signo opcional, número y unidad. Cualquier otro texto no cambia nada.
    /// </summary>
    [RelayCommand]
    private void AdjustTime(string? value)
    {
        var match = AdjustPattern.Match(value ?? string.Empty);
        if (!match.Success)
        {
            return;
        }

        // Invariant culture, so "1.5" parses the same whatever the system locale.
        var amount = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        var delta = match.Groups[3].Value.ToLowerInvariant() switch
        {
            "s" => TimeSpan.FromSeconds(amount),
            "min" => TimeSpan.FromMinutes(amount),
            _ => TimeSpan.FromHours(amount)
        };
        if (match.Groups[1].Value == "-")
        {
            delta = -delta;
        }

        // Never below zero: neither the set time nor the remaining time of a started countdown.
        var floor = Elapsed > TimeSpan.Zero && !_zeroReached ? Elapsed : TimeSpan.Zero;
        var newDuration = Duration + delta;
        Duration = newDuration < floor ? floor : newDuration;
        // Time added after zero counts down again to a new zero.
        if (_zeroReached && Remaining > TimeSpan.Zero)
        {
            _zeroReached = false;
            if (IsRunning)
            {
                BeginSession();
            }
        }

        UpdateDisplay();
    }

    private void Refresh()
    {
        // The wall clock updates even while the timer is stopped.
        CurrentTimeText = DateTime.Now.ToString("HH:mm:ss");
        if (!IsRunning)
        {
            return;
        }

        if (!_zeroReached && Remaining <= TimeSpan.Zero)
        {
            OnZeroReached();
        }

        UpdateDisplay();
    }

    private void OnZeroReached()
    {
        _zeroReached = true;
        PlayAlarm();

        if (CurrentPlaylistItem != null)
        {
            CurrentPlaylistItem.IsCompleted = true;
        }

        // The completed session runs from its offset to the zero, not to the current overshoot.
        RecordSession(true, Duration - _sessionOffset);
        _sessionActive = false;

        if (!ExtendedDisplaySettings.ContinueCountingAfterZero)
        {
            StopClock();
            // Overwrites the up-to-one-tick overshoot that StopClock added, so the display rests
            // at exactly 00:00:00.
            _elapsedBeforeRun = Duration;
        }
    }

    private void PlayAlarm()
    {
        // A missing file or a playback failure is only logged; the alarm never throws into the
        // timer.
        var path = AppPaths.GetContentPath("Assets", "alarm.wav");
        try
        {
            if (!File.Exists(path))
            {
                AppLogger.Warning($"No se encontró el sonido de alarma: {path}");
                return;
            }

            _soundPlayer.Load(path);
            _soundPlayer.Play();
        }
        catch (Exception ex)
        {
            AppLogger.Warning($"No se pudo reproducir la alarma: {path}", ex);
        }
    }

    private void StopClock()
    {
        // Moves the current run into the accumulated time, so Elapsed is unchanged by stopping.
        _elapsedBeforeRun += _stopwatch.Elapsed;
        _stopwatch.Reset();
        IsRunning = false;
    }

    /// <summary>
    /// Ends the current run: a run that started and did not reach zero is recorded as incomplete,
    /// then the remaining time goes back to Duration.
    /// </summary>
    private void EndRun()
    {
        var elapsed = Elapsed - _sessionOffset;
        StopClock();
        // A session that reached zero has already been recorded and marked inactive, so it is not
        // recorded twice.
        if (_sessionActive && elapsed > TimeSpan.Zero)
        {
            RecordSession(false, elapsed);
        }

        _sessionActive = false;
        _zeroReached = false;
        // With no accumulated time, Remaining returns to the full Duration.
        _elapsedBeforeRun = TimeSpan.Zero;
    }

    private void RecordSession(bool completed, TimeSpan sessionDuration)
    {
        var session = new UsageSession
        {
            StartTime = _sessionStart,
            Duration = sessionDuration,
            PresetName = IsPlaylistMode && CurrentPlaylistItem != null ? CurrentPlaylistItem.Name : _presetName,
            Completed = completed
        };

        // Fire and forget: the recording runs on the thread pool and its failures are logged
        // inside the task.
        _ = Task.Run(async () =>
        {
            try
            {
                await UsageStatistics.RecordSessionAsync(session);
            }
            catch (Exception ex)
            {
                AppLogger.Error("No se pudo registrar la sesión de uso", ex);
            }
        });
    }

    private void UpdateDisplay()
    {
        var elapsed = Elapsed;
        var remaining = Duration - elapsed;

        if (ExtendedDisplaySettings.StartInCountUpMode)
        {
            TimeText = Format(elapsed);
        }
        else if (remaining < TimeSpan.Zero)
        {
            // Example: remaining of -5.3 s shows "-00:00:05"; overtime is truncated, not rounded.
            TimeText = "-" + Format(-remaining);
        }
        else
        {
            // Rounded up, so the full time shows at the start and 00:00:00 only at zero.
            TimeText = Format(TimeSpan.FromSeconds(Math.Ceiling(remaining.TotalSeconds)));
        }

        // Percentage of Duration elapsed, held to 0–100; for example 3 of 10 minutes gives 30.
        Progress = Duration > TimeSpan.Zero
            ? Math.Clamp(elapsed.TotalMilliseconds / Duration.TotalMilliseconds * 100, 0, 100)
            : 0;

        // Exactly one minute left is Warning; zero or less is Danger; no Duration is Normal.
        State = Duration <= TimeSpan.Zero ? TimerState.Normal
            : remaining <= TimeSpan.Zero ? TimerState.Danger
            : remaining <= TimeSpan.FromMinutes(1) ? TimerState.Warning
            : TimerState.Normal;
    }

    /// <summary>
    /// Total hours, so a day does not wrap; 1 day 1 h 2 min 3 s shows "25:02:03".
    /// </summary>
    private static string Format(TimeSpan time) =>
        $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";

    /// <summary>
    /// Runs only when the whole object is replaced, not when one of its properties changes.
    /// </summary>
    partial void OnExtendedDisplaySettingsChanged(ExtendedDisplaySettings value) => UpdateDisplay();

    // ==================== PRESETS Y PLAYLIST ====================

    public void LoadPresetOnDoubleClick(CustomPreset preset)
    {
        // EndRun comes before _presetName changes, so an interrupted run is recorded under the
        // preset it ran with.
        EndRun();
        _presetName = preset.Name;
        IsPlaylistMode = false;
        CurrentPlaylistItem = null;
        Duration = preset.Duration;
        UpdateDisplay();
    }

    [RelayCommand]
    private void SelectPlaylistItem(TimerItem? item)
    {
        if (item == null)
        {
            return;
        }

        // Same order: the interrupted run is recorded under the previous name first.
        EndRun();
        CurrentPlaylistItem = item;
        _presetName = item.Name;
        Duration = item.Duration;
        IsPlaylistMode = true;
        UpdateDisplay();
    }

    [RelayCommand]
    private void PreviousPlaylistItem() => SelectRelative(-1);

    [RelayCommand]
    private void NextPlaylistItem() => SelectRelative(1);

    private void SelectRelative(int offset)
    {
        if (CurrentPlaylistItem == null)
        {
            return;
        }

        // If the current item is not in the list, IndexOf gives -1, so "next" selects the first
        // item and "previous" does nothing.
        var index = Playlist.IndexOf(CurrentPlaylistItem) + offset;
        if (index >= 0 && index < Playlist.Count)
        {
            SelectPlaylistItem(Playlist[index]);
        }
    }

    [RelayCommand]
    private void MovePlaylistItemUp(TimerItem? item) => MoveItem(item, -1);

    [RelayCommand]
    private void MovePlaylistItemDown(TimerItem? item) => MoveItem(item, 1);

    private void MoveItem(TimerItem? item, int offset)
    {
        if (item == null)
        {
            return;
        }

        var index = Playlist.IndexOf(item);
        var target = index + offset;
        if (index >= 0 && target >= 0 && target < Playlist.Count)
        {
            Playlist.Move(index, target);
        }
    }

    [RelayCommand]
    private void RemoveFromPlaylist(TimerItem? item)
    {
        // An item that is not in the list changes nothing.
        if (item == null || !Playlist.Remove(item))
        {
            return;
        }

        if (item == CurrentPlaylistItem)
        {
            CurrentPlaylistItem = null;
            IsPlaylistMode = false;
        }
    }

    /// <summary>
    /// Moves raise both OldItems and NewItems, so a moved item is unhooked and hooked again; each
    /// change is then saved.
    /// </summary>
    private void Playlist_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (TimerItem item in e.OldItems)
            {
                item.PropertyChanged -= PlaylistItem_PropertyChanged;
            }
        }

        if (e.NewItems != null)
        {
            foreach (TimerItem item in e.NewItems)
            {
                item.PropertyChanged += PlaylistItem_PropertyChanged;
            }
        }

        SaveSettings();
    }

    private void PlaylistItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a name change or a completion mark is saved; other item properties are not.
        if (e.PropertyName is nameof(TimerItem.Name) or nameof(TimerItem.IsCompleted))
        {
            SaveSettings();
        }
    }

    // ==================== SALIDAS Y MENSAJE ====================

    [RelayCommand]
    private void ChangeOutput(string? output)
    {
        if (output != null && Outputs.Contains(output))
        {
            SelectedOutput = output;
        }
    }

    public void SendMessage()
    {
        // The shown message is the typed text trimmed; a null message becomes empty.
        CurrentMessage = Message?.Trim() ?? string.Empty;
    }

    // ==================== ESTADO ====================

    public void ApplyLicenseAccess(LicenseAccessState state)
    {
        LicenseStatusText = state.Message;
        CanUseApp = state.CanUseApp;
    }

    public void ApplyUpdateAvailability(ReleaseInfoDto release)
    {
        UpdateDownloadUrl = release.DownloadUrl;
        UpdateStatusText = LocalizationManager.Instance.GetString("Status.UpdateAvailable", release.Version);
    }

    /// <summary>
    /// The window is open and past the licence gate.
    /// </summary>
    public void OnMainWindowReady()
    {
        // RefreshScreens needs the main window to exist, so screens are read only once it is
        // ready.
        RefreshScreens();
        StartRemoteServer();
    }

    // ==================== CONFIGURACIÓN ====================

    public void UpdateRemoteControlSettings(RemoteControlSettings settings)
    {
        RemoteSettings = settings;
        SaveSettings();
        // Restarts the server so the new host and port take effect.
        StartRemoteServer();
    }

    public void UpdateRemoteDisplaySettings(RemoteDisplaySettings settings)
    {
        RemoteDisplaySettings = settings;
        SaveSettings();
    }

    public void UpdateExtendedDisplaySettings(ExtendedDisplaySettings settings, bool save)
    {
        ExtendedDisplaySettings = settings;
        // The dialog sends the same edited copy on every change, so the count mode is applied here too.
        UpdateDisplay();
        if (save)
        {
            SaveSettings();
        }
    }

    private void LoadSettings()
    {
        var path = AppPaths.GetFile("settings.json");
        if (!File.Exists(path))
        {
            return;
        }

        _loadingSettings = true;
        try
        {
            // Task.Run so the file is read off the UI context and the wait cannot deadlock.
            var data = Task.Run(() => ConfigurationExporter.ImportConfigurationAsync(path)).GetAwaiter().GetResult();
            foreach (var preset in data.CustomPresets)
            {
                CustomPresets.Add(preset);
            }

            foreach (var item in data.Playlist)
            {
                Playlist.Add(item);
            }

            // Settings missing from the file keep their current defaults.
            RemoteSettings = data.RemoteControlSettings ?? RemoteSettings;
            RemoteDisplaySettings = data.RemoteDisplaySettings ?? RemoteDisplaySettings;
            ExtendedDisplaySettings = data.ExtendedDisplaySettings ?? ExtendedDisplaySettings;
        }
        catch (Exception ex)
        {
            AppLogger.Error($"No se pudo leer la configuración guardada: {path}", ex);
        }
        finally
        {
            // In finally, so saving resumes even when the file could not be read.
            _loadingSettings = false;
        }
    }

    private void SaveSettings()
    {
        if (_loadingSettings || _disposed)
        {
            return;
        }

        var path = AppPaths.GetFile("settings.json");
        // Snapshots taken on the calling thread, because the export reads them on a pool thread.
        var presets = CustomPresets.ToList();
        var playlist = Playlist.ToList();
        try
        {
            // Blocks the caller until the file is written; failures are logged, not thrown.
            Task.Run(() => ConfigurationExporter.ExportConfigurationAsync(
                path, presets, playlist, RemoteSettings, RemoteDisplaySettings, ExtendedDisplaySettings))
                .GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            AppLogger.Error($"No se pudo guardar la configuración: {path}", ex);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first, so any SaveSettings reached during teardown does nothing and a second Dispose
        // returns early.
        _disposed = true;
        _refreshTimer.Stop();
        _stopwatch.Stop();
        StopRemoteServer();
        _soundPlayer.Dispose();
        GC.SuppressFinalize(this);
    }
}
