/*
 * Headless Avalonia tests for showing the timer on another screen. The extend command is expected
 * to put a fullscreen TimerWindow at the chosen screen's position and to leave fullscreen when run
 * again. The timer window's text colour and visible panel follow the view model's state and
 * display settings. The settings dialog previews edits through SettingsChanged, hands the edited
 * copy to SettingsSaved on save, and sends the original object back on cancel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using GaldeTro.Models;
using GaldeTro.Settings;
using GaldeTro.ViewModels;
using GaldeTro.Views;

namespace GaldeTro.Tests;

public class SecondScreenTests : DataFolderTest
{
    /// <summary>
    /// The three screens sit side by side, with the third at x 3200 (1920 + 1280), so its position
    /// differs from the second screen's and shows which screen the window was placed on.
    /// </summary>
    private static MainViewModel ViewModelWithScreens()
    {
        var vm = new MainViewModel();
        vm.Screens.Add(new ScreenInfo(0, "DISPLAY1", 1920, 1080, 0, 0, true));
        vm.Screens.Add(new ScreenInfo(1, "DISPLAY2", 1280, 720, 1920, 0, false));
        vm.Screens.Add(new ScreenInfo(2, "DISPLAY3", 1280, 720, 3200, 0, false));
        return vm;
    }

    [AvaloniaFact]
    public void Extend_OpensFullscreenOnSelectedScreen_SecondCallLeavesFullscreen()
    {
        var vm = ViewModelWithScreens();
        vm.SelectedScreen = vm.Screens[2];
        // Checks that selecting the third screen leaves the second one unmarked.
        Assert.False(vm.Screens[1].IsSelected);

        vm.ExtendToSecondScreenCommand.Execute(null);
        var window = vm._timerWindow!;
        Assert.True(window.IsVisible);
        // Running queued dispatcher jobs lets deferred window work finish before state is read;
        // the test expects the timer window not to become the active window.
        Dispatcher.UIThread.RunJobs();
        Assert.False(window.IsActive);
        Assert.Equal(WindowState.FullScreen, window.WindowState);
        Assert.Equal(new PixelPoint(3200, 0), window.Position);
        Assert.True(vm.IsFullscreen);

        // The same command toggles back to a normal window without closing it; CloseTimerWindow is
        // what clears the _timerWindow reference.
        vm.ExtendToSecondScreenCommand.Execute(null);
        Assert.Equal(WindowState.Normal, window.WindowState);
        Assert.False(vm.IsFullscreen);
        vm.CloseTimerWindow();
        Assert.Null(vm._timerWindow);
    }

    /// <summary>
    /// The window is shown with the view model as its DataContext so its bindings are live when the
    /// tests read controls.
    /// </summary>
    private static (MainViewModel, TimerWindow) ShownTimerWindow()
    {
        var vm = new MainViewModel();
        var window = new TimerWindow { DataContext = vm };
        window.Show();
        return (vm, window);
    }

    [AvaloniaFact]
    public void TimeColour_FollowsStateAndSettings()
    {
        var (vm, window) = ShownTimerWindow();
        var time = window.FindControl<TextBlock>("TimeText")!;
        Color Shown() => ((ISolidColorBrush)time.Foreground!).Color;

        // Normal comes last, so the loop ends in the default state and the later settings change
        // is read through the primary colour.
        foreach (var (state, colour) in new[] { (TimerState.Warning, vm.ExtendedDisplaySettings.WarningTextColor),
                     (TimerState.Danger, vm.ExtendedDisplaySettings.DangerTextColor),
                     (TimerState.Normal, vm.ExtendedDisplaySettings.PrimaryTextColor) })
        {
            vm.State = state;
            Assert.Equal(Color.Parse(colour), Shown());
        }

        // The edited copy is passed to UpdateExtendedDisplaySettings with save false, and the
        // shown colour must change through that call.
        var changed = vm.ExtendedDisplaySettings.Clone();
        changed.PrimaryTextColor = "#123456";
        vm.UpdateExtendedDisplaySettings(changed, save: false);
        Assert.Equal(Color.Parse("#123456"), Shown());
    }

    [AvaloniaFact]
    public void ClockAndBlackOutputs_ShowOnlyTheirContent()
    {
        var (vm, window) = ShownTimerWindow();
        bool Visible(string name) => window.FindControl<Control>(name)!.IsVisible;

        // Each output value should show exactly one of the three panels.
        vm.SelectedOutput = "Clock";
        Assert.True(Visible("ClockPanel"));
        Assert.False(Visible("TimerPanel"));
        Assert.False(Visible("BlackPanel"));

        vm.SelectedOutput = "Black";
        Assert.True(Visible("BlackPanel"));
        Assert.False(Visible("ClockPanel"));
        Assert.False(Visible("TimerPanel"));
    }

    [AvaloniaFact]
    public void SettingsDialog_PreviewsValidChanges_AndSaves()
    {
        var original = new ExtendedDisplaySettings();
        var dialog = new ExtendedDisplaySettingsWindow(original);
        ExtendedDisplaySettings? live = null, saved = null;
        dialog.SettingsChanged += (_, s) => live = s;
        dialog.SettingsSaved += (_, s) => saved = s;
        dialog.Show();

        dialog.FindControl<CheckBox>("ShowCurrentTimeBox")!.IsChecked = true;
        Assert.True(live!.ShowCurrentTime);
        // Edits go to a separate live copy, so the object given to the dialog stays unchanged.
        Assert.False(original.ShowCurrentTime);

        var colour = dialog.FindControl<TextBox>("BackgroundColorBox")!;
        // "#12" is not a full colour, so the box shows a validation error and the live copy keeps
        // its last valid background, "#000000" here.
        colour.Text = "#12";
        Dispatcher.UIThread.RunJobs();
        Assert.True(DataValidationErrors.GetHasErrors(colour));
        Assert.Equal("#000000", live.BackgroundColor);
        colour.Text = "#112233";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("#112233", live.BackgroundColor);

        // Raising ClickEvent directly simulates a click; the saved object must be the same
        // instance as the last preview, and the dialog must hide.
        dialog.FindControl<Button>("SaveButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Same(live, saved);
        Assert.False(dialog.IsVisible);
    }

    [AvaloniaFact]
    public void SettingsDialog_Cancel_RevertsToOriginal()
    {
        var original = new ExtendedDisplaySettings();
        var dialog = new ExtendedDisplaySettingsWindow(original);
        ExtendedDisplaySettings? live = null;
        dialog.SettingsChanged += (_, s) => live = s;
        dialog.Show();

        dialog.FindControl<CheckBox>("ShowProgressBarBox")!.IsChecked = false;
        Assert.NotSame(original, live);
        dialog.FindControl<Button>("CancelButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Cancel sends the untouched original through SettingsChanged, so listeners fall back to
        // it.
        Assert.Same(original, live);
        Assert.True(original.ShowProgressBar);
    }
}
