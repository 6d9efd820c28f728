using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Converters;
using Avalonia.Media;
using GaldeTro.ViewModels;

namespace GaldeTro.Views;

// Ventana de presentación (segunda pantalla); DataContext = MainViewModel
public partial class TimerWindow : Window
{
    // [State, PrimaryTextColor, WarningTextColor, DangerTextColor] → color del tiempo según el estado
    public static readonly IMultiValueConverter StateBrush = new FuncMultiValueConverter<object?, IBrush?>(values =>
    {
        var v = values.ToArray();
        return v[0] is TimerState state && v[1 + (int)state] is string text && Color.TryParse(text, out var color)
            ? new SolidColorBrush(color)
            : null;
    });

    public TimerWindow()
    {
        InitializeComponent();
        // Es para el público: si el sistema la activa (p. ej. al pasar a pantalla completa), el foco
        // vuelve a la ventana principal, donde están los atajos del operador.
        Activated += (_, _) => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Activate();
    }
}
