/*
 * Keeps one Unity component that finds an APOGEE device from UDP broadcasts, holds a TCP link to
 * it, polls it for status and turns its JSON replies into fields of the shared API_Table. A
 * background thread started by Init listens for broadcasts and calls StartTcpClient when no link
 * is live; the TcpClient then calls back into HandleReceivedMessage, HandleReceivedBinary and
 * HandleReceivedZipBinary. Update runs each frame, starts the coroutines that message handlers
 * only request by flag, and once per second checks the connection, times out a silent link and
 * queues the next poll request. Binary payloads follow a JSON metadata message that sets how many
 * bytes to expect, and are gathered into an Image or ZipFile until that count reaches zero.
 */
using Apogee;
using Apogee.Comms;
using Apogee.Comms.Messages;
using Apogee.Settings;
using Apogee.Socket;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using VSDashboardLogs;
using static VSDashboardLogs.VSDashboardLogging;
using UnityEngine.Networking;

namespace Apogee.Comms
{
  public class ApogeeComms : MonoBehaviour
  {
    /// <summary>
    /// Frame timing is kept by hand in Update from Time.time; on the first frame fLastTimeSeconds
    /// is 0, so the first delta equals the time since startup.
    /// </summary>
    float fDeltaTimeSeconds;
    float fCurrentTimeSeconds;
    float fLastTimeSeconds;

    public const int GROUP_PORT = 45456;
    public const int APOGEE_PORT = 4387;
    public const string GROUP_IP = "239.255.43.21";
    /// <summary>
    /// Port that the receive socket opened in Init listens on for device broadcasts.
    /// </summary>
    public const int UTILITY_OFFLINE_BROADCAST_PORT = 9909;

    /// <summary>
    /// Static, so the static Send methods and the instance share one connection; it is null until
    /// StartTcpClient runs and again after OnDestroy.
    /// </summary>
    static Apogee.Socket.TcpClient _tcpClient;
    System.Net.Sockets.Socket _broadcastSocket;
    System.Net.Sockets.Socket _offlineBroadcastSocket;
    System.Net.Sockets.Socket _fileTransferSocket;
    
    string sLogLocation = "";
    string _logName = "";
    /// <summary>
    /// Absolute folder that fetched log zips are written to; Start sets it to the ApogeeLogs folder
    /// under sApogeeFilesPath.
    /// </summary>
    string sLogDesitationPath = "";
    bool bCopyLogNow = false;
    bool bTryCopyOnceMore = true;

    /// <summary>
    /// Grows each frame and is reset to 0 on every one-second tick that finds a live link; a new
    /// TcpClient is only started while it exceeds fDisconnectDelayTime, and its starting value of 4
    /// lets the first attempt go ahead at once.
    /// </summary>
    float fDisconnectDelayTimer = 4;
    float fAfterConnectionReleaseMessageTime = 30.0f;

    /// <summary>
    /// After a Reboot request the link is not treated as up again until fShutdownReconnectTimer
    /// passes this many seconds.
    /// </summary>
    float fShutdownReconnectTime = 5;

    /// <summary>
    /// Every 10 seconds the status tick logs a warning when no device is connected;
    /// FetchLatestFWVersionName also waits this long between attempts.
    /// </summary>
    const float fConnectionLogTimeLimit = 10.0f;
    float fConnectionLogTimer = 0;

    /// <summary>
    /// Period, in seconds, of the status tick inside Update that handles connection state and
    /// polling.
    /// </summary>
    const float fUpdateTimeLimit = 1.0f;
    float fUpdateTimer = 0;

    const float fTestCopyTimeLimit = 0.5f;
    float fTestCopyTimer = 0;

    /// <summary>
    /// Minimum time since the last connected tick before StartTcpClient may be called from
    /// ConnectToSpecificDevice or the broadcast thread.
    /// </summary>
    const float fDisconnectDelayTime = 0.02f;

    /// <summary>
    /// IP of the most recent connection attempt; copied to sSuccessfulIPAddress and
    /// API_Table.sDeviceIP once that link is seen as up.
    /// </summary>
    string sStoredIPAddress = "";
    string sSuccessfulIPAddress = "";

    /// <summary>
    /// Seconds since the device was last heard from; ACK, Ping and zip metadata set it to 0, and
    /// senders push it negative to allow a longer quiet spell. When it passes fPingTime the link is
    /// closed.
    /// </summary>
    float fPingTimer = 0;
    const float fPingTime = 30.0f;

    /// <summary>
    /// Counts time while a reset to defaults is IN_PROCESS; after 30 seconds without a reply the
    /// reset is marked FAILED. Each reset reply sets it back to 0.
    /// </summary>
    private float fResetDefaultsTimer = 0;
    private const float fResetDefaultsTime = 30f;

    /// <summary>
    /// Results and arrival flags for a dual-tee reset: the master and the slave reply must both
    /// arrive before the outcome is decided.
    /// </summary>
    bool bSuccessfullyResetMaster = false;
    bool bSuccessfullyResetSlave = false;

    bool bReceivedMasterResetMessage = false;
    bool bReceivedSlaveResetMessage = false;

    /// <summary>
    /// Time since the last image metadata; after 30 seconds without one
    /// API_Table.bCameraStreamInitialized is cleared.
    /// </summary>
    float fCameraStreamingTimer = 0;
    private const float fCameraStreamCheckTime = 30.0f;

    float fAfterConnectionTimer = 0;

    /// <summary>
    /// Set when a Reboot is sent; while it is set the status tick treats the link as down until
    /// fShutdownReconnectTimer exceeds fShutdownReconnectTime.
    /// </summary>
    bool bShutdownWasCalled = false;
    float fShutdownReconnectTimer = 0;
    /// <summary>
    /// Last mic and laser states sent to the device; the status tick sends a Set message only when
    /// API_Table's value differs from these.
    /// </summary>
    bool bMicOnlineStored = true;
    bool bLaserOnlineStored = true;

    /// <summary>
    /// True after the first status tick of a connection has queued the initial requests; used to
    /// detect the connected and disconnected edges.
    /// </summary>
    bool bWasConnected = false;

    /// <summary>
    /// Each is set when its first status reply of the connection arrives and cleared when the link
    /// drops; the four right-side ones together make up API_Table.bReceivedAllStatusMessages.
    /// </summary>
    bool bReceivedFanSpeeds = false;
    bool bReceivedIRTemperatures = false;
    bool bReceivedClubCameraIntialized = false;
    bool bReceivedBallCameraIntialized = false;

    bool bReceivedLeftClubCameraIntialized = false;
    bool bReceivedLeftBallCameraIntialized = false;

    bool bHasConnectedThenSwitchedToWizard = false;
    /// <summary>
    /// Singleton instance, set by the first ApogeeComms to run Start.
    /// </summary>
    public static ApogeeComms _apogeeComms;

    /// <summary>
    /// True from zip metadata until the zip is written or reported as an error; while set, the ping
    /// timer is held at 0 and WaitThenCopyLogs keeps waiting.
    /// </summary>
    bool m_bReceivingZip = false;

    bool bWasInCalibration = false;

    /// <summary>
    /// Steps of the round-robin poll in the status tick; one request is queued per tick and the
    /// switch picks the next step.
    /// </summary>
    enum UpdateParameter
    {
      HOST_NAME,
      IPV4,
      FW_VERSION,
      SERIAL_NUMBER,
      FAN_SPEEDS,
      TEMPERATURES,
      CLUB_CAMERA_STATUS,
      BALL_CAMERA_STATUS,
      APOGEE_SETTINGS,
      RECALIBRATION_NEEDED
    }

    /// <summary>
    /// Count of AlignmentData messages reporting the device not square, held at a maximum of 5; a
    /// square report resets it to 0.
    /// </summary>
    int iFailedMessageCount = 0;
    /// <summary>
    /// Flags for a three-second grace period before alignment may show FAIL: a message handler sets
    /// bStartWaitForAlignmnetToFail, Update starts WaitToAllowAlignmnetToFail, which sets
    /// bTimerForAlignmentFailGoing while waiting and bAlignmentCanFail when done.
    /// </summary>
    bool bTimerForAlignmentFailGoing = false;
    bool bAlignmentCanFail;
    bool bStartWaitForAlignmnetToFail = false;
    /// <summary>
    /// Same grace pattern for lighting: SendToggleGrayscaleScan sets bWaitToAllowGrayScaleToFail,
    /// Update starts the wait unless one is running, and only afterwards does bAllowGrayscaleToFail
    /// let grayscale failures show.
    /// </summary>
    bool bWaitToAllowGrayScaleToFail;
    bool bWaitingToAllowGrayScaleToFail;
    bool bAllowGrayscaleToFail = false;

    bool bFetchingCurrentFWVersion;
    UpdateParameter updateThis;

    bool bFetchingLatestFWVersion;

    /// <summary>
    /// While set, Update queues RequestDefaultApogeeSettings once its timer passes 5 seconds; the
    /// DefaultApogeeSettings reply clears it.
    /// </summary>
    bool bRequestingDefaultApogeeSettings = false;
    float fRequestingDefaultApogeeSettingsTimer = 0;

    /// <summary>
    /// Last computed overheating state per side, kept so a log line is written only when the state
    /// changes.
    /// </summary>
    bool m_bIRsOverheating = false;
    bool m_bLeftIRsOverheating = false;

    VSDashboardLogging logs;

    /// <summary>
    /// File names the device reported missing during an update; Update sends them again through
    /// SendMissedUpdateFiles when m_bRequestMissedFiles is set.
    /// </summary>
    List<string> m_lMissedFilesList;
    bool m_bRequestMissedFiles;
    /// <summary>
    /// Folder paths built in SetupApogeeLogs. Apart from sApogeeFilesPath they are relative and are
    /// resolved against the ApogeeAID folder (primaryLogDirectory), so on disk they sit under a
    /// second ApogeeAID segment.
    /// </summary>
    public static string sApogeeLogFilePath;
    public static string sTempLogFilePath;
    public static string sVSLogFilePath;
    public static string sE6CLogFilePath;
    public static string sSubmittedLogsFilePath;

    public static string logFilePathD;
    public static string sDashboardULogFilePath;


    public static string sCameraOffsetImageFilePath;
    public static string sApogeeFilesPath;
    public static DirectoryInfo primaryLogDirectory;
    private static bool bLogPathsInitialized = false;

    /// <summary>
    /// Set by the ReadyForFWPackage message; Update starts SendFWUpdatePackage and clears it.
    /// </summary>
    bool bStartFWPackageUpload = false;
    /// <summary>
    /// Until a DualTeeStatus reply sets this, the connected tick asks for handedness every 5
    /// seconds, timed by fDualTeeTimer.
    /// </summary>
    bool bHaveReceivedTeeStatus = false;
    float fDualTeeTimer = 0;

    /// <summary>
    /// File name from the latest zip metadata; ZipReadyForEmail uses its last path segment as the
    /// output file name.
    /// </summary>
    string m_sApogeeLogFileName = "";

    /// <summary>
    /// Builds the static log paths once; later calls return early. Being static, it can run without
    /// an instance, and it creates the ApogeeAID folder under Application.persistentDataPath.
    /// Example: sApogeeLogFilePath is ApogeeAID/ApogeeLogs, which CreateSubdirectory on
    /// primaryLogDirectory places at &lt;persistent&gt;/ApogeeAID/ApogeeAID/ApogeeLogs.
    /// </summary>
    public static void SetupApogeeLogs()
    {
      if (bLogPathsInitialized)
      {
        return;
      }
      // Get the persistent data path
      string persistentDataPath = Application.persistentDataPath;

      // Set the paths
      sApogeeFilesPath = Path.Combine(persistentDataPath, "ApogeeAID");
      // CreateSubdirectory creates the folder when it is missing and returns its DirectoryInfo,
      // which later CreateSubdirectory calls use as their root.
      primaryLogDirectory = new DirectoryInfo(persistentDataPath).CreateSubdirectory("ApogeeAID");
      sApogeeLogFilePath = Path.Combine("ApogeeAID", "ApogeeLogs");
      sTempLogFilePath = Path.Combine("ApogeeAID", "tmpLogs");
      sVSLogFilePath = Path.Combine("ApogeeAID", "VSDashboardLogs");
      sE6CLogFilePath = Path.Combine("ApogeeAID", "E6ConnectLogs");
      sSubmittedLogsFilePath = Path.Combine("ApogeeAID", "SubmittedLogs");
      // Only a file name; nothing here joins it to a folder.
      sDashboardULogFilePath = "Player.log";


      sCameraOffsetImageFilePath = Path.Combine("ApogeeAID", "CenterCamera", "Offset_image.png");

      bLogPathsInitialized = true;
    }

    /// <summary>
    /// Takes the logging component from the same GameObject, makes sure the log folder exists,
    /// keeps a single instance, opens the broadcast listener and starts the firmware manifest
    /// fetch.
    /// </summary>
    void Start()
    {
      if (logs == null)
      {
        logs = gameObject.GetComponent(typeof(VSDashboardLogging)) as VSDashboardLogging;
      }
      // Clears any log-fetch flag left set, since no fetch has been requested by this instance
      // yet.
      API_Table.bIsFetchingLog = false;
      // Runs before the singleton check, so a duplicate's GameObject is also kept across scene
      // loads even though its component is then destroyed.
      DontDestroyOnLoad(this.gameObject);
      SetupApogeeLogs();

      // sApogeeLogFilePath is relative, so it is checked under sApogeeFilesPath, the same place
      // CreateSubdirectory puts it.
      if (!Directory.Exists(Path.Combine(sApogeeFilesPath, sApogeeLogFilePath)))
      {
        try
        {
          primaryLogDirectory.CreateSubdirectory(sApogeeLogFilePath);
          logs.Log(VSDashboardLogging.eSeverity.eInformation,
            "ApogeeLogs Directory created");
        }
        catch (Exception e)
        {
          logs.Log(VSDashboardLogging.eSeverity.eError,
            "Create ApogeeLogs Directory failed. Exception: " + e);
        }
      }

      sLogDesitationPath = Path.Combine(sApogeeFilesPath, sApogeeLogFilePath);

      // A second instance removes only itself (the component) and returns before Init, so just one
      // broadcast listener is opened.
      if (_apogeeComms == null)
      {
        _apogeeComms = this;
      }
      else if (_apogeeComms != this)
      {
        Destroy(this);
        return;
      }

      Init();

      updateThis = UpdateParameter.HOST_NAME;

      bMicOnlineStored = true;
      bLaserOnlineStored = true;

      iFailedMessageCount = 0;

      // Skips starting the manifest fetch when one is already marked as running.
      if (!bFetchingLatestFWVersion)
      {
        StartCoroutine(FetchLatestFWVersionName());
      }
    }

