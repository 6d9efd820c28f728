/*
 * Window for license activation and management. It builds a LicenseManagementViewModel opened on
 * the given tab and binds it as DataContext. It starts the view model's asynchronous load once the
 * window has opened. Two static converters turn a license, and a license status, into display
 * text.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using GaldeTro.Models;
using GaldeTro.Services;
using GaldeTro.ViewModels;

namespace GaldeTro.Views
{
    /// <summary>
    /// Activación y gestión de las licencias de este equipo.
    /// </summary>
    public partial class LicenseManagementWindow : Window
    {
        /// <summary>
        /// A null license gives an empty string, so a binding with nothing selected shows no key
        /// instead of failing.
        /// </summary>
        public static readonly FuncValueConverter<LicenseInfo?, string> MaskedKeyConverter =
            new(license => license?.GetMaskedKey() ?? string.Empty);

        /// <summary>
        /// Every value not matched above falls to the last arm and shows as "Caducada".
        /// </summary>
        public static readonly FuncValueConverter<LicenseStatus, string> StatusConverter =
            new(status => status switch
            {
                LicenseStatus.Active => "Activa",
                LicenseStatus.Pending => "Pendiente",
                LicenseStatus.Suspended => "Suspendida",
                LicenseStatus.Revoked => "Revocada",
                _ => "Caducada"
            });

        private readonly LicenseManagementViewModel _viewModel;

        public LicenseManagementWindow(LicenseService licenseService, LicenseManagementTab initialTab)
        {
            InitializeComponent();
            _viewModel = new LicenseManagementViewModel(licenseService, initialTab);
            DataContext = _viewModel;
            // Loading waits for Opened because a constructor cannot await.
            Opened += LicenseManagementWindow_Opened;
        }

        /// <summary>
        /// InitializeAsync catches its own errors and shows them in StatusMessage.
        /// </summary>
        private async void LicenseManagementWindow_Opened(object? sender, EventArgs e)
        {
            await _viewModel.InitializeAsync();
        }
    }
}
