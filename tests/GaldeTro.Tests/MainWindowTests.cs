/*
 * Headless UI tests on a real MainWindow and the MainViewModel it sets as DataContext. They cover
 * language switching, keyboard shortcuts, the output buttons, the screen row layout and the
 * playlist list. Each test disposes the window's view model when done.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using GaldeTro.Localization;
using GaldeTro.Models;
using GaldeTro.ViewModels;

namespace GaldeTro.Tests;

public class MainWindowTests : DataFolderTest
{
    [AvaloniaFact]
    public void LanguageSwitch_ChangesTheMenuText()
    {
        var window = new MainWindow();
        var menu = window.FindControl<MenuItem>("LanguageMenuItem")!;
        // A resource include that is not a language one stays merged after the switch.
        var merged = Application.Current!.Resources.MergedDictionaries;
        // Loaded from the test assembly's resources; the null base URI is unused because Source is
        // absolute.
        var extra = new ResourceInclude((Uri?)null) { Source = new Uri("avares://GaldeTro.Tests/ExtraResources.axaml") };
        merged.Add(extra);
        try
        {
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.English);
            Assert.Equal("Language", menu.Header);
            Assert.Contains(extra, merged);
            ((MainViewModel)window.DataContext!).SelectedOutput = "Clock";
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.Spanish);
            Assert.Equal("Idioma", menu.Header);
            // The active output beside the buttons is named in the UI language too.
            Assert.Equal(new[] { "Reloj" }, window.GetLogicalDescendants().OfType<TextBlock>()
                .Where(t => t.IsVisible && t.Foreground is ISolidColorBrush { Color: var c } && c == Color.Parse("#FF00C853")).Select(t => t.Text));
        }
        finally
        {
            // Undone even on failure, since Application resources and the LocalizationManager
            // instance are shared with the other tests.
            merged.Remove(extra);
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.Spanish);
            ((MainViewModel)window.DataContext!).Dispose();
        }
    }

    [AvaloniaFact]
    public void Shortcuts_SpaceTogglesStartPause_RResets_CtrlRAndTypingAreIgnored()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
        // Raises KeyDown with Source set to the given control, so a key can come from a TextBox as
        // real typing would.
        void Press(Interactive source, Key key, KeyModifiers modifiers = KeyModifiers.None) =>
            source.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = key, KeyModifiers = modifiers, Source = source });
        try
        {
            vm.AdjustTimeCommand.Execute("5min");

            Press(window, Key.Space);
            Assert.True(vm.IsRunning);
            Press(window, Key.Space);
            Assert.False(vm.IsRunning);

            vm.AdjustTimeCommand.Execute("5min");
            // Ctrl+R must not reset, so the second five minutes add to the first and the text
            // reads 00:10:00.
            Press(window, Key.R, KeyModifiers.Control);
            Assert.Equal("00:10:00", vm.TimeText);

            // The first TextBox in the window; Space typed there must not start the timer.
            var messageBox = window.GetLogicalDescendants().OfType<TextBox>().First();
            Press(messageBox, Key.Space);
            Assert.False(vm.IsRunning);

            vm.StartCommand.Execute(null);
            // Plain R resets, which also stops the running timer.
            Press(window, Key.R);
            Assert.False(vm.IsRunning);
        }
        finally
        {
            vm.Dispose();
        }
    }

    [AvaloniaFact]
    public void OutputButtons_ChangeTheSelectedOutput()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
        // Exactly one button has "Clock" as its parameter; its command is run directly rather than
        // through a click.
        var clock = window.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.CommandParameter, "Clock"));

        clock.Command!.Execute(clock.CommandParameter);

        Assert.Equal("Clock", vm.SelectedOutput);
        vm.Dispose();
    }

    [AvaloniaFact]
    public void ScreenRow_FitsItsColumn_AtTheDefaultSize()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
        // A 1920x1080 screen is added and selected, so the row's ComboBox has content before
        // layout.
        vm.Screens.Add(new ScreenInfo(0, "DISPLAY1", 1920, 1080, 0, 0, true));
        vm.SelectedScreen = vm.Screens[0];
        // Lays out at 1100x700. The right edge of the child reaching furthest must stay inside the
        // column's width.
        window.Measure(new Size(1100, 700));
        window.Arrange(new Rect(0, 0, 1100, 700));

        // The row is the StackPanel that holds the window's only ComboBox, and the column is that
        // row's parent.
        var row = (StackPanel)window.GetLogicalDescendants().OfType<ComboBox>().Single().Parent!;
        var column = (Control)row.Parent!;
        Assert.InRange(row.Bounds.X + row.Children.Max(c => c.Bounds.Right), 0, column.Bounds.Width);
        vm.Dispose();
    }

    [AvaloniaFact]
    public async Task PlaylistList_ShowsTheCurrentItem_WithoutWritingIt()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
        var list = window.GetLogicalDescendants().OfType<ListBox>().Single(l => l.ItemsSource == vm.Playlist);
        var (opening, talk, closing) = (new TimerItem("Apertura", 0, 5, 0), new TimerItem("Ponencia 1", 0, 20, 0), new TimerItem("Cierre", 0, 10, 0));
        foreach (var item in new[] { opening, talk, closing }) vm.Playlist.Add(item);
        try
        {
            // A move keeps the current item, and the arrows go on from it.
            list.SelectedItem = talk;
            // Selecting talk in the list made it current. Moving it up to first keeps it current,
            // and Next then goes to opening, now second.
            vm.MovePlaylistItemUpCommand.Execute(talk);
            Assert.Same(talk, vm.CurrentPlaylistItem);
            vm.NextPlaylistItemCommand.Execute(null);
            Assert.Same(opening, vm.CurrentPlaylistItem);

            // A click on another item ends the running one under its own name.
            vm.StartCommand.Execute(null);
            // After 300 ms of running opening, selecting closing in the list ends that run. The
            // session is named Apertura, after the running item, not the new one.
            await Task.Delay(300);
            list.SelectedItem = closing;
            Assert.Equal("Apertura", Assert.Single(await MainViewModelTests.WaitForSessions(1)).PresetName);

            // Closing is current now, so removing it clears the current item.
            vm.RemoveFromPlaylistCommand.Execute(closing);
            Assert.Null(vm.CurrentPlaylistItem);
            Assert.False(vm.IsPlaylistMode);
        }
        finally
        {
            vm.Dispose();
        }
    }
}
