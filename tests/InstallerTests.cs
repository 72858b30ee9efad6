/*
 * Drives InstallerMainWindowViewModel with a BootstrapperApplication subclass that raises Burn's
 * detect and apply events itself. The tests check the view model's State changes, its restart
 * flag, its error message and its exit code. The constructor records every State change so that
 * each test can check the whole sequence.
 */
using System.Collections.Generic;
using InstallerUI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The installer window's states, from engine events raised as Burn raises them.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Run is left empty because the tests raise each engine event by hand through the
        /// protected On methods.
        /// </summary>
        private class Burn : BootstrapperApplication
        {
            protected override void Run()
            {
            }

            public void Detect(PackageState product)
            {
                // The prerequisite is always reported present, so only the product package's state
                // decides between installed and not installed.
                OnDetectPackageComplete(new DetectPackageCompleteEventArgs("prerequisite", 0, PackageState.Present));
                OnDetectPackageComplete(new DetectPackageCompleteEventArgs("product", 0, product));
                OnDetectComplete(new DetectCompleteEventArgs(0));
            }

            public void Apply(int status, ApplyRestart restart, string error = null)
            {
                OnApplyBegin(new ApplyBeginEventArgs());
                // Like Burn, this raises an error event with the message before the completion
                // event carries the same status.
                if (error != null) OnError(new ErrorEventArgs(ErrorType.WindowsInstaller, "product", status, error, 0, new string[0], 0));
                OnApplyComplete(new ApplyCompleteEventArgs(status, restart));
            }
        }

        private readonly Burn _burn = new Burn();
        private readonly InstallerMainWindowViewModel _vm;
        private readonly List<InstallationState> _states = new List<InstallationState>();

        public InstallerTests()
        {
            _vm = new InstallerMainWindowViewModel(_burn);
            _vm.PropertyChanged += (s, e) =>
            {
                // Only State changes are recorded; other property notifications are ignored.
                if (e.PropertyName == "State") _states.Add(_vm.State);
            };
        }

        [Fact]
        public void DetectionTellsInstallFromUninstall()
        {
            _burn.Detect(PackageState.Absent);
            // Running detection again on the same view model moves it on from NotInstalled to
            // Installed.
            _burn.Detect(PackageState.Present);
            Assert.Equal(new[] { InstallationState.NotInstalled, InstallationState.Installed }, _states.ToArray());
        }

        [Fact]
        public void SuccessfulApplyMayNeedARestart()
        {
            _burn.Apply(0, ApplyRestart.None);
            Assert.Equal(new[] { InstallationState.Applying, InstallationState.Success }, _states.ToArray());
            Assert.False(_vm.RequireRestart);
            _burn.Apply(0, ApplyRestart.RestartRequired);
            // The second apply changes only the restart flag, because State is already Success.
            Assert.Equal(InstallationState.Success, _vm.State);
            Assert.True(_vm.RequireRestart);
            Assert.Equal(0, _vm.ExitCode);
        }

        [Fact]
        public void FailedApplyKeepsTheEnginesMessage()
        {
            // The same nonzero status goes into both the error event and the completion event, and
            // the view model keeps it as ExitCode.
            _burn.Apply(unchecked((int)0x80070643), ApplyRestart.None, "Fatal error during installation.");
            Assert.Equal(InstallationState.Failed, _vm.State);
            Assert.Equal("Fatal error during installation.", _vm.ErrorMessage);
            Assert.Equal(unchecked((int)0x80070643), _vm.ExitCode);
        }
    }
}
