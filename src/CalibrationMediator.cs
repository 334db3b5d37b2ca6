using System;

/// <summary>
/// Broker class for all communication of messages processed by our Calibration system.
/// </summary>
public class CalibrationMediator
{
    /// <summary>
    /// Every event is a static delegate with no owner, so subscribers must remove their handlers
    /// themselves or they outlive the object that added them.
    /// </summary>
    public static Action OnDeviceConnected;
    public static Action OnDeviceFailedConnected;
    public static Action OnNetworkWandPositionSampleMessage;
    /// <summary>
    /// Arguments are passed in the order isInbound, isOutbound; swapping them at a call site still
    /// compiles.
    /// </summary>
    public static Action<bool, bool> OnNetworkCalibrationPointSampleMessage;
    public static Action OnLoadWandSampleFile;
    public static Action OnReset;
    /// <summary>
    /// The int is a message ID that the receiver looks up; this broker does not check that it
    /// exists.
    /// </summary>
    public static Action<int> OnMessage;
    public static Action OnDisplayDevices;
    public static Action<string> OnSetSelectedDevice;
    public static Action OnRoomSubzoneCompleted;
    public static Action OnHittingAreaSubzoneCompleted;
    public static Action OnCenterLineSet;
    public static Action OnGroundPlaneSet;
    public static Action OnHittingAreaCompleted;
    public static Action OnRoomAreaCompleted;
    public static Action OnHittingAndRoomAreaCompleted;
    /// <summary>
    /// Arguments are success, result, device height in millimetres (null when absent), upload
    /// failure text and send-to-device error text, in that order.
    /// </summary>
    public static Action<bool, CydeRel.Services.CalibrationResult, double?, string, string> OnCalibrationCompleted;
    public static Action<string> OnDeviceDisconnected;
    public static Action OnResetZones;

    /// <summary>
    /// Trigger a Network Wand Position Sample message for our Wand/Camera to process.
    /// </summary>
    public static void TriggerOnNetworkWandSampleMessage() => OnNetworkWandPositionSampleMessage?.Invoke();
    
    /// <summary>
    /// Trigger a network calibration point sample from inbound or outbound.
    /// </summary>
    /// <param name="isInbound">boolean determining if it is inbound device.</param>
    /// <param name="isOutbound">boolean determining if it is outbound device.</param>
    public static void TriggerOnNetworkCalibrationPointSampleMessage(bool isInbound, bool isOutbound) =>
        OnNetworkCalibrationPointSampleMessage?.Invoke(isInbound, isOutbound);

    /// <summary>
    /// Trigger a Device Connect message within our Calibration system.
    /// </summary>
    public static void TriggerOnDeviceConnect() => OnDeviceConnected?.Invoke();
    
    /// <summary>
    /// Trigger a Failed Device Connect message within our Calibration system.
    /// </summary>
    public static void TriggerOnFailedDeviceConnect() => OnDeviceFailedConnected?.Invoke();

    /// <summary>
    /// Trigger a Load Wand Sample message within our Calibration system.
    /// </summary>
    public static void TriggerOnLoadWandSampleFile() => OnLoadWandSampleFile?.Invoke();

    /// <summary>
    /// Trigger a Reset message within our Calibration system.
    /// </summary>
    public static void TriggerOnReset() => OnReset?.Invoke();

    /// <summary>
    /// Trigger a message with given id number to our user.
    /// </summary>
    /// <param name="messageID">ID number of message being passed.</param>
    public static void TriggerOnMessage(int messageID) => OnMessage?.Invoke(messageID);

    /// <summary>
    /// Every Trigger method uses ?. so raising an event with no subscribers does nothing instead of
    /// throwing.
    /// </summary>
    public static void TriggerOnDisplayDevices() => OnDisplayDevices?.Invoke();

    public static void TriggerOnSetSelectedDevice(string deviceSerial) => OnSetSelectedDevice?.Invoke(deviceSerial);

    public static void TriggerOnRoomSubzoneCompleted() => OnRoomSubzoneCompleted?.Invoke();

    public static void TriggerOnHittingAreaSubzoneCompleted() => OnHittingAreaSubzoneCompleted?.Invoke();

    public static void TriggerOnCenterLineSet() => OnCenterLineSet?.Invoke();

    public static void TriggerOnGroundPlaneSet() => OnGroundPlaneSet?.Invoke();

    public static void TriggerOnHittingAreaCompleted() => OnHittingAreaCompleted?.Invoke();

    public static void TriggerOnRoomAreaCompleted() => OnRoomAreaCompleted?.Invoke();

    public static void TriggerOnHittingAndRoomAreaCompleted() => OnHittingAndRoomAreaCompleted?.Invoke();

    /// <summary>
    /// The parameter order here must match the Action signature above, since all three trailing
    /// strings and the nullable double are passed through positionally.
    /// </summary>
    public static void TriggerOnCalibrationCompleted(bool success, CydeRel.Services.CalibrationResult calibrationResult, double? deviceHeightMM, string uploadServerSamplesFailureException, string sendCalibrationFileError) => OnCalibrationCompleted?.Invoke(success, calibrationResult, deviceHeightMM, uploadServerSamplesFailureException, sendCalibrationFileError);

    public static void TriggerOnDeviceDisconnected(string deviceSerial) => OnDeviceDisconnected?.Invoke(deviceSerial);

    public static void TriggerOnResetZones() => OnResetZones?.Invoke();
}
