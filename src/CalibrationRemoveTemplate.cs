/*
 * Shows a step with no checks of its own: each enable hides the Next button, finds the comms and
 * logging components on the EntryPoint object, and shows Next again one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Apogee.Comms;
using UnityEngine.UI;

public class CalibrationRemoveTemplate : MonoBehaviour
{
    GameObject EntryPointGO;
    VSDashboardLogs.VSDashboardLogging VSLogs;
    Apogee.Comms.ApogeeComms apogeeComms;
    public GameObject nextButton;
    void Start()
    {
        
    }
    void OnEnable()
    {
        EstablishConnections();
        nextButton.SetActive(false);
        StartCoroutine(WaitToEnableNextButton());
    }
    
    void Update()
    {
    }

    public void EstablishConnections()
    {
        Debug.Log("Establishing Connection to Entry Point and Logging System");
        EntryPointGO = GameObject.Find("EntryPoint");
        if (VSLogs == null)
        {
            VSLogs = EntryPointGO.GetComponent<VSDashboardLogs.VSDashboardLogging>();
        }
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<Apogee.Comms.ApogeeComms>();
        }
    }

    /// <summary>
    /// The one-second delay is restarted on every enable, because OnEnable hides Next before
    /// starting this coroutine.
    /// </summary>
    IEnumerator WaitToEnableNextButton()
    {
        //wait X seconds
        yield return new WaitForSeconds(1f);
        nextButton.SetActive(true);

    }
}
