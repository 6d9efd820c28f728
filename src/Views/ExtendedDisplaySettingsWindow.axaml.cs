using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using GaldeTro.Settings;

namespace GaldeTro.Views;

// Edita una copia; cada cambio válido se previsualiza con SettingsChanged
public partial class ExtendedDisplaySettingsWindow : Window
{
    private readonly ExtendedDisplaySettings _original;
    private readonly ExtendedDisplaySettings _edit;
    private bool _saved;

    public event EventHandler<ExtendedDisplaySettings>? SettingsChanged;
    public event EventHandler<ExtendedDisplaySettings>? SettingsSaved;

    public ExtendedDisplaySettingsWindow(ExtendedDisplaySettings current)
    {
        _original = current;
        _edit = current.Clone();
        DataContext = _edit;
        InitializeComponent();
        _edit.PropertyChanged += (_, _) => SettingsChanged?.Invoke(this, _edit);
    }

    // Un color que no se puede leer se marca y no se aplica
    private void ColorBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox { Tag: string property } box) return;
        var valid = Color.TryParse(box.Text ?? "", out _);
        DataValidationErrors.SetErrors(box, valid ? null : ["Color no válido (#RRGGBB)"]);
        if (valid) typeof(ExtendedDisplaySettings).GetProperty(property)!.SetValue(_edit, box.Text);
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        _saved = true;
        SettingsSaved?.Invoke(this, _edit);
        Close();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e) => Close();

    // Cerrar sin guardar devuelve la vista previa a la configuración original
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        if (!_saved && !e.Cancel) SettingsChanged?.Invoke(this, _original);
    }
}
