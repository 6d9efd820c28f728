using Avalonia.Controls;

namespace GaldeTro
{
    public partial class MainWindow : Window
    {
    }
}
