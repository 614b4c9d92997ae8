/*
 * Drives a cooling-status panel from the shared static API_Table each frame: fan icons spin and
 * change colour by RPM, two thermometer gauges show probe temperatures, and warning banners
 * appear. Update either blanks the panel when the system is offline or runs a fixed sequence: read
 * values, spin the fans, classify the fans, classify the temperatures, pick the banner, then write
 * the failure and temperature flags back into API_Table. When dual-tee is set and right-handed is
 * not, every read uses the Left-prefixed fields instead. The Celsius/Fahrenheit choice is kept in
 * PlayerPrefs, loaded in OnEnable and flipped by SetTempUnit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoolingSystem : MonoBehaviour
{
    public GameObject Fan1;
    public GameObject Fan2;
    public GameObject YellowWARN;
    public GameObject RedWARN;
    public GameObject Warning;

    public Image imgFan1;
    public Image imgFan2;

    /// <summary>
    /// Fan tints are drawn at 75% opacity, while FanColor_Null drops to 25% to grey the icons out
    /// while the system is offline.
    /// </summary>
    private Color FanColor_Warning = new Color(255f / 255f, 154f / 255f, 000f, 0.75f);
    private Color FanColor_Failure = new Color(255f, 000f, 000f, 0.75f);
    private Color FanColor_Normal = new Color(255f, 255f, 255f, 0.75f);
    private Color FanColor_Null = new Color(255f, 255f, 255f, 0.25f);

    /// <summary>
    /// Truncated integer copy of the probe A reading; the colour bands and the displayed number
    /// both use it rather than the float.
    /// </summary>
    private int iTemperatureA = 0;
    private float fTemperatureA = 0.00f;

    private int iTemperatureB = 0;
    private float fTemperatureB = 0.00f;

    /// <summary>
    /// True when readings are shown in Fahrenheit; mirrors the PlayerPrefs key "Using Fahrenheit",
    /// stored as 1 or 0.
    /// </summary>
    private bool bIsFahrenheit;

    private int iFan1RPM;
    private int iFan2RPM;

    public Text txtTempA;
    public Text txtTempB;
    public Text TempASymbol;
    public Text TempBSymbol;
    public Text TempButtonSymbol;

    public Image TempBaseA;
    public Image TempMercuryA;
    public GameObject ThermometerA;

    public Image TempBaseB;
    public Image TempMercuryB;
    public GameObject ThermometerB;

    /// <summary>
    /// TempColor_Null has zero alpha, so the gauge vanishes while offline, and TempTextColor_Null
    /// leaves the text at 25% opacity.
    /// </summary>
    private Color TempColor_Warning = new Color(255f, 000f, 000f, 1.00f);
    private Color TempColor_Normal = new Color(000f, 255f, 000f, 1.00f);
    private Color TempColor_Cold = new Color(000f, 100f / 255f, 255f / 255f, 1.00f);
    private Color TempColor_Null = new Color(255f, 255f, 255f, 0.00f);
    private Color TempTextColor_Null = new Color(255f, 255f, 255f, 0.25f);

    /// <summary>
    /// Set by ReadFans each frame; for each fan at most one of warning and failure is true, and
    /// both false means the fan is normal.
    /// </summary>
    private bool bFan1Warning;
    private bool bFan1Failure;
    private bool bFan2Warning;
    private bool bFan2Failure;

    private bool bTempWarningA;
    private bool bTempWarningB;

    // Start is called before the first frame update
    void Start()
    {       
    }

    // Update is called once per frame
    void Update()
    {
        // Offline: grey the fans and hide the gauges, then return before any value is read, so the
        // flags in API_Table keep whatever was last pushed.
        if (!API_Table.bSystemOnline)
        {
            imgFan1.color = FanColor_Null;
            imgFan2.color = FanColor_Null;

            TempBaseA.color = TempColor_Null;
            TempMercuryA.color = TempColor_Null;
            txtTempA.color = TempTextColor_Null;

            TempBaseB.color = TempColor_Null;
            TempMercuryB.color = TempColor_Null;
            txtTempB.color = TempTextColor_Null;

            Warning.SetActive(false);
            txtTempA.text = "--";
            txtTempB.text = "--";

            return;
        }

        // ReadAPIValues has to run first so ReadFans classifies this frame's RPM rather than the
        // value cached by OnEnable or the previous frame.
        ReadAPIValues();

        // Spin speed in degrees per second is RPM / 2 with integer division, scaled by frame time;
        // 1201 RPM gives 600 degrees per second, or 10 degrees in a 1/60 s frame.
        if (API_Table.bDualTee && API_Table.bRightHanded == false)
        {
            Fan1.transform.Rotate(0, 0, (API_Table.iLeftFan1_RPM / 2) * Time.deltaTime);
            Fan2.transform.Rotate(0, 0, (API_Table.iLeftFan2_RPM / 2) * Time.deltaTime);
        }
        else
        {
            Fan1.transform.Rotate(0, 0, (API_Table.iFan1_RPM / 2) * Time.deltaTime);
            Fan2.transform.Rotate(0, 0, (API_Table.iFan2_RPM / 2) * Time.deltaTime);
        }

        // Order matters: the Read methods set the flags, CheckTempWarnings runs after
        // CheckFanWarnings so a temperature alarm's red banner overrides a fan's yellow one, and
        // the flags are pushed last.
        ReadFans();
        ReadTempA();
        ReadTempB();
        CapStats();
        CheckFanWarnings();
        CheckTempWarnings();
        PushWarningsToAPITable();
    }

    /// <summary>
    /// Uses the same dual-tee/handedness test as Update, ReadTempA and ReadTempB; changing the rule
    /// means changing all four places.
    /// </summary>
    private void ReadAPIValues()
    {
        if (API_Table.bDualTee && API_Table.bRightHanded == false)
        {
            iFan1RPM = API_Table.iLeftFan1_RPM;
            iFan2RPM = API_Table.iLeftFan2_RPM;

            fTemperatureA = API_Table.fLeftTemperatureC_A;
            fTemperatureB = API_Table.fLeftTemperatureC_B;
        }
        else
        {
            iFan1RPM = API_Table.iFan1_RPM;
            iFan2RPM = API_Table.iFan2_RPM;

            fTemperatureA = API_Table.fTemperatureC_A;
            fTemperatureB = API_Table.fTemperatureC_B;
        }
    }

    /// <summary>
    /// Copies only the failure and temperature flags into API_Table; fan warnings in the 100–399
    /// RPM band stay local to this panel.
    /// </summary>
    private void PushWarningsToAPITable()
    {
        if (bFan1Failure)
            API_Table.bFan1_FailWarning = true;
        else API_Table.bFan1_FailWarning = false;

        if (bFan2Failure)
            API_Table.bFan2_FailWarning = true;
        else API_Table.bFan2_FailWarning = false;

        if (bTempWarningA)
            API_Table.bTempA_Warning = true;
        else API_Table.bTempA_Warning = false;

        if (bTempWarningB)
            API_Table.bTempB_Warning = true;
        else API_Table.bTempB_Warning = false;
    }

    /// <summary>
    /// Classifies each fan by RPM: 400 and above is normal, 100 to 399 is a warning, and anything
    /// under 100, negatives included, is a failure. For example, 250 RPM turns the icon orange at
    /// full size, while 50 RPM turns it red and makes it pulse.
    /// </summary>
    public void ReadFans()
    {
        // ----- Fan 1 -----

        if (iFan1RPM < 400 && iFan1RPM > 99)
        {
            imgFan1.color = FanColor_Warning;
            imgFan1.transform.localScale = new Vector3(1f, 1f, 1f);
            bFan1Warning = true;
            bFan1Failure = false;
        }
        else if (iFan1RPM < 100)
        {
            imgFan1.color = FanColor_Failure;
            // PingPong(Time.time * 3, 1) sweeps 0 to 1 and back every 2/3 s, and Lerp maps that
            // onto a scale of 0.8 to 1.0; X and Y use the same value, so the icon pulses evenly.
            imgFan1.transform.localScale = new Vector3(
            Mathf.Lerp(0.8f, 1f, Mathf.PingPong(Time.time * 3f, 1f)), // Min scale X is 80%
            Mathf.Lerp(0.8f, 1f, Mathf.PingPong(Time.time * 3f, 1f)), // Min scale Y is 80%
            imgFan1.transform.localScale.z); // Keep Z scale unchanged
            bFan1Failure = true;
            bFan1Warning = false;
        }
        else
        {
            imgFan1.color = FanColor_Normal;
            // Scale is reset to 1 in the non-failure branches so an icon that was pulsing does not
            // stay stuck at a shrunken size.
            imgFan1.transform.localScale = new Vector3(1f, 1f, 1f);
            bFan1Warning = false;
            bFan1Failure = false;
        }

        // ----- Fan 2 -----

        if (iFan2RPM < 400 && iFan2RPM > 99)
        {
            imgFan2.color = FanColor_Warning;
            imgFan2.transform.localScale = new Vector3(1f, 1f, 1f);
            bFan2Warning = true;
            bFan2Failure = false;
        }
        else if (iFan2RPM < 100)
        {
            imgFan2.color = FanColor_Failure;
            imgFan2.transform.localScale = new Vector3(
            Mathf.Lerp(0.8f, 1f, Mathf.PingPong(Time.time * 3f, 1f)), // Min scale X is 80%
            Mathf.Lerp(0.8f, 1f, Mathf.PingPong(Time.time * 3f, 1f)), // Min scale Y is 80%
            imgFan2.transform.localScale.z); // Keep Z scale unchanged
            bFan2Warning = false;
            bFan2Failure = true;
        }
        else
        {
            imgFan2.color = FanColor_Normal;
            imgFan2.transform.localScale = new Vector3(1f, 1f, 1f);
            bFan2Warning = false;
            bFan2Failure = false;
        }
    }

    /// <summary>
    /// Chooses the banner from the fan flags; when a warning and a failure both exist, the failure
    /// branch runs second, so red wins. The all-clear test also checks bTempWarningA so a hot probe
    /// A is not cleared here; probe B is left to CheckTempWarnings, which runs next.
    /// </summary>
    public void CheckFanWarnings()
    {
        if (bFan1Warning || bFan2Warning)
        {
            YellowWarning();
            Warning.SetActive(true);
        }


        if (bFan1Failure || bFan2Failure)
        {
            RedWarning();
            Warning.SetActive(true);
        }

        if (!bFan1Failure && !bFan2Failure && !bFan1Warning && !bFan2Warning && !bTempWarningA)
        {
            NoWarning();
            Warning.SetActive(false);
        }
    }

    /// <summary>
    /// Runs after CheckFanWarnings and can overwrite its banner. A hot probe wobbles its
    /// thermometer by ±5 degrees using the sine of Time.time * 20, about 3.2 cycles per second.
    /// </summary>
    public void CheckTempWarnings()
    {
        if (bTempWarningA)
        {
            RedWarning();
            ThermometerA.transform.rotation = Quaternion.Euler(0, 0, 5f * Mathf.Sin(Time.time * 20f));
            Warning.SetActive(true);
        }
        // Clears only when no fan flag is set either, so a fan banner chosen just before is not
        // wiped out.
        if (!bTempWarningA && !bFan1Failure && !bFan2Failure && !bFan1Warning && !bFan2Warning)
        {
            ThermometerA.transform.rotation = Quaternion.Euler(0, 0, 0);
            NoWarning();
            Warning.SetActive(false);
        }

        if (bTempWarningB)
        {
            RedWarning();
            ThermometerB.transform.rotation = Quaternion.Euler(0, 0, 5f * Mathf.Sin(Time.time * 20f));
            Warning.SetActive(true);
        }
        // Also requires probe A to be cool; otherwise this clear would undo the red banner that
        // probe A just set.
        if (!bTempWarningB && !bFan1Failure && !bFan2Failure && !bFan1Warning && !bFan2Warning && !bTempWarningA)
        {
            ThermometerB.transform.rotation = Quaternion.Euler(0, 0, 0);
            NoWarning();
            Warning.SetActive(false);
        }
    }

    /// <summary>
    /// Reads probe A straight from API_Table, repeating ReadAPIValues' choice of field, then scales
    /// the mercury bar, writes the text in the chosen unit and colours the gauge by band.
    /// </summary>
    public void ReadTempA()
    {
        if (API_Table.bDualTee && API_Table.bRightHanded == false)
        {
            fTemperatureA = API_Table.fLeftTemperatureC_A;
            // Mercury height is the Celsius reading / 100, so 50 °C gives a Y scale of 0.5 and 100
            // °C a scale of 1; it uses the unrounded float, while text and colour use the
            // truncated int.
            TempMercuryA.transform.localScale = new Vector3(1f, fTemperatureA / 100, 1f);
            iTemperatureA = (int)API_Table.fLeftTemperatureC_A;
        }
        else
        {
            fTemperatureA = API_Table.fTemperatureC_A;
            TempMercuryA.transform.localScale = new Vector3(1f, fTemperatureA / 100, 1f);
            iTemperatureA = (int)API_Table.fTemperatureC_A;
        }

        if (bIsFahrenheit == false)
        {
            txtTempA.text = iTemperatureA.ToString();
        }
        else
        {
            // Integer Fahrenheit conversion from the already truncated Celsius value: 37 °C gives
            // 37 * 9 = 333, then / 5 = 66, then + 32 = 98.
            txtTempA.text = (((iTemperatureA * 9) / 5) + 32).ToString();
        }

        // Bands on the truncated value: under 35 is cold (blue), over 85 is a warning (red), and
        // 35 to 85 inclusive is normal (green); 85.9 truncates to 85 and stays green.
        if (iTemperatureA < 35)
        {
            TempBaseA.color = TempColor_Cold;
            TempMercuryA.color = TempColor_Cold;
            txtTempA.color = TempColor_Cold;
            bTempWarningA = false;
            ThermometerA.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (iTemperatureA > 85)
        {
            TempBaseA.color = TempColor_Warning;
            TempMercuryA.color = TempColor_Warning;
            txtTempA.color = TempColor_Warning;
            // Rotation is left alone here because CheckTempWarnings animates it while this flag is
            // true.
            bTempWarningA = true;
        }
        else
        {
            TempBaseA.color = TempColor_Normal;
            TempMercuryA.color = TempColor_Normal;
            txtTempA.color = TempColor_Normal;
            bTempWarningA = false;
            ThermometerA.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    /// <summary>
    /// Same steps and thresholds as ReadTempA, applied to probe B and its own gauge.
    /// </summary>
    public void ReadTempB()
    {
        if (API_Table.bDualTee && API_Table.bRightHanded == false)
        {
            fTemperatureB = API_Table.fLeftTemperatureC_B;
            TempMercuryB.transform.localScale = new Vector3(1f, fTemperatureB / 100, 1f);
            iTemperatureB = (int)API_Table.fLeftTemperatureC_B;
        }
        else
        {
            fTemperatureB = API_Table.fTemperatureC_B;
            TempMercuryB.transform.localScale = new Vector3(1f, fTemperatureB / 100, 1f);
            iTemperatureB = (int)API_Table.fTemperatureC_B;
        }

        if (bIsFahrenheit == false)
        {
            txtTempB.text = iTemperatureB.ToString();
        }
        else
        {
            txtTempB.text = (((iTemperatureB * 9) / 5) + 32).ToString();
        }

        if (iTemperatureB < 35)
        {
            TempBaseB.color = TempColor_Cold;
            TempMercuryB.color = TempColor_Cold;
            txtTempB.color = TempColor_Cold;
            bTempWarningB = false;
            ThermometerB.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (iTemperatureB > 85)
        {
            TempBaseB.color = TempColor_Warning;
            TempMercuryB.color = TempColor_Warning;
            txtTempB.color = TempColor_Warning;
            bTempWarningB = true;
        }
        else
        {
            TempBaseB.color = TempColor_Normal;
            TempMercuryB.color = TempColor_Normal;
            txtTempB.color = TempColor_Normal;
            bTempWarningB = false;
            ThermometerB.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    public void CapStats()
    {
    }

    /// <summary>
    /// Each banner helper sets both banner objects, so after any call exactly one or neither of
    /// RedWARN and YellowWARN is active; callers toggle the outer Warning object separately.
    /// </summary>
    public void YellowWarning()
    {
        RedWARN.SetActive(false);
        YellowWARN.SetActive(true);
    }

    public void RedWarning()
    {
        RedWARN.SetActive(true);
        YellowWARN.SetActive(false);
    }

    public void NoWarning()
    {
        RedWARN.SetActive(false);
        YellowWARN.SetActive(false);
    }

    /// <summary>
    /// Runs each time the panel is enabled: seeds the RPM cache from the default fan fields, logs
    /// the current readings, then loads the unit preference or, on first run, stores Celsius as the
    /// default.
    /// </summary>
    void OnEnable()
    {
        GetFanRPM();

        PushLogs();

        if (!PlayerPrefs.HasKey("Using Fahrenheit"))
        {
            bIsFahrenheit = false;
            // Writing 0 makes later enables take the GetTempUnit path; the symbols set here match
            // what DisplayTempUnit sets for Celsius.
            PlayerPrefs.SetInt("Using Fahrenheit", bIsFahrenheit == true ? 1 : 0);
            TempASymbol.text = "C";
            TempBSymbol.text = "C";
            TempButtonSymbol.text = "F";
        }
        else GetTempUnit();
    }

    /// <summary>
    /// Writes the current readings to the Unity console; the left-side values are logged only when
    /// dual-tee is set.
    /// </summary>
    private void PushLogs()
    {
        Debug.Log("System still online: " + API_Table.bSystemOnline);

        Debug.Log("Fan 1 RPM = " + API_Table.iFan1_RPM);
        Debug.Log("Fan 2 RPM = " + API_Table.iFan2_RPM);

        Debug.Log("Temperature Probe A = " + API_Table.fTemperatureC_A);
        Debug.Log("Temperature Probe B = " + API_Table.fTemperatureC_B);

        if (API_Table.bDualTee)
        {
            Debug.Log("Left Fan 1 RPM = " + API_Table.iLeftFan1_RPM);
            Debug.Log("Left Fan 2 RPM = " + API_Table.iLeftFan2_RPM);

            Debug.Log("Left Temperature Probe A = " + API_Table.fLeftTemperatureC_A);
            Debug.Log("Left Temperature Probe B = " + API_Table.fLeftTemperatureC_B);
        }
    }

    /// <summary>
    /// Reads the default fans regardless of handedness; Update overwrites these through
    /// ReadAPIValues before they are classified.
    /// </summary>
    public void GetFanRPM()
    {
        iFan1RPM = API_Table.iFan1_RPM;
        iFan2RPM = API_Table.iFan2_RPM;
    }

    public void SimulateCoolingEvent()
    {
        
    }

    public void CancelCoolingEvent()
    {
        
    }

    /// <summary>
    /// Toggle handler: flips the unit, saves it as 1 or 0 and updates the symbols; the numbers
    /// themselves change on the next Update.
    /// </summary>
    public void SetTempUnit()
    {
        bIsFahrenheit = !bIsFahrenheit;
        PlayerPrefs.SetInt("Using Fahrenheit", bIsFahrenheit == true ? 1 : 0);
        DisplayTempUnit();
    }

    public void GetTempUnit()
    {
        // Any nonzero stored value means Fahrenheit; GetInt returns 0 for a missing key, which
        // means Celsius.
        bIsFahrenheit = PlayerPrefs.GetInt("Using Fahrenheit") != 0;
        DisplayTempUnit();
    }

    /// <summary>
    /// The button symbol always shows the other unit, the one that pressing SetTempUnit would
    /// switch to.
    /// </summary>
    private void DisplayTempUnit()
    {
        if (bIsFahrenheit == false)
        {
            TempASymbol.text = "C";
            TempBSymbol.text = "C";
            TempButtonSymbol.text = "F";
        }
        else
        {
            TempASymbol.text = "F";
            TempBSymbol.text = "F";
            TempButtonSymbol.text = "C";
        }
    }
}
