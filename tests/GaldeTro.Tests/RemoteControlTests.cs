/*
 * Tests the HTTP remote control that MainViewModel serves once UpdateRemoteControlSettings sets a
 * host and port. It also tests the validation in RemoteControlSettingsWindow. WithServer gives
 * each test a view model listening on a free loopback port and an HttpClient aimed at it, then
 * disposes the view model.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using GaldeTro.Settings;
using GaldeTro.ViewModels;
using GaldeTro.Views;

namespace GaldeTro.Tests;

public class RemoteControlTests : DataFolderTest
{
    // El servidor arranca como en la app: UpdateRemoteControlSettings con un puerto libre de loopback.
    private static async Task WithServer(Func<MainViewModel, HttpClient, Task> body)
    {
        // Port 0 makes the OS pick a free port; the probe is stopped so the view model's server
        // can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var vm = new MainViewModel();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(10) };
        try
        {
            // Applying these settings is what starts the server; no separate start call is made.
            vm.UpdateRemoteControlSettings(new RemoteControlSettings { Host = "127.0.0.1", Port = port });
            await body(vm, http);
        }
        finally
        {
            vm.Dispose();
        }
    }

    /// <summary>
    /// Requires 200 OK, then parses the body as JSON for property checks.
    /// </summary>
    private static async Task<JsonElement> Json(Task<HttpResponseMessage> request)
    {
        var response = await request;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    [AvaloniaFact]
    public Task Status_AfterStart_ReportsTheRunningTimer() => WithServer(async (vm, http) =>
    {
        vm.AdjustTimeCommand.Execute("5min");
        vm.StartCommand.Execute(null);

        var status = await Json(http.GetAsync("api/status"));

        Assert.True(status.GetProperty("isRunning").GetBoolean());
        // Either 4 or 5 minutes is accepted, since a tick may already have passed.
        Assert.Matches(@"^00:0[45]:\d\d$", status.GetProperty("timeText").GetString());
        Assert.Equal("Normal", status.GetProperty("state").GetString());
        // With nothing else changed, the output is Timer and the remote display refresh is 1000
        // ms.
        Assert.Equal("Timer", status.GetProperty("selectedOutput").GetString());
        Assert.Equal(1000, status.GetProperty("remoteDisplay").GetProperty("refreshIntervalMs").GetInt32());
    });

    [AvaloniaFact]
    public Task PostCommands_DriveTheViewModel() => WithServer(async (vm, http) =>
    {
        // The amount goes in the value query parameter; the start answer carries the same status
        // JSON.
        await Json(http.PostAsync("api/adjust?value=5min", null));
        Assert.Equal(TimeSpan.FromMinutes(5), vm.Duration);

        var status = await Json(http.PostAsync("api/start", null));

        Assert.True(vm.IsRunning);
        Assert.True(status.GetProperty("isRunning").GetBoolean());
        // No stop endpoint exists, so it answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync("api/stop", null)).StatusCode);
    });

    [AvaloniaFact]
    public Task DisplayPage_IsServedOnlyWhileEnabled() => WithServer(async (vm, http) =>
    {
        // The root page is always served, while display answers 404 until the remote display is
        // enabled.
        Assert.Contains("Iniciar", await http.GetStringAsync(""));
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("display")).StatusCode);

        vm.UpdateRemoteDisplaySettings(new RemoteDisplaySettings { IsEnabled = true });

        Assert.Contains("refreshIntervalMs", await http.GetStringAsync("display"));
    });

    [AvaloniaFact]
    public async Task ControlDialog_StaysOpenOnEmptyHostOrBadPort()
    {
        var current = new RemoteControlSettings();
        var owner = new Window();
        owner.Show();
        var dialog = new RemoteControlSettingsWindow(current);
        // Not awaited yet, so the test can type into the open dialog; the task completes when the
        // dialog closes.
        var result = dialog.ShowDialog<bool>(owner);
        var host = dialog.FindControl<TextBox>("HostTextBox")!;
        var port = dialog.FindControl<TextBox>("PortTextBox")!;
        void Save() => dialog.FindControl<Button>("SaveButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // A single space trims to an empty host and is refused.
        host.Text = " ";
        Save();
        Assert.True(dialog.IsVisible);
        host.Text = "127.0.0.1";
        // 65536 is one past the top of the port range.
        port.Text = "65536";
        Save();
        Assert.True(dialog.IsVisible);
        Assert.True(dialog.FindControl<TextBlock>("ErrorText")!.IsVisible);

        port.Text = "9000";
        Save();

        Assert.True(await result);
        Assert.Equal(("127.0.0.1", 9000), (dialog.EditableSettings.Host, dialog.EditableSettings.Port));
        // The caller's object keeps port 8080, so the dialog only changed its clone.
        Assert.Equal(8080, current.Port);
        owner.Close();
    }
}
