/*
 * Drives an on-screen numpad that edits one of three input fields through a shared display text.
 * SetSelectedBox picks the target field and copies its text into the display. InputValue and Del
 * edit that display, and SendValue writes the display back to the target field. Opening and
 * closing swaps which of two objects is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NumpadScript : MonoBehaviour
{
    // Define serialized fields for numpad buttons and control group GameObjects
    [SerializeField] Button Button1;
    [SerializeField] Button Button2;
    [SerializeField] Button Button3;
    [SerializeField] Button Button4;
    [SerializeField] Button Button5;
    [SerializeField] Button Button6;
    [SerializeField] Button Button7;
    [SerializeField] Button Button8;
    [SerializeField] Button Button9;
    [SerializeField] Button ButtonDel;
    [SerializeField] Button ButtonDot;
    [SerializeField] Button Button0;
    [SerializeField] Button NumpadButton;
    [SerializeField] Text ValueButtonText;
    [SerializeField] TMP_InputField ScreenHeightInputField;
    [SerializeField] TMP_InputField ScreenWidthInputField;
    [SerializeField] TMP_InputField DistanceToScreenInputField;
    /// <summary>
    /// Assigned only by SetSelectedBox, and SendValue writes into whichever field it holds.
    /// </summary>
    private TMP_InputField CurrentlySelectedInputField;
    [SerializeField] GameObject OpenNumpad;
    [SerializeField] GameObject ClosedNumpad;


    // Method to handle input from numpad buttons
    public void InputValue(string value)
    {
        // If the current text is "0" and input is not ".", replace the text with the input value
        if (ValueButtonText.text == "0")
        {
            // A leading dot is dropped, so pressing "." then "5" on "0" gives "5".
            if (value == ".") return;
            ValueButtonText.text = value;
            return;
        }
        // Disallow adding multiple "." characters
        if (ValueButtonText.text.Contains(".") && value == ".") return;

        // Append the input value to the current text
        ValueButtonText.text += value;
    }

    public void Del()
    {
        // Deleting the last character resets the display to "0" instead of leaving it empty, which
        // InputValue then replaces on the next digit.
        if (ValueButtonText.text.Length <= 1)
        {
            ValueButtonText.text = "0";
            return;
        }
        ValueButtonText.text = ValueButtonText.text.Remove(ValueButtonText.text.Length - 1);
    }

    public void SendValue()
    {
        CurrentlySelectedInputField.text = ValueButtonText.text;
        ShowHideNumpad(false);
    }

    public void ShowHideNumpad(bool isOpen)
    {
        OpenNumpad.SetActive(isOpen);
        ClosedNumpad.SetActive(!isOpen);
    }

    public void SetSelectedBox(int inputBoxIndex)
    {
        switch (inputBoxIndex)
        {
            case 1: CurrentlySelectedInputField = ScreenHeightInputField; break;
            case 2: CurrentlySelectedInputField = ScreenWidthInputField; break;
            case 3: CurrentlySelectedInputField = DistanceToScreenInputField; break;
        }
        // An index other than 1, 2 or 3 keeps the previous field. Edits start from the chosen
        // field's current text.
        ValueButtonText.text = CurrentlySelectedInputField.text;
    }

    private void Start()
    {
        // The numpad starts collapsed.
        ShowHideNumpad(false);
    }
}
