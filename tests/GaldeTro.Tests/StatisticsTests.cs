/*
 * Tests for usage statistics: recording sessions, showing them in StatisticsWindow, summary counts
 * around week and month boundaries, and CSV export. Sessions go through static UsageStatistics
 * methods into the overridden data folder. xUnit makes a new instance for each test, so each test
 * starts from a new, empty folder.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GaldeTro.Helpers;
using GaldeTro.Views;

namespace GaldeTro.Tests;

public class StatisticsTests : DataFolderTest
{
    [AvaloniaFact]
    public async Task StatisticsWindow_ShowsRecordedSession()
    {
        await UsageStatistics.RecordSessionAsync(new UsageSession
            { StartTime = DateTime.Now, Duration = new TimeSpan(0, 0, 5, 7, 940), PresetName = "Charla", Completed = true });

        var window = new StatisticsWindow();
        window.Show();
        var summary = window.FindControl<TextBlock>("SummaryText")!;
        // The window fills the summary asynchronously, so this polls up to 100 times at 20 ms,
        // pumping the dispatcher each time, until text appears.
        for (var i = 0; i < 100 && string.IsNullOrEmpty(summary.Text); i++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.Contains("Total de Sesiones: 1", summary.Text);
        Assert.Single(window.FindControl<DataGrid>("SessionsDataGrid")!.ItemsSource!.Cast<UsageSession>());
        await Task.Delay(100);
        // A duration of 5 min 7.94 s is expected to show as 00:05:07, with the fraction cut off
        // rather than rounded.
        Assert.Contains("00:05:07", window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
        window.Close();
    }

    [Fact]
    public async Task Summary_CountsEdgesAndMostUsedPreset()
    {
        var empty = await UsageStatistics.GetSummaryAsync();
        Assert.Equal((0, TimeSpan.Zero, null, null), (empty.TotalSessions, empty.AverageSessionDuration, empty.MostUsedPreset, empty.LastSessionDate));

        var now = DateTime.Now;
        var monthStart = new DateTime(now.Year, now.Month, 1);
        // The offsets of 6.9 and 7.1 days fall just inside and just outside a seven-day window;
        // monthOut is one minute before the month starts.
        var weekIn = now.AddDays(-6.9);
        var weekOut = now.AddDays(-7.1);
        var monthOut = monthStart.AddMinutes(-1);
        var sessions = new (DateTime, string)[]
            { (now, "A"), (weekIn, "A"), (weekOut, "B"), (monthStart, ""), (monthOut, ""), (now, "") };
        // Durations are 1 to 6 minutes, giving a total of 21 and an average of 3.5. "A" occurs
        // twice, "B" once and the empty name three times, so "A" winning shows that empty names
        // are not counted. Writes run concurrently.
        await Task.WhenAll(sessions.Select((s, i) => UsageStatistics.RecordSessionAsync(new UsageSession
            { StartTime = s.Item1, PresetName = s.Item2, Duration = TimeSpan.FromMinutes(i + 1) })));

        var summary = await UsageStatistics.GetSummaryAsync();
        Assert.Equal(6, summary.TotalSessions);
        Assert.Equal(TimeSpan.FromMinutes(21), summary.TotalTimeUsed);
        Assert.Equal(TimeSpan.FromMinutes(3.5), summary.AverageSessionDuration);
        Assert.Equal("A", summary.MostUsedPreset);
        Assert.Equal(now, summary.LastSessionDate);
        // Both nows and weekIn count toward the week (3); whether the month boundary dates also
        // fall inside it depends on today's date.
        Assert.Equal(3 + new[] { monthStart, monthOut }.Count(t => t > now.AddDays(-7)), summary.SessionsThisWeek);
        Assert.Equal(3 + new[] { weekIn, weekOut }.Count(t => t >= monthStart), summary.SessionsThisMonth);
    }

    [Fact]
    public async Task Csv_QuotesFieldsWithCommaOrQuote()
    {
        // A fixed date keeps the formatted output stable; 75 minutes prints as 01:15:00.
        var start = new DateTime(2024, 5, 1, 9, 30, 0);
        await UsageStatistics.RecordSessionAsync(new UsageSession
            { StartTime = start, Duration = TimeSpan.FromMinutes(75), PresetName = "Charla \"A\", día 1", Completed = true });
        await UsageStatistics.RecordSessionAsync(new UsageSession
            { StartTime = start, Duration = TimeSpan.FromSeconds(30), PresetName = "Intro" });

        var path = Path.Combine(DataDir, "stats.csv");
        await UsageStatistics.ExportToCsvAsync(path);

        // The name containing a comma and quotes is wrapped in quotes, with inner quotes doubled;
        // Completed true writes "Sí" and the default writes "No".
        Assert.Equal(new[]
        {
            "Fecha,Duración,Preset,Completada",
            "2024-05-01 09:30,01:15:00,\"Charla \"\"A\"\", día 1\",Sí",
            "2024-05-01 09:30,00:00:30,Intro,No"
        }, await File.ReadAllLinesAsync(path));
    }
}
