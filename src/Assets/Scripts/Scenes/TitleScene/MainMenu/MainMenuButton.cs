/*
 * MenuButtonTriggered starts a coroutine that plays "MainMenu_AnimateOut" on the assigned Animator
 * 0.3 seconds later.
 */
using UnityEngine;
using System.Collections;

public class MainMenuButton : MonoBehaviour
{
    public Animator CloseMenuAnimation;
    void Start()
    {

    }
    void Update()
    {
    }

    public void MenuButtonTriggered()
    {
        StartCoroutine(AnimationDelay());
    }

    public IEnumerator AnimationDelay()
    {
        yield return new WaitForSeconds(0.3f);
        CloseMenuAnimation.Play("MainMenu_AnimateOut");
    }
}
