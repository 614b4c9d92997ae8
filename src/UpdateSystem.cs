/*
 * Exposes one shared static flag, bUpdateSytemActive, which starts false.
 */
using UnityEngine;

public class UpdateSystem : MonoBehaviour
{
    public static bool bUpdateSytemActive = false;
}
