/*
 * Developer panel for shot-adjustment settings held in API_Table. On enable it requests the
 * settings, shows a loading state and polls once a second until API_Table reports them ready, then
 * fills both the editable input fields and the signed read-only labels. ApplyValues validates the
 * input fields (skipped in type B mode), converts percentages back to multipliers, writes them to
 * API_Table and raises the apply flag, then re-reads and briefly shows a confirmation. UseTypeB
 * chooses the adjustment section shown and whether values come from the fields or from the labels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DevTools : MonoBehaviour
{
    public bool UseTypeB;

    public Text iGain;
    public Text iDistancePerPixel;
    public Text iGreyscaleBounds;

    public InputField fClubSpeed;
	public InputField fClubFaceAngle;
    public InputField fClubPathAngle;
    public InputField fBallSpeed;
    public InputField fLaunchAngle;
    public InputField fBackSpin;
    public InputField fSideSpin;

    public Text txtClubSpeed;
    public Text txtClubFaceAngle;
    public Text txtClubPathAngle;
    public Text txtBallSpeed;
    public Text txtLaunchAngle;
    public Text txtBackSpin;
    public Text txtSideSpin;

    public Button btnBackSpinDecrease;
    public Button btnBackSpinIncrease;
    public Button btnSideSpinDecrease;
    public Button btnSideSpinIncrease;

    public GameObject ValidityWarning;
    public GameObject PushConfirmation;

    public GameObject AdjustmentsSection;
    public GameObject AdjustmentsSectionB;
    public GameObject ReadoutsSection;

    public GameObject ReadingValues;

    public GameObject btnWiFiCredentialsGO;
    public GameObject WiFiCredentialsDialogGO;
    public GameObject WiFiNoDeviceDetectedWarningGO;

    public GameObject UnitSelectWindowGO;

    public Color ValidColor;
    public Color InvalidColor;

    /// <summary>
    /// Static, so the count is shared by every DevTools instance; ApplyValues resets it before
    /// ValidateValues counts the fields that pass.
    /// </summary>
    public static int iConfirmedValues;

    private bool bAllValuesValid;

    void OnEnable()
    {
        ReadingValues.SetActive(true);
        AdjustmentsSection.SetActive(false);
        AdjustmentsSectionB.SetActive(false);
        ReadoutsSection.SetActive(false);
        ValidityWarning.SetActive(false);
        PushConfirmation.SetActive(false);
        // Sets the request flag in API_Table; WaitToReadValues then waits for bApogeeSettingsReady
        // before anything is shown.
        API_Table.bReadDeveloperKitSettings = true;

        btnWiFiCredentialsGO.SetActive(API_Table.bApogeeCommsConnected);
        WiFiNoDeviceDetectedWarningGO.SetActive(API_Table.bApogeeCommsConnected == false);

        ResetColors();

        // The spin buttons are disabled because back spin and side spin show "NA" and are never
        // applied.
        btnBackSpinDecrease.interactable = false;
        btnBackSpinIncrease.interactable = false;
        btnSideSpinDecrease.interactable = false;
        btnSideSpinIncrease.interactable = false;

        StartCoroutine(WaitToReadValues());
    }

    void Start()
    {

    }

    void Update()
    {
        // Re-checked every frame so the Wi-Fi button and the no-device warning follow the
        // connection state while the panel is open.
        btnWiFiCredentialsGO.SetActive(API_Table.bApogeeCommsConnected);
        WiFiNoDeviceDetectedWarningGO.SetActive(API_Table.bApogeeCommsConnected == false);
    }

    /// <summary>
    /// Polls once per second; when the settings are not ready it starts a fresh coroutine for the
    /// next check, so polling continues until they are.
    /// </summary>
    IEnumerator WaitToReadValues()
    {
        yield return new WaitForSeconds(1);
        if (API_Table.bApogeeSettingsReady)
            ReadValues();
        else StartCoroutine(WaitToReadValues());
    }

    private void ReadValues()
    {
        // Speed adjustments are multipliers shown as a percent offset, adj * 100 - 100, so 1.05
        // shows 5 and 0.9 shows -10; angle adjustments are shown unchanged.
        fClubSpeed.text = (-1f * (100f - (API_Table.fClubSpeedAdjustment * 100f))).ToString();
        fClubFaceAngle.text = API_Table.fClubFaceAngleAdjustment.ToString();
        fClubPathAngle.text = API_Table.fClubPathAngleAdjustment.ToString();
        fBallSpeed.text = (-1f * (100f - (API_Table.fBallSpeedAdjustment * 100f))).ToString();
        fLaunchAngle.text = API_Table.fLaunchAngleAdjustment.ToString();
        fBackSpin.text = "NA";
        fSideSpin.text = "NA";

        // The labels use a signed format with no decimals, so 5 shows "+5", -10 shows "-10" and
        // zero shows "0".
        txtClubSpeed.text = (-1f * (100f - (API_Table.fClubSpeedAdjustment * 100f))).ToString("+#;-#;0");
        txtClubFaceAngle.text = API_Table.fClubFaceAngleAdjustment.ToString("+#;-#;0");
        txtClubPathAngle.text = API_Table.fClubPathAngleAdjustment.ToString("+#;-#;0");
        txtBallSpeed.text = (-1f * (100f - (API_Table.fBallSpeedAdjustment * 100f))).ToString("+#;-#;0");
        txtLaunchAngle.text = API_Table.fLaunchAngleAdjustment.ToString("+#;-#;0");
        txtBackSpin.text = "NA";
        txtSideSpin.text = "NA";

        iGain.text = API_Table.aApogeeSettings.Gain[1].ToString();
        // Each distance-per-pixel value is rounded to three decimals, so 0.12345 shows as 0.123.
        iDistancePerPixel.text = "Cam 0x: " + (Mathf.Round(API_Table.aApogeeSettings.DistancePerPixelXCam0 * 1000) / 1000) + ", Cam1x: " + (Mathf.Round(API_Table.aApogeeSettings.DistancePerPixelX * 1000) / 1000); 
        iGreyscaleBounds.text = API_Table.aApogeeSettings.PixelGrayscaleMin + "-" + API_Table.aApogeeSettings.PixelGrayscaleMax;

        ReadingValues.SetActive(false);

        if (!UseTypeB)
            AdjustmentsSection.SetActive(true);

        else AdjustmentsSectionB.SetActive(true);

        ReadoutsSection.SetActive(true);
    }

    public void ApplyValues()
    {
        iConfirmedValues = 0;
        ValidateValues();

        if (bAllValuesValid)
        {
            if (UseTypeB)
            {
                // Type B reads the signed labels; float.Parse accepts the leading plus, and a
                // label of +5 becomes a multiplier of 1 + 5 / 100 = 1.05.
                float fCSA = float.Parse(txtClubSpeed.text);
                API_Table.fClubSpeedAdjustment = (1 + (fCSA / 100f));

                API_Table.fClubFaceAngleAdjustment = float.Parse(txtClubFaceAngle.text);
                API_Table.fClubPathAngleAdjustment = float.Parse(txtClubPathAngle.text);

                float fBSA = float.Parse(txtBallSpeed.text);
                API_Table.fBallSpeedAdjustment = (1 + (fBSA / 100f));

                API_Table.fLaunchAngleAdjustment = float.Parse(txtLaunchAngle.text);
            }
            else
            {
                // Input-field mode uses the same percent-to-multiplier conversion, so 20 in the
                // field gives 1.2.
                API_Table.fClubSpeedAdjustment = 1 + float.Parse(fClubSpeed.text) / 100f;
                API_Table.fClubFaceAngleAdjustment = float.Parse(fClubFaceAngle.text);
                API_Table.fClubPathAngleAdjustment = float.Parse(fClubPathAngle.text);
                API_Table.fBallSpeedAdjustment = 1 + float.Parse(fBallSpeed.text) / 100f;
                API_Table.fLaunchAngleAdjustment = float.Parse(fLaunchAngle.text);
            }

            API_Table.bApplyDeveloperKitSettings = true;
            ValidityWarning.SetActive(false);
            PushConfirmation.SetActive(true);
            // Re-reading after the write refreshes the fields and the labels from API_Table in
            // their displayed form.
            ReadValues();
            StartCoroutine(TimeoutConfirmation());
        }
        else
        {
            // Deactivating first means a repeated failure activates the warning again and runs its
            // enable callbacks, even if it was already showing.
            ValidityWarning.SetActive(false);
            ValidityWarning.SetActive(true);
        }
    }

    public void SetWiFiCredentials()
    {
        WiFiCredentialsDialogGO.SetActive(true);
    }

    public void CancelWiFiCreds()
    {
        WiFiCredentialsDialogGO.SetActive(false);
    }

    public void OpenManualConnect()
    {
        UnitSelectWindowGO.SetActive(true);
    }

    public IEnumerator TimeoutConfirmation()
    {
        yield return new WaitForSeconds(5);
        PushConfirmation.SetActive(false);
    }

    /// <summary>
    /// Type B skips the checks and always counts as valid. Otherwise a field passes only if it
    /// parses and lies in range, 0–100 for the speeds and 0–360 for the angles; each passing field
    /// turns ValidColor and adds one to the count, and all five must pass.
    /// </summary>
    public void ValidateValues()
    {
        if (UseTypeB)
        {
            bAllValuesValid = true;
            return;
        }

        float fValue;

        // Club Speed
        if (!float.TryParse(fClubSpeed.text, out fValue) || fValue > 100 || fValue < 0)
            fClubSpeed.image.color = InvalidColor;
        else
        {
            fClubSpeed.image.color = ValidColor;
            iConfirmedValues++;
        }

        // Club Face Angle
        if (!float.TryParse(fClubFaceAngle.text, out fValue) || fValue > 360 || fValue < 0)
            fClubFaceAngle.image.color = InvalidColor;
        else
        {
            fClubFaceAngle.image.color = ValidColor;
            iConfirmedValues++;
        }

        // Club Path Angle
        if (!float.TryParse(fClubPathAngle.text, out fValue) || fValue > 360 || fValue < 0)
            fClubPathAngle.image.color = InvalidColor;
        else
        {
            fClubPathAngle.image.color = ValidColor;
            iConfirmedValues++;
        }

        // Ball Speed
        if (!float.TryParse(fBallSpeed.text, out fValue) || fValue > 100 || fValue < 0)
            fBallSpeed.image.color = InvalidColor;
        else
        {
            fBallSpeed.image.color = ValidColor;
            iConfirmedValues++;
        }

        // Launch Angle
        if (!float.TryParse(fLaunchAngle.text, out fValue) || fValue > 360 || fValue < 0)
            fLaunchAngle.image.color = InvalidColor;
        else
        { 
            fLaunchAngle.image.color = ValidColor;
            iConfirmedValues++;
        }

        if (iConfirmedValues < 5)
            bAllValuesValid = false;
        else bAllValuesValid = true;
    }

    private void ResetColors()
    {
        fClubSpeed.image.color = ValidColor;
        fClubFaceAngle.image.color = ValidColor;
        fClubPathAngle.image.color = ValidColor;
        fBallSpeed.image.color = ValidColor;
        fLaunchAngle.image.color = ValidColor;
    }
}
