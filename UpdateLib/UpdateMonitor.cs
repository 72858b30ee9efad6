/*
 * Runs the background checks on a 60-second System.Timers.Timer. Each tick retries the update
 * check, polls for the Cp2 prompt, and then uploads the update log if any step has set
 * UpdateUtils.ErrorEncountered. The timer auto-resets, so after StartUpdateCheck it fires every
 * minute on a thread-pool thread.
 */
using System;
using System.Net;
using System.Text;
using System.Timers;
using UpdateLib.Updater;
using System.IO;
using SlidePlusCore;
using System.Collections.Specialized;

namespace UpdateLib
{
    public class UpdateMonitor
    {
        private Timer _timer;

        public UpdateMonitor()
        {
            // Cleared only here, so errors from before this monitor do not trigger an upload, but
            // once set it stays set and the log is posted on every later tick.
            UpdateUtils.ErrorEncountered = false;
            _timer = new Timer(TimeSpan.FromSeconds(60).TotalMilliseconds);
            _timer.Elapsed += _timer_Elapsed;
        }

        public void StartUpdateCheck()
        {
            _timer.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While the handler is detached, ticks that arrive during a slow run find no handler,
            // so the checks never overlap.
            _timer.Elapsed -= _timer_Elapsed;
            UpdateCtrl.RunUpdateCheck();
            UpdateCtrl.RunUpdateCheckForCp2Prompt();
            UploadIfErrorsFound();

            _timer.Elapsed += _timer_Elapsed;
        }

        private void UploadIfErrorsFound()
        {
            if (!UpdateUtils.ErrorEncountered)
                return;

            try
            {
                using (WebClient cl = new WebClient())
                {
                    cl.Encoding = Encoding.UTF8;

                    string text = File.ReadAllText(UpdateUtils.UpdateLog);
                    // Sends the whole log text as one form field named "log"; any failure,
                    // including a missing log file, is swallowed.
                    cl.UploadValues(Properties.Settings.Default.UpdateServer + "/updater/logs", "POST",
                        new NameValueCollection()
                        {
                            {"log", text}
                        });
                }
            }
            catch (Exception err)
            {
                // ignored (for now)
            }
        }

    }
}
