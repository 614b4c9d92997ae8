using UnityEngine;
using UnityEngine.UI;

public class ChangeDeviceName : MonoBehaviour
{
    public Text DeviceName; // Name display text
    public InputField Input_DeviceName; // Create new name text

    private void Start()
    {
        CheckDeviceName();
    }

    private void Update()
    {
        
    }

    public void OnEnable()
    {
        CheckDeviceName();
        // Clears text left from an earlier visit.
        Input_DeviceName.text = "";
    }

    public void CheckDeviceName()
    {
        if (DeviceName != null)
        {
            DeviceName.text = NavigationFunctions.sDeviceName;
        }
    }

    // Called when button input is touched to save the new device/zone name locally
    public void ChangeName()
    {
        // An empty field saves an empty name; both copies are set so they stay in step.
        NavigationFunctions.sDeviceName = Input_DeviceName.text.ToString();
        API_Table.sDeviceName = NavigationFunctions.sDeviceName;
    }
}
