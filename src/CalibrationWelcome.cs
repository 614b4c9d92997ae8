/*
 * Shows the wizard's connection check. On enable it resets to the thinking indicator and shows the
 * Next button only if the comms link is up and default settings have arrived. Each frame, once
 * both flags hold, it switches to success, clears the wizard's error state and shows Next. The
 * logging and comms components are looked up once, in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalibrationWelcome : MonoBehaviour
{
    public GameObject ConnectionThinking; // Thinking Animation
    public GameObject ConnectionFail; // Fail Animation
    public GameObject ConnectionSuccess; // Success Animation

    public AudioClip Audio_Success;
    public AudioClip Audio_Fail;
    public AudioClip Audio_WizardComplete;

    // Git Code Connectors
    private GameObject WizardEntryPointGO;
    private GameObject EntryPointGO;
    private VSDashboardLogs.VSDashboardLogging VSLogs;
    Apogee.Comms.ApogeeComms apogeeComms;

    public GameObject NextButton;

    private void OnEnable()
    {
        ConnectionThinking.SetActive(true);
        ConnectionFail.SetActive(false);
        ConnectionSuccess.SetActive(false);
        // Hidden until both flags hold, so returning to this screen after connecting shows Next at
        // once.
        NextButton.SetActive(API_Table.bApogeeCommsConnected && API_Table.bRecievedDefaultApogeeSettings);
    }

    private void Start()
    {
        EstablishConnections();
    }

    void Update()
    {
        if(API_Table.bApogeeCommsConnected && API_Table.bRecievedDefaultApogeeSettings) {
            ConnectionThinking.SetActive(false);
            ConnectionSuccess.SetActive(true);
            WizardNavigationSystem.bErrorState = false;
            NextButton.SetActive(API_Table.bApogeeCommsConnected);
        }
    }

    // Used to establish connections with API
    public void EstablishConnections() {
        Debug.Log("Establishing Connection to Entry Point and Logging System");
        WizardEntryPointGO = GameObject.Find("WizardEntryPoint");
        EntryPointGO = GameObject.Find("EntryPoint");

        if(VSLogs == null) {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogs.VSDashboardLogging>(); 
        }

        if(apogeeComms == null) {
            apogeeComms = EntryPointGO.GetComponent<Apogee.Comms.ApogeeComms>(); 
        }
    }
}
