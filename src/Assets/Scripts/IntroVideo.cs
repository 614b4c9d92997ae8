/*
 * Runs the intro video panel. On enable it logs the opening and sets the "hide" toggle from the
 * saved setting; Dismiss saves the toggle, then raises a shared flag that asks other code to close
 * the panel.
 */
using UnityEngine;
using Apogee.Comms;
using UnityEngine.UI;
using VSDashboardLogs;

public class IntroVideo : MonoBehaviour
{
    public GameObject btnDismiss;
    public GameObject toggleHideIntroVideo;

    float fDeltaTimeSeconds;
    float fCurrentTimeSeconds;
    float fLastTimeSeconds;

    VSDashboardLogging VSLogs;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        GameObject EntryPointGO = GameObject.Find("EntryPoint");

        // The logger is looked up once and reused on later enables.
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogging>();
        }
        VSLogs.Log(VSDashboardLogging.eSeverity.eInformation, "IntroVideoEnabled", false, false);
        toggleHideIntroVideo.GetComponent<Toggle>().isOn = AIDSettings.bHideIntroVideo;
    }

    // Update is called once per frame
    void Update()
    {
        fLastTimeSeconds = fCurrentTimeSeconds;
        fCurrentTimeSeconds = Time.time;
        fDeltaTimeSeconds = fCurrentTimeSeconds - fLastTimeSeconds;
    }

    public void Dismiss()
    {
        // The setting is saved to file before the close flag is raised.
        AIDSettings.bHideIntroVideo = toggleHideIntroVideo.GetComponent<Toggle>().isOn;
        AIDSettings.SaveSettingsFile();
        API_Table.bCloseIntroVideo = true;
    }
}
