using System;
using System.ComponentModel;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    public enum InstallationState
    {
        DetectedNewer,
        Applying,
        NotInstalled,
        Installed,
        Success,
        Failed
    }

    /// <summary>
    /// Follows the Burn engine through detection, planning and applying, and tells the window each
    /// state it reaches, on the thread that created this model (the window's, when one is there).
    /// </summary>
    public class InstallerMainWindowViewModel : INotifyPropertyChanged
    {
        private readonly BootstrapperApplication _bootstrapper;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private InstallationState _state;
        private bool _newerDetected;
        private bool _productPresent;
        private string _errorMessage;
        private Action _afterApply;

        public InstallerMainWindowViewModel(BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;
            bootstrapper.DetectRelatedBundle += (s, e) =>
            {
                if (e.Operation != RelatedOperation.Downgrade) return;
                _newerDetected = true;
                State = InstallationState.DetectedNewer;
            };
            // The chain's last package is the product; any prerequisites are detected before it.
            bootstrapper.DetectPackageComplete += (s, e) => _productPresent = e.State == PackageState.Present;
            bootstrapper.DetectComplete += (s, e) =>
            {
                if (!_newerDetected) State = _productPresent ? InstallationState.Installed : InstallationState.NotInstalled;
            };
            bootstrapper.PlanComplete += (s, e) =>
            {
                if (e.Status >= 0) _bootstrapper.Engine.Apply(IntPtr.Zero);
                else Finish(e.Status, ApplyRestart.None);
            };
            bootstrapper.ApplyBegin += (s, e) => State = InstallationState.Applying;
            bootstrapper.Error += (s, e) => ErrorMessage = e.ErrorMessage;
            bootstrapper.Progress += (s, e) => e.Result = _afterApply == null ? e.Result : Result.Cancel;
            bootstrapper.ExecuteProgress += (s, e) => e.Result = _afterApply == null ? e.Result : Result.Cancel;
            bootstrapper.ApplyComplete += (s, e) =>
            {
                Finish(e.Status, e.Restart);
                _afterApply?.Invoke();
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InstallationState State
        {
            get => _state;
            private set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool RequireRestart { get; private set; }

        /// <summary>
        /// The status of the last plan or apply: 0, or the failing HRESULT, for Engine.Quit.
        /// </summary>
        public int ExitCode { get; private set; }

        public string LogFilePath => _bootstrapper.Engine.StringVariables["WixBundleLog"];

        public void Install()
        {
            _bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        public void Remove()
        {
            _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Called on the window's thread: ends its dispatcher, after which the application quits the
        /// engine. While applying, the engine is first told to cancel, and the end follows the apply.
        /// </summary>
        public void ShutDown()
        {
            Action end = System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown;
            if (State == InstallationState.Applying) _afterApply = end;
            else end();
        }

        private void Finish(int status, ApplyRestart restart)
        {
            ExitCode = status;
            RequireRestart = restart != ApplyRestart.None;
            if (status < 0 && ErrorMessage == null) ErrorMessage = "Setup failed with error 0x" + status.ToString("X8") + ".";
            State = status >= 0 ? InstallationState.Success : InstallationState.Failed;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (_context == null) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else _context.Send(_ => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)), null);
        }
    }
}
