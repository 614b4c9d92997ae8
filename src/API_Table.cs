using System.Collections.Generic;
using System.IO;
using Apogee.Settings;
using Assets.Scripts;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// API_Table.cs holds the state that the dashboard, the wizard and ApogeeComms share.
/// It sits on the "Engine" GameObject, whose inspector settings it also carries.
/// </summary>
public class API_Table : MonoBehaviour
{
    // Inspector settings
    public bool ManualVersioning;
    public bool ExternalWizard;
    public bool DisablePOGOAPE;

    /// <summary>
    /// Result of a check that is still pending (THINKING) or has settled. The camera alignment
    /// states start as THINKING, and CalibrationAlignmentCheck shows a pending icon for as long as
    /// they stay that way.
    /// </summary>
    public enum ComponentStates
    {
        THINKING,
        SUCCESS,
        FAIL
    }

    /// <summary>
    /// Progress of a reset to default settings. resetToDefaults starts at NOT_SET.
    /// </summary>
    public enum eResettingToDefaults
    {
        NOT_SET,
        START,
        IN_PROCESS,
        SUCCEEDED,
        FAILED
    }

    /// <summary>
    /// This is a struct, so an element read from apogeeDevices is a copy. To change a field, write
    /// the element back into the list.
    /// </summary>
    public struct ApogeeDevice
    {
        public int iIndex;
        public string sDeviceIP;
        public string sDeviceName;
        public float fTimeSinceLastBroadcast;
    }

    public class ApogeeVersion
    {
        public string Version;
        public bool EnabledProd;
        public bool EnabledQA;
        public string AIDMinVersion;
        public string AIDMaxVersion;
    }

    public class AIDVersion
    {
        public string Version;
        public string FileName;
        /// <summary>
        /// Kept as a double. DownloadAID takes the size as a long for its percentage, so convert it
        /// before passing it.
        /// </summary>
        public double FileSize;
    }

    public class BallData
    {
        public float BallSpeed;
        public float LaunchAngle;
        public float DecentAngle;
        public float LaunchDirection;
        public float BackSpin;
        public float SideSpin;
        public float SpinAxis;
        public float TotalSpin;
    }

    public class ClubData
    {
        public float ClubHeadSpeed;
        public float ClubAngleFace;
        public float ClubAnglePath;
        public float AttackAngle;
        public float SmashFactor;
        /// <summary>
        /// These start empty rather than null, so a new ClubData can be shown or compared without
        /// null checks.
        /// </summary>
        public string ClubType = "";
        public string ClubDetail = "";
    }

    public class SetData
    {
        public bool isBackSpinSet;
        public bool isSideSpinSet;
        public bool SpinAxisSet;
        public bool TotalSpinSet;
    }

    public class ShotData
    {
        /// <summary>
        /// Each ShotData builds its own parts, so the nested objects of a new instance are never
        /// null.
        /// </summary>
        public BallData BallData = new BallData();
        public ClubData ClubData = new ClubData();
        public SetData SetData = new SetData();
    }

    public class HowToVideo
    {
        public string name;
        public string uri;
    }

    // Device
    public static bool bSystemOnline = false;
    /// <summary>
    /// All fields from here on are static: one copy for the whole process, shared by the dashboard,
    /// the wizard and ApogeeComms, and kept across scene loads.
    /// </summary>
    public static bool bApogeeCommsConnected = false;
    public static string sDeviceName = "";
    public static string sDeviceSerial = "";
    public static string sDeviceIP = "";
    public static List<string> lsDeviceIP = new List<string>();
    public static string sFirmwareVer = "N/A";
    public static List<ApogeeDevice> apogeeDevices = new List<ApogeeDevice>();
    public static bool bApogeeDeviceListChanged = false;
    public static bool bDualTee = false;
    public static bool bRightHanded = true;
    public static bool bMic_Online = true;
    public static bool bLaser_Online = true;
    public static bool bRestartApogee = false;
    public static bool bFWNotRelease = false;
    public static bool bArmed = false;
    public static bool bTF3Connected = false;
    public static bool bReceivedAllStatusMessages = false;

