using GaldeTro.Services;

namespace GaldeTro.ViewModels;

public partial class MainViewModel
{
    private RemoteControlServer? _remoteServer;

    /// <summary>
    /// (Re)inicia el servidor del control remoto con RemoteSettings; un puerto ocupado solo se registra.
    /// </summary>
    private void StartRemoteServer()
    {
        StopRemoteServer();
        _remoteServer = new RemoteControlServer(this);
        _remoteServer.Start(RemoteSettings.Host, RemoteSettings.Port);
    }

    private void StopRemoteServer()
    {
        _remoteServer?.Dispose();
        _remoteServer = null;
    }
}
