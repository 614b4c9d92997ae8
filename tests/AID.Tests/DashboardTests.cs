/*
 * xUnit tests of the dashboard with no device linked. Each test restarts the app through App,
 * drives it by calling UI handlers directly or by writing API_Table statics, then advances
 * simulated time and checks which objects are shown, what their texts say, and which files exist.
 * The RunFor lengths are chosen to land before or after splash and menu animations. Tests that
 * pass bKeepData check what survives a restart on the same machine.
 */
using System.IO;
using System.Linq;
using Apogee.Comms;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vimeo.Player;
using Xunit;

namespace AID.Tests
{
    // The dashboard with no device connected.
    public class DashboardTests
    {
        [Fact]
        public void StartUpWritesLocationLoadsSettingsAndKeepsEntryPointThroughSplash()
        {
            // The first Start wipes the persistent data, so the settings file is written
            // afterwards. The second Start keeps that file, so it is loaded during boot.
            App.Start();
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "AIDSettings.json"), "{\"HideIntroVideo\":true}");
            App.Start(true);
            // Captured during the splash, so the later identity check proves the same object
            // outlives the scene change.
            GameObject entry = GameObject.Find("EntryPoint");

            // Still in scene 0 after 5 s and in scene 1 by 6.5 s, which brackets the splash
            // length.
            App.RunFor(5f);
            Assert.Equal(0, PlayerLoop.activeScene);
            App.RunFor(1.5f);

