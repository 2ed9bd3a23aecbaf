/*
 * Activates the held PrestigeControl object when TurnOnPrestige is called.
 */
using UnityEngine;
using System.Collections;

public class PrestigeSetter : MonoBehaviour
{
    public GameObject PrestigeControl;

    public void TurnOnPrestige()
    {
        PrestigeControl.SetActive(true);
    }
}