    // Health
    public static int iFan1_RPM = 0;
    public static int iFan2_RPM = 0;
    public static int iLeftFan1_RPM = 0;
    public static int iLeftFan2_RPM = 0;
    public static float fTemperatureC_A = 0;
    public static float fTemperatureC_B = 0;
    public static float fLeftTemperatureC_A = 0;
    public static float fLeftTemperatureC_B = 0;
    public static bool bFan1_FailWarning = false;
    public static bool bFan2_FailWarning = false;
    public static bool bTempA_Warning = false;
    public static bool bTempB_Warning = false;
    public static bool bBallCamera_Init = false;
    public static bool bClubCamera_Init = false;
    public static bool bLeftBallCamera_Init = false;
    public static bool bLeftClubCamera_Init = false;
    public static bool bCenterCameraOverheating = false;
    public static bool bOffsetCameraOverheating = false;
    public static bool bLeftCenterCameraOverheating = false;
    public static bool bLeftOffsetCameraOverheating = false;

    // Settings and calibration
    public static ApogeeSettings aApogeeSettings = new ApogeeSettings();
    public static ApogeeSettings aCalibrationApogeeSettings = new ApogeeSettings();
    public static bool bApogeeSettingsReady = false;
    public static bool bRecievedDefaultApogeeSettings = false;
    public static bool bReadDeveloperKitSettings = false;
    public static bool bApplyDeveloperKitSettings = false;
    public static float fClubSpeedAdjustment = 0;
    public static float fClubFaceAngleAdjustment = 0;
    public static float fClubPathAngleAdjustment = 0;
    public static float fBallSpeedAdjustment = 0;
    public static float fLaunchAngleAdjustment = 0;
    public static float fBackSpinAdjustment = 0;
    public static float fSideSpinAdjustment = 0;
    public static bool bNeedsCalibration = false;
    public static bool bRightNeedsCalibration = false;
    public static bool bLeftNeedsCalibration = false;
    public static bool bNeedsCalibrationMessageReceived = false;
    public static bool bSettingsFileMismatch = false;
    public static bool bSettingsFileMismatchRecieved = false;
    public static bool bFirstLaunchCheckCalibrationNeeded = true;
    public static bool bSettingsSaved = false;
    public static eResettingToDefaults resetToDefaults = eResettingToDefaults.NOT_SET;

    // Calibration wizard
    public static bool bInCalibration = false;
    public static bool bInPhysicalCameraCalibration = false;
    public static bool bWizardTimeout = false;
    public static bool bManufacturingMode = false;
    public static bool bAllowAlignmentUpdates = false;
    public static bool bAllowGrayscanUpdates = false;
    public static bool bCameraStreamInitialized = false;
    public static bool bCriticalAlignmentActive = false;
    public static bool bCriticalAlignmentInputActive = false;
    public static bool bCriticalAlignmentRequired = false;
    public static bool bCriticalAlignmentSuccess = false;
    public static bool bGrayscaleRectanglesCalibrationTemplate = false;
    public static bool bLightingCalibrationFinished = false;
    /// <summary>
    /// CalibrationAlignmentCheck.SendRestartAutoGrayscale resets the two alignment states to
    /// THINKING. Its Timeout coroutine sets both to FAIL if either is still THINKING 60 seconds
    /// after the page is enabled.
    /// </summary>
    public static ComponentStates eCenterCameraAligned = ComponentStates.THINKING;
    public static ComponentStates eOffsetCameraAligned = ComponentStates.THINKING;
    public static ComponentStates eCenterCameraLightingState = ComponentStates.THINKING;
    public static ComponentStates eOffsetCameraLightingState = ComponentStates.THINKING;
    public static ComponentStates eBallDetected = ComponentStates.THINKING;
    /// <summary>
    /// -9999 means no value has been received yet. CalibrationAlignmentCheck shows it as "NA".
    /// </summary>
    public static int iCenterGain = -9999;
    public static int iOffsetGain = -9999;
    public static int iBallDiameterCam0 = -9999;
    public static int iBallDiameterCam1 = -9999;
    /// <summary>
    /// These start as 2x2 textures, so CalibrationAlignmentCheck, which assigns them to its
    /// RawImages every frame, has a texture before any camera image arrives.
    /// </summary>
    public static Texture2D txCenterCameraImage = new Texture2D(2, 2);
    public static Texture2D txOffsetCameraImage = new Texture2D(2, 2);
    public static ShotData shotData = new ShotData();
    public static bool bShotDataUpdated = false;

