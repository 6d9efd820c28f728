/*
 * Holds a named timer length as separate hours, minutes and seconds with change notification, plus
 * completed and renaming flags; Duration and DurationText are recomputed from those parts on every
 * read.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GaldeTro.Models;

public partial class TimerItem : ObservableObject
{
    [ObservableProperty]
    private string name = string.Empty;

    [ObservableProperty]
    private int hours;

    [ObservableProperty]
    private int minutes;

    [ObservableProperty]
    private int seconds;

    [ObservableProperty]
    private bool isCompleted;

    [ObservableProperty]
    private bool isRenaming;

    public TimeSpan Duration => new TimeSpan(Hours, Minutes, Seconds);
    
    /// <summary>
    /// The hh part shows only hours within a day, so Hours = 30 normalizes to one day six hours and
    /// displays "06:00:00".
    /// </summary>
    public string DurationText => Duration.ToString(@"hh\:mm\:ss");

    public TimerItem()
    {
    }

    public TimerItem(string name, int hours, int minutes, int seconds)
    {
        Name = name;
        Hours = hours;
        Minutes = minutes;
        Seconds = seconds;
    }

    /// <summary>
    /// Only the hours, minutes and seconds components are taken, so the days of a 1-day-2-hour span
    /// are dropped and it becomes 2 hours.
    /// </summary>
    public TimerItem(string name, TimeSpan duration) : this(name, duration.Hours, duration.Minutes, duration.Seconds)
    {
    }
}
