using System.Globalization;
using System.Text;
using System.Text.Json;

namespace GaldeTro.Helpers;

/// <summary>
/// Una ejecución del temporizador, registrada al terminar.
/// </summary>
public sealed class UsageSession
{
    public DateTime StartTime { get; set; }
    public TimeSpan Duration { get; set; }
    public string PresetName { get; set; } = string.Empty;
    public bool Completed { get; set; }
}

/// <summary>
/// Contenido de statistics.json.
/// </summary>
public sealed class UsageStatisticsData
{
    public List<UsageSession> Sessions { get; set; } = new();
}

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

/// <summary>
/// Historial de sesiones guardado en AppPaths.GetFile("statistics.json").
/// </summary>
public static class UsageStatistics
{
    // One gate for every read and write of the file, so concurrent RecordSessionAsync calls
    // never lose a session nor read a half-written file.
    private static readonly SemaphoreSlim _gate = new(1, 1);
    private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

    private static string FilePath => AppPaths.GetFile("statistics.json");

    public static async Task RecordSessionAsync(UsageSession session)
    {
        await _gate.WaitAsync();
        try
        {
            var data = await ReadAsync();
            data.Sessions.Add(session);
            Directory.CreateDirectory(AppPaths.DataDirectory);
            await using var stream = File.Create(FilePath);
            await JsonSerializer.SerializeAsync(stream, data, _options);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// All sessions in recording order; no file gives none.
    /// </summary>
    public static async Task<UsageStatisticsData> LoadStatisticsAsync()
    {
        await _gate.WaitAsync();
        try
        {
            return await ReadAsync();
        }
        finally
        {
            _gate.Release();
        }
    }

    public static async Task<UsageSummary> GetSummaryAsync()
    {
        var sessions = (await LoadStatisticsAsync()).Sessions;
        var now = DateTime.Now;
        var total = sessions.Aggregate(TimeSpan.Zero, (sum, s) => sum + s.Duration);

        return new UsageSummary
        {
            TotalSessions = sessions.Count,
            TotalTimeUsed = total,
            AverageSessionDuration = sessions.Count == 0 ? TimeSpan.Zero : total / sessions.Count,
            // Sessions without a preset name do not compete.
            MostUsedPreset = sessions
                .Where(s => !string.IsNullOrWhiteSpace(s.PresetName))
                .GroupBy(s => s.PresetName)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .FirstOrDefault(),
            // "Esta semana" son los últimos 7 días; "este mes", el mes natural en curso.
            SessionsThisWeek = sessions.Count(s => s.StartTime >= now.AddDays(-7)),
            SessionsThisMonth = sessions.Count(s => s.StartTime.Year == now.Year && s.StartTime.Month == now.Month),
            LastSessionDate = sessions.Count == 0 ? null : sessions.Max(s => s.StartTime)
        };
    }

    /// <summary>
    /// One header line and one row per session. UTF-8 with BOM so Excel reads the accents.
    /// </summary>
    public static async Task ExportToCsvAsync(string path)
    {
        var data = await LoadStatisticsAsync();
        var csv = new StringBuilder();
        csv.AppendLine("Fecha,Duración,Preset,Completada");
        foreach (var s in data.Sessions)
        {
            var d = s.Duration;
            csv.AppendLine(string.Join(",",
                s.StartTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                $"{(int)d.TotalHours:00}:{d.Minutes:00}:{d.Seconds:00}",
                CsvField(s.PresetName ?? string.Empty),
                s.Completed ? "Sí" : "No"));
        }
        await File.WriteAllTextAsync(path, csv.ToString(), Encoding.UTF8);
    }

    // Un campo con coma, comillas o salto de línea va entre comillas, con las comillas dobladas.
    private static string CsvField(string value) =>
        value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;

    private static async Task<UsageStatisticsData> ReadAsync()
    {
        if (!File.Exists(FilePath))
            return new UsageStatisticsData();

        try
        {
            await using var stream = File.OpenRead(FilePath);
            return await JsonSerializer.DeserializeAsync<UsageStatisticsData>(stream, _options)
                   ?? new UsageStatisticsData();
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("El archivo de estadísticas está dañado y no se puede leer.", ex);
        }
    }
}
