/*
 * Drives the dashboard's menu screens and status dialogs by polling static flags every frame.
 * Other code raises flags such as bLoading, bFail or bConfirming, or fields on API_Table, and
 * Update reads them, clears the one-shot ones and shows the matching dialog, warning or loader
 * text on the next frame. Button handlers swap which menu panel is active, mostly after a
 * one-second coroutine delay. They also launch the calibration wizard in-scene or as an external
 * program, and track two hidden button sequences that open developer and build tool panels. On
 * enable it removes tagged wizard entry points, and on quit it deletes submitted log files.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using Newtonsoft.Json;
using System;
using System.IO;


public class NavigationFunctions : MonoBehaviour
{
    public GameObject EngineGO;
    public GameObject CalibrationWarning;
    public GameObject ReleaseCandidateWarning;
    public GameObject FirmwareUpdateWarning;
    public GameObject ApogeeDeviceRender;
    public GameObject Menu_MainMenu;
    public GameObject Menu_StatusMenu;
    public GameObject Menu_ToolsMenu;
    public GameObject Menu_DocumentationMenu;
    public GameObject Menu_SupportMenu;
    public GameObject DevTools = null;
    public GameObject BuildTools = null;
    public GameObject QuitButton;
    public GameObject QuitConfirmation;
    public GameObject ThinkingLoadingAnim;
    public GameObject WizardDialog;
    public GameObject FirmwareUpdateDialog;
    public GameObject IntroVideoWindow;

    /// <summary>
    /// While true, Update shows ThinkingLoadingAnim and copies sLoaderTitle and sLoaderStatus into
    /// the loader texts every frame, so callers can change the statics mid-load.
    /// </summary>
    public static bool bLoading = false;
    public Text txtLoaderTitle;
    public Text txtLoaderStatus;
    public static string sLoaderTitle;
    public static string sLoaderStatus;

    public GameObject ConfirmationDialog;
    /// <summary>
    /// One-shot request: Update clears it and opens ConfirmationDialog titled with
    /// sConfirmationTitle, so the title must be set before or with the flag.
    /// </summary>
    public static bool bConfirming = false;
    public Text txtConfirmationTitle;
    public static string sConfirmationTitle;
    public GameObject BigTick;
    public GameObject BigCross;

    public GameObject FailDialog;
    public Text FailDescription;

    /// <summary>
    /// Update only clears this flag; nothing is shown for it here.
    /// </summary>
    public static bool bSuccess = false;
    /// <summary>
    /// One-shot request: Update clears it and opens FailDialog with API_Table.sFailDescription as
    /// its text.
    /// </summary>
    public static bool bFail = false;

    public GameObject UpdateDialog;

    public GameObject BackToMenuButton;

    /// <summary>
    /// Set true when the status menu opens; nothing in this class sets it back to false.
    /// </summary>
    public static bool bModelActive = false;

    public static string sDeviceName;
    public static string sFullUserSystemSpecs;
    /// <summary>
    /// Expected letter order for the developer tools sequence; index counts how many letters in a
    /// row have matched so far.
    /// </summary>
    string[] sDevMode;
    private int index;
    private string sCurrentLetter;

    /// <summary>
    /// Expected letter order for the build tools sequence, tracked by index_buildtools in the same
    /// way as sDevMode.
    /// </summary>
    string[] sBuildTools;
    private int index_buildtools;
    private string sCurrentLetter_buildtools;

    public CanvasGroup CalibrationWizardButton;
    public GameObject WizardWaitingAnimation;
    /// <summary>
    /// While true, Update leaves the wizard button alone so the disabled look set by
    /// DestroyDuplicateEntryPoints is not overwritten by the online check.
    /// </summary>
    bool bDestroyingEntryPoints = false;

    /// <summary>
    /// Cleared in Update only once every API_Table check it waits on has reported; until then it
    /// stays set.
    /// </summary>
    bool bSettingsFileCheckNeeded = false;

    public GameObject ToolTipDialog;
    /// <summary>
    /// Mirrored to ToolTipDialog's active state every frame, so setting it true opens the tooltip
    /// and false closes it.
    /// </summary>
    public static bool bToolTipActive = false;

    public GameObject AIDUpdateSystem;

    /// <summary>
    /// Resets the screen to the main menu with every other panel and dialog hidden, logs the
    /// machine specs, and decides whether to play the intro video.
    /// </summary>
    void Start()
    {
        UnityEngine.Debug.Log("Apogee Tool Successfully Initialized...");
        ReadSystemSpecs();

        Menu_MainMenu.SetActive(true);
        ApogeeDeviceRender.SetActive(true);

        Menu_StatusMenu.SetActive(false);
        Menu_ToolsMenu.SetActive(false);
        Menu_DocumentationMenu.SetActive(false);
        Menu_SupportMenu.SetActive(false);
        FailDialog.SetActive(false);
        UpdateDialog.SetActive(false);
        WizardDialog.SetActive(false);
        ToolTipDialog.SetActive(false);
        QuitConfirmation.SetActive(false);

        BackToMenuButton.SetActive(false);

        DevTools.SetActive(false);
        BuildTools.SetActive(false);

        // The intro video plays at most once per run, tracked by the static API_Table flag, and
        // not at all when the setting hides it. AIDUpdateSystem stays off while the video shows
        // and is turned on by Update when API_Table.bCloseIntroVideo is raised.
        if ((!AIDSettings.bHideIntroVideo) && !API_Table.bAlreadyPlayedIntroVideo)
        {
            IntroVideoWindow.SetActive(true);
            AIDUpdateSystem.SetActive(false);
            API_Table.bAlreadyPlayedIntroVideo = true;
        }
        else
        {
            IntroVideoWindow.SetActive(false);
            AIDUpdateSystem.SetActive(true);
        }

        // index_buildtools is not reset here; as an int field it starts at zero.
        sDevMode = new string[] { "p", "o", "g", "o", "a", "p", "e" };
        sBuildTools = new string[] { "a", "b", "c", "d" };
        index = 0;
    }

    /// <summary>
    /// Runs every time the object is enabled, so the entry point cleanup and the wizard timeout
    /// check repeat on each enable.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(DestroyDuplicateEntryPoints());

        // A wizard timeout is turned into a fail request; the FailDialog itself opens on the next
        // Update.
        if (API_Table.bWizardTimeout)
        {
            API_Table.bWizardTimeout = false;
            API_Table.sFailDescription = "Wizard timed out after 30 minutes of inactivity.";
            bFail = true;
        }
    }

    /// <summary>
    /// Disables and dims the calibration wizard button, waits two seconds, destroys every object
    /// tagged WizardEntryPoint, then restores the button. The bDestroyingEntryPoints flag keeps
    /// Update from changing the button during the wait.
    /// </summary>
    IEnumerator DestroyDuplicateEntryPoints()
    {
        bDestroyingEntryPoints = true;

        WizardWaitingAnimation.SetActive(true);
        CalibrationWizardButton.interactable = false;
        CalibrationWizardButton.blocksRaycasts = false;
        CalibrationWizardButton.alpha = 0.4f;

        yield return new WaitForSeconds(2.0f);
        GameObject[] wizardEntryPoints = GameObject.FindGameObjectsWithTag("WizardEntryPoint");
        if (wizardEntryPoints.Length > 0)
        {
            UnityEngine.Debug.Log("Destroying " + wizardEntryPoints.Length + " duplicate Wizard entry point(s).");
            for (int i=0; i < wizardEntryPoints.Length; i++)
                Destroy(wizardEntryPoints[i]);
        }

        WizardWaitingAnimation.SetActive(false);
        CalibrationWizardButton.interactable = true;
        CalibrationWizardButton.blocksRaycasts = true;
        CalibrationWizardButton.alpha = 1.0f;
        // From here Update resumes setting the button from API_Table.bSystemOnline.
        bDestroyingEntryPoints = false;
    }
    void Update()
    {
        // Closing the intro video starts the update system and requests the settings-file check
        // handled further down.
        if (API_Table.bCloseIntroVideo)
        {
            API_Table.bCloseIntroVideo = false;
            IntroVideoWindow.SetActive(false);
            AIDUpdateSystem.SetActive(true);

            bSettingsFileCheckNeeded = true;
        }

        if (API_Table.bApogeeCommsConnected)
        {
            // With two units, the warning text names whichever side needs calibration, or both; if
            // neither does, the text keeps its last value.
            if(API_Table.bDualTee)
            {
                if(API_Table.bRightNeedsCalibration && API_Table.bLeftNeedsCalibration)
                    CalibrationWarning.GetComponentInChildren<Text>(true).text = "DUAL APOGEE IS NOT CALIBRATED";
                else if (API_Table.bRightNeedsCalibration)
                    CalibrationWarning.GetComponentInChildren<Text>(true).text = "RIGHT APOGEE IS NOT CALIBRATED";
                else if (API_Table.bLeftNeedsCalibration)
                    CalibrationWarning.GetComponentInChildren<Text>(true).text = "LEFT APOGEE IS NOT CALIBRATED";
            }

            // The warning shows for either a calibration need or a settings-file mismatch, but
            // only while connected.
            CalibrationWarning.SetActive(API_Table.bNeedsCalibration || API_Table.bSettingsFileMismatch);
            FirmwareUpdateWarning.SetActive(API_Table.bFirmwareUpdateAvailable);
        }
        else
        {
            CalibrationWarning.SetActive(false);
            FirmwareUpdateWarning.SetActive(false);
        }



        if (bSettingsFileCheckNeeded || API_Table.bFirstLaunchCheckCalibrationNeeded)
        {
            // The pending check is considered finished only when all five conditions hold;
            // otherwise both request flags stay set and this test repeats next frame.
            if(API_Table.bVersionCheckDone && !API_Table.bUpdateMessageNeedsActive && API_Table.bFirmwareUpdateAvailableCheckDone && API_Table.bSettingsFileMismatchRecieved && API_Table.bNeedsCalibrationMessageReceived)
            {
                bSettingsFileCheckNeeded = false;
                API_Table.bFirstLaunchCheckCalibrationNeeded = false;
            }
        }

        if (!bLoading)
            ThinkingLoadingAnim.SetActive(false);
        else
        {
            ThinkingLoadingAnim.SetActive(true);
            txtLoaderTitle.text = sLoaderTitle;
            txtLoaderStatus.text = sLoaderStatus;
        }

        if (bSuccess)
        {
            bSuccess = false;
        }

        if (bFail)
        {
            bFail = false;

            FailDialog.SetActive(true);
            FailDescription.text = API_Table.sFailDescription;
        }

        // A failed firmware update becomes a confirmation request, which the block just below
        // displays in this same frame.
        if(API_Table.bUpdateFailed)
        {
            API_Table.bUpdateFailed = false;
            bConfirming = true;
            sConfirmationTitle = "FIRMWARE UPDATE FAILED.  PLEASE CONTACT SUPPORT FOR HELP";
        }

        if(bConfirming)
        {
            bConfirming = false;
            ConfirmationDialog.SetActive(true);
            txtConfirmationTitle.text = sConfirmationTitle;
        }

        // UpdateDialog follows UpdateSystem.bUpdateSytemActive every frame, so showing or hiding
        // it directly elsewhere is undone unless that flag changes too.
        UpdateDialog.SetActive(UpdateSystem.bUpdateSytemActive);
        
        // Outside the cleanup coroutine, the wizard button is usable only while
        // API_Table.bSystemOnline is true; otherwise it is dimmed to 0.4 alpha and ignores clicks.
        if(!bDestroyingEntryPoints)
        {
            if (API_Table.bSystemOnline == false)
            {
                CalibrationWizardButton.interactable = false;
                CalibrationWizardButton.blocksRaycasts = false;
                CalibrationWizardButton.alpha = 0.4f;
            }
            else
            {
                CalibrationWizardButton.interactable = true;
                CalibrationWizardButton.blocksRaycasts = true;
                CalibrationWizardButton.alpha = 1.0f;
            }
        }

        if (bToolTipActive)
            ToolTipDialog.SetActive(true);
        else
            ToolTipDialog.SetActive(false);

        // Lets other code close the firmware update dialog through a flag, cleared after the
        // close.
        if(API_Table.bNeedToCloseFWUpdate)
        {
            CloseFirmwareUpdateDialog();
            API_Table.bNeedToCloseFWUpdate = false;
        }
    }

    /// <summary>
    /// Builds the same spec text twice: once for the log and once stored in sFullUserSystemSpecs
    /// for later use.
    /// </summary>
    void ReadSystemSpecs()
    {
        UnityEngine.Debug.Log("System Name: " + SystemInfo.deviceName +
            "\nDevice Type: " + SystemInfo.deviceType +
            "\nCPU: " + SystemInfo.processorType + " with " + SystemInfo.processorCount + " cores running @ " + SystemInfo.processorFrequency + " MHz" +
            "\nGPU: " + SystemInfo.graphicsDeviceName + " by " + SystemInfo.graphicsDeviceVendor + " with " + SystemInfo.graphicsMemorySize + " MB of on-board memory" +
            "\nRAM: " + SystemInfo.systemMemorySize + " of installed memory" +
            "\nAudio supported: " + SystemInfo.supportsAudio);

        sFullUserSystemSpecs = "System Name: " + SystemInfo.deviceName +
            "\nDevice Type: " + SystemInfo.deviceType +
            "\nCPU: " + SystemInfo.processorType + " with " + SystemInfo.processorCount + " cores running @ " + SystemInfo.processorFrequency + " MHz" +
            "\nGPU: " + SystemInfo.graphicsDeviceName + " by " + SystemInfo.graphicsDeviceVendor + " with " + SystemInfo.graphicsMemorySize + " MB of on-board memory" +
            "\nRAM: " + SystemInfo.systemMemorySize + " of installed memory" +
            "\nAudio supported: " + SystemInfo.supportsAudio;
    }

    /// <summary>
    /// Only hides BigTick after two seconds; the caller shows it and starts this coroutine.
    /// </summary>
    public IEnumerator BigTickAnimation()
    {
        yield return new WaitForSeconds(2.0f);
        BigTick.SetActive(false);
    }

    /// <summary>
    /// Same as BigTickAnimation for BigCross.
    /// </summary>
    public IEnumerator BigCrossAnimation()
    {
        yield return new WaitForSeconds(2.0f);
        BigCross.SetActive(false);
    }

    /// <summary>
    /// When API_Table.ExternalWizard is false, loads scene build index 2. Otherwise it starts the
    /// wizard executable from a fixed install path, or shows WizardDialog if no file exists there.
    /// </summary>
    public void LaunchWizard()
    {
        if (EngineGO.GetComponent<API_Table>().ExternalWizard == false)
        {
            UnityEngine.Debug.Log("Wizard Application Launching from Dashboard...");
            SceneManager.LoadScene(2);
        }
        else
        {
            UnityEngine.Debug.Log("Attampeting to launch Wizard Application Externally...");
            using System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = @"C:/Program Files/QualeLin/Apogee/Apogee Calibration Wizard/Apogee_Wizard.exe";

            if (File.Exists(process.StartInfo.FileName))
            {
                UnityEngine.Debug.Log("Wizard found. Launching...");
                process.Start();
            }
            else
            {
                UnityEngine.Debug.Log("Wizard NOT FOUND in typical location.");
                WizardDialog.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns to the main menu immediately, without the one-second delay the menu openers use.
    /// </summary>
    public void ReturnToMainMenu()
    {
        UnityEngine.Debug.Log("User Navigation to MAIN Menu.");

        Menu_MainMenu.SetActive(true);
        ApogeeDeviceRender.SetActive(true);

        BackToMenuButton.SetActive(false);

        Menu_StatusMenu.SetActive(false);
        Menu_ToolsMenu.SetActive(false);
        Menu_SupportMenu.SetActive(false);
        Menu_DocumentationMenu.SetActive(false);
    }

    /// <summary>
    /// Each press starts its own delayed coroutine, so the panel switches one second after the
    /// click.
    /// </summary>
    public void StatusMenu_pressed()
    {
        StartCoroutine(Start_StatusMenu());
    }

    public void ToolsMenu_Pressed()
    {
        StartCoroutine(Start_ToolsMenu());
    }

    public void DocumentationMenu_Pressed()
    {
        StartCoroutine(Start_DocumentationMenu());
    }

    public void SupportMenu_Pressed()
    {
        StartCoroutine(Start_SupportMenu());
    }

    IEnumerator Start_DocumentationMenu()
    {
        UnityEngine.Debug.Log("DOCUMENTATION Menu Opening...");
        yield return new WaitForSeconds(1.0f);

        ApogeeDeviceRender.SetActive(false);
        Menu_MainMenu.SetActive(false);
        Menu_DocumentationMenu.SetActive(true);

        BackToMenuButton.SetActive(true);
    }

    IEnumerator Start_SupportMenu()
    {
        UnityEngine.Debug.Log("SUPPORT Menu Opening...");
        yield return new WaitForSeconds(1.0f);

        ApogeeDeviceRender.SetActive(false);
        Menu_MainMenu.SetActive(false);
        Menu_SupportMenu.SetActive(true);

        BackToMenuButton.SetActive(true);
    }

    /// <summary>
    /// Unlike the documentation and support openers, this leaves ApogeeDeviceRender visible.
    /// </summary>
    IEnumerator Start_ToolsMenu()
    {
        UnityEngine.Debug.Log("TOOLS Menu Opening...");
        yield return new WaitForSeconds(1.0f);
        
        Menu_MainMenu.SetActive(false);
        Menu_ToolsMenu.SetActive(true);

        BackToMenuButton.SetActive(true);
    }

    /// <summary>
    /// Also leaves ApogeeDeviceRender visible, and sets bModelActive before switching panels.
    /// </summary>
    public IEnumerator Start_StatusMenu()
    {
        UnityEngine.Debug.Log("STATUS Menu Opening...");
        yield return new WaitForSeconds(1.0f);

        bModelActive = true;

        Menu_MainMenu.SetActive(false);
        Menu_StatusMenu.SetActive(true);
        BackToMenuButton.SetActive(true);
    }

    public void OpenQuitConfirmation()
    {
        UnityEngine.Debug.Log("QUIT Confirmation Dialog Opened.");
        QuitConfirmation.SetActive(true);
    }

    /// <summary>
    /// Application.Quit has no effect in the Unity editor; in a build it raises OnApplicationQuit,
    /// which deletes the submitted logs.
    /// </summary>
    public void QuitApplication()
    {
        UnityEngine.Debug.Log("Quit Application Confirmed... QUITTING...");
        Application.Quit();
    }

    public void CancelQuit()
    {
        UnityEngine.Debug.Log("Quit Application Cancelled.");
        QuitConfirmation.SetActive(false);
    }

    /// <summary>
    /// Switches from support straight to documentation; BackToMenuButton keeps whatever state it
    /// had.
    /// </summary>
    public void ShortcutToDocumentation()
    {
        UnityEngine.Debug.Log("User visiting DOCUMENTATION from SUPPORT menu.");

        Menu_SupportMenu.SetActive(false);
        Menu_DocumentationMenu.SetActive(true);
    }

    //ADD ANY NEW BUTTONS FROM BUILD TOOLS AND DEV TOOLS HERE.
    public void A_Pressed()
    {
        // Each letter button stores its letter and advances or resets the developer sequence.
        sCurrentLetter = "a";
        CheckAccessCode();
    }

    public void P_Pressed()
    {
        sCurrentLetter = "p";
        CheckAccessCode();
    }

    public void O_Pressed()
    {
        sCurrentLetter = "o";
        CheckAccessCode();
    }

    public void G_Pressed()
    {
        sCurrentLetter = "g";
        CheckAccessCode();
    }

    public void E_Pressed()
    {
        sCurrentLetter = "e";
        CheckAccessCode();
    }



    /// <summary>
    /// The four build tool buttons stand for the letters a to d of sBuildTools.
    /// </summary>
    public void Connection_Pressed()
    {
        sCurrentLetter_buildtools = "a";
        CheckBuildToolsCode();
    }

    public void Tools_Pressed()
    {
        sCurrentLetter_buildtools = "b";
        CheckBuildToolsCode();
    }

    public void Controls_Pressed()
    {
        sCurrentLetter_buildtools = "c";
        CheckBuildToolsCode();
    }

    public void Model_Pressed()
    {
        sCurrentLetter_buildtools = "d";
        CheckBuildToolsCode();
    }

    /// <summary>
    /// Ignored while API_Table.DisablePOGOAPE is true. A press matching the next expected letter
    /// advances index; any other press resets it to zero, and that press is not counted as a new
    /// start. After all seven letters, index resets and the panel opens.
    /// </summary>
    public void CheckAccessCode()
    {
        if (EngineGO.GetComponent<API_Table>().DisablePOGOAPE == false)
        {
            if (sCurrentLetter == sDevMode[index])
                index++;
            else
                index = 0;

            if (index == sDevMode.Length)
            {
                UnityEngine.Debug.Log("User has activated Dev Mode access.");
                index = 0;
                OpenDevTools();
            }
        }
    }

    /// <summary>
    /// Same matching as CheckAccessCode but with no disable switch. For example, Connection, Tools,
    /// Controls, Model moves index_buildtools to 1, 2, 3 and 4, which equals the length, so it
    /// resets to 0 and BuildTools opens. Connection, Tools, Model resets to 0 on the third press.
    /// </summary>
    public void CheckBuildToolsCode()
    {
        if (sCurrentLetter_buildtools == sBuildTools[index_buildtools])
            index_buildtools++;
        else
            index_buildtools = 0;

        if (index_buildtools == sBuildTools.Length)
        {
            UnityEngine.Debug.Log("User has activated Build Tools access.");
            index_buildtools = 0;
            OpenBuildTools();
        }
    }

    public void OpenDevTools()
    {
        DevTools.SetActive(true);
    }

    public void OpenBuildTools()
    {
        BuildTools.SetActive(true);
    }

    public void CloseDevTools()
    {
        DevTools.SetActive(false);
    }

    public void CloseBuildTools()
    {
        BuildTools.SetActive(false);
    }




    /// <summary>
    /// Deletes the files directly inside the SubmittedLogs folder under persistentDataPath; the
    /// folder itself and any subfolders are left in place.
    /// </summary>
    public void CleanLogPackagesOnExit()
    {
        string sSubmittedLogsDirectory = System.IO.Path.Combine(Application.persistentDataPath + "\\", "SubmittedLogs\\");
        if (System.IO.Directory.Exists(sSubmittedLogsDirectory))
        {
            string[] files = System.IO.Directory.GetFiles(sSubmittedLogsDirectory);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }

    private void OnApplicationQuit()
    {
        CleanLogPackagesOnExit();
    }

    /// <summary>
    /// Besides hiding the dialog, clears a FAILED reset-to-defaults state back to NOT_SET.
    /// </summary>
    public void CloseFailDialog()
    {
        FailDialog.SetActive(false);

        if(API_Table.resetToDefaults == API_Table.eResettingToDefaults.FAILED)
        {
            API_Table.resetToDefaults = API_Table.eResettingToDefaults.NOT_SET;
        }
    }

    /// <summary>
    /// After a firmware update, the wizard is launched automatically if the settings-file result
    /// has arrived and reports a mismatch. If the result has not arrived, a check is requested for
    /// Update instead. In both cases the update-in-progress flag is cleared.
    /// </summary>
    public void CloseConfirmationDialog()
    {
        if(API_Table.bFWUpdateJustFinished)
        {
            API_Table.bFWUpdateJustFinished = false;

            if (API_Table.bSettingsFileMismatchRecieved)
            {
                if (API_Table.bSettingsFileMismatch)
                    LaunchWizard(); // automatically launch wizard to sync settings
            }
            else
                bSettingsFileCheckNeeded = true;

            API_Table.bFWUpdateInProgress = false;
        }

        ConfirmationDialog.SetActive(false);
    }

    public void CloseWizardDialog()
    {
        WizardDialog.SetActive(false);
    }

    public void CloseFirmwareUpdateDialog()
    {
        FirmwareUpdateDialog.SetActive(false);

        UpdateDialog.SetActive(false);
        // Clearing this flag is needed because Update sets UpdateDialog from it every frame and
        // would reopen it.
        UpdateSystem.bUpdateSytemActive = false;
    }
}
