/*
 * Unpacks a downloaded MSI package's files beside the package using the Windows Installer
 * deployment library. Update logs and sets ErrorEncountered instead of throwing, returning false
 * so callers can leave Finalize unset. DirectoryCopy mirrors a directory tree recursively.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace UpdateLib.Updater
{
    public static class CopyUpdater
    {
        /// <summary>
        /// False when the package could not be extracted.
        /// </summary>
        public static bool Update(string msiPath, string installPath)
        {
            UpdateUtils.Log("Extracting new version");

            try
            {
                // Opened read-only; the working directory is the package's own folder, which for
                // both callers is the update folder, so extracted files land beneath it.
                using (InstallPackage package = new InstallPackage(msiPath, DatabaseOpenMode.ReadOnly))
                {
                    package.WorkingDirectory = Path.GetDirectoryName(msiPath);
                    package.ExtractFiles();
                }
                UpdateUtils.Log("Success");
                return true;
            }
            catch (Exception e)
            {
                UpdateUtils.Log("Extraction error " + e.Message);
                // This flag makes Downloader skip later steps and makes UpdateMonitor upload the
                // log.
                UpdateUtils.ErrorEncountered = true;
                return false;
            }
        }

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {

            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination inside the
            // source is not copied into itself endlessly.
            DirectoryInfo[] dirs = dir.GetDirectories();
            
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Existing files at the destination are overwritten.
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recurses once per level of the source tree, carrying the same flag down.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
