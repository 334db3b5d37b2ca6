/*
 * Turns the calibration events broadcast through CalibrationMediator's static delegates into calls
 * on the calibration facade, the panel controller, the message component and two scene displays.
 * Awake resolves the facade and controller once through the scene's Locator. OnEnable then
 * attaches a handler to each of the mediator's nineteen delegates, and OnDisable detaches the same
 * set, so the observer reacts only while enabled. Most handlers log and hand the work to the
 * facade, then let the controller refresh the next button or move between panels. The success flag
 * of a completed calibration decides whether the flow goes forward or back to show an error.
 */
using TMPro;
using UnityEngine;

public class CalibrationObserver : MonoBehaviour
{
    /// <summary>
    /// Kept after Awake because OnHandleMessage asks it for the message component on every call
    /// rather than caching that component here.
    /// </summary>
    private Locator locator;

    private CalibrationFacade calibrationFacade;
    private CalibrationController calibrationController;
    
    /// <summary>
    /// OnHandleDeviceConnected fills this label with the product type and serial, and OnHandleReset
    /// empties it.
    /// </summary>
    [Header("Set the 3D connected device text")]
    [SerializeField] private TextMeshPro connectedDevice3DText;
    /// <summary>
    /// Shows the result and error strings when a completed calibration reports failure.
    /// </summary>
    [SerializeField] private UploadErrorComponent uploadErrorComponent;

    /// <summary>
    /// Awake runs before OnEnable, so both references are set before any handler can fire; the
    /// scene must hold a Locator for these lookups to work.
    /// </summary>
    private void Awake()
    {
        locator = GameObject.FindObjectOfType<Locator>();
        calibrationFacade = locator.GetCalibrationFacade();
        calibrationController = locator.GetCalibrationController();
    }

    /// <summary>
    /// The mediator's delegates are static, so a subscription outlives this component. Each += here
    /// has a matching -= in OnDisable; adding one without its removal would keep calling a disabled
    /// or destroyed observer.
    /// </summary>
    private void OnEnable()
    {
        CalibrationMediator.OnNetworkWandPositionSampleMessage += OnHandleNetworkWandSampleMessage;
        CalibrationMediator.OnNetworkCalibrationPointSampleMessage += OnHandleNetworkCalibrationPointSampleMessage;
        CalibrationMediator.OnDeviceConnected += OnHandleDeviceConnected;
        CalibrationMediator.OnDeviceFailedConnected += OnHandleDeviceFailedConnected;
        CalibrationMediator.OnLoadWandSampleFile += OnHandleLoadWandSampleFile;
        CalibrationMediator.OnReset += OnHandleReset;
        CalibrationMediator.OnMessage += OnHandleMessage;
        CalibrationMediator.OnDisplayDevices += OnHandleDisplayDevices;
        CalibrationMediator.OnSetSelectedDevice += OnHandleSetSelectedDevice;
        CalibrationMediator.OnHittingAreaSubzoneCompleted += OnHandleHittingAreaSubzoneCompleted;
        CalibrationMediator.OnRoomSubzoneCompleted += OnHandleRoomAreaSubzoneCompleted;
        CalibrationMediator.OnCenterLineSet += OnHandleCenterLineSet;
        CalibrationMediator.OnGroundPlaneSet += OnHandleGroundPlaneSet;
        CalibrationMediator.OnHittingAreaCompleted += OnHandleHittingAreaCompleted;
        CalibrationMediator.OnRoomAreaCompleted += OnRoomAreaCompleted;
        CalibrationMediator.OnHittingAndRoomAreaCompleted += OnHittingAndRoomAreaCompleted;
        CalibrationMediator.OnCalibrationCompleted += OnHandleCalibrationCompleted;
        CalibrationMediator.OnDeviceDisconnected += OnHandleDeviceDisconnected;
        CalibrationMediator.OnResetZones += OnHandleResetZones;
    }

