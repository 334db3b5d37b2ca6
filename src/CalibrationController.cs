/*
 * Drives a Unity calibration wizard whose steps are the CalibrationPanel values, each shown by the
 * fade panel at the same index in mainCalibrationAppScreens. Forward moves go through HandleNext
 * or RequestUpdateToCurrentPanelIndex into HandleCurrentPanelIndex, which applies redirects, swaps
 * panel visibility and then calls PreparePanel. Backward moves use HandlePrevious, which has its
 * own redirects and calls PreparePanel directly. PreparePanel makes the CalibrationFacade calls
 * each step needs and sets the next and exit buttons. InitiateNext advances after a delay unless a
 * panel change raises the shared cancel flag first, and AttemptDeviceReconnect retries a device up
 * to five times before posting a no-devices message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class CalibrationController : MonoBehaviour
{
    /// <summary>
    /// Declaration order is both the wizard order and the screen array index: MainMenu is 0,
    /// ImpactScreen 5, SetCenterLine 8 and CalibrationComplete 12. HandleNext and HandlePrevious
    /// step by adding or subtracting one.
    /// </summary>
    public enum CalibrationPanel
    {
        MainMenu,
        InitialInternetCheck,
        DeviceConnection,
        MapHittingArea,
        MapRoomArea,
        ImpactScreen,
        ChooseMeasurements,
        EnterRoomMeasurements,
        SetCenterLine,
        SetGroundPlane,
        FinalizeCalibration,
        FinishingCalibration,
        CalibrationComplete,
    }

    /// <summary>
    /// Seconds InitiateNext waits by default before advancing; the int converts to the method's
    /// float parameter.
    /// </summary>
    private const int DefaultNextDelaySec = 2;
    /// <summary>
    /// Seconds between reconnect attempts, waited in scaled game time by WaitForSeconds.
    /// </summary>
    private const int AttemptDeviceReconnectDelaySec = 5;

    [Header("Assign these cameras")]
    [SerializeField] private Camera perspectiveCamera;
    [SerializeField] private Camera orthographicCamera;

    /// <summary>
    /// One fade panel per CalibrationPanel value, ordered to match the enum, because every lookup
    /// indexes this array with the cast enum value.
    /// </summary>
    [Header("These are the main app screens")]
    [SerializeField] private FadePanelComponent[] mainCalibrationAppScreens;

    [Header("Set these buttons")]
    [SerializeField] private FadePanelComponent nextButton;
    [SerializeField] private FadePanelComponent exitButton;

    [Header("Set Center Line")]
    [SerializeField] private Button _setCenterLineAPlaneButton;
    [SerializeField] private Button _setCenterLineBPlaneButton;

    [Header("Set Center Line Text")]
    [SerializeField] private Text _setCenterTextDefault;

    [Header("Set Center Line Image")]
    [SerializeField] private GameObject _setCenterAImageDefault;
    [SerializeField] private GameObject _setCenterAImageRight;
    [SerializeField] private GameObject _setCenterAImageLeft;
    [SerializeField] private GameObject _setCenterAImageUp;
    [SerializeField] private GameObject _setCenterAImageDown;

    [SerializeField] private GameObject _setCenterBImageDefault;
    [SerializeField] private GameObject _setCenterBImageRight;
    [SerializeField] private GameObject _setCenterBImageLeft;
    [SerializeField] private GameObject _setCenterBImageUp;
    [SerializeField] private GameObject _setCenterBImageDown;

    [Header("Set Ground Plane")]
    [SerializeField] private Button _setGroundAPlaneButton;
    [SerializeField] private Button _setGroundBPlaneButton;

    [Header("Set Ground Plane Image")]
    [SerializeField] private GameObject _setGroundPlaneAImageDefault;
    [SerializeField] private GameObject _setGroundPlaneAImageRight;
    [SerializeField] private GameObject _setGroundPlaneAImageLeft;
    [SerializeField] private GameObject _setGroundPlaneAImageUp;
    [SerializeField] private GameObject _setGroundPlaneAImageDown;

    [SerializeField] private GameObject _setGroundPlaneBImageDefault;
    [SerializeField] private GameObject _setGroundPlaneBImageRight;
    [SerializeField] private GameObject _setGroundPlaneBImageLeft;
    [SerializeField] private GameObject _setGroundPlaneBImageUp;
    [SerializeField] private GameObject _setGroundPlaneBImageDown;
    
    [Header("Offline")]
    [SerializeField] private Button _continueOfflineButton;

    [Header("Calibration Height")]
    [SerializeField] private TextMeshProUGUI _calibrationHeightResult;
    [SerializeField] private FadePanelComponent _calibrationBoundariesWarning;

    [Header("View Set Center Line Screens")]
    [SerializeField] private GameObject _setCenterLineACanvas;
    [SerializeField] private GameObject _setCenterLineBCanvas;

    [Header("View Set Ground Plane Screens")]
    [SerializeField] private GameObject _roomMeasurementACanvas;
    [SerializeField] private GameObject _roomMeasurementBCanvas;

    [Header("Set these panels")]
    [SerializeField] private FadePanelComponent toggleCameraViewPanel;
    [SerializeField] private FadePanelComponent backgroundPanel;
    [SerializeField] private FadePanelComponent loadingPanel;

    [SerializeField] private SpriteRenderer FalconImage;
    [SerializeField] private Image FalconImpactImage;
    [SerializeField] private SpriteRenderer FalconShadow;

    [SerializeField] private GameObject GCHawk;

    /// <summary>
    /// Starts at MainMenu (value 0); forward routing may rewrite it before the panel is shown.
    /// </summary>
    private CalibrationPanel currentPanelIndex = 0;
    /// <summary>
    /// Panel that was current before the last forward move; HandleCurrentPanelIndex hides this
    /// panel and uses it to detect leaving ImpactScreen.
    /// </summary>
    private CalibrationPanel previousCurrentPanelIndex = 0;
    private Locator locator;
    private CalibrationFacade calibrationFacade;

    /// <summary>
    /// Set through SetAsPotentialDevice and read by ShowHideDevices to choose between the GCHawk
    /// object and the Falcon sprites.
    /// </summary>
    private bool _isGCHawk;
    private bool _isFalconFirmwareUpdated;

    /// <summary>
    /// Written when the async check started in Start finishes; until then it is false, so arriving
    /// at InitialInternetCheck keeps that panel instead of jumping to DeviceConnection.
    /// </summary>
    private bool isInitiallyOnline;
    private bool keepCheckingInternetConnection = true;
    /// <summary>
    /// Shared by PreparePanel, which sets it on every panel change, and DelayedNextButton, which
    /// clears it when it starts and checks it after its wait.
    /// </summary>
    private bool shouldCancelAutoComplete = false;
    private bool isLoading = false;
    /// <summary>
    /// True when the user chose no impact screen. It makes a forward move out of ImpactScreen land
    /// on SetCenterLine, and HandlePrevious clears it when going back from EnterRoomMeasurements.
    /// </summary>
    private bool shouldSkipImpactScreenSetup;
    /// <summary>
    /// Selects the A image set when true and the B set when false.
    /// </summary>
    private bool hasImpactScreen;

    /// <summary>
    /// Printed at the top of the startup log line in Awake; nothing else reads it.
    /// </summary>
    private const string zenlanixLogoArt =     "@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@,    @@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\r\n@@@@                    @@                     @@@                     @@                    @@                     @@@@((((((@@@/                     @@@.      @@@@@@@@@@      @,                     \r\n@@@      %%%%%%%%%%%%%%@@         @@@@@@@@@@   ,@%                     @@      %%%%%%%%%%%%%&@      @@@@@@@@@@      @@((&@@@@@@@        %%@@@@%%       .@@      @@@@@@@@@@      &@                     /\r\n@@@      @@@@@@@@@@@@@@@.      (@@@@@@@@  /@   @@      @@@@@@@@@(     @@      @@@@@@@@@@@@@@@@        ////@@@@@@@@@@@@       @@(     &@@@@@@@@@@@@@@@@@@@*                      @@@@@@@@      @@@@@@@@@@\r\n@@                   ,@@     #  @@   (@@@@@@   @&     /@@@@((         @@                   @@@                     @@@/     .@@      @@@@@@#           @@                      %@@@@@@@      @@@@@@@@@@@\r\n@@                   @@,  @@@@    @@@         @@      @             @@@      @@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@      @@@      @@(     %@@@@@@@@@@@      @@                       @@@@@@@@      @@@@@@@@@@@\r\n@      @@@@@@@@@@@@@@@@     &@@@@@@@@        *@@     /@@@@@@@@@      @@                   /@      @@@@@@@@@@&     ,@@#      @@          &&&          @@@      @@@@@@@@@@      &@@@@@@@      @@@@@@@@@@@@\r\n@      @@@@@@@@@@@@@@@@                     @@@      @@@@@@@@@*     @@                    @@                     @@@@      @@@(                     @@@       @@@@@@@@@@      @@@@@@@@      @@@@@@@@@@@@\r\n@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\r\n@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\r\n@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@%##@@@@@@@###@@@@@@@###@@@@@@@####@@@@@@####@@@@@@@##@@@@@@@@@@@@@@\r\n@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@(@@(@@@@@@(%%@@@@@@@&@@(@@@@@@%@%%(@@@@@@@(@@@@@@@@@@@(@@@@@@@@@@@@@";

    public bool IsFalconFirmwareUpdated
    {
        get
        {
            return _isFalconFirmwareUpdated;
        }
    }

    /// <summary>
    /// The facade is fetched here so that Start can run the internet check through it. The event
    /// and button listeners added here are removed again in OnDestroy.
    /// </summary>
    void Awake()
    {
        Debug.Log($"{zenlanixLogoArt} \r\nOverhead Calibration Tool: {Application.platform} {Application.version}");

        locator = FindObjectOfType<Locator>();
        calibrationFacade = locator.GetCalibrationFacade();

        // Ensure boundaries popup is not visible
        _calibrationBoundariesWarning.InstantHide();

        // A device connection event advances the wizard one step, as if Next had been pressed.
        CalibrationMediator.OnDeviceConnected += HandleNext;
        _continueOfflineButton.onClick.AddListener(HandleClickOffline);
    }

    void Start()
    {
        PerformInitialInternetCheck();
    }

    void OnDestroy()
    {
        CalibrationMediator.OnDeviceConnected -= HandleNext;
        _continueOfflineButton.onClick.RemoveListener(HandleClickOffline);
    }

    /// <summary>
    /// Stores the device flags only; nothing visible changes until ShowHideDevices runs, which
    /// HandleCurrentPanelIndex does on each forward move.
    /// </summary>
    public void SetAsPotentialDevice(bool isGCHawk, bool isFalconFirmwareUpdated)
    {
        _isGCHawk = isGCHawk;
        _isFalconFirmwareUpdated = isFalconFirmwareUpdated;
    }

    /// <summary>
    /// The GCHawk object and the Falcon sprites are mutually exclusive, and the Falcon sprite also
    /// needs a map screen. Example: a Falcon on SetCenterLine keeps its impact image and shadow but
    /// hides FalconImage.
    /// </summary>
    public void ShowHideDevices(bool isRoomOrHitZoneCalScreen)
    {
        GCHawk.SetActive(_isGCHawk);
        FalconImage.enabled = !_isGCHawk && isRoomOrHitZoneCalScreen;
        FalconImpactImage.enabled = !_isGCHawk; //Also show impact screen
        FalconShadow.enabled = !_isGCHawk;
    }

    /// <summary>
    /// Keeps the loading overlay in step with the flag; while the flag is true, InitiateNext does
    /// nothing.
    /// </summary>
    public void SetIsLoading(bool value)
    {
        isLoading = value;

        if (isLoading)
        {
            loadingPanel.InstantShow();
        }

        else
        {
            loadingPanel.InstantHide();
        }
    }

    public bool GetIsLoading 
    {
        get
        {
            return isLoading;
        }
    }

    /// <summary>
    /// Exactly one camera is enabled after each call: true enables the perspective camera, false
    /// the orthographic one.
    /// </summary>
    public void ToggleCamera(bool isPerspectiveToggleButton)
    {
        perspectiveCamera.enabled = isPerspectiveToggleButton;
        orthographicCamera.enabled = !isPerspectiveToggleButton;
    }

    public void DisplayHeightWarningPopup()
    {
        _calibrationBoundariesWarning.InstantShow();
    }

    public void HandleSaveCalibration()
    {
        calibrationFacade.SaveCalibration();
    }

    public void HandleQuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Returns to MainMenu from any panel without going through HandleCurrentPanelIndex, so no
    /// redirects apply and previousCurrentPanelIndex keeps its old value; the next HandleNext
    /// overwrites it before use.
    /// </summary>
    public void HandleSetupNextDevice()
    {
        mainCalibrationAppScreens[(int) currentPanelIndex].SetVisibility(false, false, 0f);
        currentPanelIndex = CalibrationPanel.MainMenu;
        mainCalibrationAppScreens[(int)currentPanelIndex].SetVisibility(true, true, 1f);

        PreparePanel(currentPanelIndex);

        calibrationFacade.ResetDisplayDevices();
    }

    public void HandleConnectToDevice()
    {
        calibrationFacade.ConnectToDevice();
    }

    /// <summary>
    /// The coroutine start is put on UnityMainThreadDispatcher's queue instead of being started
    /// here, so this call only enqueues the work.
    /// </summary>
    public void HandleReconnectToDevice(string deviceSerial)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() => StartCoroutine(AttemptDeviceReconnect(deviceSerial)));
    }

    /// <summary>
    /// Enables the A center line and room measurement canvases when there is an impact screen and
    /// the B ones otherwise, then advances. From ImpactScreen, HandleNext goes to
    /// ChooseMeasurements, which routing redirects to SetCenterLine, so both choices land there.
    /// </summary>
    public void ForkOnImpactScreenSelection(bool hasImpactScreen)
    {
        _setCenterLineACanvas.SetActive(hasImpactScreen);
        _setCenterLineBCanvas.SetActive(!hasImpactScreen);
        _roomMeasurementACanvas.SetActive(hasImpactScreen);
        _roomMeasurementBCanvas.SetActive(!hasImpactScreen);
        shouldSkipImpactScreenSetup = !hasImpactScreen;

        this.hasImpactScreen = hasImpactScreen;

        HandleNext();
    }

    /// <summary>
    /// Relies on enum arithmetic: from MapRoomArea (4) the index becomes ImpactScreen (5). Past the
    /// last screen, HandleCurrentPanelIndex returns early without showing a panel.
    /// </summary>
    public void HandleNext()
    {
        previousCurrentPanelIndex = currentPanelIndex;
        currentPanelIndex++;
        HandleCurrentPanelIndex();
    }

    /// <summary>
    /// All ten direction images of both sets are turned off first, so exactly one image is visible
    /// afterwards. It is the image for the wand direction in the set chosen by hasImpactScreen, or
    /// that set's default for any other message type.
    /// </summary>
    public void UpdateSetCenterLineImage(MessageComponent.MessageTypes messageType)
    {
        _setCenterAImageDefault.SetActive(false);
        _setCenterAImageLeft.SetActive(false);
        _setCenterAImageRight.SetActive(false);
        _setCenterAImageUp.SetActive(false);
        _setCenterAImageDown.SetActive(false);

        _setCenterBImageDefault.SetActive(false);
        _setCenterBImageLeft.SetActive(false);
        _setCenterBImageRight.SetActive(false);
        _setCenterBImageUp.SetActive(false);
        _setCenterBImageDown.SetActive(false);

        switch (messageType)
        {
            case MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandLeft:
                if (hasImpactScreen)
                {
                    _setCenterAImageLeft.SetActive(true);
                }
                else
                {
                    _setCenterBImageLeft.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandRight:
                if (hasImpactScreen)
                {
                    _setCenterAImageRight.SetActive(true);
                }
                else
                {
                    _setCenterBImageRight.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandUp:
                if (hasImpactScreen)
                {
                    _setCenterAImageUp.SetActive(true);
                }
                else
                {
                    _setCenterBImageUp.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandDown:
                if (hasImpactScreen)
                {
                    _setCenterAImageDown.SetActive(true);
                }
                else
                {
                    _setCenterBImageDown.SetActive(true);
                }
                break;
            default:
                if (hasImpactScreen)
                {
                    _setCenterAImageDefault.SetActive(true);
                }
                else
                {
                    _setCenterBImageDefault.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Follows the center line scheme: all ten ground plane images go off, then one image from the
    /// A or B set is turned on by direction. Messages that are not a ground plane direction get the
    /// default image.
    /// </summary>
    public void UpdateSetGroundPlaneImage(MessageComponent.MessageTypes messageType)
    {
        _setGroundPlaneAImageDefault.SetActive(false);
        _setGroundPlaneAImageLeft.SetActive(false);
        _setGroundPlaneAImageRight.SetActive(false);
        _setGroundPlaneAImageUp.SetActive(false);
        _setGroundPlaneAImageDown.SetActive(false);

        _setGroundPlaneBImageDefault.SetActive(false);
        _setGroundPlaneBImageLeft.SetActive(false);
        _setGroundPlaneBImageRight.SetActive(false);
        _setGroundPlaneBImageUp.SetActive(false);
        _setGroundPlaneBImageDown.SetActive(false);

        switch (messageType)
        {
            case MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandLeft:
                if (hasImpactScreen)
                {
                    _setGroundPlaneAImageLeft.SetActive(true);
                }
                else
                {
                    _setGroundPlaneBImageLeft.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandRight:
                if (hasImpactScreen)
                {
                    _setGroundPlaneAImageRight.SetActive(true);
                }
                else
                {
                    _setGroundPlaneBImageRight.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandUp:
                if (hasImpactScreen)
                {
                    _setGroundPlaneAImageUp.SetActive(true);
                }
                else
                {
                    _setGroundPlaneBImageUp.SetActive(true);
                }
                break;
            case MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandDown:
                if (hasImpactScreen)
                {
                    _setGroundPlaneAImageDown.SetActive(true);
                }
                else
                {
                    _setGroundPlaneBImageDown.SetActive(true);
                }
                break;
            default:
                if (hasImpactScreen)
                {
                    _setGroundPlaneAImageDefault.SetActive(true);
                }
                else
                {
                    _setGroundPlaneBImageDefault.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Jumps to any panel but still passes through the forward redirects, so asking for
    /// ChooseMeasurements or EnterRoomMeasurements lands on SetCenterLine.
    /// </summary>
    public void RequestUpdateToCurrentPanelIndex(CalibrationPanel desiredPanel)
    {
        previousCurrentPanelIndex = currentPanelIndex;
        currentPanelIndex = desiredPanel;
        HandleCurrentPanelIndex();
    }

    /// <summary>
    /// async void, so the call in Start returns at the first await and isInitiallyOnline is written
    /// later, once the facade's check completes.
    /// </summary>
    private async void PerformInitialInternetCheck()
    {
        isInitiallyOnline = await calibrationFacade.PerformInitialInternetCheck();
    }

    /// <summary>
    /// Panel routing after the index has moved. The enum order is the wizard order, so both
    /// HandleNext (index + 1) and RequestUpdateToCurrentPanelIndex land here, and the redirects
    /// below rewrite the target before any screen is shown.
    /// </summary>
    private void HandleCurrentPanelIndex()
    {
        // Redirects: InitialInternetCheck becomes DeviceConnection when online, and both
        // measurement panels become SetCenterLine. Example: HandleNext from ImpactScreen moves to
        // 6, ChooseMeasurements, which is rewritten to 8, SetCenterLine.
        switch (currentPanelIndex)
        {
            case CalibrationPanel.InitialInternetCheck:
            {
                if (isInitiallyOnline)
                {
                    currentPanelIndex = CalibrationPanel.DeviceConnection;
                }
                break;
            }
            case CalibrationPanel.ChooseMeasurements:
            case CalibrationPanel.EnterRoomMeasurements:
            {
                currentPanelIndex = CalibrationPanel.SetCenterLine;
                break;
            }
        }

        //Extra screens may have been added - limit this method to only handle main screens.
        if (shouldSkipImpactScreenSetup && previousCurrentPanelIndex == CalibrationPanel.ImpactScreen)
        {
            // This also overrides an explicit RequestUpdateToCurrentPanelIndex target whenever the
            // move starts at ImpactScreen and no impact screen was chosen.
            currentPanelIndex = CalibrationPanel.SetCenterLine;
        }
        // Guards the array lookups below. An index with no screen leaves the current panel shown,
        // and PreparePanel is not called.
        if ((int) currentPanelIndex > mainCalibrationAppScreens.Length - 1)
        {
            return;
        }

        // The two map screens are the only ones where ShowHideDevices may show the Falcon sprite.
        if(currentPanelIndex == CalibrationPanel.MapHittingArea || currentPanelIndex == CalibrationPanel.MapRoomArea)
        {
            ShowHideDevices(true);
        }

        else
        {
            ShowHideDevices(false);
        }

        // Hide the old panel before showing the new one. When both indexes are equal, the show call
        // runs last and leaves that panel shown.
        // Hiding uses previousCurrentPanelIndex, so every caller must store the old index before
        // changing currentPanelIndex.
        mainCalibrationAppScreens[(int)previousCurrentPanelIndex].SetVisibility(false, false, 0f);
        mainCalibrationAppScreens[(int)currentPanelIndex].SetVisibility(true, true, 1f);

        PreparePanel(currentPanelIndex);
    }

    /// <summary>
    /// Moves back one step without the forward redirects and without touching
    /// previousCurrentPanelIndex. It shows the target before hiding the current panel.
    /// </summary>
    public void HandlePrevious()
    {
        // Example: from SetCenterLine (8) this gives EnterRoomMeasurements (7); from
        // EnterRoomMeasurements it gives ChooseMeasurements (6), which the next check turns into
        // ImpactScreen.
        CalibrationPanel desiredPanel = currentPanelIndex - 1;

        if (desiredPanel == CalibrationPanel.ChooseMeasurements)
        {
            desiredPanel = CalibrationPanel.ImpactScreen;
        }

        // Either way, a back move from EnterRoomMeasurements reaches ImpactScreen; this branch
        // also clears the skip flag so the impact screen choice is made again.
        if (shouldSkipImpactScreenSetup && currentPanelIndex == CalibrationPanel.EnterRoomMeasurements)
        {
            shouldSkipImpactScreenSetup = false;
            desiredPanel = CalibrationPanel.ImpactScreen;
        }

        // Only reachable from MainMenu (0 minus 1 gives -1). Setting the current index to
        // DeviceConnection makes the hide below apply to that panel, while MainMenu is shown
        // again.
        if ((int) desiredPanel < 0)
        {
            desiredPanel = CalibrationPanel.MainMenu;
            currentPanelIndex = CalibrationPanel.DeviceConnection;
        }

        //Back button on Map Hitting Area is DeviceConnection
        if (currentPanelIndex == CalibrationPanel.MapHittingArea)
        {
            desiredPanel = CalibrationPanel.DeviceConnection;
        }

        mainCalibrationAppScreens[(int)desiredPanel].SetVisibility(true, true, 1f);
        mainCalibrationAppScreens[(int)currentPanelIndex].SetVisibility(false, false, 0f);
        currentPanelIndex = desiredPanel;
        PreparePanel(currentPanelIndex);
    }

    /// <summary>
    /// Only DeviceConnection has a rule: Next is shown when the facade reports a selected device
    /// and hidden otherwise. PreparePanel calls this last, so on DeviceConnection it can override
    /// the Next visibility set in its switch.
    /// </summary>
    public void HandleButtonNextButtonDisplay()
    {
        switch (currentPanelIndex)
        {
            case CalibrationPanel.DeviceConnection:
            {
                //If the device is connected force a manual Next
                if (calibrationFacade.GetSelectedDevice() != string.Empty)
                {
                    nextButton.SetVisibility(true, true, 1f);
                }

                else
                {
                    nextButton.SetVisibility(false, false, 0.1f);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Hides the buttons of both the A and B variants, whichever canvas is active.
    /// </summary>
    public void DisableSetCenterLineButton()
    {
        _setCenterLineAPlaneButton.gameObject.SetActive(false);
        _setCenterLineBPlaneButton.gameObject.SetActive(false);
    }

    public void DisableSetGroundPlaneButton()
    {
        _setGroundAPlaneButton.gameObject.SetActive(false);
        _setGroundBPlaneButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored while loading; otherwise the wizard advances after the delay unless the panel
    /// changes first. Example: InitiateNext() waits 2 seconds, then calls HandleNext.
    /// </summary>
    public void InitiateNext(float delay = DefaultNextDelaySec) 
    {
        if (isLoading) return;
        StartCoroutine(DelayedNextButton(delay));
    }

    /// <summary>
    /// Runs after a panel becomes visible on forward, backward and reset moves. It cancels any
    /// pending delayed Next, makes the panel's device and calibration calls, then reruns the Next
    /// button rule.
    /// </summary>
    private void PreparePanel(CalibrationPanel activePanel)
    {
        // Any DelayedNextButton still waiting will see this and stop instead of advancing from the
        // new panel.
        shouldCancelAutoComplete = true;

        switch (activePanel)
        {
            case CalibrationPanel.MainMenu:
            {
                exitButton.SetVisibility(true, true, 1f);
                nextButton.SetVisibility(false, false, 0f);
                break;
            }
            case CalibrationPanel.DeviceConnection:
            {
                // With no device selected a new scan is requested. With a device selected,
                // calibration is stopped, which also happens when the back button returns here
                // from MapHittingArea.
                if(calibrationFacade.GetSelectedDevice() == string.Empty)
                {
                    calibrationFacade.Refresh();
                }

                else
                {
                    calibrationFacade.StopCalibration();
                }

                nextButton.SetVisibility(true, true, 1f);
                calibrationFacade.SetRoomZoneAreaVisibilty(false);
                calibrationFacade.SetHittingAreaZoneVisibilty(false);
                backgroundPanel.InstantShow();
                break;
            }
            case CalibrationPanel.InitialInternetCheck:
            {
                nextButton.SetVisibility(false, false, 0f);
                backgroundPanel.InstantShow();
                break;
            }
            case CalibrationPanel.MapHittingArea:
            {
                nextButton.SetVisibility(false, false, 0f);
                calibrationFacade.ActivateWand(true);
                // Calibration starts again unless both the room and the hitting area are already
                // mapped; in that case only the device info is set. Example: room mapped but
                // hitting area not gives StartCalibration.
                if (!calibrationFacade.GetIsRoomMapped || !calibrationFacade.GetIsHittingAreaMapped)
                {
                    calibrationFacade.StartCalibration();
                }
                else
                {
                    calibrationFacade.SetDeviceInfo();
                }

                calibrationFacade.SetRoomZoneAreaVisibilty(false);
                calibrationFacade.SetHittingAreaZoneVisibilty(true);
                backgroundPanel.SetVisibility(false, false, 0f);
                break;
            }
            case CalibrationPanel.MapRoomArea:
            {
                calibrationFacade.ActivateWand(true);
                calibrationFacade.SetRoomZoneAreaVisibilty(true);
                calibrationFacade.SetHittingAreaZoneVisibilty(false);
                backgroundPanel.SetVisibility(false, false, 0f);
                break;
            }
            case CalibrationPanel.ImpactScreen:
            {
                //Can't send commands to wand without it being connected, so deactivate
                //Since GC hawk has no game object, can't rely on objectstate
                calibrationFacade.ActivateWand(false);
                nextButton.SetVisibility(false, false, 0f);
                calibrationFacade.StopCalibration();
                calibrationFacade.ResetWand();
                // Saved on reaching ImpactScreen, after calibration is stopped and the wand reset;
                // FinalizeCalibration saves again later.
                calibrationFacade.SaveCalibration();
                backgroundPanel.InstantShow();
                calibrationFacade.SetRoomZoneAreaVisibilty(false);
                calibrationFacade.SetHittingAreaZoneVisibilty(false);
                break;
            }
            case CalibrationPanel.ChooseMeasurements:
            {
                nextButton.SetVisibility(true, true, 1f);
                break;
            }
            case CalibrationPanel.EnterRoomMeasurements:
            {
                // Fills the room measurement fields when the panel opens; SetCenterLine reads them
                // back with SetRoomConfigValues.
                locator.GetRoomGeneratorComponent().PopulateRoomConfigValues();
                nextButton.SetVisibility(true, true, 1f);
                break;
            }
            case CalibrationPanel.SetCenterLine:
            {
                calibrationFacade.ResetWand();
                // Applies the room measurements; this still runs when the forward redirects skip
                // EnterRoomMeasurements.
                locator.GetRoomGeneratorComponent().SetRoomConfigValues();
                calibrationFacade.SetRoomZoneAreaVisibilty(false);
                calibrationFacade.SetHittingAreaZoneVisibilty(false);
                backgroundPanel.InstantShow();
                break;
            }
            case CalibrationPanel.SetGroundPlane:
            {
                //Hack to hide button and show again
                _setGroundAPlaneButton.gameObject.SetActive(false);
                _setGroundAPlaneButton.gameObject.SetActive(true);

                // Deactivating and reactivating runs the buttons' OnDisable and OnEnable
                // callbacks, and brings back buttons that DisableSetGroundPlaneButton turned off.
                _setGroundBPlaneButton.gameObject.SetActive(false);
                _setGroundBPlaneButton.gameObject.SetActive(true);
                    
                break;
            }
            case CalibrationPanel.FinalizeCalibration:
            {
                calibrationFacade.SaveCalibration();
                exitButton.SetVisibility(true, true, 1f);
                nextButton.SetVisibility(false, false, 0f);
                break;
            }
            case CalibrationPanel.FinishingCalibration:
            {
                exitButton.SetVisibility(false, false, 0f);
                //Nothing is needed here because it will autocomplete
                break;
            }
            case CalibrationPanel.CalibrationComplete:
            {
                //This should always auto complete, so nothing needed here
                break;
            }
            // Every enum value has its own case, so this only logs values outside the enum.
            default:
            {
                Debug.LogError($"Unhandled panel: {currentPanelIndex}");
                break;
            }
        }

        LogProcessor.Log(nameof(CalibrationController), $"Preparing Panel... {activePanel} => {activePanel}");
        HandleButtonNextButtonDisplay();
    }

    /// <summary>
    /// Uses WaitForSecondsRealtime, so the delay still runs when Time.timeScale is 0. A panel
    /// change during the wait sets the cancel flag; it is then cleared and there is no advance.
    /// </summary>
    private IEnumerator DelayedNextButton(float delay)
    {
        // Cleared when the wait starts, so only a panel change during the wait cancels the
        // advance.
        shouldCancelAutoComplete = false;
        yield return new WaitForSecondsRealtime(delay);

        if (shouldCancelAutoComplete)
        {
            shouldCancelAutoComplete = false;
            yield break;
        }

        HandleNext();
    }

    /// <summary>
    /// Each attempt selects the serial on the facade, then waits with no time limit until
    /// TriggerConnectionBool sets the flag. A selected device ends the coroutine; otherwise it
    /// waits and retries. After five failed attempts it queues a NoDevicesConnected message, which
    /// costs at least 25 seconds of delay in total.
    /// </summary>
    IEnumerator AttemptDeviceReconnect(string deviceSerial)
    {
        LogProcessor.Log(nameof(CalibrationController), $"Attempt Device Reconnect = {deviceSerial}");

        int attempts = 0;
        const int maxAttempts = 5;

        while (attempts < maxAttempts)
        {

            calibrationFacade.SetSelectedDevice(deviceSerial);

            //Give some time to reconnect
            yield return new WaitUntil(() => waitingForConnectionTrigger);

            //Continue if you are connected
            if (calibrationFacade.GetSelectedDevice() != string.Empty)
            {
                yield break;
            }

            // The flag is cleared before the delay, so a trigger that arrives during the delay is
            // kept for the next attempt.
            waitingForConnectionTrigger = false;
            // Scaled time, unlike the realtime wait in DelayedNextButton, so a time scale of 0
            // holds the retries.
            yield return new WaitForSeconds(AttemptDeviceReconnectDelaySec);
            attempts++;
        }

        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            CalibrationMediator.TriggerOnMessage((int)MessageComponent.MessageTypes.NoDevicesConnected);
        });

        // Yields one more frame before the coroutine ends.
        yield return 1;
    }

    /// <summary>
    /// Set by TriggerConnectionBool and read and cleared by AttemptDeviceReconnect; one flag is
    /// shared by every reconnect coroutine of this component.
    /// </summary>
    bool waitingForConnectionTrigger = false;
    public void TriggerConnectionBool()
    {
        waitingForConnectionTrigger = true;
    }

    public void SetCalibrationHeightResult(string text)
    {
        _calibrationHeightResult.text = text;
    }

    /// <summary>
    /// Continuing offline is a plain forward step from the current panel, routed like any
    /// HandleNext.
    /// </summary>
    private void HandleClickOffline()
    {
        HandleNext();
    }
}
