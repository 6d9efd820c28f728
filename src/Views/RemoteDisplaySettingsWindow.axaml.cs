using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GaldeTro.Settings;

namespace GaldeTro.Views;

/// <summary>
/// Edita una copia de la configuración de la pantalla remota; el llamador aplica EditableSettings si devuelve true.
/// </summary>
public partial class RemoteDisplaySettingsWindow : Window
{
    public RemoteDisplaySettings EditableSettings { get; }

    public RemoteDisplaySettingsWindow(RemoteDisplaySettings current, RemoteControlSettings remote)
    {
        EditableSettings = current.Clone();
        InitializeComponent();
        DataContext = EditableSettings;
        AddressText.Text = $"http://{remote.Host}:{remote.Port}/display";
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        EditableSettings.RefreshIntervalMs = Math.Max(100, EditableSettings.RefreshIntervalMs);
        Close(true);
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e) => Close(false);
}
