/*
 * Observable options for the remote display, with flags for what it shows, colours and a refresh
 * interval. MainViewModel replaces the whole instance through UpdateRemoteDisplaySettings and
 * saves it with the other settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GaldeTro.Settings;

public partial class RemoteDisplaySettings : ObservableObject
{
    [ObservableProperty]
    private bool isEnabled;

    [ObservableProperty]
    private bool showProgressBar = true;

    [ObservableProperty]
    private bool showCurrentTime = true;

    [ObservableProperty]
    private bool showMessage = true;

    [ObservableProperty]
    private string backgroundColor = "#000000";

    [ObservableProperty]
    private string primaryTextColor = "#FFFFFF";

    [ObservableProperty]
    private string secondaryTextColor = "#FFFFFF";

    [ObservableProperty]
    private int refreshIntervalMs = 1000;

    /// <summary>
    /// Copies all eight properties into a new instance; any property missing from this list comes
    /// back at its default.
    /// </summary>
    public RemoteDisplaySettings Clone() => new()
    {
        IsEnabled = IsEnabled,
        ShowProgressBar = ShowProgressBar,
        ShowCurrentTime = ShowCurrentTime,
        ShowMessage = ShowMessage,
        BackgroundColor = BackgroundColor,
        PrimaryTextColor = PrimaryTextColor,
        SecondaryTextColor = SecondaryTextColor,
        RefreshIntervalMs = RefreshIntervalMs
    };
}
