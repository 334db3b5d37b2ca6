/*
 * Makes exactly one of two toggles non-interactive: true locks the top toggle and frees the bottom
 * one, false does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleController : MonoBehaviour
{
    [SerializeField]
    private Toggle TopToggle;

    [SerializeField]
    private Toggle BottomToggle;

    public void UpdateToggle(bool isTopToggle)
    {
        if (isTopToggle)
        {
            TopToggle.interactable = false;
            BottomToggle.interactable = true;
        }
        else
        {
            BottomToggle.interactable = false;
            TopToggle.interactable = true;
        }
    }
}
