/*
 * Runs the Apogee firmware update screen. When enabled, it either starts a forced download of the
 * latest version right away, or fetches the version manifest, fills the dropdown and shows the
 * current firmware beside the latest. Update reacts to changes in API_Table.Apogee.State: it shows
 * the loader while Verifying, remembers Installing so it can confirm completion, and closes on
 * Latest or Error. Choosing a version replaces API_Table.Apogee with a new Product, and DownloadFW
 * then starts or pauses that object's download. Reboots and verification are timed by coroutines,
 * and state is shared through static fields on API_Table and NavigationFunctions.
 */
using UnityEngine;
using UnityEngine.UI;
using Apogee.Comms;
using System.Collections;
using System.IO;
using Assets.Scripts;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Linq;

public class FirmwareUpdate : MonoBehaviour
{
    private GameObject EntryPointGO;
    public GameObject NavigationFunctionsGO;

    /// <summary>
    /// True while the reboot countdown runs; Update only decrements fRebootTime while this is set.
    /// </summary>
    private bool bRebooting = false;
    /// <summary>
    /// Last state seen by Update, so each state change is handled once instead of on every frame.
    /// </summary>
    private ProgramState _prevApogeeState;
    public GameObject RebootTimer;
    public Text RebootTimerText;
    public Text FW_Update_Test_Description;
    public GameObject ConfirmFWOverwriteDialog;
    public GameObject RebootConfirmation;
    public Dropdown FirmwareVersionsDropdown;
    public Button ApplyFirmwareButton;
    /// <summary>
    /// The literal "Loading..." doubles as the marker for an unknown current version, which
    /// DownloadFW checks before it will start a download.
    /// </summary>
    private string sCurrentVerison = "Loading...";

    ApogeeComms apogeeComms;
    /// <summary>
    /// Seconds left on the on-screen reboot countdown; WaitForReboot resets it to 60 when the cycle
    /// ends.
    /// </summary>
    float fRebootTime = 60f;

    /// <summary>
    /// Set on reaching Installing, so that a later Latest shows the completion confirmation once
    /// rather than whenever Latest is seen.
    /// </summary>
    private bool bReadyToConfirm = false;
    /// <summary>
    /// Seconds allowed in Verifying or Installing before the update is marked failed; OnEnable sets
    /// 450 for dual-tee and 300 otherwise.
    /// </summary>
    private float fVerifyTimeoutTime = 300f;
    /// <summary>
    /// Lets DownloadFW proceed while the current version is still "Loading..."; set by a forced
    /// update or by the user's override.
    /// </summary>
    private bool bOverridden = false;
    /// <summary>
    /// Seconds counted in Verifying or Installing, growing by 5 per poll of
    /// CheckTimeoutOfVerifyAndApplyFW.
    /// </summary>
    private float fTotalWaitForVerifyTime = 0f;

