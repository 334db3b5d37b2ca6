/*
 * Shows error messages in a fading panel with a title, a body and two buttons, continue and guide.
 * Awake saves the authored texts as defaults and wires the default button actions, so they can be
 * restored later. DisplayCompleteCalibrationErrorMessage picks a message type from the calibration
 * result and the error strings, and gets the matching title and body from the locator's message
 * component. The DisplayCustomError variants show text supplied by the caller, and the auto-hide
 * variant closes the panel after a delay through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CydeRel.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(FadePanelComponent))]
public class UploadErrorComponent : MonoBehaviour
{
  [Header("Assign this title text")]
  [SerializeField]
  private TextMeshProUGUI messageTitleText;
  [Header("Assign this body text")]
  [SerializeField]
  private TextMeshProUGUI messageBodyText;

  [Header("Assign this continue button")]
  [SerializeField]
  private Button buttonContinue;
  [Header("Assign this guide button")]
  [SerializeField]
  private Button buttonGuide;
  
  [SerializeField]
  private TextMeshProUGUI buttonContinueText;
  [SerializeField]
  private TextMeshProUGUI buttonGuideText;

  /// <summary>
  /// These are filled in Awake before any display call changes the texts; SetDefaultErrorText
  /// copies them back.
  /// </summary>
  private string defaultTitleMessage = string.Empty;
  private string defaultBodyMessage = string.Empty;

  private string defaultContinueText = string.Empty;
  private string defaultGuideText = string.Empty;

  //Other
  private Locator locator;
  private FadePanelComponent fadePanelComponent;

  //Constants
  private const string MeanLabel = "mean";
  private const string SkewLabel = "skew";
  private const string CompletedLabel = "Completed";
  private const string ContinueTextLabel = "Continue";
  private const string CheckGuideLabel = "Check Guide";
  private const string DeleteLabel = "Delete";

  /// <summary>
  /// Opened by the guide button's default listener.
  /// </summary>
  private const string GuideWebLink = "https://guide.example/gchawk-guide";

  private void Awake()
  {
    // References
    locator = FindObjectOfType<Locator>();

    // RequireComponent ensures this object has a FadePanelComponent.
    fadePanelComponent = GetComponent<FadePanelComponent>();

    //Save Default Title and Body
    defaultTitleMessage = messageTitleText.text;
    defaultBodyMessage = messageBodyText.text;
    
    //Set Button Actions
    SetDefaultButtonActions();

    // SetDefaultButtonActions only changes listeners, so these are still the authored labels.
    defaultContinueText = buttonContinueText.text;
    defaultGuideText = buttonGuideText.text;
  }

  /// <summary>
  /// The cases are checked in priority order: refused calibration file, device refusal, upload
  /// failure, then a fallback to the defaults. Only the first case that matches is applied.
  /// </summary>
  public void DisplayCompleteCalibrationErrorMessage(CalibrationResult calibrationResult, 
    string uploadServerSamplesFailureException, string sendCalibrationFileToDeviceError)
  {
    // A newer message cancels the timer of an earlier auto-hide message, and the buttons that an
    // earlier message hid are shown again.
    StopAllCoroutines();
    buttonContinue.gameObject.SetActive(true);
    buttonGuide.gameObject.SetActive(true);
    MessageComponent messageComponent = locator.GetMessageComponent();

    // This needs a non-null result whose status is not "Completed" and whose file name contains
    // "mean" or "skew" in any letter case. For example, status "Failed" with file "run_MEAN.json"
    // matches.
    if (calibrationResult != null && calibrationResult.Status != CompletedLabel && calibrationResult.File != null &&
      (calibrationResult.File.ToLower().Contains(MeanLabel) ||
        calibrationResult.File.ToLower().Contains(SkewLabel)))
    {
      Debug.LogError("UploadErrorComponent error. device disconnected. MeanLabel: " +
        MeanLabel + ".  SkewLabel: " + SkewLabel);

      // The message types are cast to int for the message component's lookups.
      messageTitleText.text = messageComponent.GetMessageTitle((int)MessageComponent.MessageTypes.ErrorCalibrationRefused);
      messageBodyText.text = messageComponent.GetMessageBody((int)MessageComponent.MessageTypes.ErrorCalibrationRefused);

      // The Delete label and these listeners stay after this call. Only the fallback branch
      // restores the default listeners; the custom error methods replace the label but not the
      // listeners.
      SetButtonToHandleBadCalibrationFile(buttonContinue, buttonContinueText);
    }
    else if (!string.IsNullOrEmpty(sendCalibrationFileToDeviceError))
    {
      Debug.LogError("UploadErrorComponent error. sendCalibrationFileToDeviceError: " + sendCalibrationFileToDeviceError);

      messageTitleText.text = messageComponent.GetMessageTitle((int)MessageComponent.MessageTypes.ErrorDeviceRefusedFile);
      messageBodyText.text = messageComponent.GetMessageBody((int)MessageComponent.MessageTypes.ErrorDeviceRefusedFile);

    }
    else if(!string.IsNullOrEmpty(uploadServerSamplesFailureException))
    {
      Debug.LogError("UploadErrorComponent error. uploadServerSamplesFailureException: " + uploadServerSamplesFailureException);

      messageTitleText.text = messageComponent.GetMessageTitle((int)MessageComponent.MessageTypes.ErrorUploadFailed);
      messageBodyText.text = messageComponent.GetMessageBody((int)MessageComponent.MessageTypes.ErrorUploadFailed);

      // Hides the guide button. DisplayCustomError or the next calibration error shows it again.
      SetNoInternetButtonActions();
    }
    else
    {
      // The fallback restores the authored title, body, button labels and default listeners.
      Debug.LogError("UploadErrorComponent error. Unhandled error and shownig default error message.");
      SetFullDefault();
    }

    // The panel is shown at once in all four cases.
    fadePanelComponent.InstantShow();
  }

  /// <summary>
  /// showButtons shows or hides both buttons together. The labels default to "Continue" and "Check
  /// Guide". The button listeners are left as they are.
  /// </summary>
  public void DisplayCustomError(string title, string body, bool showButtons = true, 
    string continueText = ContinueTextLabel, string guideText = CheckGuideLabel)
  {
    StopAllCoroutines();
    messageTitleText.text = title;
    messageBodyText.text = body;

    buttonContinueText.text = continueText;
    buttonGuideText.text = guideText;

    buttonContinue.gameObject.SetActive(showButtons);
    buttonGuide.gameObject.SetActive(showButtons);

    fadePanelComponent.InstantShow();
  }

  /// <summary>
  /// The guide button is hidden and its label is left unchanged.
  /// </summary>
  public void DisplayCustomErrorWithContinue(string title, string body, 
    string continueText = ContinueTextLabel)
  {
    StopAllCoroutines();
    messageTitleText.text = title;
    messageBodyText.text = body;

    buttonContinueText.text = continueText;

    buttonContinue.gameObject.SetActive(true);

    buttonGuide.gameObject.SetActive(false);

    fadePanelComponent.InstantShow();
  }

  /// <summary>
  /// The delay is in seconds. Both buttons are hidden, so the panel has no button to close it.
  /// </summary>
  public void DisplayCustomErrorAutoHide(string title, string body, float delay = 2f)
  {
    StopAllCoroutines();
    messageTitleText.text = title;
    messageBodyText.text = body;

    buttonContinue.gameObject.SetActive(false);
    buttonGuide.gameObject.SetActive(false);

    fadePanelComponent.InstantShow();

    // The coroutine runs on this component; each message stops the timer of the one before.
    StartCoroutine(HideUploadErrorComponent(delay));
  }

  /// <summary>
  /// Hides at once; a pending auto-hide coroutine keeps running.
  /// </summary>
  public void HideErrorMessage()
  {
    fadePanelComponent.InstantHide();
  }

  private void OpenWebLink()
  {
    Application.OpenURL(GuideWebLink);
  }

  private void SetFullDefault()
  {
    SetDefaultErrorText();
    SetDefaultButtonActions();
  }
  private void SetDefaultErrorText()
  {

    messageTitleText.text = defaultTitleMessage;
    messageBodyText.text = defaultBodyMessage;

    buttonContinueText.text = defaultContinueText;
    buttonGuideText.text = defaultGuideText;
  }

  private void SetDefaultButtonActions()
  {
    // Clearing first keeps repeated calls from stacking duplicate listeners.
    buttonContinue.onClick.RemoveAllListeners();
    buttonGuide.onClick.RemoveAllListeners();

    buttonContinue.onClick.AddListener(() => { fadePanelComponent.InstantHide(); });
    buttonGuide.onClick.AddListener(() => { OpenWebLink(); });
  }

  /// <summary>
  /// Only hides the guide button; its listener stays attached.
  /// </summary>
  private void SetNoInternetButtonActions()
  {
    buttonGuide.gameObject.SetActive(false);
  }

  /// <summary>
  /// The listeners run in the order they were added: hide the panel, delete the calibration, then
  /// set up the next device.
  /// </summary>
  private void SetButtonToHandleBadCalibrationFile(Button button, TextMeshProUGUI textMesh)
  {
    textMesh.text = DeleteLabel;

    button.onClick.RemoveAllListeners();

    button.onClick.AddListener(() => { fadePanelComponent.InstantHide(); });
    button.onClick.AddListener(() => { locator.GetCalibrationFacade().DeleteCalibration(); });
    button.onClick.AddListener(() => { locator.GetCalibrationController().HandleSetupNextDevice(); });
  }

  private IEnumerator HideUploadErrorComponent(float delay)
  {
    // WaitForSeconds uses scaled time, so a changed time scale stretches or shrinks the delay.
    yield return new WaitForSeconds(delay);

    fadePanelComponent.InstantHide();
  }
}
