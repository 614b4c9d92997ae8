/*
 * Ties a toggle to the shared handedness flag: on means right-handed and off means left-handed.
 * Each change is stored in API_Table.bRightHanded and sent through the ApogeeComms component on
 * the EntryPoint object.
 */
using UnityEngine;
using UnityEngine.UI;
using Apogee.Comms;

public class HandednessToggleSwitch : MonoBehaviour
{
    public Image Background;
    public Toggle ThisToggle;
    public Sprite BackgroundOn;
    public Sprite BackgroundOff;

    ApogeeComms apogeeComms;
    void Start()
    {
        // The background is set once from the toggle's starting state; the listener registered
        // below does not call ChangeBackground.
        ChangeBackground();
        
        GameObject EntryPointGO = GameObject.Find("EntryPoint");

        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }

        // The listener reads isOn rather than its argument, and it relies on apogeeComms having
        // been cached above.
        ThisToggle.onValueChanged.AddListener((bool b) =>
        {
            if (ThisToggle.isOn)
            {
                if(name != null)
                {
                    Debug.Log("User set " + name + " to RIGHT.");
                    API_Table.bRightHanded = true;
                    apogeeComms.SendHandedness(API_Table.bRightHanded);
                }
            }
            else if (!ThisToggle.isOn)
            {
                if (name != null)
                {
                    Debug.Log("User set " + name + " to LEFT.");
                    API_Table.bRightHanded = false;
                    apogeeComms.SendHandedness(API_Table.bRightHanded);
                }
            }

        });
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        ReadInitialStats();
    }

    /// <summary>
    /// Runs on every enable and only logs the current state; nothing is sent to the hardware.
    /// </summary>
    public void ReadInitialStats()
    {
        if (ThisToggle.isOn)
        {
            if (name != null)
            {
                Debug.Log("Initial state of " + name + " is set to RIGHT.");
            }
        }
        else if (!ThisToggle.isOn)
        {
            if (name != null)
            {
                Debug.Log("Initial state of " + name + " is set to LEFT.");
            }
        }

    }

    public void ChangeBackground()
    {
        if(ThisToggle.isOn)
        {
            Background.sprite = BackgroundOn;
        }
        else
        {
            Background.sprite = BackgroundOff;
        }            
    }
}
