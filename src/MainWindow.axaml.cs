/*
 * Code-behind for the main window. It gates the app behind license evaluation, wires key shortcuts
 * and window lifetime, and routes menu, list and text events to MainViewModel or to modal dialogs.
 * On open, LicenseGateService evaluates access and the result goes to the view model; a gate
 * dialog may be shown, and if it is not unlocked the window closes. An Ok result starts an hourly
 * revalidation timer, after which the view model is told the window is ready and an update check
 * runs without being awaited. Configuration import and export do their file work on the thread
 * pool and report back on the UI thread, and closing tears down the timer, timer window, view
 * model and license service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Localization;
using System.Collections.Generic;
using System.IO;
using GaldeTro.Models;
using GaldeTro.ViewModels;
using GaldeTro.Helpers;
using GaldeTro.Settings;
using GaldeTro.Services;
using GaldeTro.Views;

namespace GaldeTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A single instance is shared by every gate evaluation and license window opened from
        /// here, and it is disposed in MainWindow_Closing.
        /// </summary>
        private readonly LicenseService _licenseService;
        /// <summary>
        /// This stays null until access first evaluates to Ok, and it is stopped and cleared on
        /// closing.
        /// </summary>
        private DispatcherTimer? _licenseRevalidationTimer;

        /// <summary>
        /// The output buttons bind to this command, which forwards to the view model's own
        /// ChangeOutputCommand through ExecuteChangeOutput.
        /// </summary>
        public IRelayCommand<string> ChangeOutputCommand { get; }
        
        public MainWindow()
        {
            // Set before InitializeComponent: the output buttons bind it once, when the XAML loads.
            ChangeOutputCommand = new RelayCommand<string>(ExecuteChangeOutput);
            InitializeComponent();
            
            _licenseService = new LicenseService();
            
            // The handlers below look up the view model through DataContext each time rather than
            // keeping a field, and do nothing when it is not a MainViewModel.
            DataContext = new MainViewModel();
            Opened += MainWindow_Opened;
            Closing += MainWindow_Closing;
            // Tunnel, so the shortcuts run before the window's own arrow-key focus navigation.
            AddHandler(KeyDownEvent, MainWindow_KeyDown, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// This is async void because it is an event handler. Any exception is caught and logged,
        /// which also skips OnMainWindowReady, Activate and the update check for that run.
        /// </summary>
        private async void MainWindow_Opened(object? sender, EventArgs e)
        {
            Console.WriteLine($"📏 Resolución de ventana: {Width}x{Height}");
            try
            {
                var gate = new LicenseGateService(_licenseService);
                var access = await gate.EvaluateAsync();

                if (DataContext is MainViewModel mainVm)
                {
                    mainVm.ApplyLicenseAccess(access);
                }

                // If unlocking fails, the main window closes. After an unlock, access is evaluated
                // again so the view model receives the state after the dialog rather than the one
                // before it.
                if (access.RequiresGateDialog)
                {
                    var unlocked = await ShowLicenseGateUntilUnlockedAsync(gate, access);
                    if (!unlocked)
                    {
                        Close();
                        return;
                    }

                    access = await gate.EvaluateAsync();
                    if (DataContext is MainViewModel unlockedVm)
                    {
                        unlockedVm.ApplyLicenseAccess(access);
                    }
                }

                // Only an Ok result, checked after any unlock, starts hourly revalidation; any
                // other kind leaves the timer off.
                if (access.Kind == LicenseAccessKind.Ok)
                {
                    StartLicenseRevalidationTimer();
                }

                if (DataContext is MainViewModel readyVm)
                {
                    readyVm.OnMainWindowReady();
                }

                Activate();

                // The discard lets Opened finish without waiting for the check, and
                // CheckForUpdatesAsync catches and logs its own errors.
                _ = CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ License gate error: " + ex.Message);
            }
        }

        /// <summary>
        /// Stopping any existing timer first means a repeat call cannot leave two timers ticking.
        /// </summary>
        private void StartLicenseRevalidationTimer()
        {
            _licenseRevalidationTimer?.Stop();
            _licenseRevalidationTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromHours(1)
            };
            // DispatcherTimer ticks on the UI thread, so the gate dialog can be shown from here.
            // RevalidateLicenseIfNeededAsync catches its own exceptions, so a failing tick is only
            // logged.
            _licenseRevalidationTimer.Tick += async (_, _) => await RevalidateLicenseIfNeededAsync();
            _licenseRevalidationTimer.Start();
        }

        /// <summary>
        /// Access is re-evaluated on each tick and always applied to the view model. The gate
        /// dialog appears only when offline validation has expired; other states, Locked included,
        /// are applied silently.
        /// </summary>
        private async Task RevalidateLicenseIfNeededAsync()
        {
            try
            {
                var currentGate = new LicenseGateService(_licenseService);
                var access = await currentGate.EvaluateAsync();
                
                if (DataContext is MainViewModel currentViewModel)
                {
                    currentViewModel.ApplyLicenseAccess(access);
                }

                if (!access.IsOfflineValidationExpired)
                {
                    return;
                }
                
                // If unlocking is declined or fails, the main window closes, the same as at
                // startup.
                var unlocked = await ShowLicenseGateUntilUnlockedAsync(currentGate, access);
                if (!unlocked)
                {
                    Close();
                    return;
                }

                access = await currentGate.EvaluateAsync();
                if (DataContext is MainViewModel revalidatedViewModel)
                {
                    revalidatedViewModel.ApplyLicenseAccess(access);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ License revalidation error: " + ex.Message);
            }
        }

        /// <summary>
        /// When the main window is hidden, it is shown first so the modal gate has a visible owner
        /// to centre on.
        /// </summary>
        private async Task<bool> ShowLicenseGateUntilUnlockedAsync(LicenseGateService gate, LicenseAccessState state)
        {
            if (!IsVisible)
            {
                Show();
            }

            var gateWindow = new LicenseGateWindow(_licenseService, state)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            await gateWindow.ShowDialog(this);
            // Closing the dialog without unlocking yields false. An unlock the dialog reports must
            // still pass a fresh evaluation, and CanUseApp from that evaluation decides the
            // result.
            if (!gateWindow.WasUnlocked)
            {
                return false;
            }

            var evaluated = await gate.EvaluateAsync();
            return evaluated.CanUseApp;
        }

        /// <summary>
        /// InvokeAsync keeps the view-model update, the question and any install on the UI thread,
        /// wherever the check resumes. A result with no release is treated as no update.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            try
            {
                using var updater = new UpdateCheckService();
                var result = await updater.CheckForUpdatesAsync();
                if (!result.UpdateAvailable || result.Release is null)
                {
                    return;
                }

                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    if (DataContext is MainViewModel vm)
                    {
                        vm.ApplyUpdateAvailability(result.Release);
                    }

                    // Blank or missing release notes add nothing; otherwise the notes follow the
                    // formatted message after two newlines.
                    var notes = string.IsNullOrWhiteSpace(result.Release.ReleaseNotes)
                        ? string.Empty
                        : $"\n\n{result.Release.ReleaseNotes}";
                    // The localized message receives the new version as {0} and the running
                    // version as {1}.
                    var shouldDownload = await NotificationService.ShowQuestionAsync(
                        string.Format(
                            LocalizationManager.Instance.GetString("Update.AvailableMessage"),
                            result.Release.Version,
                            AppVersionInfo.InformationalVersion) + notes,
                        LocalizationManager.Instance.GetString("Update.AvailableTitle"));

                    if (shouldDownload)
                    {
                        await AppUpdateFlow.DownloadAndInstallAsync(result.Release, this);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ Update check error: " + ex.Message);
            }
        }

        /// <summary>
        /// This acts only once the view model holds a download URL. A fresh check is made so the
        /// in-app download and install can be used, and if that check no longer reports a release,
        /// the stored URL is opened instead.
        /// </summary>
        private async void UpdateStatus_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm && !string.IsNullOrWhiteSpace(vm.UpdateDownloadUrl))
            {
                using var checker = new UpdateCheckService();
                var status = await checker.CheckForUpdatesAsync();
                if (status.UpdateAvailable && status.Release is not null)
                {
                    await AppUpdateFlow.DownloadAndInstallAsync(status.Release, this);
                    return;
                }
                UpdateCheckService.OpenDownload(vm.UpdateDownloadUrl);
            }
        }
        
        /// <summary>
        /// The timer is stopped first so no further tick starts a revalidation while closing. The
        /// timer window is closed before the view model is disposed, and the shared license service
        /// is disposed last.
        /// </summary>
        private void MainWindow_Closing(object? sender, WindowClosingEventArgs e)
        {
            _licenseRevalidationTimer?.Stop();
            _licenseRevalidationTimer = null;
            
            if (DataContext is MainViewModel vm)
            {
                vm.CloseTimerWindow();
            }
            
            // This check is separate from the MainViewModel check, so disposal happens whenever
            // the DataContext implements IDisposable.
            if (DataContext is IDisposable disposableVm)
            {
                disposableVm.Dispose();
            }

            _licenseService.Dispose();
        }

        private async void CheckUpdatesMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            await AppUpdateFlow.CheckFromMenuAsync(this);
        }

        private async void AboutMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow();
            await aboutWindow.ShowDialog(this);
        }

        private async void StatisticsMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            var statisticsWindow = new StatisticsWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            await statisticsWindow.ShowDialog(this);
        }

        /// <summary>
        /// F1 also lands here. The HTML manual in the application's base directory is opened with
        /// the system's default handler through UseShellExecute. A missing file shows a warning
        /// that includes the searched path, and any launch error is shown as an error.
        /// </summary>
        private void ManualMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Buscar el archivo HTML en el directorio de la aplicación
                string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string manualPath = Path.Combine(appDirectory, "Manual_Usuario_GaldeTro.html");
                
                if (File.Exists(manualPath))
                {
                    // Abrir el archivo HTML con el navegador predeterminado
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = manualPath,
                        UseShellExecute = true
                    };
                    System.Diagnostics.Process.Start(psi);
                }
                else
                {
                    NotificationService.ShowWarning(
                        $"El manual de usuario no se encontró en la carpeta de la aplicación.\n\nRuta buscada: {manualPath}",
                        "Manual no encontrado");
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowError($"Error al abrir el manual: {ex.Message}", "Error");
            }
        }

        private async void RemoteControlMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            // Obtener el ViewModel principal
            if (DataContext is MainViewModel viewModel)
            {
                // Crear ventana de configuración
                var settingsWindow = new RemoteControlSettingsWindow(viewModel.RemoteSettings)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Mostrar ventana modal
                var result = await settingsWindow.ShowDialog<bool>(this);

                // Si se guardó, aplicar los cambios
                if (result)
                {
                    // Only a true result, meaning the dialog saved, applies EditableSettings; any
                    // other result leaves the current settings unchanged.
                    viewModel.UpdateRemoteControlSettings(settingsWindow.EditableSettings);
                }
            }
        }

        /// <summary>
        /// This dialog also receives the remote-control settings, and as with remote control,
        /// changes apply only on a true result.
        /// </summary>
        private async void RemoteDisplayMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            // Obtener el ViewModel principal
            if (DataContext is MainViewModel viewModel)
            {
                // Crear ventana de configuración
                var settingsWindow = new RemoteDisplaySettingsWindow(viewModel.RemoteDisplaySettings, viewModel.RemoteSettings)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Mostrar ventana modal
                var result = await settingsWindow.ShowDialog<bool>(this);

                // Si se guardó, aplicar los cambios
                if (result)
                {
                    viewModel.UpdateRemoteDisplaySettings(settingsWindow.EditableSettings);
                }
            }
        }
        
        /// <summary>
        /// Unlike the other settings dialogs, this one reports changes through events.
        /// SettingsChanged applies a live preview without saving, and SettingsSaved applies and
        /// saves. Local functions let the same delegates be removed once the dialog closes.
        /// </summary>
        private async void ExtendedDisplayMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            // Obtener el ViewModel principal
            if (DataContext is MainViewModel viewModel)
            {
                // Crear ventana de configuración con la configuración actual
                var settingsWindow = new ExtendedDisplaySettingsWindow(viewModel.ExtendedDisplaySettings)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Event handlers para manejar los eventos de la ventana
                void LiveHandler(object? _, ExtendedDisplaySettings settings)
                {
                    viewModel.UpdateExtendedDisplaySettings(settings, save: false);
                }

                void SaveHandler(object? _, ExtendedDisplaySettings settings)
                {
                    viewModel.UpdateExtendedDisplaySettings(settings, save: true);
                }

                // Suscribir los event handlers
                settingsWindow.SettingsChanged += LiveHandler;
                settingsWindow.SettingsSaved += SaveHandler;

                // Mostrar ventana modal
                await settingsWindow.ShowDialog(this);
                
                // Desuscribir los event handlers
                settingsWindow.SettingsChanged -= LiveHandler;
                settingsWindow.SettingsSaved -= SaveHandler;
            }
        }

        private void LanguageEnglishMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            Console.WriteLine("🔘 English menu item clicked");
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.English);
        }

        private void LanguageSpanishMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            Console.WriteLine("🔘 Spanish menu item clicked");
            LocalizationManager.Instance.SetLanguage(SupportedLanguage.Spanish);
        }

        private async void LicenseAddMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            await OpenLicenseWindow(LicenseManagementTab.Activation);
        }

        private async void LicenseManageMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            await OpenLicenseWindow(LicenseManagementTab.Management);
        }

        /// <summary>
        /// Access is always re-evaluated after the license window closes, because activating or
        /// managing licenses there can change what the app may do.
        /// </summary>
        private async Task OpenLicenseWindow(LicenseManagementTab initialTab)
        {
            var licenseWindow = new LicenseManagementWindow(_licenseService, initialTab)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            await licenseWindow.ShowDialog(this);
            await RefreshLicenseAccessAfterManagementAsync();
        }

        /// <summary>
        /// The license list is first refreshed with false passed as given, and any failure is
        /// swallowed so evaluation still runs. Access is then applied, and the gate is shown for
        /// either RequiresGateDialog or Locked.
        /// </summary>
        private async Task RefreshLicenseAccessAfterManagementAsync()
        {
            try
            {
                var gate = new LicenseGateService(_licenseService);

                try
                {
                    await _licenseService.GetLicensesAsync(false);
                }
                catch
                {
                    // Refresh failures are ignored.
                }

                var access = await gate.EvaluateAsync();

                if (DataContext is MainViewModel mainVm)
                {
                    mainVm.ApplyLicenseAccess(access);
                }

                // Locked also triggers the gate here, which neither the startup path nor the
                // hourly revalidation checks for explicitly.
                if (access.RequiresGateDialog || access.Kind == LicenseAccessKind.Locked)
                {
                    var unlocked = await ShowLicenseGateUntilUnlockedAsync(gate, access);
                    if (!unlocked)
                    {
                        Close();
                        return;
                    }

                    access = await gate.EvaluateAsync();
                    if (DataContext is MainViewModel vm)
                    {
                        vm.ApplyLicenseAccess(access);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ License refresh after management error: " + ex.Message);
            }
        }

        /// <summary>
        /// Enter sends the message, and the key is not marked handled.
        /// </summary>
        private void MessageTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (DataContext is MainViewModel vm)
                {
                    vm.SendMessage();
                }
            }
        }

        /// <summary>
        /// This is the target of ChangeOutputCommand. The parameter string reaches the view model's
        /// command unchanged, and nothing happens without a MainViewModel.
        /// </summary>
        private void ExecuteChangeOutput(string? parameter)
        {
            if (DataContext is MainViewModel vm)
            {
                vm.ChangeOutputCommand.Execute(parameter);
            }
        }

        /// <summary>
        /// Only a TimerItem selection runs SelectPlaylistItemCommand; a cleared selection with a
        /// null SelectedItem is ignored.
        /// </summary>
        private void ListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox lb && DataContext is MainViewModel vm)
            {
                if (lb.SelectedItem is TimerItem item)
                {
                    vm.SelectPlaylistItemCommand.Execute(item);
                }
            }
        }

        /// <summary>
        /// Ctrl or Meta with S also lands here. The suggested file name carries a local timestamp
        /// in yyyyMMdd-HHmmss form.
        /// </summary>
        private async void ExportConfigurationMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is not MainViewModel viewModel)
                return;

            var saveFileDialog = new SaveFileDialog
            {
                Filters = new List<FileDialogFilter>
                {
                    new FileDialogFilter { Name = "Archivos JSON", Extensions = { "json" } },
                    new FileDialogFilter { Name = "Todos los archivos", Extensions = { "*" } }
                },
                InitialFileName = $"GaldeTro-Config-{DateTime.Now:yyyyMMdd-HHmmss}.json",
                DefaultExtension = "json"
            };

            // A null result means the dialog was cancelled, and nothing is written.
            var result = await saveFileDialog.ShowAsync(this);
            if (result != null)
            {
                try
                {
                    // The export runs on a thread-pool thread and is awaited, so a failure inside
                    // it is rethrown here and reported by the catch. The success notice is posted
                    // back to the UI thread.
                    await Task.Run(async () =>
                    {
                        await ConfigurationExporter.ExportConfigurationAsync(
                            result,
                            viewModel.CustomPresets,
                            viewModel.Playlist,
                            viewModel.RemoteSettings,
                            viewModel.RemoteDisplaySettings,
                            viewModel.ExtendedDisplaySettings);

                        // Mostrar notificación en el thread de UI
                        Dispatcher.UIThread.Post(() =>
                        {
                            NotificationService.ShowInfo("Configuración exportada correctamente.", "Exportación Exitosa");
                        }, DispatcherPriority.Normal);
                    });
                }
                catch (Exception ex)
                {
                    NotificationService.ShowError($"Error al exportar configuración: {ex.Message}", "Error de Exportación");
                }
            }
        }

        /// <summary>
        /// Ctrl or Meta with O also lands here. The read runs on a thread-pool task that is not
        /// awaited, so the outer catch only sees errors raised while starting it. Errors inside the
        /// task are shown by the inner catch on the UI thread.
        /// </summary>
        private async void ImportConfigurationMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is not MainViewModel viewModel)
                return;

            var openFileDialog = new OpenFileDialog
            {
                Filters = new List<FileDialogFilter>
                {
                    new FileDialogFilter { Name = "Archivos JSON", Extensions = { "json" } },
                    new FileDialogFilter { Name = "Todos los archivos", Extensions = { "*" } }
                },
                AllowMultiple = false
            };

            var result = await openFileDialog.ShowAsync(this);
            if (result != null && result.Length > 0)
            {
                try
                {
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            var importResult = await ConfigurationExporter.ImportConfigurationAsync(result[0]);
                            
                            await Dispatcher.UIThread.InvokeAsync(async () =>
                            {
                                // Confirmation is asked only after the file has been read, so a
                                // file that fails to import never prompts. Declining changes
                                // nothing.
                                if (NotificationService.ShowQuestion(
                                    "¿Deseas importar la configuración? Esto reemplazará tu configuración actual.",
                                    "Confirmar Importación"))
                                {
                                    // Limpiar y cargar presets
                                    viewModel.CustomPresets.Clear();
                                    // Existing presets are cleared first, then the imported ones
                                    // are added in the order the import result lists them, so
                                    // nothing is merged.
                                    foreach (var preset in importResult.CustomPresets)
                                    {
                                        viewModel.CustomPresets.Add(preset);
                                    }

                                    // Limpiar y cargar playlist
                                    viewModel.Playlist.Clear();
                                    // The playlist is replaced the same way, with old items
                                    // cleared and imported items added in order.
                                    foreach (var item in importResult.Playlist)
                                    {
                                        viewModel.Playlist.Add(item);
                                    }

                                    // Aplicar configuración de control remoto
                                    if (importResult.RemoteControlSettings != null)
                                    {
                                        // Only Host and Port are copied, and a missing host falls
                                        // back to localhost.
                                        var remoteSettings = new RemoteControlSettings
                                        {
                                            Host = importResult.RemoteControlSettings.Host ?? "localhost",
                                            Port = importResult.RemoteControlSettings.Port
                                        };
                                        viewModel.UpdateRemoteControlSettings(remoteSettings);
                                    }

                                    // Aplicar configuración de display remoto
                                    if (importResult.RemoteDisplaySettings != null)
                                    {
                                        // Missing colours fall back to the literals shown, while
                                        // the flags and refresh interval are copied as they are.
                                        var remoteDisplaySettings = new RemoteDisplaySettings
                                        {
                                            IsEnabled = importResult.RemoteDisplaySettings.IsEnabled,
                                            ShowProgressBar = importResult.RemoteDisplaySettings.ShowProgressBar,
                                            ShowCurrentTime = importResult.RemoteDisplaySettings.ShowCurrentTime,
                                            ShowMessage = importResult.RemoteDisplaySettings.ShowMessage,
                                            BackgroundColor = importResult.RemoteDisplaySettings.BackgroundColor ?? "#000000",
                                            PrimaryTextColor = importResult.RemoteDisplaySettings.PrimaryTextColor ?? "#FFFFFF",
                                            SecondaryTextColor = importResult.RemoteDisplaySettings.SecondaryTextColor ?? "#FFFFFF",
                                            RefreshIntervalMs = importResult.RemoteDisplaySettings.RefreshIntervalMs
                                        };
                                        viewModel.UpdateRemoteDisplaySettings(remoteDisplaySettings);
                                    }

                                    // Aplicar configuración de display extendido
                                    if (importResult.ExtendedDisplaySettings != null)
                                    {
                                        // Passing true saves these settings as well as applying
                                        // them, like SettingsSaved in the extended display dialog.
                                        var extendedSettings = new ExtendedDisplaySettings
                                        {
                                            ShowProgressBar = importResult.ExtendedDisplaySettings.ShowProgressBar,
                                            ShowTimeRemaining = importResult.ExtendedDisplaySettings.ShowTimeRemaining,
                                            ShowCurrentTime = importResult.ExtendedDisplaySettings.ShowCurrentTime,
                                            ShowMessage = importResult.ExtendedDisplaySettings.ShowMessage,
                                            ContinueCountingAfterZero = importResult.ExtendedDisplaySettings.ContinueCountingAfterZero,
                                            StartInCountUpMode = importResult.ExtendedDisplaySettings.StartInCountUpMode,
                                            BackgroundColor = importResult.ExtendedDisplaySettings.BackgroundColor ?? "#000000",
                                            PrimaryTextColor = importResult.ExtendedDisplaySettings.PrimaryTextColor ?? "#00C853",
                                            WarningTextColor = importResult.ExtendedDisplaySettings.WarningTextColor ?? "#FDD835",
                                            DangerTextColor = importResult.ExtendedDisplaySettings.DangerTextColor ?? "#FF3D00",
                                            SecondaryTextColor = importResult.ExtendedDisplaySettings.SecondaryTextColor ?? "#FFFFFF"
                                        };
                                        viewModel.UpdateExtendedDisplaySettings(extendedSettings, true);
                                    }

                                    NotificationService.ShowInfo("Configuración importada correctamente.", "Importación Exitosa");
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                NotificationService.ShowError($"Error al importar configuración: {ex.Message}", "Error de Importación");
                            });
                        }
                    });
                }
                catch (Exception ex)
                {
                    NotificationService.ShowError($"Error al importar configuración: {ex.Message}", "Error de Importación");
                }
            }
        }

        /// <summary>
        /// A double click on a playlist name switches the item into rename mode. It focuses the
        /// first TextBox found in the same parent Grid and selects its text; if there is none, only
        /// IsRenaming changes.
        /// </summary>
        private void PlaylistItemName_MouseDown(object? sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount == 2 && sender is TextBlock textBlock)
            {
                if (textBlock.DataContext is TimerItem item)
                {
                    item.IsRenaming = true;
                    
                    // Enfocar el TextBox
                    if (textBlock.Parent is Grid grid)
                    {
                        var textBox = grid.Children.OfType<TextBox>().FirstOrDefault();
                        if (textBox != null)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the TextBox ends rename mode, which is also how Enter finishes a rename.
        /// </summary>
        private void PlaylistItemNameTextBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (textBox.DataContext is TimerItem item)
                {
                    item.IsRenaming = false;
                }
            }
        }

        /// <summary>
        /// Enter moves focus to the next control in tab order, which raises LostFocus and ends
        /// renaming there; with no next control, nothing happens. Escape ends rename mode directly
        /// without moving focus.
        /// </summary>
        private void PlaylistItemNameTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (sender is TextBox textBox)
                {
                    // Mover el foco a otro control para forzar LostFocus
                    var nextControl = KeyboardNavigationHandler.GetNext(textBox, NavigationDirection.Next);
                    nextControl?.Focus();
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (sender is TextBox textBox)
                {
                    // También salir del modo edición al presionar Escape
                    if (textBox.DataContext is TimerItem item)
                    {
                        item.IsRenaming = false;
                    }
                }
            }
        }
        
        // ==================== CUSTOM PRESETS ====================
        
        private void CustomPresetsListBox_DoubleTapped(object? sender, TappedEventArgs e)
        {
            // A double tap loads the selected preset only while the timer is stopped. The list's
            // selection, not the tapped point, decides which preset is loaded.
            if (sender is ListBox lb && lb.SelectedItem is CustomPreset preset)
            {
                if (DataContext is MainViewModel vm && !vm.IsRunning)
                {
                    vm.LoadPresetOnDoubleClick(preset);
                }
            }
        }
    }
}
