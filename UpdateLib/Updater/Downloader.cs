/*
 * Downloads the installer package in the background to the update folder and extracts it on
 * completion; success sets UpdateUtils.Finalize so LaunchFinalize will run the finalizer. Each
 * instance is single-use, since the completion handler disposes its WebClient.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;

namespace UpdateLib.Updater
{
    public class Downloader
    {
        private string _msiPath;

        private readonly WebClient webClient = new WebClient();

        public void StartDownload()
        {
            
            UpdateUtils.Log("Starting download");
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompletedCopyUpdater;
            // A fixed file name, so each download replaces any earlier package.
            _msiPath = Path.Combine(UpdateUtils.UpdateFolderPath, "ClassPointSetup.msi");
            try
            {
                // Returns at once; network failures arrive in the completion handler, and this
                // catch only sees failures raised while starting, such as a malformed URI.
                webClient.DownloadFileAsync(new Uri(Properties.Settings.Default.UpdateServer + "/download/classpoint"), _msiPath);
            }
            catch(Exception err)
            {
                UpdateUtils.Log("Download error " + err.Message);
                UpdateUtils.ErrorEncountered = true;
            }
            
        }

        private void WebClient_DownloadFileCompletedCopyUpdater(object sender, AsyncCompletedEventArgs e)
        {
            webClient.Dispose();
            // Any error flagged earlier in the process, for example a failed Cp2 request, stops
            // extraction even of a complete download.
            if (UpdateUtils.ErrorEncountered)
                return;
            if (e.Error != null || e.Cancelled)
            {
                UpdateUtils.Log("Download error " + e.Error?.Message);
                UpdateUtils.ErrorEncountered = true;
                return;
            }

            UpdateUtils.Log("Download successful");

            string updateRoot = UpdateUtils.GetPathFromRegistry();
            // Passes the parent of the install folder; on false, Finalize stays unset.
            if (!CopyUpdater.Update(_msiPath, Path.GetDirectoryName(updateRoot)))
                return;

            UpdateUtils.Finalize = true;
        }
    }
}
