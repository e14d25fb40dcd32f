using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;

namespace OneCommander
{
    /// <summary>
    /// Keeps a command interpreter running with its input, output and errors redirected. Each
    /// output line arrives through ObservableOutput, each error line through
    /// ObservableOutputErrors, on the thread that created the helper when that thread has a
    /// synchronization context (the UI thread).
    /// </summary>
    public class ProgramHelper
    {
        private readonly string exe;
        private readonly string args;
        private readonly Subject<string> output = new Subject<string>();
        private readonly Subject<string> errors = new Subject<string>();
        // Echoed after each command; its line in the output marks the end of that command.
        private readonly string doneMarker = "#done-" + Guid.NewGuid().ToString("N");
        private Process process;

        public ProgramHelper()
            : this("cmd", "")
        {
        }

        public ProgramHelper(string exe, string args)
        {
            this.exe = exe;
            this.args = args;
            SynchronizationContext context = SynchronizationContext.Current;
            ObservableOutput = context == null ? output : output.ObserveOn(context);
            ObservableOutputErrors = context == null ? errors : errors.ObserveOn(context);
        }

        public IObservable<string> ObservableOutput { get; }

        public IObservable<string> ObservableOutputErrors { get; }

        /// <summary>
        /// True from RunCommand until the command's output has ended.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Starts the interpreter.
        /// </summary>
        public void init()
        {
            // The interpreter writes in the console's OEM code page.
            Encoding console = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            var started = new Process
            {
                StartInfo = new ProcessStartInfo(exe, args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = console,
                    StandardErrorEncoding = console
                }
            };
            // Lines still arriving from an interpreter that Cancel replaced are dropped.
            started.OutputDataReceived += (s, e) =>
            {
                if (started == process)
                {
                    OnOutput(e.Data);
                }
            };
            started.ErrorDataReceived += (s, e) =>
            {
                if (started == process && e.Data != null)
                {
                    errors.OnNext(e.Data);
                }
            };
            process = started;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Sends the command line to the interpreter, starting a new one if the last has exited.
        /// </summary>
        public void RunCommand(string command)
        {
            if (process == null || process.HasExited)
            {
                init();
            }
            IsBusy = true;
            process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("echo " + doneMarker);
        }

        /// <summary>
        /// Ends the running command by ending the interpreter with every program it started, then
        /// starts a fresh interpreter. Does nothing before init.
        /// </summary>
        public void Cancel()
        {
            if (process == null)
            {
                return;
            }
            if (!process.HasExited)
            {
                using (Process kill = Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + process.Id) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    kill.WaitForExit();
                }
            }
            IsBusy = false;
            init();
        }

        /// <summary>
        /// The marker's lines (the echoed command and its output) are not passed on; the output
        /// line that is the marker alone ends the command.
        /// </summary>
        private void OnOutput(string line)
        {
            if (line == null)
            {
                IsBusy = false;
                return;
            }
            if (line.Contains(doneMarker))
            {
                if (line == doneMarker)
                {
                    IsBusy = false;
                }
                return;
            }
            output.OnNext(line);
        }
    }
}