            Assert.Equal(1, PlayerLoop.activeScene);
            Assert.Empty(App.Errors);
            // Uses Unity's == so that a destroyed and recreated object would compare unequal.
            Assert.True(entry == GameObject.Find("EntryPoint"));
            Assert.NotNull(entry.GetComponent<ApogeeComms>());
            Assert.True(AIDSettings.bHideIntroVideo);
            // The location file must record the application's data path.
            JObject location = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "AIDLocationData.json")));
            Assert.Equal(Application.dataPath, (string)location["Location"]);
            Assert.Contains(Directory.GetFiles(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sVSLogFilePath)),
                f => Path.GetFileName(f).StartsWith("VS_Dashboard_Log_"));
        }

        [Fact]
        public void MenusOpenAfterTheirAnimationAndReturn()
        {
            App.StartDashboard();
            NavigationFunctions nav = App.Find<NavigationFunctions>();
            // Each pair is a menu's open handler and the name of the menu object it should show.
            var menus = new (System.Action open, string sMenu)[]
            {
                (nav.StatusMenu_pressed, "Menu_StatusMenu"), (nav.ToolsMenu_Pressed, "Menu_ToolsMenu"),
                (nav.DocumentationMenu_Pressed, "Menu_DocumentationMenu"), (nav.SupportMenu_Pressed, "Menu_SupportMenu")
            };
            foreach (var menu in menus)
            {
                menu.open();
                // At 0.5 s the menu is still hidden and at 1.1 s it is shown, so it opens only
                // after an animation that ends between those times.
                App.RunFor(0.5f);
                Assert.False(App.Shown(menu.sMenu));
                App.RunFor(0.6f);
                Assert.True(App.Shown(menu.sMenu));
                Assert.False(App.Shown("Menu_MainMenu"));
                Assert.True(App.Shown("BackToMenuButton"));

                // No frames run after this call, so the return to the main menu happens at once.
                nav.ReturnToMainMenu();
                Assert.True(App.Shown("Menu_MainMenu"));
                Assert.False(App.Shown(menu.sMenu));
            }

            App.Find<QueryButton>().TriggerToolTip();
            App.RunFor(0.1f);
            Assert.True(App.Shown("ToolTipDialog"));
            Assert.Equal("CALIBRATION WIZARD", QueryButton.szToolTipTitle);
        }

        [Fact]
        public void AccessCodesOpenToolsAndAWrongLetterStartsOver()
        {
            App.StartDashboard();
            NavigationFunctions nav = App.Find<NavigationFunctions>();

            // The first letters go P, O, G and then E where O belongs, so the code starts over.
            // The letters that follow do not form the code by themselves, so DevTools stays
            // hidden.
            nav.P_Pressed(); nav.O_Pressed(); nav.G_Pressed(); nav.E_Pressed();
            nav.O_Pressed(); nav.A_Pressed(); nav.P_Pressed(); nav.E_Pressed();
            Assert.False(App.Shown("DevTools"));
            // The full, uninterrupted sequence opens DevTools.
            nav.P_Pressed(); nav.O_Pressed(); nav.G_Pressed(); nav.O_Pressed(); nav.A_Pressed(); nav.P_Pressed(); nav.E_Pressed();
            Assert.True(App.Shown("DevTools"));

            // Tools, Controls, Model on their own don't open BuildTools. The sequence needs
            // Connection first.
            nav.Tools_Pressed(); nav.Controls_Pressed(); nav.Model_Pressed();
            Assert.False(App.Shown("BuildTools"));
            nav.Connection_Pressed(); nav.Tools_Pressed(); nav.Controls_Pressed(); nav.Model_Pressed();
            Assert.True(App.Shown("BuildTools"));
        }

        [Fact]
        public void IntroVideoStaysHiddenAfterHideAndRestart()
        {
            App.StartDashboard();
            Assert.True(App.Shown("IntroVideoWindow"));
            Assert.False(App.Shown("AIDUpdateSystem"));

            // The toggle is set before dismissing, so the dismissal saves the hide choice. The
            // restart below with data kept proves it was persisted.
            App.Go("toggleHideIntroVideo").GetComponent<Toggle>().isOn = true;
            App.Find<IntroVideo>().Dismiss();
            App.RunFor(0.2f);
            Assert.False(App.Shown("IntroVideoWindow"));
            Assert.True(App.Shown("AIDUpdateSystem"));

            App.StartDashboard(true);
            Assert.False(App.Shown("IntroVideoWindow"));
            Assert.True(App.Shown("AIDUpdateSystem"));
        }

        /// <summary>
        /// Disables the comms component so only the test's own writes to API_Table feed the
        /// screens. It then opens the Status menu and waits 1.2 s, past its opening animation.
        /// </summary>
        static NavigationFunctions OpenStatusOffline(bool bKeepData = false)
        {
            App.StartDashboard(bKeepData);
            App.Find<ApogeeComms>().enabled = false;
            NavigationFunctions nav = App.Find<NavigationFunctions>();
            nav.StatusMenu_pressed();
            App.RunFor(1.2f);
            return nav;
        }

        [Fact]
        public void CoolingSystemShowsUnitsKeptInPlayerPrefsAndWarnings()
        {
            OpenStatusOffline();
            // While offline the temperature reads "--".
            Assert.Equal("--", App.Text("txtTempA"));
            API_Table.bSystemOnline = true;
            API_Table.iFan1_RPM = 2000;
            API_Table.iFan2_RPM = 2000;
            API_Table.fTemperatureC_A = 30;
            API_Table.fTemperatureC_B = 40;
            App.RunFor(0.2f);
            Assert.Equal("30", App.Text("txtTempA"));
            Assert.Equal("C", App.Text("TempASymbol"));
            Assert.False(App.Find<CoolingSystem>().Warning.activeSelf);

            App.Find<CoolingSystem>().SetTempUnit();
            App.RunFor(0.2f);
            // In Fahrenheit, 30 °C shows as 86, since 30 × 9 / 5 + 32 = 86.
            Assert.Equal("86", App.Text("txtTempA"));
            Assert.Equal("F", App.Text("TempBSymbol"));

            // One fan at 300 RPM gives a yellow warning. The second fan at 50 RPM raises it to red
            // and sets the fan failure flag.
            API_Table.iFan1_RPM = 300;
            App.RunFor(0.2f);
            Assert.True(App.Shown("YellowWARN"));
            API_Table.iFan2_RPM = 50;
            App.RunFor(0.2f);
            Assert.True(App.Shown("RedWARN"));
            Assert.True(API_Table.bFan2_FailWarning);
            API_Table.iFan1_RPM = API_Table.iFan2_RPM = 2000;
            // With both fans back at 2000, a temperature of 90 on sensor B alone is enough for
            // red.
            API_Table.fTemperatureC_B = 90;
            App.RunFor(0.2f);
            Assert.True(App.Shown("RedWARN"));
            Assert.True(API_Table.bTempB_Warning);

            // The left unit of a dual tee shows its own fans.
            API_Table.fTemperatureC_B = 40;
            // The right unit's readings are back in range, so the yellow warning can only come
            // from the left unit's first fan at 300.
            API_Table.bDualTee = true;
            API_Table.bRightHanded = false;
            API_Table.iLeftFan1_RPM = 300;
            API_Table.iLeftFan2_RPM = 2000;
            API_Table.fLeftTemperatureC_A = API_Table.fLeftTemperatureC_B = 40;
            App.RunFor(0.2f);
            Assert.True(App.Shown("YellowWARN"));

            // Restarting with data kept leaves the unit in Fahrenheit.
            OpenStatusOffline(true);
            Assert.Equal("F", App.Text("TempASymbol"));
        }

        [Fact]
        public void CameraDeviceAndNetworkScreensFollowTheTable()
        {
            // Set before the start so the network screen first renders with no internet.
            Application.internetReachability = NetworkReachability.NotReachable;
            OpenStatusOffline();
            GameObject cameraWarning = App.Find<CameraSystem>().Warning;
            Assert.Equal("Offline.", App.Text("txtIPAddress"));
            Assert.False(App.Shown("tglHandedness"));
            Assert.False(App.Shown("EthernetThumbsUp"));

            API_Table.bSystemOnline = true;
            API_Table.sDeviceSerial = "AP-0042";
            API_Table.sDeviceIP = "127.0.0.1";
            API_Table.bClubCamera_Init = API_Table.bBallCamera_Init = true;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // The serial, IP and network icons are checked only after a longer wait than the later
            // 0.2 s steps.
            App.RunFor(3.2f);
            Assert.Equal("AP-0042", App.Text("txtDeviceSerial"));
            Assert.Equal("127.0.0.1", App.Text("txtIPAddress"));
            Assert.True(App.Shown("tglHandedness"));
            // Both cameras are initialized and neither is overheating, so the camera warning is
            // off.
            Assert.False(cameraWarning.activeSelf);
            Assert.True(App.Shown("EthernetThumbsUp"));
            Assert.True(App.Shown("InternetThumbsUp"));

            API_Table.bOffsetCameraOverheating = true;
            App.RunFor(0.2f);
            Assert.True(cameraWarning.activeSelf);
            Assert.True(App.Shown("OffsetCamera_Overheating"));
            Assert.False(App.Shown("CenterCamera_Overheating"));

            API_Table.bOffsetCameraOverheating = false;
            // After the overheating clears, the ball camera failing to initialize keeps the
            // warning on.
            API_Table.bBallCamera_Init = false;
            App.RunFor(0.2f);
            Assert.True(cameraWarning.activeSelf);

            // A left-handed dual tee shows the left unit's cameras and their overheating.
            API_Table.bDualTee = true;
            API_Table.bRightHanded = false;
            API_Table.bLeftClubCamera_Init = API_Table.bLeftBallCamera_Init = true;
            API_Table.bLeftCenterCameraOverheating = true;
            App.RunFor(0.2f);
            Assert.True(App.Shown("CenterCamera_Overheating"));
            Assert.False(App.Shown("OffsetCamera_Overheating"));
        }

        [Fact]
        public void DevToolsRefusesOutOfRangeValuesAndAppliesGoodOnes()
        {
            App.StartDashboard();
            App.Find<ApogeeComms>().enabled = false;
            // Settings are marked ready with neutral multipliers of 1. The club speed field shows
            // 0, an offset from 1.
            API_Table.bApogeeSettingsReady = true;
            API_Table.fClubSpeedAdjustment = 1f;
            API_Table.fBallSpeedAdjustment = 1f;
            App.Find<NavigationFunctions>().OpenDevTools();
            DevTools devTools = App.Find<DevTools>();
            App.RunFor(1.2f);
            Assert.True(App.Shown("AdjustmentsSection"));
            Assert.Equal(0f, float.Parse(devTools.fClubSpeed.text));

            // An empty field is invalid. It is colored with InvalidColor and nothing is applied.
            devTools.fLaunchAngle.text = "";
            devTools.ApplyValues();
            Assert.True(App.Shown("ValidityWarning"));
            Assert.Equal(devTools.InvalidColor, devTools.fLaunchAngle.image.color);
            Assert.False(API_Table.bApplyDeveloperKitSettings);

            // The launch angle of 2 is valid, but the out-of-range 150 blocks the whole apply. The
            // launch angle adjustment stays 0.
            devTools.fClubSpeed.text = "150";
            devTools.fLaunchAngle.text = "2";
            devTools.ApplyValues();
            Assert.True(App.Shown("ValidityWarning"));
            Assert.Equal(devTools.InvalidColor, devTools.fClubSpeed.image.color);
            Assert.False(API_Table.bApplyDeveloperKitSettings);
            Assert.Equal(0f, API_Table.fLaunchAngleAdjustment);

            // Once every field is valid, the apply goes through. A club speed of 10 becomes the
            // multiplier 1 + 10 / 100 = 1.1, while the launch angle 2 is stored as is.
            devTools.fClubSpeed.text = "10";
            devTools.ApplyValues();
            Assert.False(App.Shown("ValidityWarning"));
            Assert.True(App.Shown("PushConfirmation"));
            Assert.True(API_Table.bApplyDeveloperKitSettings);
            Assert.Equal(1.1f, API_Table.fClubSpeedAdjustment, 3);
            Assert.Equal(2f, API_Table.fLaunchAngleAdjustment);
            Assert.Equal("10", devTools.fClubSpeed.text);
        }

        [Fact]
        public void DataBumperStepsAndClampsToItsRange()
        {
            App.StartDashboard();
            DataBumper bumper = App.Go("txtClubSpeed").GetComponent<DataBumper>();
            // The range is -10 to +10 with an explicit sign: +9 steps to +10 and then stays there.
            // Validate clamps -25 up to -10, and stepping down from -10 has no effect.
            bumper.DataValue.text = "+9";
            bumper.IncreaseValue();
            Assert.Equal("+10", bumper.DataValue.text);
            bumper.IncreaseValue();
            Assert.Equal("+10", bumper.DataValue.text);
            bumper.DataValue.text = "-25";
            bumper.Validate();
            Assert.Equal("-10", bumper.DataValue.text);
            bumper.DecreaseValue();
            Assert.Equal("-10", bumper.DataValue.text);
        }

        [Fact]
        public void DocumentationMakesAButtonPerVideoThatPlaysIt()
        {
            App.StartDashboard();
            App.Find<NavigationFunctions>().DocumentationMenu_Pressed();
            App.RunFor(1.2f);

            // One button per video, in list order. The second button is clicked, which is why the
            // list needs more than one entry.
            Button[] buttons = App.Go("HowToVideoScrollView").GetComponentsInChildren<Button>();
            Assert.Equal(API_Table.lListOfVideos.Select(v => v.name), buttons.Select(b => b.GetComponent<HowToVideoButton>().tVideoName.text));
            Assert.True(API_Table.lListOfVideos.Count > 1);
            buttons[1].onClick.Invoke();

            VimeoPlayer player = App.Find<VimeoPlayer>();
            Assert.True(App.Shown("HowToVideoPlayerView"));
            // The loaded id is the fixed manage-videos prefix followed by that video's uri.
            Assert.Equal("https://vimeo.com/manage/videos/" + API_Table.lListOfVideos[1].uri, player.sLoadedVideoId);
            Assert.True(player.bPlaying);
        }

        [Fact]
        public void DisplayBuildShowsTheBuildResourceOrTheApplicationVersion()
        {
            App.StartDashboard();
            // By default the version text comes from the build resource, not from
            // Application.version.
            Assert.Equal("AID Software Version: 2.0.1.2", App.Text("txtVersion"));

            // With manual versioning on, the text follows Application.version. No frame runs here,
            // so the new text comes from deactivating and reactivating DisplayBuild.
            App.Find<API_Table>().ManualVersioning = true;
            Application.version = "9.8.7";
            App.Go("DisplayBuild").SetActive(false);
            App.Go("DisplayBuild").SetActive(true);
            Assert.Equal("AID Software Version: 9.8.7", App.Text("txtVersion"));
        }
    }
}
