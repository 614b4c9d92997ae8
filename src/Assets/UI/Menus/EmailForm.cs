using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;

using Apogee.Comms;
using VSDashboardLogs;
using Unity.SharpZipLib.Utils;

/// <summary> 
/// Created 06/17/2021.  
/// This script implements an email form in the AID software, that additionally allows users to submit 
/// the log/error report of logs collected from the E6 Connect and E5 Desk application.
/// 
/// This script is responsible for:
/// - Allows the user to enter input fields such as their email, name, phone number, and comments,
///   along with passing on the logs and error reports, which is a series of log files that can be used
///   with JIRA for developers and engineers to diagnose any issue users may be having. 
///- This script is also responsible for passing the logs to the E6 Connect to be copied over to the 
///  APOGEE folder within Documents to send on the next sync event between E6 Connect and E5 Desk.
/// </summary> 
public class EmailForm : MonoBehaviour
{
    private GameObject EntryPointGO;

    /// <summary>
    /// Force establish connections to the Logging System and Apogee
    /// </summary>
    private VSDashboardLogging VSLogs;
    private ApogeeComms apogeeComms;
    private string sVSLogName;
    private string sApogeeLogName;

    //The input areas for email (required), name (optional), Phone number (optional), and comments (optional)
    public InputField txtEmail, txtName, txtPhoneNumber, txtComment;
    public Text SoftwareVersion;

    private string sEmail, sName, sPhoneNumber, sComment;

    private bool bEmailSuccessful=false;

    public GameObject SendSuccess;
    public GameObject SendError;
    public GameObject EmailWarning;

    public Text txtEmailWarning;
    public Text txtSendErrorMessage;

    private string logFileList_Apogee;
    private List<string> LogFiles;
    private string m_sCurrentZipFileName;

    private EventSystem system;

    void OnEnable()
    {
        // Update reads this EventSystem for tab navigation, so it is captured every time the form
        // is enabled.
        system = EventSystem.current;
        EmailWarning.SetActive(false);
        SendSuccess.SetActive(false);
        SendError.SetActive(false);
        // The loader stays visible and the fields stay hidden until WaitForLogsToBeReady sees both
        // ready flags.
        EmailLoaderAnimation.SetActive(true);
        EmailFields.SetActive(false);
        // The log wait limit is 300 s with bDualTee set and 240 s otherwise.
        if (API_Table.bDualTee)
        {
            fLogSendTimeoutTime = 5f * 60f;
        }
        else
        {
            fLogSendTimeoutTime = 4f * 60f;
        }
        // bFetchLog is raised only when the system is online; offline it is left unchanged.
        if (API_Table.bSystemOnline)
        {
            API_Table.bFetchLog = true;
        }
        StartCoroutine(WaitToPrepareLogPackage());
    }

    public IEnumerator WaitToPrepareLogPackage()
    {
        // PrepareLogPackage runs once after 5 s and again once both ready flags are set. The timer
        // is reset here so every enable starts a fresh count.
        yield return new WaitForSeconds(5f);
        PrepareLogPackage();

        fLogSendTimeoutTimer = 0f;
        StartCoroutine(WaitForLogsToBeReady());
    }

    float fLogSendTimeoutTime = 5 * 60;
    private float fLogSendTimeoutTimer;
    public GameObject EmailLoaderAnimation;
    public GameObject EmailFields;
    public string m_sTargetUrl = "https://api.golf-support.example/email_logs";

    public IEnumerator WaitForLogsToBeReady()
    {
        // Each pass waits 1 s and adds 1, so the timer counts roughly in seconds. Because the test
        // is <=, a 240 s limit fails on the 241st pass. Each pass starts a new coroutine rather
        // than looping.
        yield return new WaitForSeconds(1); 
        fLogSendTimeoutTimer++;
        // The package is rebuilt from what is on disk now; that call clears both ready flags
        // before setting them again.
        if (API_Table.bApogeeLogsReady && API_Table.bLocalLogsReady) //wait until logs are copied.
        {
            EmailLoaderAnimation.SetActive(false);
            EmailFields.SetActive(true);
            PrepareLogPackage();
        }
        else if (fLogSendTimeoutTimer <= fLogSendTimeoutTime)
        {
            StartCoroutine(WaitForLogsToBeReady()); //keep waiting
        }
        else
        {
            // On timeout only bLogsFailed is raised; the loader remains shown and the fields
            // remain hidden.
            API_Table.bLogsFailed = true;
        }
    }

