// PLACEHOLDER: replaced by the second-screen work (issue 4); deleted when the real types land.
using GaldeTro.Settings;
using GaldeTro.Models;
using Avalonia.Controls;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
namespace GaldeTro.Views
{
    public class ExtendedDisplaySettingsWindow : Window
    {
        public ExtendedDisplaySettingsWindow(ExtendedDisplaySettings current) { }
        public event EventHandler<ExtendedDisplaySettings>? SettingsChanged;
        public event EventHandler<ExtendedDisplaySettings>? SettingsSaved;
    }
}
namespace GaldeTro.ViewModels
{
    public partial class MainViewModel
    {
        public ObservableCollection<ScreenInfo> Screens { get; } = new();
        public ScreenInfo? SelectedScreen { get; set; }
        public bool HasSecondScreen => Screens.Count > 1;
        public bool IsFullscreen { get; set; }
        [RelayCommand] private void ExtendToSecondScreen() { }
        public void MinimizeTimerWindow() { }
        public void CloseTimerWindow() { }
        private void RefreshScreens() { }
    }
}
