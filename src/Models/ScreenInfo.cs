/*
 * Models a display for selection. ScreenInfo stores the layout values it is given, and when a
 * RealMonitorInfo is attached it prefers that monitor's friendly name and size for the text it
 * shows. Display strings come from the localization manager and use one-based screen numbers.
 * IsSelected is set at construction to mark the default choice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GaldeTro.Localization;
using System;

namespace GaldeTro.Models;

// Información de un monitor real
public class RealMonitorInfo
{
    public string DeviceName { get; set; } = "";
    public string FriendlyName { get; set; } = "";
    public string DeviceID { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public int Left { get; set; }
    public int Top { get; set; }
    public bool IsPrimary { get; set; }
}

public partial class ScreenInfo : ObservableObject
{
    [ObservableProperty]
    private int index;

    [ObservableProperty]
    private string deviceName;

    [ObservableProperty]
    private int width;

    [ObservableProperty]
    private int height;

    [ObservableProperty]
    private int left;

    [ObservableProperty]
    private int top;

    [ObservableProperty]
    private bool isPrimary;

    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// Index is zero-based, so the screen at index 0 is shown as number 1 next to its friendly
    /// name.
    /// </summary>
    public string DisplayName => LocalizationManager.Instance.GetString("Screen.DisplayName", Index + 1, GetFriendlyName());
    public string Resolution => $"{GetRealWidth()}x{GetRealHeight()}";
    public string Position => $"({Left}, {Top})";
    public string FullDescription
    {
        get
        {
            // The primary suffix is added only for the primary screen; other screens end right
            // after the position text.
            string primaryText = IsPrimary ? " " + LocalizationManager.Instance.GetString("Screen.PrimarySuffix") : string.Empty;
            return $"{DisplayName} - {Resolution} {Position}{primaryText}";
        }
    }

    // Obtener nombre amigable basado en información del monitor real
    public string GetFriendlyName()
    {
        // Si tenemos información del monitor real, usarla
        if (RealMonitorInfo != null && !string.IsNullOrEmpty(RealMonitorInfo.FriendlyName))
        {
            return RealMonitorInfo.FriendlyName;
        }

        // Fallback: basado en el índice y si es primario
        if (IsPrimary || DeviceName.Contains("DISPLAY1", StringComparison.OrdinalIgnoreCase))
        {
            // A screen counts as primary here if it is flagged so, or if its device name contains
            // DISPLAY1 in any letter case, even when IsPrimary is false.
            return LocalizationManager.Instance.GetString("Screen.Primary");
        }
        else
        {
            return LocalizationManager.Instance.GetString("Screen.Number", Index + 1);
        }
    }

    // Acceso a la información del monitor real
    private int GetRealWidth() => RealMonitorInfo?.Width ?? Width;
    /// <summary>
    /// Both sizes fall back to the Width and Height given to the constructor only when no
    /// RealMonitorInfo is attached.
    /// </summary>
    private int GetRealHeight() => RealMonitorInfo?.Height ?? Height;

    // Referencia al monitor real
    public RealMonitorInfo? RealMonitorInfo { get; }

    public ScreenInfo(int index, string deviceName, int width, int height, int left, int top, bool isPrimary, RealMonitorInfo? realMonitorInfo = null)
    {
        Index = index;
        DeviceName = deviceName;
        Width = width;
        Height = height;
        Left = left;
        Top = top;
        IsPrimary = isPrimary;
        // With fewer than two screens, none starts selected.
        IsSelected = index == 1; // Por defecto el monitor 2
        RealMonitorInfo = realMonitorInfo;
    }
}