    /// <summary>
    /// This function establishes a connection to the Logging System through the Entry Point Prefab. This establishes
    /// a connection to all logs and allows the gathering of VS Dashboard logs, along with Apogee logs. 
    /// </summary>
    public void EstablishLogConnection()
    {
        UnityEngine.Debug.Log("Establishing Connection to Entry Point Logging System");
        // This needs an active object named "EntryPoint"; GameObject.Find returns null otherwise.
        EntryPointGO = GameObject.Find("EntryPoint");
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogging>();
        }

        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }
    }

    /// <summary>
    /// This function prepares logs, such as the VS Dashboard Logs. Additionally, this will grab the Apogee logs and its
    /// respective timestamped file name. 
    /// 
    /// - This function makes use of multiple functions because of the asynchronous nature of the E6 Connect and E5 Desk application. 
    /// </summary>
    public void PrepareLogs()
    {
        if (VSLogs != null || apogeeComms != null)
        {

            sVSLogName = VSLogs.GetCurrentVSDashboardLogName();
            sApogeeLogName = apogeeComms.GetApogeeLogName();

            UnityEngine.Debug.Log("Fetching Log Names...");
            // An empty name means the log was not found. PrepareLogPackage tests sVSLogName the
            // same way to skip copying it.
            if (sApogeeLogName == "")
            {
                UnityEngine.Debug.Log("Apogee Log NOT FOUND");
            }
            else
            {
                UnityEngine.Debug.Log("Apogee Log: " + sApogeeLogName);
            }

            if (sVSLogName == "")
            {
                UnityEngine.Debug.Log("Dashboard Visual Studio Log NOT FOUND");
            }
            else
            {
                UnityEngine.Debug.Log("Dashboard Visual Studio Log: " + sVSLogName);
            }

        }
        else
        {
            // Looks up both components, then repeats the name fetch with them in place.
            EstablishLogConnection();
            PrepareLogs();
        }

    }

    /// <summary>
    /// This is the Send Email button function, that effectively performs field validation before sending data.
    /// The results are displayed on the UI, via the txtEmailWarning text. 
    /// 
    /// This function forces the name and email respectively, to not be blank. 
    /// </summary>
    public void SendEmailButton()
    {
        //If email is not present.
        if (txtEmail.text == "")
        {
            
            txtEmailWarning.text = "EMAIL CANNOT BE LEFT BLANK!";
           // Turning the warning off and back on re-enables it every time, so its OnEnable runs
           // again even when it is already showing.
           EmailWarning.SetActive(false);
            EmailWarning.SetActive(true);
        }
        else
        {
            //If email contains an @ and a .
            if (txtEmail.text.Contains("@") && txtEmail.text.Contains("."))
            {
                //If phone number contains less than 7 digits, detail that it is invalid.
                if (txtPhoneNumber.text.Length < 7 && txtPhoneNumber.text.Length > 0)
                {
                    
                    // The phone field is optional. Empty passes, 1–6 characters are rejected and 7
                    // or more are accepted; only the length is checked. The email test only needs
                    // "@" and "." anywhere in the text.
                    txtEmailWarning.text = "INVALID PHONE NUMBER!";
                   EmailWarning.SetActive(false);
            EmailWarning.SetActive(true);
                }
                else
                //Otherwise, send email.
                {
                    UnityEngine.Debug.Log("User elected to submit email. Attempting to send...");
                    // WaitToSendEmail clears bLoading in its finally block once the request ends.
                    NavigationFunctions.bLoading = true;
                    NavigationFunctions.sLoaderTitle = "Sending LOGS to QualeLin";
                    NavigationFunctions.sLoaderStatus = "Please wait...";
                    EmailWarning.SetActive(false);
                    SendEmail();
                }
            }
            else
            {
                if (txtPhoneNumber.text.Length < 7 && txtPhoneNumber.text.Length > 0)
                {
                    txtEmailWarning.text = "INVALID EMAIL and PHONE NUMBER!";
                    EmailWarning.SetActive(false);
                    EmailWarning.SetActive(true);
                }
                else
                {
                    txtEmailWarning.text = "INVALID EMAIL ADDRESS!";
                    EmailWarning.SetActive(false);
                    EmailWarning.SetActive(true);
                }

            }

        }
    }

    /// <summary>
    /// This function sends an email containing the fields entered in the form.
    /// </summary>
    public void SendEmail()
    {

        //ensure success and error are turned off.
        SendSuccess.SetActive(false);
        SendError.SetActive(false);

        // sEmail keeps its previous value if txtEmail is unassigned. Name, phone and comment fall
        // back to "Not provided" only when the field itself is null; an empty field sends an empty
        // string.
        if (txtEmail != null)
        {
            sEmail = txtEmail.text.ToString();
        }

        if (txtName != null)
        {
            sName = txtName.text.ToString();
        } else
        {
            sName = "Not provided";
        }

        if (txtPhoneNumber != null)
        {
            sPhoneNumber = txtPhoneNumber.text.ToString();
        }
        else
        {
            sPhoneNumber = "Not provided";
        }

        if (txtComment != null)
        {
            sComment = txtComment.text.ToString();
        }
        else
        {
            sComment = "Not provided";
        }

        StartCoroutine(WaitToSendEmail());


    }


    private class EmailDetails
    {
        public string Device;
        public string SystemSpecs;
    }

    //Object to send the web request.
    private class EmailContent
    {
        public string Name;
        public string Email;
        public string App;
        public string PhoneNumber;
        public string Comment;
        public string AttachmentName;
        public string Details;
    }

    //Send Email Email Request through co-routine.
    public static volatile bool bSendingEMail = false;
    IEnumerator WaitToSendEmail()
    {
        // This flag is static and readable from other classes. It is cleared in the finally block
        // below.
        bSendingEMail = true;
        {
            yield return new WaitForSeconds(2);
            string sDevice;
            // A blank serial is sent as "NOSERIAL", so Device is never empty.
            if (API_Table.sDeviceSerial.ToString() == "")
            {
                sDevice = "NOSERIAL";
            }
            else
            {
                sDevice = API_Table.sDeviceSerial.ToString();
            }

            //Get a list of all running processes so the error files conatin information about what was running when the error happened
            string sCurrentrlyRunningProcesses = "";
            try
            {
                Process[] processList = Process.GetProcesses();
                List<string> processNameList = new List<string>();

                for (int i = 0; i < processList.Length; i++)
                {
                    // The per-process try records an unreadable process as skipped and keeps
                    // listing the rest. The outer catch covers GetProcesses itself failing.
                    try
                    {
                        sCurrentrlyRunningProcesses += processList[i].ProcessName + "\n";
                        processNameList.Add(processList[i].ProcessName);
                    }
                    catch (Exception excThisProcess)
                    {
                        VSLogs.Log(VSDashboardLogging.eSeverity.eError, "Missed a process due to an exception.  Exception: " + excThisProcess.Message);
                        sCurrentrlyRunningProcesses += "Skipped a process.  Exception: " + excThisProcess.Message + "\n";
                    }
                }
            }
            catch (Exception excProcessList)
            {
                VSLogs.Log(VSDashboardLogging.eSeverity.eError, "Did not fully populate list of processes.  Exception: " + excProcessList.Message);
                sCurrentrlyRunningProcesses += "Process list may be incomplete as an exception was hit while trying to collect the list\n\rException: " + excProcessList.Message;
            }

            string sRunningProcessesFilePath = Path.Combine(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath), "CurrentlyRunningProcesses.txt");
            // The process list is rewritten on each send inside the submitted-logs folder, so it
            // is zipped along with the logs.
            if (File.Exists(sRunningProcessesFilePath))
            {
                File.Delete(sRunningProcessesFilePath);
            }

            StreamWriter MySreamWriter = File.CreateText(sRunningProcessesFilePath);
            MySreamWriter.Write(sCurrentrlyRunningProcesses);
            MySreamWriter.Close();

            DirectoryInfo SelectedDirectory = new DirectoryInfo(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath));

            // Each invalid file-name character becomes "_", so "a::b" turns into "a__b" before the
            // dd-MMM-yyyy_hh-mm-ss stamp. hh is a 12-hour clock with no AM/PM marker.
            m_sCurrentZipFileName = string.Join("_", sName.Split(Path.GetInvalidFileNameChars())) + "_" + string.Format("{0:dd-MMM-yyyy_hh-mm-ss}", DateTime.Now) +
                           "_APOGEE_LOGs.zip";
            // The zip is written in primaryLogDirectory, not in the subfolder being compressed.
            string FullZipFilePath = Path.Combine(ApogeeComms.primaryLogDirectory.FullName, m_sCurrentZipFileName);

            try
            {
                if (File.Exists(FullZipFilePath))
                {
                    File.Delete(FullZipFilePath);
                }
                // Writers that take the same logLock wait until compression ends, so log files are
                // not changed while they are being zipped.
                lock (VSDashboardLogging.logLock)
                {
                    ZipUtility.CompressFolderToZip(FullZipFilePath, null, SelectedDirectory.FullName);
                } // releases lock for apogee.

            }
            catch (Exception excZip)
            {
                // Zip failures are only logged. If no zip exists, ReadAllBytes below throws; the
                // finally block still clears the loader and shows the error panel.
                VSLogs.Log(VSDashboardLogging.eSeverity.eError, "Could not zip files.  Exception: " + excZip.Message);
            }

            bool bSuccessfulLogSend = false;
            try
            {
                //the final web request bit
                WWWForm form = new WWWForm();

                byte[] fileData = File.ReadAllBytes(FullZipFilePath);
                form.AddBinaryData("file", fileData, m_sCurrentZipFileName, "application/zip");

                ///set all headers

                EmailDetails details = new EmailDetails
                {
                    Device = sDevice,
                    SystemSpecs = NavigationFunctions.sFullUserSystemSpecs,
                };

                // The form fields travel as JSON in the "EmailContent" header, and Details is
                // itself a nested JSON string. Only the zip goes in the body.
                EmailContent contact = new EmailContent
                {
                    Name = sName,
                    Email = sEmail,
                    App = "AID",
                    PhoneNumber = sPhoneNumber,
                    Comment = sComment,
                    AttachmentName = m_sCurrentZipFileName,
                    Details = JsonUtility.ToJson(details)
                };

                string json = JsonUtility.ToJson(contact);
                //wait for the response

                using (UnityWebRequest www = UnityWebRequest.Post(m_sTargetUrl, form))
                {
                    www.SetRequestHeader("EmailContent", json);
                    www.SetRequestHeader("game-client-secret", "YOUR_GAME_CLIENT_SECRET");
                    // The try has no catch because C# forbids yield return inside a try that has
                    // one; the finally block still runs.
                    yield return www.SendWebRequest();

                    // Any result other than Success, including HTTP errors, leaves
                    // bSuccessfulLogSend false.
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        bSuccessfulLogSend = true;
                    }
                    else
                    {
                        UnityEngine.Debug.Log("We got a response code.  Code: " + www.responseCode);
                    }
                }

                UnityEngine.Debug.Log("Email and log/error report successfully sent to QualeLin.");
            }
            finally
            {
                // This runs on success, failure and exceptions inside the try alike, so the loader
                // and bSendingEMail are cleared after every request.
                NavigationFunctions.bLoading = false;
                bSendingEMail = false;
                if (bSuccessfulLogSend)
                {
                    //email sent successfully
                    SendSuccess.SetActive(true);
                }
                else //error
                {
                    txtSendErrorMessage.text = "Error attempting to send logs, please check your internet connection and try again";
                    SendError.SetActive(true);
                }
            }
            
        }

    }

    /// <summary>
    /// This function closes the error submission result UI.
    /// </summary>
    public void CloseErrorReport()
    {
        SendSuccess.SetActive(false);
        SendError.SetActive(false);
    }

    /// <summary>
    /// This function cancels the error/log submission and closes all sub UI.
    /// </summary>
    public void CancelErrorReport()
    {
        UnityEngine.Debug.Log("User cancelled Error Report submission.");
        CloseErrorReport();
    }

    /// <summary>
    /// This function closes the AID application on user request.
    /// </summary>
    public void QuitApplication()
    {
        UnityEngine.Debug.Log("Game is exiting via post error log submission form.");
        float time = Time.time;
        UnityEngine.Debug.Log("Application quit after " + time + " seconds of playtime.");
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// This function allows users to retry submitting the error report after an error has occurred.
    /// </summary>
    public void RetryReport()
    {
        SendError.SetActive(false);
    }
    
    /// <summary>
    /// This function allows users to retry submitting the field validated email form. 
    /// </summary>
    public void RetryEmail()
    {
        EmailWarning.SetActive(false);
    }

    /// <summary>
    /// This function prepares the log package for submission. It places all log files within the Apogee folder, so that
    /// when the sync event occurs, all logs for the E5 Desk, E6 Connect, and AID application are present in the E5 Desk. 
    /// </summary>
    public void PrepareLogPackage()
    {
        
        UnityEngine.Debug.Log("## CREATING LOG PACKAGE ##");

        // Both flags are cleared before rebuilding because WaitForLogsToBeReady polls them.
        API_Table.bLocalLogsReady = false;
        API_Table.bApogeeLogsReady = false;
        PrepareLogs();

        // The submitted-logs folder is deleted recursively and recreated empty, so each package
        // starts without files from an earlier one.
        if (Directory.Exists(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath)))
        {
            Directory.Delete(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath), true); // if it exists, delete it
        } 

        if (!Directory.Exists(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath)))  // if it doens't exist, create it
        {
            ApogeeComms.primaryLogDirectory.CreateSubdirectory(ApogeeComms.sSubmittedLogsFilePath);
        }

        // With comms disconnected, that half is marked ready so the wait does not time out on it.
        if (!API_Table.bApogeeCommsConnected)
        {
            UnityEngine.Debug.Log("Apogee DISCONNECTED. Bundling previous logs...");
            API_Table.bApogeeLogsReady = true; //let the AID continue to send it's logs along, even though Apogee is disconnected.
        }

        // When the log location exists, bApogeeLogsReady is not set here.
        if (Directory.Exists(apogeeComms.GetLogLocation()))
        {
            apogeeComms.CopyLogsToSendDirectory();
        } else
        {
            API_Table.bApogeeLogsReady = true;
        }

        // With an empty dashboard log name, the copy is skipped.
        if (sVSLogName != "")
        {
            ApogeeComms.logFilePathD = Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath, sVSLogName);
            //This will remove a log with the same name. Non-program editors would never encounter this issue, at least with hastily single-generated name/time stamps, but perhaps a developer testing the logs quickly would. 
            if (ApogeeComms.logFilePathD.Contains("VS_Dashboard_Log_"))
            {
                File.Delete(ApogeeComms.logFilePathD);
            }
            File.Copy(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sVSLogFilePath, sVSLogName), ApogeeComms.logFilePathD, true);
        }
        else
        {
            UnityEngine.Debug.Log("Visual Studio Dashboard Log NOT FOUND. Excluding from package.");
        }


        // The Unity log is copied under a timestamped name, and only if it exists.
        ApogeeComms.logFilePathD = Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath, "Unity_Dashboard_Log_ - " + String.Format("{0:dd-MMM-yyyy_hh-mm-ss}", DateTime.Now) + ".log");
        string unityLogFilePath = Path.Combine(Application.persistentDataPath, ApogeeComms.sDashboardULogFilePath);
        if (File.Exists(unityLogFilePath))
        {
            File.Copy(Path.Combine(Application.persistentDataPath, ApogeeComms.sDashboardULogFilePath), ApogeeComms.logFilePathD, true);
        }

        //perform e6 connect log checks
        string e6ConnectLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TalbeTra\\E6Connect\\";
        // These paths are joined with "\\", so they follow Windows path form.
        string e6ApexLogPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\E6\\Saved\\Logs\\";

        //E6 Connect 
       
            UnityEngine.Debug.Log("attempting to find E6 Connect logfiles at " + e6ConnectLogPath);
        if (Directory.Exists(e6ConnectLogPath))
        {
            UnityEngine.Debug.Log("E6 Connect log directory found! Coillecting logfiles.");
            string[] e6LogFiles = Directory.GetFiles(e6ConnectLogPath, "*.log");
            List<FileInfo> e6FileInfoList = new List<FileInfo>();
            e6FileInfoList.Clear();
            foreach (string file in e6LogFiles)
            {
                FileInfo fi = new FileInfo(file);
                e6FileInfoList.Add(fi);
            }
            // Sorting newest first by creation time means the first N files are the most recent.
            // Of 9 files, the 6 newest are copied here and at most 5 from the second folder.
            List<FileInfo> sortedFileList = e6FileInfoList.OrderByDescending(x => x.CreationTime).ToList();
            int iLogCount = sortedFileList.Count;

            if (iLogCount == 0)
            {
                UnityEngine.Debug.Log("No log files found inside of E6 Connect Directory!");
            }
            else
            {
                if (iLogCount > 6)
                {

                    for (int i = 0; i < 6; i++)
                    {
                        File.Copy(sortedFileList[i].ToString(), Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath) + "\\" + Path.GetFileName(sortedFileList[i].ToString()), true);
                        UnityEngine.Debug.Log("A total of 6 logs (max) were collected and bundled to be sent!");
                    }

                }
                else
                {
                    for (int i = 0; i < iLogCount; i++)
                    {
                        File.Copy(sortedFileList[i].ToString(), Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath) + "\\" + Path.GetFileName(sortedFileList[i].ToString()), true);
                    }
                }
                UnityEngine.Debug.Log("A total of " + iLogCount + " E6 Connect logs were collected and bundled to be sent!");
                API_Table.bLocalLogsReady = true;
            }

        }
        else
        {
            UnityEngine.Debug.Log("No E6 Connect log files found! E6 Connect may not be installed on user's system.");
        }

        //E6 Apex
        
            UnityEngine.Debug.Log("attempting to find E6 Apex logfiles at " + e6ApexLogPath);
        if (Directory.Exists(e6ApexLogPath))
        {
            UnityEngine.Debug.Log("E6 Apex log directory found! Coillecting logfiles.");
            string[] e6LogFiles = Directory.GetFiles(e6ApexLogPath, "*.log");
            List<FileInfo> e6FileInfoList = new List<FileInfo>();
            e6FileInfoList.Clear();
            foreach (string file in e6LogFiles)
            {
                FileInfo fi = new FileInfo(file);
                e6FileInfoList.Add(fi);
            }
            List<FileInfo> sortedFileList = e6FileInfoList.OrderByDescending(x => x.CreationTime).ToList();
            int iLogCount = sortedFileList.Count;

            if (iLogCount == 0)
            {
                UnityEngine.Debug.Log("No log files found inside of E6 Apex Directory!");
            }
            else
            {
                if (iLogCount > 5)
                {

                    for (int i = 0; i < 5; i++)
                    {
                        File.Copy(sortedFileList[i].ToString(), Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath) + "\\" + Path.GetFileName(sortedFileList[i].ToString()), true);
                        UnityEngine.Debug.Log("A total of 5 logs (max) were collected and bundled to be sent!");
                    }

                }
                else
                {
                    for (int i = 0; i < iLogCount; i++)
                    {
                        File.Copy(sortedFileList[i].ToString(), Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sSubmittedLogsFilePath) + "\\" + Path.GetFileName(sortedFileList[i].ToString()), true);
                    }
                }
                UnityEngine.Debug.Log("A total of " + iLogCount + " E6 Apex logs were collected and bundled to be sent!");
                API_Table.bLocalLogsReady = true;
            }
        }
        else
        {
            UnityEngine.Debug.Log("No E6 Apex log files found! E6 Connect may not be installed on user's system.");
        }
        // This is set regardless of what was found, so missing or empty folders never hold up
        // WaitForLogsToBeReady.
        API_Table.bLocalLogsReady = true;
    }

    /// <summary>
    /// This function closes the submission result UI.
    /// </summary>
    public void CloseSubmissionResult()
    {
        SendSuccess.SetActive(false);
        SendError.SetActive(false);
    }

    /// <summary>
    /// This function allows users to use the tab key to navigate through the email submission form. 
    /// </summary>
    private void Update()
    {
        // Tab moves to the selectable below the current one. An InputField target gets a synthetic
        // click so it enters edit mode.
        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject != null)
        {
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            if (next != null)
            {

                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }

    }

}
