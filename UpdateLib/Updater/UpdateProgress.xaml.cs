/*
 * Interactive update dialog. Loaded empties the update folder and resets the controls;
 * ContentRendered then runs CheckVersion, which fetches the server version and starts a one-shot
 * DispatcherTimer whose tick shows either the update buttons or just OK. The Update button
 * switches grids and starts an async download whose progress drives the bar; on completion the
 * package is extracted, the window closes, a message reports the result and Finalize records it.
 * Ignore stores the offered version in the persisted ignore list so later checks skip it.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Net;
using System.ComponentModel;
using System.Windows.Threading;

namespace UpdateLib.Updater
{
    public partial class UpdateProgress : Window
    {
        /// <summary>
        /// Ticks on the UI thread, so its handler can change controls directly.
        /// </summary>
        private readonly DispatcherTimer nextStepDTimer = new DispatcherTimer();

        /// <summary>
        /// Holds the version reported by the server, not the installed one.
        /// </summary>
        private string _currentVersion;
        private bool _showSearch;

        private string _msiPath;

        private readonly WebClient webClient = new WebClient();

        /// <summary>
        /// Default true shows the spinner and a 3-second checking delay.
        /// </summary>
        public UpdateProgress(bool showSearch = true)
        {
            _showSearch = showSearch;
            InitializeComponent();
        }

        public void StartDownload()
        {
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompletedCopyUpdater;
            _msiPath = Path.Combine(UpdateUtils.UpdateFolderPath, "ClassPointSetup.msi");
            webClient.DownloadFileAsync(new Uri(Properties.Settings.Default.UpdateServer + "/download/classpoint"), _msiPath);
        }

        #region Update installer
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo()
            {
                FileName = _msiPath,
                UseShellExecute = true
            };
            Process setupProc = new Process
            {
                StartInfo = procInfo
            };

            setupProc.Start();
            try
            {
                Application.Current?.Shutdown(0);
            }
            catch (NullReferenceException)
            {
            }
        }
        #endregion

        #region Copy updater
        private void WebClient_DownloadFileCompletedCopyUpdater(object sender, AsyncCompletedEventArgs e)
        {
            string updateRoot = UpdateUtils.GetPathFromRegistry();
            // Short-circuits: extraction is tried only when the download finished without error
            // and was not cancelled; a cancelled download gives false without calling CopyUpdater.
            var updated = e.Error == null && !e.Cancelled && CopyUpdater.Update(_msiPath, Path.GetDirectoryName(updateRoot));

            Close();
            MessageBox.Show(updated ? "Please restart PowerPoint to complete the update." : "The update could not be completed. Please try again later.", "Fendelix ClassPoint");

            // Set after the modal message box returns, and false on failure, so a failed update
            // never leaves the finalizer pending.
            UpdateUtils.Finalize = updated;
        }
        #endregion

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100.
            ProgressBarDownload.Value = e.ProgressPercentage;
            RunPercentage.Text = $"{e.ProgressPercentage}%";
        }

        private void UpdateProgress_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Copy updater support: Remove the current files from the updater folder
            UpdateUtils.EnsureCleanDownloadFolder();

            if (!_showSearch)
                Spinner.Visibility = Visibility.Hidden;

            ProgressBarDownload.Value = 0;

            TextBlockChecking.Visibility = Visibility.Visible;
            CurrentVersion.Visibility = Visibility.Hidden;
        }

        private void CheckVersion()
        {
            try
            {
                // Three seconds keeps the checking text visible; 0.001 seconds makes the result
                // appear almost at once.
                nextStepDTimer.Interval = _showSearch ? TimeSpan.FromSeconds(3) : TimeSpan.FromSeconds(0.001);
                nextStepDTimer.Tick += NextStepDTimer_Tick;

                // A synchronous request on the UI thread; the window does not respond until it
                // returns.
                _currentVersion = GetCurrentVersion();

                // WebException is turned into VERSION_ERROR; other failures, such as a reply that
                // deserializes to null, reach the catch below.
                if(_currentVersion == UpdateUtils.VERSION_ERROR)
                {
                    ShowConnectError();
                }
                else
                {
                    nextStepDTimer.Start();
                }
            }
            catch (Exception)
            {
                ShowConnectError();
            }
        }

        private void ShowConnectError()
        {
            CurrentVersion.Text = "Cannot connect to the update server.";
            CurrentVersion.Visibility = Visibility.Visible;
            TextBlockChecking.Visibility = Visibility.Hidden;
            StackPanelOk.Visibility = Visibility.Visible;
        }

        private void NextStepDTimer_Tick(object sender, EventArgs e)
        {
            TextBlockChecking.Visibility = Visibility.Hidden;

            // Stopped on the first tick so the decision runs once.
            nextStepDTimer.Stop();

            // Compares against the running assembly's version and the ignore list.
            if (UpdateUtils.CanUpdate(_currentVersion))
            {
                CurrentVersion.Text = "A new version " + _currentVersion + " is available. Do you want to update ClassPoint?  ";
                StackPanelUpdateButtons.Visibility = Visibility.Visible;
            }
            else
            {
                // When the version is not newer or is ignored, only OK is offered and the message
                // text is left as the window defines it.
                StackPanelOk.Visibility = Visibility.Visible;
            }

            CurrentVersion.Visibility = Visibility.Visible;
        }

        private string GetCurrentVersion()
        {
            return UpdateUtils.GetCurrentVersion();
        }

        private void ButtonUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            GridVersionCheck.Visibility = Visibility.Hidden;
            GridDownload.Visibility = Visibility.Visible;
            StartDownload();
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonIgnore_OnClick(object sender, RoutedEventArgs e)
        {
            // Persisted in user settings, so CanUpdate rejects this exact version string in later
            // dialog and background checks.
            UpdateUtils.AddVersionToIgnoreList(_currentVersion);
            Close();
        }

        private void ButtonNotNow_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpdateProgress_OnContentRendered(object sender, EventArgs e)
        {
            // Runs after the first render, so the window is visible before the blocking request.
            CheckVersion();
        }
    }
}
