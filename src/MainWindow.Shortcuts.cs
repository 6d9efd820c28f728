/*
 * Turns key presses on the main window into view-model commands and menu-handler calls. The
 * handler does nothing when there is no MainViewModel or when the key came from a TextBox or
 * TextBlock. It checks Ctrl or Meta combinations first and single keys after that. It sets
 * e.Handled only when it has acted, so any other key keeps routing to the window's normal
 * processing.
 */
using Avalonia.Controls;
using GaldeTro.ViewModels;
using System;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace GaldeTro;

public partial class MainWindow : Window
{
    /// <summary>
    /// This is registered as a tunnelling handler in the constructor, so it sees keys before the
    /// focused control does; that is why it has to skip text sources itself.
    /// </summary>
    private void MainWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not MainViewModel vm) return;

        // Ignore Shortcuts while typing
        if (e.Source is TextBox || e.Source is TextBlock)
        {
             return;
        }

        // Ctrl Combinations
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta))
        {
            // Every Ctrl or Meta press returns after this switch, so combinations such as Ctrl+R
            // never reach the single-key cases, and unmatched ones stay unhandled.
            switch (e.Key)
            {
                case Key.O:
                    ImportConfigurationMenuItem_Click(sender, e); 
                    e.Handled = true;
                    break;
                case Key.S: 
                    ExportConfigurationMenuItem_Click(sender, e);
                    e.Handled = true;
                    break;
            }
            return;
        }

        // Single Keys
        switch (e.Key)
        {
            // Space toggles between pause and start, depending on IsRunning.
            case Key.Space:
                if (vm.IsRunning) vm.PauseCommand.Execute(null);
                else vm.StartCommand.Execute(null);
                e.Handled = true;
                break;
            
            case Key.R:
                vm.ResetCommand.Execute(null);
                e.Handled = true;
                break;
            
            // Both the keypad plus key and the main-keyboard plus key send the same text parameter
            // to AdjustTimeCommand.
            case Key.Add:
            case Key.OemPlus:
                vm.AdjustTimeCommand.Execute("5min");
                e.Handled = true;
                break;

            case Key.Subtract:
            case Key.OemMinus:
                vm.AdjustTimeCommand.Execute("-5min");
                e.Handled = true;
                break;

            // Arrow keys are consumed only in playlist mode; otherwise they stay unhandled and
            // move focus as usual.
            case Key.Left:
                if (vm.IsPlaylistMode) 
                {
                    vm.PreviousPlaylistItemCommand.Execute(null);
                    e.Handled = true;
                }
                break;

            case Key.Right:
                if (vm.IsPlaylistMode) 
                {
                    vm.NextPlaylistItemCommand.Execute(null);
                    e.Handled = true;
                }
                break;
                
            case Key.F1: // Manual
                ManualMenuItem_Click(sender, e);
                e.Handled = true;
                break;

            // When no second screen is available, F11 is left unhandled.
            case Key.F11: // Second screen
                if (vm.HasSecondScreen)
                {
                    vm.ExtendToSecondScreenCommand.Execute(null);
                    e.Handled = true;
                }
                break;

            case Key.Escape:
                // Fullscreen handling
                if (vm.IsFullscreen || vm.SelectedOutput == "Clock" || vm.SelectedOutput == "Black")
                {
                    // Leaving fullscreen runs the same command that F11 uses. When output is Clock
                    // or Black but the window is not fullscreen, the timer window is minimized
                    // instead.
                    if (vm.IsFullscreen) vm.ExtendToSecondScreenCommand.Execute(null); // Exit Fullscreen
                    else vm.MinimizeTimerWindow(); // Already in presentation output
                    e.Handled = true;
                }
                break;
        }
    }
}
