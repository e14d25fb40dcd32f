/*
 * Shows a modal update prompt with an embedded page that appears only once it finishes loading,
 * and three buttons that set DialogResult for the caller, one of which also records today's day in
 * settings.
 */
namespace OneCommander
{
    using Alphaleonis.Win32.Filesystem;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for WindowUpdater.xaml
    /// </summary>
    public partial class WindowUpdater : Window
    {
        public WindowUpdater()
        {
            InitializeComponent();

            // Kept hidden until LoadCompleted fires, so the page is never shown half-loaded.
            webbrowser.Visibility = Visibility.Hidden;

            webbrowser.Focus();
            webbrowser.LoadCompleted += delegate (object sender, NavigationEventArgs e)
            {
                webbrowser.Visibility = Visibility.Visible;
            };

            webbrowser.Navigate("https://updates.example/software/onecommander/updater/history.html");
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        private void btnNotToday_Click(object sender, RoutedEventArgs e)
        {
            // Stores only the day of the month, for example 14 on the 14th, not the full date.
            Properties.Settings.Default.DayUpdateChecked = DateTime.Today.Day;

            DialogResult = false;

            Close();
        }
    }
}