    /// <summary>
    /// Handedness last seen; compared each frame so a change in API_Table.bRightHanded is sent to
    /// the device once. It starts true, so a left-handed setting at startup is sent on the first
    /// frame.
    /// </summary>
    bool m_bRightHanded = true;
    /// <summary>
    /// Per-frame driver: starts coroutines that message handlers have requested by flag, advances
    /// all timers by the frame's delta, and once per fUpdateTimeLimit runs the status tick that
    /// manages the link and polls the device.
    /// </summary>
    void Update()
    {
      if (m_bRightHanded != API_Table.bRightHanded)
      {
        SendHandedness(API_Table.bRightHanded);
      }
      m_bRightHanded = API_Table.bRightHanded;

      // A fully assembled image handed over by SendImageToUI is loaded into a texture by a
      // coroutine started here, and the slot is cleared so each image is loaded once.
      if (m_finishedImage != null)
      {
        try
        {
          StartCoroutine(SetCameraImage(m_finishedImage.BinaryData, m_finishedImage.iCameraIndex));
        }
        catch (Exception exception)
        {
          Debug.Log("Failed to Start Coroutine: " + exception);
        }
        m_finishedImage = null;
      }

      // Message handlers only raise these flags; the coroutines themselves are started here from
      // Update.
      if (bStartFWPackageUpload)
      {
        StartCoroutine(SendFWUpdatePackage());
        bStartFWPackageUpload = false;
      }

      if (bStartWaitForAlignmnetToFail)
      {
        bStartWaitForAlignmnetToFail = false;
        StartCoroutine(WaitToAllowAlignmnetToFail());
      }

      // The second check prevents a new wait while one is running; the request stays set and is
      // served after the running wait ends.
      if (bWaitToAllowGrayScaleToFail && !bWaitingToAllowGrayScaleToFail)
      {
        bWaitToAllowGrayScaleToFail = false;
        StartCoroutine(WaitToAllowGrayScaleToFail(3f));
      }

      fLastTimeSeconds = fCurrentTimeSeconds;
      fCurrentTimeSeconds = Time.time;
      fDeltaTimeSeconds = fCurrentTimeSeconds - fLastTimeSeconds;

      fTestCopyTimer += fDeltaTimeSeconds;
      fDualTeeTimer += fDeltaTimeSeconds;

      if (bShutdownWasCalled)
      {
        fShutdownReconnectTimer += fDeltaTimeSeconds;
      }

      fPingTimer += fDeltaTimeSeconds;

      // While a zip is arriving the timeout count is held at 0, so a long transfer cannot trip the
      // ping timeout.
      if (m_bReceivingZip)
      {
        fPingTimer = 0;
      }

      fUpdateTimer += fDeltaTimeSeconds;
      fConnectionLogTimer += fDeltaTimeSeconds;


      fDisconnectDelayTimer += fDeltaTimeSeconds;

      // As the timer is not reset here, once it passes 5 the request is queued again on each frame
      // until the DefaultApogeeSettings reply clears the flag.
      if (bRequestingDefaultApogeeSettings)
      {
        fRequestingDefaultApogeeSettingsTimer += fDeltaTimeSeconds;

        if (fRequestingDefaultApogeeSettingsTimer > 5)
        {
          RequestDefaultApogeeSettings();
        }
      }

      if (m_bRequestMissedFiles)
      {
        m_bRequestMissedFiles = false;
        StartCoroutine(SendMissedUpdateFiles());
      }

      // Streaming is considered stopped when no image metadata arrives for fCameraStreamCheckTime
      // seconds; ParseIncomingImageMetadata resets the timer.
      if (API_Table.bCameraStreamInitialized)
      {
        fCameraStreamingTimer += fDeltaTimeSeconds;
        if (fCameraStreamingTimer > fCameraStreamCheckTime)
        {
          API_Table.bCameraStreamInitialized = false;
        }
      }

      // A reset that gets no reply within 30 seconds of its start, or of the latest reset reply,
      // is marked FAILED.
      if (API_Table.resetToDefaults == API_Table.eResettingToDefaults.IN_PROCESS)
      {
        fResetDefaultsTimer += fDeltaTimeSeconds;

        if (fResetDefaultsTimer > fResetDefaultsTime)
        {
          API_Table.resetToDefaults = API_Table.eResettingToDefaults.FAILED;
        }
      }

      // Status tick, run at most once per frame when a second has built up; the timer is set back
      // to 0, so any time over 1 second is dropped.
      if (fUpdateTimer >= fUpdateTimeLimit)
      {
        fUpdateTimer = 0;

        // Every 10 seconds without a live link, the calibration flag and firmware version are
        // reset and a warning is logged.
        if (fConnectionLogTimer >= fConnectionLogTimeLimit)
        {
          fConnectionLogTimer = 0;
          if (_tcpClient == null || !_tcpClient.Connected)
          {
            API_Table.bNeedsCalibration = false;
            API_Table.sFirmwareVer = "N/A";
            logs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eWarning, "No APOGEE connected", true);
          }
        }


        // Connection edge: on the first tick of a link the device is told whether calibration and
        // physical camera calibration are active. The delay timer is reset on every connected
        // tick.
        if (_tcpClient != null && _tcpClient.Connected)
        {
          if (!bWasConnected)
          {
            fPingTimer = 0;
            logs.Log(eSeverity.eInformation, "APOGEE connected", true);
            SendCalbrating();
            this.PhysicalCameraCalibration(API_Table.bInPhysicalCameraCalibration);
          }
          fDisconnectDelayTimer = 0;
        }
        else if (bWasConnected)
        {
          // Disconnect edge: clears flags that only describe the lost device so stale values do
          // not carry over to the next connection.
          bWasConnected = false;

          logs.Log(eSeverity.eError, "APOGEE has disconnected", true);

          API_Table.bFWNotRelease = false;
          API_Table.bSettingsFileMismatch = false;
          API_Table.bSettingsFileMismatchRecieved = false;
          API_Table.bNeedsCalibrationMessageReceived = false;
          bHaveReceivedTeeStatus = false;
        }

        // The link counts as up only if connected and either no Reboot is pending or the reboot
        // wait has passed; otherwise the else branch clears all device state.
        if (_tcpClient != null && _tcpClient.Connected &&
          (!bShutdownWasCalled || fShutdownReconnectTimer > fShutdownReconnectTime))
        {
          API_Table.bSystemOnline = true;
          API_Table.bApogeeCommsConnected = true;
          bShutdownWasCalled = false;
          string latestFWVersion = API_Table.sLatestFWVersionProd;

          // Keeps asking for the dual-tee status every 5 seconds until a DualTeeStatus reply
          // arrives.
          if(!bHaveReceivedTeeStatus && fDualTeeTimer > 5f)
          {
            fDualTeeTimer = 0;
            RequestHandedness();
          }

          // The firmware comparison waits until both the installed and latest versions are known;
          // the disconnect branch clears bFirmwareUpdateAvailableCheckDone so it runs again on the
          // next connection.
          if (latestFWVersion != "" && API_Table.sFirmwareVer != "N/A" && !API_Table.bFirmwareUpdateAvailableCheckDone)
          {
            if (API_Table.sFirmwareVer == latestFWVersion)
            {
              API_Table.bFirmwareUpdateAvailable = false;
            }
            else
            {
              // Compares dot-separated numbers from the left, treating missing current parts as 0,
              // and stops at the first part that differs. Example: current 1.2.3 and latest 1.3.0
              // give 1=1, then 3>2, so an update is available; current 1.4 and latest 1.3.9 stop
              // at 3<4 with none; current 1.2 and latest 1.2.1 reach 1>0 and report one. A part
              // that is neither a number nor N/A makes int.Parse throw.
              string[] currentVer = API_Table.sFirmwareVer.Split('.');
              string[] latestVer = latestFWVersion.Split('.');
              bool bUpdateAvailable = false;
              for (int idx = 0; idx < latestVer.Length; idx++)
              {
                int iCurrentVer = (idx < currentVer.Length) ? int.Parse(currentVer[idx]) : 0;
                if (latestVer[idx] == "N/A" || int.Parse(latestVer[idx]) > iCurrentVer)
                {
                  bUpdateAvailable = true;
                  break;
                }
                if (int.Parse(latestVer[idx]) < iCurrentVer)
                {
                  break;
                }
              }
              API_Table.bFirmwareUpdateAvailable = bUpdateAvailable;
              API_Table.bUpdateMessageNeedsActive = bUpdateAvailable;
              // These are set only when the strings differ; an exact match sets just
              // bFirmwareUpdateAvailable and leaves the check open, so it repeats on each tick.
              API_Table.bNeedToCheckAIDCompatibility = true;
              API_Table.bFirmwareUpdateAvailableCheckDone = true;
            }
          }

          // Only the right-side status flags count; the left ones are tracked but are not part of
          // this total.
          API_Table.bReceivedAllStatusMessages = bReceivedBallCameraIntialized && bReceivedClubCameraIntialized && bReceivedFanSpeeds && bReceivedIRTemperatures;

          // Silence timeout: closing the client makes the next tick see the link as down and clear
          // device state. Senders that push the timer negative delay this point.
          if (fPingTimer > fPingTime)
          {
            if (_tcpClient != null && _tcpClient.Connected)
            {

              logs.Log(eSeverity.eWarning, "Ping Timer exceeded, assuming Apogee Disconnected and closing TCP Connection.  PingTimer: " + fPingTimer + " Ping Time Limit: " + fPingTime);
              logs.Log(eSeverity.eWarning, "APOGEE connection timed out", true, true);
              _tcpClient.Close();
            }
            fPingTimer = 0;
          }

          // Records this IP as the last good one; during an update the broadcast thread reconnects
          // only to it.
          sSuccessfulIPAddress = sStoredIPAddress;

          API_Table.sDeviceIP = sStoredIPAddress;

          if (API_Table.lsDeviceIP == null)
          {
            API_Table.lsDeviceIP = new List<string>();
          }
          if (!API_Table.lsDeviceIP.Contains(sStoredIPAddress))
          {
            API_Table.lsDeviceIP.Add(sStoredIPAddress);
          }


          // The first tick of a new link queues identity, camera, mic, laser, settings and
          // recalibration requests, then returns so no round-robin request is sent on the same
          // tick.
          if (!bWasConnected)
          {
            _tcpClient.AddMessageToSendQueue(new HostNameRequest());
            _tcpClient.AddMessageToSendQueue(new IPAddressRequest());
            _tcpClient.AddMessageToSendQueue(new SerialNumberRequest());
            _tcpClient.AddMessageToSendQueue(new GetBallCameraStatus());
            _tcpClient.AddMessageToSendQueue(new GetClubCameraStatus());
            _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "MicStatus" });
            _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "LaserStatus" });
            _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RequestApogeeSettings" });
            _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RecalibrationStatus" });

            logs.Log(eSeverity.eInformation, "Apogee connected");
            bWasConnected = true;

