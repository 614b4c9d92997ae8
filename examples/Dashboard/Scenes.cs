// The host's part: builds the AID's three scenes from code, as the Unity editor's scene files would.
using System;
using System.Reflection;
using Apogee.Comms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Vimeo.Player;
using VSDashboardLogs;

public static class Scenes
{
    /// <summary>
    /// Register copies this into Application.version, so scripts that read the application version
    /// see this string.
    /// </summary>
    public const string sVersion = "2.0.1.2";
    /// <summary>
    /// Given to the splash VideoPlayer as its length. It is public static so it can be changed
    /// before the start-up scene is built.
    /// </summary>
    public static float fSplashSeconds = 6f;
    /// <summary>
    /// Read once, when the class is first initialized. If the AID_SUPPORT_URL environment variable
    /// is set, it replaces the local default. BuildDashboard hands this value to
    /// EmailForm.m_sTargetUrl.
    /// </summary>
    public static string sSupportUrl = Environment.GetEnvironmentVariable("AID_SUPPORT_URL") ?? "http://127.0.0.1:8702/email_logs";

    /// <summary>
    /// Hands each builder to PlayerLoop.AddScene under index 0, 1 or 2 and sets the application
    /// version. Program calls this before PlayerLoop.Boot.
    /// </summary>
    public static void Register()
    {
        Application.version = sVersion;
        PlayerLoop.AddScene(0, BuildStartUp);
        PlayerLoop.AddScene(1, BuildDashboard);
        PlayerLoop.AddScene(2, BuildWizard);
    }

    /// <summary>
    /// Creates a GameObject under parent's transform, or at the root when parent is null. Its
    /// active state is set only after it has been parented.
    /// </summary>
    static GameObject Make(string sName, GameObject parent, bool bActive = true)
    {
        var go = new GameObject(sName);
        if (parent != null)
            go.transform.parent = parent.transform;
        go.SetActive(bActive);
        return go;
    }

    /// <summary>
    /// Returns the new component, not the GameObject, so callers reach the object through
    /// .gameObject.
    /// </summary>
    static T Add<T>(string sName, GameObject parent, bool bActive = true) where T : Component, new()
    {
        return Make(sName, parent, bActive).AddComponent<T>();
    }

