/*
 * Hosts a command console inside a WPF control. A ProgramHelper is created for "cmd", and its
 * standard-output and error observables are subscribed so that each line they push is appended to
 * the output collection. Each line typed into the input box is sent to the helper when Enter is
 * pressed. Two observable collections are the ItemsSource of the input and output controls, so
 * adding to them updates the display. init may be called again, because it drops the old
 * subscriptions before it creates a new helper.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for ControlCMD.xaml
    /// </summary>
    public partial class ControlCMD : UserControl
    {
        /// <summary>
        /// Holds the newest command first, since each entered line is inserted at index 0; it feeds
        /// the input control's list.
        /// </summary>
        ObservableCollection<string> CmdInputHistory = new ObservableCollection<string>();
        ObservableCollection<string> CmdOutputHistory = new ObservableCollection<string>();
        ProgramHelper helper;
        private IDisposable obsOutput;
        private IDisposable obsError;

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy",
            typeof(Boolean),
            typeof(ControlCMD),
            new FrameworkPropertyMetadata(Boolean.Parse("false"))
        );

        public Boolean IsBusy
        {
            get { return (Boolean)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }



        public ControlCMD()
        {
            InitializeComponent();

            // Binding to the collection instances themselves means later Add and Insert calls show
            // up without rebinding.
            CMDInput.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = CmdInputHistory });
            CMDOutput.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = CmdOutputHistory });
            init();
        }


        ///
        /// Stop process
        ///
        private void CMDInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+C is caught in the preview phase and marked handled so it does not reach the
            // input box's own key handling; it is sent to the helper's Cancel instead.
            if (e.Key == Key.C && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
            {
                helper.Cancel();
                e.Handled = true;
            }
        }

        private void CMDInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var text = CMDInput.Text;

                // The command is sent before it is recorded, and it is recorded even when
                // HandleCommand drops it because the helper is busy.
                HandleCommand(text);

                CmdInputHistory.Insert(0, text);


                // The editable ComboBox keeps its text in the template part named
                // PART_EditableTextBox, and clearing that box empties the input. The null check
                // covers a template without that part.
                var cmdInput = CMDInput.Template.FindName("PART_EditableTextBox", CMDInput) as TextBox;
                if (cmdInput != null)
                {
                    cmdInput.Clear();
                }
            }
        }
        private void CMDInput_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }


        private void CMDInput_GotFocus(object sender, RoutedEventArgs e)
        {
        }


        private async Task WriteOutputLine(string line)
        {
            CmdOutputHistory.Add(line);
        }

        public void init()
        {
            // Disposing first leaves both fields null, so the checks below always subscribe to the
            // new helper rather than keeping handlers on the old one.
            DisposeEvents();

            helper = new ProgramHelper("cmd", "");
            helper.init();

            if (obsOutput == null)
            {
                obsOutput = helper.ObservableOutput.Subscribe(HandleObservableSTDOUT);

            }

            if (obsError == null)
            {
                obsError = helper.ObservableOutputErrors.Subscribe(HandleObservableError);

            }




        }

        private void DisposeEvents()
        {
            if (obsOutput != null)
            {
                obsOutput.Dispose();
                obsOutput = null;
            }
            if (obsError != null)
            {
                obsError.Dispose();
                obsError = null;
            }
        }


        /// <summary>
        /// These async void wrappers adapt the Task-returning handlers to the plain delegates that
        /// Subscribe takes. Both streams end in the same output list, so error lines look the same
        /// as normal output.
        /// </summary>
        private async void HandleObservableSTDOUT(string line)
        {
            await HandleMessageSTDOUT(line);
        }
        private async void HandleObservableError(string line)
        {
            await HandleMessageERROR(line);
        }
        private async Task HandleMessageSTDOUT(string line)
        {
            CmdOutputHistory.Add(line);
        }
        private async Task HandleMessageERROR(string line)
        {
            CmdOutputHistory.Add(line);
        }

        private void HandleCommand(string command)
        {
            if (helper != null && helper.IsBusy)
            {
                return;
            }
            helper.RunCommand(command);
        }
    }
}