            return;
          }
          else if (!API_Table.bInCalibration)
          {
            //In Developer Mode, Read all settings
            if (API_Table.bReadDeveloperKitSettings)
            {
              _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RequestApogeeSettings" });
              API_Table.bReadDeveloperKitSettings = false;
            }
            // Any difference between API_Table and the last sent value is sent, including one
            // caused by a MicOnline or LaserOnline reply, which then echoes the device's own value
            // back to it.
            if (bMicOnlineStored != API_Table.bMic_Online)
            {
              bMicOnlineStored = API_Table.bMic_Online;
              _tcpClient.AddMessageToSendQueue(new SetMicOnlineMessage { Details = bMicOnlineStored });
            }
            if (bLaserOnlineStored != API_Table.bLaser_Online)
            {
              bLaserOnlineStored = API_Table.bLaser_Online;
              _tcpClient.AddMessageToSendQueue(new SetLaserOnlineMessage { Details = bLaserOnlineStored });
            }
            // A requested log fetch starts from an empty destination folder, as RequestLog(false)
            // deletes and recreates it.
            if (API_Table.bFetchLog)
            {
              API_Table.bFetchLog = false;
              API_Table.bIsFetchingLog = true;
              RequestLog(false);
            }
            // Reboot: the message is queued before Disconnect, and bShutdownWasCalled makes the
            // next ticks treat the link as down until the reconnect wait passes.
            if (API_Table.bRestartApogee)
            {
              API_Table.bRestartApogee = false;
              _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "Reboot" });
              bShutdownWasCalled = true;
              _tcpClient.Disconnect();
              API_Table.bApogeeCommsConnected = false;
            }
            // Starting a reset clears the dual-tee reply flags and the timeout, then moves the
            // state to IN_PROCESS so this block runs once per request; an exception while queuing
            // marks it FAILED.
            if(API_Table.resetToDefaults == API_Table.eResettingToDefaults.START)
            {
              bSuccessfullyResetMaster = false;
              bSuccessfullyResetSlave = false;
              bReceivedMasterResetMessage = false;
              bReceivedSlaveResetMessage = false;

              fResetDefaultsTimer = 0;
              try
              {
                ResetDefaultCalibrationSettings resetCalibrationSettings = new ResetDefaultCalibrationSettings();
                _tcpClient.AddMessageToSendQueue(resetCalibrationSettings);
                API_Table.resetToDefaults = API_Table.eResettingToDefaults.IN_PROCESS;
              }
              catch (Exception e)
              {
                API_Table.resetToDefaults = API_Table.eResettingToDefaults.FAILED;
                logs.Log(eSeverity.eError, "Failed to Reset Calibration Settings" + e);
                logs.Log(eSeverity.eError, "Failed to reset calibration settings", true, true);
              }
            }
            if (API_Table.bApplyDeveloperKitSettings)
            {
              API_Table.bApplyDeveloperKitSettings = false;
              ApplyDeveloperToolkitSettings();
            }
            // A missing host name or IP sends the poll straight to the matching step, overriding
            // the round-robin position.
            if (API_Table.sDeviceName == "")
            {
              updateThis = UpdateParameter.HOST_NAME;
            }
            else if (API_Table.lsDeviceIP != null && API_Table.lsDeviceIP.Count < 1)
            {
              updateThis = UpdateParameter.IPV4;
            }

            // Each tick queues at most one request and advances updateThis. With identity complete
            // and settings ready the cycle is FAN_SPEEDS, TEMPERATURES, RECALIBRATION_NEEDED,
            // BALL_CAMERA_STATUS, CLUB_CAMERA_STATUS, so each status is refreshed about every 5
            // seconds.
            switch (updateThis)
            {
              case UpdateParameter.HOST_NAME:
                if (_tcpClient != null && API_Table.sDeviceName == "")
                {
                  _tcpClient.AddMessageToSendQueue(new HostNameRequest());
                }
                // With no IP known yet the IP is fetched next; otherwise the poll moves on to the
                // firmware version.
                if (API_Table.lsDeviceIP != null && API_Table.lsDeviceIP.Count < 1)
                {
                  updateThis = UpdateParameter.IPV4;
                }
                else
                {
                  updateThis = UpdateParameter.FW_VERSION;
                }
                break;
              case UpdateParameter.IPV4:
                if (_tcpClient != null && API_Table.lsDeviceIP != null && API_Table.lsDeviceIP.Count >= 0)
                {
                  _tcpClient.AddMessageToSendQueue(new IPAddressRequest());
                }
                updateThis = UpdateParameter.FW_VERSION;
                break;
              case UpdateParameter.FW_VERSION:
                // N/A marks an unknown firmware version; it is also the value the disconnect
                // branch and the 10-second check reset to.
                if (_tcpClient != null && API_Table.sFirmwareVer == "N/A")
                {
                  _tcpClient.AddMessageToSendQueue(new VersionRequest());
                }
                updateThis = UpdateParameter.SERIAL_NUMBER;
                break;
              case UpdateParameter.SERIAL_NUMBER:
                if (_tcpClient != null && API_Table.sDeviceSerial == "")
                {
                  _tcpClient.AddMessageToSendQueue(new SerialNumberRequest());
                }
                updateThis = UpdateParameter.FAN_SPEEDS;
                break;
              case UpdateParameter.FAN_SPEEDS:
                if (_tcpClient != null)
                {
                  _tcpClient.AddMessageToSendQueue(new FanSpeedsRequest());
                }
                updateThis = UpdateParameter.TEMPERATURES;
                break;
              case UpdateParameter.TEMPERATURES:
                if (_tcpClient != null)
                {
                  _tcpClient.AddMessageToSendQueue(new TemperatureRequest());
                }
                updateThis = UpdateParameter.RECALIBRATION_NEEDED;
                break;
              case UpdateParameter.RECALIBRATION_NEEDED:
                {
                  _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RecalibrationStatus" });
                  updateThis = UpdateParameter.BALL_CAMERA_STATUS;
                  break;
                }
              case UpdateParameter.BALL_CAMERA_STATUS:
                if (_tcpClient != null)
                {
                  _tcpClient.AddMessageToSendQueue(new GetBallCameraStatus());
                }
                updateThis = UpdateParameter.CLUB_CAMERA_STATUS;
                break;
              case UpdateParameter.CLUB_CAMERA_STATUS:
                if (_tcpClient != null)
                {
                  _tcpClient.AddMessageToSendQueue(new GetClubCameraStatus());
                }
                // After the camera status the cycle restarts at HOST_NAME while any identity field
                // is missing, fetches settings once if they are not ready, and otherwise loops
                // back to FAN_SPEEDS.
                if (API_Table.sDeviceName == "" || API_Table.lsDeviceIP.Count < 1 ||
                  API_Table.sFirmwareVer == "N/A" || API_Table.sDeviceSerial == "")
                {
                  updateThis = UpdateParameter.HOST_NAME;
                }
                else if (!API_Table.bApogeeSettingsReady)
                {
                  updateThis = UpdateParameter.APOGEE_SETTINGS;
                }
                else
                {
                  updateThis = UpdateParameter.FAN_SPEEDS;
                }
                break;
              case UpdateParameter.APOGEE_SETTINGS:
                _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RequestApogeeSettings" });
                updateThis = UpdateParameter.FAN_SPEEDS;
                break;
            }
          }
        }
        else
        {
          // Link down or reboot wait pending: forgets everything learned from the device so the
          // next connection starts over with the first-tick requests, and answers any pending log
          // fetch with an error.
          bReceivedIRTemperatures = false;
          bReceivedFanSpeeds = false;
          bReceivedClubCameraIntialized = false;
          bReceivedBallCameraIntialized = false;
          API_Table.bFirmwareUpdateAvailableCheckDone = false;
          API_Table.bAlreadyNotifiedUserOfAvailableUpdate = false;
          API_Table.bApogeeCommsConnected = false;
          API_Table.bSystemOnline = false;
          API_Table.sDeviceName = "";
          API_Table.sDeviceSerial = "";
          if (API_Table.lsDeviceIP != null)
          {
            API_Table.lsDeviceIP.Clear();
          }
          API_Table.sFirmwareVer = "N/A";
          API_Table.iFan1_RPM = 0;
          API_Table.iFan2_RPM = 0;
          API_Table.fTemperatureC_A = 0;
          API_Table.fTemperatureC_B = 0;
          API_Table.bBallCamera_Init = false;
          API_Table.bClubCamera_Init = false;
          API_Table.iLeftFan1_RPM = 0;
          API_Table.iLeftFan2_RPM = 0;
          API_Table.fLeftTemperatureC_A = 0;
          API_Table.fLeftTemperatureC_B = 0;
          API_Table.bLeftBallCamera_Init = false;
          API_Table.bLeftClubCamera_Init = false;
          bWasConnected = false;
          API_Table.bApogeeSettingsReady = false;

          if (API_Table.bFetchLog)
          {
            API_Table.bFetchLog = false;
            logs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eError, "Log Fetch attempted when not connected to APOGEE", true);
          }
          iFailedMessageCount = 0;
        }
      }
    }

    /// <summary>
    /// Closes a live link when the component is destroyed and drops the shared static client.
    /// </summary>
    void OnDestroy()
    {
      if (_tcpClient != null && _tcpClient.Connected)
      {
        logs.Log(eSeverity.eWarning, "Closing down TCP Connection as ApogeeComms have been closed");
        _tcpClient.Close();
      }
      _tcpClient = null;
    }

    /// <summary>
    /// Replaces any live link with one to the given IP on the fixed port 2386. The new client
    /// starts only if fDisconnectDelayTime has passed since the last connected tick; otherwise only
    /// sStoredIPAddress changes.
    /// </summary>
    public void ConnectToSpecificDevice(string sIPAddress)
    {
      int iPort = 2386;
      if (_tcpClient != null && _tcpClient.Connected)
      {
        logs.Log(eSeverity.eInformation, "Connecting to a specific device IP: " + sIPAddress + "closing current TCP connect");
        _tcpClient.Close();
        _tcpClient = null;
      }

      if (_tcpClient == null || !_tcpClient.Connected)
      {

        sStoredIPAddress = sIPAddress;
        if (fDisconnectDelayTimer > fDisconnectDelayTime)
        {
          StartTcpClient(sIPAddress, iPort);
        }
      }
    }

    /// <summary>
    /// Opens the UDP receive socket on UTILITY_OFFLINE_BROADCAST_PORT and passes
    /// StartOfflineReceiveBroadcast as the callback that reads from it.
    /// </summary>
    void Init()
    {
      _offlineBroadcastSocket = OfflineBroadcastSocket.StartOfflineReceiveSocket(UTILITY_OFFLINE_BROADCAST_PORT,
                     StartOfflineReceiveBroadcast);
    }

    /// <summary>
    /// Starts a background thread that reads broadcast datagrams in an endless loop. Each one is
    /// parsed as ASCII JSON, used to add or refresh an entry in API_Table.apogeeDevices and, when
    /// no link is live, to start a TcpClient. An error in one datagram is logged and the loop goes
    /// on to the next.
    /// </summary>
    void StartOfflineReceiveBroadcast(System.Net.Sockets.Socket recvSocket, EndPoint ep)
    {
      var readBroadcastThread = new Thread(() =>
      {
        // Background threads do not keep the process alive, so this endless loop does not hold up
        // shutdown.
        Thread.CurrentThread.IsBackground = true;
        byte[] buffer = new byte[1024];
        while (true)
        {
          try
          {
            int size = recvSocket.ReceiveFrom(buffer, ref ep);
            JObject data = JObject.Parse(Encoding.ASCII.GetString(buffer, 0, size));


            // Loopback default used when the broadcast has no IPAddress; such a device is never
            // added to the list, and a wireless one never triggers a connection.
            string sIP = "127.0.0.1";
            bool bIsWireless = data["Type"].Value<string>().Contains("WirelessBroadcast");

            try
            {
              sIP = data["IPAddress"].Value<string>();
            }
            catch { }
            string sHostName = data["HostName"].Value<string>();

            int iPort = 0;

            bool bExists = false;
            // A known IP only has its broadcast age reset; the element is read, changed and
            // written back into the list.
            for (int idx = 0; idx < API_Table.apogeeDevices.Count; idx++)
            {
              if (API_Table.apogeeDevices[idx].sDeviceIP == sIP)
              {
                var existingDevice = API_Table.apogeeDevices[idx];
                existingDevice.fTimeSinceLastBroadcast = 0;
                API_Table.apogeeDevices[idx] = existingDevice;


                bExists = true;
                break;
              }
            }
            if (!bExists)
            {
              API_Table.ApogeeDevice device = new API_Table.ApogeeDevice();

              // Picks the smallest index from 1 upward not used by any listed device. Count+1
              // tries always find one, since at most Count indices are taken. Example: indices 1,
              // 2 and 4 in use give 1 taken, 2 taken, then 3.
              int iIndex = 1;
              for (int idx = 0; idx < (API_Table.apogeeDevices.Count + 1); idx++)
              {
                bool bIndexExists = false;
                for (int idx2 = 0; idx2 < API_Table.apogeeDevices.Count; idx2++)
                {
                  if (iIndex == API_Table.apogeeDevices[idx2].iIndex)
                  {
                    bIndexExists = true;
                    break;
                  }
                }
                if (bIndexExists)
                {
                  iIndex++;
                }
                else
                {
                  device.iIndex = iIndex;
                  break;
                }
              }
              device.sDeviceIP = sIP;
              device.sDeviceName = sHostName;
              device.fTimeSinceLastBroadcast = 0;

              // The loopback default and the currently connected device are left out of the list.
              if ((device.sDeviceIP != "127.0.0.1") && (device.sDeviceIP != API_Table.sDeviceIP))
              {
                API_Table.apogeeDevices.Add(device);
                API_Table.bApogeeDeviceListChanged = true;
              }
            }

            // A port of 0 or 2384 is replaced with 2386, the port ConnectToSpecificDevice also
            // uses.
            iPort = data["Port"].Value<int>();
            if ((iPort == 0) || (iPort == 2384))
            {
              iPort = 2386;
            }

            // Auto-connect happens only when there is no live link. During an update it connects
            // only to the last IP seen as connected, so the update resumes on the same device; a
            // wireless broadcast from loopback never connects.
            if (_tcpClient == null || !_tcpClient.Connected)
            {
              bool bStartCommsOnDD = false;

              if (API_Table.bUpdateInProgress)
              {
                bStartCommsOnDD = (sIP == sSuccessfulIPAddress);
              }
              else
              {
                bStartCommsOnDD = true;
              }
              if (bIsWireless && sIP.Contains("127.0.0.1"))
              {
                bStartCommsOnDD = false;
              }

              if (bStartCommsOnDD)
              {
                sStoredIPAddress = sIP;
                // StartTcpClient is called from this background thread.
                if (fDisconnectDelayTimer > fDisconnectDelayTime)
                {
                  StartTcpClient(sIP, iPort);
                }
              }
            }
          }
          catch (Exception e)
          {
            logs.Log(eSeverity.eError, "Failed to Start Offline Receive Broadcast. Exception: " + e);
          }
        }
      });
      readBroadcastThread.Start();
      
    }

    /// <summary>
    /// Creates a new client for the address, attaches the logger and all callbacks, then starts
    /// connecting; the callbacks are in place before StartConnecting is called.
    /// </summary>
    public void StartTcpClient(string ipAddress, int port)
    {
      _tcpClient = new Apogee.Socket.TcpClient(port, ipAddress);
      _tcpClient.SetLog(logs);
      _tcpClient.Name = "Apogee";
      _tcpClient.HandleAuthorized = new Apogee.Socket.TcpClient.AuthorizedDelegate(HandleAuthorized);
      _tcpClient.HandleReceivedMessage = new Apogee.Socket.TcpClient.HandleReceivedMessageDelegate(
        HandleReceivedMessage);
      _tcpClient.HandleReceivedBinary = new Apogee.Socket.TcpClient.HandleReceivedBinaryDelegate(HandleReceivedBinary);
      _tcpClient.HandleReceivedZipBinary = new Apogee.Socket.TcpClient.HandleReceivedZipBinaryDelegate(HandleReceivedZipBinary);
      _tcpClient.HandleDisconnected = new Apogee.Socket.TcpClient.DisconnectedDelegate(HandleDisconnected);
      _tcpClient.StartConnecting();
    }

    /// <summary>
    /// Logs the authorization result reported by the client; both outcomes are logged at error
    /// severity and nothing else changes.
    /// </summary>
    void HandleAuthorized(bool authorized)
    {
      if (authorized)
      {
        logs.Log(eSeverity.eError, "Apogee AID Wizard connection Authorized");
      }
      else
      {
        logs.Log(eSeverity.eError, "Failed to Authorize Apogee AID Wizard connection");
      }
    }

    //handles APOGEE disconnection
    public void HandleDisconnected(string message)
    {
      // Drops any half-received image; with zero bytes left, further image binary is logged as
      // unexpected and ignored. Zip state is left as it is.
      m_iIncomingImageBytesLeft = 0;
      m_incomingImage = null;
    }

    /// <summary>
    /// Entry point for JSON text from the client. ParseReceivedMessage logs its own failures;
    /// anything it still throws is discarded here so the callback does not raise.
    /// </summary>
    void HandleReceivedMessage(string message)
    {
      try
      {
        logs.Log(VSDashboardLogging.eSeverity.eInformation, "Dashboard recieved Message: " + message);
        ParseReceivedMessage(message);
      }
      catch (JsonException)
      {

      }
      catch (Exception)
      {

      }

    }

    /// <summary>
    /// Receives one chunk of image binary. Without pending metadata the chunk is dropped; a chunk
    /// larger than the bytes still expected is cut to that count. Example: 100 bytes expected and a
    /// 150-byte chunk give iLength 100.
    /// </summary>
    void HandleReceivedBinary(byte[] buffer, int iOffset, int iLength)
    {
      if (m_iIncomingImageBytesLeft < 1)
      {
        logs.Log(VSDashboardLogging.eSeverity.eWarning,
          string.Format("Got unexpected binary: offset {0}, length {1}", iOffset, iLength));
        return;
      }

      if (iLength > m_iIncomingImageBytesLeft)
      {
        logs.Log(VSDashboardLogging.eSeverity.eWarning,
          string.Format("Got more binary than expected: offset {0}, length {1}, expected {2}",
          iOffset, iLength, m_iIncomingImageBytesLeft));
        iLength = m_iIncomingImageBytesLeft;
      }

      AppendImageBinary(buffer, iOffset, iLength);
    }

    /// <summary>
    /// Appends by allocating an array of old plus new length and copying both into it. Example:
    /// 10,000 bytes in chunks of 4,096, 4,096 and 1,808 leave 5,904, then 1,808, then 0, which
    /// completes the image.
    /// </summary>
    void AppendImageBinary(byte[] message, int iOffset, int iLength)
    {
      if (m_incomingImage.BinaryData == null)
      {
        // First time being set
        byte[] temp = new byte[iLength];
        Buffer.BlockCopy(message, iOffset, temp, 0, iLength);
        m_incomingImage.BinaryData = temp;
      }
      else
      {
        // Pad old data with new message
        byte[] temp = new byte[m_incomingImage.BinaryData.Length + iLength];
        Buffer.BlockCopy(m_incomingImage.BinaryData, 0, temp, 0, m_incomingImage.BinaryData.Length);
        Buffer.BlockCopy(message, iOffset, temp, m_incomingImage.BinaryData.Length, iLength);
        m_incomingImage.BinaryData = temp;

      }
      m_iIncomingImageBytesLeft -= iLength;
      logs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eInformation,
        $"appending Image binary.  Bytes left: {m_iIncomingImageBytesLeft}");
      // Completion: the checks only log mismatches between this count, the client's count and the
      // size in the metadata; the image is passed on in every case.
      if (m_iIncomingImageBytesLeft < 1)
      {
        // We're finished!
        if (m_iIncomingImageBytesLeft != 0)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: Our binary bytes should be zero but is {0}",
              m_iIncomingImageBytesLeft));
        }
        if (_tcpClient.ExpectedBinaryBytesLeft != 0)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: TcpClient's binary bytes should be zero but is {0}",
              _tcpClient.ExpectedBinaryBytesLeft));
        }
        if (m_incomingImage.iBytes != m_incomingImage.BinaryData.Length)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: Expected {0} but collected {1}",
              m_incomingImage.iBytes, m_incomingImage.BinaryData.Length));
        }

        SendImageToUI();
      }
    }

    /// <summary>
    /// Same chunk handling as HandleReceivedBinary, for zip data counted by
    /// m_iIncomingZipBytesLeft.
    /// </summary>
    void HandleReceivedZipBinary(byte[] buffer, int iOffset, int iLength)
    {
      if (m_iIncomingZipBytesLeft < 1)
      {
        logs.Log(VSDashboardLogging.eSeverity.eWarning,
          string.Format("Got unexpected binary: offset {0}, length {1}", iOffset, iLength));
        return;
      }

      if (iLength > m_iIncomingZipBytesLeft)
      {
        logs.Log(VSDashboardLogging.eSeverity.eWarning,            
          string.Format("Got more binary than expected: offset {0}, length {1}, expected {2}",
          iOffset, iLength, m_iIncomingZipBytesLeft));
        iLength = m_iIncomingZipBytesLeft;
      }

      AppendZipBinary(buffer, iOffset, iLength);
    }

    /// <summary>
    /// Same growing-buffer append as AppendImageBinary; when the count reaches zero the data goes
    /// to ZipReadyForEmail.
    /// </summary>
    void AppendZipBinary(byte[] message, int iOffset, int iLength)
    {
      if (m_incomingZip.BinaryData == null)
      {
        // First time being set
        byte[] temp = new byte[iLength];
        Buffer.BlockCopy(message, iOffset, temp, 0, iLength);
        m_incomingZip.BinaryData = temp;
      }
      else
      {
        // Pad old data with new message
        byte[] temp = new byte[m_incomingZip.BinaryData.Length + iLength];
        Buffer.BlockCopy(m_incomingZip.BinaryData, 0, temp, 0, m_incomingZip.BinaryData.Length);
        Buffer.BlockCopy(message, iOffset, temp, m_incomingZip.BinaryData.Length, iLength);
        m_incomingZip.BinaryData = temp;

      }
      m_iIncomingZipBytesLeft -= iLength;
      if (m_iIncomingZipBytesLeft < 1)
      {
        // We're finished!
        if (m_iIncomingZipBytesLeft != 0)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: Our binary bytes should be zero but is {0}",
              m_iIncomingZipBytesLeft));
        }
        if (_tcpClient.ExpectedZipBinaryBytesLeft != 0)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: TcpClient's binary bytes should be zero but is {0}",
              _tcpClient.ExpectedZipBinaryBytesLeft));
        }
        if (m_incomingZip.iBytes != m_incomingZip.BinaryData.Length)
        {
          logs.Log(eSeverity.eWarning,
              string.Format("Warning: Expected {0} but collected {1}",
              m_incomingZip.iBytes, m_incomingZip.BinaryData.Length));
        }

        ZipReadyForEmail();
      }
    }

    /// <summary>
    /// Only publishes the image; Update picks up m_finishedImage on its next frame and starts
    /// SetCameraImage, so texture loading runs from Update.
    /// </summary>
    void SendImageToUI()
    {
      logs.Log(VSDashboardLogging.eSeverity.eInformation,
        $"An image was attempted to be sent to the UI.  Image Binary: {m_incomingImage.BinaryData}");
      m_finishedImage = m_incomingImage;
    }

    /// <summary>
    /// The received data is base64 text; it is decoded to bytes and written under
    /// sLogDesitationPath using only the file-name part of the metadata name, so a FileName of
    /// dir/a.zip writes a.zip. An existing file with that name is kept and the new data is not
    /// written.
    /// </summary>
    void ZipReadyForEmail()
    {
      m_finishedZip = m_incomingZip;

      byte[] bytes = Convert.FromBase64String(
        Encoding.Default.GetString(m_finishedZip.BinaryData)
        );

      string dest = Path.Combine(sLogDesitationPath, Path.GetFileName(m_sApogeeLogFileName));

      if (!File.Exists(dest))
      {
        using (FileStream fs = File.Open(dest, FileMode.Create))
        using (BinaryWriter writer = new BinaryWriter(fs))
        {
          writer.Write(bytes);
        }
      }

      m_bReceivingZip = false;
    }

    /// <summary>
    /// Coroutine that loads encoded image bytes into a shared texture: camera index 0 fills the
    /// offset camera texture and any other index the center one. Load errors are logged; a null
    /// buffer does nothing. It ends after one frame.
    /// </summary>
    public IEnumerator SetCameraImage(byte[] binaryData, int CameraIndex)
    {
      if (binaryData != null)
      {
        if (CameraIndex == 0)
        {
          try
          {
            ImageConversion.LoadImage(API_Table.txOffsetCameraImage, binaryData);
          }
          catch (Exception e)
          {
            Debug.Log("Failed to Load Offset Camera Image. Error: " + e.Message);
            logs.Log(eSeverity.eError, "Failed to load offset camera image" + e.Message);
            logs.Log(eSeverity.eError, "Failed to load offset camera image", true);
          }
        }
        else
        {
          try
          {
            ImageConversion.LoadImage(API_Table.txCenterCameraImage, binaryData);
          }
          catch (Exception e)
          {
            Debug.Log("Failed to Load Center Camera Image. Error: " + e.Message);
            logs.Log(eSeverity.eError, "Failed to load center camera image" + e.Message);
            logs.Log(eSeverity.eError, "Failed to load center camera image", true);
          }
        }
      }
      yield return null;
    }

    /// <summary>
    /// Downloads the firmware manifest, fills the production and QA version lists and takes the
    /// last entry of each as the latest version, or N/A when a list is empty. If there is no
    /// internet or the fetch or parse fails, it waits 10 seconds and starts itself again, so it
    /// keeps retrying until it succeeds.
    /// </summary>
    IEnumerator FetchLatestFWVersionName()
    {
      bFetchingLatestFWVersion = true;
      bool bSuccess = false;

      if (Application.internetReachability != NetworkReachability.NotReachable)
      {
        // Manifest data and both string lists are rebuilt on each attempt.
        API_Table.apogeeVersionsFromManifest = new List<API_Table.ApogeeVersion>();
        API_Table.stringApogeeVersionsProdList.Clear();
        API_Table.stringApogeeVersionsQAList.Clear();

        string manifestName = "ApogeeVersions.manifest";
        string url = "https://updates.example/apogee_fw";
        string fileToDownload = Path.Combine(url + "/" + manifestName);
        string destinationFile = Path.Combine(Path.GetTempPath() + "AID/" + "Products/" + "Apogee/"
          + manifestName);
        var fileDownloader = new Assets.Scripts.FileDownloader();
        string downloadResult = Assets.Scripts.Download.DownloadManifest(fileDownloader,
          fileToDownload, destinationFile);
        if (downloadResult == "Success" && File.Exists(destinationFile))
        {
          try
          {
            var json = File.ReadAllText(destinationFile);
            // A version may be enabled for both lists; order follows the manifest.
            API_Table.apogeeVersionsFromManifest = JsonConvert.DeserializeObject<
              List<API_Table.ApogeeVersion>>(json);
            foreach (var version in API_Table.apogeeVersionsFromManifest)
            {
              if (version.EnabledProd)
              {
                API_Table.prodApogeeVersions.Add(version);
                API_Table.stringApogeeVersionsProdList.Add(version.Version);
              }
              if (version.EnabledQA)
              {
                API_Table.QAApogeeVersions.Add(version);
                API_Table.stringApogeeVersionsQAList.Add(version.Version);
              }
            }

            if (API_Table.prodApogeeVersions.Count > 0)
            {
              // The last production entry is taken as the latest; for example a manifest with 1.0
              // and then 1.1 enabled for production gives 1.1.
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
          catch (Exception exception)
          {
            logs.Log(eSeverity.eError, "Failed to parse Json.  Exception: " + exception);
          }
        }
        else
        {
          logs.Log(eSeverity.eInformation, "Failed to fetch APOGEE Versions from web", true);
        }
      }

      // The 10-second wait follows every attempt, successful or not, before deciding whether to
      // retry.
      yield return new WaitForSeconds(fConnectionLogTimeLimit);

      if (!bSuccess)
      {
        StartCoroutine(FetchLatestFWVersionName());
      }
      bFetchingLatestFWVersion = false;
    }

    /// <summary>
    /// Tells the device whether recalibration is needed for a side given as Right, Left or NA.
    /// </summary>
    void SendSetRecalibrationNeeded(bool bRecalibrationNeeded, string sSide)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SetNeedsRecalibrationMessage
        {
          RecalibrationNeeded = bRecalibrationNeeded,
          Side = sSide
        });
      }
    }

    public void SendSetLightingCalibrationCamera(int iCamera)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SetLightingCalibrationCameraMessage
        {
          Camera = iCamera
        });
      }
    }

    /// <summary>
    /// Sends every file in the download folder: first the count, then each file with a 0.2-second
    /// pause, then StartUpdate, and marks the program as installing. bSendingBinaryFile is set on
    /// the client for the whole transfer.
    /// </summary>
    IEnumerator SendFWUpdatePackage()
    {
      _tcpClient.bSendingBinaryFile = true;
      string[] sFiles = Directory.GetFiles(Path.Combine(API_Table.sDownloadPath));

      SendExpectedUpdateFiles(sFiles.Length);
      foreach (var file in sFiles)
      {
        // The name sent is the full path with the download folder text removed, so any sub-folder
        // part remains in it.
        SendZipFile(file, file.Replace(Path.Combine(API_Table.sDownloadPath), ""));
        yield return new WaitForSeconds(0.2f);
      }
      _tcpClient.bSendingBinaryFile = false;
      SendStartUpdate();
      API_Table.Apogee.State = Assets.Scripts.ProgramState.Installing;
    }

    /// <summary>
    /// Resends only the files named in the device's MissedFilesRequest, then asks again for the
    /// update to start.
    /// </summary>
    IEnumerator SendMissedUpdateFiles()
    {
      _tcpClient.bSendingBinaryFile = true;

      foreach(var file in m_lMissedFilesList)
      {
        // Only the file-name part locates the local file in the download folder; the name sent is
        // the one the device gave.
        string filePath = API_Table.sDownloadPath + "/" + Path.GetFileName(file);
        SendZipFile(filePath, file);
        yield return new WaitForSeconds(0.2f);

      }

      _tcpClient.bSendingBinaryFile = false;
      SendStartUpdate();
      API_Table.Apogee.State = Assets.Scripts.ProgramState.Installing;
    }

    /// <summary>
    /// Sends one file as a single string: JSON metadata, a NUL character, then the file's base64
    /// text. Bytes is the base64 length, not the file size; a 3-byte file, for example, sends 4
    /// characters. Failures are logged and the file is skipped.
    /// </summary>
    void SendZipFile(string sFileLocation, string sFileName)
    {
      try
      {
        string data = Convert.ToBase64String(File.ReadAllBytes(sFileLocation));

        // Create a message meta-data
        var metadataMessage = JsonConvert.SerializeObject(new ZipFileMessage()
        {
          Bytes = data.Length,
          FileName = sFileName.Replace("/", "\\")//windows separator for updater
        });

        // Combine the meta-data and the base64
        var messageStr = string.Join('\0', new[] { metadataMessage, data });

        _tcpClient.SendString(messageStr);
        // Starting the silence timer at -60 gives 90 seconds before the 30-second timeout is
        // reached.
        fPingTimer = -60.0f;//Dirty way of not allowing a disconnect on this side
      }
      catch (Exception e)
      {
        logs.Log(eSeverity.eError, "Failed to send Zip File.  Exception: " + e);
      }


    }

    /// <summary>
    /// Static senders like this one use the shared client, so they work without a reference to the
    /// instance; each does nothing while no client exists.
    /// </summary>
    public static void SendPrepForFWUpdateMessage()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new PrepForFWUpdateMessage());
      }
    }

    public static void SendGetWlanProfileListMessage()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new GetWlanProfileListMessage());
      }
    }
    public static void SendRequestWlanRefresh()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new GetRequestWlanRefresh());
      }
    }

    public static void SendRequestWlanDisconnect()
    {
      if (_tcpClient != null)
      {
        // Names the network held in API_Table.sCurrentUserWiFiSSID, which GetConnectedWlanProfile
        // replies set.
        _tcpClient.AddMessageToSendQueue(new GetRequestWlanDisconnect { 
          NetworkName = API_Table.sCurrentUserWiFiSSID.ToString()
        });
      }
    }

    public static void SendGetConnectedWlanProfileMessage()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new GetConnectedWlanProfileMessage());
      }
    }

    public static void SimulateShot()
    {
      if(_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SimulateShotMessage());
      }
    }

    public void RequestDefaultApogeeSettings()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "RequestDefaultApogeeSettings" });
      }
    }

    public void SendInPlaceTemplateScreenMessage(bool bActive)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new PlaceTemplateScreenActiveMessage
        {
          Active = bActive
        });
      }
    }

    /// <summary>
    /// Also sent every 5 seconds by the status tick until DualTeeStatus arrives.
    /// </summary>
    public void RequestHandedness()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new RequestHandednessMessage());
      }
    }

    /// <summary>
    /// Exposes m_bReceivingZip, true between zip metadata and the written file.
    /// </summary>
    public bool IsReceivingZip()
    {
      return m_bReceivingZip;
    }

    public string GetLogLocation()
    {
      return sLogDesitationPath;
    }

    /// <summary>
    /// Polls every 0.5 seconds until no log fetch or zip is in progress, then under logLock
    /// replaces SubmittedLogs/APOGEE_Logs with copies of the files in the log folder.
    /// bApogeeLogsReady is set on success and after a logged failure, so callers waiting on it are
    /// released either way.
    /// </summary>
    IEnumerator WaitThenCopyLogs()
    {
      yield return new WaitForSeconds(fTestCopyTimeLimit);

      if (API_Table.bIsFetchingLog || m_bReceivingZip)
      {
        StartCoroutine(WaitThenCopyLogs());
      }
      else
      {
        lock (logLock)
        {
          try
          {
            // rawPath is absolute for the file operations; copyPath names the same folder relative
            // to primaryLogDirectory for CreateSubdirectory.
            string rawPath = Path.Combine(primaryLogDirectory.FullName, sSubmittedLogsFilePath, "APOGEE_Logs");
            string copyPath = Path.Combine(sSubmittedLogsFilePath, "APOGEE_Logs");
            if (Directory.Exists(rawPath))
            {
              Directory.Delete(rawPath, true);
            }
            if (!Directory.Exists(rawPath))
            {
              primaryLogDirectory.CreateSubdirectory(copyPath);
            }

            // sLogDesitationPath is already absolute, and Path.Combine returns a rooted second
            // part unchanged, so applFile is the log folder itself.
            string applFile = Path.Combine(primaryLogDirectory.FullName, sLogDesitationPath);

            foreach (var file in System.IO.Directory.GetFiles(applFile))
              File.Copy(Path.Combine(applFile, Path.GetFileName(file)), Path.Combine(rawPath, Path.GetFileName(file)), true);

            API_Table.bApogeeLogsReady = true;
            yield break;
          }
          catch (Exception e)
          {
            logs.Log(eSeverity.eError, "Failed to grab APOGEE  logs. Exception: " + e);
            API_Table.bApogeeLogsReady = true;
            yield break;
          }
        }
       
      }


    }
    /// <summary>
    /// Reads the Type property and dispatches on it. Unknown types are ignored; a missing Type, or
    /// a missing property read through Property(...).Value in any case, throws, is logged with the
    /// raw text and ends handling of that message.
    /// </summary>
    void ParseReceivedMessage(string sJson)
    {
      logs.Log(eSeverity.eInformation, "Received Message: " + sJson);
      try
      {
        var json = JObject.Parse(sJson);
        string sType = (string)json.Property("Type").Value;

        switch (sType)
        {
          // An ACK or Ping counts as proof the link is alive; a Ping is answered with Pong.
          case "ACK":
            fPingTimer = 0f;
            break;
          case "Ping":
            fPingTimer = 0f;
            if (_tcpClient != null && _tcpClient.Connected)
            {
              _tcpClient.AddMessageToSendQueue(new BaseMessage { Type = "Pong" });
            }
            break;
          case "ApogeeUtilityUpdate":
            ParseUtilityUpdateMessage(json);
            break;
          case "UpdateLocation":
            ParseUpdateLocation(json);
            break;
          // InstallFinished and InstallFailed end the firmware update started by SendStartUpdate.
          case "InstallFinished":
            API_Table.bUpdateComplete = true;
            API_Table.bUpdateRestartApogee = true;
            API_Table.bFWUpdateInProgress = true;
            break;
          case "InstallFailed":
            API_Table.bUpdateFailed = true;
            API_Table.Apogee.State = Assets.Scripts.ProgramState.Error;
            break;
          // Master and slave replies share one handler, which tells them apart by the Master
          // field.
          case "ResetDefaultCalibrationSettings":
            HandleResetDefaultCalibrationSettingsMessage(json);
            break;
          case "SlaveResetDefaultCalibrationSettings":
            HandleResetDefaultCalibrationSettingsMessage(json);
            break;
          // Starting at -10 allows 40 seconds of silence against the 30-second limit.
          case "IncomingBinaryImage":
            fPingTimer = -10f;//When in image streaming mode, it makes it seem as if we are not connected because the
                              //APOGEE is busy with the image streaming
            ParseIncomingImageMetadata(json);
            break;
          case "IncomingZipFile":
            fPingTimer = 0;
            ParseIncomingZipMetadata(json);
            break;
          // LogsSent carries the number of files the device sent; if the folder holds a different
          // number the fetch is repeated without clearing it, otherwise fetching ends. Example:
          // FileCount 3 with 2 files present triggers RequestLog(true).
          case "LogsSent":
            int iLogCount = json.Value<int>("FileCount");

            var directory = new DirectoryInfo(sLogDesitationPath);
            if (directory.GetFiles().Length == iLogCount)
            {
              API_Table.bIsFetchingLog = false;
            }
            else
            {
              RequestLog(true);
            }
            break;
          case "StartStreamingImages":
            ParseStartingStream(json);
            break;
          case "StopStreamingImages":
            ParseStoppingStream(json);
            break;
          // The shot is first reset to zeros, so a parse failure leaves a blank shot rather than
          // the previous one.
          case "SetShotData":
            ResetShotData();
            ParseSetShotData(json);
            break;
          case "BallDetected":
            ParseBallDetected(json);
            break;
          case "GrayscaleScanFinished":
            ParseGrayscaleScanFinished(json);
            break;
          case "GrayscaleScanCamSuccess":
            ParseGrayscaleScanCamSuccess(json);
            break;
          case "GrayscaleScanUpdate":
            ParseGrayscaleScanUpdate(json);
            break;
          case "AlignmentData":
            ParseAlignmentData(json);
            break;
          case "CriticalAlignmentData":
            ParseCriticalAlignmentData(json);
            break;
          case "SettingsSaved":
            API_Table.bSettingsSaved = true;
            break;
          case "TF3Connected":
            ParseTF3Connected(json);
            break;
          case "CamerasOverheating":
            ParseCamerasOverheating(json);
            break;
          // The ready flag is set before parsing, so it stays set even if parsing throws.
          case "ApogeeSettings":
            API_Table.bApogeeSettingsReady = true;
            ParseApogeeSettings(json);
            break;
          case "DefaultApogeeSettings":
            API_Table.bRecievedDefaultApogeeSettings = true;
            bRequestingDefaultApogeeSettings = false;
            ParseDefaultApogeeSettings(json);
            break;
          // With a DualTeeSide, a side containing Right updates the right flag and any other side
          // the left, and the overall flag becomes their OR; without it the overall flag is taken
          // directly and marked as received.
          case "NeedsRecalibration":
            if(json["DualTeeSide"] != null)
            {
              if (json.Property("DualTeeSide").Value.ToObject<string>().Contains("Right"))
              {
                API_Table.bRightNeedsCalibration = json.Property("Details").Value.ToObject<bool>();
              }
              else
              {
                API_Table.bLeftNeedsCalibration = json.Property("Details").Value.ToObject<bool>();
              }

              API_Table.bNeedsCalibration = API_Table.bRightNeedsCalibration || API_Table.bLeftNeedsCalibration;
            }
            else
            {
              API_Table.bNeedsCalibration = json.Property("Details").Value.ToObject<bool>();
              API_Table.bNeedsCalibrationMessageReceived = true;
            }
            break;
          case "PhysicalCameraCalibration":
            API_Table.bInPhysicalCameraCalibration = json.Property("Set").Value.ToObject<bool>();
            logs.Log(eSeverity.eInformation, "PhysicalCameraCalibration set to: " + API_Table.bInPhysicalCameraCalibration);
            break;
          case "WiFiCredentialsSet":
            API_Table.bWiFiCredentialsSet = json.Property("Success").Value.ToObject<bool>();
            API_Table.bWiFiSetValueReturnedFromApogee = true;
            break;
          // Status true means a release build, so bFWNotRelease is its inverse.
          case "ApogeeReleaseCandidate":
            API_Table.bFWNotRelease = !json.Property("Status").Value.ToObject<bool>();
            break;
          case "SettingsFileVersion":
            API_Table.bSettingsFileMismatch = json.Property("Mismatch").Value.ToObject<bool>();
            API_Table.bSettingsFileMismatchRecieved = true;
            break;
          case "ReadyForFWPackage":
            bStartFWPackageUpload = true;
            break;
          // The list is only stored here; Update sends the files via SendMissedUpdateFiles.
          case "MissedFilesRequest":
            m_lMissedFilesList = new List<string>();
            m_lMissedFilesList = json.Property("FileList").Value.ToObject<List<string>>();
            m_bRequestMissedFiles = true;
            break;
          // ProfileList is an object keyed 0, 1 and so on, and ProfileCount keys are read in
          // order. Example: count 2 with keys 0 = A and 1 = B gives the list A, B; a missing key
          // throws and the list is not replaced.
          case "WirelessProfiles":
            {
              int iProfileCount = json.Property("ProfileCount").Value.ToObject<int>();
              var profileList = JObject.Parse(json.Property("ProfileList").Value.ToString());

              List<string> list = new List<string>();
              for (int idx = 0; idx < iProfileCount; idx++)
              {
                list.Add(profileList.Property(idx.ToString()).Value.ToString());
              }
              API_Table.AvailableWiFiNetworks = list;
              API_Table.bWiFiCredentialsReceived = true;
              break;
            }
          case "GetConnectedWlanProfile":
            API_Table.bUserWiFi_Connected = json.Property("Connected").Value.ToObject<bool>();
            API_Table.sCurrentUserWiFiSSID = json.Property("ConnectedProfile").Value.ToString();
            break;
          case "ReturningArmedState":
            API_Table.bArmed = json.Property("Armed").Value.ToObject<bool>();
            break;
          case "CalibrationTemplate":
            API_Table.bGrayscaleRectanglesCalibrationTemplate = json.Property("TempateType").Value.ToObject<string>() == "GSRectangle";
            break;
          // Stores handedness from the device; since Update compares API_Table.bRightHanded each
          // frame, a change here is also sent back as a HandednessMessage.
          case "DualTeeStatus":
            API_Table.bDualTee = json.Property("DualTee").Value.ToObject<bool>();
            API_Table.bRightHanded = json.Property("RightHanded").Value.ToObject<bool>();
            bHaveReceivedTeeStatus = true;
            break;
        }
      }
      catch (Exception e)
      {
        logs.Log(eSeverity.eError, "Failed to Parse Json Message: " + sJson + "\nError" + e);
      }
    }

    /// <summary>
    /// Each reply restarts the 30-second reset timeout. With a dual tee the result is set only once
    /// both master and slave have replied, succeeding only if both did; with a single tee the one
    /// reply decides. Example: master success, then slave failure gives FAILED on the second reply.
    /// </summary>
    void HandleResetDefaultCalibrationSettingsMessage(JObject json)
    {
      fResetDefaultsTimer = 0;
      if (API_Table.bDualTee)
      {

        if (json.Value<bool>("Master"))
        {
          bReceivedMasterResetMessage = true;
          bSuccessfullyResetMaster = json.Value<bool>("Success");
        }
        else
        {
          bReceivedSlaveResetMessage = true;
          bSuccessfullyResetSlave = json.Value<bool>("Success");
        }

        if(json["Details"] != null)
        {
          logs.Log(eSeverity.eInformation, json["Details"].ToString());
        }

          if (bReceivedMasterResetMessage && bReceivedSlaveResetMessage)
          {
            API_Table.resetToDefaults =
              (bSuccessfullyResetMaster && bSuccessfullyResetSlave) ? API_Table.eResettingToDefaults.SUCCEEDED
              : API_Table.eResettingToDefaults.FAILED;
          }

      }
      else
      {
        if(json.Value<bool>("Success"))
        {
          API_Table.resetToDefaults = API_Table.eResettingToDefaults.SUCCEEDED;
          if(json["Details"] != null)
          {
            logs.Log(eSeverity.eInformation, json["Details"].ToString());
          }
        }
        else
        {
          API_Table.resetToDefaults = API_Table.eResettingToDefaults.FAILED;
          if (json["Details"] != null)
          {
            logs.Log(eSeverity.eError, json["Details"].ToString());
          }
        }
      }
    }

    /// <summary>
    /// Stores the given path with \Main appended; a Path of D:\app gives D:\app\Main.
    /// </summary>
    void ParseUpdateLocation(JObject json)
    {
      API_Table.LocalPath = json.Value<string>("Path") + "\\Main";
    }

    /// <summary>
    /// Handles the ApogeeUtilityUpdate subtypes, which carry the answers to the status poll and
    /// changes of device state.
    /// </summary>
    void ParseUtilityUpdateMessage(JObject json)
    {
      string sSubType = (string)json.Property("SubType").Value;

      switch (sSubType)
      {
        // The IP list is reduced to the single address just reported.
        case "IPv4":
          if (API_Table.lsDeviceIP == null)
          {
            API_Table.lsDeviceIP = new List<string>();
          }
          if (API_Table.lsDeviceIP != null && API_Table.lsDeviceIP.Count > 0)
          {
            API_Table.lsDeviceIP.Clear();
          }
          API_Table.lsDeviceIP.Add((string)json.Property("Details").Value);
          break;
        case "HostName":
          API_Table.sDeviceName = (string)json.Property("Details").Value;
          break;
        // A LeftHanded field in the details selects the left-side fields; when it is absent the
        // right side is assumed.
        case "FanSpeed":
          JObject jPropVal = json.Property("Details").Value.ToObject<JObject>();
          bool bLeftHanded = false;
          if (jPropVal["LeftHanded"] != null)
          {
            bLeftHanded = jPropVal.Value<bool>("LeftHanded");
          }
          if (bLeftHanded)
          {
            API_Table.iLeftFan1_RPM = jPropVal.Property("Fan1").Value.ToObject<Int32>();
            API_Table.iLeftFan2_RPM = jPropVal.Property("Fan2").Value.ToObject<Int32>();
          }
          else
          {
            API_Table.iFan1_RPM = jPropVal.Property("Fan1").Value.ToObject<Int32>();
            API_Table.iFan2_RPM = jPropVal.Property("Fan2").Value.ToObject<Int32>();
          }
          bReceivedFanSpeeds = true;
          break;
        case "IRTemperatures":
          jPropVal = json.Property("Details").Value.ToObject<JObject>();
          bool bLeftHanded_IR = false;
          if (jPropVal["LeftHanded"] != null)
          {
            bLeftHanded_IR = jPropVal.Value<bool>("LeftHanded");
          }
          if (bLeftHanded_IR)
          {
            API_Table.fLeftTemperatureC_A = jPropVal.Property("IR1").Value.ToObject<float>();
            API_Table.fLeftTemperatureC_B = jPropVal.Property("IR2").Value.ToObject<float>();
            bool bPreviousIRStatus = m_bLeftIRsOverheating;
            // Overheating means either IR reading above 65 C; for example 66 and 40 is
            // overheating, 65 and 65 is not. The log line is written only when the state changes.
            m_bLeftIRsOverheating = ((API_Table.fLeftTemperatureC_A > 65f) || (API_Table.fLeftTemperatureC_B > 65f));
            if (m_bLeftIRsOverheating != bPreviousIRStatus)
            {
              logs.Log(eSeverity.eInformation, "APOGEE IR boards overheating update.  \n Overheating: " + m_bLeftIRsOverheating + "IR1 temp: " + API_Table.fLeftTemperatureC_A + "C\nIR2 temp: " + API_Table.fLeftTemperatureC_B + "C" , true);
            }
          }
          else
          {
            API_Table.fTemperatureC_A = jPropVal.Property("IR1").Value.ToObject<float>();
            API_Table.fTemperatureC_B = jPropVal.Property("IR2").Value.ToObject<float>();
            bool bPreviousIRStatus = m_bIRsOverheating;
            m_bIRsOverheating = ((API_Table.fTemperatureC_A > 65f) || (API_Table.fTemperatureC_B > 65f));
            if (m_bIRsOverheating != bPreviousIRStatus)
            {
              logs.Log(eSeverity.eInformation, "APOGEE IR boards overheating update.  \n Overheating: " + m_bIRsOverheating + "IR1 temp: " + API_Table.fTemperatureC_A + "C\nIR2 temp: " + API_Table.fTemperatureC_B + "C", true);
            }
          }
          bReceivedIRTemperatures = true;
          break;
        case "Version":
          // A new version reopens the version and compatibility checks.
          API_Table.sFirmwareVer = (string)json.Property("Details").Value;
          API_Table.bUpdateMessageNeedsActive = true;
          API_Table.bVersionCheckDone = false;
          API_Table.bNeedToCheckAIDCompatibility = true;
          break;
        case "ClubCameraIntialized":
          var initialClubCameraStatus = json.Property("Details").Value.ToObject<JObject>();
          bool bClubCameraInit = initialClubCameraStatus.Property("Initialized").Value.ToObject<bool>();
          // Logged on a change of state or on the first report of the connection.
          if (API_Table.bClubCamera_Init != bClubCameraInit || !bReceivedClubCameraIntialized)
          {
            logs.Log(eSeverity.eInformation, "Club camera status.  Initialized: " + bClubCameraInit, true);
          }
          API_Table.bClubCamera_Init = bClubCameraInit;
          bReceivedClubCameraIntialized = true;
          break;
        case "BallCameraIntialized":
          var initialBallCameraStatus = json.Property("Details").Value.ToObject<JObject>();
          bool bBallCameraInit = initialBallCameraStatus.Property("Initialized").Value.ToObject<bool>();
          if ((API_Table.bBallCamera_Init != bBallCameraInit) || !bReceivedBallCameraIntialized)
          {
            logs.Log(eSeverity.eInformation, "Ball camera status.  Initialized: " + bBallCameraInit, true);
          }
          API_Table.bBallCamera_Init = bBallCameraInit;
          bReceivedBallCameraIntialized = true;
          break;

        case "LeftClubCameraIntialized":
          initialClubCameraStatus = json.Property("Details").Value.ToObject<JObject>();
          bClubCameraInit = initialClubCameraStatus.Property("Initialized").Value.ToObject<bool>();
          if (API_Table.bLeftClubCamera_Init != bClubCameraInit ||
            !bReceivedLeftClubCameraIntialized)
          {
            logs.Log(eSeverity.eInformation, "Left Club camera status.  Initialized: "
              + bClubCameraInit, true);
          }
          API_Table.bLeftClubCamera_Init = bClubCameraInit;
          bReceivedLeftClubCameraIntialized = true;
          break;
        case "LeftBallCameraIntialized":
          initialBallCameraStatus = json.Property("Details").Value.ToObject<JObject>();
          bBallCameraInit = initialBallCameraStatus.Property("Initialized").Value.ToObject<bool>();
          if ((API_Table.bLeftBallCamera_Init != bBallCameraInit)
            || !bReceivedLeftBallCameraIntialized)
          {
            logs.Log(eSeverity.eInformation, "Ball camera status.  Initialized: " +
              bBallCameraInit, true);
          }
          API_Table.bLeftBallCamera_Init = bBallCameraInit;
          bReceivedLeftBallCameraIntialized = true;
          break;
        case "SystemDateTime":

          break;
        case "ApogeeLoggingDisabled":
          API_Table.bIsFetchingLog = false;
          logs.Log(eSeverity.eWarning, "APOGEE Logging Disabled, can't retrieve log", true);
          break;
        case "MicOnline":
          API_Table.bMic_Online = json.Property("Details").Value.ToObject<bool>();
          break;
        case "LaserOnline":
          API_Table.bLaser_Online = json.Property("Details").Value.ToObject<bool>();
          break;
        case "PhysicalCameraCalibration":
          API_Table.bInPhysicalCameraCalibration = json.Property("Set").Value.ToObject<bool>();
          logs.Log(eSeverity.eInformation, "PhysicalCameraCalibration set to: " + API_Table.bInPhysicalCameraCalibration);
          break;
        case "Handedness":
          API_Table.bRightHanded = json.Property("RightHanded").Value.ToObject<bool>();
          break;
        case "SerialNumber":
          // Updates only while the current value is not null; the disconnect branch sets it to an
          // empty string, not null.
          if (API_Table.sDeviceSerial != null)
          {
            API_Table.sDeviceSerial = json.Property("Details").Value.ToString();
          }
          break;
      }
    }
    /// <summary>
    /// Asks the device to send its logs to the destination folder. A fresh fetch (bRefetch false)
    /// deletes and recreates the folder first; a refetch keeps files already received. The path
    /// sent has C: replaced by two backslashes and this machine's name, so C:\logs is sent as
    /// \\HOST\logs with HOST the machine name.
    /// </summary>
    public void RequestLog(bool bRefetch)
    {
      if(_tcpClient != null)
      {
        if(!bRefetch)
        {
          if(Directory.Exists(sLogDesitationPath))
          {
            Directory.Delete(sLogDesitationPath, true);
          }
          Directory.CreateDirectory(sLogDesitationPath);
        }

        API_Table.bIsFetchingLog = true;
        string location = sLogDesitationPath;
        string computerName = System.Environment.MachineName;
        location = location.Replace(@"C:", @"\\"+computerName);

        _tcpClient.AddMessageToSendQueue(new GrabLatestLog { Details = location });
      }
    }

    /// <summary>
    /// Keeps the text after the last slash as the log name; a/b/c.log gives c.log, and a path
    /// without a slash is kept whole.
    /// </summary>
    void ParseLogLocation(JObject json)
    {
      sLogLocation = json.Value<string>("Path");

      _logName = sLogLocation;
      while (_logName.Contains("/"))
      {
        _logName = _logName.Substring(_logName.IndexOf('/') + 1);
      }
      logs.Log(eSeverity.eInformation, "Log location received.  Location: " + _logName);
    }

    /// <summary>
    /// Starts WaitThenCopyLogs, which copies only once no fetch or zip is in progress.
    /// </summary>
    public void CopyLogsToSendDirectory()
    {

      StartCoroutine(WaitThenCopyLogs());


    }

    /// <summary>
    /// Marks an update as started and queues StartUpdate; returns false when there is no client,
    /// though the flags are set either way.
    /// </summary>
    public bool SendStartUpdate()
    {
      API_Table.bUpdateComplete = false;
      API_Table.bUpdateInProgress = true;
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new StartUpdateMessage { Type = "StartUpdate" });
        return true;
      }
      return false;
    }

    public void SendExpectedUpdateFiles(int iCount)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new ExpectedUpdateFilesMessage { Count = iCount });
      }
    }

    /// <summary>
    /// Copies all files of source into target below primaryLogDirectory, overwriting existing ones,
    /// then recurses into each sub-folder of source.
    /// </summary>
    private static void CopyDirectory(string source, string target)
    {
      // Create the target directory if it doesn't exist
      if (!Directory.Exists(Path.Combine(target)))
      {
        primaryLogDirectory.CreateSubdirectory(Path.Combine(target));
      }
      string rawSource = Path.Combine(primaryLogDirectory.FullName, source);
      string rawTarget = Path.Combine(primaryLogDirectory.FullName, target);
      foreach (string file in Directory.GetFiles(rawSource))
      {
        File.Copy(Path.Combine(rawSource, Path.GetFileName(file)), Path.Combine(rawTarget, Path.GetFileName(file)), true);
      }

      foreach (string dir in Directory.GetDirectories(rawSource))
      {
        if (!Directory.Exists(Path.Combine(target)))
        {
          primaryLogDirectory.CreateSubdirectory(Path.Combine(target));
        }
        string tar = Path.Combine(target, dir);
        CopyDirectory(dir, tar);
      }
    }

    public string GetApogeeLogName()
    {
      return _logName;
    }

    /// <summary>
    /// Sends the six adjustment values held in API_Table; the status tick calls it when
    /// bApplyDeveloperKitSettings is set.
    /// </summary>
    public void ApplyDeveloperToolkitSettings()
    {
      _tcpClient.AddMessageToSendQueue(new Apogee.Comms.Messages.ApplyDevToolkitAdjustmentsMessage
      {
        ClubSpeedAdjustment = API_Table.fClubSpeedAdjustment,
        ClubPathAngleAdjustment = API_Table.fClubPathAngleAdjustment,
        BallSpeedAdjustment = API_Table.fBallSpeedAdjustment,
        LaunchAngleAdjustment = API_Table.fLaunchAngleAdjustment,
        BackSpinAdjustment = API_Table.fBackSpinAdjustment,
        SideSpinAdjustment = API_Table.fSideSpinAdjustment
      });
    }

    /// <summary>
    /// Image reassembly state: bytes still expected, the image being filled, and the last complete
    /// one waiting for Update.
    /// </summary>
    int m_iIncomingImageBytesLeft = 0;
    ApogeeComms.Image m_incomingImage;
    ApogeeComms.Image m_finishedImage;

    /// <summary>
    /// The same state for zip transfers.
    /// </summary>
    int m_iIncomingZipBytesLeft = 0;
    ApogeeComms.ZipFile m_incomingZip;
    ApogeeComms.ZipFile m_finishedZip;

    /// <summary>
    /// An Error field means no image follows, so no byte count is set up. Otherwise the stream is
    /// marked active, its timeout is reset and reading starts with the announced size.
    /// </summary>
    void ParseIncomingImageMetadata(JObject json)
    {
      logs.Log(eSeverity.eInformation, "Received Parse incoming Image Metadata");
      if (json.ContainsKey("Error"))
      {
        string error = json.Value<string>("Error");
        logs.Log(eSeverity.eError, "Apogee couldn't send image. Error: " + error);
        return;
      }

      fCameraStreamingTimer = 0;
      API_Table.bCameraStreamInitialized = true;
      int iBytes = json.Value<int>("Bytes");
      int iCameraIndex = json.Value<int>("CameraIndex");
      int iImageNumber = json.Value<int>("ImageNumber");
      string sFormat = json.Value<string>("Format");
      StartReadBinary(iBytes, iCameraIndex, iImageNumber, sFormat);
      logs.Log(eSeverity.eInformation, "Successfully reached end of ParseIncomingImageMetadata");
    }

    /// <summary>
    /// Both this class and the client are given the byte count; a new Image with no data replaces
    /// any partly filled one.
    /// </summary>
    void StartReadBinary(int bytes, int iCameraIndex, int iImageNumber, string sFormat)
    {
      m_iIncomingImageBytesLeft = bytes;
      _tcpClient.ExpectedBinaryBytesLeft = bytes;
      m_incomingImage = new ApogeeComms.Image(bytes, iCameraIndex, iImageNumber, sFormat, null);
      logs.Log(eSeverity.eInformation, "Successfully Started Reading Binary");
    }

    /// <summary>
    /// m_bReceivingZip is set before the error check, is cleared again on an error, and otherwise
    /// stays set until ZipReadyForEmail.
    /// </summary>
    void ParseIncomingZipMetadata(JObject json)
    {
      m_bReceivingZip = true;
      int iBytes;
      if (json.ContainsKey("Error"))
      {
        string error = json.Value<string>("Error");
        logs.Log(eSeverity.eError, "Apogee couldn't send zip file. Error: " + error);
        m_bReceivingZip = false;
        return;
      }

      iBytes = json.Value<int>("Bytes");

      m_sApogeeLogFileName = json.Value<string>("FileName");

      StartReadZipBinary(iBytes);


    }

    /// <summary>
    /// Arms both counters for the zip and starts an empty ZipFile.
    /// </summary>
    void StartReadZipBinary(int bytes)
    {
      m_iIncomingZipBytesLeft = bytes;
      _tcpClient.ExpectedZipBinaryBytesLeft = bytes;
      m_incomingZip = new ApogeeComms.ZipFile(bytes, null);
      if (bytes == 0) // an empty file: no binary follows
      {
        m_incomingZip.BinaryData = new byte[0];
        ZipReadyForEmail();
      }
    }

    void ParseStartingStream(JObject json)
    {
      logs.Log(eSeverity.eInformation, "APOGEE has started streaming images", true);
    }

    void ParseStoppingStream(JObject json)
    {
      logs.Log(eSeverity.eInformation, "APOGEE has stopped streaming images", true);
    }

    /// <summary>
    /// Builds a blank shot with every number 0, spin flags false and club W/Driver, and publishes
    /// it to API_Table.shotData.
    /// </summary>
    void ResetShotData()
    {
      var newShotData = new API_Table.ShotData();
      newShotData.BallData = new API_Table.BallData();
      newShotData.ClubData = new API_Table.ClubData();
      newShotData.SetData = new API_Table.SetData();

      newShotData.BallData.BallSpeed = 0;
      newShotData.BallData.LaunchAngle = 0;
      newShotData.BallData.DecentAngle = 0;
      newShotData.BallData.LaunchDirection = 0;
      newShotData.BallData.BackSpin = 0;
      newShotData.SetData.isBackSpinSet = false;
      newShotData.BallData.SideSpin = 0;
      newShotData.SetData.isSideSpinSet = false;
      newShotData.BallData.SpinAxis = 0;
      newShotData.SetData.SpinAxisSet = false;
      newShotData.BallData.TotalSpin = 0;

      newShotData.ClubData.ClubHeadSpeed = 0;
      newShotData.ClubData.ClubAngleFace = 0;
      newShotData.ClubData.ClubAnglePath = 0;
      newShotData.ClubData.AttackAngle = 0;
      newShotData.ClubData.SmashFactor = 0;
      newShotData.ClubData.ClubType = "W";
      newShotData.ClubData.ClubDetail = "Driver";
      API_Table.shotData = newShotData;
    }

    /// <summary>
    /// Parses BallData and ClubData into a new shot. Spin flags are first derived from non-zero
    /// values, then overwritten by whether each key is present, so a present 0 counts as set and an
    /// absent key as unset. Example: BackSpin 0 present gives isBackSpinSet true. bShotDataUpdated
    /// marks the new shot as ready.
    /// </summary>
    void ParseSetShotData(JObject json)
    {
      var shotData = new API_Table.ShotData();
      shotData.BallData = new API_Table.BallData();
      shotData.ClubData = new API_Table.ClubData();
      shotData.SetData = new API_Table.SetData();

      shotData.BallData = JsonConvert.DeserializeObject<API_Table.BallData>(
          json.Property("BallData").Value.ToString()
        );

      shotData.SetData.isBackSpinSet = shotData.BallData.BackSpin != 0;
      shotData.SetData.isSideSpinSet = shotData.BallData.SideSpin != 0;
      shotData.SetData.SpinAxisSet = shotData.BallData.SpinAxis != 0;
      shotData.SetData.TotalSpinSet = shotData.BallData.TotalSpin != 0;

      shotData.ClubData = JsonConvert.DeserializeObject<API_Table.ClubData>(
          json.Property("ClubData").Value.ToString()
        );

      // Re-parses the full message so BallData keys can be tested by presence rather than by
      // value.
      var data = (JObject)JObject.Parse(json.ToString())["BallData"];
      if (data["BackSpin"] != null)
      {
        shotData.BallData.BackSpin = data.Value<float>("BackSpin");
        shotData.SetData.isBackSpinSet = true;

      }
      else
      {
        shotData.SetData.isBackSpinSet = false;
      }

      if (data["SideSpin"] != null)
      {
        shotData.BallData.SideSpin = data.Value<float>("SideSpin");
        shotData.SetData.isSideSpinSet = true;
      }
      else
      {
        shotData.SetData.isSideSpinSet = false;
      }

      if (data["SpinAxis"] != null)
      {
        shotData.BallData.SpinAxis = data.Value<float>("SpinAxis");
        shotData.SetData.SpinAxisSet = true;
      }
      else
      {
        shotData.SetData.SpinAxisSet = false;
      }

      if (data["TotalSpin"] != null)
      {
        shotData.BallData.TotalSpin = data.Value<float>("TotalSpin");
        shotData.SetData.TotalSpinSet = true;
      }
      else
      {
        shotData.SetData.TotalSpinSet = false;
      }
      API_Table.shotData = shotData;
      API_Table.bShotDataUpdated = true;
    }

    /// <summary>
    /// A detected ball maps to SUCCESS; no detection maps to THINKING.
    /// </summary>
    void ParseBallDetected(JObject json)
    {
      if (json.Value<bool>("IsDetected"))
      {
        API_Table.eBallDetected = API_Table.ComponentStates.SUCCESS;
      }
      else
      {
        API_Table.eBallDetected = API_Table.ComponentStates.THINKING;
      }
    }

    /// <summary>
    /// Ignored unless bAllowGrayscanUpdates. Copies the final grayscale range, gains and trigger
    /// tables into the calibration settings. Success marks both cameras SUCCESS; failure marks both
    /// FAIL only after the grace period begun by SendToggleGrayscaleScan, and before that leaves
    /// the states unchanged.
    /// </summary>
    void ParseGrayscaleScanFinished(JObject json)
    {
      if (API_Table.bAllowGrayscanUpdates)
      {
        bool bSuccess = json.Value<bool>("Success");
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin = json.Value<int>("GrayscaleMin");
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax = json.Value<int>("GrayscaleMax");
        // GainCam0 goes to Gain[0] and Gain to Gain[1]; every parser here uses this mapping.
        API_Table.aCalibrationApogeeSettings.Gain[0] = json.Value<int>("GainCam0");
        API_Table.aCalibrationApogeeSettings.Gain[1] = json.Value<int>("Gain");
        API_Table.aCalibrationApogeeSettings.TriggerGrayscales = JsonConvert.DeserializeObject<List<List<List<int>>>>(json["TriggerGrayscales"].ToString());
        API_Table.aCalibrationApogeeSettings.PuttingTriggerGrayscales = JsonConvert.DeserializeObject<List<List<List<int>>>>(json["PuttingTriggerGrayscales"].ToString());
        API_Table.aCalibrationApogeeSettings.DynamicGrayscales = JsonConvert.DeserializeObject<List<List<List<int>>>>(json["DynamicGrayscales"].ToString());
        if (bSuccess)
        {
          API_Table.eCenterCameraLightingState = API_Table.ComponentStates.SUCCESS;
          API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.SUCCESS;
          API_Table.bLightingCalibrationFinished = true;
        }
        else
        {
          if (bAllowGrayscaleToFail)
          {
            API_Table.eCenterCameraLightingState = API_Table.ComponentStates.FAIL;
            API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.FAIL;
            API_Table.bLightingCalibrationFinished = false;
          }
        }
      }
    }

    /// <summary>
    /// Per-camera result: camera 0 is the offset camera and 1 the center one. Other indices only
    /// update the range and gains.
    /// </summary>
    void ParseGrayscaleScanCamSuccess(JObject json)
    {
      if (API_Table.bAllowGrayscanUpdates)
      {
        logs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eInformation, "GrayscaleUpdateCamSuccess: " + json.ToString());
        bool bSuccess = json.Value<bool>("Success");
        int iCamera = json.Value<int>("Camera");
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin = json.Value<int>("GrayscaleMin");
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax = json.Value<int>("GrayscaleMax");
        API_Table.aCalibrationApogeeSettings.Gain[0] = json.Value<int>("GainCam0");
        API_Table.aCalibrationApogeeSettings.Gain[1] = json.Value<int>("Gain");

        switch (iCamera)
        {
          case 0:
            if (bSuccess)
            {
              API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.SUCCESS;
            }
            else
            {
              if (bAllowGrayscaleToFail)
              {
                API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.FAIL;
              }
            }
            break;
          case 1:
            if (bSuccess)
            {
              API_Table.eCenterCameraLightingState = API_Table.ComponentStates.SUCCESS;
            }
            else
            {
              if (bAllowGrayscaleToFail)
              {
                // A center failure shows only if the camera had already succeeded or its gain is
                // above 90. Example: gain 95 marks FAIL; gain 60 with state THINKING stays
                // THINKING.
                if (API_Table.eCenterCameraLightingState == API_Table.ComponentStates.SUCCESS || API_Table.aCalibrationApogeeSettings.Gain[1] > 90)
                {
                  API_Table.eCenterCameraLightingState = API_Table.ComponentStates.FAIL;
                }
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Live progress: copies range and gains, and pulls a center SUCCESS back to THINKING on both
    /// cameras when the max grayscale goes above 125.
    /// </summary>
    void ParseGrayscaleScanUpdate(JObject json)
    {
      if (API_Table.bAllowGrayscanUpdates)
      {
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin = json.Value<int>("GrayscaleMin");
        API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax = json.Value<int>("GrayscaleMax");
        API_Table.aCalibrationApogeeSettings.Gain[0] = json.Value<int>("GainCam0");
        API_Table.aCalibrationApogeeSettings.Gain[1] = json.Value<int>("Gain");

        if (API_Table.eCenterCameraLightingState == API_Table.ComponentStates.SUCCESS)
        {
          if (API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax > 125)
          {
            API_Table.eCenterCameraLightingState = API_Table.ComponentStates.THINKING;
            API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.THINKING;
          }
        }
      }

    }

    /// <summary>
    /// Ignored unless bAllowAlignmentUpdates. A square device stores distances per pixel, AOI start
    /// points and offsets and marks both cameras SUCCESS; non-square reports are counted before
    /// they may show FAIL.
    /// </summary>
    void ParseAlignmentData(JObject json)
    {
      if (API_Table.bAllowAlignmentUpdates)
      {

        if (json.ContainsKey("CenterGain"))
        {
          API_Table.iCenterGain = json.Value<int>("CenterGain");
        }
        if (json.ContainsKey("OffsetGain"))
        {
          API_Table.iOffsetGain = json.Value<int>("OffsetGain");
        }
        if (json.ContainsKey("BallDiameterCam0") && json.ContainsKey("BallDiameterCam1"))
        {
          API_Table.iBallDiameterCam0 = json.Value<int>("BallDiameterCam0");
          API_Table.iBallDiameterCam1 = json.Value<int>("BallDiameterCam1");
        }

        bool bDeviceSquare = json.Value<bool>("DeviceSquare");
        API_Table.bCriticalAlignmentRequired = !json.Value<bool>("InternalCamerasSquare");

        if (bDeviceSquare)
        {

          iFailedMessageCount = 0;
          API_Table.aCalibrationApogeeSettings.DistancePerPixelX = json.Value<float>("DistancePerPixelXCam1");
          API_Table.aCalibrationApogeeSettings.DistancePerPixelY = json.Value<float>("DistancePerPixelYCam1");

          API_Table.aCalibrationApogeeSettings.DistancePerPixelXCam0 = json.Value<float>("DistancePerPixelXCam0");
          API_Table.aCalibrationApogeeSettings.DistancePerPixelYCam0 = json.Value<float>("DistancePerPixelYCam0");

          API_Table.aCalibrationApogeeSettings.AOIStartPoint0X = json.Value<int>("AOIStartPoint0X");
          API_Table.aCalibrationApogeeSettings.AOIStartPoint1X = json.Value<int>("AOIStartPoint1X");
          API_Table.aCalibrationApogeeSettings.AOIStartPoint0Y = json.Value<int>("AOIStartPoint0Y");
          API_Table.aCalibrationApogeeSettings.AOIStartPoint1Y = json.Value<int>("AOIStartPoint1Y");
          API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0 = JsonConvert.DeserializeObject<List<float>>(json["DeviceOffsetsCam0"].ToString());
          API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1 = JsonConvert.DeserializeObject<List<float>>(json["DeviceOffsetsCam1"].ToString());
        }
        else
        {
          // Trace from 0: the first five non-square messages raise the count to 5, and the fifth
          // already asks for the grace timer. From the sixth on, offsets are stored, and once
          // bAlignmentCanFail is set the next one marks FAIL. A square message resets the count
          // but not bAlignmentCanFail.
          if (iFailedMessageCount < 5)
          {
            ++iFailedMessageCount;
          }
          else
          {
            API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam0 = JsonConvert.DeserializeObject<List<float>>(json["DeviceOffsetsCam0"].ToString());
            API_Table.aCalibrationApogeeSettings.DeviceOffsetsCam1 = JsonConvert.DeserializeObject<List<float>>(json["DeviceOffsetsCam1"].ToString());
          }
        }

        if (bDeviceSquare)
        {
          API_Table.eCenterCameraAligned = API_Table.ComponentStates.SUCCESS;
          API_Table.eOffsetCameraAligned = API_Table.ComponentStates.SUCCESS;
        }
        else
        {
          if (iFailedMessageCount >= 5)
          {
            // Requests the three-second wait through Update unless one is running or has already
            // finished.
            if (!bTimerForAlignmentFailGoing && !bAlignmentCanFail)
            {
              bStartWaitForAlignmnetToFail = true;
            }
            else if (bAlignmentCanFail)
            {
              API_Table.eCenterCameraAligned = API_Table.ComponentStates.FAIL;
              API_Table.eOffsetCameraAligned = API_Table.ComponentStates.FAIL;
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores rotation offsets and passes only if the device is square and the rounded cam-1
    /// rotation at index 1 lies strictly between -0.03 and 0.3. Example: 0.12 passes; 0.31 fails;
    /// 0.304 rounds to 0.3 and fails.
    /// </summary>
    void ParseCriticalAlignmentData(JObject json)
    {
      if (API_Table.bAllowAlignmentUpdates)
      {

        if (json.ContainsKey("CenterGain"))
        {
          API_Table.iCenterGain = json.Value<int>("CenterGain");
        }
        if (json.ContainsKey("OffsetGain"))
        {
          API_Table.iOffsetGain = json.Value<int>("OffsetGain");
        }
        if (json.ContainsKey("BallDiameterCam0") && json.ContainsKey("BallDiameterCam1"))
        {
          API_Table.iBallDiameterCam0 = json.Value<int>("BallDiameterCam0");
          API_Table.iBallDiameterCam1 = json.Value<int>("BallDiameterCam1");
        }

        API_Table.aCalibrationApogeeSettings.RotationOffsetsCam0 = JsonConvert.DeserializeObject<List<float>>(json["RotationOffsetsCam0"].ToString());
        API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1 = JsonConvert.DeserializeObject<List<float>>(json["RotationOffsetsCam1"].ToString());

        bool bDeviceSquare = json.Value<bool>("DeviceSquare");
        API_Table.bCriticalAlignmentRequired = !json.Value<bool>("InternalCamerasSquare");

        // Rounds to two decimals before the range check; RotationOffsetsCam1 needs at least two
        // entries for this index.
        float fRoundedAngle = (float)Math.Round(API_Table.aCalibrationApogeeSettings.RotationOffsetsCam1[1], 2);
        if (bDeviceSquare && fRoundedAngle > -.03 && fRoundedAngle < .3)
        {
          API_Table.bCriticalAlignmentSuccess = true;
          API_Table.eCenterCameraAligned = API_Table.ComponentStates.SUCCESS;
          API_Table.eOffsetCameraAligned = API_Table.ComponentStates.SUCCESS;
        }
        else
        {
          API_Table.bCriticalAlignmentSuccess = false;
          API_Table.eCenterCameraAligned = API_Table.ComponentStates.FAIL;
          API_Table.eOffsetCameraAligned = API_Table.ComponentStates.FAIL;
        }
      }
    }

    void ParseTF3Connected(JObject json)
    {
      API_Table.bTF3Connected = json.Value<bool>("Connected");
    }

    /// <summary>
    /// Enabling starts a new grace period: failures stay hidden until WaitToAllowGrayScaleToFail,
    /// started by Update, has run for 3 seconds. The current calibration settings are sent with the
    /// toggle.
    /// </summary>
    public void SendToggleGrayscaleScan(bool bEnabled, bool bContinuation)
    {
      if (bEnabled)
      {
        bAllowGrayscaleToFail = false;

        bWaitToAllowGrayScaleToFail = true;
      }
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new ToggleGrayscaleScanMessage
        {
          Enabled = bEnabled,
          Settings = API_Table.aCalibrationApogeeSettings,
          CalibrationContinuation = bContinuation
        });
      }
    }

    /// <summary>
    /// bWaitingToAllowGrayScaleToFail is set for the whole wait so Update starts no second one.
    /// </summary>
    IEnumerator WaitToAllowGrayScaleToFail(float fFailTimer)
    {
      bWaitingToAllowGrayScaleToFail = true;
      yield return new WaitForSeconds(fFailTimer);
      bAllowGrayscaleToFail = true;
      bWaitingToAllowGrayScaleToFail = false;
    }

    /// <summary>
    /// Three-second wait after which alignment failures may show.
    /// </summary>
    IEnumerator WaitToAllowAlignmnetToFail()
    {
      bTimerForAlignmentFailGoing = true;
      yield return new WaitForSeconds(3);
      bAlignmentCanFail = true;
      bTimerForAlignmentFailGoing = false;
    }

    /// <summary>
    /// Enabling resets the alignment grace state so a new scan starts with failures hidden.
    /// </summary>
    public void SendToggleAlignmentScan(bool bEnabled, bool bCriticalAlignment)
    {
      if (bEnabled)
      {
        bTimerForAlignmentFailGoing = false;
        bAlignmentCanFail = false;
      }
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new ToggleAlignmentScanMessage
        {
          Enabled = bEnabled,
          CriticalAlignment = bCriticalAlignment
        });
      }
    }

    /// <summary>
    /// Only starting is sent, for cameras 0 and 1; false queues nothing.
    /// </summary>
    public void StartStreamingImages(bool bActive)
    {
      List<int> cameraIndices = new List<int> { 0, 1 };

      if (_tcpClient != null)
      {
        if (bActive)
        {
          _tcpClient.AddMessageToSendQueue(new RequestStartStreamingImagesMessage
          {
            CameraIndices = cameraIndices
          });
        }
      }
    }

    /// <summary>
    /// Called from Update whenever API_Table.bRightHanded changes.
    /// </summary>
    public void SendHandedness(bool bIsRightHanded)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new HandednessMessage
        { 
          IsRightHanded = bIsRightHanded 
        });
      }
    }

    public void SendStartConfigUtilityMessage()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new StartConfigUtilityMessage());
      }
    }

    public void SendStopConfigUtilityMessage()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new StopConfigUtilityMessage());
      }
    }

    /// <summary>
    /// Queues the settings for saving and logs them. A non-temporary save also marks recalibration
    /// done locally and on the device: for a dual tee only the side matching the handedness,
    /// otherwise side NA. The local part runs even with no client.
    /// </summary>
    public void SendSaveSettingsFile(ApogeeSettings settings, bool temporarySave = false)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SaveFileSettingsMessage
        {
          Settings = settings,
          TemporarySave = temporarySave,
          Manufacturing = API_Table.bManufacturingMode
        });
        logs.Log(eSeverity.eInformation, "Saving APOGEE Settings" + "\n Temp Save: " + temporarySave + "\n Manufacturing: "
          + API_Table.bManufacturingMode + "\n Cam0 Gain: " + settings.Gain[0] + "\n Cam1 Gain: " + settings.Gain[1] +
          "\n Distance Per Pixel Cam0 X: " + settings.DistancePerPixelXCam0 + "\n Distance Per Pixel Cam0 Y: " + settings.DistancePerPixelYCam0 +
          "\n Distance Per Pixel Cam1 X: " + settings.DistancePerPixelX + "\n Distance Per Pixel Cam1 Y: " + settings.DistancePerPixelY +
          "\n Pixel Grayscale Min: " + settings.PixelGrayscaleMin + "\n Pizel Grayscale Max: " + settings.PixelGrayscaleMax, true);
      }


      if (!temporarySave)
      {
        API_Table.bNeedsCalibration = false;
        string sSide = "NA";
        if(API_Table.bDualTee)
        {
          if(API_Table.bRightHanded)
          {
            sSide = "Right";
            API_Table.bRightNeedsCalibration = false;
          }
          else
          {
            sSide = "Left";
            API_Table.bLeftNeedsCalibration = false;
          }
        }
        SendSetRecalibrationNeeded(false, sSide);
      }
    }

    /// <summary>
    /// With a CameraIndex, 0 sets the offset flag and 1 the center flag while other indices only
    /// log; without one both flags take the Overheating value.
    /// </summary>
    public void ParseCamerasOverheating(JObject json)
    {
      JObject details = json.Value<JObject>("Details");
      bool bOverheating = details.Value<bool>("Overheating");
      if (details.ContainsKey("CameraIndex"))
      {
        int iIndex = details.Value<int>("CameraIndex");
        logs.Log(eSeverity.eWarning, "Camera Overheating. Camera Index: " + iIndex, true);
        if (bOverheating)
        {
          if (iIndex == 0)
          {
            API_Table.bOffsetCameraOverheating = true;
          }
          else if (iIndex == 1)
          {
            API_Table.bCenterCameraOverheating = true;
          }
        }
        else
        {
          if (iIndex == 0)
          {
            API_Table.bOffsetCameraOverheating = false;
          }
          else if (iIndex == 1)
          {
            API_Table.bCenterCameraOverheating = false;
          }
        }
      }
      else
      {
        if (bOverheating)
        {
          logs.Log(eSeverity.eWarning, "Cameras Overheating.", true);
          API_Table.bOffsetCameraOverheating = true;
          API_Table.bCenterCameraOverheating = true;
        }
        else
        {
          logs.Log(eSeverity.eWarning, "Device temperatures in acceptable range.", true);
          API_Table.bOffsetCameraOverheating = false;
          API_Table.bCenterCameraOverheating = false;
        }
      }
    }

    /// <summary>
    /// Copies the device's current settings into API_Table.aApogeeSettings. DistancePerPixelX and Y
    /// are read twice; the Cam1 keys come second, so their values are what remains.
    /// </summary>
    void ParseApogeeSettings(JObject jSettings)
    {
      API_Table.aApogeeSettings.PixelGrayscaleMin = jSettings.Value<int>("PixelGrayscaleMin");
      API_Table.aApogeeSettings.PixelGrayscaleMax = jSettings.Value<int>("PixelGrayscaleMax");
      API_Table.aApogeeSettings.DistancePerPixelX = jSettings.Value<float>("DistancePerPixelX");
      API_Table.aApogeeSettings.DistancePerPixelY = jSettings.Value<float>("DistancePerPixelY");
      API_Table.aApogeeSettings.CameraHeight = jSettings.Value<float>("CameraHeight");


      API_Table.aApogeeSettings.DistancePerPixelX = jSettings.Value<float>("DistancePerPixelXCam1");
      API_Table.aApogeeSettings.DistancePerPixelY = jSettings.Value<float>("DistancePerPixelYCam1");

      API_Table.aApogeeSettings.DistancePerPixelXCam0 = jSettings.Value<float>("DistancePerPixelXCam0");
      API_Table.aApogeeSettings.DistancePerPixelYCam0 = jSettings.Value<float>("DistancePerPixelYCam0");

      API_Table.aApogeeSettings.AOIStartPoint0X = jSettings.Value<int>("AOIStartPoint0X");
      API_Table.aApogeeSettings.AOIStartPoint1X = jSettings.Value<int>("AOIStartPoint1X");
      API_Table.aApogeeSettings.AOIStartPoint0Y = jSettings.Value<int>("AOIStartPoint0Y");
      API_Table.aApogeeSettings.AOIStartPoint1Y = jSettings.Value<int>("AOIStartPoint1Y");
      API_Table.aApogeeSettings.Gain[1] = jSettings.Value<int>("Gain");
      API_Table.aApogeeSettings.Gain[0] = jSettings.Value<int>("GainCam0");

      API_Table.fClubSpeedAdjustment = jSettings.Value<float>("ClubSpeedAdjustment");
      API_Table.fClubPathAngleAdjustment = jSettings.Value<float>("ClubPathAngleAdjustment");
      API_Table.fBallSpeedAdjustment = jSettings.Value<float>("BallSpeedAdjustment");
      API_Table.fLaunchAngleAdjustment = jSettings.Value<float>("LaunchAngleAdjustment");
      logs.Log(eSeverity.eInformation, "Recieved APOGEE Settings" + "\n Cam0 Gain: " + API_Table.aApogeeSettings.Gain[0] + "\n Cam1 Gain: " + API_Table.aApogeeSettings.Gain[1] +
        "\n Distance Per Pixel Cam0 X: " + API_Table.aApogeeSettings.DistancePerPixelXCam0 + "\n Distance Per Pixel Cam0 Y: " + API_Table.aApogeeSettings.DistancePerPixelYCam0 +
        "\n Distance Per Pixel Cam1 X: " + API_Table.aApogeeSettings.DistancePerPixelX + "\n Distance Per Pixel Cam1 Y: " + API_Table.aApogeeSettings.DistancePerPixelY +
        "\n Pixel Grayscale Min: " + API_Table.aApogeeSettings.PixelGrayscaleMin + "\n Pizel Grayscale Max: " + API_Table.aApogeeSettings.PixelGrayscaleMax, true);
    }

    /// <summary>
    /// Same fields as ParseApogeeSettings, written into aCalibrationApogeeSettings, the set that
    /// the calibration messages send.
    /// </summary>
    void ParseDefaultApogeeSettings(JObject jSettings)
    {
      API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin = jSettings.Value<int>("PixelGrayscaleMin");
      API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax = jSettings.Value<int>("PixelGrayscaleMax");
      API_Table.aCalibrationApogeeSettings.DistancePerPixelX = jSettings.Value<float>("DistancePerPixelX");
      API_Table.aCalibrationApogeeSettings.DistancePerPixelY = jSettings.Value<float>("DistancePerPixelY");
      API_Table.aCalibrationApogeeSettings.CameraHeight = jSettings.Value<float>("CameraHeight");


      API_Table.aCalibrationApogeeSettings.DistancePerPixelX = jSettings.Value<float>("DistancePerPixelXCam1");
      API_Table.aCalibrationApogeeSettings.DistancePerPixelY = jSettings.Value<float>("DistancePerPixelYCam1");

      API_Table.aCalibrationApogeeSettings.DistancePerPixelXCam0 = jSettings.Value<float>("DistancePerPixelXCam0");
      API_Table.aCalibrationApogeeSettings.DistancePerPixelYCam0 = jSettings.Value<float>("DistancePerPixelYCam0");

      API_Table.aCalibrationApogeeSettings.AOIStartPoint0X = jSettings.Value<int>("AOIStartPoint0X");
      API_Table.aCalibrationApogeeSettings.AOIStartPoint1X = jSettings.Value<int>("AOIStartPoint1X");
      API_Table.aCalibrationApogeeSettings.AOIStartPoint0Y = jSettings.Value<int>("AOIStartPoint0Y");
      API_Table.aCalibrationApogeeSettings.AOIStartPoint1Y = jSettings.Value<int>("AOIStartPoint1Y");
      API_Table.aCalibrationApogeeSettings.Gain[1] = jSettings.Value<int>("Gain");
      API_Table.aCalibrationApogeeSettings.Gain[0] = jSettings.Value<int>("GainCam0");

      API_Table.fClubSpeedAdjustment = jSettings.Value<float>("ClubSpeedAdjustment");
      API_Table.fClubPathAngleAdjustment = jSettings.Value<float>("ClubPathAngleAdjustment");
      API_Table.fBallSpeedAdjustment = jSettings.Value<float>("BallSpeedAdjustment");
      API_Table.fLaunchAngleAdjustment = jSettings.Value<float>("LaunchAngleAdjustment");
      logs.Log(eSeverity.eInformation, "Recieved APOGEE Settings" + "\n Cam0 Gain: " + API_Table.aCalibrationApogeeSettings.Gain[0] + "\n Cam1 Gain: " + API_Table.aCalibrationApogeeSettings.Gain[1] +
        "\n Distance Per Pixel Cam0 X: " + API_Table.aCalibrationApogeeSettings.DistancePerPixelXCam0 + "\n Distance Per Pixel Cam0 Y: " + API_Table.aCalibrationApogeeSettings.DistancePerPixelYCam0 +
        "\n Distance Per Pixel Cam1 X: " + API_Table.aCalibrationApogeeSettings.DistancePerPixelX + "\n Distance Per Pixel Cam1 Y: " + API_Table.aCalibrationApogeeSettings.DistancePerPixelY +
        "\n Pixel Grayscale Min: " + API_Table.aCalibrationApogeeSettings.PixelGrayscaleMin + "\n Pizel Grayscale Max: " + API_Table.aCalibrationApogeeSettings.PixelGrayscaleMax, true);
    }

    /// <summary>
    /// Sends API_Table.bInCalibration; the status tick also calls it on the first tick of each
    /// connection.
    /// </summary>
    public void SendCalbrating()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new InCalibrationMessage
        {
          Calibrating = API_Table.bInCalibration
        });
      }
    }

    /// <summary>
    /// Also sent with API_Table.bInPhysicalCameraCalibration on the first tick of each connection.
    /// </summary>
    public void PhysicalCameraCalibration(bool bActive)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new PhysicalCameraCalibration
        {
          Calibrating = bActive
        });
        logs.Log(eSeverity.eInformation, "Added PhysicalCameraCalibration to send queue");
      }
    }

    public void SendStartCriticalAlignment()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new BaseMessage
        {
          Type = "StartCriticalAlignment"
        });
      }
    }

    /// <summary>
    /// Sends the calibration settings as a permanent save with the manufacturing flag.
    /// </summary>
    public void SendInternalAngle()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SaveManufacturingAngle
        {
          Settings = API_Table.aCalibrationApogeeSettings,
          TemporarySave = false,
          Manufacturing = API_Table.bManufacturingMode
        });
      }
    }

    public void Arm()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new Arm());
      }
    }

    public void Disarm()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new Disarm());
      }
    }

    public void GetArmedState()
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new GetArmedStateMessage());
      }
    }

    public void SetPutting(bool bIsPutting)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SetPutting()
        {
          IsPutting = bIsPutting
        });
      }
    }

    public void SetWiFiCredentials(string sNetworkName, string sPassword)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new SetWiFiCredentialsMessage
        {
          NetworkName = sNetworkName,
          Password = sPassword
        });
      }
    }

    /// <summary>
    /// Queues a manual adjustment and sets the matching pair of camera states to THINKING, whether
    /// or not a client exists.
    /// </summary>
    public void SendGreyscaleManualAdjustment(bool bAlignment, int iCam, int iValue)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new ManualGreyscaleAdjustMessage
        {
          Alignment = bAlignment,
          CameraNum = iCam,
          Adjustment = iValue
        });
      }
      if (bAlignment)
      {
        API_Table.eCenterCameraAligned = API_Table.ComponentStates.THINKING;
        API_Table.eOffsetCameraAligned = API_Table.ComponentStates.THINKING;
      }
      else
      {
        API_Table.eCenterCameraLightingState = API_Table.ComponentStates.THINKING;
        API_Table.eOffsetCameraLightingState = API_Table.ComponentStates.THINKING;
      }
    }

    public void SendAutoGreyscaleAdjustment(bool bAlignment, bool bOffsetCam = false)
    {
      if (_tcpClient != null)
      {
        _tcpClient.AddMessageToSendQueue(new AutoGrayscaleAdjustmentMessage
        {
          Alignment = bAlignment,
          OffsetCamera = bOffsetCam
        });
      }
    }

    /// <summary>
    /// Holds an incoming image: metadata from IncomingBinaryImage plus the bytes collected so far,
    /// null until the first chunk.
    /// </summary>
    public class Image
    {
      public string sFormat;
      public int iImageNumber;
      public int iCameraIndex;
      public int iBytes;
      public byte[] BinaryData;

      public Image(int bytes, int cameraIndex, int imageNumber, string format, byte[] binary)
      {
        iBytes = bytes;
        iCameraIndex = cameraIndex;
        iImageNumber = imageNumber;
        sFormat = format;
        BinaryData = binary;
      }
    }

    /// <summary>
    /// Holds an incoming zip: the announced size and the collected base64 text bytes.
    /// </summary>
    public class ZipFile
    {
      public int iBytes;
      public byte[] BinaryData;

      public ZipFile(int bytes, byte[] binary)
      {
        iBytes = bytes;
        BinaryData = binary;
      }
    }
  }
}
