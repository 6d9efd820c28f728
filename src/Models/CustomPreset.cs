/*
 * Holds a named countdown duration as an observable model; DurationText formats it as hours,
 * minutes and seconds, so a span of 1 h 5 min 3 s reads "01:05:03".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace GaldeTro.Models
{
    public partial class CustomPreset : ObservableObject
    {
        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private TimeSpan duration;

        public string DurationText => Duration.ToString(@"hh\:mm\:ss");

        public CustomPreset(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public CustomPreset()
        {
            Name = "";
            Duration = TimeSpan.Zero;
        }
    }
}