    // Wi-Fi
    public static List<string> AvailableWiFiNetworks = new List<string>();
    public static bool bWiFiCredentialsReceived = false;
    public static bool bWiFiCredentialsSet = false;
    public static bool bWiFiSetValueReturnedFromApogee = false;
    public static bool bUserWiFi_Connected = false;
    public static string sCurrentUserWiFiSSID = "";

    // Firmware and AID updates
    public static Product Apogee = new Product();
    public static string LocalPath = "";
    /// <summary>
    /// Folder for the downloaded firmware package, under the system temp folder. Download.Fetch
    /// deletes it and everything inside before each new download, so nothing else should be kept
    /// here.
    /// </summary>
    public static string sDownloadPath = Path.Combine(Path.GetTempPath(), "AID", "Products", "Apogee", "Package");
    public static string sSelectedFirmware = "";
    public static string sLatestFWVersionProd = "";
    public static string sLatestFWVersionQA = "";
    public static ApogeeVersion avLatestFWVersionProd;
    public static ApogeeVersion avLatestFWVersionQA;
    public static ApogeeVersion avLatestAPOGEEForAID;
    public static List<ApogeeVersion> apogeeVersionsFromManifest = new List<ApogeeVersion>();
    public static List<ApogeeVersion> prodApogeeVersions = new List<ApogeeVersion>();
    public static List<ApogeeVersion> QAApogeeVersions = new List<ApogeeVersion>();
    public static List<string> stringApogeeVersionsProdList = new List<string>();
    public static List<string> stringApogeeVersionsQAList = new List<string>();
    public static bool bFirmwareUpdateAvailable = false;
    public static bool bFirmwareUpdateAvailableCheckDone = false;
    public static bool bAlreadyNotifiedUserOfAvailableUpdate = false;
    public static bool bUpdateMessageNeedsActive = false;
    public static bool bVersionCheckDone = false;
    public static bool bNeedToCheckAIDCompatibility = false;
    public static bool bForcedFWUpdate = false;
    public static bool bFWUpdateInProgress = false;
    public static bool bFWUpdateJustFinished = false;
    public static bool bFirmwareDowngradePossiblyHappened = false;
    public static bool bNeedToCloseFWUpdate = false;
    public static bool bUpdateInProgress = false;
    public static bool bUpdateComplete = false;
    public static bool bUpdateFailed = false;
    public static bool bUpdateRestartApogee = false;
    public static List<AIDVersion> aidVersionsFromManifest = new List<AIDVersion>();
    public static AIDVersion avMaxAIDVersionForApogee;
    public static string sLatestAIDVersion = "";
    public static string sMinAIDForApogee = "";
    public static string sMaxAIDForApogee = "";
    public static bool bCurrentAIDIsLatest = false;
    public static bool bCurrentAIDOverMax = false;
    public static bool bCurrentAIDUnderMin = false;
    public static bool bAIDRequiredMaxIsCurrent = false;
    public static bool bAIDUpdateInProgress = false;
    /// <summary>
    /// Set by DownloadAID's worker thread, and only after a successful download. DownloadAID never
    /// clears it.
    /// </summary>
    public static bool bAIDDownloadComplete = false;
    /// <summary>
    /// Ranges from 0 to 100. DownloadAID's worker thread writes it after every chunk, and it is
    /// reset to 0 when a download starts.
    /// </summary>
    public static double dAIDDownloadPercentage = 0;

    // Logs
    public static bool bFetchLog = false;
    public static bool bIsFetchingLog = false;
    public static bool bApogeeLogsReady = false;
    public static bool bLocalLogsReady = false;
    public static bool bLogsFailed = false;

    // Dashboard
    public static bool bAlreadyPlayedIntroVideo = false;
    public static bool bCloseIntroVideo = false;
    public static string sFailDescription = "";
    public static List<HowToVideo> lListOfVideos = new List<HowToVideo>();

    /// <summary>
    /// Loads the how-to video list from StreamingAssets/HowToVideos.json. A missing file only logs
    /// an error and leaves the list as it was, which is empty at startup. Malformed JSON throws out
    /// of Awake.
    /// </summary>
    void Awake()
    {
        string sVideoListPath = Path.Combine(Application.streamingAssetsPath, "HowToVideos.json");
        if (File.Exists(sVideoListPath))
        {
            lListOfVideos = JsonConvert.DeserializeObject<List<HowToVideo>>(File.ReadAllText(sVideoListPath));
        }
        else
        {
            Debug.LogError("How-to video list not found: " + sVideoListPath);
        }
    }
}
