/*
 * Toggles one assigned object's active state on each call.
 */
using UnityEngine;

public class HelpButtonScript : MonoBehaviour
{
    [SerializeField] GameObject toShowHide;
    public void ShowHideHelp()
    {
        toShowHide.SetActive(!toShowHide.activeInHierarchy);
    }
}
