/*
 * Tests of the dashboard's device jobs over the real comms component and a simulated device on
 * loopback addresses. Each test creates devices through NewDevice, which records them so that
 * Dispose stops them. It starts the dashboard before the device and waits with RunUntil until
 * API_Table shows the link. It then feeds device console lines, sets API_Table flags or calls
 * ApogeeComms, and waits for the effect on the other side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApogeeDevice;
using Apogee.Comms;
using UnityEngine;
using Xunit;

namespace AID.Tests
{
    // The dashboard's jobs through the real ApogeeComms and the device stand-in.
    // Frames run at 10 ms real time each (RunUntil's default) so that the device's ping, once a real second,
    // stays inside ApogeeComms's 30 s ping limit.
    public class DeviceLinkTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the class after each test, so every device started here is stopped even
        /// when an assertion fails midway.
        /// </summary>
        private readonly List<Device> m_devices = new List<Device>();

        public void Dispose()
        {
            foreach (Device device in m_devices)
            {
                device.Stop();
            }
        }

        private Device NewDevice(string sIPAddress = "127.0.0.1", string sHostName = "APOGEE-0001")
        {
            Device device = new Device(new DeviceSettings { IPAddress = sIPAddress, RebootDelay = 1 });
            // This host name is what later appears in API_Table.sDeviceName.
            device.State.sHostName = sHostName;
            m_devices.Add(device);
            return device;
        }

        // The dashboard first: an earlier dashboard's announcement thread still answers until the new one binds 9909.
        private Device Connect(Device device = null)
        {
            device = device ?? NewDevice();
            App.StartDashboard();
            device.Start();
            // A link counts as ready only when it is online, the settings have arrived and the
            // serial is filled. At 10 ms real per frame, the 60 simulated seconds span at least 6
            // real seconds.
            Assert.True(App.RunUntil(() => API_Table.bSystemOnline && API_Table.bApogeeSettingsReady && API_Table.sDeviceSerial != "", 60));
            return device;
        }

        private static ApogeeComms Comms()
        {
            // Looked up through EntryPoint, the object that persists across scenes.
            return GameObject.Find("EntryPoint").GetComponent<ApogeeComms>();
        }

        [Fact]
        public void DiscoveryFillsApiTableAndStatusScreensAndStoppingGoesOffline()
        {
            Device device = NewDevice();
            // Applied before Start, so the device already reports these values when the dashboard
            // first links to it.
            foreach (string sLine in new[] { "set serial AP1-777", "set version 2.1.0", "set fan1 1234", "set fan2 1250", "set temp1 51.5",
                "set temp2 61", "set ballcam off", "set mic off", "set recal on" })
            {
                device.HandleConsoleLine(sLine);
            }
            App.StartDashboard();
            device.Start();

            Assert.True(App.RunUntil(() => API_Table.sFirmwareVer != "N/A" && API_Table.sDeviceSerial != "" && API_Table.sDeviceName != ""
                && API_Table.bApogeeSettingsReady && API_Table.bNeedsCalibrationMessageReceived && API_Table.iFan1_RPM != 0
                && API_Table.fTemperatureC_B != 0 && API_Table.bReceivedAllStatusMessages && API_Table.bSystemOnline, 60));
            Assert.Equal(("APOGEE-0001", "127.0.0.1", "AP1-777", "2.1.0"),
                (API_Table.sDeviceName, API_Table.sDeviceIP, API_Table.sDeviceSerial, API_Table.sFirmwareVer));
            Assert.Equal((1234, 1250, 51.5f, 61f), (API_Table.iFan1_RPM, API_Table.iFan2_RPM, API_Table.fTemperatureC_A, API_Table.fTemperatureC_B));
            // Turning the ball camera and microphone off shows up as false, while the club camera
            // and laser stay on.
            Assert.Equal((true, false, false, true), (API_Table.bClubCamera_Init, API_Table.bBallCamera_Init, API_Table.bMic_Online, API_Table.bLaser_Online));
            // Gain and pixel range are the device's defaults, and the test expects them unchanged
            // in aApogeeSettings.
            Assert.Equal((50, 45, 40, 220), (API_Table.aApogeeSettings.Gain[1], API_Table.aApogeeSettings.Gain[0],
                API_Table.aApogeeSettings.PixelGrayscaleMin, API_Table.aApogeeSettings.PixelGrayscaleMax));
            Assert.True(API_Table.bNeedsCalibration && API_Table.bRightHanded);
            Assert.Contains("127.0.0.1", API_Table.lsDeviceIP);

            App.Find<NavigationFunctions>().StatusMenu_pressed();
            App.RunFor(1.2f);
            Assert.Equal(("AP1-777", "127.0.0.1", "51", "61"), (App.Text("txtDeviceSerial"), App.Text("txtIPAddress"), App.Text("txtTempA"), App.Text("txtTempB")));
            CameraSystem cameras = App.Find<CameraSystem>();
            // Camera 1 shows the online sprite and camera 2 the offline one, since the ball camera
            // was turned off.
            Assert.Equal((cameras.Camera_Online, cameras.Camera_Offline), (cameras.Camera_1.sprite, cameras.Camera_2.sprite));
            Assert.True(cameras.Warning.activeSelf);
            Assert.True(App.Shown("CalibrationWarning"));

            device.Stop();
            Assert.True(App.RunUntil(() => !API_Table.bSystemOnline, 30));
            // The extra 0.2 s lets the open screens redraw after the table goes offline.
            App.RunFor(0.2f);
            Assert.Equal(("Offline.", "--"), (App.Text("txtIPAddress"), App.Text("txtTempA")));
            Assert.Equal(cameras.Camera_Null, cameras.Camera_1.sprite);
            Assert.False(App.Shown("CalibrationWarning"));
        }

        [Fact]
        public void SecondDeviceIsListedAndConnectToSpecificDeviceSwitches()
        {
            Device first = Connect();
            Device second = NewDevice("127.0.0.2", "APOGEE-0002");
            second.Start();

            // The second device must appear in the discovered list with its own IP and name while
            // the first stays linked.
            Assert.True(App.RunUntil(() => API_Table.apogeeDevices.Any(d => d.sDeviceIP == "127.0.0.2" && d.sDeviceName == "APOGEE-0002"), 30));
            // ApogeeComms drops the call (after closing the link) in the frame after its once-a-second status tick,
            // and then joins whichever device announces next: call again as a user would click again.
            for (int i = 0; i < 5 && !second.Linked; i++)
            {
                Comms().ConnectToSpecificDevice("127.0.0.2");
                App.RunUntil(() => second.Linked, 3);
            }

            Assert.True(App.RunUntil(() => second.Linked && API_Table.sDeviceIP == "127.0.0.2" && API_Table.bSystemOnline, 30));
            // Switching releases the first device.
            Assert.False(first.Linked);
        }

        [Fact]
        public void HandednessGoesBothWays()
        {
            Device device = Connect();
            App.Find<NavigationFunctions>().StatusMenu_pressed();
            App.RunFor(1.2f);

            // Turning the UI toggle off must reach the device as left-handed within 10 s.
            App.Find<DeviceInfo>().tglHandedness.isOn = false;
            Assert.True(App.RunUntil(() => !device.State.bRightHanded, 10));
            Assert.False(API_Table.bRightHanded);

            // The state changes now come from the device side: a left-unit fan value and dual tee
            // mode, then right-handedness, must all reach API_Table.
            device.HandleConsoleLine("set fan1 900 left");
            device.HandleConsoleLine("set dualtee on");
            Assert.True(App.RunUntil(() => API_Table.bDualTee && API_Table.iLeftFan1_RPM == 900, 20));
            device.HandleConsoleLine("set hand right");
            Assert.True(App.RunUntil(() => API_Table.bRightHanded, 10));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DevToolsReadThenApplyKeepsTheDevicesAdjustments(bool bUseTypeB)
        {
            Device device = NewDevice();
            // The preset adjustments are read into DevTools, and then applied without edits. Each
            // value must come back unchanged on the device for both values of UseTypeB.
            Adjustments adjustments = new Adjustments { ClubSpeedAdjustment = 1.05f, ClubPathAngleAdjustment = 2, BallSpeedAdjustment = 1.1f, LaunchAngleAdjustment = 3 };
            device.State.Adjustments = adjustments;
            Connect(device);
            DevTools devTools = App.Find<DevTools>();
            devTools.UseTypeB = bUseTypeB;

            App.Find<NavigationFunctions>().OpenDevTools();
            Assert.True(App.RunUntil(() => devTools.ReadoutsSection.activeSelf, 20));
            // The value 50 is the device's Gain[1] default, so the readouts were filled from the
            // device.
            Assert.Equal("50", devTools.iGain.text);
            devTools.ApplyValues();

            // Waits until the apply has replaced the device's Adjustments. The checks allow 4
            // decimal places, as the values pass through the text fields.
            Assert.True(App.RunUntil(() => device.State.Adjustments != adjustments, 10));
            Adjustments applied = device.State.Adjustments;
            Assert.Equal(1.05f, applied.ClubSpeedAdjustment, 4);
            Assert.Equal(2f, applied.ClubPathAngleAdjustment, 4);
            Assert.Equal(1.1f, applied.BallSpeedAdjustment, 4);
            Assert.Equal(3f, applied.LaunchAngleAdjustment, 4);
        }

        [Fact]
        public void CommandsRaisedThroughApiTableFlags()
        {
            Device device = Connect();

            // Clearing these flags sends off commands. The check 0.5 s later shows that later
            // status replies keep them false.
            API_Table.bMic_Online = false;
            API_Table.bLaser_Online = false;
            Assert.True(App.RunUntil(() => !device.State.bMicOnline && !device.State.bLaserOnline, 10));
            App.RunFor(0.5f);
            Assert.False(API_Table.bMic_Online || API_Table.bLaser_Online);

            foreach ((string sAnswer, API_Table.eResettingToDefaults result) in new[] { ("ok", API_Table.eResettingToDefaults.SUCCEEDED),
                ("fail", API_Table.eResettingToDefaults.FAILED), ("silent", API_Table.eResettingToDefaults.FAILED) })
            {
                // The device is told how to answer before START is set. "ok" must end in
                // SUCCEEDED, while both "fail" and no answer at all must end in FAILED.
                device.HandleConsoleLine("reset " + sAnswer);
                API_Table.resetToDefaults = API_Table.eResettingToDefaults.START;
                Assert.True(App.RunUntil(() => API_Table.resetToDefaults == result, 40), sAnswer);
            }
            // After the resets, the device's right unit needs recalibration.
            Assert.True(device.State.Right.bNeedsRecalibration);

            API_Table.bRestartApogee = true;
            // The restart flag first drops the link within 5 s, and the device then links again
            // within 60 s.
            Assert.True(App.RunUntil(() => !device.Linked && !API_Table.bApogeeCommsConnected, 5));
            Assert.True(App.RunUntil(() => device.Linked && API_Table.bApogeeCommsConnected, 60));
        }

        [Fact]
        public void ImageStreamThatStopsAndShotWithoutSpinsAreTakenAsSuch()
        {
            Device device = Connect();
            // Streaming must first be initialized, so the reboot below can show that a link
            // streaming nothing is detected as stopped.
            Comms().StartStreamingImages(true);
            Assert.True(App.RunUntil(() => API_Table.bCameraStreamInitialized, 10));
            // the device reboots: its new link streams nothing
            device.HandleConsoleLine("reboot");
            Assert.True(App.RunUntil(() => !API_Table.bCameraStreamInitialized, 60));

            Assert.True(App.RunUntil(() => device.Linked && API_Table.bSystemOnline, 30));
            // The shot carries a spin axis and total spin but no back or side spin. The SetData
            // flags must mark only the two fields that were sent.
            device.Send("SetShotData", new { BallData = new { BallSpeed = 150f, LaunchAngle = 12f, SpinAxis = -6f, TotalSpin = 2600f }, ClubData = new { ClubHeadSpeed = 102f } });
            Assert.True(App.RunUntil(() => API_Table.bShotDataUpdated, 10));
            API_Table.SetData set = API_Table.shotData.SetData;
            Assert.Equal((false, false, true, true), (set.isBackSpinSet, set.isSideSpinSet, set.SpinAxisSet, set.TotalSpinSet));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SupportLogsAreReadyWhenALogIsEmptyOrTheDeviceCannotSendIt(bool bCannotSend)
        {
            Device device = Connect();
            // An empty log is one of the cases in which the support screen must still become
            // ready.
            device.Logs["ApogeeErrors.log"] = "";
            if (bCannotSend)
            {
                // Replaces the device's log reply with an error and a count of zero files.
                device.Register("GrabLatestLog", json =>
                {
                    device.Send("IncomingZipFile", new { Error = "ApogeeService.log is in use" });
                    device.Send("LogsSent", new { FileCount = 0 });
                });
            }
            App.Find<NavigationFunctions>().SupportMenu_Pressed();
            Assert.True(App.RunUntil(() => App.Shown("EmailFields"), 60));
            // Three files arrive when the device sends its logs, even with one of them empty. None
            // arrive when it reports the error.
            Assert.Equal(bCannotSend ? 0 : 3, Directory.GetFiles(Comms().GetLogLocation()).Length);
        }

        [Fact]
        public void PublicCallsReachTheDeviceAndItsAnswersTheApiTable()
        {
            Device device = Connect();
            ApogeeComms comms = Comms();

            comms.SetWiFiCredentials("Clubhouse", "secret");
            Assert.True(App.RunUntil(() => API_Table.bWiFiSetValueReturnedFromApogee, 10));
            Assert.True(API_Table.bWiFiCredentialsSet);
            ApogeeComms.SendGetWlanProfileListMessage();
            Assert.True(App.RunUntil(() => API_Table.bWiFiCredentialsReceived, 10));
            // The profile just set appears at the end of the device's profile list.
            Assert.Equal(new[] { "HomeNetwork", "RangeGuest", "Clubhouse" }, API_Table.AvailableWiFiNetworks);
            // Cleared so that the refresh is seen to answer on its own.
            API_Table.bWiFiCredentialsReceived = false;
            ApogeeComms.SendRequestWlanRefresh();
            Assert.True(App.RunUntil(() => API_Table.bWiFiCredentialsReceived, 10));
            ApogeeComms.SendGetConnectedWlanProfileMessage();
            Assert.True(App.RunUntil(() => API_Table.bUserWiFi_Connected && API_Table.sCurrentUserWiFiSSID == "Clubhouse", 10));
            ApogeeComms.SendRequestWlanDisconnect();
            // The disconnect must clear the connection both in the table and on the device.
            Assert.True(App.RunUntil(() => !API_Table.bUserWiFi_Connected && device.State.sConnectedProfile == "", 10));

            API_Table.fBallSpeedAdjustment = 1.1f;
            API_Table.fLaunchAngleAdjustment = 2;
            API_Table.bApplyDeveloperKitSettings = true;
            // Setting the values and raising the apply flag sends them, and the device must hold
            // the new ball speed.
            Assert.True(App.RunUntil(() => device.State.Adjustments.BallSpeedAdjustment == 1.1f, 10));
            ApogeeComms.SimulateShot();
            Assert.True(App.RunUntil(() => API_Table.bShotDataUpdated, 10));
            // The expected 165 and 14 only hold if the simulated shot uses the 1.1 ball-speed
            // multiplier and the +2 launch angle just applied.
            Assert.Equal(165f, API_Table.shotData.BallData.BallSpeed, 3);
            Assert.Equal((14f, 102f), (API_Table.shotData.BallData.LaunchAngle, API_Table.shotData.ClubData.ClubHeadSpeed));

            comms.SendStartConfigUtilityMessage();
            Assert.True(App.RunUntil(() => device.State.bConfigUtility, 10));
            comms.SendStopConfigUtilityMessage();
            Assert.True(App.RunUntil(() => !device.State.bConfigUtility, 10));

            comms.Arm();
            // Arming alone does not update API_Table.bArmed. GetArmedState asks the device, and
            // its answer sets the flag.
            comms.GetArmedState();
            Assert.True(App.RunUntil(() => device.State.bArmed && API_Table.bArmed, 10));
            comms.Disarm();
            comms.GetArmedState();
            Assert.True(App.RunUntil(() => !API_Table.bArmed, 10));
        }
    }
}
