// SKELETON: members only, the real bodies land with issue 3.
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Models;
using GaldeTro.Services;
using GaldeTro.Settings;

namespace GaldeTro.ViewModels;

public enum TimerState
{
    Normal,
    Warning,
    Danger
}

public partial class MainViewModel : ObservableObject, IDisposable
{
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

    [RelayCommand] private void Start() { }
    [RelayCommand] private void Pause() { }
    [RelayCommand] private void Reset() { }
    [RelayCommand] private void AdjustTime(string? value) { }
    [RelayCommand] private void SelectPlaylistItem(TimerItem? item) { }
    [RelayCommand] private void PreviousPlaylistItem() { }
    [RelayCommand] private void NextPlaylistItem() { }
    [RelayCommand] private void MovePlaylistItemUp(TimerItem? item) { }
    [RelayCommand] private void MovePlaylistItemDown(TimerItem? item) { }
    [RelayCommand] private void RemoveFromPlaylist(TimerItem? item) { }
    [RelayCommand] private void ChangeOutput(string? output) { }

    public void SendMessage() { }
    public void LoadPresetOnDoubleClick(CustomPreset preset) { }
    public void ApplyLicenseAccess(LicenseAccessState state) { }
    public void ApplyUpdateAvailability(ReleaseInfoDto release) { }
    public void OnMainWindowReady() { RefreshScreens(); StartRemoteServer(); }
    public void UpdateRemoteControlSettings(RemoteControlSettings settings) { RemoteSettings = settings; StartRemoteServer(); }
    public void UpdateRemoteDisplaySettings(RemoteDisplaySettings settings) { RemoteDisplaySettings = settings; }
    public void UpdateExtendedDisplaySettings(ExtendedDisplaySettings settings, bool save) { ExtendedDisplaySettings = settings; }
    public void Dispose() { StopRemoteServer(); }
}
