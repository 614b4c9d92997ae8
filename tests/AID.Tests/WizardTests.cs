/*
 * Walks the calibration wizard's pages against a Device configured through console lines. Launch
 * applies those lines, starts the dashboard and then the device, waits for the link and settings,
 * launches the wizard and waits until the device is calibrating. Press finds a page's Next button
 * by reflection, waits for it and then calls the navigation method that the button would.
 * ToAlignment and ToTestShot chain these calls and branch on the template the device reports. Save
 * confirms and pushes the settings, and Dispose stops the device.
 */
using System;
using System.IO;
using Apogee.Comms;
using ApogeeDevice;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AID.Tests
{
    // The calibration wizard (scene 2) through the real ApogeeComms and the device stand-in. Frames run at
    // 10 ms real time each (RunUntil's default) while linked, so that the device's ping, once a real second, keeps the link.
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// Built at construction, so a test can set the device's State before Launch starts it.
        /// </summary>
        private readonly Device m_device = new Device(new DeviceSettings());
        private WizardNavigationSystem m_wizard;

        public void Dispose()
        {
            m_device.Stop();
        }

        // The dashboard linked to the device (set up by the console lines), then the wizard launched from it.
        private void Launch(params string[] asLines)
        {
            // The console lines are applied before the device starts, so the dashboard links to an
            // already configured device.
            foreach (string sLine in asLines)
            {
                m_device.HandleConsoleLine(sLine);
            }
            App.StartDashboard();
            m_device.Start();
            // Waiting for bDualTee to match the device makes sure the dual-tee setting has arrived
            // before the wizard opens.
            Assert.True(App.RunUntil(() => API_Table.bSystemOnline && API_Table.bApogeeSettingsReady && API_Table.bDualTee == m_device.State.bDualTee, 60));
            App.Find<NavigationFunctions>().LaunchWizard();
            // Scene 2 is the wizard.
            Assert.True(App.RunUntil(() => PlayerLoop.activeScene == 2, 10));
            m_wizard = App.Find<WizardNavigationSystem>();
            // Pages are used only once the device is calibrating and the dashboard has its default
            // settings.
            Assert.True(App.RunUntil(() => m_device.State.bInCalibration && API_Table.bRecievedDefaultApogeeSettings, 10));
        }

        // Waits for the page's Next button, then goes on as that button does.
        private static void Press(GameObject page, Action next)
        {
            MonoBehaviour script = page.GetComponent<MonoBehaviour>();
            // The page scripts are of different types, so the button is found by field name in
            // either case; a page with neither field would throw.
            var field = script.GetType().GetField("NextButton") ?? script.GetType().GetField("nextButton");
            // page.name is the assertion message, so a timeout names the page that stalled.
            Assert.True(App.RunUntil(() => ((GameObject)field.GetValue(script)).activeInHierarchy, 120), page.name);
            next();
        }

        private void ToAlignment()
        {
            Press(m_wizard.Step1_Welcome, m_wizard.NavigateTo_Step2);
            // Step 2 has no wait of its own; arrival at step 3 is shown by the alignment-adjust
            // page becoming active.
            m_wizard.NavigateTo_Step3();
            Assert.True(App.RunUntil(() => m_wizard.Step3b_AlignmentAdjust.activeSelf, 30));
        }

        // From step 1 to the test shot (step 6) on the template that the device reports.
        private void ToTestShot()
        {
            WizardNavigationSystem wizard = m_wizard;
            ToAlignment();
            Press(wizard.Step3b_AlignmentAdjust, wizard.NavigateTo_Step4a);
            // The grayscale template runs ball lighting then template removal; the standard one
            // removes the template, runs ball lighting and removes the ball. Both end with club
            // lighting and step 6.
            if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
            {
                Press(wizard.Step4Bb_BallCameraLightingAdjust, wizard.NavigateTo_Step5a);
                Press(wizard.Step5Ba_RemoveTemplate, wizard.NavigateTo_Step5b);
            }
            else
            {
                Press(wizard.Step4Aa_RemoveTemplate, wizard.NavigateTo_Step4b);
                Press(wizard.Step4Ab_BallCameraLightingAdjust, wizard.NavigateTo_Step5a);
                Press(wizard.Step5Aa_RemoveBall, wizard.NavigateTo_Step5b);
            }
            Press(wizard.Step5b_ClubCameraLightingAdjust, wizard.NavigateTo_Step6);
            Assert.True(wizard.Step6_SwingTest.activeSelf);
        }

        private void Save()
        {
            // Both calls are needed on each save, so the retry in the save-failure test calls Save
            // again.
            m_wizard.ConfirmPushSettings();
            m_wizard.SaveSettingsToApogee();
        }

        [Theory]
        [InlineData("standard")]
        [InlineData("gs")]
        public void WalksEachTemplateToSavedSettingsAndRenamesTheDevice(string sTemplate)
        {
            // "set recal on" marks recalibration as needed, so the later check shows that the save
            // cleared it.
            Launch("set template " + sTemplate, "set recal on");
            ToTestShot();
            Assert.Equal(sTemplate == "gs", API_Table.bGrayscaleRectanglesCalibrationTemplate);
            Save();
            Assert.True(App.RunUntil(() => m_wizard.Step7_Finish.activeSelf, 10));

            CalibrationSettings saved = m_device.State.Settings;
            // Values read from the device's stored settings after the save.
            Assert.Equal((35, 115, 50, 45), (saved.PixelGrayscaleMin, saved.PixelGrayscaleMax, saved.Gain, saved.GainCam0));
            Assert.Equal((0.25f, 0.3f, 100), (saved.DistancePerPixelXCam1, saved.DistancePerPixelXCam0, saved.AOIStartPoint0X));
            Assert.False(m_device.State.Right.bNeedsRecalibration || API_Table.bNeedsCalibration);

            ChangeDeviceName rename = m_wizard.Step7_Finish.GetComponent<ChangeDeviceName>();
            rename.Input_DeviceName.text = "Bay 3";
            // ChangeName applies the name and CheckDeviceName reads it back; it must match in the
            // page label, API_Table and NavigationFunctions.
            rename.ChangeName();
            rename.CheckDeviceName();
            Assert.Equal(("Bay 3", "Bay 3", "Bay 3"), (rename.DeviceName.text, API_Table.sDeviceName, NavigationFunctions.sDeviceName));
        }

        [Fact]
        public void AlignmentShowsBothCamerasAndFailsUntilTheTemplateIsSquare()
        {
            Launch("set square off");
            // With half a minute already spent on the welcome page, a grace period counted from
            // the wizard's start rather than the page's would already have run out.
            App.RunFor(30, 10); // half a minute on the welcome page first
            ToAlignment();
            CalibrationAlignmentCheck page = m_wizard.Step3b_AlignmentAdjust.GetComponent<CalibrationAlignmentCheck>();
            // the device's misalignment, seconds after the page opens, shows as a failure only after the page's 30 s grace
            float fOpened = Time.time;
            // Frames run at 100 ms real time here.
            Assert.True(App.RunUntil(() => API_Table.eCenterCameraAligned == API_Table.ComponentStates.FAIL, 20, 100));
            App.RunFor(3, 100);
            // The device already reports FAIL, yet under 25 s after opening the page must still
            // show thinking, not fail.
            Assert.True(Time.time - fOpened < 25 && page.CenterCameraAlignedThinking.activeSelf && !page.CenterCameraAlignedFail.activeSelf);
            // The device's camera images are 16 by 12.
            Assert.True(App.RunUntil(() => page.CenterCameraImage.texture?.width == 16 && page.OffsetCameraImage.texture.height == 12, 20));

            // Once the grace period has passed, both cameras show fail and Next stays hidden.
            Assert.True(App.RunUntil(() => page.CenterCameraAlignedFail.activeSelf && page.OffsetCameraAlignedFail.activeSelf, 60));
            Assert.False(page.NextButton.activeSelf);

            m_device.HandleConsoleLine("set square on");
            // Squaring the template turns both indicators to success and brings Next back.
            Assert.True(App.RunUntil(() => page.NextButton.activeSelf, 30));
            Assert.True(page.CenterCameraAlignedSuccess.activeSelf && page.OffsetCameraAlignedSuccess.activeSelf);
        }

        // The alignment page's image loaders read the file they are given, wherever the camera images are kept.
        [Fact]
        public void AlignmentImagesLoadFromTheGivenFile()
        {
            // Only the static loaders are used, so App.Start with half a second of frames is
            // enough, with no dashboard or device.
            App.Start();
            App.RunFor(0.5f);
            string sImage = Path.Combine(Application.persistentDataPath, "Center_image.png");
            // Copies the device assembly's embedded image to a file, which both loaders then read.
            using (Stream stream = typeof(Device).Assembly.GetManifestResourceStream("ApogeeDevice.BlankCamera.png"))
            using (FileStream file = File.Create(sImage))
            {
                stream.CopyTo(file);
            }
            // The center loader is checked by width and the offset loader by height, both from the
            // same file; a null texture gives a null item that fails the comparison.
            Assert.Equal((16, 12), (CalibrationAlignmentCheck.LoadCenterPNG(sImage)?.width, CalibrationAlignmentCheck.LoadOffsetPNG(sImage)?.height));
            // A missing file gives null instead of throwing.
            Assert.Null(CalibrationAlignmentCheck.LoadCenterPNG(sImage + ".missing"));
        }

        [Fact]
        public void CriticalAlignmentWhenTheInternalCamerasAreNotSquare()
        {
            // Unsquare internal cameras and a rotation of 0.8 send the page to critical alignment.
            Launch("set internal off", "set rotation 0.8");
            ToAlignment();
            CalibrationAlignmentCheck adjust = m_wizard.Step3b_AlignmentAdjust.GetComponent<CalibrationAlignmentCheck>();
            Assert.True(App.RunUntil(() => adjust.CriticalAlignmentButton.activeSelf, 30));
            Assert.False(adjust.NextButton.activeSelf);

            m_wizard.NavigateTo_Step3c();
            CalibrationAlignmentCheck critical = m_wizard.Step3c_CriticalAlignment.GetComponent<CalibrationAlignmentCheck>();
            Assert.True(App.RunUntil(() => critical.RotationPrompt_CounterClockwise.activeSelf, 30));
            // At 0.1 the rotation prompt clears and the start button appears.
            m_device.HandleConsoleLine("set rotation 0.1");
            Assert.True(App.RunUntil(() => critical.StartCriticalAlignment.activeSelf && !critical.RotationPrompt_CounterClockwise.activeSelf, 30));

            // Starting shows the customer warning first; confirming it runs the alignment and
            // moves on to template removal.
            critical.StartCriticalAlginmentFunction();
            Assert.True(critical.CriticalAlingmentWarning_Customer.activeSelf);
            critical.StartCriticalAlingmentFunction_Customer();
            Assert.True(App.RunUntil(() => m_wizard.Step4Aa_RemoveTemplate.activeSelf, 30));
            Assert.True(App.RunUntil(() => m_device.State.Wizard.bInternalCamerasSquare, 10));
            Assert.True(m_device.State.Wizard.bCriticalAlignmentStarted);
            // The device records the final rotation of 0.1 at index 4 of its manufacturing angles,
            // to 4 decimal places.
            Assert.Equal(0.1f, m_device.State.Wizard.afManufacturingAngles[4], 4);
        }

        [Fact]
        public void TestShotShowsTheDevicesShot()
        {
            // Set before Launch, while the device is still stopped.
            m_device.State.Adjustments.BallSpeedAdjustment = 1.1f;
            Launch("set ball off");
            ToTestShot();
            CalibrationTestShot page = m_wizard.Step6_SwingTest.GetComponent<CalibrationTestShot>();
            // With no ball detected, the armed page must prompt for the ball.
            Assert.True(App.RunUntil(() => m_device.State.bArmed && page.txtPrompt.text == "LOOKING FOR BALL", 20));
            m_device.HandleConsoleLine("set ball on");
            Assert.True(App.RunUntil(() => page.txtPrompt.text == "READY", 30));

            // Fires the device's shot from the static entry point; the page must show speed 165
            // and the formatted values that follow.
            ApogeeComms.SimulateShot();
            Assert.True(App.RunUntil(() => page.BallSpeedData.text == "165", 10));
            Assert.Equal(("12.0", "1.5", "102", "2.0", "2600", "-300", "Driver"), (page.BallLaunchAngleData.text, page.BallLaunchDirectionData.text,
                page.ClubSpeedData.text, page.ClubPathAngleData.text, page.BackSpinData.text, page.SideSpinData.text, page.ClubType.text));
        }

        [Fact]
        public void SaveFailedDialogWhenTheDeviceDoesNotConfirm()
        {
            // With saves off the device never confirms, so the wizard must report the failure.
            Launch("set saves off");
            ToTestShot();
            Save();
            Assert.True(App.RunUntil(() => m_wizard.ConfirmationDialog_SaveFailed.activeSelf, 15));
            // The failure dialog replaces both the finish page and the loading indicator.
            Assert.False(m_wizard.Step7_Finish.activeSelf || m_wizard.ThinkingLoading.activeSelf);

            m_device.HandleConsoleLine("set saves on");
            Save();
            Assert.True(App.RunUntil(() => m_wizard.Step7_Finish.activeSelf, 15));
        }

        [Fact]
        public void ClosingReturnsToTheDashboard()
        {
            Launch();
            m_wizard.NavigateTo_Step2();
            m_wizard.QuitButton();
            // The prefix is matched exactly as the dialog spells it.
            Assert.StartsWith("CALBIRATION IS INCOMPLETE", m_wizard.ConfirmationDialog_CloseWizard.GetComponentInChildren<Text>().text);
            m_wizard.CloseWizard();
            Assert.True(App.RunUntil(() => PlayerLoop.activeScene == 1 && App.Shown("Menu_MainMenu"), 10));
            // Closing must also take the device out of calibration and clear the dashboard's flag.
            Assert.True(App.RunUntil(() => !m_device.State.bInCalibration, 10));
            Assert.False(API_Table.bInCalibration);
        }

        [Fact]
        public void CalibratesTheOtherSideOfADualTee()
        {
            // A dual tee with both sides needing recalibration raises the detection dialog.
            Launch("set dualtee on", "set recal on", "set recal on left");
            Assert.True(App.RunUntil(() => m_wizard.ConfirmationDialog_DualTeeDetected.activeSelf, 5));
            m_wizard.DoRightHandedCalibration();
            ToTestShot();
            Save();
            Assert.True(App.RunUntil(() => m_wizard.Step7_Finish.activeSelf, 10));
            Assert.Equal("CALIBRATE LEFT SIDE", m_wizard.CalibrateOtherSideButton.GetComponentInChildren<Text>().text);
            // Saving the right side clears only its flag, and the left still needs recalibration.
            Assert.True(App.RunUntil(() => !m_device.State.Right.bNeedsRecalibration, 5));
            Assert.True(m_device.State.Left.bNeedsRecalibration);

            // Switches the device to the left side before the wizard is walked again.
            m_wizard.CalibrateOtherSide();
            Assert.True(App.RunUntil(() => !m_device.State.bRightHanded, 5));
            ToTestShot();
            Assert.Equal("LEFT APOGEE", m_wizard.DualTeeLabel.GetComponentInChildren<Text>().text);
            Save();
            Assert.True(App.RunUntil(() => m_wizard.Step7_Finish.activeSelf && !m_device.State.Left.bNeedsRecalibration, 10));
            Assert.Equal("CALIBRATE RIGHT SIDE", m_wizard.CalibrateOtherSideButton.GetComponentInChildren<Text>().text);
        }

        // A lighting page opened again after its success: the device's new scan, ending (three real seconds, frames of
        // 0.3 s real) before the page first looks at it (two frame seconds), still lights the page and shows Next.
        [Theory]
        [InlineData("gs")]
        [InlineData("standard")]
        public void LightingPageOpenedAgainShowsTheNewSuccess(string sTemplate)
        {
            Launch("set template " + sTemplate);
            WizardNavigationSystem wizard = m_wizard;
            ToAlignment();
            Press(wizard.Step3b_AlignmentAdjust, wizard.NavigateTo_Step4a);
            GameObject page = wizard.Step4Bb_BallCameraLightingAdjust;
            if (sTemplate == "gs")
            {
                Press(page, wizard.NavigateTo_Step5a);
                wizard.NavigateTo_Step4b();
            }
            else
            {
                page = wizard.Step5b_ClubCameraLightingAdjust;
                // On the standard template the flow is walked twice, backing out of club lighting
                // on the first pass, so the club page opens a second time.
                for (int i = 0; i < 2; i++)
                {
                    Press(wizard.Step4Aa_RemoveTemplate, wizard.NavigateTo_Step4b);
                    Press(wizard.Step4Ab_BallCameraLightingAdjust, wizard.NavigateTo_Step5a);
                    Press(wizard.Step5Aa_RemoveBall, wizard.NavigateTo_Step5b);
                    if (i == 0)
                    {
                        Press(page, wizard.NavigateBackFromClubCameraLighting);
                    }
                }
            }
            // 1.5 seconds at 300 ms real time per frame, so the device's three-second scan has
            // ended by the time the reopened page first checks.
            Assert.True(App.RunUntil(() => (sTemplate == "gs" ? API_Table.eOffsetCameraLightingState : API_Table.eCenterCameraLightingState)
                == API_Table.ComponentStates.SUCCESS, 1.5f, 300));
            // An empty action: only the return of Next is checked.
            Press(page, () => { });
        }

        [Fact]
        public void ThirtyMinutesIdleReturnsToTheDashboardWithItsMessage()
        {
            Launch();
            ToAlignment();
            // 1805 s is just over 30 minutes with no input on the alignment page.
            App.RunFor(1805);
            Assert.Equal(1, PlayerLoop.activeScene);
            // Half a second more for the failure dialog to appear on the dashboard.
            App.RunFor(0.5f);
            Assert.True(App.Shown("FailDialog"));
            Assert.Equal("Wizard timed out after 30 minutes of inactivity.", App.Text("FailDescription"));
        }
    }
}
