using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using GaldeTro.Helpers;
using GaldeTro.ViewModels;

namespace GaldeTro.Services;

/// <summary>
/// Servidor HTTP del control remoto: sirve las dos páginas de wwwroot y la API sobre el MainViewModel.
/// Todo acceso al view model (lecturas y comandos) se hace en el hilo de UI.
/// </summary>
public sealed class RemoteControlServer : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly MainViewModel _viewModel;
    private HttpListener? _listener;

    public RemoteControlServer(MainViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Escucha en http://{host}:{port}/. Si el puerto no se puede abrir, lo registra y devuelve false.
    /// </summary>
    public bool Start(string host, int port)
    {
        Stop();
        var prefix = $"http://{host}:{port}/";
        var listener = new HttpListener();
        try
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
        }
        catch (Exception ex)
        {
            AppLogger.Error($"No se pudo iniciar el control remoto en {prefix}", ex);
            listener.Close();
            return false;
        }

        _listener = listener;
        // Fuera del hilo de UI: el bucle no debe ocupar el dispatcher.
        _ = Task.Run(() => AcceptLoopAsync(listener));
        AppLogger.Info($"Control remoto escuchando en {prefix}");
        return true;
    }

    public void Stop()
    {
        var listener = _listener;
        _listener = null;
        listener?.Close();
    }

    public void Dispose() => Stop();

    private async Task AcceptLoopAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return; // Detenido
            }
            catch (Exception ex)
            {
                AppLogger.Warning("Control remoto: error al aceptar una petición", ex);
                continue;
            }

            _ = HandleAsync(context);
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var method = context.Request.HttpMethod;
            var path = context.Request.Url?.AbsolutePath.TrimEnd('/') ?? string.Empty;

            if (method == "GET" && path == "")
            {
                await WritePageAsync(response, "index.html");
            }
            else if (method == "GET" && path == "/display"
                     && await Dispatcher.UIThread.InvokeAsync(() => _viewModel.RemoteDisplaySettings.IsEnabled))
            {
                await WritePageAsync(response, "display.html");
            }
            else if (method == "GET" && path == "/api/status")
            {
                await WriteStatusAsync(response);
            }
            else if (method == "POST" && GetCommand(path) is { } command)
            {
                var parameter = path == "/api/adjust" ? context.Request.QueryString["value"] : null;
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (command.CanExecute(parameter))
                    {
                        command.Execute(parameter);
                    }
                });
                await WriteStatusAsync(response);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
        catch (Exception ex)
        {
            AppLogger.Warning($"Control remoto: error en {context.Request.Url}", ex);
            try { response.StatusCode = 500; } catch { /* cabeceras ya enviadas */ }
        }
        finally
        {
            try { response.Close(); } catch { /* cliente desconectado */ }
        }
    }

    private IRelayCommand? GetCommand(string path) => path switch
    {
        "/api/start" => _viewModel.StartCommand,
        "/api/pause" => _viewModel.PauseCommand,
        "/api/reset" => _viewModel.ResetCommand,
        "/api/next" => _viewModel.NextPlaylistItemCommand,
        "/api/previous" => _viewModel.PreviousPlaylistItemCommand,
        "/api/adjust" => _viewModel.AdjustTimeCommand,
        _ => null
    };

    private async Task WriteStatusAsync(HttpListenerResponse response)
    {
        var status = await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var vm = _viewModel;
            var display = vm.RemoteDisplaySettings;
            return new
            {
                timeText = vm.TimeText,
                state = vm.State.ToString(),
                isRunning = vm.IsRunning,
                progress = vm.Progress,
                currentTime = vm.CurrentTimeText,
                message = vm.CurrentMessage,
                selectedOutput = vm.SelectedOutput,
                remoteDisplay = new
                {
                    isEnabled = display.IsEnabled,
                    showProgressBar = display.ShowProgressBar,
                    showCurrentTime = display.ShowCurrentTime,
                    showMessage = display.ShowMessage,
                    backgroundColor = display.BackgroundColor,
                    primaryTextColor = display.PrimaryTextColor,
                    secondaryTextColor = display.SecondaryTextColor,
                    refreshIntervalMs = display.RefreshIntervalMs
                }
            };
        });
        response.Headers["Cache-Control"] = "no-store";
        await WriteAsync(response, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(status, JsonOptions));
    }

    private static async Task WritePageAsync(HttpListenerResponse response, string fileName)
    {
        var bytes = await File.ReadAllBytesAsync(AppPaths.GetContentPath("wwwroot", fileName));
        await WriteAsync(response, "text/html; charset=utf-8", bytes);
    }

    private static async Task WriteAsync(HttpListenerResponse response, string contentType, byte[] body)
    {
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body);
    }
}
