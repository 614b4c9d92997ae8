/*
 * Runs firmware and AID update flows against a local update server and a Device whose version and
 * serial each test sets. The constructor starts the server and points the dashboard at it through
 * AID_UPDATE_SERVER, and Dispose clears the variable and stops both. Connect restarts dashboard
 * and device and waits until the dashboard reports this device at the requested version. CheckAid
 * dismisses the intro video so the compatibility check runs and returns the updater, and
 * OpenFirmwareUpdate shows the firmware dialog. ServeWithFirmware swaps in a server whose firmware
 * manifest has one extra entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApogeeDevice;
using Assets.Scripts;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AID.Tests
{
    // Firmware and AID updates from the update server stand-in (its UpdateFiles: firmware 1.9.0 and 2.2.0 in
    // production, 2.3.0 in QA needing AID 2.1.2.3; the dashboard is AID 2.0.1.2) with the device stand-in.
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Not readonly because ServeWithFirmware replaces it.
        /// </summary>
        private UpdateServer m_server = new UpdateServer(18701, Path.Combine(AppContext.BaseDirectory, "UpdateFiles"));
        private Device m_device;

        public UpdateTests()
        {
            m_server.Start();
            // The variable is process-wide and is set before any test starts a dashboard.
            Environment.SetEnvironmentVariable("AID_UPDATE_SERVER", "http://127.0.0.1:18701");
        }

        public void Dispose()
        {
            // Cleared so that later tests in the process don't look for the server that is stopped
            // next.
            Environment.SetEnvironmentVariable("AID_UPDATE_SERVER", null);
            m_server.Stop();
            m_device?.Stop();
        }

        // The dashboard first: an earlier dashboard's announcement thread still answers until the new one binds 9909.
        private void Connect(string sVersion, bool bKeepData = false)
        {
            m_device?.Stop();
            App.StartDashboard(bKeepData);
            m_device = new Device(new DeviceSettings { Port = 12386, RebootDelay = 1 });
            m_device.State.sVersion = sVersion;
            m_device.State.sSerialNumber = "AP1-UPDATES";
            m_device.Start();
            // Waiting on version and serial as well as online makes sure the dashboard is reading
            // this device and not an earlier one.
            Assert.True(App.RunUntil(() => API_Table.bSystemOnline && API_Table.sFirmwareVer == sVersion && API_Table.sDeviceSerial == "AP1-UPDATES", 60));
        }

        // Serves a copy of the update files whose firmware manifest also lists entry.
        private void ServeWithFirmware(object entry)
        {
            // Stopped first because the new server binds the same port.
            m_server.Stop();
            string sSource = Path.Combine(AppContext.BaseDirectory, "UpdateFiles");
            // The copy goes to a unique folder, leaving the base UpdateFiles unchanged for other
            // tests.
            string sFolder = Path.Combine(App.sRoot, "updates-" + Guid.NewGuid().ToString("N"));
            foreach (string sFile in Directory.GetFiles(sSource, "*", SearchOption.AllDirectories))
            {
                string sCopy = Path.Combine(sFolder, Path.GetRelativePath(sSource, sFile));
                Directory.CreateDirectory(Path.GetDirectoryName(sCopy));
                File.Copy(sFile, sCopy);
            }
            string sManifest = Path.Combine(sFolder, "apogee_fw", "ApogeeVersions.manifest");
            JArray versions = JArray.Parse(File.ReadAllText(sManifest));
            // The anonymous object's property names become the manifest entry's keys.
            versions.Add(JObject.FromObject(entry));
            File.WriteAllText(sManifest, versions.ToString());
            m_server = new UpdateServer(18701, sFolder);
            m_server.Start();
        }

        private static FirmwareUpdate OpenFirmwareUpdate()
        {
            App.Go("FirmwareUpdateDialog").SetActive(true);
            return App.Find<FirmwareUpdate>();
        }

        // The AID update check runs once the intro video is closed.
        private static AIDSoftwareUpdate CheckAid()
        {
            App.Find<IntroVideo>().Dismiss();
            // The check counts as done only once its flag is set and a maximum AID version has
            // been read.
            Assert.True(App.RunUntil(() => API_Table.bVersionCheckDone && API_Table.sMaxAIDForApogee != "", 30));
            // One more second lets the updater show its outcome before the caller asserts on it.
            App.RunFor(1);
            return App.Find<AIDSoftwareUpdate>();
        }

        [Fact]
        public void NewerFirmwareIsAnnounced()
        {
            Connect("1.9.0");
            Assert.True(App.RunUntil(() => App.Shown("FirmwareUpdateWarning"), 30));
            Assert.True(API_Table.bFirmwareUpdateAvailable);
            // The latest production version is 2.2.0; 2.3.0 is QA only and doesn't count here.
            Assert.Equal("2.2.0", API_Table.sLatestFWVersionProd);
        }

        [Theory]
        [InlineData("ok")]
        [InlineData("miss")]
        [InlineData("fail")]
        public void ApplyingAVersionDownloadsUploadsInstallsAndReboots(string sAnswer)
        {
            Connect("1.9.0");
            // The console line sets how the device answers the update: "ok" installs, "miss" costs
            // one extra file, "fail" leaves the version unchanged.
            m_device.HandleConsoleLine("update " + sAnswer);
            // The optional-firmware prompt that CheckAid raises for 1.9.0 is cancelled before the
            // firmware dialog is used.
            CheckAid().CancelButtonClicked();
            bool bPrompted = false;
            FirmwareUpdate firmware = OpenFirmwareUpdate();
            // Only production versions are listed, newest first.
            Assert.Equal(new[] { "2.2.0", "1.9.0" }, firmware.FirmwareVersionsDropdown.options.Select(o => o.text));
            Assert.True(firmware.ApplyFirmwareButton.interactable);

            firmware.DownloadFW();
            List<ProgramState> states = new List<ProgramState>();
            // Records each change of program state until the confirmation dialog shows, and notes
            // in bPrompted whether the full-screen updater appeared on any frame.
            Assert.True(App.RunUntil(() =>
            {
                if (states.LastOrDefault() != API_Table.Apogee.State)
                {
                    states.Add(API_Table.Apogee.State);
                }
                bPrompted |= App.Shown("FullScreenUpdater");
                return App.Shown("ConfirmationDialog");
            }, 150));

            bool bInstalls = sAnswer != "fail";
            // Only states from Verifying on are compared; "fail" ends in Error instead of Latest.
            Assert.Equal(new[] { ProgramState.Verifying, ProgramState.Installing, bInstalls ? ProgramState.Latest : ProgramState.Error },
                states.SkipWhile(s => s != ProgramState.Verifying));
            Assert.Equal(bInstalls ? "FIRMWARE UPDATE COMPLETE!" : "FIRMWARE UPDATE FAILED.  PLEASE CONTACT SUPPORT FOR HELP", App.Text("txtConfirmationTitle"));
            // "miss" makes the device take one more file: 4 received against 3.
            Assert.Equal(sAnswer == "miss" ? 4 : 3, m_device.lsUpdateFilesReceived.Count);
            Assert.Equal(bInstalls ? "2.2.0" : "1.9.0", m_device.State.sVersion);
            if (bInstalls)
            {
                // Waits until either the updater appears, which fails the test below through
                // bPrompted, or the dashboard reads 2.2.0 with the dialog closed.
                Assert.True(App.RunUntil(() => (bPrompted |= App.Shown("FullScreenUpdater")) || API_Table.sFirmwareVer == "2.2.0" && !App.Shown("FirmwareUpdateDialog"), 30));
                App.Find<NavigationFunctions>().CloseConfirmationDialog();
                // For 10 more, no prompt may appear, since the device is now on the latest
                // production firmware.
                Assert.False(App.RunUntil(() => App.Shown("FullScreenUpdater"), 10) || bPrompted);
                OpenFirmwareUpdate();
                Assert.StartsWith("Current Firmware: 2.2.0", App.Text("FW_Update_Test_Description"));
            }
        }

        [Fact]
        public void WithoutUpdateServerTheListShowsNotAvailable()
        {
            // Stopped before the dashboard starts, so its version fetch finds no server.
            m_server.Stop();
            App.StartDashboard();
            FirmwareUpdate firmware = OpenFirmwareUpdate();
            Assert.Equal(new[] { "N/A" }, firmware.FirmwareVersionsDropdown.options.Select(o => o.text));
            Assert.False(firmware.ApplyFirmwareButton.interactable);
        }

        [Fact]
        public void UnknownCurrentFirmwareAsksBeforeOverwriting()
        {
            // No device is linked, so the current firmware is unknown and a download must ask
            // before it overwrites.
            App.StartDashboard();
            FirmwareUpdate firmware = OpenFirmwareUpdate();
            firmware.DownloadFW();
            App.RunFor(0.2f);
            Assert.True(App.Shown("ConfirmFWOverwriteDialog"));

            firmware.OverrideUnknownCurrentFW();
            Assert.True(App.RunUntil(() => API_Table.Apogee.State == ProgramState.Verifying, 30));
            Assert.False(App.Shown("ConfirmFWOverwriteDialog"));
            // After the override the download reaches Verifying and leaves a local copy.
            Assert.True(API_Table.Apogee.Download.LocalVersionExists());

            // the current version, once the device tells it while still offline, replaces the placeholder
            Assert.True(App.RunUntil(() =>
            {
                // Assigned on every frame; the check passes once the description starts with that
                // version and a newline.
                API_Table.sFirmwareVer = "1.9.0";
                return App.Text("FW_Update_Test_Description").StartsWith("Current Firmware: 1.9.0\n");
            }, 5));
        }

        [Fact]
        public void IncompatibleAidRequiresAnUpdateThatDownloadsOrIsCancelled()
        {
            Connect("2.3.0");
            AIDSoftwareUpdate aid = CheckAid();
            Assert.True(App.Shown("FullScreenUpdater") && aid.btnUpdateAID.activeSelf);
            Assert.Equal("SOFTWARE DOWNLOAD REQUIRED", aid.UpdateTitle.text);
            string sInstaller = Path.Combine(Path.GetTempPath(), "AID/Products/AID/2.1.2.3/AIDSetup-2.1.2.3.exe");

            // A nonzero iRate slows the download enough that progress can be caught above zero and
            // then cancelled; it is set back to 0 for the second attempt.
            m_server.iRate = 10;
            aid.UpdateAIDButtonClicked();
            Assert.True(App.RunUntil(() => aid.ProgressBar.value > 0, 20));
            aid.CancelDownload();
            // Four more seconds at 100 ms real time per frame, so a download that kept going after
            // the cancel would show.
            App.RunFor(4, 100);
            Assert.False(API_Table.bAIDDownloadComplete || File.Exists(sInstaller) || App.Shown("DownloadComplete"));
            // After the cancel the update is still required, and only quitting is offered.
            Assert.True(App.Shown("FullScreenUpdater") && aid.btnQuit.activeSelf);

            m_server.iRate = 0;
            aid.UpdateAIDButtonClicked();
            Assert.True(App.RunUntil(() => App.Shown("DownloadComplete"), 20));
            // A full progress bar and the installer saved at the asserted size of 33 bytes.
            Assert.Equal((100f, 33L), (aid.ProgressBar.value, new FileInfo(sInstaller).Length));
        }

        [Fact]
        public void IncompatibleAidDownloadsTheFirmwareItIsCompatibleWith()
        {
            Connect("2.3.0");
            // Instead of updating AID, takes the firmware that this AID supports, which is 2.2.0
            // rather than the device's 2.3.0.
            CheckAid().UpdateFirmwareButtonClicked();
            Assert.True(App.RunUntil(() => API_Table.Apogee.State == ProgramState.Verifying, 30));
            Assert.Equal("2.2.0", API_Table.Apogee.Version);
        }

        // Firmware 2.4.0 needs AID 2.1.0.0, which the AID manifest doesn't list: the dashboard's 2.0.1.2 is below it.
        [Fact]
        public void AidBelowTheMinimumIsToldAndGetsTheLatestAidWhenItsMaxIsNotListed()
        {
            // QA-only entry, so it appears only in the manifest copy that this test serves.
            ServeWithFirmware(new { Version = "2.4.0", EnabledProd = false, EnabledQA = true, AIDMinVersion = "2.1.0.0", AIDMaxVersion = "2.1.0.0" });
            Connect("2.4.0");
            AIDSoftwareUpdate aid = CheckAid();
            Assert.True(App.Shown("FullScreenUpdater") && aid.btnUpdateAID.activeSelf && App.Shown("UpdateNotification"));
            Assert.Equal("SOFTWARE DOWNLOAD REQUIRED", aid.UpdateTitle.text);

            aid.UpdateAIDButtonClicked();
            Assert.True(App.RunUntil(() => App.Shown("DownloadComplete"), 20));
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "AID/Products/AID/2.1.2.3/AIDSetup-2.1.2.3.exe")));
        }

        [Fact]
        public void CompatibleAidWithTheLatestFirmwareAsksNothing()
        {
            Connect("2.2.0");
            CheckAid();
            // On 2.2.0 with a compatible AID, neither the updater nor the firmware flag is raised.
            Assert.False(App.Shown("FullScreenUpdater") || API_Table.bFirmwareUpdateAvailable);
        }

        [Fact]
        public void OptionalFirmwarePromptCanBeHiddenForGood()
        {
            Connect("1.9.0");
            AIDSoftwareUpdate aid = CheckAid();
            Assert.True(App.Shown("FullScreenUpdater") && aid.btnUpdateFirmware.activeSelf && aid.btnNo.activeSelf);
            Assert.Equal("FIRMWARE DOWNLOAD AVAILABLE", aid.UpdateTitle.text);

            // The toggle is turned on first, because the setter then reads its state.
            aid.toggleHideFWUpdateAvailable.GetComponent<Toggle>().isOn = true;
            aid.SetHideFWUpdateAvailableWarning();
            aid.CancelButtonClicked();
            // bKeepData keeps the saved settings across the restart, so the hide flag must survive
            // it.
            Connect("1.9.0", true);
            CheckAid();
            Assert.True(AIDSettings.bHideFWUpdateAvailableMessage);
            Assert.False(App.Shown("FullScreenUpdater"));
        }
    }
}
