/*
 * Runs the installer's WPF window on top of the bootstrapper engine, driving what the user sees
 * from the view model's State changes. Each state shows one of seven grids through SetVisible and
 * marks one matching button as default, while _failureEncountered and _showUninstall carry
 * decisions from earlier states into later ones. Install milestones are posted as JSON to the
 * account server, all sharing the _uid and _initTime captured at startup. After a successful
 * install that needs no restart, an update finalize step runs behind a fifteen-second progress bar
 * before the success grid appears. Window_Loaded must fill _grids before any state change calls
 * SetVisible, or nothing gets hidden.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using Newtonsoft.Json;
using UpdateLib;
using UpdateLib.Updater;

namespace InstallerUI
{
    [Export("InstallerMainWindow", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class InstallerMainWindow : Window
    {
        private bool _showUninstall;
        private readonly List<Button> _buttons = new List<Button>();
        private readonly List<Grid> _grids = new List<Grid>();

        /// <summary>
        /// Read once, when the type is first used; every telemetry URL is built by appending a path
        /// to it.
        /// </summary>
        public static readonly string BaseUrl = SlidePlusCore.Properties.Settings.Default.AccountServer;

        /// <summary>
        /// The view model and engine are supplied through a MEF import.
        /// </summary>
        [ImportingConstructorAttribute]
        public InstallerMainWindow(InstallerMainWindowViewModel viewModel, Engine engine)
        {
            this.DataContext = viewModel;
            _vm = viewModel;
            // Subscribed before InitializeComponent, so every State change drives the grid and
            // button switching in _vm_PropertyChanged.
            _vm.PropertyChanged += _vm_PropertyChanged;
            this.Loaded += (sender, e) => { engine.CloseSplashScreen(); };
            // Shutting down the dispatcher when the window closes ends the UI thread's message
            // loop.
            this.Closed += (sender, e) => { this.Dispatcher?.InvokeShutdown(); };
            this.SourceInitialized += Window_SourceInitialized;
            // Set before any WebClient is created, so every telemetry post uses TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            InitializeComponent();
            // Must follow InitializeComponent, since the named button fields are still null before
            // it runs.
            CollectButtons();
        }

        private void CollectButtons()
        {
            _buttons.Add(ButtonCancelInstall);
            _buttons.Add(ButtonInstall);
            _buttons.Add(ButtonFailInstall);
            _buttons.Add(ButtonUnInstall);
            _buttons.Add(ButtonFinishInstall);
            _buttons.Add(ButtonFinishUnInstall);
        }

        /// <summary>
        /// Marshalled to the UI thread because state changes may arrive from the engine's threads.
        /// Exactly one listed button ends up default; if b is not one of the six, none is.
        /// </summary>
        void SetDefaultButton(Button b)
        {
            this.Dispatcher.Invoke(() =>
            {
                foreach (var b1 in _buttons)
                {
                    b1.IsDefault = b1 == b;
                }
            });
        }

        public string LicenseFile { get; set; }

        void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "State":
                    {
                        switch (_vm.State)
                        {
                            case InstallationState.DetectedNewer:
                                break;
                            case InstallationState.Applying:
                                {
                                    // Once Failed has been seen, later Applying or Success states
                                    // must not replace the failure grid.
                                    if (_failureEncountered) break;
                                    SetVisible(Progress);
                                    SetDefaultButton(ButtonCancelInstall);
                                    break;
                                }
                            case InstallationState.NotInstalled:
                                SetVisible(Install);
                                // Starts a silent update check on the first screen shown for a
                                // fresh install.
                                CheckForNewVersion();
                                SetDefaultButton(ButtonInstall);
                                // Sets _initTime, which every later record reuses; on the
                                // uninstall path this never runs, so those records carry the
                                // default DateTime.
                                RecordInstallInit();
                                break;
                            case InstallationState.Installed:
                                {
                                    // Preloads the progress text for removal; _showUninstall later
                                    // sends Success to the uninstall-finished grid instead of the
                                    // install one.
                                    ProgressText.Text = "Please wait while we are uninstalling ";
                                    _showUninstall = true;
                                    SetVisible(Remove);
                                    SetDefaultButton(ButtonUnInstall);
                                    break;
                                }
                            case InstallationState.Success:
                                {
                                    if (_showUninstall)
                                    {
                                        SetVisible(SuccessUninstall);
                                        SetDefaultButton(ButtonFinishUnInstall);
                                    }
                                    else
                                    {
                                        if (_failureEncountered) break;
                                        SuccessFinish(_vm.RequireRestart);
                                    }
                                    break;
                                }
                            case InstallationState.Failed:
                                {
                                    _failureEncountered = true;
                                    RecordInstallError(_vm.ErrorMessage);
                                    SetVisible(Failure);
                                    SetDefaultButton(ButtonFailInstall);
                                    break;
                                }
                            default:
                                break;
                        }

                    }
                    break;
            }

        }

        /// <summary>
        /// With a restart required, success is recorded at once and the finish button is relabelled
        /// Restart. Otherwise ExecuteUpdate is awaited first, so success is recorded about fifteen
        /// seconds later, after the update grid has run.
        /// </summary>
        private async void SuccessFinish(bool requireRestart)
        {
            if (requireRestart)
            {
                this.RecordInstall("success");
                this.Dispatcher.Invoke(() =>
                {
                    SetVisible(Success);
                    SetDefaultButton(ButtonFinishInstall);
                    TextBlockFinishInstall.Text =
                              "Installation completed. Restart your computer before using ClassPoint.";
                    ButtonFinishInstall.Content = "Restart";
                });
            }
            else
            {
                await ExecuteUpdate();
                this.RecordInstall("success");
            }
        }

        void ShowPPTFile()
        {
            try
            {
                // Any failure to open the file is swallowed, so finishing still goes on to shut
                // down.
                Process.Start(@"c:\Program Files\Fendelix ClassPoint\Welcome to ClassPoint.pptx");
            }
            catch (Exception)
            {
            }
        }


        private bool _failureEncountered;

        /// <summary>
        /// Stamps _initTime in UTC and posts an "initialized" record with _uid. The post is
        /// fire-and-forget: the catch only sees exceptions thrown while the request is being
        /// started, and later results arrive on the client's completion event, which is not handled
        /// here.
        /// </summary>
        private void RecordInstallInit()
        {
            this._initTime = DateTime.UtcNow;
            var data =
                new NameValueCollection
                {
                    {"data", JsonConvert.SerializeObject(
                        new InitData { stage = "initialized",  uid = _uid, initTime = _initTime})}
                };

            try
            {
                WebClient client = new WebClient();
                client.UploadValuesAsync(new Uri(BaseUrl + "/install/init"), "POST", data);
            }
            catch (WebException)
            {
            }
        }

        /// <summary>
        /// Posts a stage record ("start" or "success") carrying the same _initTime as the init
        /// record, so the server can group the stages of one run.
        /// </summary>
        private void RecordInstall(string stage)
        {
            var data =
            new NameValueCollection
            {
                {"data", JsonConvert.SerializeObject(new UpdateData
                { stage = stage, stageTime = DateTime.UtcNow, initTime = _initTime, message = null, uid = _uid })}
            };

            try
            {
                WebClient client = new WebClient();
                client.UploadValuesAsync(new Uri(BaseUrl + "/install/record"), "POST", data);
            }
            catch (WebException)
            {
            }
        }

        /// <summary>
        /// Same as RecordInstall but with stage "error" and the engine's error message attached.
        /// </summary>
        private void RecordInstallError(string message)
        {
            var data =
                new NameValueCollection
                {
                    {"data", JsonConvert.SerializeObject(new UpdateData
                    { stage = "error", stageTime = DateTime.UtcNow, initTime = _initTime, message = message, uid = _uid })}
                };

            try
            {
                WebClient client = new WebClient();
                client.UploadValuesAsync(new Uri(BaseUrl + "/install/record"), "POST", data);
            }
            catch (WebException)
            {
            }
        }

        private bool ProductSuccessfullyInstalled()
        {
            return true;
        }

        private void AcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Installing is only possible while the licence box is checked; Window_Loaded disables
            // the button to begin with.
            ButtonInstall.IsEnabled = AcceptedCheckBox.IsChecked == true;
        }


        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int GWL_STYLE = -16;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        void Window_SourceInitialized(object sender, EventArgs e)
        {
            var helper = new WindowInteropHelper((Window)sender);
            // Clears the maximize-box bit from the window style, so the caption bar has no
            // maximize button. The handle exists only once SourceInitialized has fired.
            SetWindowLong(helper.Handle, GWL_STYLE, GetWindowLong(helper.Handle, GWL_STYLE) & ~WS_MAXIMIZEBOX);
        }



        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // For example a process name containing "Setup42" gives "42"; a name without digits
            // gives "000".
            _uid = GetMyId();
            this.ButtonInstall.IsEnabled = false;
            // This order doesn't matter; SetVisible collapses every grid here and then shows the
            // one it was given.
            this._grids.Add(Success);
            this._grids.Add(Update);
            this._grids.Add(SuccessUninstall);
            this._grids.Add(Failure);
            this._grids.Add(Install);
            this._grids.Add(Remove);
            this._grids.Add(Progress);

            LoadLicense();



        }

        string GetMyId()
        {
            Process thisProc = Process.GetCurrentProcess();
            // Takes the first run of digits in the process name.
            Regex r = new Regex(@"\d+");
            var m = r.Match(thisProc.ProcessName);
            if (!m.Success) return "000";
            return m.Groups[0].Value;
        }
        void CheckForNewVersion()
        {
            // Tells the update library which assembly's version to compare before starting its
            // silent check.
            UpdateUtils.MainAssembly = Assembly.GetExecutingAssembly();
            UpdateCtrl.SilentUpdate();
        }

        private async Task ExecuteUpdate()
        {
            // Runs on a pool thread so the one-second delays don't freeze the UI; every control
            // access goes back through the Dispatcher.
            await Task.Run(async () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    SetVisible(Update);
                });
                try
                {
                    // Errors from finalizing are swallowed so the progress run and the success
                    // grid still follow.
                    UpdateCtrl.LaunchFinalize();
                }
                catch (Exception)
                {
                }
                // Moves the bar from 1 to 15, one step per second, about fifteen seconds in total.
                for (int i = 1; i <= 15; i++)
                {
                    await Task.Delay(1000);
                    this.Dispatcher.Invoke(new Action<int>(x => { ProgressBarUpdate.Value = x; }), i);
                }

                this.Dispatcher.Invoke(() =>
                {
                    SetVisible(Success);
                    SetDefaultButton(ButtonFinishInstall);
                });
            });
        }

        private void LoadLicense()
        {
            var textRange = new TextRange(LicenseText.Document.ContentStart, LicenseText.Document.ContentEnd);
            // The RTF text resource is turned into bytes and loaded into the licence box,
            // replacing its whole content.
            MemoryStream fileStream = new MemoryStream(Encoding.ASCII.GetBytes(Properties.Resources.EULA));
            textRange.Load(fileStream, DataFormats.Rtf);
            fileStream.Close();
        }

        private void SetVisible(Grid gd)
        {
            this.Dispatcher.Invoke(() =>
            {
                foreach (var g in _grids)
                {
                    g.Visibility = Visibility.Collapsed;
                }
                gd.Visibility = Visibility.Visible;
            });
        }

        private bool _uninstallClicked;
        private InstallerMainWindowViewModel _vm;
        private string _uid;
        private DateTime _initTime;

        private void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            // The installer refuses to start while any POWERPNT process exists; IsPptRunning has
            // already told the user why.
            if (IsPptRunning()) return;
            this._vm.Install();
            ButtonInstall.Visibility = Visibility.Collapsed;
            ButtonInstallProgress.Visibility = Visibility.Visible;
            // Recorded after Install is requested, so "start" follows "initialized" on the server.
            this.RecordInstall("start");
        }

        /// <summary>
        /// Warns the user if a POWERPNT process exists, then counts the processes again for the
        /// return value.
        /// </summary>
        private bool IsPptRunning()
        {
            if (Process.GetProcessesByName(@"POWERPNT").Length > 0)
            {
                MessageBox.Show(this, @"Please close PowerPoint before continuing", @"Fendelix ClassPoint", MessageBoxButton.OK);
            }
            return Process.GetProcessesByName(@"POWERPNT").Length > 0;
        }
        private void ButtonUnInstall_Click(object sender, RoutedEventArgs e)
        {
            // The running check applies only to the first click. Later clicks just swap the button
            // for its progress indicator and return before Remove, so removal is requested once at
            // most.
            if (!_uninstallClicked && IsPptRunning()) return;
            ButtonUnInstall.Visibility = Visibility.Collapsed;
            ButtonUnInstallProgress.Visibility = Visibility.Visible;
            if (_uninstallClicked) return;
            this._vm.Remove();
            this._uninstallClicked = true;
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            LicenseDialog.IsOpen = true;
        }

        private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseDialog.IsOpen = false;
        }

        private void ButtonFinishInstall_Click(object sender, RoutedEventArgs e)
        {
            // "-r -t 0" asks Windows to restart immediately; the view model is shut down either
            // way.
            if (_vm.RequireRestart)
                Process.Start("shutdown.exe", "-r -t 0");
            else
                ShowPPTFile();
            _vm.ShutDown();
        }

        private void ButtonFailInstall_Click(object sender, RoutedEventArgs e)
        {
            this._vm.ShutDown();
        }

        private void ButtonCancelInstall_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer shuts down; No leaves the installation running.
            if (MessageBox.Show(@"Are you sure you want to cancel this installation?",
                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this._vm.ShutDown();
            }

        }

        private void LogText_Click(object sender, RoutedEventArgs e)
        {
            var startInfo = new ProcessStartInfo
            {
                Arguments = "\"" + _vm.LogFilePath + "\"",
                FileName = "Notepad.exe"
            };

            Process.Start(startInfo);
        }

        private void ButtonFinishUnInstall_Click(object sender, RoutedEventArgs e)
        {
            this._vm.ShutDown();
        }

        /// <summary>
        /// Queries WMI network adapter settings and keeps the MAC of the first adapter that has IP
        /// enabled. Each management object is disposed as it is visited. The colons are removed, so
        /// "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E"; with no adapter enabled, an empty string is
        /// returned.
        /// </summary>
        public static string GetMACAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string MACAddress = String.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (MACAddress == String.Empty && (bool)mo["IPEnabled"])
                {
                    MACAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            MACAddress = MACAddress.Replace(":", "");
            return MACAddress;
        }

    }

    /// <summary>
    /// Body of the init record. Json.NET uses these lowercase field names as the JSON keys.
    /// </summary>
    public class InitData
    {
        public string uid;
        public string stage;
        public DateTime initTime;
    }

    /// <summary>
    /// Body of each stage and error record; message is null except for errors.
    /// </summary>
    public class UpdateData
    {
        public string stage;
        public string uid;
        public DateTime initTime;
        public DateTime stageTime;
        public string message;
    }
}
