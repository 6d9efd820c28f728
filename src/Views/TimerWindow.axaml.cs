using Avalonia.Controls;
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
    }
}
