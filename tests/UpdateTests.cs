using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Servers;
using UpdateLib;
using UpdateLib.Updater;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UpdateLib against the update server replacement. UpdateCtrl keeps its state in statics, so
    /// these run one after another in one collection.
    /// </summary>
    [Collection("update")]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test, so a download in one test never sees another test's file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly UpdateServer _server;

        public UpdateTests()
        {
            Directory.CreateDirectory(_folder);
            // The server sends the first file in this folder, so this text is what a download
            // should deliver.
            File.WriteAllText(Path.Combine(_folder, "setup.msi"), "not really an msi");
            _server = new UpdateServer(StubServer.FreeLocalUrl(), "1.0.0", true, _folder);
            PointAt(_server.Url);
            UpdateUtils.MainAssembly = typeof(UpdateTests).Assembly; // version 1.0.0.0
            new UpdateMonitor(); // clears ErrorEncountered, as the add-in's start does
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Both server addresses are settings of UpdateLib; this points them at the replacement.
        /// </summary>
        private static void PointAt(string url)
        {
            // The settings class is reached by reflection through its type name and its static
            // Default property.
            var settings = (ApplicationSettingsBase)typeof(UpdateCtrl).Assembly
                .GetType("UpdateLib.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["UpdateServer"] = url;
            settings["InstallServer"] = url;
        }

        [Fact]
        public void OnlyANewerServerVersionIsOffered()
        {
            _server.Version = "1.0.1";
            Assert.True(UpdateCtrl.IsNewVersionAvailable());
            _server.Version = "1.0.0";
            Assert.False(UpdateCtrl.IsNewVersionAvailable());
            _server.Version = "0.9.5";
            Assert.False(UpdateCtrl.IsNewVersionAvailable());
            // "1.0" is expected not to count as newer than the assembly's version 1.0.0.0.
            _server.Version = "1.0";
            Assert.False(UpdateCtrl.IsNewVersionAvailable());
        }

        [Fact]
        public void AnIgnoredVersionIsNotOffered()
        {
            // The minor number comes from the clock, so an entry added to the ignore list in an
            // earlier run is unlikely to match this version.
            _server.Version = "1." + DateTime.Now.Ticks % 1000000 + ".0"; // the list is kept between runs
            Assert.True(UpdateCtrl.IsNewVersionAvailable());
            UpdateUtils.AddVersionToIgnoreList(_server.Version);
            Assert.False(UpdateCtrl.IsNewVersionAvailable());
        }

        [Fact]
        public void NoServerGivesVersionError()
        {
            PointAt(StubServer.FreeLocalUrl());
            // With nothing listening, GetCurrentVersion returns VERSION_ERROR and sets
            // ErrorEncountered.
            Assert.Equal(UpdateUtils.VERSION_ERROR, UpdateUtils.GetCurrentVersion());
            Assert.True(UpdateUtils.ErrorEncountered);
            Assert.False(UpdateCtrl.IsNewVersionAvailable());
        }

        /// <summary>
        /// The served file is no installer, so its extraction fails and the finalizer must not run.
        /// </summary>
        [Fact]
        public void UpdateCheckDownloadsTheNewVersionAndFinalizesNoBrokenOne()
        {
            _server.Version = "3.0.0";
            // Finalize is cleared first, so a true value afterwards could only come from this
            // check.
            UpdateUtils.Finalize = false;
            UpdateCtrl.RunUpdateCheck();
            // The check runs in the background; this polls for up to ten seconds in 100 ms steps
            // until the extraction error shows.
            for (var i = 0; i < 100 && !UpdateUtils.ErrorEncountered; i++) Thread.Sleep(100);
            // The extra half second gives any finalize step time to run before Finalize is
            // checked.
            Thread.Sleep(500);
            Assert.True(UpdateUtils.ErrorEncountered);
            Assert.False(UpdateUtils.Finalize);
            // The download is kept as an .msi in the update folder with the served content.
            Assert.Contains(Directory.GetFiles(UpdateUtils.UpdateFolderPath, "*.msi"), f => File.ReadAllText(f) == "not really an msi");
        }

        [Fact]
        public void Cp2PromptFollowsTheServerFlag()
        {
            bool? shown = null;
            EventHandler<bool> handler = (s, flag) => shown = flag;
            UpdateCtrl.OnShowCp2RibbonIcon += handler;
            _server.PromptInCp1 = false;
            // The event is expected to have fired before this call returns, since the result is
            // checked right away.
            UpdateCtrl.RunUpdateCheckForCp2Prompt();
            Assert.False(shown);
            _server.PromptInCp1 = true;
            UpdateCtrl.RunUpdateCheckForCp2Prompt();
            Assert.True(shown);
            // The event is static, so the handler must be removed or it would outlive this test.
            UpdateCtrl.OnShowCp2RibbonIcon -= handler;
        }
    }
}
