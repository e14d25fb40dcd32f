using System.Windows;
using System.Windows.Interop;
using System.Security.Principal;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
