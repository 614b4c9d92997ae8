/*
 * On each enable it shows the thinking indicator, waits Demo_Delay seconds, then shows success or
 * failure according to bWillConnect, and reports the result to WizardNavigationSystem through its
 * static flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class StatusCheck : MonoBehaviour
{
    public GameObject Thinking;
    public GameObject Fail;
    public GameObject Success;

    public bool bWillConnect;

    public AudioClip Audio_Success;
    public AudioClip Audio_Fail;
    public AudioClip Audio_WizardComplete;

    public float Demo_Delay;

    void OnEnable()
    {
        Thinking.SetActive(true);
        Fail.SetActive(false);
        Success.SetActive(false);

        StartCoroutine(WaitToConfirm());
    }

    /// <summary>
    /// bPushStatus is raised in both outcomes; bErrorState is false on success and true on failure.
    /// </summary>
    public IEnumerator WaitToConfirm()
    {
        yield return new WaitForSeconds(Demo_Delay);

        WizardNavigationSystem.bPushStatus = true;

        if (bWillConnect) {
            Thinking.SetActive(false);
            Success.SetActive(true);
            WizardNavigationSystem.bErrorState = false;
        } else {
            Thinking.SetActive(false);
            Fail.SetActive(true);
            WizardNavigationSystem.bErrorState = true;
            
        }
    }

    /// <summary>
    /// Only affects a WaitToConfirm that has not yet reached its check; a shown failure stays until
    /// the next enable.
    /// </summary>
    public void SwitchStatus()
    {
        //DEBUG PURPOSES ONLY.
        bWillConnect = true;
    }

    void Update()
    {

    }
}
