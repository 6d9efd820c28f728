/*
 * Shows usage statistics in a window: once it opens, it loads a summary and the session list from
 * UsageStatistics, writes the formatted totals into a text block and binds up to 50 of the newest
 * sessions to a grid. Load and export errors are shown through NotificationService instead of
 * being rethrown. The export button asks for a CSV path and passes it to UsageStatistics. The
 * close button closes the window.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GaldeTro.Helpers;

namespace GaldeTro.Views
{
    /// <summary>
    /// Ventana para mostrar estadísticas de uso
    /// </summary>
    public partial class StatisticsWindow : Window
    {
        public StatisticsWindow()
        {
            InitializeComponent();
            // Loading waits for Opened, so the async work starts after the window is shown rather
            // than inside the constructor.
            Opened += StatisticsWindow_Opened;
        }

        private async void StatisticsWindow_Opened(object? sender, EventArgs e)
        {
            // Exceptions raised while loading are caught inside LoadStatisticsAsync, which keeps
            // them out of this async void handler.
            await LoadStatisticsAsync();
        }

        private async System.Threading.Tasks.Task LoadStatisticsAsync()
        {
            try
            {
                // The summary and the full statistics come from two separate calls made one after
                // the other.
                var summary = await UsageStatistics.GetSummaryAsync();
                var stats = await UsageStatistics.LoadStatisticsAsync();

                // Actualizar resumen
                SummaryText.Text = $"Total de Sesiones: {summary.TotalSessions}\n" +
                                 $"Tiempo Total Utilizado: {FormatTimeSpan(summary.TotalTimeUsed)}\n" +
                                 $"Duración Promedio: {FormatTimeSpan(summary.AverageSessionDuration)}\n" +
                                 $"Preset Más Usado: {summary.MostUsedPreset ?? "N/A"}\n" +
                                 $"Sesiones Esta Semana: {summary.SessionsThisWeek}\n" +
                                 $"Sesiones Este Mes: {summary.SessionsThisMonth}\n" +
                                 $"Última Sesión: {summary.LastSessionDate?.ToString("yyyy-MM-dd HH:mm") ?? "N/A"}";

                // Actualizar DataGrid con las últimas sesiones
                var recentSessions = stats.Sessions.OrderByDescending(s => s.StartTime).Take(50);
                // The grid gets a deferred LINQ query, sorted by StartTime with the newest first,
                // and runs it when it enumerates the rows.
                SessionsDataGrid.ItemsSource = recentSessions;
            }
            catch (Exception ex)
            {
                 NotificationService.ShowError($"Error al cargar estadísticas: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// A TimeSpan of 1 day 2 h 3 min gives "1d 2h 3m", 90 minutes gives "1h 30m 0s" and 45
        /// seconds gives "0m 45s". Whole days come from truncating TotalDays, and the day format
        /// leaves out seconds.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan timeSpan)
        {
            if (timeSpan.TotalDays >= 1)
            {
                return $"{(int)timeSpan.TotalDays}d {timeSpan.Hours}h {timeSpan.Minutes}m";
            }
            else if (timeSpan.TotalHours >= 1)
            {
                return $"{timeSpan.Hours}h {timeSpan.Minutes}m {timeSpan.Seconds}s";
            }
            else
            {
                return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";
            }
        }

        private async void ExportButton_Click(object? sender, RoutedEventArgs e)
        {
            // The default file name carries the local time down to the second, so each export is
            // offered a different name.
            var dialog = new SaveFileDialog
            {
                Filters = new System.Collections.Generic.List<FileDialogFilter>
                {
                    new FileDialogFilter { Name = "Archivos CSV", Extensions = { "csv" } },
                    new FileDialogFilter { Name = "Todos los archivos", Extensions = { "*" } }
                },
                InitialFileName = $"GaldeTro-Statistics-{DateTime.Now:yyyyMMdd-HHmmss}.csv",
                DefaultExtension = "csv"
            };

            var result = await dialog.ShowAsync(this);
            // A null result means the dialog was cancelled, and nothing is exported.
            if (result != null)
            {
                try
                {
                    await UsageStatistics.ExportToCsvAsync(result);
                     NotificationService.ShowInfo("Estadísticas exportadas correctamente.", "Exportación Exitosa");
                }
                catch (Exception ex)
                {
                     NotificationService.ShowError($"Error al exportar: {ex.Message}", "Error");
                }
            }
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