    // Fills each serialized field still empty with a child named after the field (a GameObject gets a Text for
    // scripts that look one up); "Parent:ChildA,ChildB" moves those children under the Parent field's object.
    static T Fill<T>(T component, params string[] nesting) where T : Component
    {
        // Every placeholder is created directly under the component's own object. The nesting step
        // below then moves some of them.
        GameObject parent = component.gameObject;
        // DeclaredOnly limits this to fields declared by the component's own class. Inherited
        // fields are left alone.
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            // Because && binds tighter than ||, a field is skipped when it is private without
            // [SerializeField], or when it already holds a value. So references assigned before
            // Fill, such as nav.EngineGO or device.tglHandedness, survive. Value-type fields
            // (bool, int, float) box to non-null and are always skipped. A null string field
            // passes this test but matches no branch below, so it stays null.
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.GetValue(component) != null)
                continue;
            if (field.FieldType == typeof(GameObject))
            {
                // The placeholder is a child named after the field, with a Text added.
                field.SetValue(component, Make(field.Name, parent));
                ((GameObject)field.GetValue(component)).AddComponent<Text>();
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                // For any component type, the child gets a component of exactly the field's type,
                // created with the non-generic AddComponent.
                GameObject go = Make(field.Name, parent);
                field.SetValue(component, go.AddComponent(field.FieldType));
                // Selectables such as Button, Toggle and InputField get an Image on the same
                // object as well.
                if (typeof(Selectable).IsAssignableFrom(field.FieldType))
                    go.AddComponent<Image>();
            }
            else if (field.FieldType == typeof(Sprite) || field.FieldType == typeof(AudioClip))
            {
                // Sprites and AudioClips are made through their parameterless constructors and
                // attached to no GameObject. Only their name is set, to the field's name.
                var asset = (UnityEngine.Object)Activator.CreateInstance(field.FieldType);
                asset.name = field.Name;
                field.SetValue(component, asset);
            }
        }
        // Runs after every field is filled, so both sides of a nesting rule resolve. Example:
        // "RebootTimer:RebootTimerText" splits at ':' into the parent field and a comma list of
        // child fields, and RebootTimerText's object is moved under RebootTimer's.
        foreach (string sNest in nesting)
        {
            string[] parts = sNest.Split(':');
            // A name that matches no field makes GetField return null, and the call throws, so
            // every name in a rule must be a real field.
            Transform newParent = Field(component, parts[0]).transform;
            foreach (string sChild in parts[1].Split(','))
                Field(component, sChild).transform.parent = newParent;
        }
        return component;
    }

    // The objects a scene starts with switched off.
    static void Hide(Component component, string sNames)
    {
        // Takes a comma-separated list of field names. A field that holds a component has its
        // GameObject switched off.
        foreach (string sName in sNames.Split(','))
            Field(component, sName).SetActive(false);
    }

    static GameObject Field(Component component, string sName)
    {
        // Without DeclaredOnly, this also finds public fields the class inherits.
        object value = component.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(component);
        // A GameObject value is used as it is. Any other value is cast to Component, so a null
        // field or a non-component value throws here.
        return value as GameObject ?? ((Component)value).gameObject;
    }

    /// <summary>
    /// The start-up scene has three roots: EntryPoint with logging, comms and EntryPoint; Engine
    /// with an API_Table; and SplashVideo, whose VideoPlayer EntryPoint plays.
    /// </summary>
    static void BuildStartUp()
    {
        GameObject entry = Make("EntryPoint", null);
        entry.AddComponent<VSDashboardLogging>();
        entry.AddComponent<ApogeeComms>();
        EntryPoint entryPoint = entry.AddComponent<EntryPoint>();
        Add<API_Table>("Engine", null);
        entryPoint.SplashVideo = Add<VideoPlayer>("SplashVideo", null);
        entryPoint.SplashVideo.length = fSplashSeconds;
    }

    /// <summary>
    /// The Engine is created first, so its GameObject can go to Navigation and DisplayBuild before
    /// they are filled. Only Menu_MainMenu starts active; every other menu and window is built
    /// switched off.
    /// </summary>
    static void BuildDashboard()
    {
        GameObject engine = Add<API_Table>("Engine", null).gameObject;
        Add<EventSystem>("EventSystem", null);
        GameObject canvas = Make("Canvas", null);
        NavigationFunctions nav = Add<NavigationFunctions>("Navigation", canvas);
        nav.EngineGO = engine;

        nav.Menu_MainMenu = Make("Menu_MainMenu", canvas);
        // The main menu's own Animator is the one MainMenuButton uses to close it.
        Animator menuAnimator = nav.Menu_MainMenu.AddComponent<Animator>();
        Add<MainMenuButton>("MainMenuButton", nav.Menu_MainMenu).CloseMenuAnimation = menuAnimator;
        DisplayBuild build = Add<DisplayBuild>("DisplayBuild", nav.Menu_MainMenu);
        build.EngineGO = engine;
        // Filled after EngineGO is set, so Fill keeps that reference.
        Fill(build);
        // This button is represented by a CanvasGroup rather than a Button.
        nav.CalibrationWizardButton = Add<CanvasGroup>("CalibrationWizardButton", nav.Menu_MainMenu);
        QueryButton query = Add<QueryButton>("QueryButton", nav.Menu_MainMenu);
        query.ToolTipTitle = "CALIBRATION WIZARD";
        query.ToolTipContents = "Walks you through aligning and lighting your APOGEE, then a test shot.";

        nav.Menu_StatusMenu = Make("Menu_StatusMenu", canvas, false);
        DeviceInfo device = Add<DeviceInfo>("DeviceInfo", nav.Menu_StatusMenu);
        // The toggle is set before Fill(device), so Fill keeps it. HandednessToggleSwitch sits on
        // the same object and is pointed at the same Toggle through ThisToggle.
        device.tglHandedness = Add<Toggle>("tglHandedness", device.gameObject);
        device.tglHandedness.gameObject.AddComponent<CanvasGroup>();
        HandednessToggleSwitch handedness = device.tglHandedness.gameObject.AddComponent<HandednessToggleSwitch>();
        handedness.ThisToggle = device.tglHandedness;
        Fill(handedness);
        Fill(device);
        // Fill returns the component, so its two warning objects can be hidden in the same
        // statement.
        Hide(Fill(Add<CoolingSystem>("CoolingSystem", nav.Menu_StatusMenu)), "YellowWARN,RedWARN");
        Fill(Add<CameraSystem>("CameraSystem", nav.Menu_StatusMenu));
        NetworkSystem network = Add<NetworkSystem>("NetworkSystem", nav.Menu_StatusMenu);
        // SpeedTestGroup is assigned before Fill(network), so the SpeedTest lives on that object
        // and the field is kept.
        network.SpeedTestGroup = Make("SpeedTestGroup", network.gameObject);
        Fill(network.SpeedTestGroup.AddComponent<SpeedTest>());
        Fill(network);
        Fill(Add<IRSystem>("IRSystem", nav.Menu_StatusMenu));
        Fill(Add<StatusMananger>("StatusMananger", nav.Menu_StatusMenu));

        nav.Menu_ToolsMenu = Make("Menu_ToolsMenu", canvas, false);
        // The dialog object is named FirmwareUpdateDialog, so commands can find it by that name.
        // It starts inactive.
        FirmwareUpdate firmware = Add<FirmwareUpdate>("FirmwareUpdateDialog", canvas, false);
        firmware.NavigationFunctionsGO = nav.gameObject;
        // RebootTimerText is moved under RebootTimer. Then RebootTimer and both confirmation
        // dialogs start hidden.
        Hide(Fill(firmware, "RebootTimer:RebootTimerText"), "RebootTimer,ConfirmFWOverwriteDialog,RebootConfirmation");
        // Navigation and AIDSoftwareUpdate both refer to this same dialog object.
        nav.FirmwareUpdateDialog = firmware.gameObject;
        nav.DevTools = Make("DevTools", canvas, false);
        // Each rule gathers a row of DevTools fields under its section object: the adjustable
        // values, their texts with the spin buttons, and the readouts.
        DevTools devTools = Fill(nav.DevTools.AddComponent<DevTools>(),
            "AdjustmentsSection:fClubSpeed,fClubFaceAngle,fClubPathAngle,fBallSpeed,fLaunchAngle,fBackSpin,fSideSpin",
            "AdjustmentsSectionB:txtClubSpeed,txtClubFaceAngle,txtClubPathAngle,txtBallSpeed,txtLaunchAngle,txtBackSpin,txtSideSpin,btnBackSpinDecrease,btnBackSpinIncrease,btnSideSpinDecrease,btnSideSpinIncrease",
            "ReadoutsSection:iGain,iDistancePerPixel,iGreyscaleBounds");
        devTools.ValidColor = new Color(1f, 1f, 1f, 1f);
        devTools.InvalidColor = new Color(1f, 0f, 0f, 1f);
        // Only these five value texts get a DataBumper. The backspin and sidespin texts are
        // instead served by their own increase and decrease button fields.
        foreach (Text value in new[] { devTools.txtClubSpeed, devTools.txtClubFaceAngle, devTools.txtClubPathAngle, devTools.txtBallSpeed, devTools.txtLaunchAngle })
        {
            DataBumper bumper = value.gameObject.AddComponent<DataBumper>();
            bumper.DataValue = value;
            // Each bumper works on the Text on its own object, within -10 to 10.
            bumper.MinValue = -10;
            bumper.MaxValue = 10;
            Fill(bumper);
        }
        nav.BuildTools = Make("BuildTools", canvas, false);

        nav.Menu_DocumentationMenu = Make("Menu_DocumentationMenu", canvas, false);
        DocumentationSystem docs = Add<DocumentationSystem>("DocumentationSystem", nav.Menu_DocumentationMenu);
        // The prefab carries a Button, a HowToVideoButton and a Text, and that Text is also what
        // HowToVideoButton shows as the video's name.
        docs.HowToVideoButtonPrefab = GameObject.CreatePrefab("HowToVideoButton");
        docs.HowToVideoButtonPrefab.AddComponent<Button>();
        docs.HowToVideoButtonPrefab.AddComponent<HowToVideoButton>().tVideoName = docs.HowToVideoButtonPrefab.AddComponent<Text>();
        // The player and its dismiss button are moved under HowToVideoPlayerView, which starts
        // hidden.
        Hide(Fill(docs, "HowToVideoPlayerView:howToVideoPlayer,DismissVideoBtn"), "HowToVideoPlayerView");

        nav.Menu_SupportMenu = Make("Menu_SupportMenu", canvas, false);
        // The form's inputs, its warning text and its send-error text are each grouped under their
        // own section object.
        EmailForm email = Fill(Add<EmailForm>("EmailForm", nav.Menu_SupportMenu),
            "EmailFields:txtEmail,txtName,txtPhoneNumber,txtComment", "EmailWarning:txtEmailWarning", "SendError:txtSendErrorMessage");
        email.m_sTargetUrl = sSupportUrl;

        nav.IntroVideoWindow = Make("IntroVideoWindow", canvas, false);
        IntroVideo intro = nav.IntroVideoWindow.AddComponent<IntroVideo>();
        // A Toggle's GameObject is assigned before Fill, so Fill does not swap in a plain Text
        // placeholder.
        intro.toggleHideIntroVideo = Add<Toggle>("toggleHideIntroVideo", nav.IntroVideoWindow).gameObject;
        Fill(intro);

        nav.AIDUpdateSystem = Make("AIDUpdateSystem", canvas, false);
        AIDSoftwareUpdate aidUpdate = nav.AIDUpdateSystem.AddComponent<AIDSoftwareUpdate>();
        aidUpdate.FirmwareUpdate = firmware.gameObject;
        // The toggle is created under AIDUpdateSystem, and the first nesting rule then moves it
        // under FullScreenUpdater.
        aidUpdate.toggleHideFWUpdateAvailable = Add<Toggle>("toggleHideFWUpdateAvailable", nav.AIDUpdateSystem).gameObject;
        Fill(aidUpdate,
            "FullScreenUpdater:UpdateTitle,UpdateDescription,quitWarningText,btnQuit,btnDownloadCompatibleFW,btnInstallCompatibleAID,btnUpdateAID,btniOSOption,btnUpdateFirmware,btnNo,toggleHideFWUpdateAvailable",
            "DownloadProgress:ProgressBar");
        // All four update panels start switched off.
        Hide(aidUpdate, "FullScreenUpdater,UpdateNotification,DownloadProgress,DownloadComplete");

        // Navigation is filled last, after every menu and window field has been assigned. Only its
        // still-empty fields get placeholders here.
        Fill(nav, "ThinkingLoadingAnim:txtLoaderTitle,txtLoaderStatus", "ConfirmationDialog:txtConfirmationTitle,BigTick,BigCross",
            "FailDialog:FailDescription");
        Hide(nav, "ReleaseCandidateWarning,ConfirmationDialog,BigTick,BigCross");
    }

    /// <summary>
    /// The wizard root carries the WizardEntryPoint tag. Only Step1_Welcome and the Navigator start
    /// active; every other step page is built switched off.
    /// </summary>
    static void BuildWizard()
    {
        GameObject root = Make("WizardEntryPoint", null);
        root.tag = "WizardEntryPoint";
        WizardNavigationSystem wizard = root.AddComponent<WizardNavigationSystem>();

        wizard.Step1_Welcome = Make("Step1_Welcome", root);
        Fill(wizard.Step1_Welcome.AddComponent<CalibrationWelcome>());
        wizard.Step2_PlaceTemplate = Make("Step2_PlaceTemplate", root, false);
        wizard.Step3_AlignmentCheck = Make("Step3_AlignmentCheck", root, false);
        StatusCheck status = Fill(wizard.Step3_AlignmentCheck.AddComponent<StatusCheck>());
        // Set after Fill, since Fill always skips value-type fields. The StatusCheck is told it
        // will connect, with a two-second Demo_Delay.
        status.bWillConnect = true;
        status.Demo_Delay = 2f;
        wizard.Step3b_AlignmentAdjust = Make("Step3b_AlignmentAdjust", root, false);
        wizard.Step3c_CriticalAlignment = Make("Step3c_CriticalAlignment", root, false);
        // Both alignment pages carry their own CalibrationAlignmentCheck. Each one knows the
        // wizard root and both pages, so either instance can switch between them.
        foreach (GameObject page in new[] { wizard.Step3b_AlignmentAdjust, wizard.Step3c_CriticalAlignment })
        {
            CalibrationAlignmentCheck alignment = page.AddComponent<CalibrationAlignmentCheck>();
            alignment.WizardNavigationSystemGO = root;
            alignment.AlignmentAdjustScreen = wizard.Step3b_AlignmentAdjust;
            alignment.CriticalCameraSettingsScreen = wizard.Step3c_CriticalAlignment;
            // The nesting groups camera images, readouts, crosshairs and the critical-alignment
            // sections. The hidden list also names fields that are not nested, such as ToolTip,
            // and they start off as well.
            Hide(Fill(alignment, "CameraFeeds_CustomerMode:CenterCameraImage_Single,CenterCameraAlignedThinking_Single,CenterCameraAlignedFail_Single,CenterCameraAlignedSuccess_Single",
                "DevModeReadouts:Cam0LeftData,Cam0MidData,Cam0RightData,Cam1LeftData,Cam1MidData,Cam1RightData,MidDelta,CenterGain,OffsetGain,BallDiameterCam0,BallDiameterCam1",
                "CriticalAlignment_Adjust_Section:RotationPrompt_Clockwise,RotationPrompt_CounterClockwise,StartCriticalAlignment",
                "CriticalAlignment_Process_Section:CriticalAlginmentLabel", "CrosshairsCenterGO:CrosshairsCenter", "CrosshairsOffsetGO:CrosshairsOffset",
                "CrosshairsCriticalGO:CrosshairsCritical"), "CriticalAlignment_Adjust_Section,CriticalAlignment_Process_Section,CriticalAlingmentWarning_Manufacturing," +
                "CriticalAlingmentWarning_Customer,DevOnlyData,CameraFeeds_DevMode,CrosshairsCriticalGO,ColorPicker_Critical,ToolTip,InitFailWarningDialog");
        }
        // A shared nesting rule for the lighting pages. The club-camera page appends one more
        // child, giving "…,GainCam0Data,DevModeCenterCamGainAdjust".
        const string sLightingReadouts = "DevModeReadouts:GreyscaleMINData,GreyscaleMAXData,GainData,GainCam0Data";
        wizard.Step4Aa_RemoveTemplate = Make("Step4Aa_RemoveTemplate", root, false);
        Fill(wizard.Step4Aa_RemoveTemplate.AddComponent<CalibrationRemoveTemplate>());
        wizard.Step4Ab_BallCameraLightingAdjust = Make("Step4Ab_BallCameraLightingAdjust", root, false);
        Fill(wizard.Step4Ab_BallCameraLightingAdjust.AddComponent<CalibrationLightingBallCam>(), sLightingReadouts);
        // The remove-ball page reuses the CalibrationRemoveTemplate component.
        wizard.Step5Aa_RemoveBall = Make("Step5Aa_RemoveBall", root, false);
        Fill(wizard.Step5Aa_RemoveBall.AddComponent<CalibrationRemoveTemplate>());
        wizard.Step4Ba_AdjustingCameras = Make("Step4Ba_AdjustingCameras", root, false);
        wizard.Step4Bb_BallCameraLightingAdjust = Make("Step4Bb_BallCameraLightingAdjust", root, false);
        Fill(wizard.Step4Bb_BallCameraLightingAdjust.AddComponent<CalibrationLightingBallCamGrayRects>(), sLightingReadouts);
        wizard.Step5Ba_RemoveTemplate = Make("Step5Ba_RemoveTemplate", root, false);
        Fill(wizard.Step5Ba_RemoveTemplate.AddComponent<CalibrationRemoveTemplate>());
        wizard.Step5b_ClubCameraLightingAdjust = Make("Step5b_ClubCameraLightingAdjust", root, false);
        Fill(wizard.Step5b_ClubCameraLightingAdjust.AddComponent<CalibrationLightingClubCam>(), sLightingReadouts + ",DevModeCenterCamGainAdjust");
        wizard.Step6_SwingTest = Make("Step6_SwingTest", root, false);
        CalibrationTestShot testShot = wizard.Step6_SwingTest.AddComponent<CalibrationTestShot>();
        // Assigned before Fill, so it stays a real Toggle. The rule then moves it under
        // HandednessToggleSection.
        testShot.RightHanded = Add<Toggle>("RightHanded", wizard.Step6_SwingTest);
        Fill(testShot, "HandednessToggleSection:RightHanded");
        wizard.Step7_Finish = Make("Step7_Finish", root, false);
        Fill(wizard.Step7_Finish.AddComponent<ChangeDeviceName>());

        wizard.Navigator = Make("Navigator", root);
        wizard.tgNavigator = wizard.Navigator.AddComponent<ToggleGroup>();
        // Creates toggle1 to toggle7 under the Navigator, each in tgNavigator with an Image. Each
        // is stored through reflection into the public field of the same name, so a missing field
        // would make GetField return null and throw.
        for (int i = 1; i <= 7; i++)
        {
            Toggle toggle = Add<Toggle>("toggle" + i, wizard.Navigator);
            toggle.group = wizard.tgNavigator;
            toggle.gameObject.AddComponent<Image>();
            typeof(WizardNavigationSystem).GetField("toggle" + i).SetValue(wizard, toggle);
        }
        // The wizard is filled last, once every step field is set. Its rules hang placeholders
        // under the step pages, and the dialogs, warnings and backgrounds start hidden.
        Hide(Fill(wizard, "Step2_PlaceTemplate:TemplateAnimation,LaserZoomIn,TopView,ReplayAnimationButton", "Step3_AlignmentCheck:Step3_OK",
            "Step7_Finish:LaunchE6PrimaryButton,LaunchE6SecondaryButton,CalibrateOtherSideButton"),
            "DualTeeLabel,ConfrimationDialog_SaveSettings,ConfirmationDialog_CloseWizard,ConfirmationDialog_SaveFailed,ThinkingLoading," +
            "ConfirmationDialog_DualTeeDetected,DisconnectWarning,Background_Green,Background_Red,WizardToolTips");
    }
}
