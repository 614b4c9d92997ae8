/*
 * Holds the Text that shows one how-to video's name on its button.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToVideoButton : MonoBehaviour
{
    public Text tVideoName;
}
