using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(InstallerUI.InstallerApplication))]

namespace InstallerUI
{
    /// <summary>
    /// The class that Burn's managed host calls (BootstrapperCore.config names this assembly): shows
    /// InstallerMainWindow, detects, and quits the engine when the window's dispatcher ends.
    /// </summary>
    public class InstallerApplication : BootstrapperApplication
    {
        protected override void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            var viewModel = new InstallerMainWindowViewModel(this);
            var container = new CompositionContainer(new AssemblyCatalog(typeof(InstallerApplication).Assembly));
            container.ComposeExportedValue(viewModel);
            container.ComposeExportedValue(Engine);
            container.GetExportedValue<Window>("InstallerMainWindow").Show();
            Engine.Detect();
            Dispatcher.Run();
            Engine.Quit(viewModel.ExitCode);
        }
    }
}
