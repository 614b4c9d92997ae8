/*
 * Shows the device identity and IP from API_Table each frame, replacing them with "Offline." while
 * the system is offline. It keeps an optional handedness toggle visible and usable only while
 * online. Update caches the strings in ReadAPIValues, then PublishDeviceInfo copies them to the
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceInfo : MonoBehaviour
{
    private string sDeviceName;
    private string sDeviceSerial;
    private string sIPAddress;

    public Text txtDeviceName;
    public Text txtDeviceSerial;
    public Text txtIPAddress;

    public Toggle tglHandedness;

    void Start()
    {
        // The toggle is optional; its on state is taken from API_Table only here in Start, not on
        // each frame.
        if (tglHandedness != null)
        {
            tglHandedness.enabled = API_Table.bSystemOnline;
            tglHandedness.interactable = API_Table.bSystemOnline;
            tglHandedness.isOn = API_Table.bRightHanded;
            tglHandedness.gameObject.SetActive(API_Table.bSystemOnline);
        }
    }

    void Update()
    {
        ReadAPIValues();
        PublishDeviceInfo();

        if (tglHandedness != null)
        {
            tglHandedness.enabled = API_Table.bSystemOnline;
            tglHandedness.interactable = API_Table.bSystemOnline;
            tglHandedness.gameObject.SetActive(API_Table.bSystemOnline);
            // Requires a CanvasGroup on the toggle's object, because the result of GetComponent is
            // used without a null check.
            if (API_Table.bSystemOnline == false)
                tglHandedness.GetComponent<CanvasGroup>().alpha = 0.25f;
            else tglHandedness.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    private void ReadAPIValues()
    {
        if (API_Table.bSystemOnline == false)
        {
            sDeviceName = "Offline.";
            sDeviceSerial = "Offline.";
            sIPAddress = "Offline.";
        }
        else
        {
            sDeviceName = API_Table.sDeviceSerial.ToString();
            sDeviceSerial = API_Table.sDeviceSerial.ToString();
            sIPAddress = API_Table.sDeviceIP.ToString();
        }
    }

    private void PublishDeviceInfo()
    {
        txtDeviceName.text = sDeviceSerial ;
        txtDeviceSerial.text = sDeviceSerial;
        txtIPAddress.text = sIPAddress;
    }
}
