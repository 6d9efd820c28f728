/*
 * Keeps a list of the desktop's monitors and manages the full-screen presentation window that
 * shows the timer on one of them. RefreshScreens rebuilds the list from the main window's screens,
 * so it needs that window to exist first. ExtendToSecondScreen toggles that window, picking a
 * monitor from the selection, and the window's Closed handler resets the shared field and flag.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Models;
using GaldeTro.Views;

[assembly: InternalsVisibleTo("GaldeTro.Tests")]

namespace GaldeTro.ViewModels;

// Segunda pantalla: lista de monitores y ventana de presentación
public partial class MainViewModel
{
    /// <summary>
    /// Null when no presentation window exists; the Closed handler clears it, so the next toggle
    /// creates a fresh window.
    /// </summary>
    internal TimerWindow? _timerWindow;

    public ObservableCollection<ScreenInfo> Screens { get; } = new();

    public bool HasSecondScreen => Screens.Count > 1;

    [ObservableProperty] private bool isFullscreen;

    // Pantalla elegida en el selector; solo ella queda con IsSelected
    [ObservableProperty] private ScreenInfo? selectedScreen;

    partial void OnSelectedScreenChanged(ScreenInfo? value)
    {
        // A null value clears the flag on every screen.
        foreach (var screen in Screens) screen.IsSelected = screen == value;
    }

    private void RefreshScreens()
    {
        Screens.Clear();
        // Without a desktop lifetime or main window, the screen list stays empty.
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        IReadOnlyList<Screen> all = window?.Screens.All ?? [];
        for (int i = 0; i < all.Count; i++)
        {
            var s = all[i];
            var b = s.Bounds;
            // A screen with no display name gets no RealMonitorInfo and a generated name, for
            // example index 0 becomes DISPLAY1.
            var real = string.IsNullOrEmpty(s.DisplayName) ? null : new RealMonitorInfo
            {
                DeviceName = s.DisplayName, FriendlyName = s.DisplayName,
                Width = b.Width, Height = b.Height, Left = b.X, Top = b.Y, IsPrimary = s.IsPrimary
            };
            Screens.Add(new ScreenInfo(i, real?.DeviceName ?? $"DISPLAY{i + 1}", b.Width, b.Height, b.X, b.Y, s.IsPrimary, real));
        }
        // Chooses the first rebuilt screen already flagged IsSelected, or null when none is.
        SelectedScreen = Screens.FirstOrDefault(s => s.IsSelected);
        OnPropertyChanged(nameof(HasSecondScreen));
    }

    // Alterna: abre la presentación a pantalla completa o la devuelve a ventana normal
    [RelayCommand]
    private void ExtendToSecondScreen()
    {
        if (IsFullscreen)
        {
            if (_timerWindow != null) _timerWindow.WindowState = WindowState.Normal;
            IsFullscreen = false;
            return;
        }

        if (_timerWindow == null)
        {
            _timerWindow = new TimerWindow { DataContext = this };
            _timerWindow.Closed += (_, _) => { _timerWindow = null; IsFullscreen = false; };
        }

        // Monitor choice: the selected screen, else the first non-primary one, else any; with an
        // empty list the window opens where it is.
        var target = Screens.FirstOrDefault(s => s.IsSelected) ?? Screens.FirstOrDefault(s => !s.IsPrimary) ?? Screens.FirstOrDefault();
        // Made Normal, moved to the target's top-left corner and shown before going full screen,
        // so full screen happens on the monitor it was moved to.
        _timerWindow.WindowState = WindowState.Normal;
        if (target != null) _timerWindow.Position = new PixelPoint(target.Left, target.Top);
        _timerWindow.Show();
        _timerWindow.WindowState = WindowState.FullScreen;
        IsFullscreen = true;
    }

    public void MinimizeTimerWindow()
    {
        if (_timerWindow == null) return;
        // Minimizing also clears IsFullscreen, so the next toggle restores full screen rather than
        // returning to a normal window.
        _timerWindow.WindowState = WindowState.Minimized;
        IsFullscreen = false;
    }

    public void CloseTimerWindow() => _timerWindow?.Close();
}
