using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GaldeTro.Models;
using GaldeTro.Services;
using GaldeTro.ViewModels;

namespace GaldeTro.Views
{
    /// <summary>
    /// Bloquea la app hasta que se activa una licencia. La única vía de activación es
    /// ActivateLicenseCommand del view model; WasUnlocked pasa a true solo cuando el view model
    /// añade la licencia que el servidor dio por válida.
    /// </summary>
    public partial class LicenseGateWindow : Window
    {
        private readonly LicenseManagementViewModel _viewModel;

        public bool WasUnlocked { get; private set; }

        public LicenseGateWindow(LicenseService licenseService, LicenseAccessState state)
        {
            InitializeComponent();
            StateMessageText.Text = state.Message;
            _viewModel = new LicenseManagementViewModel(licenseService, LicenseManagementTab.Activation);
            // The view model adds a licence to this (initially empty) list only after the server
            // accepted the activation.
            _viewModel.Licenses.CollectionChanged += Licenses_CollectionChanged;
            DataContext = _viewModel;
        }

        private void Licenses_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Replace)
            {
                WasUnlocked = true;
                Close();
            }
        }

        private void ExitButton_Click(object? sender, RoutedEventArgs e)
        {
            WasUnlocked = false;
            Close();
        }
    }
}
