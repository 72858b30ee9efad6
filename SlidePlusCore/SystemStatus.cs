using System;
using System.Reflection;
using SlidePlusCore.Comm;

namespace SlidePlusCore
{
    public static class SystemStatus
    {
        /// <summary>
        /// Set by the program that hosts the dialogs: shows the profile dialog.
        /// </summary>
        public static Action ShowProfileDialog { get; set; }

        public static string BuildNumber => (Assembly.GetEntryAssembly() ?? typeof(SystemStatus).Assembly).GetName().Version.ToString();

        public static bool IsOnline => ServerComm.IsConnectedToInternet();
    }
}
