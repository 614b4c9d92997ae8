/*
 * Runs one step of a two-camera alignment wizard in Unity. Every frame it reads the shared static
 * state in API_Table, shows thinking, fail or success indicators for the center and offset
 * cameras, copies their latest images into the screen, and decides whether the Next or critical
 * alignment buttons appear. Each enable resets the timers and starts a 3-second settling delay and
 * a 60-second timeout. It also finds the EntryPoint components that every outgoing message relies
 * on. On the critical alignment screen it prompts the user to rotate the device until the offset
 * camera's angle falls inside a small band. Starting the process sends a start message, asks the
 * user to choose a mode, and then waits a fixed 15 seconds for a result that decides where the
 * wizard goes next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Apogee.Comms;
using System.Diagnostics;
using UnityEngine.UI;
using VSDashboardLogs;
using System.IO;
using Newtonsoft.Json;
using System;

/// <summary>
/// Only some inspector references, such as NextButton and the gain and ball diameter labels, are
/// checked for null; the indicator objects, section roots and images used in OnEnable and Update
/// are dereferenced directly and must be assigned.
/// </summary>
public class CalibrationAlignmentCheck : MonoBehaviour {

    /// <summary>
    /// Seconds shown on the countdown label while critical alignment runs; Update decreases it and
    /// WaitForCriticalAlginment puts it back to 15 after its 15-second wait.
    /// </summary>
    private float fCriticalAlignmentCountdown = 15.0f;
    private float fLoadingTimeLimit = 5.0f;
    private bool bCenterCameraLoading = true;
    private bool bOffsetCameraLoading = true;
    /// <summary>
    /// Stays true for the first 3 seconds after each enable; while true, Update keeps every
    /// indicator at thinking instead of reading the camera states.
    /// </summary>
    private bool bWaitingToCheck = true;
    private GameObject EntryPointGO = null;
    private GameObject WizardEntryPointGO = null;
    /// <summary>
    /// Used only to reach the WizardNavigationSystem component once critical alignment succeeds.
    /// </summary>
    public GameObject WizardNavigationSystemGO = null;
    private VSDashboardLogging VSLogs = null;
    /// <summary>
    /// Filled in by EstablishConnections; the critical alignment, gain and auto greyscale handlers
    /// all call through it, so they need that lookup to have run first.
    /// </summary>
    private ApogeeComms apogeeComms = null;

    public GameObject RotationPrompt_Clockwise = null;
    public GameObject RotationPrompt_CounterClockwise = null;
    public GameObject ToolTip = null;
    public Animator ToolTipWiggle = null;
    /// <summary>
    /// Seconds a rotation prompt has been on screen; once it passes 10 and the tooltip has not been
    /// opened, Update wiggles the tooltip button and starts counting again from zero.
    /// </summary>
    private float fToolTipPrompt_Count = 0.0f;
    /// <summary>
    /// Set by ShowToolTip; nothing here clears it, so after the tooltip is opened the wiggle never
    /// plays again while this component lives.
    /// </summary>
    private bool bToolTipActive = false;

    public GameObject CenterCameraAlignedThinking = null;
    public GameObject CenterCameraAlignedFail = null;
    public GameObject CenterCameraAlignedSuccess = null;
    public GameObject OffsetCameraAlignedThinking = null;
    public GameObject OffsetCameraAlignedFail = null;
    public GameObject OffsetCameraAlignedSuccess = null;

    public GameObject CenterCameraAlignedThinking_Single = null;
    public GameObject CenterCameraAlignedFail_Single = null;
    public GameObject CenterCameraAlignedSuccess_Single = null;
    
    public GameObject BackButton = null;
    public GameObject NextButton = null;
    public GameObject AlignmentAdjustScreen = null;
    public GameObject CriticalCameraSettingsScreen = null;
    private bool bCriticalAlignmentCountdown = false;
    public Text CriticalAlginmentLabel = null;
    public GameObject CriticalAlignmentButton = null;
    public GameObject CriticalAlignment_Adjust_Section = null;
    public GameObject CriticalAlignment_Process_Section = null;
    public GameObject StartCriticalAlignment = null;
    public GameObject DevOnlyData = null;
    public GameObject CriticalAlingmentWarning_Manufacturing = null;
    public GameObject CriticalAlingmentWarning_Customer = null;
    public GameObject CriticalAlignmentButton_ForDev = null;
    

    public GameObject CameraFeeds_DevMode = null;
    public GameObject CameraFeeds_CustomerMode = null;
    private API_Table.ComponentStates CenterCameraStoredState;
    private API_Table.ComponentStates OffsetCameraStoredState;

    public AudioClip Audio_Success = null;
    public AudioClip Audio_Fail = null;
    public AudioClip Audio_WizardComplete = null;


    private float fLoadingTimerCenterCamera = 0.0f;
    private float fLoadingTimerOffsetCamera = 0.0f;
    /// <summary>
    /// Update re-reads the camera states only after this passes 2 seconds, so the indicators change
    /// at most once every 2 seconds.
    /// </summary>
    private float fRecheckTimer = 0.0f;
    /// <summary>
    /// Stops growing once past 2.1; the Next and critical alignment buttons are gated only after it
    /// reaches 2.0.
    /// </summary>
    private float fStartupTimer = 0.0f;
    /// <summary>
    /// fDeltaTime is worked out from Time.time rather than Time.deltaTime; OnEnable seeds
    /// fCurrentTime so the first frame after re-enabling does not count the time the screen was
    /// hidden.
    /// </summary>
    private float fDeltaTime;
    private float fCurrentTime;
    private float fLastTime;
    /// <summary>
    /// Reset on each enable; once past 30 seconds, a camera state that is neither SUCCESS nor
    /// THINKING is shown as a failure even if that camera never succeeded.
    /// </summary>
    private float fAllowToFailTimer = 0.0f;
    private Texture2D txCenterTexture = null;
    private Texture2D txOffsetTexture = null;
    public RawImage CenterCameraImage;
    public RawImage OffsetCameraImage;
    public RawImage CenterCameraImage_Single;

    //Used for the dev view.
    private string[] sDevMode;
    /// <summary>
    /// Position reached in sDevMode by the taps so far.
    /// </summary>
    private int index;
    private string sCurrentLetter;
    public GameObject DevModeReadouts = null;
    private bool bDevModeActive = false;

    public Text Cam0LeftData = null;
    public Text Cam0MidData = null;
    public Text Cam0RightData = null;
    public Text Cam1LeftData = null;
    public Text Cam1MidData = null;
    public Text Cam1RightData = null;
    public Text MidDelta = null;
    public Text CenterGain = null;
    public Text OffsetGain = null;
    public Text BallDiameterCam0 = null;
    public Text BallDiameterCam1 = null;
    private float fRotationDelta = 0.0f;

    /// <summary>
    /// Both flags must be true before the Next, critical alignment or start buttons can appear;
    /// Update sets and clears them on each recheck.
    /// </summary>
    private bool bCenterCameraSuccess = false;
    private bool bOffsetCameraSuccess = false;
    public GameObject CrosshairsCenterGO = null;
    public GameObject CrosshairsOffsetGO = null;
    public GameObject CrosshairsCriticalGO = null;
    public Image CrosshairsCenter = null;
    public Image CrosshairsOffset = null;
    public Image CrosshairsCritical = null;
    public GameObject ColorPicker = null;
    public GameObject ColorPicker_Critical = null;
    public Color ColorWhite;
    public Color ColorRed;
    public Color ColorGreen;
    public GameObject InitFailWarningDialog = null;








    /// <summary>
    /// Unity calls Start once, after the first OnEnable, so on first activation these indicator
    /// resets repeat the ones OnEnable just made.
    /// </summary>
    void Start()
    {
        if (NextButton != null) { NextButton.SetActive(false); }
        //If the Critical Alignment screen, show the dev mode information.
        if (WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            bDevModeActive = true;
            // On the critical alignment screen the dev readouts are always shown, so the hidden
            // tap sequence is not needed there.
            DevModeReadouts.SetActive(true);
        }
        else
        {
            bDevModeActive = false;
            if (DevModeReadouts != null)
            {
                DevModeReadouts.SetActive(false);
            }
        }

        CenterCameraAlignedThinking.SetActive(true);
        CenterCameraAlignedFail.SetActive(false);
        CenterCameraAlignedSuccess.SetActive(false);
        OffsetCameraAlignedThinking.SetActive(true);
        OffsetCameraAlignedFail.SetActive(false);
        OffsetCameraAlignedSuccess.SetActive(false);

        //Since we are only using these when we need to align the fields, we can set false to start, and create a function that turns them on when we need.
        if (CrosshairsCenterGO != null) { CrosshairsCenterGO.SetActive(false); }
        if (CrosshairsOffsetGO != null) { CrosshairsOffsetGO.SetActive(false); }
        if (ColorPicker != null) { ColorPicker.SetActive(false); }
        
        
    }

    /// <summary>
    /// Runs each time the screen is shown, so a revisit starts from thinking indicators with fresh
    /// startup, fail and settling timers and a new pair of coroutines; fRecheckTimer is not reset.
    /// </summary>
    void OnEnable()
    {
        CenterCameraAlignedThinking.SetActive(true);
        CenterCameraAlignedFail.SetActive(false);
        CenterCameraAlignedSuccess.SetActive(false);
        OffsetCameraAlignedThinking.SetActive(true);
        OffsetCameraAlignedFail.SetActive(false);
        OffsetCameraAlignedSuccess.SetActive(false);
        fStartupTimer = 0.0f;
        fAllowToFailTimer = 0.0f;
        fCurrentTime = Time.time;
        bWaitingToCheck = true;
        if (NextButton != null) { NextButton.SetActive(false); }
        CriticalAlignmentButton.SetActive(false);
        CriticalAlignmentButton_ForDev.SetActive(false);


        //If the Critical Alignment is needed, show the data labels, else hide them.
        if (WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            CriticalAlignment_Adjust_Section.SetActive(true);
            CriticalAlignment_Process_Section.SetActive(false);
            ToolTip.SetActive(false);
            CriticalAlingmentWarning_Manufacturing.SetActive(false);
            CriticalAlingmentWarning_Customer.SetActive(false);
            CrosshairsCriticalGO.SetActive(true);
            ColorPicker_Critical.SetActive(true);
            CrosshairsCritical.color = ColorWhite;

        }
        else 
        {
            // The flag is cleared as the dialog opens, so one camera init failure shows the
            // warning only once.
            if(WizardNavigationSystem.bInitCamerasFailed)
            {
                WizardNavigationSystem.bInitCamerasFailed = false;
                InitFailWarningDialog.SetActive(true);
            }
            
        }

        //Dev Data requires five inputs
        //         [0]     [1]     [2]     [3]    [4]
        sDevMode = new[] { "left", "right", "left", "right", "title" };
        //Reset it
        index = 0;

       

        //Start the counter
        StartCoroutine(Timeout());
        StartCoroutine(WaitingToCheck());

        //Establish the connections to the EntryPoint scripts.
        EstablishConnections();
        if (NextButton != null) { NextButton.SetActive(false); }
    }
    
    public void CloseInitFailDialog()
    {
        InitFailWarningDialog.SetActive(false);
    }

    public void ShowToolTip()
    {
        ToolTip.SetActive(true);
        bToolTipActive = true;
    }
    
    private void ToolTipPrompt()
    {
        ToolTipWiggle.Play("ToolTipButton_Wiggle");
    }

    //Reads a PNG file from disk and returns it as a Texture2D for the center view.
    public static Texture2D LoadCenterPNG(string filePath)
    {

        Texture2D tex = null;
        if (System.IO.File.Exists(filePath))
        {

            byte[] fileData;

            fileData = System.IO.File.ReadAllBytes(filePath);
            tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
        }
        return tex;
    }

    //Reads a PNG file from disk and returns it as a Texture2D for the offset view.
    public static Texture2D LoadOffsetPNG(string filePath)
    {

        Texture2D tex = null;
        if (System.IO.File.Exists(filePath))
        {

            byte[] fileData;

            fileData = System.IO.File.ReadAllBytes(filePath);
            tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
        }
        return tex;
    }
    

    /// <summary>
    /// Hides the buttons on the way out so they cannot show stale results before the next enable
    /// gates them again.
    /// </summary>
    void OnDisable()
    {
        if (NextButton != null) { NextButton.SetActive(false); }
        CriticalAlignmentButton_ForDev.SetActive(false);
        CriticalAlignmentButton.SetActive(false);
    }

    void Update()
    {
        fLastTime = fCurrentTime;
        fCurrentTime = Time.time;
        fDeltaTime = fCurrentTime - fLastTime;
        
        
        //Update the internal timers.
        fLoadingTimerCenterCamera += bCenterCameraLoading == true ? fDeltaTime : 0.0f;
        fLoadingTimerOffsetCamera += bOffsetCameraLoading == true ? fDeltaTime : 0.0f;
        fRecheckTimer += fDeltaTime;
        fAllowToFailTimer += fDeltaTime;

        //Adding this to delay the initial startup to better capture a data change. Prevents some quick false positives.
        if (fStartupTimer < 2.1f)
        {
            fStartupTimer += fDeltaTime;
        }

        if(fToolTipPrompt_Count > 10.0f && bToolTipActive == false)
        {
            ToolTipPrompt();
            fToolTipPrompt_Count = 0.0f;
        }

        // Once settled, the camera states are read every 2 seconds. SUCCESS shows success and
        // THINKING shows thinking. Any other state shows a failure only if 30 seconds have passed
        // or the camera had succeeded; otherwise the indicators are left as they were. For
        // example, FAIL at 10 seconds with no earlier success leaves thinking on screen, while the
        // same state at 31 seconds shows the failure.
        if(bWaitingToCheck == false && fRecheckTimer > 2.0f)
        {
            //Check again
            fRecheckTimer = 0.0f;

            //Set the value for the Center Camera
            if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.SUCCESS)
            {
                CenterCameraStoredState = API_Table.eCenterCameraAligned;
                CenterCameraAlignedThinking.SetActive(false);
                CenterCameraAlignedFail.SetActive(false);
                CenterCameraAlignedSuccess.SetActive(true);
                // The single-view indicators are only touched while the customer camera feed is
                // actually visible in the hierarchy.
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(false);
                    CenterCameraAlignedFail_Single.SetActive(false);
                    CenterCameraAlignedSuccess_Single.SetActive(true);
                }
                bCenterCameraSuccess = true;
            }
            else if (API_Table.eCenterCameraAligned == API_Table.ComponentStates.THINKING)
            {
                CenterCameraStoredState = API_Table.eCenterCameraAligned;
                CenterCameraAlignedThinking.SetActive(true);
                CenterCameraAlignedFail.SetActive(false);
                CenterCameraAlignedSuccess.SetActive(false);
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(true);
                    CenterCameraAlignedFail_Single.SetActive(false);
                    CenterCameraAlignedSuccess_Single.SetActive(false);
                 
                }
                bCenterCameraSuccess = false;
            }
            else if (fAllowToFailTimer > 30.0f || bCenterCameraSuccess == true)
            {
                CenterCameraStoredState = API_Table.eCenterCameraAligned;
                CenterCameraAlignedThinking.SetActive(false);
                CenterCameraAlignedFail.SetActive(true);
                CenterCameraAlignedSuccess.SetActive(false);
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(false);
                    CenterCameraAlignedFail_Single.SetActive(true);
                    CenterCameraAlignedSuccess_Single.SetActive(false);

                }
                bCenterCameraSuccess = false;
            }

            //Set the value for the Offset Camera
            if (API_Table.eOffsetCameraAligned == API_Table.ComponentStates.SUCCESS)
            {
                OffsetCameraStoredState = API_Table.eOffsetCameraAligned;
                OffsetCameraAlignedThinking.SetActive(false);
                OffsetCameraAlignedFail.SetActive(false);
                OffsetCameraAlignedSuccess.SetActive(true);
                // In the single view the offset result overwrites the shared indicator only when
                // the center camera has already succeeded; otherwise the single view keeps showing
                // the center camera's result.
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true && bCenterCameraSuccess == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(false);
                    CenterCameraAlignedFail_Single.SetActive(false);
                    CenterCameraAlignedSuccess_Single.SetActive(true);
                   
                }
                bOffsetCameraSuccess = true;
            }
            else if (API_Table.eOffsetCameraAligned == API_Table.ComponentStates.THINKING)
            {
                OffsetCameraStoredState = API_Table.eOffsetCameraAligned;
                OffsetCameraAlignedThinking.SetActive(true);
                OffsetCameraAlignedFail.SetActive(false);
                OffsetCameraAlignedSuccess.SetActive(false);
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true && bCenterCameraSuccess == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(true);
                    CenterCameraAlignedFail_Single.SetActive(false);
                    CenterCameraAlignedSuccess_Single.SetActive(false);
                    
                }
                bOffsetCameraSuccess = false;
            }
            else if (fAllowToFailTimer > 30.0f || bOffsetCameraSuccess == true)
            {
                OffsetCameraStoredState = API_Table.eOffsetCameraAligned;
                OffsetCameraAlignedThinking.SetActive(false);
                OffsetCameraAlignedFail.SetActive(true);
                OffsetCameraAlignedSuccess.SetActive(false);
                if (CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true && bCenterCameraSuccess == true)
                {
                    CenterCameraAlignedThinking_Single.SetActive(false);
                    CenterCameraAlignedFail_Single.SetActive(true);
                    CenterCameraAlignedSuccess_Single.SetActive(false);
                    
                }
                bOffsetCameraSuccess = false;
            }


        }
        else if(fRecheckTimer > 2.0f)
        {
            //Check again
            fRecheckTimer = 0.0f;
            CenterCameraAlignedThinking.SetActive(true);
            CenterCameraAlignedFail.SetActive(false);
            CenterCameraAlignedSuccess.SetActive(false);
            OffsetCameraAlignedThinking.SetActive(true);
            OffsetCameraAlignedFail.SetActive(false);
            OffsetCameraAlignedSuccess.SetActive(false);
            if(CameraFeeds_CustomerMode != null && CameraFeeds_CustomerMode.activeInHierarchy == true)
            {
                CenterCameraAlignedThinking_Single.SetActive(true);
                CenterCameraAlignedFail_Single.SetActive(false);
                CenterCameraAlignedSuccess_Single.SetActive(false);
               
            }
            bCenterCameraSuccess = false;
            bOffsetCameraSuccess = false;
        }

        //Update the texture inside the image box with the new image created.
        txCenterTexture = API_Table.txCenterCameraImage;
        txOffsetTexture = API_Table.txOffsetCameraImage;
     
       
        CenterCameraImage.texture = txCenterTexture;
        OffsetCameraImage.texture = txOffsetTexture;
        CenterCameraImage_Single.texture = txCenterTexture;
        

        //If the Dev mode is active, populate the data. Else leave blank.
        if (bDevModeActive == true)
        {
            CriticalAlignmentButton_ForDev.SetActive(true);
           
           
            //If the offset is set, update the "Del Ropt" label.
            if (API_Table.bCriticalAlignmentInputActive)
            {
                Cam0LeftData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[0] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[0], 2).ToString();
                Cam0MidData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[1] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[1], 2).ToString();
                Cam0RightData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[2] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[2], 2).ToString();
                Cam1LeftData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[0] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[0], 2).ToString();
                Cam1MidData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[1] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[1], 2).ToString();
                Cam1RightData.text = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[2] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[2], 2).ToString();
                // Difference between the two cameras' middle readings; for example 1.25 minus 0.5
                // gives 0.75 on the MidDelta label.
                fRotationDelta = API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0[1] - API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[1];
            }
            else
            {
                Cam0LeftData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[0] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[0], 2).ToString();
                Cam0MidData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[1] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[1], 2).ToString();
                Cam0RightData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[2] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[2], 2).ToString();
                Cam1LeftData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[0] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[0], 2).ToString();
                Cam1MidData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[1] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[1], 2).ToString();
                Cam1RightData.text = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[2] == -9999.0f ? "NA" : Math.Round(API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[2], 2).ToString();
                fRotationDelta = API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0[1] - API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1[1];
            }

            // The gains are frozen on screen while critical alignment is running.
            if (API_Table.bCriticalAlignmentActive == false && CenterGain != null && OffsetGain != null)
            {
                //Dislay the Gains.
                CenterGain.text = API_Table.iCenterGain == -9999 ? "NA" : API_Table.iCenterGain.ToString();
                OffsetGain.text = API_Table.iOffsetGain == -9999 ? "NA" : API_Table.iOffsetGain.ToString();
            }

            //Display the BallDiameters
            if (BallDiameterCam0 != null && BallDiameterCam1 != null)
            {
                BallDiameterCam0.text = API_Table.iBallDiameterCam0 == -9999 ? "NA" : API_Table.iBallDiameterCam0.ToString();
                BallDiameterCam1.text = API_Table.iBallDiameterCam1 == -9999 ? "NA" : API_Table.iBallDiameterCam1.ToString();
            }

            //Update the Delta Label.
            MidDelta.text = Math.Round(fRotationDelta, 2).ToString();
        }


        
        // The dev data flag chooses between the dual dev camera feeds and the single customer feed
        // on the critical alignment screen.
        if(WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            if(WizardNavigationSystem.bCriticalAlginmentDevData)
            {
                DevOnlyData.SetActive(true);
                CameraFeeds_CustomerMode.SetActive(false);
                CameraFeeds_DevMode.SetActive(true);
            }
            else
            {
                DevOnlyData.SetActive(false);
                CameraFeeds_CustomerMode.SetActive(true);
                CameraFeeds_DevMode.SetActive(false);
            }
            


            // Only the offset camera's middle rotation offset drives the prompts. A magnitude of 2
            // or more turns the prompts off; 0.3 or above asks for a counterclockwise turn; -0.03
            // or below asks for a clockwise turn; anything in between counts as aligned. For
            // example, 0.15 allows the start, -0.05 shows the clockwise prompt, and 2.5 turns the
            // prompts off.
            float fRoundedAngle = (float)Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[1], 2);

            if (Mathf.Abs(fRoundedAngle) >= 2.0f)
            {
                //Data is to large. Turn off the prompts.
                RotationPrompt_Clockwise.SetActive(false);
                RotationPrompt_CounterClockwise.SetActive(false);
                fToolTipPrompt_Count = 0.0f;
                //Enable the start Critical Alignment
                if (bCenterCameraSuccess == true && bOffsetCameraSuccess == true)
                {
                    StartCriticalAlignment.SetActive(true);
                }
            }
            else if (fRoundedAngle >= 0.3)
            {
                RotationPrompt_Clockwise.SetActive(false);
                RotationPrompt_CounterClockwise.SetActive(true);
                StartCriticalAlignment.SetActive(false);
                // The tooltip counter advances only while a rotation prompt is visible; both
                // branches where the user needs no prompt reset it.
                fToolTipPrompt_Count += Time.deltaTime;
            }
            else if (fRoundedAngle <= -0.03)
            {
                RotationPrompt_Clockwise.SetActive(true);
                RotationPrompt_CounterClockwise.SetActive(false);
                StartCriticalAlignment.SetActive(false);
                fToolTipPrompt_Count += Time.deltaTime;
            }
            else
            {
                //Turn the prompts off.
                RotationPrompt_Clockwise.SetActive(false);
                RotationPrompt_CounterClockwise.SetActive(false);
                fToolTipPrompt_Count = 0.0f;
                //Enable the start Critical Alignment
                if (bCenterCameraSuccess == true && bOffsetCameraSuccess == true)
                {
                    StartCriticalAlignment.SetActive(true);
                }
            }
        }
        else
        {
            //Only check for success after the initial 2 seconds have passed.
            if (fStartupTimer >= 2.0f)
            {
                // Exactly one of the two buttons appears once both cameras succeed: Next when
                // critical alignment is not required, the critical alignment button when it is.
                if (bCenterCameraSuccess == true && bOffsetCameraSuccess == true)
                {
                    if (NextButton != null) { NextButton.SetActive(!API_Table.bCriticalAlignmentRequired); }
                    CriticalAlignmentButton.SetActive(API_Table.bCriticalAlignmentRequired);
                }
                else
                {
                    if (NextButton != null) { NextButton.SetActive(false); }
                    CriticalAlignmentButton.SetActive(false);
                }
            }
        }

        if (bCriticalAlignmentCountdown)
        {
            fCriticalAlignmentCountdown -= Time.deltaTime;
            // The cast truncates, so 14.7 seconds left shows as 14.
            CriticalAlginmentLabel.text = ((int)fCriticalAlignmentCountdown).ToString();
        }





    }

    /// <summary>
    /// After 60 seconds, if either camera is still thinking, both are forced to FAIL. Since
    /// fAllowToFailTimer is past 30 by then, the next recheck shows both failures.
    /// </summary>
    IEnumerator Timeout()
    {
        yield return new WaitForSeconds(60.0f);

        if ((API_Table.eOffsetCameraAligned == API_Table.ComponentStates.THINKING || API_Table.eCenterCameraAligned == API_Table.ComponentStates.THINKING))
        {
            API_Table.eOffsetCameraAligned = API_Table.ComponentStates.FAIL;
            API_Table.eCenterCameraAligned = API_Table.ComponentStates.FAIL;
        }
    }

    /// <summary>
    /// Ends the settling window that Update uses to keep every indicator at thinking.
    /// </summary>
    IEnumerator WaitingToCheck()
    {
        yield return new WaitForSeconds(3.0f);
        bWaitingToCheck = false;
    }


    /// <summary>
    /// GameObject.Find only finds active objects, so an active object named EntryPoint must exist
    /// or the GetComponent calls fail. The components are cached after the first lookup, while the
    /// GameObject references are looked up again on each call.
    /// </summary>
    public void EstablishConnections()
    {
        UnityEngine.Debug.Log("Establishing Connection to Entry Point and Logging System");
        EntryPointGO = GameObject.Find("EntryPoint");
        WizardEntryPointGO = GameObject.Find("WizardEntryPoint");

        //Get the logging script.
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogging>();
        }

        //Get the ApogeeComms script.
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }
    }

    public void LeftImagePressed()
    {
        sCurrentLetter = "left";
        CheckAccessCode();
    }

    public void RightImagePressed()
    {
        sCurrentLetter = "right";
        CheckAccessCode();
    }

    public void TitleClicked()
    {
        sCurrentLetter = "title";
        CheckAccessCode();
    }

    /// <summary>
    /// Each tap must match the next expected entry; any mismatch sends the index back to 0 without
    /// counting that tap as a fresh start. So left, right, left, right, title unlocks, but left,
    /// left leaves the index at 0, and the next tap must be left again.
    /// </summary>
    public void CheckAccessCode()
    {
        //Check the recieved letter agains the needed letter. If valid, incriment the index.
        if (sCurrentLetter == sDevMode[index])
        {
            index += 1;
        }
        else
        {
            index = 0;
        }

        //If the length is correct, turn on the dev mode, and show the data.
        if (index == sDevMode.Length)
        {
            UnityEngine.Debug.Log("User has activated Dev Data access.");
            index = 0;
            bDevModeActive = true;
            WizardNavigationSystem.bCriticalAlginmentDevData = true;
            DevModeReadouts.SetActive(true);
            CrosshairsCenterGO.SetActive(true);
            CrosshairsOffsetGO.SetActive(true);
            ColorPicker.SetActive(true);
            CrosshairsCenter.color = ColorWhite;
            CrosshairsOffset.color = ColorWhite;
        }
    }



    //Now we need two sets of functions for the crosshair colors when the critical alignment pane is active.
    public void SetColorWhite()
    {
        // The critical alignment screen has a single crosshair; the other screen tints the center
        // and offset crosshairs together.
        if(WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            CrosshairsCritical.color = ColorWhite;
        }
        else
        {
            CrosshairsCenter.color = ColorWhite;
            CrosshairsOffset.color = ColorWhite;
        }
    }

    public void SetColorRed()
    {
        if (WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            CrosshairsCritical.color = ColorRed;
        }
        else
        {
            CrosshairsCenter.color = ColorRed;
            CrosshairsOffset.color = ColorRed;
        }
    }

    public void SetColorGreen()
    {
        if (WizardNavigationSystem.bCriticalAlignmentScreenActive)
        {
            CrosshairsCritical.color = ColorGreen;
        }
        else
        {
            CrosshairsCenter.color = ColorGreen;
            CrosshairsOffset.color = ColorGreen;
        }
    }

    //The two modes that the Critical Alignment button supports
    public void StartCriticalAlginmentFunction()
    {
        CriticalAlingmentWarning_Manufacturing.SetActive(false);
        CriticalAlingmentWarning_Customer.SetActive(false);
        // The start message goes out before either warning is shown, whichever mode is later
        // picked.
        apogeeComms.SendStartCriticalAlignment();

        //Condition: If the left CTRL Key and the left ALT Key are pressed, run in manufacturing mode.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))
        {
            CriticalAlingmentWarning_Manufacturing.SetActive(true);
        }
        else
        {
            //Run just for the Customer Mode backup.
            CriticalAlingmentWarning_Customer.SetActive(true);
        }


    }

    /// <summary>
    /// Records the chosen mode in API_Table before the shared start steps run.
    /// </summary>
    public void StartCriticalAlingmentFunction_Manufacturing()
    {
        API_Table.bManufacturingMode = true;
        CriticalAlingment();
    }

    public void StartCriticalAlingmentFunction_Customer()
    {
        API_Table.bManufacturingMode = false;
        CriticalAlingment();
    }

    /// <summary>
    /// Swaps the adjust section for the process section, marks alignment active, and starts both
    /// the on-screen countdown and the 15-second wait.
    /// </summary>
    private void CriticalAlingment()
    { 
        CriticalAlingmentWarning_Manufacturing.SetActive(false);
        CriticalAlingmentWarning_Customer.SetActive(false);
        CriticalAlignment_Adjust_Section.SetActive(false);
        CriticalAlignment_Process_Section.SetActive(true);
        API_Table.bCriticalAlignmentActive = true;
        bCriticalAlignmentCountdown = true;
        StartCoroutine(WaitForCriticalAlginment());
    }

    /// <summary>
    /// Backs out of the mode choice, clearing both the mode and active flags so the gains and the
    /// process state go back to normal.
    /// </summary>
    public void CloseCriticalAlingmentWarning()
    {
        API_Table.bManufacturingMode = false;
        API_Table.bCriticalAlignmentActive = false;
        CriticalAlingmentWarning_Manufacturing.SetActive(false);
        CriticalAlingmentWarning_Customer.SetActive(false);
    }

    /// <summary>
    /// The wait is fixed at 15 seconds, matching the countdown's starting value; the result is read
    /// only once, from API_Table, when the wait ends.
    /// </summary>
    IEnumerator WaitForCriticalAlginment()
    {
        WizardNavigationSystem.bCriticalThinkingInProgress = true;
        yield return new WaitForSeconds(15.0f);
        WizardNavigationSystem.bCriticalThinkingInProgress = false;
        bCriticalAlignmentCountdown = false;
        fCriticalAlignmentCountdown = 15.0f;


        if (API_Table.bCriticalAlignmentSuccess)
        {
            // On success the wizard moves on, and the internal camera angles are flagged and sent
            // through apogeeComms.
            WizardNavigationSystemGO.GetComponent<WizardNavigationSystem>().NavigateTo_Step4a();
            API_Table.aCalibrationApogeeSettings.SetInternalCameraAngles = true;
            apogeeComms.SendInternalAngle();
        }
        else
        {
            // On failure the adjust section comes back so the user can rotate and try again, with
            // the internal angle flag cleared.
            API_Table.bCriticalAlignmentActive = false;
            CriticalAlignment_Adjust_Section.SetActive(true);
            CriticalAlignment_Process_Section.SetActive(false);
            API_Table.aCalibrationApogeeSettings.SetInternalCameraAngles = false;
        }
    }




    //Manual adjustment functions, and Auto function calls.

    public void IncreaseCenterCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(true, 1, 10);//send endpoint Id 1(center camera) and UP 10(amount of gain to add), 1 is just for calibration.
    }

    public void DecreaseCenterCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(true, 1, -10);//send endpoint Id 1 and DOWN 10, 1 is just for calibration.
    }

    /// <summary>
    /// The offset camera moves by 5 per press against the center camera's 10, so two offset presses
    /// equal one center press.
    /// </summary>
    public void IncreaseOffsetCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(true, 0, 5);//send endpoint Id 0 and UP 5
        
    }

    public void DecreaseOffsetCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(true, 0, -5);//send endpoint Id 0 and DOWN 5
    }

    public void SendRestartAutoGrayscale()
    {
        // Both states are set back to thinking before the auto adjustment is sent, so the next
        // recheck shows thinking until new states arrive.
        API_Table.eOffsetCameraAligned = API_Table.ComponentStates.THINKING;
        API_Table.eCenterCameraAligned = API_Table.ComponentStates.THINKING;

        apogeeComms.SendAutoGreyscaleAdjustment(true, false); //configure Auto Grey button and send message to apogee app.
    }




}
