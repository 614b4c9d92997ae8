/*
 * Holds a reference to one Text label, tApogeeName, and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceButton : MonoBehaviour
{
    public Text tApogeeName;
}
