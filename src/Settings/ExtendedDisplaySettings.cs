/*
 * Holds the options for the extended timer display as observable properties, so bound views update
 * when one changes. MainViewModel reads them while it runs: ContinueCountingAfterZero decides
 * whether the clock stops at zero, and StartInCountUpMode decides whether elapsed or remaining
 * time is shown. Clone gives an independent instance, so a dialog can edit a copy without touching
 * the live object.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GaldeTro.Settings;

public partial class ExtendedDisplaySettings : ObservableObject
{
    [ObservableProperty]
    private bool showProgressBar = true;

    [ObservableProperty]
    private bool showTimeRemaining = true;

    [ObservableProperty]
    private bool showCurrentTime;

    [ObservableProperty]
    private bool showMessage = true;

    /// <summary>
    /// When false, OnZeroReached stops the clock at zero and Start refuses to run again until a
    /// reset or added time; when true the count goes on into negative overtime.
    /// </summary>
    [ObservableProperty]
    private bool continueCountingAfterZero;

    /// <summary>
    /// When true, UpdateDisplay shows elapsed time, which keeps growing past Duration, instead of
    /// the remaining time.
    /// </summary>
    [ObservableProperty]
    private bool startInCountUpMode;

    [ObservableProperty]
    private string backgroundColor = "#000000";

    [ObservableProperty]
    private string primaryTextColor = "#00C853";

    [ObservableProperty]
    private string warningTextColor = "#FDD835";

    [ObservableProperty]
    private string dangerTextColor = "#FF3D00";

    [ObservableProperty]
    private string secondaryTextColor = "#FFFFFF";

    /// <summary>
    /// Copies all eleven properties; a property added to this class but not listed here comes back
    /// at its default value in every copy.
    /// </summary>
    public ExtendedDisplaySettings Clone() => new()
    {
        ShowProgressBar = ShowProgressBar,
        ShowTimeRemaining = ShowTimeRemaining,
        ShowCurrentTime = ShowCurrentTime,
        ShowMessage = ShowMessage,
        ContinueCountingAfterZero = ContinueCountingAfterZero,
        StartInCountUpMode = StartInCountUpMode,
        BackgroundColor = BackgroundColor,
        PrimaryTextColor = PrimaryTextColor,
        WarningTextColor = WarningTextColor,
        DangerTextColor = DangerTextColor,
        SecondaryTextColor = SecondaryTextColor
    };
}
