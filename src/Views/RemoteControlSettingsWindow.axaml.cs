/*
 * Settings dialog that checks the host and port text. It writes both into its clone only when both
 * pass, then closes with true; bad input keeps it open with a message.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GaldeTro.Settings;

namespace GaldeTro.Views;

/// <summary>
/// Edita una copia del host y el puerto del control remoto; el llamador aplica EditableSettings si devuelve true.
/// </summary>
public partial class RemoteControlSettingsWindow : Window
{
    public RemoteControlSettings EditableSettings { get; }

    public RemoteControlSettingsWindow(RemoteControlSettings current)
    {
        // Cloned so that edits never reach the caller's object until the caller applies the
        // result.
        EditableSettings = current.Clone();
        InitializeComponent();
        HostTextBox.Text = EditableSettings.Host;
        PortTextBox.Text = EditableSettings.Port.ToString();
    }

    private void Input_TextChanged(object? sender, TextChangedEventArgs e)
    {
        AddressText.Text = $"http://{HostTextBox.Text?.Trim()}:{PortTextBox.Text?.Trim()}/";
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        var host = HostTextBox.Text?.Trim() ?? string.Empty;
        string? error = null;
        if (host.Length == 0)
        {
            error = "El host no puede estar vacío.";
        }
        else if (!int.TryParse(PortTextBox.Text?.Trim(), out var port) || port < 1 || port > 65535)
        {
            error = "El puerto debe ser un número entre 1 y 65535.";
        }
        else
        {
            // Host and Port are written only here, so a refused attempt leaves EditableSettings as
            // it was.
            EditableSettings.Host = host;
            EditableSettings.Port = port;
            Close(true);
            return;
        }

        ErrorText.Text = error;
        ErrorText.IsVisible = true;
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e) => Close(false);
}
