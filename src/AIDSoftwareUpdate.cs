/*
 * Decides whether the running application build fits the connected device's firmware, and drives
 * the full-screen update dialog, the menu update notice and the application download to match.
 * Each frame, Update polls download progress. While the device is connected, a firmware manifest
 * is loaded and no firmware update runs, Update calls CheckFWAIDCompatibility. That call refreshes
 * the application manifest through GetLatestAIDAvailable, compares dotted version strings against
 * the connected firmware's min and max, and calls GetLatestApogeeForCurrentAID. Update then picks
 * a dialog layout from the resulting API_Table flags, and the button handlers feed their choices
 * back into those static flags. UpdateAID must run before RestartAndUpdate or CancelDownload, and
 * cancelling re-arms the check.
 */
using Apogee.Comms;
using Assets.Scripts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VSDashboardLogs;
using static API_Table;
using Path = System.IO.Path;

/// <summary>
/// Unity component whose serialized fields are the panels, buttons and texts it switches. It finds
/// its logger and comms component at run time through EstablishConnections.
/// </summary>
public class AIDSoftwareUpdate : MonoBehaviour
{
    /// <summary>
    /// Single dialog reused for every required and optional prompt; its title, description, buttons
    /// and quit warning are rewritten before each showing.
    /// </summary>
    public GameObject FullScreenUpdater;
    /// <summary>
    /// Menu notice that Update activates whenever the running build is not reported as the latest;
    /// nothing in this class deactivates it.
    /// </summary>
    public GameObject UpdateNotification;
    /// <summary>
    /// Shown by UpdateAID, and hidden again when Update sees completion or CancelDownload runs.
    /// </summary>
    public GameObject DownloadProgress;
    public GameObject DownloadComplete;
    /// <summary>
    /// Opened by UpdateFirmware only when a target firmware entry is known.
    /// </summary>
    public GameObject FirmwareUpdate;
    private GameObject EntryPointGO;
    /// <summary>
    /// Filled by EstablishConnections from the EntryPoint object; most methods here log through it.
    /// </summary>
    private VSDashboardLogging VSLogs;
    private ApogeeComms apogeeComms;
    /// <summary>
    /// Every dialog layout in Update and ElectiveUpdate sets all eight of these buttons and the
    /// toggle explicitly, so no layout inherits visibility from the one shown before it.
    /// </summary>
    public GameObject btnQuit;
    public GameObject btnDownloadCompatibleFW;
    public GameObject btnInstallCompatibleAID;
    public GameObject btnUpdateAID;
    public GameObject btniOSOption;
    public GameObject btnUpdateFirmware;
    public GameObject btnNo;
    public GameObject toggleHideFWUpdateAvailable;
    /// <summary>
    /// Folder the installer is downloaded into, set by UpdateAID and read by RestartAndUpdate; it
    /// stays empty until a download has started.
    /// </summary>
    private string m_sInstallerLocation = "";
    public Text UpdateTitle;
    public Text UpdateDescription;
    public Text quitWarningText;

    /// <summary>
    /// Static so it outlives this component. It is set whenever a required dialog is shown, and
    /// CancelDownload reads and clears it to decide whether to re-run the check.
    /// </summary>
    public static bool bAIDEssentialUpdate = false;

    // Progress Bar
    public Slider ProgressBar;

    /// <summary>
    /// True from UpdateAID until Update sees the completion flag; while set, Update copies the
    /// download percentage into ProgressBar each frame.
    /// </summary>
    bool bIsUpdating = false;
    /// <summary>
    /// Set by any dialog cancel or essential-download cancel. The next required dialog that is not
    /// a rollback prompt then offers Quit with a warning instead of its normal buttons, and clears
    /// this flag.
    /// </summary>
    bool bUserStartedThenCanceledUpdate = false;

    /// <summary>
    /// Created anew on each UpdateAID call; CancelDownload calls Cancel on it, so it must exist by
    /// then.
    /// </summary>
    private Assets.Scripts.DownloadAID aidDownloader;

    /// <summary>
    /// Frame timing used only for the recheck timer. fCurrentTimeSeconds advances only on frames
    /// that pass the connection and manifest gate, so each delta spans any frames where the gate
    /// was closed.
    /// </summary>
    private float fDeltaTimeSeconds = 0.0f;
    private float fCurrentTimeSeconds = 0.0f;
    private float fLastTimeSeconds = 0.0f;

    /// <summary>
    /// Time accumulated across gated frames, compared against 5 seconds to allow passes after the
    /// first.
    /// </summary>
    private float m_fRecheckTimer = 0;
    /// <summary>
    /// False until the first pass runs, which lets that pass run without waiting for the timer.
    /// </summary>
    private bool m_bIsRecheck = false;

