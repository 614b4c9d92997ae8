/*
 * Runs a step-by-step camera calibration wizard as a Unity component. Each NavigateTo_ method
 * shows one step panel, hides the others, records the step in iCurrentStep and iPreviousStep, and
 * sends scan start/stop and arm/disarm commands through apogeeComms. Update reads shared static
 * flags in API_Table every frame to drive the disconnect warning, the navigator toggles, the green
 * and red background flashes and the Step 3 alignment feedback. Coroutines handle the timed parts:
 * waiting for camera streams with a failover, delayed scan starts, a 30-minute timeout, up to
 * three save-status checks, and a registry lookup for launchable applications. Start must run
 * EstablishConnections and fill the toggle array before any other method touches apogeeComms,
 * VSLogs or the navigator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading;
using System.Linq;
using Apogee.Comms;

/// <summary>
/// A MonoBehaviour that keeps the wizard's step state in its own fields and its device-facing state
/// in the static API_Table. Every UI button handler here assumes that Start has already run.
/// </summary>
public class WizardNavigationSystem : MonoBehaviour
{
    public bool bNewStep3 = false;

    GameObject WizardEntryPointGO = null;
    /// <summary>
    /// EntryPointGO is the object that supplies both the logging component and the comms component
    /// in EstablishConnections. WizardEntryPointGO is looked up there too, but nothing here reads
    /// it.
    /// </summary>
    GameObject EntryPointGO = null;

    /// <summary>
    /// VSLogs and apogeeComms stay null until EstablishConnections resolves them from EntryPointGO,
    /// so any call through them before Start would fail.
    /// </summary>
    VSDashboardLogs.VSDashboardLogging VSLogs;
    ApogeeComms apogeeComms = null;

    /// <summary>
    /// Shown only when API_Table.bDualTee is set. Its child Text reads "RIGHT APOGEE" or "LEFT
    /// APOGEE" from API_Table.bRightHanded, refreshed on each step entry and on each handedness
    /// change.
    /// </summary>
    public GameObject DualTeeLabel;

    // Core state groups - IDENTIFIED BY HEIRARCHY AND CATEGORY
    public GameObject Step1_Welcome;
    /// <summary>
    /// Step panels. Each NavigateTo_Step method, other than the small dispatchers, activates its
    /// own panel and deactivates all the others listed here. A new panel therefore has to be added
    /// to every one of those methods.
    /// </summary>
    public GameObject Step2_PlaceTemplate;

    /// <summary>
    /// Step 3 has three panels: the waiting-for-cameras check, the adjust screen and the critical
    /// variant. All three leave iCurrentStep at 3, so the navigator shows the same toggle for each
    /// of them.
    /// </summary>
    public GameObject Step3_AlignmentCheck;
    public GameObject Step3b_AlignmentAdjust;
    public GameObject Step3c_CriticalAlignment;
    /// <summary>
    /// Static, so its value is shared across instances and survives scene loads. Only
    /// NavigateTo_Step3c sets it true; NavigateTo_Step3b, NavigateTo_Step4Aa and NavigateTo_Step4Ba
    /// clear it.
    /// </summary>
    public static bool bCriticalAlignmentScreenActive = false;


    /// <summary>
    /// The A panels form the branch for the old template and the B panels the branch for the
    /// grayscale-rectangles template. The dispatcher methods pick between them from
    /// API_Table.bGrayscaleRectanglesCalibrationTemplate.
    /// </summary>
    public GameObject Step4Aa_RemoveTemplate;
    public GameObject Step4Ab_BallCameraLightingAdjust;
    public GameObject Step5Aa_RemoveBall;

    public GameObject Step4Ba_AdjustingCameras;
    public GameObject Step4Bb_BallCameraLightingAdjust;
    public GameObject Step5Ba_RemoveTemplate;
    public GameObject Step5b_ClubCameraLightingAdjust;
    

    public GameObject Step6_SwingTest;
    public GameObject Step7_Finish;

    /// <summary>
    /// Confirmation and failure dialogs for the save flow and the quit flow. InitVisualState hides
    /// the save and close dialogs.
    /// </summary>
    public GameObject ConfrimationDialog_SaveSettings;
    public GameObject ConfirmationDialog_CloseWizard;
    public GameObject ConfirmationDialog_SaveFailed;

    /// <summary>
    /// Spinner shown while SavingSettings polls for the save result. It is hidden again on success
    /// or after the third failed check.
    /// </summary>
    public GameObject ThinkingLoading;

    public GameObject ConfirmationDialog_DualTeeDetected;

    /// <summary>
    /// Shown by Update once the device has been disconnected for longer than
    /// fDisconnectWarningTime, on any step but 1.
    /// </summary>
    public GameObject DisconnectWarning;

    /// <summary>
    /// Seconds of continuous disconnection. Any connected frame resets it to zero, so short
    /// dropouts that add up to more than a second across several gaps never trigger the warning.
    /// </summary>
    private float fDisconnectedTimer = 0;
    const float fDisconnectWarningTime = 1;

    /// <summary>
    /// Counts save checks that found the settings not yet saved. SavingSettings gives up and shows
    /// the failure dialog when this count reaches 3.
    /// </summary>
    int iSavingSettingsLoopCounter = 0;

    // Wizard Throb State Variables

    public GameObject Navigator;

    /// <summary>
    /// Shown only by the all-SUCCESS branch in NavigateTo_Step3. Every other path here hides it,
    /// including each branch of HandleStep3_AlignmentCheckStatus.
    /// </summary>
    public GameObject Step3_OK;

    /// <summary>
    /// One entry per wizard step. Start fills it so that index i holds the toggle for step i+1,
    /// which is the mapping CheckNavigation relies on.
    /// </summary>
    private Toggle[] m_pToggleGroup = new Toggle[iToggleGroupLength];

    public GameObject TemplateAnimation;
    public GameObject LaserZoomIn;
    public GameObject TopView;
    public GameObject ReplayAnimationButton;

    public ToggleGroup tgNavigator;

    [SerializeField] public Toggle toggle1;
    [SerializeField] public Toggle toggle2;
    [SerializeField] public Toggle toggle3;
    [SerializeField] public Toggle toggle4;
    [SerializeField] public Toggle toggle5;
    [SerializeField] public Toggle toggle6;
    [SerializeField] public Toggle toggle7;

    /// <summary>
    /// Mirrors which toggle is on. Start allocates it before the first SetNavigationState call,
    /// which writes into it.
    /// </summary>
    private bool[] m_bToggleStates;

    /// <summary>
    /// Seven toggles for steps 1 to 7. It is a const, so the field initialiser above can use it
    /// even though it is declared later.
    /// </summary>
    const int iToggleGroupLength = 7;

    public bool bReturnToStep3 = false;
    public bool bReturnToStep5 = false;

    /// <summary>
    /// 0 until Start navigates to step 1, then 1 to 7. The sub-screens 3b and 3c count as 3, the
    /// four step-4 screens as 4, and the step-5 screens as 5. Entry methods compare iPreviousStep
    /// against these numbers to decide which scan commands to send.
    /// </summary>
    int iCurrentStep = 0;
    int iPreviousStep = 0;

    /// <summary>
    /// True only while the Step 3 panel waits for the camera feeds. While it is set,
    /// HandleStep3_AlignmentCheckStatus and CheckStatus do nothing, so no red or green flash
    /// appears before the cameras stream.
    /// </summary>
    bool bInCameraInitScreen = false;

    /// <summary>
    /// Set by NavigateTo_Step3c and consumed by NavigateTo_Step3b, which uses it to resend the
    /// normal alignment scan toggle when the user leaves the critical screen.
    /// </summary>
    bool bNeedsToExitCritAlign = false;

    // Wizard Animation State Variables


    public AudioSource AudioPlayer;
    public AudioClip Success;
    public AudioClip Fail;
    public AudioClip WizardComplete;
    public bool bAudioPlayback = false;

    /// <summary>
    /// Blue is the base background; Green and Red are overlays that the flash logic turns on and
    /// off.
    /// </summary>
    public GameObject Background_Blue;
    public GameObject Background_Green;
    public GameObject Background_Red;

    public static bool bPushStatus = false;

    /// <summary>
    /// Accumulates frame time only while bBlinking is set. At 2 seconds Update clears both
    /// overlays, stops blinking and resets this timer to zero.
    /// </summary>
    float fColorBlinkTimer = 0;

    float fDeltaTimeInSeconds = 0;
    /// <summary>
    /// Update derives its frame delta from these two Time.time samples; it does not use
    /// Time.deltaTime for this.
    /// </summary>
    float fCurrentTime = 0;
    float fLastTime = 0;

    /// <summary>
    /// Edge detectors for Step 3. Each lets a green or red flash fire once per change of alignment
    /// result rather than every frame.
    /// </summary>
    bool bCamerasWereAligned = false;
    bool bCamerasHadFailedAlignment = false;

    bool bCameraLightingWasSuccess = false;
    bool bCameraLightingHadFailed = false;

    /// <summary>
    /// Tracks the previous connection state on step 1, so the green flash fires once on each
    /// transition from disconnected to connected.
    /// </summary>
    bool bWasCommsConnected = false;

    bool bBlinking = false;

    /// <summary>
    /// Static. When true, CheckErrorState paints the active navigator toggle red instead of white.
    /// ResetErrorState clears it after 0.1 seconds.
    /// </summary>
    public static bool bErrorState = false;

    /// <summary>
    /// A TimeoutCounter closes the wizard only if this flag is still set and its run number equals
    /// iTimeoutCounterRuns when its 30 minutes end. Starting a new counter therefore supersedes all
    /// earlier ones.
    /// </summary>
    bool bCheckingForTimeout = false;
    int iTimeoutCounterRuns = 0;

    public static bool bCriticalAlginmentDevData = false;

    /// <summary>
    /// Armed after the first failed check in WaitToInitializeCameraFeeds. While it is armed, Update
    /// adds Time.deltaTime to fFailoverCount.
    /// </summary>
    bool bInitFailoverCheck = false;

    /// <summary>
    /// The last colour flashed on Step 3. NONE lets the next clear SUCCESS or FAIL result flash
    /// again, whatever the edge flags say.
    /// </summary>
    private enum BlinkColor
    {
        RED,
        GREEN,
        NONE
    }
    
    BlinkColor lastBlink = BlinkColor.NONE;

    /// <summary>
    /// Seconds spent retrying the camera-stream check, measured by Update. NavigateTo_Step3 and a
    /// successful or failed-over check reset it to 0.
    /// </summary>
    float fFailoverCount = 0;

    /// <summary>
    /// Set when the camera streams are still not initialized after the failover period. The wizard
    /// then moves on to Step 3b anyway.
    /// </summary>
    public static bool bInitCamerasFailed = false;

    /// <summary>
    /// While true, Update hides the quit button. It is raised for the duration of the camera-feed
    /// wait.
    /// </summary>
    public static bool bCriticalThinkingInProgress = false;

    public GameObject QuitButtonGO;

    // Tooltip Wizard
    public static bool bWizardToolTipActive = false;
    /// <summary>
    /// Update mirrors the static bWizardToolTipActive onto this object every frame.
    /// </summary>
    public GameObject WizardToolTips;


    //E6 Button State Machine
    public GameObject LaunchE6PrimaryButton;
    /// <summary>
    /// The secondary button is only shown when both registry installs were found, which matches the
    /// only case in which its click handler launches anything.
    /// </summary>
    public GameObject LaunchE6SecondaryButton;

    public GameObject CalibrateOtherSideButton;

    /// <summary>
    /// Results of CheckE6VersionsInstalled. The location strings are the raw registry values, and
    /// an executable name is appended to them directly.
    /// </summary>
    private bool bCheckedForE6Installations = false;
    private bool bE6ConnectInstalled = false;
    private bool bE6ApexInstalled = false;
    string sE6ConnectLocation = "";
    string sE6ApexLocation = "";


    // Start is called before the first frame update
    void Start()
    {
        // Must run first, because every later call in Start goes through apogeeComms.
        EstablishConnections();
        // bInCalibration is set and then reported with SendCalbrating. Each exit path clears the
        // flag and reports it the same way.
        API_Table.bInCalibration = true;

        iSavingSettingsLoopCounter = 0;

        apogeeComms.SendCalbrating();

        // Seeds the sample so the first Update delta is measured from Start rather than from time
        // zero.
        fCurrentTime = Time.time;

        
        // Index i must hold the toggle for step i+1, because CheckNavigation selects toggle
        // iCurrentStep - 1.
        m_pToggleGroup[0] = toggle1;
        m_pToggleGroup[1] = toggle2;
        m_pToggleGroup[2] = toggle3;
        m_pToggleGroup[3] = toggle4;
        m_pToggleGroup[4] = toggle5;
        m_pToggleGroup[5] = toggle6;
        m_pToggleGroup[6] = toggle7;

        // Must be allocated before SetNavigationState below, which writes into it.
        m_bToggleStates = new bool[iToggleGroupLength];

        // Index 0 is the step-1 toggle. This call also runs CheckErrorState, which reads
        // tgNavigator's active toggles.
        SetNavigationState(0);
        InitVisualState();

        // Requests the default settings. NavigateTo_Step1 waits for
        // API_Table.bRecievedDefaultApogeeSettings before giving its connection flash.
        apogeeComms.RequestDefaultApogeeSettings();

        // Sets iCurrentStep to 1, so Update skips the disconnect watch on this first screen.
        NavigateTo_Step1();
    }

    void OnEnable()
    {
        // Unity runs OnEnable before Start on the first enable. These resets therefore apply
        // before the first navigation, and again on every later enable.
        Debug.Log("User opened CALIBRATION WIZARD.");

        // Resets to the old-template branch, so the dispatchers pick the A screens unless
        // something sets this flag again.
        API_Table.bGrayscaleRectanglesCalibrationTemplate = false;

        bWizardToolTipActive = false;
        // Lets NavigateTo_Step7 restart the registry lookup if no check has finished since this
        // enable.
        bCheckedForE6Installations = false;
    }

    // UI STATE SHOULD BE SET BASED ON CURRENT STEP
    public void InitVisualState()
    {
        // Baseline layout: only the welcome panel and the blue base background are visible.
        DisconnectWarning.SetActive(false);

        Step1_Welcome.SetActive(true);

        Step2_PlaceTemplate.SetActive(false);

        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        ConfrimationDialog_SaveSettings.SetActive(false);
        ConfirmationDialog_CloseWizard.SetActive(false);

        Background_Blue.SetActive(true);
        Background_Green.SetActive(false);
        Background_Red.SetActive(false);
    }

    // Navigation Calls from UI

    public void NavigateTo_Step1()
    {
        // Stops the wizard from accepting alignment and grayscale updates while the user is on the
        // welcome screen.
        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        // Puts both lighting results back to THINKING, so an earlier run's outcome is not carried
        // into a new pass.
        API_Table.eCenterCameraLightingState = API_Table.ComponentStates.THINKING;
        API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.THINKING;

        // On dual-tee units, a dialog asks which side to calibrate; DoLeftHandedCalibration and
        // DoRightHandedCalibration close it.
        if (API_Table.bDualTee)
        {
            ConfirmationDialog_DualTeeDetected.SetActive(true);
        }
        else
        {
            ConfirmationDialog_DualTeeDetected.SetActive(false);
        }

        // Starts a fresh registry lookup on every visit. NavigateTo_Step7 uses its result to label
        // the launch buttons.
        StartCoroutine(CheckE6VersionsInstalled());

        bInCameraInitScreen = false;

        // Only Step 2 sends true. Steps 1 and 3 send false, so the device is told when the
        // template screen is left in either direction.
        apogeeComms.SendInPlaceTemplateScreenMessage(false);

        Step1_Welcome.SetActive(true);

        Step2_PlaceTemplate.SetActive(false);

        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        


        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // Flashes green on entry only if the device is connected, no flash has been given since
        // the last disconnect, and the default settings have arrived. Update's step-1 case gives
        // the same flash without the settings condition.
        if (API_Table.bApogeeCommsConnected && !bWasCommsConnected && API_Table.bRecievedDefaultApogeeSettings)
        {
            bWasCommsConnected = true;

            bBlinking = true;
            Background_Green.SetActive(true);
        }

        // Saves the step being left before overwriting it, as every step entry does.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 1;

        // Both scans are switched off, so nothing is streaming while the wizard sits on step 1.
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);
    }

    public void NavigateTo_Step2()
    {
        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        bInCameraInitScreen = false;

        Debug.Log("CALIBRATION WIZARD: Step 2 - Place Template.");

        // Tells the device the template-placement screen is active.
        apogeeComms.SendInPlaceTemplateScreenMessage(true);

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            // The label shows which side this pass calibrates, taken from the shared handedness
            // flag.
            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        Step2_PlaceTemplate.SetActive(true);

        Step1_Welcome.SetActive(false);

        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);

        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);


        iPreviousStep = iCurrentStep;
        iCurrentStep = 2;

        // iPreviousStep now holds the step just left. Coming back from Step 3 stops the alignment
        // scan that Step 3 started.
        if (iPreviousStep == 3)
        {
            apogeeComms.SendToggleAlignmentScan(false, false);
        }
    }

    public void ReplayTemplateAnimations()
    {
        // All four objects are switched off and straight back on within one call, which restarts
        // them. The off state is never rendered.
        TemplateAnimation.SetActive(false);
        LaserZoomIn.SetActive(false);
        TopView.SetActive(false);
        ReplayAnimationButton.SetActive(false);

        TemplateAnimation.SetActive(true);
        LaserZoomIn.SetActive(true);
        TopView.SetActive(true);
        ReplayAnimationButton.SetActive(true);
    }

    public void ReturnToStep2()
    {
        Step3_OK.SetActive(false);

        // Clearing this flag makes any pending TimeoutCounter end without closing the wizard.
        bCheckingForTimeout = false;

        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        NavigateTo_Step2();
    }

    public void NavigateTo_Step3()
    {
        Debug.Log("CALIBRATION WIZARD: Step 3 - Checking Alignment.");
        lastBlink = BlinkColor.NONE; //Force a re-evaluation of the alignment condition after a direct entry into Step3_alignment

        apogeeComms.SendInPlaceTemplateScreenMessage(false);

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Suppresses alignment flashes and CheckStatus until WaitToInitializeCameraFeeds moves the
        // wizard on to Step 3b.
        bInCameraInitScreen = true;

        Step3_AlignmentCheck.SetActive(true);

        bCheckingForTimeout = false;

        // Grayscale scanning is stopped, so only the alignment scan can run on this step.
        apogeeComms.SendToggleGrayscaleScan(false, false);


        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);


        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        


        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Step3_OK.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // Image streaming starts here. WaitToInitializeCameraFeeds then polls
        // API_Table.bCameraStreamInitialized to learn when it is ready.
        apogeeComms.StartStreamingImages(true);

        try
        {
            fFailoverCount = 0;

            // iPreviousStep is not updated until further down, so it still names the step before
            // the one being left. From Step 2, or on re-entry from Step 3, the first check comes
            // after 3 seconds; from anywhere else it comes after 6 seconds.
            if (iPreviousStep == 2 || iPreviousStep == 3)
            {
                StartCoroutine(WaitToInitializeCameraFeeds(3f));
            }
            else
            {
                StartCoroutine(WaitToInitializeCameraFeeds(6f));
            }
        }
        catch(System.Exception e)
        {
            VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eError, "Failed to start Timeout for Alignment. Exception: " + e.ToString());
        }

        // Both alignment states are reset to THINKING, so the checks below reach the final else
        // and Step3_OK starts hidden.
        API_Table.eCenterCameraAligned = API_Table.ComponentStates.THINKING;
        API_Table.eOffsetCameraAligned = API_Table.ComponentStates.THINKING;

        if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.SUCCESS && API_Table.eOffsetCameraAligned == API_Table.ComponentStates.SUCCESS)
        {
            Step3_OK.SetActive(true);
        }
        else if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.FAIL && API_Table.eOffsetCameraAligned == API_Table.ComponentStates.FAIL)
        {
            Step3_OK.SetActive(false);
        }
        else
        {
            Step3_OK.SetActive(false);
        }

        // The step is now recorded; the scan choice below depends on the step just left.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 3;

        // From Step 2, the alignment scan is toggled on at once. From steps other than 3, it is
        // toggled on after a 1 second delay. Re-entry from Step 3 sends no scan command.
        if (iPreviousStep == 2)
        {
            API_Table.bAllowAlignmentUpdates = true;
            API_Table.bAllowGrayscanUpdates = false;
            
            apogeeComms.SendToggleAlignmentScan(true, false);
        }
        else if (iPreviousStep != 3)
        {
            API_Table.bAllowAlignmentUpdates = true;
            API_Table.bAllowGrayscanUpdates = false;
            
            StartCoroutine(WaitToStartAlignmentScan());
        }
    }

    /// <summary>
    /// Waits, then checks whether the camera stream is ready. If it is, the wizard moves to Step
    /// 3b. If not, the first failure only arms bInitFailoverCheck and retries every 0.5 seconds
    /// while Update adds frame time to fFailoverCount. Once more than 12 seconds have been counted,
    /// it gives up, sets bInitCamerasFailed and still moves to 3b. Example from Step 2: a 3 second
    /// wait, then retries, so failover comes after roughly 15 seconds.
    /// </summary>
    IEnumerator WaitToInitializeCameraFeeds(float time)
    {
        // Hides the quit button through Update for as long as this wait chain runs.
        bCriticalThinkingInProgress = true;

        yield return new WaitForSeconds(time);

        if (API_Table.bCameraStreamInitialized)
        {
            bInitFailoverCheck = false;
            fFailoverCount = 0;
            bCriticalThinkingInProgress = false;

            NavigateTo_Step3b();
        }
        else
        {
            // Both conditions are needed: the counter only grows after the first retry has armed
            // the flag.
            if (fFailoverCount > 12 && bInitFailoverCheck)
            {
                //Failover Check
                fFailoverCount = 0;
                bInitFailoverCheck = false;

                bInitCamerasFailed = true;

                bCriticalThinkingInProgress = false;

                VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eInformation, "Camera loading Timeout");
                NavigateTo_Step3b();
            }
            else
            {
                bInitFailoverCheck = true;
                // Each retry is a new coroutine, so the chain ends only when the stream is ready
                // or failover fires.
                StartCoroutine(WaitToInitializeCameraFeeds(0.5f));    
            }
        }
    }

    public void NavigateTo_Step3b()
    {
        Debug.Log("CALIBRATION WIZARD: Step 3b - Alignment FAILED, user to adjust alignment.");

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Leaving the camera-init state lets HandleStep3_AlignmentCheckStatus start flashing
        // alignment results.
        bInCameraInitScreen = false;
        API_Table.bCriticalAlignmentInputActive = false;
        bCriticalAlignmentScreenActive = false;
        
        Step3b_AlignmentAdjust.SetActive(true);

        // Starts a new 30-minute timer. Its higher run number makes every earlier timer harmless.
        bCheckingForTimeout = true;
        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        


        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // iCurrentStep stays 3 because this is a Step 3 sub-screen.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 3;

        API_Table.bAllowAlignmentUpdates = true;
        API_Table.bAllowGrayscanUpdates = false;

        // iCurrentStep was just set to 3, so only bNeedsToExitCritAlign decides this branch. The
        // normal scan toggle is resent only when returning from Step 3c.
        if (iCurrentStep != 3 || bNeedsToExitCritAlign == true)
        {
            apogeeComms.SendToggleGrayscaleScan(false, false);
            apogeeComms.SendToggleAlignmentScan(true, false);
            bNeedsToExitCritAlign = false;
        }
    }

    public void NavigateTo_Step3c()
    {

        // Static flag for other scripts to read; cleared again by Steps 3b, 4Aa and 4Ba.
        bCriticalAlignmentScreenActive = true;

        // Tells the next NavigateTo_Step3b call to switch the alignment scan back to its normal
        // mode.
        bNeedsToExitCritAlign = true;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        bInCameraInitScreen = false;
        
        // Raises the shared flag for critical alignment input. NavigateTo_Step3b and both Step 4
        // entry screens clear it.
        API_Table.bCriticalAlignmentInputActive = true;

        // The only alignment toggle here whose second argument is true. NavigateTo_Step3b sends
        // (true, false) to undo it.
        apogeeComms.SendToggleAlignmentScan(true, true);

        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(true);

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        


        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        iPreviousStep = iCurrentStep;
        iCurrentStep = 3;
    }

    //Back Route i.e. From 4Aa -> 4a -> Back
    public void NavigateTo_Step4a()
    {
        // Stops the alignment scan before either Step 4 branch is entered.
        apogeeComms.SendToggleAlignmentScan(false, false);

        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            NavigateTo_Step4Ba();
        }
        else
        {
            NavigateTo_Step4Aa();
        }
        
    }

    //Back Route i.e. From 5b -> 4b/5a -> Back
    public void NavigateBackFromClubCameraLighting()
    {
        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            NavigateTo_Step3(); // there is no 4 in new tempalte mode, return to Step 3
        }
        else
        {
            NavigateTo_Step4Aa(); //Navigate Back to old template state and let it work its way through
        } 
    }

    //OLD TEMPLATE
    public void NavigateTo_Step4Aa()
    {
        // Clears the Step 3 critical-alignment flags, since this screen can be reached directly
        // from Step 3c.
        bCriticalAlignmentScreenActive = false;

        bInCameraInitScreen = false;
        API_Table.bCriticalAlignmentInputActive = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Clearing the flag makes every pending timer end without closing the wizard, whatever its
        // run number.
        bCheckingForTimeout = false;
        StopCoroutine(TimeoutCounter());

        // Neither update stream is accepted while the user removes the template. This screen sends
        // no scan commands.
        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        Debug.Log("CALIBRATION WIZARD: Step 4Aa - Remove Template.");

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(true);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);


        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // The next screen's scan choice depends on this value of 4.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;
    }

    //GRAY SCALE TEMPLATE
    public void NavigateTo_Step4Ba()
    {
        bCriticalAlignmentScreenActive = false;

        bInCameraInitScreen = false;
        API_Table.bCriticalAlignmentInputActive = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Cancels pending timeouts through the flag, as in NavigateTo_Step4Aa.
        bCheckingForTimeout = false;
        StopCoroutine(TimeoutCounter());

        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        Debug.Log("CALIBRATION WIZARD: Step 4Aa - Adjusting Cameras.");

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(true);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;

        // After 1 second the grayscale scan starts, and 2 seconds later Step 4Bb opens. By then
        // iCurrentStep is 4, so Step 4Bb skips its own grayscale start, which this chain has
        // already sent.
        StartCoroutine(WaitToStartGSScanAnd4Bb());
    }

    /// <summary>
    /// First half of the timed chain from Step 4Ba: starts the grayscale scan, then schedules the
    /// move to Step 4Bb.
    /// </summary>
    IEnumerator WaitToStartGSScanAnd4Bb()
    {
        yield return new WaitForSeconds(1f);
        apogeeComms.SendToggleGrayscaleScan(true, false);
        StartCoroutine(WaitToNavigateToStep4Bb());
    }

    IEnumerator WaitToStartGSScan()
    {
        yield return new WaitForSeconds(1f);
        apogeeComms.SendToggleGrayscaleScan(true, false);
    }
    /// <summary>
    /// Delayed alignment scan start used by NavigateTo_Step3 when it is entered from a step other
    /// than 2 or 3.
    /// </summary>
    IEnumerator WaitToStartAlignmentScan()
    {
        yield return new WaitForSeconds(1f);
        apogeeComms.SendToggleAlignmentScan(true, false);
    }

    /// <summary>
    /// Opens Step 4Bb 2 seconds after the grayscale scan start, about 3 seconds after Step 4Ba was
    /// entered.
    /// </summary>
    IEnumerator WaitToNavigateToStep4Bb()
    {
        yield return new WaitForSeconds(2f);
        NavigateTo_Step4Bb();
    }


    /// <summary>
    /// Forward route into lighting adjustment; it picks the B screen for the grayscale template and
    /// the A screen otherwise.
    /// </summary>
    public void NavigateTo_Step4b()
    {
        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            NavigateTo_Step4Bb();
        }
        else
        {
            NavigateTo_Step4Ab();
        } 
    }

    //OLD TEMPLATE
    public void NavigateTo_Step4Ab()
    {
        Debug.Log("CALIBRATION WIZARD: Step 4Ab - Checking Lighting Offset Camera, Old Template.");

        // Disarms while lighting is adjusted. NavigateTo_Step6 re-arms for the swing test.
        apogeeComms.Disarm();
        bInCameraInitScreen = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // A new 30-minute timeout begins on this screen.
        bCheckingForTimeout = true;
        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(true);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // The step is recorded twice in this method. After the second update both values are 4, so
        // a following Step 5 screen sees 4 and skips its grayscale start. Example: from 3, the
        // first update gives 3 and 4, and the second gives 4 and 4.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;

        if(iPreviousStep == 3)
        {
            apogeeComms.SendToggleAlignmentScan(false,false);
        }

        apogeeComms.SendSetLightingCalibrationCamera(0); // 0 for Offset Camera

        API_Table.bAllowGrayscanUpdates = true;

        // 4 covers arrival from Step 4Aa, the remove-template screen, which sent no scan command
        // of its own.
        if (iPreviousStep == 3 || iPreviousStep == 4 || iPreviousStep == 6)
        {
            apogeeComms.SendToggleGrayscaleScan(true, false);

            API_Table.bAllowAlignmentUpdates = false;
        }

        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;
    }

    //GRAY SCALE TEMPLATE
    public void NavigateTo_Step4Bb()
    {
        Debug.Log("CALIBRATION WIZARD: Step 4Bb - Checking Lighting Offset Camera, New Template.");

        apogeeComms.Disarm();
        bInCameraInitScreen = false;
        // The timer started below is checked against this flag when its 30 minutes end.
        bCheckingForTimeout = true;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(true);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;

        // Arriving straight from Step 3 stops the alignment scan that Step 3 left running.
        if (iPreviousStep == 3)
        {
            apogeeComms.SendToggleAlignmentScan(false, false);
        }

        apogeeComms.SendSetLightingCalibrationCamera(0); // 0 for Offset Camera

        API_Table.bAllowGrayscanUpdates = true;

        // Arrival from Step 4Ba, where the previous step is 4, is excluded because
        // WaitToStartGSScanAnd4Bb has already started the grayscale scan.
        if (iPreviousStep == 3 || iPreviousStep == 6)
        {
            apogeeComms.SendToggleGrayscaleScan(true, false);
            API_Table.bAllowAlignmentUpdates = false;
        }

        // Leaves both step values at 4, as in NavigateTo_Step4Ab.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 4;
    }


    public void NavigateTo_Step5a()
    {
        // The camera choice is sent here once for both branches. Neither NavigateTo_Step5Aa nor
        // NavigateTo_Step5Ba sends it.
        apogeeComms.SendSetLightingCalibrationCamera(1); // 1 for Center Camera

        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            NavigateTo_Step5Ba();
        }
        else
        {
            NavigateTo_Step5Aa();
        } 
    }

    //OLD TEMPLATE
    public void NavigateTo_Step5Aa()
    {
        Debug.Log("CALIBRATION WIZARD: Step 5Aa - Checking Lighting Center Camera. Old Template");

        // Disarmed for the duration of the lighting check.
        apogeeComms.Disarm();
        bInCameraInitScreen = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        bCheckingForTimeout = true;
        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(true);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // From Step 3 or 6 the grayscale scan starts with its second argument true. From Step 4,
        // the usual route, nothing is sent and the scan started in Step 4 keeps running.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;
        if (iPreviousStep == 3 || iPreviousStep == 6)
        {
            apogeeComms.SendToggleGrayscaleScan(true,true);
            API_Table.bAllowAlignmentUpdates = false;
        }

        // Both step values end at 5, so NavigateTo_Step6 sees 5 as the previous step.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;
    }

    //GRAY SCALE TEMPLATE
    public void NavigateTo_Step5Ba()
    {
        Debug.Log("CALIBRATION WIZARD: Step 5Ba - Checking Lighting Center Camera. Old Template");

        apogeeComms.Disarm();
        bInCameraInitScreen = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        bCheckingForTimeout = true;
        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(true);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;
        // The second argument depends on where the screen is entered from: false from Step 3, true
        // from Step 6. From Step 4 no command is sent.
        if (iPreviousStep == 3)
        {
            apogeeComms.SendToggleGrayscaleScan(true,false);
            API_Table.bAllowAlignmentUpdates = false;
        }
        else if(iPreviousStep == 6)
        {
            apogeeComms.SendToggleGrayscaleScan(true,true);
            API_Table.bAllowAlignmentUpdates = false;
        }

        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;
    }

    public void NavigateTo_Step5b()
    {
        Debug.Log("CALIBRATION WIZARD: Step 5Ab - Checking Lighting Center Camera.");

        apogeeComms.Disarm();
        bInCameraInitScreen = false;

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // A new timeout replaces any earlier one through the run number.
        bCheckingForTimeout = true;
        StartCoroutine(TimeoutCounter());

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(true);
        

        Step6_SwingTest.SetActive(false);

        Step7_Finish.SetActive(false);


        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;

        // This screen selects its camera itself, unlike the Step 5 screens reached through
        // NavigateTo_Step5a.
        apogeeComms.SendSetLightingCalibrationCamera(1); // 1 for Center Camera
        // The same entry rules as NavigateTo_Step5Ba: false from Step 3, true from Step 6, nothing
        // from Step 4.
        if (iPreviousStep == 3)
        {
            apogeeComms.SendToggleGrayscaleScan(true,false);
            API_Table.bAllowAlignmentUpdates = false;
        }
        else if(iPreviousStep == 6)
        {
            apogeeComms.SendToggleGrayscaleScan(true,true);
            API_Table.bAllowAlignmentUpdates = false;
        }

        iPreviousStep = iCurrentStep;
        iCurrentStep = 5;
    }



    public void NavigateTo_Step6()
    {
        // Clears the flag so no pending 30-minute timer can close the wizard during the swing
        // test.
        bCheckingForTimeout = false;
        StopCoroutine(TimeoutCounter());

        // Updated before the commands below, so the iPreviousStep == 5 check sees the screen just
        // left.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 6;

        // grabs settings setscurrent flag and pushes to apogee
        apogeeComms.SendSaveSettingsFile(API_Table.aCalibrationApogeeSettings, true);

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Only when leaving a Step 5 screen are both scans stopped; the grayscale stop uses a
        // second argument of true.
        if (iPreviousStep == 5)
        {
            apogeeComms.SendToggleAlignmentScan(false, false);
            apogeeComms.SendToggleGrayscaleScan(false, true);
        }


        // Armed only on this step. Steps 4Ab, 4Bb, 5Aa, 5Ba, 5b and 7, and the close and launch
        // paths, all disarm.
        apogeeComms.Arm();
        apogeeComms.SetPutting(false);

        bInCameraInitScreen = false;

        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        Debug.Log("CALIBRATION WIZARD: Step 6 - Ready to TEST SWING.");

        Step6_SwingTest.SetActive(true);

        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        


        Step7_Finish.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);
    }

    public void NavigateTo_Step7()
    {
        // Neither update stream is accepted on the finish screen.
        API_Table.bAllowAlignmentUpdates = false;
        API_Table.bAllowGrayscanUpdates = false;

        apogeeComms.Disarm();

        bInCameraInitScreen = false;

        Debug.Log("CALIBRATION WIZARD: Step 7 - Wizard Data Saved. Wizard Finished.");
        
        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        Step7_Finish.SetActive(true);

        // The coroutine yields before it reads the registry, so the button choice below uses
        // whatever an earlier check from NavigateTo_Step1 stored.
        if (!bCheckedForE6Installations) { StartCoroutine(CheckE6VersionsInstalled()); }

        //STATE MACHINE TO DETERMINE STATE OF Launch E6 BUTTONS
        if (bE6ConnectInstalled && bE6ApexInstalled)
        {
            LaunchE6PrimaryButton.GetComponentInChildren<Text>().text = "LAUNCH E6 CONNECT";
            LaunchE6PrimaryButton.SetActive(true);
            LaunchE6SecondaryButton.SetActive(true);
        }
        else if (bE6ConnectInstalled)
        {
            LaunchE6PrimaryButton.GetComponentInChildren<Text>().text = "LAUNCH E6 CONNECT";
            LaunchE6PrimaryButton.SetActive(true);
            LaunchE6SecondaryButton.SetActive(false);
        }
        else if (bE6ApexInstalled)
        {
            LaunchE6PrimaryButton.GetComponentInChildren<Text>().text = "LAUNCH E6 APEX";
            LaunchE6PrimaryButton.SetActive(true);
            LaunchE6SecondaryButton.SetActive(false);
        }
        else
        {
            LaunchE6PrimaryButton.SetActive(false);
            LaunchE6SecondaryButton.SetActive(false);
        }

        // On dual-tee units the other-side button names the opposite of the current handedness.
        // CalibrateOtherSide then flips the handedness and restarts at Step 1.
        if (API_Table.bDualTee)
        {
            VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eInformation, "Unit is Dual tee, showing calibrate other side button.  Currently Right handed?: " + API_Table.bRightHanded.ToString());

            if (API_Table.bRightHanded) { CalibrateOtherSideButton.GetComponentInChildren<Text>().text = "CALIBRATE LEFT SIDE"; }
            else { CalibrateOtherSideButton.GetComponentInChildren<Text>().text = "CALIBRATE RIGHT SIDE"; }

            CalibrateOtherSideButton.SetActive(true);
        }
        else
        {
            CalibrateOtherSideButton.SetActive(false);
        }


        Step1_Welcome.SetActive(false);
        Step2_PlaceTemplate.SetActive(false);
        Step3_AlignmentCheck.SetActive(false);
        Step3b_AlignmentAdjust.SetActive(false);
        Step3c_CriticalAlignment.SetActive(false);



        Step4Aa_RemoveTemplate.SetActive(false);
        Step4Ab_BallCameraLightingAdjust.SetActive(false);
        Step5Aa_RemoveBall.SetActive(false);

        Step4Ba_AdjustingCameras.SetActive(false);
        Step4Bb_BallCameraLightingAdjust.SetActive(false);
        Step5Ba_RemoveTemplate.SetActive(false);
        Step5b_ClubCameraLightingAdjust.SetActive(false);
        

        Step6_SwingTest.SetActive(false);

        Background_Green.SetActive(false);
        Background_Red.SetActive(false);

        // Step 7 maps to the last navigator toggle, at index 6.
        iPreviousStep = iCurrentStep;
        iCurrentStep = 7;
    }

    // SAVE SETTINGS TO APOGEE /Updates to Apogee
    public void ConfirmPushSettings()
    {
        Debug.Log("Save Settings Confirmation Dialog Opened.");

        // Hides a previous failure dialog, so a retry starts from the confirmation dialog alone.
        ConfirmationDialog_SaveFailed.SetActive(false);
        ConfrimationDialog_SaveSettings.SetActive(true);
    }

    public void SaveSettingsToApogee()
    {
        Debug.Log("User elected to SAVE SETTINGS.");

        ConfrimationDialog_SaveSettings.SetActive(false);
        // Cleared before the save is sent; SavingSettings treats it becoming true as success.
        API_Table.bSettingsSaved = false;
        // Second argument false, where NavigateTo_Step6 passes true with the same settings array.
        apogeeComms.SendSaveSettingsFile(API_Table.aCalibrationApogeeSettings, false);

        API_Table.bNeedsCalibration = false;

        ThinkingLoading.SetActive(true);
        // Each save attempt gets up to three checks, 3 seconds apart, about 9 seconds in all.
        iSavingSettingsLoopCounter = 0;
        StartCoroutine(SavingSettings());
    }

    public void CloseConfirmation()
    {
        Debug.Log("User elected to CANCEL saving settings and return to Step 6 - Swing Test.");

        ConfrimationDialog_SaveSettings.SetActive(false);
    }

    public void CheckStatus()
    {

        //2.0.1.2 Fixing the materials of these background objects breaks the animation, don't do it
        GameObject failObject = GameObject.Find("Fail");
        // GameObject.Find only returns active objects, so the colour follows whichever of these is
        // currently active. Fail takes precedence when both are.
        GameObject successObject = GameObject.Find("Success");

        // Nothing is flashed while the cameras are still initialising.
        if (bInCameraInitScreen) { }
        else
        {
            if (failObject != null)
            {
                Background_Green.SetActive(false);
                Background_Red.SetActive(true);
                // FadeStatus hides both overlays 2 seconds later.
                StartCoroutine(FadeStatus());
            }
            else
            {
                if (successObject != null)
                {
                    Background_Green.SetActive(true);
                    Background_Red.SetActive(false);
                    StartCoroutine(FadeStatus());
                }
            }
        }
    }

    public IEnumerator FadeStatus()
    {
        // Fixed 2 second display of the status colour, started by CheckStatus.
        yield return new WaitForSeconds(2);
        Background_Green.SetActive(false);
        Background_Red.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Frame delta from successive Time.time samples, used by the disconnect and blink timers.
        fLastTime = fCurrentTime;
        fCurrentTime = Time.time;
        float fTimeDelta = fCurrentTime - fLastTime;

        // The quit button is hidden while the camera-feed wait runs, so the wizard cannot be
        // closed mid-initialisation.
        if (bCriticalThinkingInProgress)
        {
            QuitButtonGO.SetActive(false);
        }
        else
        {
            QuitButtonGO.SetActive(true);
        }

        // Step 1 is exempt, so the welcome screen can sit disconnected without a warning.
        if (iCurrentStep != 1)
        {
            
            if (!API_Table.bApogeeCommsConnected)
            {
                
                // Accumulates only while disconnected. Example: 1.2 seconds of unbroken
                // disconnection passes the 1 second limit and shows the warning. The log line
                // appears only on the frame the warning first becomes active.
                fDisconnectedTimer += fTimeDelta;

                if (fDisconnectedTimer > fDisconnectWarningTime)
                {
                    if (!DisconnectWarning.activeInHierarchy)
                    {
                        Debug.Log("WIZARD is not detecting a connected Apogee. Presenting user with EXIT/RESTART query.");
                    }

                    // Nothing in Update hides the warning again once it is shown. In this class,
                    // InitVisualState is what deactivates it.
                    DisconnectWarning.SetActive(true);
                }
            }
            else
            {
                fDisconnectedTimer = 0;
            }

            // Every frame the navigator toggles are reset to the current step and their border
            // colour is recomputed.
            CheckNavigation();
        }
 
        // Handle color-blink logic here
        if (bBlinking)
        {
            fColorBlinkTimer += fTimeDelta;

            // A flash lasts just over 2 seconds of accumulated frame time, and then both overlays
            // are cleared.
            if (fColorBlinkTimer > 2f)
            {
                fColorBlinkTimer = 0;

                bBlinking = false;

                Background_Green.SetActive(false);
                Background_Red.SetActive(false);

            }
        }

        switch(iCurrentStep)
        {
            case 1:
                // On step 1 a green flash marks each reconnection. A disconnect re-arms the flag,
                // so the next connection flashes again.
                if (API_Table.bApogeeCommsConnected && !bWasCommsConnected)
                {
                    bWasCommsConnected = true;

                    bBlinking = true;
                    Background_Green.SetActive(true);
                }
                else
                {
                    if (!API_Table.bApogeeCommsConnected)
                    {
                        bWasCommsConnected = false;
                    }
                }
                break;
            case 3: // Alignment Check
                // Step 3 is the only step whose colour feedback is driven per frame; the other
                // cases do nothing.
                HandleStep3_AlignmentCheckStatus();
                break;
            case 4:
                break;
            case 5:
                break;
            case 6:
                break;
            case 7:
                break;
        }

        //Check to see if we have timed out on camera streams init
        if (bInitFailoverCheck)
        {
            // Uses Time.deltaTime rather than the Time.time delta above. Both measure the same
            // frame interval.
            fFailoverCount = fFailoverCount + Time.deltaTime;
        }

        //handle wizard tooltip display
        if (bWizardToolTipActive) { WizardToolTips.SetActive(true); }
        else {  WizardToolTips.SetActive(false); }

    }

    /// <summary>
    /// Turns the two shared alignment states into one flash per change: green when both are
    /// SUCCESS, red when both are FAIL, and no colour for mixed or THINKING states.
    /// </summary>
    private void HandleStep3_AlignmentCheckStatus()
    {

        // Skipped while the cameras are still initialising on the Step 3 check panel.
        if (bInCameraInitScreen) { }
        else
        {
            if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.SUCCESS && API_Table.eOffsetCameraAligned == API_Table.ComponentStates.SUCCESS)
            {
                Step3_OK.SetActive(false);

                // Both guards must pass. Example: after a green flash, a mixed state clears
                // bCamerasWereAligned but lastBlink stays GREEN, so a return to SUCCESS does not
                // flash again. Only a red flash, or NavigateTo_Step3 resetting lastBlink to NONE,
                // allows another green.
                if (bCamerasWereAligned == false && lastBlink != BlinkColor.GREEN)
                {
                    bCamerasHadFailedAlignment = false;

                    bCamerasWereAligned = true;

                    bBlinking = true;
                    Background_Green.SetActive(true);
                    Background_Red.SetActive(false);

                    lastBlink = BlinkColor.GREEN;
                }
            }
            else
            {
                // The red flash mirrors the green one: both cameras must report FAIL.
                if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.FAIL && API_Table.eOffsetCameraAligned == API_Table.ComponentStates.FAIL)
                {
                    Step3_OK.SetActive(false);

                    if (bCamerasHadFailedAlignment == false && lastBlink != BlinkColor.RED)
                    {
                        bCamerasHadFailedAlignment = true;

                        bCamerasWereAligned = false;

                        bBlinking = true;
                        Background_Green.SetActive(false);
                        Background_Red.SetActive(true);

                        lastBlink = BlinkColor.RED;
                    }
                }
                else
                {
                    // A mixed or undecided state stops any flash at once and clears both edge
                    // flags. lastBlink is kept.
                    Step3_OK.SetActive(false);

                    bCamerasHadFailedAlignment = false;
                    bCamerasWereAligned = false;

                    bBlinking = false;
                    Background_Green.SetActive(false);
                    Background_Red.SetActive(false);
                }
            }
        }
    }

    private void ClearNavigationState()
    {
        // Turns every navigator toggle and its stored state off before one is switched back on.
        for (int i = 0; i < iToggleGroupLength; i++)
        {
            m_bToggleStates[i] = false;
            m_pToggleGroup[i].isOn = false;
        }
    }

    private void SetNavigationState(int iStateIndex)
    {
        // Leaves exactly one toggle on, at iStateIndex, then colours its borders from bErrorState.
        ClearNavigationState();

        m_bToggleStates[iStateIndex] = true;
        m_pToggleGroup[iStateIndex].isOn = true;

        CheckErrorState();
    }
    public IEnumerator ResetErrorState()
    {
        // After 0.1 seconds the flag is cleared, so the next CheckNavigation call, at most one
        // frame later, paints the borders white again.
        yield return new WaitForSeconds(0.1f);
        bErrorState = false;
    }
    public void CheckNavigation()
    {
        // Step n selects toggle n - 1, and step 0 selects toggle 0. Example: any Step 3 screen,
        // including 3b and 3c, selects index 2.
        if(iCurrentStep < 1)
        {
            SetNavigationState(iCurrentStep);
        }
        else
        {
            SetNavigationState(iCurrentStep - 1);
        }
        
    }

    private void CheckErrorState()
    {
        if (bErrorState)
        {

            // Only the first toggle that tgNavigator reports as on is recoloured.
            // GetComponentsInChildren includes the toggle's own Image, so its borders and child
            // images all change.
            var groupToggles = tgNavigator.ActiveToggles();
            var theToggle = groupToggles.FirstOrDefault();

            foreach (Image image in theToggle.GetComponentsInChildren<Image>()) 
            {
                // Change Borders to Red
                image.color = new Color32(255, 0, 0, 255);
            }
        }
        else
        {
            var groupToggles = tgNavigator.ActiveToggles();
            var theToggle = groupToggles.FirstOrDefault();

            foreach (Image image in theToggle.GetComponentsInChildren<Image>())
            {
                // Change Borders to White
                image.color = new Color32(255, 255, 255, 255);
            }
        }
       
    }

    public void QuitButton()
    {
        // The dialog text depends only on whether the wizard has reached Step 7.
        if(iCurrentStep == 7)
        {
            ConfirmationDialog_CloseWizard.GetComponentInChildren<UnityEngine.UI.Text>().text = "Calibration Complete! Close tool?";
        }
        else
        {
            ConfirmationDialog_CloseWizard.GetComponentInChildren<UnityEngine.UI.Text>().text = "CALBIRATION IS INCOMPLETE\n\nARE YOU SURE YOU WANT TO CLOSE\nTHE CALIBRATION TOOL?";
        }
        
        ConfirmationDialog_CloseWizard.SetActive(true);
    }

    public void CancelQuit()
    {
        ConfirmationDialog_CloseWizard.SetActive(false);
    }


    public void CloseWizard()
    {
        // Exit sequence: report that calibration has ended, disarm, stop both scans, then load
        // scene index 1. CloseWizardAfterCompletion performs the same sequence.
        API_Table.bInCalibration = false;
        apogeeComms.SendCalbrating();

        apogeeComms.Disarm();

        Debug.Log("User Closing WIZARD.");
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);
        SceneManager.LoadScene(1);
    }

    public void CloseWizardAfterCompletion()
    {
        API_Table.bInCalibration = false;
        apogeeComms.SendCalbrating();

        apogeeComms.Disarm();

        Debug.Log("User Closing WIZARD.");
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);
        SceneManager.LoadScene(1);
    }

    public void LaunchE6PrimaryButtonClick()
    {
        // Connect is preferred when both installs were found. The file name is appended straight
        // to the registry path, so the stored path must end with a directory separator.
        if (bE6ConnectInstalled)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(sE6ConnectLocation + "E6Connect.exe")
            {
                WorkingDirectory = sE6ConnectLocation,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized,
                CreateNoWindow = false,
                UseShellExecute = false,
                RedirectStandardOutput = false
            };
            // UseShellExecute is false, so the executable is started directly from the given
            // working directory.
            System.Diagnostics.Process.Start(psi);
        }
        else if (bE6ApexInstalled)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(sE6ApexLocation + "E6 APEX.exe")
            {
                WorkingDirectory = sE6ApexLocation,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized,
                CreateNoWindow = false,
                UseShellExecute = false,
                RedirectStandardOutput = false
            };
            System.Diagnostics.Process.Start(psi);
        }

        //TERMINATE THIS PROGRAM 
        API_Table.bInCalibration = false;
        // The same shutdown as CloseWizard, except that the application quits instead of loading a
        // scene. It runs even when neither install flag was set.
        apogeeComms.SendCalbrating();

        apogeeComms.Disarm();

        Debug.Log("User Closing WIZARD.");
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);

        // Application.Quit has no effect inside the Unity editor, so this path only ends a built
        // player.
        Application.Quit();
    }

    public void LaunchE6SecondaryButtonClick()
    {
        // Launches only when both installs exist, the only case in which NavigateTo_Step7 shows
        // this button.
        if (bE6ApexInstalled && bE6ConnectInstalled)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(sE6ApexLocation + "E6 APEX.exe")
            {
                WorkingDirectory = sE6ApexLocation,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized,
                CreateNoWindow = false,
                UseShellExecute = false,
                RedirectStandardOutput = false
            };
            System.Diagnostics.Process.Start(psi);
        }


        //TERMINATE THIS PROGRAM 
        API_Table.bInCalibration = false;
        apogeeComms.SendCalbrating();

        apogeeComms.Disarm();

        Debug.Log("User Closing WIZARD.");
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);

        Application.Quit();
    }


    public void EstablishConnections()
    {
        Debug.Log("Establishing Connection to Entry Point and Logging System");
        // Both objects are found by name, and GameObject.Find only sees active objects, so
        // EntryPoint must be active in a loaded scene when this runs.
        WizardEntryPointGO = GameObject.Find("WizardEntryPoint");
        EntryPointGO = GameObject.Find("EntryPoint");

        // Each component is resolved only when the field is still null, so repeated calls keep the
        // first references.
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogs.VSDashboardLogging>();
        }

        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }
    }

    public void RestartWizard()
    {
        // Stops both scans before reloading scene index 2.
        apogeeComms.SendToggleAlignmentScan(false,false);
        apogeeComms.SendToggleGrayscaleScan(false, false);
        Debug.Log("User elected to RESTART WIZARD.");
        SceneManager.LoadScene(2);
    }

    IEnumerator TimeoutCounter()
    {
        // Each run takes the next run number. Example: Step 3b starts run 1 and Step 4Ab starts
        // run 2. When run 1 wakes after 1800 seconds its number no longer matches, so only run 2
        // can close the wizard.
        int iRun = ++iTimeoutCounterRuns;
        //30 Minute timeout timer
        yield return new WaitForSeconds(1800);

        // A cleared flag, as set by Steps 4Aa, 4Ba, 6 and ReturnToStep2, stops every pending run
        // from acting.
        if (bCheckingForTimeout && iRun == iTimeoutCounterRuns)
        {
            CloseWizardOnTimeout();
        }
    }

    IEnumerator CheckE6VersionsInstalled()
    {
        // Yields once, so the registry reads run on a later frame rather than inside the
        // navigation call that started the coroutine.
        yield return new WaitForSeconds(0f);

        try
        {
            object installPath = null;

            // A missing key, or a key without the value, counts as not installed, because both
            // leave the flag false.
            Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\E6 Golf\\E6 Connect");
            if (subKey != null)
            {
                installPath = subKey.GetValue("Path");
                bE6ConnectInstalled = installPath != null;
                subKey.Close();
            }
            else
            {
                bE6ConnectInstalled = false;
            }

            // installPath is read before the variable is reused for the second key below.
            if (bE6ConnectInstalled) { sE6ConnectLocation = installPath.ToString(); }

            subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\E6 Golf\\E6 Apex");
            if (subKey != null)
            {
                installPath = subKey.GetValue("InstallPath");
                bE6ApexInstalled = installPath != null;
                subKey.Close();
            }
            else
            {
                bE6ApexInstalled = false;
            }

            if (bE6ApexInstalled) { sE6ApexLocation = installPath.ToString(); }
        }
        catch (System.Exception e)
        {

            // An exception leaves the flags as they were set up to the failure point; the
            // exception message is logged.
            VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eError, "Failed to check Windows registry for E6 installed versions.  Exception: " + e.Message);
        }


        // Set even after a failure, so NavigateTo_Step7 does not start another lookup.
        bCheckedForE6Installations = true;
    }

    private void CloseWizardOnTimeout()
    {
        // Clearing the flag first keeps any other pending timer from closing the wizard a second
        // time.
        bCheckingForTimeout = false;
        // A shared flag that stays set after the scene change. This path also loads scene index 1
        // but does not disarm.
        API_Table.bWizardTimeout = true;

        API_Table.bInCalibration = false;
        apogeeComms.SendCalbrating();

        Debug.Log("Wizard timed out after reamining active for 30 minutes.");
        apogeeComms.SendToggleAlignmentScan(false, false);
        apogeeComms.SendToggleGrayscaleScan(false, false);
        SceneManager.LoadScene(1);
    }
    IEnumerator SavingSettings()
    {
        // Trace: checks at 3, 6 and 9 seconds. The counter rises to 1 and 2 with retries, and at 3
        // the spinner is hidden and the failure dialog shown.
        yield return new WaitForSeconds(3);

        if (API_Table.bSettingsSaved)
        {
            //done
            ThinkingLoading.SetActive(false);
            // Success goes straight to the finish screen with its launch and other-side buttons.
            NavigateTo_Step7();

        }
        else
        {
            iSavingSettingsLoopCounter = iSavingSettingsLoopCounter + 1;
            if (iSavingSettingsLoopCounter >= 3)
            {
                ThinkingLoading.SetActive(false);
                ConfirmationDialog_SaveFailed.SetActive(true);

            }
            else
            {
                StartCoroutine(SavingSettings());
            }
        }

    }

    public void TestNavigateToStep7()
    {
        // Opens the finish screen directly, without the save and poll flow.
        NavigateTo_Step7();
    }


    public void DoLeftHandedCalibration()
    {
        // The shared flag is set before it is sent, so the device and the label below both get the
        // new side.
        API_Table.bRightHanded = false;
        apogeeComms.SendHandedness(API_Table.bRightHanded);

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        // Closes the side-selection dialog opened by NavigateTo_Step1.
        ConfirmationDialog_DualTeeDetected.SetActive(false);
    }
    public void DoRightHandedCalibration()
    {
        // Mirror of DoLeftHandedCalibration for the right side.
        API_Table.bRightHanded = true;
        apogeeComms.SendHandedness(API_Table.bRightHanded);

        if (API_Table.bDualTee)
        {
            DualTeeLabel.SetActive(true);

            DualTeeLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = API_Table.bRightHanded ? "RIGHT APOGEE" : "LEFT APOGEE";
        }
        else
        {
            DualTeeLabel.SetActive(false);
        }

        ConfirmationDialog_DualTeeDetected.SetActive(false);
    }

    public void CalibrateOtherSide()
    {
        // NavigateTo_Step1 reopens the side dialog on dual-tee units, and the handedness call
        // below closes it again. Example: after a right-handed pass, the wizard lands on Step 1
        // already set to left-handed, with no dialog showing.
        NavigateTo_Step1();

        if (API_Table.bRightHanded)
        {
            DoLeftHandedCalibration();
        }
        else
        {
            DoRightHandedCalibration();
        }
    }
}
