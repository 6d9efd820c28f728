// PLACEHOLDER: replaced by the updates work (issue 7); deleted when the real type lands.
using Avalonia.Controls;
namespace GaldeTro.Services
{
    public static class AppUpdateFlow
    {
        public static Task CheckFromMenuAsync(Window owner) => throw new NotImplementedException();
        public static Task DownloadAndInstallAsync(ReleaseInfoDto release, Window owner) => throw new NotImplementedException();
    }
}
