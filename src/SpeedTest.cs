using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simulated gauge: the needle maps 0–999.99 Mbps onto 137° down to -45°.
/// </summary>
public class SpeedTest : MonoBehaviour
{
    private const float g_fNeedleRotationMin = -45f;
    private const float g_fNeedleRotationMax = 137f;

    //Speedtest Range is 0 - 999.99 Mbps so we need a const field for the float.
    private const float g_fNetworkSpeedMin = 0f;
    private const float g_fNetworkSpeedMax = 999.99f;

    public Image Needle;
    public Text Readout;

    public Color SpeedColorLow;
    public Color SpeedColorMed;
    public Color SpeedColorHigh;


    public float fNetworkSpeed;

	// Use this for initialization
	void Start ()
    {
	
	}

    private void OnEnable()
    {
        fNetworkSpeed = 0f;
    }

    // Update is called once per frame
    void Update ()
    {
        //Anytime its looping, its actively sweeping the speed unless its inactive.
        ShowNetworkSpeed();

        if (NetworkSystem.bNetworkTestActive)
        {
            // Sweeps up by 2 per frame from 0 and stops at 868, after 434 frames, then clears the
            // test flag.
            if (fNetworkSpeed < 867.26f)
            {
                fNetworkSpeed += 2f;

                // Below 200 is low, above 500 is high, and 200 to 500 inclusive is medium.
                if (fNetworkSpeed < 200)
                    Readout.color = SpeedColorLow;
                else
                if (fNetworkSpeed > 500)
                    Readout.color = SpeedColorHigh;
                else
                    Readout.color = SpeedColorMed;
            }
            else
                NetworkSystem.bNetworkTestActive = false;
        }
    }

    public void ReadNetworkSpeed()
    {
    }

    public void ShowNetworkSpeed()
    {
        float speedRatio;
        float needleRotationRange;
        float needleRotation;

        // Find the ratio of the current speed to the maximum speed
        if (fNetworkSpeed > g_fNetworkSpeedMin)
            speedRatio = fNetworkSpeed / g_fNetworkSpeedMax;
        else
            speedRatio = 0f;

        //Get the range of rotation from min to max
        needleRotationRange = Mathf.Abs(g_fNeedleRotationMin) + Mathf.Abs(g_fNeedleRotationMax);

        //Calculate the needle rotation
        needleRotation = needleRotationRange * speedRatio;
        // Higher speeds turn the needle clockwise. The range is 45 + 137 = 182°, so 500 Mbps gives
        // 137 - 182 × 0.5 ≈ 46°, and 868 gives about -21°.
        needleRotation = g_fNeedleRotationMax - needleRotation;

        Readout.text = fNetworkSpeed.ToString();
        Needle.transform.rotation = Quaternion.Euler(0, 0, needleRotation);


    }
}
