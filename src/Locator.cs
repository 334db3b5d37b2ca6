/*
 * Finds the facade, controller, message component and room generator in the scene and caches them
 * for other components. Each getter searches on first use, or whenever its cached reference is
 * null, which includes objects Unity has destroyed. Callers running in Awake therefore get results
 * before Start runs. Start then searches for all four again and overwrites the cache.
 */
using UnityEngine;

/// <summary>
/// Provides cached access to the main calibration components in the scene.
/// </summary>
internal class Locator : MonoBehaviour
{
    private CalibrationFacade calibrationFacade;
    private MessageComponent messageComponent;
    private CalibrationController calibrationController;
    private RoomGeneratorComponent roomGeneratorComponent;

    /// <summary>
    /// If no such object exists, null is returned and the search repeats on every call.
    /// </summary>
    public CalibrationFacade GetCalibrationFacade()
    {
        if (calibrationFacade == null)
        {
            calibrationFacade = FindObjectOfType<CalibrationFacade>();
        }

        return calibrationFacade;
    }

    public MessageComponent GetMessageComponent()
    {
        if (messageComponent == null)
        {
            messageComponent = FindObjectOfType<MessageComponent>();
        }

        return messageComponent;
    }

    public CalibrationController GetCalibrationController()
    {
        if (calibrationController == null)
        {
            calibrationController = FindObjectOfType<CalibrationController>();
        }

        return calibrationController;
    }

    public RoomGeneratorComponent GetRoomGeneratorComponent()
    {
        if (roomGeneratorComponent == null)
        {
            roomGeneratorComponent = FindObjectOfType<RoomGeneratorComponent>();
        }

        return roomGeneratorComponent;
    }

    /// <summary>
    /// Runs after other components' Awake, which may already have filled the cache through the
    /// getters.
    /// </summary>
    private void Start()
    {
        calibrationFacade = FindObjectOfType<CalibrationFacade>();
        messageComponent = FindObjectOfType<MessageComponent>();
        calibrationController = FindObjectOfType<CalibrationController>();
        roomGeneratorComponent = FindObjectOfType<RoomGeneratorComponent>();
    }
}
