/*
 * Shows one titled message from a fixed id-to-text table on a panel, and hides it again when the
 * dismiss button is pressed. Awake finds the FadePanelComponent, wires the button to HideMessage
 * and hides the panel at once, so the panel starts hidden. MessageRecieved logs the id and title,
 * fills both texts, shows the panel with no fade and raises OnMessageDisplay. HideMessage hides
 * the panel and raises OnMessageHide. Receiving a message while another is shown just replaces its
 * text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message panel: shows one entry of the message table, its title and body, until the user
/// dismisses it. Zones listen to the display and hide events.
/// </summary>
[RequireComponent(typeof(FadePanelComponent))]
public class MessageComponent : MonoBehaviour
{
    /// <summary>
    /// The message table's ids. 18, 19 and 20 are the finish errors that UploadErrorComponent asks
    /// for by number.
    /// </summary>
    public enum MessageTypes
    {
        NoDevicesConnected = 0,
        ErrorConnectDevice = 1,
        ErrorCenterLine = 2,
        VerifiedCenterLine = 3,
        ErrorLineOutOfRange = 4,
        ErrorGroundPlane = 5,
        VerifiedGroundPlane = 6,
        ErrorSetCenterLineMoveWandRight = 7,
        ErrorSetCenterLineMoveWandLeft = 8,
        ErrorSetCenterLineMoveWandUp = 9,
        ErrorSetCenterLineMoveWandDown = 10,
        ErrorSetGroundPlaneMoveWandRight = 11,
        ErrorSetGroundPlaneMoveWandLeft = 12,
        ErrorSetGroundPlaneMoveWandUp = 13,
        ErrorSetGroundPlaneMoveWandDown = 14,
        /// <summary>
        /// The ids skip 15 to 17; the table has no rows for them, so asking for those ids gives
        /// empty text.
        /// </summary>
        ErrorCalibrationRefused = 18,
        ErrorDeviceRefusedFile = 19,
        ErrorUploadFailed = 20,
    }

    /// <summary>
    /// Keyed by the int value of each MessageTypes entry, so MessageType's int constants and raw
    /// numbers find the same rows. An id given twice here would throw when the class is first used,
    /// because the collection initializer calls Add.
    /// </summary>
    private static readonly Dictionary<int, (string title, string body)> messages = new Dictionary<int, (string, string)>
    {
        { (int)MessageTypes.NoDevicesConnected, ("No Devices Connected", "The device could not be reconnected. Check its power and network cable, then set it up again.") },
        { (int)MessageTypes.ErrorConnectDevice, ("Failed To Connect", "The device did not answer. Trying to reconnect to it.") },
        { (int)MessageTypes.ErrorCenterLine, ("Center Line Not Set", "Both outboard cameras must see the wand. Place it on the center line and try again.") },
        { (int)MessageTypes.VerifiedCenterLine, ("Center Line Verified", "The center line is set.") },
        { (int)MessageTypes.ErrorLineOutOfRange, ("Wand Out Of Range", "The wand is turned too far from the line. Straighten it and try again.") },
        { (int)MessageTypes.ErrorGroundPlane, ("Ground Plane Not Set", "Both outboard cameras must see the wand. Place it on the ground plane mark and try again.") },
        { (int)MessageTypes.VerifiedGroundPlane, ("Ground Plane Verified", "The ground plane is set.") },
        { (int)MessageTypes.ErrorSetCenterLineMoveWandRight, ("Move The Wand Right", "The wand is left of the center line target. Move it to the right and try again.") },
        { (int)MessageTypes.ErrorSetCenterLineMoveWandLeft, ("Move The Wand Left", "The wand is right of the center line target. Move it to the left and try again.") },
        { (int)MessageTypes.ErrorSetCenterLineMoveWandUp, ("Move The Wand Up", "The wand is short of the center line target. Move it up and try again.") },
        { (int)MessageTypes.ErrorSetCenterLineMoveWandDown, ("Move The Wand Down", "The wand is past the center line target. Move it down and try again.") },
        { (int)MessageTypes.ErrorSetGroundPlaneMoveWandRight, ("Move The Wand Right", "The wand is left of the ground plane target. Move it to the right and try again.") },
        { (int)MessageTypes.ErrorSetGroundPlaneMoveWandLeft, ("Move The Wand Left", "The wand is right of the ground plane target. Move it to the left and try again.") },
        { (int)MessageTypes.ErrorSetGroundPlaneMoveWandUp, ("Move The Wand Up", "The wand is short of the ground plane target. Move it up and try again.") },
        { (int)MessageTypes.ErrorSetGroundPlaneMoveWandDown, ("Move The Wand Down", "The wand is past the ground plane target. Move it down and try again.") },
        { (int)MessageTypes.ErrorCalibrationRefused, ("Calibration Refused", "The samples could not be calibrated. Delete them and map the areas again.") },
        { (int)MessageTypes.ErrorDeviceRefusedFile, ("Device Refused The Calibration", "The calibration was made, but the device did not take the file. Restart the device and calibrate again.") },
        { (int)MessageTypes.ErrorUploadFailed, ("Upload Failed", "The samples could not be uploaded. Check the internet connection and calibrate again.") },
    };

    /// <summary>
    /// All three must be set in the Inspector; Awake and MessageRecieved use them without checks.
    /// </summary>
    [SerializeField] private TextMeshProUGUI messageTitleText;
    [SerializeField] private TextMeshProUGUI messageBodyText;
    [SerializeField] private Button dismissButton;

    private FadePanelComponent fadePanelComponent;

    /// <summary>
    /// Listeners run after the panel has changed. HideMessage raises OnMessageHide on every call,
    /// even when the panel is already hidden.
    /// </summary>
    public event Action OnMessageDisplay;
    public event Action OnMessageHide;

    private void Awake()
    {
        fadePanelComponent = GetComponent<FadePanelComponent>();
        dismissButton.onClick.AddListener(HideMessage);
        // Calls InstantHide directly rather than HideMessage, so no OnMessageHide is raised at
        // start-up.
        fadePanelComponent.InstantHide();
    }

    public void MessageRecieved(int messageID)
    {
        // The title is looked up twice, once for the log and once for the text. An unknown id, for
        // example 16, still shows the panel, with both texts empty.
        LogProcessor.Log(nameof(MessageComponent), $"Message {messageID}: {GetMessageTitle(messageID)}", true);
        messageTitleText.text = GetMessageTitle(messageID);
        messageBodyText.text = GetMessageBody(messageID);
        // InstantShow stops any running fade and sets full alpha, interactable and raycast
        // blocking at once.
        fadePanelComponent.InstantShow();
        OnMessageDisplay?.Invoke();
    }

    public void HideMessage()
    {
        fadePanelComponent.InstantHide();
        OnMessageHide?.Invoke();
    }

    /// <summary>
    /// An id that is not in the table gives an empty string.
    /// </summary>
    public string GetMessageTitle(int messageID) => messages.TryGetValue(messageID, out var message) ? message.title : string.Empty;

    /// <summary>
    /// Uses the same lookup as the title: for example, 19 gives the device-refused body, and 16
    /// gives an empty string.
    /// </summary>
    public string GetMessageBody(int messageID) => messages.TryGetValue(messageID, out var message) ? message.body : string.Empty;
}
