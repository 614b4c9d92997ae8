/*
 * Runs a calibration step that shows the offset camera's live image and a three-state indicator
 * (thinking, fail, success) while the comms component adjusts greyscale. OnEnable finds the comms
 * component, sets the shared offset-camera lighting state in API_Table to THINKING and starts two
 * coroutines: one marks the step FAIL after 90 seconds, the other holds off sampling for 3
 * seconds. When the grayscale-rectangles template flag is set, Update polls that shared state
 * every 2 seconds through HandleOffsetCameraStepUpdate, which redraws the indicator and shows Next
 * only on SUCCESS. Without that flag, Next is shown straight away. A five-click button sequence
 * turns on developer readouts of greyscale and gain values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Apogee.Comms;
public class CalibrationLightingBallCam : MonoBehaviour
{
    GameObject EntryPointGO;
    GameObject WizardEntryPointGO;
    float fLoadingTimeLimit = 5f;
    private bool bOffsetCameraLoading = true;
    bool bWaitingToCheck = true;

    VSDashboardLogs.VSDashboardLogging VSLogs;
    Apogee.Comms.ApogeeComms apogeeComms;

    public GameObject BackButton;
    public GameObject NextButton;
    
    public AudioClip Audio_Success;
    public AudioClip Audio_Fail;
    public AudioClip Audio_WizardComplete;

    public GameObject OffsetCameraLightThinking;
    public GameObject OffsetCameraLightFail;
    public GameObject OffsetCameraLightSuccess;
    /// <summary>
    /// Last state acted on by HandleOffsetCameraStepUpdate; comparing against it means the
    /// indicator is redrawn only when API_Table.eOffsetCameraLightingState changes.
    /// </summary>
    private API_Table.ComponentStates OffsetCameraLightingStoredState;
    /// <summary>
    /// fRecheckTimer adds up frame time and goes back to 0 each time it passes 2 seconds, which
    /// sets the sampling period in Update.
    /// </summary>
    private float fDeltaTime, fCurrentTime, fLastTime, fRecheckTimer;
    private float fLoadingTimerOffsetCamera;

    public GameObject OffsetCameraFeed;
    public RawImage OffsetCameraImage;
    
    private Texture2D txOffsetTexture;
    
    public GameObject OffsetCameraStatus;

    //dev mode
    string[] sDevMode;
    /// <summary>
    /// index counts how many clicks of the sDevMode sequence have matched in a row, and
    /// sCurrentLetter holds the name of the latest click.
    /// </summary>
    int index = 0;
    string sCurrentLetter;
    public GameObject DevModeReadouts;
    bool bDevModeActive;
    public Text GreyscaleMINData;
    public Text GreyscaleMAXData;
    public Text GainData;
    public Text GainCam0Data;

    private bool bOffsetCameraSuccess;


    /// <summary>
    /// Puts the indicator in the thinking state before the first frame; there is no null check
    /// here, so all three indicator objects must be assigned.
    /// </summary>
    private void Awake()
    {
        OffsetCameraLightThinking.SetActive(true);
        OffsetCameraLightFail.SetActive(false);
        OffsetCameraLightSuccess.SetActive(false);
    }
    // Use this for initialization
    void Start()
    {
        // Start runs once, after the first OnEnable, so dev mode is cleared only on first
        // activation and stays on through later disable and enable cycles.
        bDevModeActive = false;
        if (DevModeReadouts != null)
        {
            DevModeReadouts.SetActive(false);
        }
    }

    void OnEnable()
    {
        // The access code: clicks must arrive in exactly this order; the array is rebuilt and
        // progress is reset on every enable.
        sDevMode = new string[]{"status",
                                "image",
                                "status",
                                "image",
                                "title"};

        index = 0;
        fRecheckTimer = 0f;
        
        StartCoroutine(Timeout());
        StartCoroutine(WaitingToCheck());
        // Must run before the apogeeComms calls below, because on first enable the field is still
        // null until this lookup fills it.
        EstablishConnections();

        // The shared state and the stored copy both start at THINKING, so
        // HandleOffsetCameraStepUpdate changes nothing until the comms side moves the shared state
        // to another value.
        API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.THINKING;
        OffsetCameraLightingStoredState = API_Table.ComponentStates.THINKING;
        apogeeComms.SendAutoGreyscaleAdjustment(true, true);
        
        if (NextButton != null)
        {
            NextButton.SetActive(false);
        }

        if (BackButton != null)
        {
            BackButton.SetActive(true);
        }

        if (OffsetCameraFeed != null)
        {
            OffsetCameraFeed.SetActive(true);
        }

        if (OffsetCameraStatus != null)
        {
            OffsetCameraStatus.SetActive(true);
        }

        if (OffsetCameraLightThinking != null)
        {
            OffsetCameraLightThinking.SetActive(true);
        }

        if (OffsetCameraLightFail != null)
        {
            OffsetCameraLightFail.SetActive(false);
        }

        if (OffsetCameraLightSuccess != null)
        {
            OffsetCameraLightSuccess.SetActive(false);
        }

        // With the rectangles template, the auto greyscale adjustment is sent again with false as
        // its first argument; without it, a manual adjustment with zero values is sent instead.
        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            apogeeComms.SendAutoGreyscaleAdjustment(false, true);
        }
        else
        {
            apogeeComms.SendGreyscaleManualAdjustment(false, 0, 0);
        }
    }
    
    void Update()
    {
        fLastTime = fCurrentTime;
        fCurrentTime = Time.time;
        fDeltaTime = fCurrentTime - fLastTime;
        // The += inside the conditional already adds the delta, and the outer assignment stores
        // the same sum. Once the total reaches fLoadingTimeLimit (5 s), the next line clears the
        // flag and the timer freezes. For example, 4.99 + 0.02 = 5.01 stops at 5.01.
        fLoadingTimerOffsetCamera = bOffsetCameraLoading ? fLoadingTimerOffsetCamera += fDeltaTime : fLoadingTimerOffsetCamera;
        bOffsetCameraLoading = fLoadingTimerOffsetCamera < fLoadingTimeLimit;
        fRecheckTimer = fRecheckTimer + fDeltaTime;

        // Traced from enable at t=0: near t=2 the timer passes 2 while bWaitingToCheck is still
        // true, so the indicator is forced back to thinking. WaitingToCheck clears the flag at
        // t=3, and at the next crossing near t=4 the state is sampled. From then on, any crossing
        // takes the first branch.
        if (API_Table.bGrayscaleRectanglesCalibrationTemplate)
        {
            //Gray may be able to "pass" calibration, but I want to see how it is doing first
            if (!bWaitingToCheck && fRecheckTimer > 2.0f)
            {
                fRecheckTimer = 0f;
                HandleOffsetCameraStepUpdate();  //using this to do regular sampling of the Apogee data
            }
            else
            {
                if (fRecheckTimer > 2.0f)
                {
                    fRecheckTimer = 0f;
                    OffsetCameraLightThinking.SetActive(true);
                    OffsetCameraLightFail.SetActive(false);
                    OffsetCameraLightSuccess.SetActive(false);
                    bOffsetCameraSuccess = false;
                }
            }
        }
        else
        {
            // Without the rectangles template the step is not gated, and Next is shown on every
            // frame.
            NextButton.SetActive(true);
        }

        //must update every frame
        txOffsetTexture = API_Table.txOffsetCameraImage;
        // Reassigned every frame so the RawImage always shows whichever texture API_Table holds
        // now.
        OffsetCameraImage.texture = txOffsetTexture;

        if (bDevModeActive)
        {
            // A reading equal to -9999 is shown as "NA" instead of a number; GainData shows
            // Gain[1] and GainCam0Data shows Gain[0].
            GreyscaleMINData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin.ToString();
            GreyscaleMINData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin.ToString();
            GreyscaleMAXData.text = API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax.ToString();
            GainData.text = API_Table.aCalibrationApogeeSettings.Gain[1] == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.Gain[1].ToString();
            GainCam0Data.text = API_Table.aCalibrationApogeeSettings.Gain[0] == -9999 ? "NA" : API_Table.aCalibrationApogeeSettings.Gain[0].ToString();
        }
    }
    
    /// <summary>
    /// GameObject.Find returns only active objects, so an active object named EntryPoint must
    /// exist. Components are fetched only while their fields are null, so later enables reuse them.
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
        // After 90 seconds, a step still at THINKING is set to FAIL in API_Table. The next sample
        // in HandleOffsetCameraStepUpdate then shows the fail indicator and keeps Next hidden.
        if (API_Table.eOffsetCameraLightingState == API_Table.ComponentStates.THINKING)
        {
            API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.FAIL;
        }
    }

    IEnumerator WaitingToCheck()
    {
        yield return new WaitForSeconds(3f);
        // Until this flag is cleared, Update only resets the indicator and does not sample the
        // shared state.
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
        // Trace: status, image, status, image, title moves index from 1 up to 5, and 5 == Length
        // turns dev mode on and rewinds index. A wrong click drops index to 0 and is not counted
        // as a new first step, so status, status leaves index at 0.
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
    /// Manual adjustments step by 5 in either direction with 0 as the second argument; the
    /// club-camera step uses 1 and 10.
    /// </summary>
    public void IncreaseOffsetCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(false, 0, 5);
    }

    public void DecreaseOffsetCamGain()
    {
        apogeeComms.SendGreyscaleManualAdjustment(false, 0, -5);
    }

    /// <summary>
    /// Setting the shared state back to THINKING makes the next sample see it differ from a stored
    /// SUCCESS or FAIL, so the thinking indicator is redrawn and Next stays hidden until SUCCESS
    /// comes back.
    /// </summary>
    public void SendRestartAutoGrayscale()
    {
        NextButton.SetActive(false);
        API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.THINKING;
        apogeeComms.SendAutoGreyscaleAdjustment(false, true);
    }
    #endregion
    
    #region Other Scripts API's
    private void HandleOffsetCameraStepUpdate()
    {
        //do things when the step's state changes
        if (API_Table.eOffsetCameraLightingState != OffsetCameraLightingStoredState)
        {
            // The new state is recorded first, so each change is acted on once. Any state other
            // than SUCCESS or THINKING, FAIL included, takes the fail branch.
            OffsetCameraLightingStoredState = API_Table.eOffsetCameraLightingState;
            if (API_Table.eOffsetCameraLightingState == API_Table.ComponentStates.SUCCESS)
            {
                OffsetCameraLightThinking.SetActive(false);
                OffsetCameraLightFail.SetActive(false);
                OffsetCameraLightSuccess.SetActive(true);
                bOffsetCameraSuccess = true;
            }
            else if (API_Table.eOffsetCameraLightingState == API_Table.ComponentStates.THINKING)
            {
                OffsetCameraLightThinking.SetActive(true);
                OffsetCameraLightFail.SetActive(false);
                OffsetCameraLightSuccess.SetActive(false);
                bOffsetCameraSuccess = false;
            }
            else
            {
                OffsetCameraLightThinking.SetActive(false);
                OffsetCameraLightFail.SetActive(true);
                OffsetCameraLightSuccess.SetActive(false);
                bOffsetCameraSuccess = false;
            }

            // Next follows the success flag, so it is hidden again if the state later leaves
            // SUCCESS.
            NextButton.SetActive(bOffsetCameraSuccess);
        }
    }
    #endregion
}
