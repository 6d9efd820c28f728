// PLACEHOLDER: replaced by the statistics/configuration work (issue 8); deleted when the real types land.
using GaldeTro.Settings;
using GaldeTro.Models;
namespace GaldeTro.Helpers
{
    public sealed class UsageSession
    {
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public string PresetName { get; set; } = string.Empty;
        public bool Completed { get; set; }
    }
    public sealed class UsageStatisticsData { public List<UsageSession> Sessions { get; set; } = new(); }
    public sealed class UsageSummary
    {
        public int TotalSessions { get; set; }
        public TimeSpan TotalTimeUsed { get; set; }
        public TimeSpan AverageSessionDuration { get; set; }
        public string? MostUsedPreset { get; set; }
        public int SessionsThisWeek { get; set; }
        public int SessionsThisMonth { get; set; }
        public DateTime? LastSessionDate { get; set; }
    }
    public static class UsageStatistics
    {
        public static Task RecordSessionAsync(UsageSession session) => throw new NotImplementedException();
        public static Task<UsageStatisticsData> LoadStatisticsAsync() => throw new NotImplementedException();
        public static Task<UsageSummary> GetSummaryAsync() => throw new NotImplementedException();
        public static Task ExportToCsvAsync(string path) => throw new NotImplementedException();
    }
    public sealed class ConfigurationData
    {
        public List<CustomPreset> CustomPresets { get; set; } = new();
        public List<TimerItem> Playlist { get; set; } = new();
        public RemoteControlSettings? RemoteControlSettings { get; set; }
        public RemoteDisplaySettings? RemoteDisplaySettings { get; set; }
        public ExtendedDisplaySettings? ExtendedDisplaySettings { get; set; }
    }
    public static class ConfigurationExporter
    {
        public static Task ExportConfigurationAsync(string path, IEnumerable<CustomPreset> presets, IEnumerable<TimerItem> playlist,
            RemoteControlSettings remote, RemoteDisplaySettings remoteDisplay, ExtendedDisplaySettings extended) => throw new NotImplementedException();
        public static Task<ConfigurationData> ImportConfigurationAsync(string path) => throw new NotImplementedException();
    }
}
