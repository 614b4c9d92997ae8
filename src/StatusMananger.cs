/*
 * Logs whether the system is online each time it is enabled, and swaps which of two simulation
 * buttons is visible.
 */
using UnityEngine;

public class StatusMananger : MonoBehaviour
{
    public GameObject StartSimulation;
    public GameObject EndSimulation;


	void Start ()
    {

	}

    void OnEnable()
    {
        if (API_Table.bSystemOnline == false)
        {
            Debug.Log("!!SYSTEM OFFLINE / DISCONNECTED - Unable to establish connection");
        }
        else
        {
            Debug.Log("SYSTEM ONLINE");
        }
    }

    void Update ()
    {

    }

    /// <summary>
    /// SimulationOn and SimulationOff each leave exactly one of the two buttons active.
    /// </summary>
    public void SimulationOn()
    {
        EndSimulation.SetActive(true);
        StartSimulation.SetActive(false);
    }

    public void SimulationOff()
    {
        EndSimulation.SetActive(false);
        StartSimulation.SetActive(true);
    }
}
