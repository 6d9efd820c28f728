using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GaldeTro.Helpers;

/// <summary>
/// bool → IsVisible (true visible, anything else hidden).
/// </summary>
public class BoolToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true;
}

/// <summary>
/// Estado del elemento de la playlist: completado en verde, pendiente en gris.
/// </summary>
public class BoolToPlaylistStatusBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Brushes.LimeGreen : Brushes.Gray;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Texto del estado del elemento de la playlist.
/// </summary>
public class BoolToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Completado" : "Pendiente";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
