/*
 * Host and port for the remote control server, which MainViewModel restarts whenever these
 * settings are replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GaldeTro.Settings;

public partial class RemoteControlSettings : ObservableObject
{
    [ObservableProperty]
    private string host = "localhost";

    [ObservableProperty]
    private int port = 8080;

    public RemoteControlSettings Clone() => new() { Host = Host, Port = Port };
}
