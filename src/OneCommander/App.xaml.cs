/*
 * Enforces a single running instance at startup: the first instance keeps its own arguments and
 * starts normally, while arguments later passed to it through the instance manager are appended to
 * the main window, which is then activated on the UI thread.
 */
namespace OneCommander
{
    using System;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string[] CommandLineArgs { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            CommandLineArgs = e.Args;

            // Check if app is already running
            if (SingleInstanceApplication.ApplicationInstanceManager.CreateSingleInstance(Assembly.GetExecutingAssembly().GetName().Name, (sender, args) =>
            {
                if (args == null)
                {
                    return;
                }

                if (Dispatcher == null)
                {
                    return;
                }

                var activateAction = new Action<bool>(x =>
                {
                    var mainWindow = MainWindow as MainWindow;

                    if (mainWindow == null)
                    {
                        return;
                    }

                    mainWindow.ApendArgs(args.CommandLineArgs);

                    mainWindow.Activate(x);
                });

                // Invoke runs the action on the dispatcher's UI thread, where the window may be
                // touched, and passes true on to Activate.
                Dispatcher.Invoke(activateAction, true);
            }))
            {
                // Reached only when CreateSingleInstance, keyed by the assembly name, returns
                // true; otherwise base.OnStartup is skipped and the Startup event is not raised.
                base.OnStartup(e);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }
    }
}
