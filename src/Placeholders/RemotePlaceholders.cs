// PLACEHOLDER: replaced by the remote control work (issue 5); deleted when the real types land.
using GaldeTro.Settings;
using Avalonia.Controls;
namespace GaldeTro.Views
{
    public class RemoteControlSettingsWindow : Window
    {
        public RemoteControlSettingsWindow(RemoteControlSettings current) { EditableSettings = current.Clone(); }
        public RemoteControlSettings EditableSettings { get; }
    }
    public class RemoteDisplaySettingsWindow : Window
    {
        public RemoteDisplaySettingsWindow(RemoteDisplaySettings current, RemoteControlSettings remote) { EditableSettings = current.Clone(); }
        public RemoteDisplaySettings EditableSettings { get; }
    }
}
namespace GaldeTro.ViewModels
{
    public partial class MainViewModel
    {
        private void StartRemoteServer() { }
        private void StopRemoteServer() { }
    }
}
