/*
 * Shared state and helpers for the update flows. The static constructor forces TLS 1.2, deletes
 * the previous log so each process starts a fresh one, and creates the update folder under roaming
 * AppData. A server version string is compared part by part with the running assembly's version
 * and filtered through the ignore list kept in user settings. The Finalize and ErrorEncountered
 * flags are shared by the downloader, dialog, monitor and UpdateCtrl, and GetPathFromRegistry
 * resolves the install folder from the add-in's manifest entry.
 */
using System.IO;
using System;
using System.Reflection;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using Microsoft.Win32;
using UpdateLib.Properties;
using SlidePlusCore;

namespace UpdateLib.Updater
{
    public static class UpdateUtils
    {
        public static string UpdateFolderPath { get; set; }
        /// <summary>
        /// Deleted at type initialization, so the log holds only the current process's entries.
        /// </summary>
        public static string UpdateLog;
        /// <summary>
        /// When set, MyVersion reports that assembly's version instead of this library's; it must
        /// be set before the first check.
        /// </summary>
        public static Assembly MainAssembly = null;

        /// <summary>
        /// Both parts parse as -1, so IsNewer is false for it; callers also compare against it
        /// directly.
        /// </summary>
        public static readonly string VERSION_ERROR = "-1.-1";

        /// <summary>
        /// True only after a successful extraction; LaunchFinalize reads it and the dialog methods
        /// clear it.
        /// </summary>
        public static bool Finalize = false;
        /// <summary>
        /// Set by any failed request or extraction; Downloader aborts on it and UpdateMonitor
        /// uploads the log while it is set.
        /// </summary>
        public static bool ErrorEncountered;

        static UpdateUtils()
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            UpdateLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ClassPoint\\Updater", "UpdateCheck.log");
            if (File.Exists(UpdateLog))
            {
                File.Delete(UpdateLog);
            }

            MakeUpdateFolder();
        }

        public static bool CanUpdate(string version)
        {
            // For example server 2.2.0 against installed 2.1.5 is newer, but if "2.2.0" is in the
            // ignore list the result is false.
            return (IsNewer(version) && !IsIgnoredVersion(version));
        }

        public static void Log(string message)
        {
            try
            {
                // Creates the file when missing; every failure is swallowed, so logging never
                // throws.
                File.AppendAllText(UpdateLog, message + Environment.NewLine);
            }
            catch (Exception e)
            {
                // do nothing
            }
        }

        private static bool IsNewer(string version)
        {
            Log("Current Version: " + MyVersion());
            Log("Server version:  " + version);

            string[] currentParts = MyVersion().Split(new[] { '.' });
            string[] newParts = version.Split(new[] { '.' });
            int[] currentPartsInt = PartsToInt(currentParts);
            int[] newPartsInt = PartsToInt(newParts);

            if (newPartsInt[0] > currentPartsInt[0]) return true;
            if (newPartsInt[0] < currentPartsInt[0]) return false;

            if (newPartsInt[1] > currentPartsInt[1]) return true;
            if (newPartsInt[1] < currentPartsInt[1]) return false;

            if (newPartsInt[2] > currentPartsInt[2])
            {
                Log("Current version needs to be updated.");
                return true;
            }

            Log("No update needed.");
            return false;
        }

        private static int[] PartsToInt(string[] parts)
        {
            // A part the version leaves out counts as 0, so "2.1" compares as 2.1.0.
            int[] val = new int[Math.Max(parts.Length, 3)];
            for (int i = 0; i < parts.Length; i++)
            {
                // TryParse would leave 0 on failure anyway, so "2.x" becomes [2,0,0].
                if (Int32.TryParse(parts[i], out int number))
                {
                    val[i] = number;
                }
                else
                {
                    val[i] = 0;
                }
            }
            return val;
        }

        private static bool IsIgnoredVersion(string version)
        {
            var ignoreList = Settings.Default.IgnoreList;
            // Exact string match, so "2.1" and "2.1.0" are distinct entries.
            return ignoreList != null && ignoreList.Contains(version);
        }

        public static void AddVersionToIgnoreList(string version)
        {
            if (Settings.Default.IgnoreList == null)
            {
                // A user-scoped collection that was never saved reads as null.
                Settings.Default.IgnoreList = new System.Collections.Specialized.StringCollection();
            }
            Settings.Default.IgnoreList.Add(version);
            // Writes the user-scoped settings so the ignore list survives restarts.
            Settings.Default.Save();
        }

        public static void MakeUpdateFolder()
        {
            string docFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ClassPoint");
            if (!Directory.Exists(docFolder))
            {
                Directory.CreateDirectory(docFolder);
            }
            string updateFolder = Path.Combine(docFolder, "Updater");
            if (!Directory.Exists(updateFolder))
            {
                Directory.CreateDirectory(updateFolder);
            }
            UpdateFolderPath = updateFolder;
        }

        public static void EnsureCleanDownloadFolder()
        {
            try
            {
                // Each file and folder is deleted separately so one locked item does not stop the
                // rest; the outer catch covers a missing folder or unset path.
                foreach (string file in Directory.EnumerateFiles(UpdateFolderPath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch(Exception err)
                    {
                        // ignored (for now)
                    }
                }
                foreach (string folder in Directory.EnumerateDirectories(UpdateFolderPath))
                {
                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch (Exception err)
                    {
                        // ignored (for now)
                    }
                    
                }
            }
            catch(Exception err)
            {
                // ignored (for now)
            }
            
        }

        public static string GetPathFromRegistry()
        {
            try
            {
                using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey key = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Office\PowerPoint\Addins\ClassPoint");
                string manifestValue = key?.GetValue("Manifest") as string;

                Uri uri = new Uri(manifestValue.Replace("|vstolocal", ""), UriKind.Absolute);
                return Path.GetDirectoryName(uri.LocalPath);
            }
            catch (Exception e)
            {
                // Can't find the registry, best guess
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "Fendelix ClassPoint");
            }
        }

        public static string MyVersion()
        {
            Version version = (MainAssembly ?? Assembly.GetExecutingAssembly()).GetName().Version;
            string s = version.ToString();
            s = s.Substring(0, s.LastIndexOf('.'));
            return s;
        }

        public static string GetCurrentVersion()
        {
            try
            {
                WebClient wb = new WebClient();
                AppVersion appVersion = JsonConvert.DeserializeObject<AppVersion>(
                wb.DownloadString(Settings.Default.UpdateServer + "/version/classpoint")
                );
                // A reply without a version yields "0.0", which is never newer; only WebException
                // is handled here, so deserialization failures propagate to the caller.
                return appVersion.version ?? "0.0";
            }
            catch (WebException ex)
            {
                Log("Failed to get server version : " + ex.Message);
                ErrorEncountered = true;
                return VERSION_ERROR;
            }
        }

        /// <summary>
        /// Check if Cp2 is ready or not to prompt
        /// </summary>
        internal static bool IsCp2Ready()
        {
            try
            {
                WebClient wb = new WebClient();
                AppVersionCp2 appVersion = JsonConvert.DeserializeObject<AppVersionCp2>(
                wb.DownloadString(Settings.Default.InstallServer + "/updaters/production/update-info.json")
                );

                // False when the field is missing from the JSON; a null reply throws past this
                // catch to the caller.
                return appVersion.PromptInCp1;
            }
            catch (WebException ex)
            {
                Log("Failed to get server version : " + ex.Message);
                ErrorEncountered = true;
                return false;
            }
        }


    }
}
