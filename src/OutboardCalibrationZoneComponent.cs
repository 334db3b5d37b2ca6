using UnityEngine;

/// <summary>
/// Room-area zone that needs 5 samples on Hawk devices or 20 on Falcon before completing.
/// </summary>
public class OutboardCalibrationZoneComponent : CalibrationZoneComponent
{
    private void Awake()
    {
        calibrationSampleCountThresholdHawk = 5;
        calibrationSampleCountThresholdFalcon = 20;
        HandleSubscriptions();
    }

    private void OnDestroy()
    {
        HandleUnsubscriptions();
    }

    /// <summary>
    /// Ignores hits after completion and while a message is displayed.
    /// </summary>
    public void HandleRayIntersection()
    {
        if (!hasThresholdBeenReached && allowZoneCompletions == true)
        {
            HandleCalibrationSampleCollected();
        }
    }

    protected override void HandleCalibrationZoneCompleted()
    {
        CalibrationMediator.TriggerOnRoomSubzoneCompleted();
    }
}