    private void OnDisable()
    {
        CalibrationMediator.OnNetworkWandPositionSampleMessage -= OnHandleNetworkWandSampleMessage;
        CalibrationMediator.OnNetworkCalibrationPointSampleMessage -= OnHandleNetworkCalibrationPointSampleMessage;
        CalibrationMediator.OnDeviceConnected -= OnHandleDeviceConnected;
        CalibrationMediator.OnDeviceFailedConnected -= OnHandleDeviceFailedConnected;
        CalibrationMediator.OnLoadWandSampleFile -= OnHandleLoadWandSampleFile;
        CalibrationMediator.OnReset -= OnHandleReset;
        CalibrationMediator.OnMessage -= OnHandleMessage;
        CalibrationMediator.OnDisplayDevices -= OnHandleDisplayDevices;
        CalibrationMediator.OnSetSelectedDevice -= OnHandleSetSelectedDevice;
        CalibrationMediator.OnHittingAreaSubzoneCompleted -= OnHandleHittingAreaSubzoneCompleted;
        CalibrationMediator.OnRoomSubzoneCompleted -= OnHandleRoomAreaSubzoneCompleted;
        CalibrationMediator.OnCenterLineSet -= OnHandleCenterLineSet;
        CalibrationMediator.OnGroundPlaneSet -= OnHandleGroundPlaneSet;
        CalibrationMediator.OnHittingAreaCompleted -= OnHandleHittingAreaCompleted;
        CalibrationMediator.OnRoomAreaCompleted -= OnRoomAreaCompleted;
        CalibrationMediator.OnHittingAndRoomAreaCompleted -= OnHittingAndRoomAreaCompleted;
        CalibrationMediator.OnCalibrationCompleted -= OnHandleCalibrationCompleted;
        CalibrationMediator.OnDeviceDisconnected -= OnHandleDeviceDisconnected;
        CalibrationMediator.OnResetZones -= OnHandleResetZones;
    }

