/*
 * Tests the update check started from the menu, using a fake HTTP handler. Each test supplies a
 * response or throws, runs AppUpdateFlow.CheckFromMenuAsync, and captures the single window it
 * opens. It then checks that window's first text for its leading symbol and content. The view
 * model made for each test serves as the owner's DataContext and is disposed before the base class
 * removes the data folder.
 */
using System.Net;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using GaldeTro.Services;
using GaldeTro.ViewModels;

namespace GaldeTro.Tests;

public class UpdateFlowTests : DataFolderTest
{
    private readonly MainViewModel _vm;

    public UpdateFlowTests() => _vm = new MainViewModel();

    public override void Dispose()
    {
        _vm.Dispose();
        base.Dispose();
    }

    /// <summary>Runs the menu check against the given answer and returns the text of the one window it opened.</summary>
    private async Task<string> CheckFromMenu(Func<HttpResponseMessage> answer)
    {
        var owner = new Window { DataContext = _vm };
        var opened = new List<Window>();
        // A class handler records every window opened while the check runs and is removed when the
        // method returns.
        using var tracking = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => opened.Add((Window)s!));
        // Every request goes through FakeHandler, so the answer function alone decides the
        // server's reply.
        using var checker = new UpdateCheckService(new HttpClient(new FakeHandler(_ => answer())), "http://updates.test/", "");

        var check = AppUpdateFlow.CheckFromMenuAsync(owner, checker);
        // Polls up to 200 times at 10 ms for the dialog; the check task is awaited only after the
        // dialog has been closed.
        for (var i = 0; i < 200 && opened.Count == 0; i++) await Task.Delay(10);
        var dialog = Assert.Single(opened);
        var text = dialog.GetLogicalDescendants().OfType<TextBlock>().First().Text!;
        dialog.Close(); // a question closed this way answers "no"
        await check;
        return text;
    }

    [AvaloniaFact]
    public async Task MenuCheck_ServerDown_Warns()
    {
        var text = await CheckFromMenu(() => throw new HttpRequestException("servidor caído"));
        Assert.StartsWith("⚠️", text);
        Assert.Contains("servidor caído", text);
    }

    [AvaloniaFact]
    public async Task MenuCheck_UpToDate_NamesRunningVersion()
    {
        var text = await CheckFromMenu(() => FakeHandler.Json(HttpStatusCode.OK, new { updateAvailable = false }));
        Assert.StartsWith("ℹ️", text);
        Assert.Contains(AppVersionInfo.InformationalVersion, text);
    }

    [AvaloniaFact]
    public async Task MenuCheck_UpdateAvailable_AppliesItAndAsks()
    {
        var release = new { version = "9.9.9", platform = "windows", downloadUrl = "http://updates.test/GaldeTroSetup-9.9.9.exe", releaseNotes = "Novedades" };
        var text = await CheckFromMenu(() => FakeHandler.Json(HttpStatusCode.OK, new { updateAvailable = true, release }));
        Assert.StartsWith("❓", text);
        Assert.Contains("Novedades", text);
        // When an update is available, its download URL is also stored on the view model.
        Assert.Equal(release.downloadUrl, _vm.UpdateDownloadUrl);
    }
}
