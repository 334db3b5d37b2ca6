/*
 * Zone that fills after 5 counted samples, or 20 when IsFalcon is set, and then raises the
 * hitting-area subzone completion through the mediator.
 */
using UnityEngine;

public class InboardCalibrationZoneComponent : CalibrationZoneComponent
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
    /// Ignores hits once the zone is full or while a message is displayed.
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
        CalibrationMediator.TriggerOnHittingAreaSubzoneCompleted();
    }
}
