/*
 * Coordinates the background and interactive update flows. SilentUpdate first swaps in a newer
 * finalizer left in the update folder, then runs the version check; RunUpdateCheck asks
 * UpdateUtils for the server version and, when it is newer and not ignored, starts a Downloader
 * whose completion sets UpdateUtils.Finalize. LaunchFinalize later starts the finalizer only when
 * that flag is set. Two static flags make each check one-shot per process, so repeated calls from
 * the monitor's timer return early once a version is found or the Cp2 prompt is raised. The dialog
 * methods clear Finalize before showing UpdateProgress, which sets it again from its own outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

using UpdateLib.Updater;

namespace UpdateLib
{
    public static class UpdateCtrl
    {
        // To show the CP2 ribbon icon
        public static event EventHandler<bool> OnShowCp2RibbonIcon;

        /// <summary>
        /// Set once a newer version is found and never reset, so only one background download is
        /// started per process even though the monitor calls RunUpdateCheck every minute.
        /// </summary>
        private static bool NewVersionFound = false;
        /// <summary>
        /// Once true, later calls send no further requests and raise no further events.
        /// </summary>
        private static bool IsCp2AlreadyPrompted = false;

        public static void LaunchFinalize()
        {
            // Finalize becomes true only after a downloaded package was extracted, by Downloader
            // or by the dialog; otherwise nothing is launched.
            if (!UpdateUtils.Finalize) return;

            // The registry lookup falls back to a folder under Program Files when the add-in key
            // cannot be read.
            string updateRoot = UpdateUtils.GetPathFromRegistry();
            string fileToRun = Path.Combine(updateRoot, "FinalizerG.exe");
            try
            {
                Process process = new Process();

                // Configure the process using the StartInfo properties.
                process.StartInfo.FileName = fileToRun;

                // A start failure such as a missing executable is caught below, so the caller gets
                // no signal.
                process.Start();
            }
            catch (Exception err)
            {
                // ignored (for now)
            }
        }

        /// <summary>
        /// Checks if there is a new version available on the update server
        /// </summary>
        public static bool IsNewVersionAvailable()
        {
            UpdateUtils.Log("Checking for a new version");

            string version = UpdateUtils.GetCurrentVersion();

            // On a failed request GetCurrentVersion returns VERSION_ERROR, "-1.-1", which parses
            // as -1 and -1; a major part of -1 is below any installed major, so IsNewer returns
            // false and no download starts.
            return UpdateUtils.CanUpdate(version);
        }

        /// <summary>
        /// Checks if there is the Cp2 prompt is to be shown or not
        /// </summary>
        public static bool IsCp2Ready()
        {
            UpdateUtils.Log("Checking for a Cp2 prompt");

            return UpdateUtils.IsCp2Ready();
        }

        /// <summary>
        /// Copies an updated finalizer from the update folder into the install folder.
        /// The call is to be placed first line in SilentUpdate
        /// </summary>
        private static void UpdateUpdater()
        {
            // Returns quietly when no earlier extraction left a finalizer in this subfolder, and
            // the update folder is then not cleaned either.
            string updaterFileToUpdate = System.IO.Path.Combine(UpdateUtils.UpdateFolderPath, "Fendelix ClassPoint", "FinalizerG.exe");
            if (!System.IO.File.Exists(updaterFileToUpdate)) return;

            string inpProgram = System.IO.Path.Combine(UpdateUtils.GetPathFromRegistry(), "FinalizerG.exe");
            try
            {
                // Overwrites the installed copy; if the copy fails, for example because the file
                // is in use, the old finalizer stays.
                System.IO.File.Copy(updaterFileToUpdate, inpProgram, true);
            }
            catch (Exception err)
            {
                // ignored (for now)
            }
            // Runs even after a failed copy, so the extracted finalizer is removed and is not
            // tried again on the next start.
            UpdateUtils.EnsureCleanDownloadFolder();
        }

        public static void SilentUpdate()
        {
            // Must come before the check, because it empties the same folder that a download
            // started by the check writes into.
            UpdateUpdater();

            // Process-wide setting that applies to every later WebClient request.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            
            UpdateUtils.Log("Starting update check");
            UpdateUtils.Log("ID " + SlidePlusCore.AccountData.LogInEmail);
            RunUpdateCheck();

            return;
        }

        public static void RunUpdateCheck()
        {
            if (NewVersionFound)
            {
                UpdateUtils.Log("New version already found - not running check again");
                return;
            }
            if (!IsNewVersionAvailable()) return;

            // Set before the download starts, so a download that later fails is not retried in
            // this process.
            NewVersionFound = true;
            // a new version is found - start downloading in the background
            var downloader = new Downloader();
            downloader.StartDownload();
        }

        public static void RunUpdateCheckForCp2Prompt()
        {
            if (IsCp2AlreadyPrompted)
            {
                UpdateUtils.Log("Promt is already set to true - not running check again");
                return;
            }

            if (!IsCp2Ready())
            {
                // show the button on the ribbon with style "Hidden"
                OnShowCp2RibbonIcon?.Invoke(null, false);
                return;
            }

            IsCp2AlreadyPrompted = true;

            // show the button on the ribbon with style "Normal"
            OnShowCp2RibbonIcon?.Invoke(null, true);
        }

        public static void ShowDialogAtStartup(Window owner)
        {
            // Clears any finalize left pending by a background download; the dialog sets it again
            // from its own result.
            UpdateUtils.Finalize = false;
            // Passing false hides the spinner and shortens the delay before the result to 1 ms.
            new UpdateProgress(false) { Owner = owner }.ShowDialog();
        }

        public static void ShowDialog()
        {
            UpdateUtils.Finalize = false;
            new UpdateProgress() { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
        }
    }
}
