/*
 * Each button carries its own tooltip title, contents and troubleshooting text. TriggerToolTip
 * copies them into shared static fields for the tooltip dialogs to read, then raises either the
 * wizard's or the dashboard's tooltip flag depending on API_Table.bInCalibration.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QueryButton : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance, so these hold the text of whichever button triggered last.
    /// </summary>
    public static string szToolTipTitle;
    public static string szToolTipContents;
    public static string szTroubleshootingContents;
    public static bool bTroubleshootable;

    public bool HasTroubleshoot;
    public string ToolTipTitle;
    [TextArea(15, 20)]
    public string ToolTipContents;

    [TextArea(15, 20)]
    public string TroubleshootContents;

    // Use this for initialization
    void Start ()
    {

	}

    void OnEnable()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void TriggerToolTip()
    {
        szToolTipTitle = ToolTipTitle;
        szToolTipContents = ToolTipContents;
        szTroubleshootingContents = TroubleshootContents;

        bTroubleshootable = HasTroubleshoot;

        // During calibration the wizard's tooltip flag is raised; otherwise NavigationFunctions
        // shows its ToolTipDialog on its next Update.
        if (API_Table.bInCalibration)
            WizardNavigationSystem.bWizardToolTipActive = true;
        else
            NavigationFunctions.bToolTipActive = true;
    }
}
