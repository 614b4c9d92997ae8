/*
 * Runs the center-camera lighting step: it shows that camera's live image and a thinking, fail or
 * success indicator, and enables Next when the shared center-camera state in API_Table reads
 * SUCCESS. OnEnable resets timers and the timeout flag, finds the comms component, then restarts
 * automatic greyscale adjustment through SendRestartAutoGrayscale. Update samples the state every
 * 2 seconds, but only after both a 3-second wait and a 5-second loading period have passed. The
 * 90-second Timeout sets bTimedOut, after which any THINKING state is reported as FAIL. A click
 * sequence unlocks developer readouts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Apogee.Comms;

public class CalibrationLightingClubCam : MonoBehaviour
{
    GameObject EntryPointGO;
    GameObject WizardEntryPointGO;
    float fLoadingTimeLimit = 5f;
    private bool bCenterCameraLoading = true;
    bool bWaitingToCheck = true;

    VSDashboardLogs.VSDashboardLogging VSLogs;
    Apogee.Comms.ApogeeComms apogeeComms;

    public GameObject BackButton;
    public GameObject NextButton;
    
    public AudioClip Audio_Success;
    public AudioClip Audio_Fail;
    public AudioClip Audio_WizardComplete;

    public GameObject CenterCameraLightThinking;
    public GameObject CenterCameraLightFail;
    public GameObject CenterCameraLightSuccess;

    /// <summary>
    /// State from the previous sample; HandleCenterCameraStepUpdate acts only when
    /// API_Table.eCenterCameraLightingState differs from it.
    /// </summary>
    private API_Table.ComponentStates CenterCameraLightingStoredState;
    private float fDeltaTime, fCurrentTime, fLastTime, fRecheckTimer;
    private float fLoadingTimerCenterCamera;

    public GameObject CenterCameraFeed;
    public RawImage CenterCameraImage;
    private Texture2D txCenterTexture;
    public GameObject CenterCameraStatus;

    //dev mode
    string[] sDevMode;
    int index = 0;
    string sCurrentLetter;
    public GameObject DevModeReadouts;
    public GameObject DevModeCenterCamGainAdjust;
    public GameObject RestartAutoGrayscaleButton;
    bool bDevModeActive;
    public Text GreyscaleMINData;
    public Text GreyscaleMAXData;
    public Text GainData;
    public Text GainCam0Data;
    public Text Instructions;

    /// <summary>
    /// Set by Timeout and cleared on enable; while true, the waiting indicator shows fail instead
    /// of thinking, and a THINKING state is rewritten to FAIL.
    /// </summary>
    bool bTimedOut;
    private bool bCenterCameraSuccess;

	void Awake()
    {

	}
    // Use this for initialization
    void Start()
    {
        bDevModeActive = false;
        if (DevModeReadouts != null)
        {
            DevModeReadouts.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Required click order for dev mode; index goes back to 0 on each enable.
        sDevMode = new string[]{"status",
                                "image",
                                "status",
                                "image",
                                "title"};

        index = 0;
        fRecheckTimer = 0f;
        // Seeding fCurrentTime makes the first Update delta measure from enable, not from an
        // earlier frame.
        fCurrentTime = Time.time;
        bTimedOut = false;

        StartCoroutine(Timeout());
        StartCoroutine(WaitingToCheck());
        // Must come before SendRestartAutoGrayscale below, which calls through apogeeComms.
        EstablishConnections();

        API_Table.eCenterCameraLightingState = API_Table.ComponentStates.THINKING;
        CenterCameraLightingStoredState = API_Table.ComponentStates.THINKING;
        // Sets the shared state to THINKING again and requests auto greyscale with both flags
        // false; it also hides Next without a null check.
        SendRestartAutoGrayscale();
        
        if (NextButton != null)
        {
            NextButton.SetActive(false);
        }

        if (BackButton != null)
        {
            BackButton.SetActive(true);
        }

        if (CenterCameraFeed != null)
        {
            CenterCameraFeed.SetActive(true);
        }

        if (CenterCameraStatus != null)
        {
            CenterCameraStatus.SetActive(true);
        }

        if (CenterCameraLightThinking != null)
        {
            CenterCameraLightThinking.SetActive(true);
        }

        if (CenterCameraLightFail != null)
        {
            CenterCameraLightFail.SetActive(false);
        }

        if (CenterCameraLightSuccess != null)
        {
            CenterCameraLightSuccess.SetActive(false);
        }
    }
    
    void Update()
    {
        fLastTime = fCurrentTime;
        fCurrentTime = Time.time;
        fDeltaTime = fCurrentTime - fLastTime;
        // The inner += already stores the sum; accumulation stops at 5 s, when
        // bCenterCameraLoading turns false. For example, 4.99 + 0.02 = 5.01 freezes at 5.01.
        fLoadingTimerCenterCamera = bCenterCameraLoading ? fLoadingTimerCenterCamera += fDeltaTime : fLoadingTimerCenterCamera;
        bCenterCameraLoading = fLoadingTimerCenterCamera < fLoadingTimeLimit;
        fRecheckTimer = fRecheckTimer + fDeltaTime;
        // First enable from t=0: near t=2 the wait is still on, and near t=4 loading is still
        // below 5 s, so both crossings take the else branch. Near t=6, both gates are open and the
        // state is sampled, then every 2 seconds after that.
        if (!bWaitingToCheck && fRecheckTimer > 2.0f && !bCenterCameraLoading)
        {
            // Set to true on every sample, never reset here.
            API_Table.bAllowGrayscanUpdates = true;
            fRecheckTimer = 0f;
            HandleCenterCameraStepUpdate();  //using this to do regular sampling of the Apogee data
        }
        else
        {
            if (fRecheckTimer > 2.0f)
            {
                fRecheckTimer = 0f;
                // Before sampling starts, a timeout shows the fail indicator; otherwise thinking
                // is shown. Next is not changed here.
                if (bTimedOut)
                {
                    CenterCameraLightThinking.SetActive(false);
                    CenterCameraLightFail.SetActive(true);
                    CenterCameraLightSuccess.SetActive(false);
                }
                else
                {
                    CenterCameraLightThinking.SetActive(true);
                    CenterCameraLightFail.SetActive(false);
                    CenterCameraLightSuccess.SetActive(false);
                }
                bCenterCameraSuccess = false;
            }
        }
        

        //must update every frame
        txCenterTexture = API_Table.txCenterCameraImage;
        // Assigned every frame so the feed tracks the texture API_Table holds now.
        CenterCameraImage.texture = txCenterTexture;

        if (bDevModeActive)
        {
            // -9999 is shown as "NA"; Gain[1] feeds GainData and Gain[0] feeds GainCam0Data.
            GreyscaleMINData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin.ToString();
            GreyscaleMINData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin.ToString();
            GreyscaleMAXData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax.ToString();
            GainData.text = API_Table.aCalibrationApogeeSettings.Gain[1] == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.Gain[1].ToString();
            GainCam0Data.text = API_Table.aCalibrationApogeeSettings.Gain[0] == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.Gain[0].ToString();
        }
    }


    
    /// <summary>
    /// Requires an active object named EntryPoint; components already cached from an earlier enable
    /// are kept.
    /// </summary>
    public void EstablishConnections()
    {
        Debug.Log("Establishing Connection to Entry Point and Logging System");
        EntryPointGO = GameObject.Find("EntryPoint");
        WizardEntryPointGO = GameObject.Find("WizardEntryPoint");
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogs.VSDashboardLogging>();
        }
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<Apogee.Comms.ApogeeComms>();
        }
    }

    IEnumerator Timeout()
    {
        //wait X seconds
        yield return new WaitForSeconds(90f);
        // Only a state still THINKING at 90 seconds becomes FAIL, and bTimedOut then makes the
        // change permanent for this enable.
        if (API_Table.eCenterCameraLightingState == API_Table.ComponentStates.THINKING)
        {
            API_Table.eCenterCameraLightingState = API_Table.ComponentStates.FAIL;
            bTimedOut = true;
        }
    }

    IEnumerator WaitingToCheck()
    {
        yield return new WaitForSeconds(3f);
        bWaitingToCheck = false;
    }

    #region Dev Mode Functions
    public void ImageClicked()
    {
        sCurrentLetter = "image";
        CheckAccessCode();
    }

    public void StatusClicked()
    {
        sCurrentLetter = "status";
        CheckAccessCode();
    }

    public void TitleClicked()
    {
        sCurrentLetter = "title";
        CheckAccessCode();
    }

    public void CheckAccessCode()
    {
        // Trace: status, image, status, image, title raises index to 5 == Length and unlocks dev
        // mode. Any wrong click rewinds to 0 without counting as a new start.
        if (sCurrentLetter == sDevMode[index])
        {
            index++;
        }
        else
        {
            index = 0;
        }

        if (index == sDevMode.Length)
        {
            Debug.Log("User has activated Dev Data access.");
            index = 0;
            bDevModeActive = true;
            DevModeReadouts.SetActive(true);
        }
    }

    /// <summary>
    /// Manual steps of plus or minus 10 with second argument 1, where the offset-camera steps use 0
    /// and 5.
    /// </summary>
    public void IncreaseCenterCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(false, 1, 10);
    }

    public void DecreaseCenterCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(false, 1, -10);
    }

    /// <summary>
    /// Also called from OnEnable. A restart after the timeout is still shown as FAIL, because the
    /// next sample rewrites THINKING to FAIL while bTimedOut is set.
    /// </summary>
    public void SendRestartAutoGrayscale()
    {
        NextButton.SetActive(false);
        API_Table.eCenterCameraLightingState = API_Table.ComponentStates.THINKING;
        apogeeComms.SendAutoGreyscaleAdjustment(false, false);
    }
    #endregion

    #region Other Scripts API's
    private void HandleCenterCameraStepUpdate()
    {
        //do things when the step's state changes
        if (API_Table.eCenterCameraLightingState != CenterCameraLightingStoredState)
        {
            CenterCameraLightingStoredState = API_Table.eCenterCameraLightingState;
            // Example after timeout: stored FAIL, restart sets THINKING, and the sample records
            // THINKING but rewrites the shared value to FAIL and draws fail. The next sample sees
            // FAIL differ from stored THINKING and draws fail again.
            if (bTimedOut && API_Table.eCenterCameraLightingState == API_Table.ComponentStates.THINKING)
            {
                API_Table.eCenterCameraLightingState = API_Table.ComponentStates.FAIL;
            }
            //set center lighting button visuals
            if (API_Table.eCenterCameraLightingState == API_Table.ComponentStates.SUCCESS)
            {
                CenterCameraLightThinking.SetActive(false);
                CenterCameraLightFail.SetActive(false);
                CenterCameraLightSuccess.SetActive(true);
                bCenterCameraSuccess = true;
            }
            else if (API_Table.eCenterCameraLightingState == API_Table.ComponentStates.THINKING)
            {
                CenterCameraLightThinking.SetActive(true);
                CenterCameraLightFail.SetActive(false);
                CenterCameraLightSuccess.SetActive(false);
                bCenterCameraSuccess = false;
            }
            else
            {
                CenterCameraLightThinking.SetActive(false);
                CenterCameraLightFail.SetActive(true);
                CenterCameraLightSuccess.SetActive(false);
                bCenterCameraSuccess = false;
            }

            // Next is shown only while the latest handled state is SUCCESS.
            NextButton.SetActive(bCenterCameraSuccess);
        }
    }
    #endregion
}
