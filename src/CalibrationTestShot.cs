/*
 * Drives a calibration test-shot screen. While active it keeps the launch monitor armed and
 * mirrors the connection and ball-detection flags held in API_Table into a thinking/fail/success
 * indicator with a prompt. It also pushes the handedness toggle to the device when it changes.
 * Whenever API_Table.bShotDataUpdated is raised, Update clears the flag and UpdateShotData derives
 * a face angle from launch direction and path, then writes the shared shot values into the text
 * fields. Connections must be found before the arming coroutine starts, because that coroutine
 * calls the comms component at once; spin-estimation and spin-conversion helpers work on the same
 * shared shot record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CalibrationTestShot : MonoBehaviour
{
    /// <summary>
    /// Weight pairs for CalculateFaceAngle; each face/path pair sums to 1, so launch direction is
    /// treated as a weighted blend of face and path angle, with drivers leaning most on the face
    /// and wedges most on the path.
    /// </summary>
    const float FACEANGLE_DRIVER_ADJUST = .85f;
    const float PATHANGLE_DRIVER_ADJUST = .15f;
    const float FACEANGLE_IRON_ADJUST = .75f;
    const float PATHANGLE_IRON_ADJUST  = .25f;
    const float FACEANGLE_WEDGE_ADJUST = .45f;
    const float PATHANGLE_WEDGE_ADJUST = .55f;

    public GameObject BallFoundThinking; // Thinking Animation
    public GameObject BallFoundFail; // Fail Animation
    public GameObject BallFoundSuccess; // Success Animation
    
    public AudioClip Audio_Success;
    public AudioClip Audio_Fail;
    public AudioClip Audio_WizardComplete;

    public Text txtPrompt; // Ready Prompt

    // Git Code Connectors
    private GameObject WizardEntryPointGO;
    private GameObject EntryPointGO;
    private VSDashboardLogs.VSDashboardLogging VSLogs;
    Apogee.Comms.ApogeeComms apogeeComms;

    public Text BallLaunchAngleData; // Ball Launch Angle
    public Text BallSpeedData; // Ball Speed
    public Text BallLaunchDirectionData; // Ball Launch Direction
    public Text ClubSpeedData; // Club SpeedS
    public Text ClubPathAngleData; // Club Path Angle
    public Text BackSpinData; // Back Spin
    public Text SideSpinData; // Side Spin
    public Text ClubType; // Club Type Text

    /// <summary>
    /// Update sends this toggle's value to the device whenever it differs from
    /// API_Table.bRightHanded; OnEnable hides its section on a dual tee.
    /// </summary>
    public Toggle RightHanded;
    public GameObject HandednessToggleSection;

    private void OnEnable()
    {
        // Each visit starts in the thinking state with a not-ready prompt; Update replaces this on
        // its first frame from the shared flags.
        BallFoundThinking.SetActive(true);
        BallFoundFail.SetActive(false);
        BallFoundSuccess.SetActive(false);
        txtPrompt.text = "NOT READY";

        // Must run before StartCoroutine, because CheckArmedState calls apogeeComms before its
        // first yield, which happens inside StartCoroutine itself.
        EstablishConnections();
        // Starts the self-repeating arm check, with a 2 second wait between query and check.
        StartCoroutine(CheckArmedState(2f));

        // Resets the shared saved flag whenever this screen is entered.
        API_Table.bSettingsSaved = false;

        // If Dual Tee
        if(API_Table.bDualTee) {
            HandednessToggleSection.SetActive(false);
        }else{
            HandednessToggleSection.SetActive(true);
            // Seeds the toggle from the stored value so Update does not resend an unchanged
            // handedness on the first frame.
            RightHanded.isOn = API_Table.bRightHanded;
        }

        // Wipes any earlier shot so the fields are not filled from stale data; this also clears
        // the update flag.
        ClearShotData();
    }

    private void OnDisable()
    {
        // Disarms the device when the screen is left, pairing with the arming done by
        // CheckArmedState.
        apogeeComms.Disarm();
    }

    private void Start()
    {
        
    }

    void Update() {
        // Sending only on a mismatch and then storing the new value means each toggle change
        // reaches the device once, not every frame.
        if(!API_Table.bDualTee && API_Table.bRightHanded != RightHanded.isOn) {
            apogeeComms.SendHandedness(RightHanded.isOn);
            API_Table.bRightHanded = RightHanded.isOn;
        }

        // A lost connection overrides the ball state and shows fail; otherwise the indicator
        // follows eBallDetected, and any state other than the three handled leaves the display
        // unchanged.
        if(!API_Table.bTF3Connected) {
            BallFoundThinking.SetActive(false);
            BallFoundFail.SetActive(true);
            BallFoundSuccess.SetActive(false);
            txtPrompt.text = "NOT READY";
        }else{
            switch (API_Table.eBallDetected) {
                case API_Table.ComponentStates.THINKING: {
                    BallFoundThinking.SetActive(true);
                    BallFoundFail.SetActive(false);
                    BallFoundSuccess.SetActive(false);
                    txtPrompt.text = "LOOKING FOR BALL";
                    break;
                }
                case API_Table.ComponentStates.FAIL: {
                    BallFoundThinking.SetActive(false);
                    BallFoundFail.SetActive(true);
                    BallFoundSuccess.SetActive(false);
                    txtPrompt.text = "NOT READY";
                    break;
                }
                case API_Table.ComponentStates.SUCCESS: {
                    BallFoundThinking.SetActive(false);
                    BallFoundFail.SetActive(false);
                    BallFoundSuccess.SetActive(true);
                    txtPrompt.text = "READY";
                    break;
                }
                default:
                break;
            }
        }

        

        if(API_Table.bShotDataUpdated) {
            // Cleared before the update so each shot is shown once; a later shot sets it again.
            API_Table.bShotDataUpdated = false;
            UpdateShotData();
        }
    }

    // Used to establish connections with API
    public void EstablishConnections() {
        // Looks up both entry objects by name on every call but fetches the logging and comms
        // components only while unset, so later calls keep the first components found.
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
    
    void ClearShotData() {
        API_Table.shotData.BallData.BallSpeed = 0;
        API_Table.shotData.BallData.LaunchAngle = 0;
        API_Table.shotData.BallData.DecentAngle = 0;
        API_Table.shotData.BallData.LaunchDirection = 0;
        API_Table.shotData.BallData.BackSpin = 0;
        API_Table.shotData.BallData.SideSpin = 0;
        API_Table.shotData.BallData.SpinAxis = 0;
        API_Table.shotData.BallData.TotalSpin = 0;

        API_Table.shotData.ClubData.ClubHeadSpeed = 0;
        API_Table.shotData.ClubData.ClubAngleFace = 0;
        API_Table.shotData.ClubData.ClubAnglePath = 0;
        API_Table.shotData.ClubData.AttackAngle = 0;
        API_Table.shotData.ClubData.SmashFactor = 0;
        API_Table.shotData.ClubData.ClubType = "";

        // Cleared last so Update does not display the zeroed record as a new shot.
        API_Table.bShotDataUpdated = false;
    }
    
    void UpdateShotData() {
        // Each missing part is logged as a warning, but the fields below are only filled when the
        // record, its ball data and its club data all exist; otherwise the display keeps its
        // previous values.
        if(API_Table.shotData == null) {
            VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eWarning, "NullException: Ball Data null when trying to update shot data" , false, false);
        }else{
            if(API_Table.shotData.BallData == null ) {
                VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eWarning, "NullException: Ball Data null when trying to update shot data" , false, false);
            }

            if(API_Table.shotData.ClubData == null ) {
                VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eWarning, "NullException: Club Data null when trying to update shot data" , false, false);
            }
        }

        if(API_Table.shotData != null && API_Table.shotData.ClubData != null && API_Table.shotData.BallData != null) {
            // Overwrites the stored face angle with one derived from launch direction and path for
            // the club detail, so later readers of ClubAngleFace see the derived value.
            API_Table.shotData.ClubData.ClubAngleFace = (float)CalculateFaceAngle(API_Table.shotData.BallData.LaunchDirection, API_Table.shotData.ClubData.ClubAnglePath, API_Table.shotData.ClubData.ClubDetail);
            // Update the text fields
            BallLaunchAngleData.text = API_Table.shotData.BallData.LaunchAngle.ToString("F1");
            // "F0" rounds to a whole number and "F1" to one decimal, e.g. a ball speed of 142.6
            // shows as 143 and a launch angle of 12.34 as 12.3.
            BallSpeedData.text = API_Table.shotData.BallData.BallSpeed.ToString("F0");
            BallLaunchDirectionData.text = API_Table.shotData.BallData.LaunchDirection.ToString("F1");
            ClubSpeedData.text = API_Table.shotData.ClubData.ClubHeadSpeed.ToString("F0");
            ClubPathAngleData.text = API_Table.shotData.ClubData.ClubAnglePath.ToString("F1");

            BackSpinData.text = API_Table.shotData.BallData.BackSpin.ToString("F0");
            SideSpinData.text = API_Table.shotData.BallData.SideSpin.ToString("F0");

            // With no club detail, the one-letter club type is mapped to a name, e.g. "I" shows
            // Iron, and any unknown code falls back to Wood; a non-empty detail is shown as is.
            if(API_Table.shotData.ClubData.ClubDetail == "") {
                string szClub = "";
                switch(API_Table.shotData.ClubData.ClubType) {
                    case "W"  : { szClub = "Wood"; break;}
                    case "I"  : { szClub = "Iron"; break;}
                    case "P"  : { szClub = "Putter"; break;}
                    default  : { szClub = "Wood"; break;}
                }
                ClubType.text = szClub;
            }else{
                ClubType.text = API_Table.shotData.ClubData.ClubDetail;
            }
        }
    }

    /// <summary>
    /// Inverts launch = face×F + path×P for the club's weights, giving face = (launch − path×P)/F.
    /// Driver, launch 2°, path 4°: (2 − 0.6)/0.85 ≈ 1.65°. Iron: (2 − 1)/0.75 ≈ 1.33°. Wedge: (2 −
    /// 2.2)/0.45 ≈ −0.44°. Any other detail, including an empty one, uses the iron weights.
    /// </summary>
    double CalculateFaceAngle(double dLaunchDirection, double dPathAngle, string szClubDetail) {
        if(szClubDetail == "Wood" || szClubDetail == "Driver" || szClubDetail == "Hybrid") {
            return (dLaunchDirection - (dPathAngle * PATHANGLE_DRIVER_ADJUST))/FACEANGLE_DRIVER_ADJUST; // Driver
        }else if(szClubDetail == "Iron") {
            return (dLaunchDirection - (dPathAngle * PATHANGLE_IRON_ADJUST))/FACEANGLE_IRON_ADJUST; // Iron
        }else if(szClubDetail == "Wedge") {
            return (dLaunchDirection - (dPathAngle * PATHANGLE_WEDGE_ADJUST)) / FACEANGLE_WEDGE_ADJUST; // Wedge
        }
        return (dLaunchDirection - (dPathAngle * PATHANGLE_IRON_ADJUST))/FACEANGLE_IRON_ADJUST; // Default Iron
    }

    /// <summary>
    /// The float and double degree/radian pairs below are plain scale factors; the float degree
    /// version shares the DEGTORAD_CONV field used by the spin math.
    /// </summary>
    public float DegreesToRadians( float fDegrees) {
        return fDegrees * DEGTORAD_CONV;
    }

    public double DegreesToRadians(double dDegrees) {
        return dDegrees * 0.01745329252;
    }

    public float RadiansToDegrees( float fRadians) {
        return fRadians * 57.29578f;
    }

    public double RadiansToDegrees(double dRadians) {
        return dRadians * 57.295779513;
    }

    /// <summary>
    /// Fills in backspin and sidespin from the launch conditions when the shot lacks usable
    /// measured spin, then derives the companion values through SetSpinData. Returns true when it
    /// computed spin, and false when neither value needed it or when an exception, such as from
    /// missing shot data, was caught and logged.
    /// </summary>
    bool CalculateBallSpin() {
        try {
            // Full estimation is on when the ball left at a positive launch angle and none of the
            // four spin values were supplied by the device.
            bool bSpiniModON = (API_Table.shotData.BallData.LaunchAngle > 0
                            &&  !API_Table.shotData.SetData.SpinAxisSet
                            &&  !API_Table.shotData.SetData.TotalSpinSet
                            &&  !API_Table.shotData.SetData.isBackSpinSet
                            &&  !API_Table.shotData.SetData.isSideSpinSet);

            // bSideSpinNeededOrSpiniModON determines if we calculate side spin.
            bool bSideSpinNeededOrSpiniModON = (bSpiniModON
                                            ||  (Math.Abs(API_Table.shotData.BallData.SideSpin) > 1900)
                                            ||  (API_Table.shotData.BallData.SideSpin <= -99999));
                                            
            // bBackSpinNeededOrSpiniModON determines if we calculate back spin.
            bool bBackSpinNeededOrSpiniModON = (bSpiniModON
                                            ||  ((API_Table.shotData.BallData.BackSpin < 1000) || (API_Table.shotData.BallData.BackSpin > 13000))
                                            ||  (API_Table.shotData.BallData.BackSpin == -99999));

            // Sidespin is recomputed when estimation is on or its magnitude exceeds 1900; backspin
            // when estimation is on or it lies outside 1000–13000. Only the values so flagged are
            // overwritten below.
            if(bSideSpinNeededOrSpiniModON || bBackSpinNeededOrSpiniModON) {
                // 1. Find Axis of Spin
                float fSpinAxis = API_Table.shotData.ClubData.ClubAnglePath - API_Table.shotData.ClubData.ClubAngleFace;

                // 2. Transform fSpinAxis to Launch Vector Coordinate System
                Vector3 vLaunchVector = DirVector(0, DegreesToRadians(API_Table.shotData.BallData.LaunchAngle));
                // The spin axis (path minus face, in degrees) becomes a horizontal unit vector,
                // and the launch vector is tilted up by the launch angle; e.g. a 20° launch gives
                // (0, 0.940, 0.342).
                Vector3 vSpinAxis = DirVector(DegreesToRadians(fSpinAxis), 0);

                // 3. Make sure they are not parallel. If they are then there is no side spin
                Vector3 vSpinAxisOrtho = new Vector3(0, 0, 0);
                // Stays true only when the dot product is exactly 1, for example when both the
                // axis and the launch angle are 0; then no side component is produced.
                bool isBackSpinResultOrth = true;

                // If they are not parallel, get spin axis normal to launch vector
                float dotProduct = Vector3.Dot(vSpinAxis, vLaunchVector);
                if( dotProduct != 1) {
                    isBackSpinResultOrth = false;
                    // Removes the part of the spin axis lying along the launch direction and
                    // renormalizes, leaving an axis perpendicular to flight.
                    vSpinAxisOrtho = vSpinAxis - (dotProduct * vLaunchVector);
                    vSpinAxisOrtho = Vector3.Normalize(vSpinAxisOrtho);
                }

                // With m_bUseBallSpeed set the rate comes from ball speed; the later MPH_TO_FPS
                // factor undoes FPS_TO_MPH, so the formulas effectively use the speed as stored.
                float fSpinRate = (m_bUseBallSpeed) ? API_Table.shotData.BallData.BallSpeed * FPS_TO_MPH : (API_Table.shotData.ClubData.ClubHeadSpeed * FPS_TO_MPH);

                float fSpinBackPart;
                float fLaunchAngle = API_Table.shotData.BallData.LaunchAngle;  //LaunchAngle
                // Any club type containing "I" uses the iron formula, a "Driver" detail uses the
                // driver formula, and everything else is treated as a wood; driver and wood first
                // scale the speed by 0.65.
                bool bIron = (API_Table.shotData.ClubData.ClubType.Contains("I"));
                bool bDriver = (API_Table.shotData.ClubData.ClubDetail == "Driver");

                if(bIron) {
                    // The magic happens here
                    fSpinBackPart = (fSpinRate * MPH_TO_FPS * (float)Math.Tan(fLaunchAngle * DEGTORAD_CONV))/(float)(m_dIronMagAdjustment);
                    // Less Spin in some situtations
                    if(fLaunchAngle > m_dIronAngleAdjustment) {
                        // Above the 36° iron threshold backspin is scaled by (100 − (angle −
                        // 36)×3)/100, e.g. 40° gives 0.88. Iron at speed 100 and launch 20°:
                        // 100×tan20°/0.6 ≈ 60.7 rev/s, about 3640 rpm before the modifier.
                        fSpinBackPart *= (100-(fLaunchAngle-(float)m_dIronAngleAdjustment)*(float)m_dIronSlopeAdjustment)/100;
                    }
                }else if(bDriver) {
                    fSpinRate *= (float)m_dSpiniModBallSpeedWoodDriverFactor;
                    fSpinBackPart = (fSpinRate * MPH_TO_FPS * (float)Math.Tan(fLaunchAngle * DEGTORAD_CONV)) / (float)(m_dDriverMagAdjustment);
                    if(fLaunchAngle > m_dDriverAngleAdjustment) {
                        // The driver slope is negative, so above 10° the factor grows: 12° gives
                        // (100 + 1)/100 = 1.01. Speed 150 at 12°: 150×0.65×tan12°/0.9 ≈ 23.0, then
                        // ×1.01 ≈ 23.3 rev/s, about 1396 rpm.
                        fSpinBackPart *= (100-(fLaunchAngle - (float)m_dDriverAngleAdjustment)*(float)m_dDriverSlopeAdjustment)/100;
                    }
                }else{
                    fSpinRate *= (float)m_dSpiniModBallSpeedWoodDriverFactor;
                    fSpinBackPart = (fSpinRate * MPH_TO_FPS * (float)Math.Tan( fLaunchAngle * DEGTORAD_CONV))/ (float)(m_dWoodMagAdjustment);
                    if (fLaunchAngle > m_dWoodAngleAdjustment) {
                        // Wood backspin also grows above 10°, by 3% per degree, e.g. 14° gives
                        // 1.12.
                        fSpinBackPart *= (100-(fLaunchAngle - (float)m_dWoodAngleAdjustment)*(float)m_dWoodSlopeAdjustment)/100;
                    }
                }
                // Stays 1 unless the iron tiers below raise or lower it.
                double dSpinModifier = 1.0f;

                Vector3 backSpinResult;
                if(isBackSpinResultOrth) {
                    backSpinResult = new Vector3(0, 0, 0);
                }else{
                    // The side component is the z of the launch vector crossed with the scaled
                    // perpendicular axis, cut to 37.5% and then by the per-club percentages (100
                    // leaves it unchanged).
                    backSpinResult = Vector3.Cross(vLaunchVector, vSpinAxisOrtho*Vector3.Dot(vSpinAxis, vLaunchVector)*fSpinBackPart);
                    backSpinResult.z *= 0.375f;
                    if(bIron) {
                        backSpinResult.z *= (float)m_dPercentSideSpinIron/100;
                        backSpinResult.x *= (float)m_dPercentBackSpinIron/100;
                        // Iron modifier tiers by launch angle: from 0° −5%, from 15° +8%, from 25°
                        // +10%; e.g. 20° gives 1.08, turning about 3640 rpm into about 3931.
                        if(API_Table.shotData.BallData.LaunchAngle >= m_dIronSpinModStartLaunchAngle) {
                            if(API_Table.shotData.BallData.LaunchAngle >= m_dIronSpinModPeakLaunchAngle) {
                                dSpinModifier += m_dIronSpinModPercentAtPeak/100;
                            }else if(API_Table.shotData.BallData.LaunchAngle >= m_dIronSpinModMidLaunchAngle) {
                                dSpinModifier += m_dIronSpinModPercentAtMid/100;
                            }else{
                                dSpinModifier += m_dIronSpinModPercentAtStart/100;
                            }
                        }
                    }else{
                        backSpinResult.z *= (float)m_dPercentSideSpinWood/100;
                        backSpinResult.x *= (float)m_dPercentBackSpinWood/100;
                    }
                }
                // Logs both spins before and after the modifier in rpm (rev/s × 60, truncated
                // toward zero).
                VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eInformation,
                    "Calculated Spin: \n   BackSpinBeforeMod: " + Math.Truncate((fSpinBackPart)*RPS_TO_RPM).ToString() +
                                    "\n   SideSpinBeforeMod: " + Math.Truncate((backSpinResult.z)*RPS_TO_RPM).ToString() +
                                    "\n   BackSpinAfterMod: "  + Math.Truncate((fSpinBackPart)*RPS_TO_RPM*dSpinModifier).ToString() +
                                    "\n   SideSpinAfterMod: "  + Math.Truncate((backSpinResult.z)*RPS_TO_RPM*dSpinModifier).ToString() +
                                    "\n   Modifier: "  + dSpinModifier.ToString() +
                                    "\n   Iron?: "  + bIron.ToString(), false, false);
                
                if(bSideSpinNeededOrSpiniModON) {
                    // Truncation drops the fraction; values beyond ±1900 are replaced by a random
                    // magnitude of 1901–1929 with the same sign.
                    API_Table.shotData.BallData.SideSpin = (float)Math.Truncate((backSpinResult.z)*RPS_TO_RPM*dSpinModifier);
                    if(API_Table.shotData.BallData.SideSpin > 1900) {
                        System.Random random = new System.Random();
                        API_Table.shotData.BallData.SideSpin = 1900 + random.Next(1, 30);
                    }else if(API_Table.shotData.BallData.SideSpin < -1900) {
                        System.Random random = new System.Random();
                        API_Table.shotData.BallData.SideSpin = -1900 - random.Next(1, 30);
                    }
                }

                if(bBackSpinNeededOrSpiniModON) {
                    // Backspin above 13000 is replaced by a random value from 12971 to 13000.
                    API_Table.shotData.BallData.BackSpin = (float)Math.Truncate((fSpinBackPart)*RPS_TO_RPM*dSpinModifier); 
                    if(API_Table.shotData.BallData.BackSpin > 13000) {
                        System.Random random = new System.Random();
                        API_Table.shotData.BallData.BackSpin = 13000 - random.Next(0, 30);
                    }
                }
                // Derives total spin and axis, or backspin and sidespin, from whichever pair the
                // device supplied, then lifts tiny sidespin.
                SetSpinData();
                return true;
            }
        }catch (Exception e) {
            VSLogs.Log(VSDashboardLogs.VSDashboardLogging.eSeverity.eError, "Issue calculating spin.  Exception: " +
                        e.Message , false, false);
        }
        return false;
    }

    /// <summary>
    /// Works from the SetData flags: with backspin and sidespin supplied, but not total or axis, it
    /// computes total spin and axis; with total and axis supplied, but not the other pair, it
    /// computes backspin and sidespin; any other mix runs neither branch.
    /// </summary>
    void SetSpinData() {
        if(API_Table.shotData.SetData.isBackSpinSet && API_Table.shotData.SetData.isSideSpinSet 
                 && !API_Table.shotData.SetData.SpinAxisSet && !API_Table.shotData.SetData.TotalSpinSet) {
            // Calculate the total spin & spin axis with backspin and sidespin values
            Vector3 Spin = new Vector3(API_Table.shotData.BallData.BackSpin, 0, API_Table.shotData.BallData.SideSpin);
            // Total spin is the length of (back, 0, side), e.g. 3000 and 400 give about 3026.5,
            // and the axis is atan(side/back) ≈ 7.6°. Zero backspin with non-zero sidespin divides
            // to infinity in double arithmetic and yields ±90°.
            float tspin = Vector3.Magnitude(Spin);
            if(tspin != 0) {
                Spin /= tspin;
            }

            double ratio =(double)API_Table.shotData.BallData.SideSpin/(double)API_Table.shotData.BallData.BackSpin;
            float spinAxisResult = (float)RadiansToDegrees(Math.Atan(ratio));

            API_Table.shotData.BallData.SpinAxis = spinAxisResult;
            API_Table.shotData.BallData.TotalSpin = tspin;
        
        }else if(API_Table.shotData.SetData.SpinAxisSet && API_Table.shotData.SetData.TotalSpinSet 
                && !API_Table.shotData.SetData.isBackSpinSet && !API_Table.shotData.SetData.isSideSpinSet) {
            // Calculate the backspin and sidespin with total spin and spin axis values
            float spinAxisToRadians = DegreesToRadians(API_Table.shotData.BallData.SpinAxis);

            // Back = total×cos(axis) and side = −total×sin(axis); a total of 3000 at 10° gives
            // about 2954 backspin and −521 sidespin.
            Vector3 newSpin = new Vector3((float)Math.Cos(spinAxisToRadians), 0,
            (float)Math.Sin(spinAxisToRadians));

            newSpin = newSpin * API_Table.shotData.BallData.TotalSpin;

            float backSpin = newSpin.x;
            float sideSpin = -1*newSpin.z;

            API_Table.shotData.BallData.BackSpin = backSpin;
            API_Table.shotData.BallData.SideSpin = sideSpin;


        }

        // Any sidespin under 37 rpm in magnitude becomes a random 37–76 with the same sign;
        // exactly zero counts as positive.
        if(Math.Abs(API_Table.shotData.BallData.SideSpin) < 37) {
            System.Random random = new System.Random();
            if(API_Table.shotData.BallData.SideSpin < 0) {
                API_Table.shotData.BallData.SideSpin = -1 * random.Next(37, 77);
            }else{
                API_Table.shotData.BallData.SideSpin = random.Next(37, 77);
            }
        }
    }

    /// <summary>
    /// Same conversions as DegreesToRadians/RadiansToDegrees, but computed from Math.PI.
    /// </summary>
    public double ToRadians(double val) { 
        return (Math.PI / 180) * val; 
    } 
  
    public double ToDegrees(double val) { 
        return (180 / Math.PI) * val; 
    } 
  
    /// <summary>
    /// Unit vector from a horizontal angle theta, measured from the y axis toward x, and an
    /// elevation phi toward z, both in radians; theta 0 and phi 0 give (0, 1, 0).
    /// </summary>
    public Vector3 DirVector(float theta,float phi) { 
        float fCosPhi = (float)Math.Cos(phi);
        Vector3 newVector = new Vector3(
            (float)Math.Sin(theta)*fCosPhi,
            (float)Math.Cos(theta)*fCosPhi,
            (float)Math.Sin(phi));
        return newVector;
    } 

    /// <summary>
    /// Asks the device for its armed state, waits, then reads API_Table.bArmed as it stands after
    /// the wait. If it is still unarmed it arms and rechecks after 2 s, otherwise after 10 s. Each
    /// round starts the next, so the check repeats while the object runs coroutines.
    /// </summary>
    IEnumerator CheckArmedState(float fSeconds) {
        apogeeComms.GetArmedState();

        yield return new WaitForSeconds(fSeconds);

        if(API_Table.bArmed == false) {
            apogeeComms.Arm();
            StartCoroutine(CheckArmedState(2f));
        }else{
            StartCoroutine(CheckArmedState(10f));
        }
    }

    /// <summary>
    /// Unit factors: MPH_TO_FPS and FPS_TO_MPH are reciprocals, and RPS_TO_RPM turns the rev/s spin
    /// results into rpm.
    /// </summary>
    private float MPH_TO_FPS = 1.4666667f;
    private float FPS_TO_MPH = 0.6818182f;
    private float MPH_TO_MPS = 0.44704f;  // miles per hour to meters per second
    private float DEGTORAD_CONV = 0.017453292f;  // radians/per degree
    private float RPS_TO_RPM = 60.0f;
    private float RPM_TO_RPS = 0.0166666668f;
    private float m_fSideSpinCalculatedScalar = 1.0f;
    private float m_fBackSpinCalculatedScalar = 1.0f;

    /// <summary>
    /// Spin-estimate tuning. The Mag values divide the speed×tan(launch) term. The Angle values are
    /// launch angles in degrees above which the Slope values change backspin by that many percent
    /// per degree, where positive lowers it and negative raises it. The Percent values scale the
    /// final components.
    /// </summary>
    double m_dWoodMagAdjustment = 0.7;
    double m_dDriverMagAdjustment = 0.9;
    double m_dIronMagAdjustment = 0.6;
    double m_dWoodAngleAdjustment = 10.0f;
    double m_dDriverAngleAdjustment = 10;
    double m_dIronAngleAdjustment = 36;
    double m_dWoodSlopeAdjustment = -3.0f;
    double m_dDriverSlopeAdjustment = -0.50f;
    double m_dIronSlopeAdjustment = 3.0f;
    double m_dPercentSideSpinWood = 100.0f;
    double m_dPercentBackSpinWood = 100.0f;
    double m_dPercentSideSpinIron = 100.0f;
    double m_dPercentBackSpinIron = 100.0f;
    double m_dPuttingMultiplier   = 1.0f;
    bool m_bUseBallSpeed = true;
    
    /// <summary>
    /// Iron modifier tiers: launch-angle thresholds in degrees and the percent added at each; the
    /// 0.65 factor scales speed for drivers and woods.
    /// </summary>
    double m_dIronSpinModMidLaunchAngle = 15.0f;
    double m_dIronSpinModPeakLaunchAngle = 25.0f;
    double m_dIronSpinModPercentAtStart = -5.0f;
    double m_dIronSpinModPercentAtMid = 8.0f;
    double m_dIronSpinModPercentAtPeak = 10.0f;
    double m_dIronSpinModStartLaunchAngle = 0.0f;
    double m_dSpiniModBallSpeedWoodDriverFactor = 0.65;

    double m_dMeasuredBackSpinFactor = 1.0f;
    double m_dMeasuredSideSpinFactor = 1.0f;
    float m_fAllSpinWeight = 0.5f;
    float m_fSideSpinWeight = 0.5f;
    float m_fBackSpinWeight = 0.5f;
}