    void Start()
    {
        // ApogeeComms lives on the EntryPoint object, which is kept across scene loads.
        EntryPointGO = GameObject.Find("EntryPoint");
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }
    }

    private void OnEnable()
    {
        // Cleared on every enable so an earlier override does not carry into a new visit to this
        // screen.
        bOverridden = false;
        fVerifyTimeoutTime = API_Table.bDualTee ? 450f : 300f;
        // A forced update skips the manifest and dropdown: it takes the version from
        // API_Table.avLatestAPOGEEForAID and downloads at once, with the override set because the
        // current version may still be unknown.
        if (API_Table.bForcedFWUpdate)
        {
            API_Table.bForcedFWUpdate = false;
            API_Table.sSelectedFirmware = API_Table.avLatestAPOGEEForAID.Version;
            UpdateApogeePaths(API_Table.sSelectedFirmware);
            bOverridden = true;
            DownloadFW();
        }
        else
        {
            // Order matters: the manifest fills the version lists that the dropdown and the
            // latest-version text are then built from.
            GetApogeeVersions();
            sCurrentVerison = "Loading...";
            PopulateFirmwareVersions();
            CheckFWVersion();
        }
    }

    void Update()
    {
        if(API_Table.bUpdateRestartApogee)
        {
            API_Table.bUpdateRestartApogee = false;
            RebootSystem();
        }
        // The countdown stops once it reaches zero; the label shows whole seconds cut off, so 59.7
        // shows "59".
        if (bRebooting == true && fRebootTime > 0)
        {
            fRebootTime -= Time.deltaTime;
            RebootTimerText.text = ((int)fRebootTime).ToString();
        }

        // These fixes are for when it firmware was just updated.
        //  Just doing things like pressing the button from here to get the proper state updated after the reboot.
        if (!API_Table.bSystemOnline && sCurrentVerison == "Loading..." && API_Table.Apogee.Download != null && API_Table.Apogee.Download.LocalVersionExists())
        {
            // Runs only while offline, with the version still unknown and a local copy of the
            // selected firmware present; a known firmware version then replaces the "Loading..."
            // placeholder in the description text.
            if (API_Table.sFirmwareVer != "N/A")
            {
                sCurrentVerison = API_Table.sFirmwareVer;
            }
            else
            {
                sCurrentVerison = "Loading...";
            }
            if (FW_Update_Test_Description.text.Contains("Loading..."))
            {
                FW_Update_Test_Description.text = FW_Update_Test_Description.text.Replace("Loading...", sCurrentVerison);
            }
        }


        // Every branch below runs once per state change, not once per frame.
        if (API_Table.Apogee.State != _prevApogeeState)
        {
            _prevApogeeState = API_Table.Apogee.State;

            if (API_Table.Apogee.State == ProgramState.Error)
            {
                // An error, including one set by the verify timeout, drops the loader and marks
                // the update system inactive.
                FirmwareUpdateClose();
            }

            if (API_Table.Apogee.State == ProgramState.Verifying)
            {
                NavigationFunctions.sLoaderTitle = "Verifying and applying firmware";
                NavigationFunctions.sLoaderStatus = "DO NOT POWER DOWN APOGEE";
                NavigationFunctions.bLoading = true;
                // Each entry into Verifying starts a new poll chain from a zero count.
                fTotalWaitForVerifyTime = 0f;
                StartCoroutine(CheckTimeoutOfVerifyAndApplyFW());
            }
            
            if(API_Table.Apogee.State == ProgramState.Installing)
            {
                bReadyToConfirm = true;
            }

            // Latest always closes the loader; the confirmation and completion flags follow only
            // if Installing was seen earlier.
            if (API_Table.Apogee.State == ProgramState.Latest)
            {
                FirmwareUpdateClose();
                if (bReadyToConfirm)
                {
                    NavigationFunctions.sConfirmationTitle = "FIRMWARE UPDATE COMPLETE!";
                    NavigationFunctions.bConfirming = true;
                    bReadyToConfirm = false;
                    API_Table.bFirmwareUpdateAvailable = false;

                    // These flags are published on API_Table for code outside this class; nothing
                    // here reads them.
                    API_Table.bFWUpdateJustFinished = true;
                    API_Table.bFirmwareDowngradePossiblyHappened = true;
                    API_Table.bNeedToCloseFWUpdate = true;
                }
            }

        }
    }
    /// <summary>
    /// Sets API_Table.bRestartApogee, shows the loader and countdown, then waits a fixed 60
    /// seconds; nothing in this class waits for a reply from the hardware.
    /// </summary>
    public void RebootSystem()
    {
        RebootConfirmation.SetActive(false);
        Debug.Log("Rebooting system after FW Update. Counting down for reboot...");
        API_Table.bRestartApogee = true;
        bRebooting = true;
        RebootTimer.SetActive(true);
        NavigationFunctions.bLoading = true;
        NavigationFunctions.sLoaderTitle = "REBOOTING APOGEE HARDWARE";
        NavigationFunctions.sLoaderStatus = "Please wait...";
        StartCoroutine(WaitForReboot());
    }

    public IEnumerator WaitForReboot()
    {
        yield return new WaitForSeconds(60f);
        Debug.Log("60 second REBOOT CYCLE COMPLETE.");
        NavigationFunctions.bLoading = false;
        bRebooting = false;
        RebootTimer.SetActive(false);
        fRebootTime = 60f;
        // If API_Table.bUpdateComplete is set by the end of the wait, the state is forced to
        // Latest, which Update then handles as a state change.
        if(API_Table.bUpdateComplete)
        {
            API_Table.Apogee.State = ProgramState.Latest;
            API_Table.bUpdateInProgress = false;
        }
    }

    /// <summary>
    /// Polls every 5 seconds by starting a fresh copy of itself while the state is Verifying or
    /// Installing. With the 300 second limit, the 60th poll brings the total to 300, which is not
    /// over the limit; the 61st reaches 305 and sets Error. Leaving those states resets the count
    /// and ends the chain.
    /// </summary>
    public IEnumerator CheckTimeoutOfVerifyAndApplyFW()
    {
        yield return new WaitForSeconds(5f);
        if (API_Table.Apogee.State == ProgramState.Verifying || API_Table.Apogee.State == ProgramState.Installing)
        {
            fTotalWaitForVerifyTime += 5f;
            if (fTotalWaitForVerifyTime > fVerifyTimeoutTime)
            {
                // Timeout occurred
                API_Table.bUpdateFailed = true;
                // Update picks up the Error state and closes the loader.
                API_Table.Apogee.State = ProgramState.Error;
            }
            else
            {
                StartCoroutine(CheckTimeoutOfVerifyAndApplyFW());
            }
        }
        else
        {
            fTotalWaitForVerifyTime = 0f;
        }
    }

    /// <summary>
    /// Downloads and parses the manifest only when the network is reachable. Each entry goes into
    /// the production list, the QA list or both, according to its flags. On any failure, or when a
    /// list ends up empty, the string lists are set to a single "N/A".
    /// </summary>
    void GetApogeeVersions()
    {
        bool bSuccess = false;
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            List<API_Table.ApogeeVersion> apogeeVersions = new List<API_Table.ApogeeVersion>() { };

            string manifestName = "ApogeeVersions.manifest";
            string serverPath = "https://firmware-updates.example/apogee_fw";
            string localPath = Path.Combine(Application.persistentDataPath, "AID/Products/Apogee/" + manifestName);
            if (Download.DownloadManifest(new FileDownloader(), serverPath + "/" + manifestName, localPath) == "Success")
            {
                if (File.Exists(localPath))
                {
                    try
                    {
                        List<API_Table.ApogeeVersion> apogeeVs = JsonConvert.DeserializeObject<List<API_Table.ApogeeVersion>>(File.ReadAllText(localPath));
                        // Duplicate entries are dropped before they are sorted into the lists.
                        apogeeVersions = apogeeVs.Distinct().ToList();

                        // The shared lists are cleared only after the JSON parses. A bad file
                        // leaves the ApogeeVersion lists as they were, though the string lists are
                        // still replaced with "N/A" below.
                        API_Table.QAApogeeVersions.Clear();
                        API_Table.prodApogeeVersions.Clear();

                        API_Table.stringApogeeVersionsQAList.Clear();
                        API_Table.stringApogeeVersionsProdList.Clear();
                        foreach (API_Table.ApogeeVersion apogee in apogeeVersions)
                        {
                            if (apogee.EnabledProd)
                            {
                                API_Table.prodApogeeVersions.Add(apogee);
                                API_Table.stringApogeeVersionsProdList.Add(apogee.Version);
                            }
                            if (apogee.EnabledQA)
                            {
                                API_Table.QAApogeeVersions.Add(apogee);
                                API_Table.stringApogeeVersionsQAList.Add(apogee.Version);
                            }
                        }

                        // The last entry in manifest order counts as the latest. With no entries
                        // the string becomes "N/A" while the ApogeeVersion object keeps its
                        // earlier value.
                        if (API_Table.prodApogeeVersions.Count > 0)
                        {
                            API_Table.sLatestFWVersionProd = API_Table.prodApogeeVersions[API_Table.prodApogeeVersions.Count - 1].Version;
                            API_Table.avLatestFWVersionProd = API_Table.prodApogeeVersions[API_Table.prodApogeeVersions.Count - 1];
                        }
                        else
                        {
                            API_Table.sLatestFWVersionProd = "N/A";
                        }
                        if (API_Table.QAApogeeVersions.Count > 0)
                        {
                            API_Table.sLatestFWVersionQA = API_Table.QAApogeeVersions[API_Table.QAApogeeVersions.Count - 1].Version;
                            API_Table.avLatestFWVersionQA = API_Table.QAApogeeVersions[API_Table.QAApogeeVersions.Count - 1];
                        }
                        else
                        {
                            API_Table.sLatestFWVersionQA = "N/A";
                        }
                        
                        bSuccess = true;
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Failed to parse Json.  Exception: " + e);
                    }
                }
                else
                {
                    Debug.Log("Failed to fetch Apogee Versions from web");
                }
            }
            else
            {
                Debug.Log("Failed to fetch Apogee Versions from web");
            }
        }
        // Leaves at least one item in each string list, so CheckFWVersion can index the last
        // element without an empty check.
        if(!bSuccess)
        {
            API_Table.stringApogeeVersionsProdList = new List<string>() { "N/A" };
            API_Table.stringApogeeVersionsQAList = new List<string>() { "N/A" };
        }
        else
        {
            if(API_Table.stringApogeeVersionsProdList.Count <= 0)
                API_Table.stringApogeeVersionsProdList = new List<string>() { "N/A" };
            if (API_Table.stringApogeeVersionsQAList.Count <= 0)
                API_Table.stringApogeeVersionsQAList = new List<string>() { "N/A" };
        }
    }

    /// <summary>
    /// Adds the production versions in reverse so the last, latest entry comes first and is
    /// selected as index 0. For example, ["2.1","2.3"] becomes options "2.3","2.1" with "2.3"
    /// selected.
    /// </summary>
    public void PopulateFirmwareVersions()
    {
        List<string> firmwareListToUse = API_Table.stringApogeeVersionsProdList;
        FirmwareVersionsDropdown.ClearOptions();
        Dropdown.OptionData item = null;

        for (int i = firmwareListToUse.Count; i > 0; i--)
        {
            item = new Dropdown.OptionData(firmwareListToUse[i-1]);
            if(!FirmwareVersionsDropdown.GetComponent<Dropdown>().options.Contains(item))
                FirmwareVersionsDropdown.options.Add(item);
        }
        FirmwareVersionsDropdown.value = 0;
        FirmwareVersionsDropdown.RefreshShownValue();
        // Index 0 is applied by hand because the change listener is only added after it.
        DropdownItemSelected(FirmwareVersionsDropdown);
        FirmwareVersionsDropdown.onValueChanged.AddListener(delegate {
             DropdownItemSelected(FirmwareVersionsDropdown);
        });
    }

    private void DropdownItemSelected(Dropdown FirmwareVersionsDropdown)
    {
        int index = FirmwareVersionsDropdown.value;
        // Whatever text is selected is stored, "N/A" included, and a Product is rebuilt for it.
        API_Table.sSelectedFirmware = FirmwareVersionsDropdown.options[index].text;      
        UpdateApogeePaths(API_Table.sSelectedFirmware);
        Debug.Log("User has chosen to apply " + API_Table.sSelectedFirmware + " firmware.");
    }


    private void UpdateApogeePaths(string firmwareVersion)
    {
        // A fresh Product is built and initialised for the given version, and everything after
        // this, DownloadFW included, works on the new object.
        API_Table.Apogee = new Product()
        {
            DisplayName = "Apogee",
            ServerPath = "https://firmware-updates.example/apogee_fw",
            Version = firmwareVersion,
            TempPath = "AID/Products/Apogee",
            ManifestName = "Apogee.manifest",
            ExeName = "QualeLinApogee.exe",
            LocalPath = API_Table.LocalPath
        };
        API_Table.Apogee.Init("Apogee");
    }
    /// <summary>
    /// The apply button is disabled when the last production entry is "N/A", which
    /// GetApogeeVersions leaves when no production versions loaded. An unknown current version
    /// ("N/A") is shown as "Loading...". For example, the list ["2.1","2.3"] shows "Latest
    /// Firmware: 2.3".
    /// </summary>
    public void CheckFWVersion()
    {
        List<string> firmwareToUse = API_Table.stringApogeeVersionsProdList;
        sCurrentVerison = API_Table.sFirmwareVer;
        sCurrentVerison = (sCurrentVerison == "N/A") ? "Loading..." : sCurrentVerison;
        if (firmwareToUse[firmwareToUse.Count - 1] == "N/A")
        {
            ApplyFirmwareButton.interactable = false;
        }
        else
        {
            ApplyFirmwareButton.interactable = true;
        }
        FW_Update_Test_Description.text = "Current Firmware: " + sCurrentVerison + "\nLatest Firmware: " + firmwareToUse[firmwareToUse.Count - 1];
    }

    public void DownloadFW()
    {
        // The same call starts the download or pauses it while it is downloading. If the current
        // version is unknown and not overridden, it opens the confirmation dialog instead.
        if(sCurrentVerison != "Loading..." || bOverridden)
        {
            UpdateSystem.bUpdateSytemActive = true;
            if (API_Table.Apogee.State != ProgramState.Downloading)
            {
                API_Table.Apogee.Download.Start();
            }
            else
            {
                API_Table.Apogee.Download.Pause();
            }   
        }
        else
        {
            if (sCurrentVerison == "Loading...")
            {
                ConfirmFWOverwriteDialog.SetActive(true);
            }
        }
    }

    public void OverrideUnknownCurrentFW()
    {
        // Sets the override before calling DownloadFW again, so the second call passes the version
        // check.
        bOverridden = true;
        DownloadFW();
        ConfirmFWOverwriteDialog.SetActive(false);
    }

    public void CancelOverrideUnknownCurrentFW()
    {
        ConfirmFWOverwriteDialog.SetActive(false);
    }

    public void FirmwareUpdateClose()
    {
        // Only clears the shared loader and update-system flags; the Apogee state is left
        // unchanged.
        NavigationFunctions.bLoading = false;
        UpdateSystem.bUpdateSytemActive = false;
    }
    public void FactoryResetReminderClose()
    {

    }
}
