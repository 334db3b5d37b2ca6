/*
 * Base for pooled zone meshes that count calibration samples and show progress through material
 * and transparency. A subclass sets both sample thresholds and calls HandleSubscriptions. IsFalcon
 * must be set before InitializePooledObject picks the threshold and derives the alpha step.
 * Message display and hide events toggle allowZoneCompletions for subclasses to check, and a
 * sample is counted at most once per wand-sample broadcast. Reaching the threshold applies the
 * complete material and runs HandleCalibrationZoneCompleted once until the zone is pooled again.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class CalibrationZoneComponent : MonoBehaviour, IPoolable
{
    [SerializeField] protected MeshRenderer meshRenderer;
    [Header("Set Materials for user feedback")]
    [SerializeField] private Material materialZero;
    [SerializeField] protected Material materialInProgress;
    [SerializeField] protected Material materialComplete;
    protected int calibrationSampleCountThresholdHawk;
    protected int calibrationSampleCountThresholdFalcon;
    /// <summary>
    /// Alpha added per counted sample, recomputed on each pooling from the chosen threshold.
    /// </summary>
    protected byte sampleAlphaIncrementValue;
    private enum CurrentZone
    {
        MapHitting,
        MapRoom,
        MappingCompleted
    }

    private Locator locator;
    protected bool hasThresholdBeenReached;
    /// <summary>
    /// False while the message component shows a message, driven by its display and hide events.
    /// </summary>
    protected bool allowZoneCompletions = true;
    /// <summary>
    /// Set by every wand-sample broadcast and cleared when a sample is counted, so many ray hits
    /// between two broadcasts add only one sample.
    /// </summary>
    protected bool isReadyForNewZoneCalibrationChecks = true;
    protected int calibrationSampleCount;
    protected int calibrationSampleCountThreshold;
    private MessageComponent messageComponent;
    private const int maxAlphaValue = 255;
    /// <summary>
    /// Floor applied to the alpha after each increment.
    /// </summary>
    private const int minAlphaValue = 50;
    /// <summary>
    /// InitializePooledObject reads this to choose the threshold, so it must be set first.
    /// </summary>
    public bool IsFalcon { get; set; }
    public bool GetHasThresholdBeenReached => hasThresholdBeenReached;
    public int GetCalibrationSampleCount => calibrationSampleCount;

    protected abstract void HandleCalibrationZoneCompleted();

    public Transform GetTransform() => transform;

    protected void HandleSubscriptions()
    {
        locator = GameObject.FindObjectOfType<Locator>();
        messageComponent = locator.GetMessageComponent();
        messageComponent.OnMessageDisplay += OnHandleMessageDisplay;
        messageComponent.OnMessageHide += OnHandleMessageHide;
        CalibrationMediator.OnNetworkWandPositionSampleMessage += OnHandleNewWandSampleReceived;
    }

    /// <summary>
    /// messageComponent stays null if HandleSubscriptions never ran, hence the guard; removing a
    /// handler that was never added to the mediator delegate has no effect.
    /// </summary>
    protected void HandleUnsubscriptions()
    {
        if (messageComponent != null)
        {
            messageComponent.OnMessageDisplay -= OnHandleMessageDisplay;
            messageComponent.OnMessageHide -= OnHandleMessageHide;
        }

        CalibrationMediator.OnNetworkWandPositionSampleMessage -= OnHandleNewWandSampleReceived;
    }

    private void OnHandleMessageDisplay() => allowZoneCompletions = false;

    private void OnHandleMessageHide() => allowZoneCompletions = true;

    private void OnHandleNewWandSampleReceived() => isReadyForNewZoneCalibrationChecks = true;

    public void InitializePooledObject(bool isObjectActive)
    {
        calibrationSampleCount = 0;
        hasThresholdBeenReached = false;
        gameObject.SetActive(isObjectActive);
        if (IsFalcon)
        {
            calibrationSampleCountThreshold = calibrationSampleCountThresholdFalcon;
        }
        else
        {
            calibrationSampleCountThreshold = calibrationSampleCountThresholdHawk;
        }

        // Integer division happens before FloorToInt, so the step is already whole: a threshold of
        // 5 gives (255 - 50) / 5 = 41, and 20 gives 205 / 20 = 10. The threshold must be nonzero.
        sampleAlphaIncrementValue = (byte)Mathf.FloorToInt(((maxAlphaValue - minAlphaValue) / calibrationSampleCountThreshold));
        meshRenderer.material = materialZero;
    }

    protected void HandleCalibrationSampleCollected()
    {
        // Once the count reaches the threshold, the first condition stays false, so completion
        // fires only once per pooling.
        if (calibrationSampleCount < calibrationSampleCountThreshold && isReadyForNewZoneCalibrationChecks)
        {
            isReadyForNewZoneCalibrationChecks = false;
            IncrementCalibrationZoneColor();
            if (calibrationSampleCount >= calibrationSampleCountThreshold)
            {
                hasThresholdBeenReached = true;
                meshRenderer.material = materialComplete;
                HandleCalibrationZoneCompleted();
            }
        }
    }

    private void IncrementCalibrationZoneColor()
    {
        // The first counted sample since pooling swaps in the in-progress material before its
        // color is adjusted.
        if (calibrationSampleCount == 0) meshRenderer.material = materialInProgress;

        calibrationSampleCount++;
        
        var currentColor = (Color32)meshRenderer.material.color;
        currentColor.a += sampleAlphaIncrementValue;
        // Raises any alpha below 50 to 50: an alpha of 0 plus a step of 41 gives 41, which becomes
        // 50.
        currentColor.a = currentColor.a < minAlphaValue ? (byte)minAlphaValue : currentColor.a;

        meshRenderer.material.color = currentColor;
    }
}
