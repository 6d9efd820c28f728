using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using GaldeTro.Localization;
using GaldeTro.ViewModels;

namespace GaldeTro.Tests;

public class MainWindowTests : DataFolderTest
{
    [AvaloniaFact]
    public void LanguageSwitch_ChangesTheMenuText()
    {
        var window = new MainWindow();
        var menu = window.FindControl<MenuItem>("LanguageMenuItem")!;
        try
        {
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.English);
            Assert.Equal("Language", menu.Header);
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.Spanish);
            Assert.Equal("Idioma", menu.Header);
        }
        finally
        {
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.Spanish);
            ((MainViewModel)window.DataContext!).Dispose();
        }
    }

    [AvaloniaFact]
    public void Shortcuts_SpaceTogglesStartPause_RResets_CtrlRAndTypingAreIgnored()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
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
            Press(window, Key.R, KeyModifiers.Control);
            Assert.Equal("00:10:00", vm.TimeText);

            var messageBox = window.GetLogicalDescendants().OfType<TextBox>().First();
            Press(messageBox, Key.Space);
            Assert.False(vm.IsRunning);

            vm.StartCommand.Execute(null);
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
        var clock = window.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.CommandParameter, "Clock"));

        clock.Command!.Execute(clock.CommandParameter);

        Assert.Equal("Clock", vm.SelectedOutput);
        vm.Dispose();
    }
}
