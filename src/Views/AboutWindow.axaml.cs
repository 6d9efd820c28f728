/*
 * Shows the application's informational version and closes from its button.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GaldeTro.Services;

namespace GaldeTro.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        VersionText.Text = $"Versión {AppVersionInfo.InformationalVersion}";
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e) => Close();
}
