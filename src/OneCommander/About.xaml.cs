using System.Reflection;
using System.Windows;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Shows the program's name and version, read from the running executable. OK or Escape
        /// closes the dialog.
        /// </summary>
        public About()
        {
            InitializeComponent();
            AssemblyName program = Assembly.GetEntryAssembly().GetName();
            txtVersion.Text = program.Name + " v" + program.Version;
        }
    }
}