    /// <summary>
    /// Set by CheckFWAIDCompatibility when the connected firmware's manifest entry has both a min
    /// and a max; while false, Update re-requests the check instead of showing a dialog.
    /// </summary>
    private bool m_bAcquiredVersionDataFromManifest = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Update download progress
        if (bIsUpdating)
        {
            // The percentage is cast straight into the slider value, so the slider's range must
            // match the scale the percentage uses.
            ProgressBar.value = (float)API_Table.dAIDDownloadPercentage;

            if (API_Table.bAIDDownloadComplete)
            {
                // Stopping polling here keeps the panels from being switched again on every later
                // frame.
                bIsUpdating = false;
                DownloadProgress.SetActive(false);
                DownloadComplete.SetActive(true);
            }
        }

        if (Application.internetReachability != NetworkReachability.NotReachable) //Make sure there's internet
        {
            // The request flag is cleared inside this block, so one pass runs per request;
            // OnEnable, CancelDownload and the fallback branch below set it again.
            if (API_Table.bApogeeCommsConnected && API_Table.bNeedToCheckAIDCompatibility
                && API_Table.apogeeVersionsFromManifest.Count > 0
                && !API_Table.bFWUpdateInProgress)
            {
                // Track delta time
                fLastTimeSeconds = fCurrentTimeSeconds;
                // Delta is measured between gated frames, so time spent with the gate closed still
                // counts toward the recheck timer through the jump in Time.time.
                fCurrentTimeSeconds = Time.time;
                fDeltaTimeSeconds = fCurrentTimeSeconds - fLastTimeSeconds;
                m_fRecheckTimer += fDeltaTimeSeconds;

                // The first pass runs at once; later passes run only once m_fRecheckTimer exceeds
                // 5 seconds.
                if (!m_bIsRecheck || m_fRecheckTimer > 5.0f) // Rechecking on interval of 5 seconds for when updates are released but app hasn't restarted
                {
                    m_bIsRecheck = true;
                    // Set all related compatibility check values to neutral
                    API_Table.bNeedToCheckAIDCompatibility = false;
                    API_Table.bCurrentAIDIsLatest = false;

                    // Get our values
                    CheckFWAIDCompatibility();

                    // Required application update: the build is under the firmware's minimum, or a
                    // rollback may have happened and the build is over the maximum without being
                    // the latest. Example: min 2.1.0 and build 2.0.9 are decided at the second
                    // position, 0 < 1, so bCurrentAIDUnderMin is set and this branch runs.
                    if (API_Table.bCurrentAIDUnderMin || (API_Table.bFirmwareDowngradePossiblyHappened && API_Table.bCurrentAIDOverMax && !API_Table.bCurrentAIDIsLatest))
                    {
                        VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "### Current AID version is under min required version for connected device", true, false);
                        // The rollback layout hides Quit and shows btnDownloadCompatibleFW and
                        // btnUpdateAID, so this dialog offers no way to quit.
                        if (API_Table.bFirmwareDowngradePossiblyHappened)
                        {
                            bAIDEssentialUpdate = true;
                            UpdateTitle.text = "AID DOWNLOAD REQUIRED";
                            UpdateDescription.text = "Firmware rollback complete. A compatible version of the AID will now be downloaded and installed.";
                            API_Table.bUpdateMessageNeedsActive = true;
                            this.btnQuit.SetActive(false);
                            this.btnDownloadCompatibleFW.SetActive(true);
                            this.btnInstallCompatibleAID.SetActive(false);
                            this.btnUpdateAID.SetActive(true);
                            this.btniOSOption.SetActive(false);
                            this.btnUpdateFirmware.SetActive(false);
                            this.btnNo.SetActive(false);
                            this.toggleHideFWUpdateAvailable.SetActive(false);
                            this.quitWarningText.text = "";
                            this.FullScreenUpdater.SetActive(true);
                        }
                        else
                        {
                            bAIDEssentialUpdate = true;
                            UpdateTitle.text = "SOFTWARE DOWNLOAD REQUIRED";
                            UpdateDescription.text = "This version of the APOGEE Intelligent Dashboard is incompatible with your current firmware and requires an update.";
                            API_Table.bUpdateMessageNeedsActive = true;
                            // After a cancel, the dialog offers only Quit and Update AID with a
                            // restart warning; clearing the flag brings the plain layout back the
                            // next time.
                            if (bUserStartedThenCanceledUpdate)
                            {
                                VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "### User cancelled update", false, false);
                                bUserStartedThenCanceledUpdate = false;
                                this.btnQuit.SetActive(true);
                                this.btnDownloadCompatibleFW.SetActive(false);
                                this.btnInstallCompatibleAID.SetActive(false);
                                this.btnUpdateAID.SetActive(true);
                                this.btniOSOption.SetActive(false);
                                this.btnUpdateFirmware.SetActive(false);
                                this.btnNo.SetActive(false);
                                this.toggleHideFWUpdateAvailable.SetActive(false);
                                this.quitWarningText.text = "Update will be required upon restarting the AID";
                                this.FullScreenUpdater.SetActive(true);
                            }
                            else
                            {
                                this.btnQuit.SetActive(false);
                                this.btnDownloadCompatibleFW.SetActive(true);
                                this.btnInstallCompatibleAID.SetActive(false);
                                this.btnUpdateAID.SetActive(true);
                                this.btniOSOption.SetActive(false);
                                this.btnUpdateFirmware.SetActive(false);
                                this.btnNo.SetActive(false);
                                this.toggleHideFWUpdateAvailable.SetActive(false);
                                this.quitWarningText.text = "";
                                this.FullScreenUpdater.SetActive(true);
                            }
                        }
                    }
                    else if (API_Table.bCurrentAIDOverMax && API_Table.bCurrentAIDIsLatest && !API_Table.bAIDRequiredMaxIsCurrent)
                    {
                        if (API_Table.bFirmwareDowngradePossiblyHappened)
                        {
                            bAIDEssentialUpdate = true;
                            UpdateTitle.text = "AID DOWNLOAD REQUIRED";
                            UpdateDescription.text = "Firmware rollback complete. A compatible version of the AID will now be downloaded and installed.";
                            API_Table.bUpdateMessageNeedsActive = true;
                            this.btnQuit.SetActive(false);
                            this.btnDownloadCompatibleFW.SetActive(true);
                            this.btnInstallCompatibleAID.SetActive(false);
                            this.btnUpdateAID.SetActive(true);
                            this.btniOSOption.SetActive(false);
                            this.btnUpdateFirmware.SetActive(false);
                            this.btnNo.SetActive(false);
                            this.toggleHideFWUpdateAvailable.SetActive(false);
                            this.quitWarningText.text = "";
                            this.FullScreenUpdater.SetActive(true);
                        }
                        else
                        {
                            VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "### Current AID version is over max required version for connected device", true, false);
                            bAIDEssentialUpdate = true;
                            UpdateTitle.text = "FIRMWARE DOWNLOAD REQUIRED";
                            UpdateDescription.text = "Your APOGEE launch monitor is not running the newest firmware. Would you like to update now?";
                            API_Table.bUpdateMessageNeedsActive = true;
                            // After a cancel, only Quit and Update Firmware are offered, with the
                            // restart warning.
                            if (bUserStartedThenCanceledUpdate)
                            {
                                VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "### User cancelled update", false, false);
                                bUserStartedThenCanceledUpdate = false;
                                this.btnQuit.SetActive(true);
                                this.btnDownloadCompatibleFW.SetActive(false);
                                this.btnInstallCompatibleAID.SetActive(false);
                                this.btnUpdateAID.SetActive(false);
                                this.btniOSOption.SetActive(false);
                                this.btnUpdateFirmware.SetActive(true);
                                this.btnNo.SetActive(false);
                                this.toggleHideFWUpdateAvailable.SetActive(false);
                                this.quitWarningText.text = "Update will be required upon restarting the AID";
                                this.FullScreenUpdater.SetActive(true);
                            }
                            else
                            {
                                // The plain layout offers btnInstallCompatibleAID next to the
                                // firmware update.
                                this.btnQuit.SetActive(false);
                                this.btnDownloadCompatibleFW.SetActive(false);
                                this.btnInstallCompatibleAID.SetActive(true);
                                this.btnUpdateAID.SetActive(false);
                                this.btniOSOption.SetActive(false);
                                this.btnUpdateFirmware.SetActive(true);
                                this.btnNo.SetActive(false);
                                this.toggleHideFWUpdateAvailable.SetActive(false);
                                this.quitWarningText.text = "";
                                this.FullScreenUpdater.SetActive(true);
                            }
                        }
                    }
                    else if (API_Table.bFirmwareUpdateAvailable && !AIDSettings.bHideFWUpdateAvailableMessage && !API_Table.bAlreadyNotifiedUserOfAvailableUpdate)
                    {
                        VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "### Current AID version is compatible with currently connected device, but there is a firmware update available", true, false);
                        UpdateTitle.text = "FIRMWARE DOWNLOAD AVAILABLE";
                        UpdateDescription.text = "Your APOGEE launch monitor is not running the newest firmware. Would you like to update now?";
                        API_Table.bUpdateMessageNeedsActive = true;
                        this.btnQuit.SetActive(false);
                        this.btnDownloadCompatibleFW.SetActive(false);
                        this.btnInstallCompatibleAID.SetActive(false);
                        this.btnUpdateAID.SetActive(false);
                        this.btniOSOption.SetActive(false);
                        this.btnUpdateFirmware.SetActive(true);
                        // Only this optional layout shows No and the hide toggle.
                        this.btnNo.SetActive(true);
                        this.toggleHideFWUpdateAvailable.SetActive(true);
                        this.quitWarningText.text = "";
                        this.FullScreenUpdater.SetActive(true);
                        API_Table.bAlreadyNotifiedUserOfAvailableUpdate = true;
                    }
                    else
                    {
                        // Without manifest data for the connected firmware, the check is requested
                        // again for a later pass. With data, nothing needs showing, so the message
                        // flag is cleared.
                        if (m_bAcquiredVersionDataFromManifest == false)
                        {
                            API_Table.bNeedToCheckAIDCompatibility = true;
                        }
                        API_Table.bUpdateMessageNeedsActive = (m_bAcquiredVersionDataFromManifest == false) ? true : false;
                    }

                    // Activate NEW UPDATE on menu
                    if (!API_Table.bCurrentAIDIsLatest)
                    {
                        UpdateNotification.SetActive(true);
                    }

                    // Marks a finished pass for other code; OnEnable clears it, and so does
                    // CancelDownload for an essential download.
                    API_Table.bVersionCheckDone = true;
                }
            }
        }
    }

    private void OnEnable()
    {
        // Each enable requests a full check, which runs on the next frame that passes the gate in
        // Update.
        API_Table.bVersionCheckDone = false;
        API_Table.bUpdateMessageNeedsActive = true;
        API_Table.bNeedToCheckAIDCompatibility = true;

        // The toggle is synced from saved settings, so it matches the value
        // SetHideFWUpdateAvailableWarning will write back.
        toggleHideFWUpdateAvailable.GetComponent<Toggle>().isOn = AIDSettings.bHideFWUpdateAvailableMessage;

        // Establish connections
        EstablishConnections();
    }
    public void EstablishConnections()
    {
        // Needs a GameObject named EntryPoint in the scene; lookups are skipped for fields already
        // set, so repeated enables keep existing references.
        EntryPointGO = GameObject.Find("EntryPoint");

        // VSLogsConnection
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogging>();
        }

        // ApogeeComms
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }
    }

    //Called by the menu button
    public void ElectiveUpdate()
    {
        this.VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "User has clicked on the optional AID update notification.", false, false);
        // Only the title is rewritten; the description keeps whatever text Update last set.
        UpdateTitle.text = "SOFTWARE UPDATE AVAILABLE";
        this.btnQuit.SetActive(false);
        this.btnDownloadCompatibleFW.SetActive(false);
        this.btnInstallCompatibleAID.SetActive(false);
        this.btnUpdateAID.SetActive(true);
        this.btniOSOption.SetActive(false);
        this.btnUpdateFirmware.SetActive(false);
        this.btnNo.SetActive(true);
        this.toggleHideFWUpdateAvailable.SetActive(false);
        this.quitWarningText.text = "";
        this.FullScreenUpdater.SetActive(true);
    }

    public void CloseFullscreenUpdate()
    {
        // Hides the dialog without touching any flags, unlike CancelWithoutUpdate, which also
        // clears bUpdateMessageNeedsActive.
        this.VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "User dismissed optional update dialog without updating.", false, false);
        this.FullScreenUpdater.SetActive(false);
    }

    public void UpdateAIDButtonClicked()
    {
        // Saving first writes AIDSettings values to disk, such as the hide-toggle state that
        // SetHideFWUpdateAvailableWarning keeps only in memory.
        AIDSettings.SaveSettingsFile();

        this.VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "Update AID option has been selected", false, false);
        this.FullScreenUpdater.SetActive(false);
        UpdateAID();
    }

    public void UpdateFirmwareButtonClicked()
    {
        AIDSettings.SaveSettingsFile();

        this.VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "Update Firmware option has been selected", false, false);
        this.FullScreenUpdater.SetActive(false);
        UpdateFirmware();
    }

    private void UpdateAID()
    {
        // Downloads the version chosen by CheckFWAIDCompatibility and switches to the progress
        // panel; Update then polls progress until the completion flag is set.
        VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "User has chosen to DOWNLOAD the optional AID update.", false, false);

        // Cleared before starting, so Update does not act on a completion left over from an
        // earlier download.
        API_Table.bAIDDownloadComplete = false;

        string sURL = @"https://updates.example/AID/Release";
        if (API_Table.avMaxAIDVersionForApogee == null) // No entry for the max version in the AID manifest, take the latest AID
        {
            API_Table.avMaxAIDVersionForApogee = API_Table.aidVersionsFromManifest.Find(v => v.Version == API_Table.sLatestAIDVersion);
        }
        // The version string falls back to sLatestAIDVersion when no manifest entry is selected.
        var sVersion = (API_Table.avMaxAIDVersionForApogee != null) ? API_Table.avMaxAIDVersionForApogee.Version : API_Table.sLatestAIDVersion;
        // Example: with a temp path of /tmp/ and version 2.3.0, the installer folder is
        // /tmp/AID/Products/AID/2.3.0, and the download address is the release base followed by
        // /2.3.0.
        m_sInstallerLocation = Path.GetTempPath() + "AID/Products/AID/" + sVersion;
        string sDownloadLocation = sURL + "/" + sVersion;

        // An earlier folder for this version is removed first, so the download starts in an empty
        // location. Only top-level files are deleted, and any failure is swallowed, so the
        // download proceeds either way.
        if (Directory.Exists(m_sInstallerLocation))
        {
            try
            {
                DirectoryInfo installerDirectory = new DirectoryInfo(m_sInstallerLocation);

                foreach (var file in installerDirectory.EnumerateFiles())
                    file.Delete();

                Directory.Delete(m_sInstallerLocation);
            }
            catch (Exception)
            {
                
            }
        }

        // File size and name come from the selected manifest entry, so avMaxAIDVersionForApogee
        // must be non-null here.
        aidDownloader = new Assets.Scripts.DownloadAID((long)API_Table.avMaxAIDVersionForApogee.FileSize, sDownloadLocation, m_sInstallerLocation, API_Table.avMaxAIDVersionForApogee.FileName);
        aidDownloader.Start();

        DownloadProgress.SetActive(true);
        FullScreenUpdater.SetActive(false);
        // bAIDUpdateInProgress is set for other code, and bIsUpdating starts the progress polling
        // in Update.
        API_Table.bAIDUpdateInProgress = true;
        bIsUpdating = true;
    }

    public void CancelButtonClicked()
    {
        VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "A Cancel option has been selected", false, false);
        // Any cancel from the dialog sets this, so the next required dialog offers Quit.
        // CancelWithoutUpdate then clears bUpdateMessageNeedsActive.
        bUserStartedThenCanceledUpdate = true;
        AIDSettings.SaveSettingsFile();
        this.FullScreenUpdater.SetActive(false);
        CancelWithoutUpdate();
    }

    //Called by the restart in the momentary window
    public void RestartAndUpdate()
    {
        // The installer path is rebuilt from m_sInstallerLocation and the selected entry's file
        // name, so this relies on UpdateAID having run earlier in this session with that same
        // entry. Quit follows immediately, without waiting for the installer.
        VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "User restarting to apply AID update.", false, false);
        // restart the AID to begin the install process for the AID update
        var Process = new Process
        {
            StartInfo =
            {
                FileName =  m_sInstallerLocation + "/" + API_Table.avMaxAIDVersionForApogee.FileName
            }
        };
        Process.Start();
        Application.Quit();
    }

    //cancel button clicked while download is in progress
    public void CancelDownload()
    {
        VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "User CANCELLED the AID download.", false, false);
        DownloadProgress.SetActive(false);
        // Requires the downloader created by UpdateAID.
        aidDownloader.Cancel();

        // Essential Update
        if (bAIDEssentialUpdate) // Reset the bool and force to try version checking again
        {
            // Only essential downloads re-arm the check: clearing these flags reopens the gate in
            // Update, and the cancel flag makes the reshown dialog offer Quit.
            bAIDEssentialUpdate = false;
            API_Table.bVersionCheckDone = false;
            API_Table.bNeedToCheckAIDCompatibility = true;

            // Tell program to try checking popups at next skipped popup time
            bUserStartedThenCanceledUpdate = true;
        }
    }

    //Cancel the AID update
    public void CancelWithoutUpdate()
    {
        VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "User has cancelled the optioinal AID update popup.", false, false);
        // bAIDEssentialUpdate and the compatibility flags are left as they are; only the message
        // flag is cleared.
        API_Table.bUpdateMessageNeedsActive = false;
        FullScreenUpdater.SetActive(false);
    }

    //Called when the user chooses to not update the AID when mandatory
    public void QuitWithoutUpdate()
    {
        // Nothing is saved before quitting, unlike the button handlers, which call
        // AIDSettings.SaveSettingsFile.
        VSLogs.Log(VSDashboardLogging.eSeverity.eWarning, "User quit application WITHOUT performing essential update.", false, false);
        // close out of the AID
        Application.Quit();
    }

    //Checks to see if the current AID is compatible with the connected FW version
    //starts the check to see if the currently running AID is the lastest version
    public void CheckFWAIDCompatibility()
    {
        // Sets the latest, under-min and over-max flags, the required-max-is-current flag, the
        // global min and max strings and avMaxAIDVersionForApogee, all for Update to read.
        // Versions are compared as dot-separated integers, position by position, and the first
        // position that differs decides.
        var sAIDVersion = Application.version.ToString();
        var sMinAIDVersionForApogee = "";
        var sMaxAIDVersionForApogee = "";

        // Reset on each call, so a failed lookup on this call shows up in Update even after an
        // earlier success.
        m_bAcquiredVersionDataFromManifest = false;

        // Each pass scans the firmware manifest for the entry whose Version equals the connected
        // firmware and takes that entry's min and max.
        for (int i = 0; i < 10; i++) // Try 10 times
        {
            //Find the appropriate version data from the manifest
            foreach (ApogeeVersion apVers in API_Table.apogeeVersionsFromManifest)
            {
                if (apVers.Version == API_Table.sFirmwareVer)
                {
                    sMinAIDVersionForApogee = apVers.AIDMinVersion;
                    sMaxAIDVersionForApogee = apVers.AIDMaxVersion;
                    break;
                }
            }

            //Check if we can move on
            if (sMinAIDVersionForApogee != "" && sMaxAIDVersionForApogee != "")
            {
                // Both bounds must be non-empty; an entry with either one blank counts as not
                // found.
                m_bAcquiredVersionDataFromManifest = true;
            }
        }

        if (m_bAcquiredVersionDataFromManifest == false)
        {
            //Never interrupt in this case
            API_Table.bCurrentAIDIsLatest = true;
            // With no bounds, the build is reported as latest and in range, so Update falls
            // through to its last branch and requests the check again.
            API_Table.bCurrentAIDOverMax = false;
            API_Table.bCurrentAIDUnderMin = false;
            return;
        }

        // Refreshing here updates sLatestAIDVersion before it replaces a "current" maximum.
        GetLatestAIDAvailable(); //Refresh the AID manifest and the latest AID version

        // Cleared on every call that gets this far; only a "current" max sets it again here.
        API_Table.bAIDRequiredMaxIsCurrent = false;

        // Edge case, read a bit into this function if you haven't already
        if (sMaxAIDVersionForApogee == "current") // If we want the current version, then here is the value
        {
            sMaxAIDVersionForApogee = API_Table.sLatestAIDVersion;
            API_Table.bAIDRequiredMaxIsCurrent = true; // Flag signifying this edge case
        }

        // Globalize for use by other functions
        API_Table.sMinAIDForApogee = sMinAIDVersionForApogee;
        API_Table.sMaxAIDForApogee = sMaxAIDVersionForApogee;


        // If no available connection, sMaxAIDVersionForApogee will be empty
        // THIS IS VERY IMPORTANT, In this scenario, we have no guarantee that we have an AID which is compatible with the firmware version, so we must disable this entire function
        if (API_Table.sMaxAIDForApogee == "")
        {
            // A non-empty max was required above, so this is reached only when the max was
            // "current" and sLatestAIDVersion is empty.
            API_Table.bCurrentAIDIsLatest = true;
            return;
        }

        //Simple checks first, if the version in the manifest is N/A or it matches our version, then its the latest version
        if (API_Table.sLatestAIDVersion == sAIDVersion || API_Table.sLatestAIDVersion == "N/A")
        {
            // "N/A" is what GetLatestAIDAvailable stores for an empty manifest, so an empty
            // manifest never leads to an application update prompt.
            API_Table.bCurrentAIDIsLatest = true;
        }
        else if (sAIDVersion == API_Table.sMaxAIDForApogee) // Next check the max version, if we are at our max, then it is the latest
        {
            API_Table.bCurrentAIDIsLatest = true;
        }
        else
        {
            // This float stuff can be nuts, break this down into pieces
            API_Table.bCurrentAIDIsLatest = false; //Assume we will get an update
            // Both strings need at least one dot; otherwise the check is abandoned and the build
            // is treated as latest and in range.
            if (sAIDVersion != null && sAIDVersion.Contains('.') && API_Table.sMaxAIDForApogee != null && API_Table.sMaxAIDForApogee.Contains('.'))
            {
                //Check versions for difference, if our number is high then we're latest
                var tmpVersionNUMs = sAIDVersion.Split('.');
                var tmpMaxVersionNumbers = API_Table.sMaxAIDForApogee.Split('.');
                // Only the build's own positions are compared; missing max positions and
                // unparsable ones read as 0, since TryParse yields 0 on failure. Example: build
                // 2.3.1 against max 2.2.9 is decided at the second position, 3 > 2, so it counts
                // as latest. Build 2.2 against max 2.2.1 never differs, so it stays not latest.
                for (int i = 0; i < tmpVersionNUMs.Length; i++)
                {
                    int AIDVers = 0;
                    int MaxVers = 0;

                    Int32.TryParse(tmpVersionNUMs[i], out AIDVers);
                    Int32.TryParse((i < tmpMaxVersionNumbers.Length) ? tmpMaxVersionNumbers[i] : "0", out MaxVers);

                    if (AIDVers > MaxVers)
                    {
                        API_Table.bCurrentAIDIsLatest = true; //If something is different, this AID is the latest version, its probably beta so allow it
                        break;
                    }
                    if (AIDVers < MaxVers) // The first number that differs decides
                    {
                        break;
                    }
                }
            }
            else
            {
                VSLogs.Log(VSDashboardLogging.eSeverity.eError, "Issue grabbing versions for compatibility check", false, false);
                API_Table.bCurrentAIDIsLatest = true;
                API_Table.bCurrentAIDOverMax = false;
                API_Table.bCurrentAIDUnderMin = false;
                return;
            }
        }

        //Version checking is done, but are we connected to the firmware yet?
        if (API_Table.bApogeeCommsConnected)
        {
            // Check against our min/max versions, this stuff can get nuts, read carefully
            if (sAIDVersion == API_Table.sMinAIDForApogee || sAIDVersion == API_Table.sMaxAIDForApogee)
            {
                API_Table.bCurrentAIDUnderMin = false; //Must be precisely right, if we are - we set this to false to resolve any lag issues between AID v. FW
                API_Table.bCurrentAIDOverMax = false;
            }
            else // Our version is different but may still be compatible depending on which number we are looking at
            {
                //Check versions for difference, if our number is high then we're latest
                var tmpVersionNUMs = sAIDVersion.Split('.');
                var tmpMinVersionNumbers = API_Table.sMinAIDForApogee.Split('.');
                var tmpMaxVersionNumbers = API_Table.sMaxAIDForApogee.Split('.');

                // Separate decided flags let the min and the max be settled at different
                // positions. A bound the build never differs from across its own positions leaves
                // its flag false, so the build counts as out of range on that side. Example: build
                // 2.4.0 with min 2.1.0 and max 2.3.5 differs from both at the second position: 4 >
                // 1 puts it above the min, but 4 > 3 means not below the max, so
                // bCurrentAIDOverMax becomes true.
                bool bAboveMin = false;
                bool bBelowMax = false;
                bool bMinDecided = false;
                bool bMaxDecided = false;

                for (int i = 0; i < tmpVersionNUMs.Length; i++)
                {
                    int AIDVers = 0;
                    int MinVers = 0;
                    int MaxVers = 0;

                    Int32.TryParse(tmpVersionNUMs[i], out AIDVers);
                    Int32.TryParse((i < tmpMinVersionNumbers.Length) ? tmpMinVersionNumbers[i] : "0", out MinVers);
                    Int32.TryParse((i < tmpMaxVersionNumbers.Length) ? tmpMaxVersionNumbers[i] : "0", out MaxVers);

                    if (!bMinDecided && AIDVers != MinVers) // The first number that differs from the min decides if we are above it
                    {
                        bAboveMin = AIDVers > MinVers;
                        bMinDecided = true;
                    }
                    if (!bMaxDecided && AIDVers != MaxVers) // The first number that differs from the max decides if we are below it
                    {
                        bBelowMax = AIDVers < MaxVers;
                        bMaxDecided = true;
                    }
                }

                // Search results, we are under min or over max now
                API_Table.bCurrentAIDUnderMin = (bAboveMin == true) ? false : true;
                API_Table.bCurrentAIDOverMax = (bBelowMax == true) ? false : true;
            }

            var LatestFW = API_Table.sLatestFWVersionProd;
            // When the max was "current", being over it is dropped if the device already runs the
            // latest production firmware or no firmware update is available.
            if (API_Table.bAIDRequiredMaxIsCurrent == true && API_Table.bCurrentAIDOverMax == true) //Edge case #2
            {
                if (LatestFW == API_Table.sFirmwareVer || API_Table.bFirmwareUpdateAvailable == false) // If we are fully running the latest, it is okay we're on the newest AID, so forget this message
                {
                    API_Table.bCurrentAIDOverMax = false;
                }
            }
            // This call can rewrite bAIDRequiredMaxIsCurrent from its own scan, so Update sees the
            // value that scan leaves.
            GetLatestApogeeForCurrentAID();
        }

        // Selects the manifest entry that UpdateAID will download. If no entry matches,
        // avMaxAIDVersionForApogee keeps its previous value, which may be null.
        string tmpMaxAIDVersion = (sMaxAIDVersionForApogee != "") ? API_Table.sMaxAIDForApogee : API_Table.sLatestAIDVersion;
        for (int i = 0; i < API_Table.aidVersionsFromManifest.Count; i++)
        {
            if (API_Table.aidVersionsFromManifest[i].Version == tmpMaxAIDVersion)
            {
                API_Table.avMaxAIDVersionForApogee = API_Table.aidVersionsFromManifest[i];
                break;
            }
        }
    }

    //Downloads the AID update manifest to check if the current AID is compatible
    public void GetLatestAIDAvailable()
    {
        // Check that we are connected
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Fetches the application manifest into the temp folder and stores both the list and
            // its last entry's version in API_Table. When the download fails or the JSON throws
            // while parsing, the previous values stay in place.
            var fileName = "AIDVersions.manifest";
            string tmpDownURL = @"https://updates.example/AID/Release";
            // Saved under the same temp folder tree that UpdateAID uses for installers.
            string tmpDownFileLocation = Path.GetTempPath() + "AID/Products/AID/" + fileName;
            var DownloadResult = Assets.Scripts.Download.DownloadManifest(new FileDownloader(), tmpDownURL + "/" + fileName, tmpDownFileLocation);

            // The downloader signals success with the exact string "Success"; any other result is
            // treated as a failure.
            if (DownloadResult == "Success" && File.Exists(tmpDownFileLocation))
            {
                try
                {
                    //gets the manifest
                    API_Table.aidVersionsFromManifest = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AIDVersion>>(File.ReadAllText(tmpDownFileLocation));
                    //the last entry of the JSON file is the latest version
                    if (API_Table.aidVersionsFromManifest.Count > 0)
                    {
                        API_Table.sLatestAIDVersion = API_Table.aidVersionsFromManifest[API_Table.aidVersionsFromManifest.Count - 1].Version;
                    }
                    else
                    {
                        API_Table.sLatestAIDVersion = "N/A";
                    }
                }
                catch (Exception e)
                {
                    VSLogs.Log(VSDashboardLogging.eSeverity.eError, "Failed to parse Json.  Exception: " + e.ToString(), false, false);
                }
            }
            else
            {
                VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "Failed to fetch AID Versions from web", true, false);
            }
        }
    }

    // Loop through all versions to find which APOGEE firmware this AID version is compatble for
    public void GetLatestApogeeForCurrentAID()
    {
        // Finds the newest firmware manifest entry whose AID range contains the running build and
        // stores it in avLatestAPOGEEForAID, which UpdateFirmware requires. If the build is
        // already the latest, the newest production firmware entry is used instead.
        if (API_Table.bCurrentAIDIsLatest)
        {
            API_Table.avLatestAPOGEEForAID = API_Table.avLatestFWVersionProd;
            return;
        }

        string[] tmpAIDVersionNUMs = Application.version.ToString().Split('.');
        bool bVersionFound = false;

        // Reset here and set again by any scanned entry with a "current" max; once set, it stays
        // set for the remaining entries in the scan.
        API_Table.bAIDRequiredMaxIsCurrent = false;

        // Walks from the last manifest entry back to the first and stops at the first match. If
        // nothing matches, avLatestAPOGEEForAID keeps its previous value.
        for (int i = API_Table.apogeeVersionsFromManifest.Count; i > 0; i--)
        {
            ApogeeVersion tmpVersion = API_Table.apogeeVersionsFromManifest[i - 1];
            string tmpAIDMinVersion = tmpVersion.AIDMinVersion;
            string tmpAIDMaxVersion = tmpVersion.AIDMaxVersion;

            if (tmpAIDMaxVersion == "current")
            {
                tmpAIDMaxVersion = API_Table.sLatestAIDVersion;
                API_Table.bAIDRequiredMaxIsCurrent = true;
            }

            string[] tmpMinVersionNumbers = tmpAIDMinVersion.Split('.');
            string[] tmpMaxVersionNumbers = tmpAIDMaxVersion.Split('.');
            bool bAboveMin = false;
            bool bBelowMax = false;
            bool bMinDecided = false;
            bool bMaxDecided = false;

            for (int j = 0; j < tmpAIDVersionNUMs.Length; j++)
            {
                int AIDVers = 0;
                int MinVers = 0;
                int MaxVers = 0;
                // Unlike CheckFWAIDCompatibility, the bounds here are inclusive: if every position
                // up to the build's last one is equal, that last position decides with >= and <=.
                // Example: build 2.5.0 with min 2.0.0 and max 2.5.0 settles the min at the second
                // position, 5 > 0. The max is still equal there, and at the last position 0 <= 0
                // puts the build below the max, so the entry matches.
                bool bLastNumber = (j == tmpAIDVersionNUMs.Length - 1);

                Int32.TryParse(tmpAIDVersionNUMs[j], out AIDVers);
                Int32.TryParse((j < tmpMinVersionNumbers.Length) ? tmpMinVersionNumbers[j] : "0", out MinVers);
                Int32.TryParse((j < tmpMaxVersionNumbers.Length) ? tmpMaxVersionNumbers[j] : "0", out MaxVers);
                if (!bMinDecided && (AIDVers != MinVers || bLastNumber)) // The first number that differs decides, all equal is at the min
                {
                    bAboveMin = AIDVers >= MinVers;
                    bMinDecided = true;
                }
                if (!bMaxDecided && (AIDVers != MaxVers || bLastNumber)) // The first number that differs decides, all equal is at the max
                {
                    bBelowMax = AIDVers <= MaxVers;
                    bMaxDecided = true;
                }
                // Tested at every position, so a match is accepted as soon as both bounds are
                // settled in range.
                if (bAboveMin && bBelowMax)
                {
                    //VERSION FOUND
                    API_Table.avLatestAPOGEEForAID = tmpVersion;
                    bVersionFound = true;
                    break;
                }
                else if (bAboveMin && API_Table.bAIDRequiredMaxIsCurrent)
                {
                    API_Table.avLatestAPOGEEForAID = tmpVersion;
                    bVersionFound = true;
                    break;
                }
            }
            if (bVersionFound)
            {
                break;
            }
        }
    }

    private void UpdateFirmware()
    {
        // The forced flag is set even when no target firmware is known, but the panel opens only
        // when GetLatestApogeeForCurrentAID has found one.
        API_Table.bForcedFWUpdate = true;
        if (API_Table.avLatestAPOGEEForAID != null)
        {
            this.FirmwareUpdate.SetActive(true);
        }
    }

    public void SetHideFWUpdateAvailableWarning()
    {
        // Changes only the in-memory setting; it reaches disk when a dialog button handler calls
        // AIDSettings.SaveSettingsFile.
        AIDSettings.bHideFWUpdateAvailableMessage = toggleHideFWUpdateAvailable.GetComponent<Toggle>().isOn;
    }
}
