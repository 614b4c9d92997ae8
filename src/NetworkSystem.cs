using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;   //Needed for creating lists
using System.Linq;                  //Needed for accessing the list
using System.Net.NetworkInformation;
using System.Net.Sockets;


/// <summary>
/// Shows internet and device-connection status icons, refreshed every 3 s and redrawn every frame.
/// </summary>
public class NetworkSystem : MonoBehaviour
{
    /// <summary>
    /// Delta time
    /// </summary>
    private float fDeltaTime;
    /// <summary>
    /// Current time.
    /// </summary>
    private float fCurrentTime;
    /// <summary>
    /// Last time.
    /// </summary>
    private float fLastTime;
    /// <summary>
    /// Update time limit
    /// </summary>
    private const float fUpdateTimeLimit = 3000f;
    /// <summary>
    /// Update timer.
    /// </summary>
    private float fUpdateTimer;

    /// <summary>
    /// Image for internet,
    /// </summary>
    public Image InternetIcon;
    /// <summary> Image for Ethernet Icon </summary>
    public Image EthernetIcon;
    /// <summary> GameObject for thumbs up </summary>
    public GameObject InternetThumbsUp;
    /// <summary> GameObject for the ethernet thumbs up </summary>
    public GameObject EthernetThumbsUp;
    /// <summary>
    /// GameObject for the warning
    /// </summary>
    public GameObject Warning;

    /// <summary>
    /// GameObject for the speed test
    /// </summary>
    public GameObject SpeedTestGroup;

    /// <summary>
    /// Sprites for the different icons.
    /// </summary>
    public Sprite IntennetOn, InternetOff, EthernetOn, EthernetOff;
    /// <summary>
    /// bool for various interentific things.
    /// </summary>
    bool bInternetOn, bEthernetOn, bBluetoothOn;

    /// <summary> bool for the network test </summary>
    public static bool bNetworkTestActive = false;

    void Start ()
    {
    }

    /// <summary>
    /// Hides the speed test on each enable, then starts the 3 s status polling.
    /// </summary>
    private void OnEnable()
    {
        /// Turn off all of the speed test stuff.
        SpeedTestGroup.SetActive(false);

        PushLogs();

        //Network Interval that checks things every few seconds.
        StartCoroutine(NetworkStatusInterval());
    }


    void PushLogs()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Internet OFFLINE.");
        }
        else
        {
            Debug.Log("Internet Online.");
        }

        Debug.Log("Apogee Online/Found: " + API_Table.bSystemOnline);


    }

    /// <summary>
    /// The "Ethernet" state only reflects API_Table.bSystemOnline. No network adapter is queried.
    /// </summary>
    void ReadAPIValues()
    {
            if (!API_Table.bSystemOnline)
                bEthernetOn = false;
            else
                bEthernetOn = true;

        PingInternet();
    }

    // Update is called once per frame
    void Update ()
    {
        //Network System is always looping.
        CheckNetworkingStatus();
    }


    /// <summary>
    /// Re-reads status about every 3 s by starting a new copy of itself after each wait.
    /// </summary>
    IEnumerator NetworkStatusInterval()
    {
        ReadAPIValues();

        yield return new WaitForSeconds(3f);

        StartCoroutine(NetworkStatusInterval());
    }

    public void ShowNetworkTest()
    {
        SpeedTestGroup.SetActive(true);
        bNetworkTestActive = true;
    }

    public void CheckNetworkingStatus()
    {
        #region Internet Checks
        if (!bInternetOn)
        {
            //Do not show
            InternetIcon.sprite = InternetOff;
            // An offline icon wobbles ±30° around Y, with a period of 2π/5 ≈ 1.26 s.
            InternetIcon.transform.rotation = Quaternion.Euler(0, 30f * Mathf.Sin(Time.time * 5f), 0f);
            InternetThumbsUp.SetActive(false);
            Warning.SetActive(true);
        }
        else
        {
            //Turn on the Internet Image
            InternetIcon.sprite = IntennetOn;
            InternetIcon.transform.rotation = Quaternion.Euler(0, 0f, 0f);
            InternetThumbsUp.SetActive(true);

            // The warning is hidden only when both internet and Ethernet are on. Either one off
            // shows it.
            if (bEthernetOn == true)
            {
                Warning.SetActive(false);
            }
        }

        #endregion

        #region Ethernet Checks
        if (!bEthernetOn)
        {
            EthernetIcon.sprite = EthernetOff;
            EthernetIcon.transform.rotation = Quaternion.Euler(0, 30f * Mathf.Sin(Time.time * 5f), 0f);
            EthernetThumbsUp.SetActive(false);

            Warning.SetActive(true);
        }
        else
        {
            EthernetIcon.sprite = EthernetOn;
            EthernetIcon.transform.rotation = Quaternion.Euler(0, 0f, 0f);
            EthernetThumbsUp.SetActive(true);

            if (bInternetOn == true)
            {
                Warning.SetActive(false);
            }
        }

        #endregion
    }

    /// <summary>
    /// The override only lasts until the next ReadAPIValues, at most about 3 s later.
    /// </summary>
    public void SimulateNetworkEvent()
    {
        bEthernetOn = false;
    }

    public void CancelNetworkEvent()
    {
        bEthernetOn = true;
    }

    /// <summary>
    /// Application.internetReachability only reports whether a network route exists, not that the
    /// internet actually answers.
    /// </summary>
    public void PingInternet()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                bInternetOn = false;
            return;
            }
        else
        {
            bInternetOn = true;
        }


    }
}