    /// <summary>
    /// On success the controller advances and the facade's calibration process is reset for the
    /// next run. On failure the controller steps back and the upload error component gets the
    /// result plus the server-upload and device-send error strings.
    /// </summary>
    private void OnHandleCalibrationCompleted(bool success, CydeRel.Services.CalibrationResult calibrationResult, double? deviceHeightMM, string uploadServerSamplesFailureException, string sendCalibrationFileToDeviceError)
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"success status = {success} ");

        // if the calibration process was successful go to the next screen. If not, go back and display a message
        if (success)
        {
            calibrationController.HandleNext();
            calibrationFacade.ResetCalibrationProcess();
        }
        else
        {
            calibrationController.HandlePrevious();
            uploadErrorComponent.DisplayCompleteCalibrationErrorMessage(calibrationResult, uploadServerSamplesFailureException, sendCalibrationFileToDeviceError);
        }
    }

    /// <summary>
    /// Refreshes the next button, then advances one panel; OnRoomAreaCompleted does the same for
    /// the room area.
    /// </summary>
    private void OnHandleHittingAreaCompleted()
    {
        LogProcessor.Log(nameof(CalibrationObserver), nameof(OnHandleHittingAreaCompleted));
        calibrationController.HandleButtonNextButtonDisplay();
        calibrationController.HandleNext();
    }

    private void OnRoomAreaCompleted()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnRoomCompleted");
        calibrationController.HandleButtonNextButtonDisplay();
        calibrationController.HandleNext();
    }

    /// <summary>
    /// Unlike the single-area handlers, this jumps straight to the ImpactScreen panel instead of
    /// stepping with HandleNext.
    /// </summary>
    private void OnHittingAndRoomAreaCompleted()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHittingAndRoomCompleted");
        calibrationController.HandleButtonNextButtonDisplay();
        calibrationController.RequestUpdateToCurrentPanelIndex(CalibrationController.CalibrationPanel.ImpactScreen);
    }

    /// <summary>
    /// Subzone completions go to the facade only, with no logging and no panel change; the inboard
    /// zone raises the hitting-area one when its sample count reaches its threshold.
    /// </summary>
    private void OnHandleHittingAreaSubzoneCompleted() => calibrationFacade.HandleHittingAreaSubzoneCompleted();

    private void OnHandleRoomAreaSubzoneCompleted() => calibrationFacade.HandleRoomSubzoneCompleted();

    /// <summary>
    /// The facade records the center line first. Then the set button is disabled and the next
    /// button refreshed before InitiateNext is called with 2f; OnHandleGroundPlaneSet follows the
    /// same order.
    /// </summary>
    private void OnHandleCenterLineSet()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleCenterLineSet");
        calibrationFacade.HandleCenterLineSet();
        calibrationController.DisableSetCenterLineButton();
        calibrationController.HandleButtonNextButtonDisplay();
        calibrationController.InitiateNext(2f);
    }

    private void OnHandleGroundPlaneSet()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleGroundPlaneSet");
        calibrationFacade.HandleGroundPlaneSet();
        calibrationController.DisableSetGroundPlaneButton();
        calibrationController.HandleButtonNextButtonDisplay();
        calibrationController.InitiateNext(2f);
    }

    private void OnHandleSetSelectedDevice(string deviceSerial)
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleSetSelectedDevice");
        calibrationFacade.SetSelectedDevice(deviceSerial);
    }

    private void OnHandleDisplayDevices()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleDisplayDevices");
        calibrationFacade.DisplayDevices();
    }

    /// <summary>
    /// Looks the message component up through the locator on each call and passes the id unchanged.
    /// </summary>
    private void OnHandleMessage(int messageID) => locator.GetMessageComponent().MessageRecieved(messageID);

    /// <summary>
    /// A full reset clears the zones without rebuilding them and blanks the device label;
    /// OnHandleResetZones rebuilds them instead and leaves the label alone.
    /// </summary>
    private void OnHandleReset()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleReset");
        calibrationFacade.ResetZones();
        connectedDevice3DText.text = "";
    }

    private void OnHandleResetZones()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleResetZones");
        calibrationFacade.ResetZones();
        calibrationFacade.InitializeZones();
    }

    /// <summary>
    /// Raises the loading flag and rebuilds the zones before the load begins.
    /// </summary>
    private void OnHandleLoadWandSampleFile()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleLoadWandSampleFile");

        calibrationController.SetIsLoading(true);
        calibrationFacade.ResetZones();
        calibrationFacade.InitializeZones();
        // Stops every coroutine this observer runs, so a repeated load request cancels an earlier
        // unfinished load rather than running alongside it. The new load coroutine belongs to this
        // observer and stops if its GameObject is deactivated.
        StopAllCoroutines();
        StartCoroutine(calibrationFacade.LoadCalibrationPositions());
    }

    /// <summary>
    /// The label reads the product type from the calibration system's selected device, then the
    /// calibration is loaded. TriggerConnectionBool is called here and on a failed connection
    /// alike.
    /// </summary>
    private void OnHandleDeviceConnected()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleDeviceConnected: {calibrationFacade.GetSelectedDevice()}");
        connectedDevice3DText.text = $"{calibrationFacade.GetCalibrationSystem.GetSelectedDevice.ProductType} {calibrationFacade.GetSelectedDevice()}";
        calibrationFacade.LoadCalibration();
        calibrationController.TriggerConnectionBool();
    }

    private void OnHandleDeviceFailedConnected()
    {
        LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleDeviceFailedConnected");
        calibrationController.TriggerConnectionBool();
    }

    /// <summary>
    /// Each wand sample broadcast only updates the wand position here; zone components listen to
    /// the same delegate to re-arm their sample counting.
    /// </summary>
    private void OnHandleNetworkWandSampleMessage() => calibrationFacade.UpdateWandPosition();
    
    /// <summary>
    /// The inbound and outbound flags pass unchanged to GenerateCalibrationFromASample.
    /// </summary>
    private void OnHandleNetworkCalibrationPointSampleMessage(bool isInbound, bool isOutbound) => calibrationFacade.GenerateCalibrationFromASample(isInbound, isOutbound);

    /// <summary>
    /// A disconnect is only logged; no state changes.
    /// </summary>
    private void OnHandleDeviceDisconnected(string deviceSerial) => LogProcessor.Log(nameof(CalibrationObserver), $"OnHandleDeviceDisconnected");
}
