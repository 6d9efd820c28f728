/*
 * Formats log entries with a timestamp and padded level, plus the exception's type, message and
 * stack trace when one is given, then appends each entry to a per-day file under the user's
 * application data folder and echoes it to the console in a color chosen by level. The file path
 * is fixed once, when the class is first used, so a process still running after midnight keeps
 * writing to the earlier day's file. Debug, Info, Warning and Error all route to Log.
 */
using System;
using System.IO;
using System.Text;

namespace GaldeTro.Helpers;

/// <summary>
/// Simple file-based logger for diagnostics without external dependencies.
/// </summary>
public static class AppLogger
{
    private static readonly object _lock = new();
    private static string? _logFilePath;

    static AppLogger()
    {
        var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GaldeTro", "logs");
        Directory.CreateDirectory(dataDir);
        // The date is read only here, so every later entry goes to the file named for the day the
        // class was first used.
        _logFilePath = Path.Combine(dataDir, $"galdetro-{DateTime.Now:yyyy-MM-dd}.log");
    }

    public static void Log(LogLevel level, string message, Exception? exception = null)
    {
        // One lock serializes both the file append and the console color changes, so entries from
        // different threads neither interleave nor get each other's color.
        lock (_lock)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // Padding to seven characters, the length of WARNING, makes INFO become "INFO   "
                // so messages line up.
                var levelStr = level.ToString().ToUpperInvariant().PadRight(7);
                var logEntry = new StringBuilder();
                logEntry.AppendLine($"[{timestamp}] [{levelStr}] {message}");

                if (exception != null)
                {
                    logEntry.AppendLine($"Exception: {exception.GetType().Name}");
                    logEntry.AppendLine($"Message: {exception.Message}");
                    logEntry.AppendLine($"Stack Trace: {exception.StackTrace}");
                }

                var logText = logEntry.ToString();

                // Write to file
                if (_logFilePath != null)
                {
                    File.AppendAllText(_logFilePath, logText, Encoding.UTF8);
                }

                // Also write to console
                Console.ForegroundColor = level switch
                {
                    LogLevel.Error => ConsoleColor.Red,
                    LogLevel.Warning => ConsoleColor.Yellow,
                    LogLevel.Info => ConsoleColor.Green,
                    _ => ConsoleColor.Gray
                };
                Console.Write(logText);
                // Restoring the color keeps later console output from inheriting this entry's
                // color.
                Console.ResetColor();
            }
            catch
            {
                // Silently fail if logging fails
            }
        }
    }

    public static void Debug(string message) => Log(LogLevel.Debug, message);

    public static void Info(string message) => Log(LogLevel.Info, message);

    public static void Warning(string message, Exception? exception = null) => Log(LogLevel.Warning, message, exception);

    public static void Error(string message, Exception? exception = null) => Log(LogLevel.Error, message, exception);
}
