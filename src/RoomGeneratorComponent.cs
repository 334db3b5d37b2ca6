using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Holds the room measurements, in metres: the impact screen's height and width and its
/// distance from the device. The numpad edits them in the three input fields.
/// </summary>
public class RoomGeneratorComponent : MonoBehaviour
{
    [SerializeField] private TMP_InputField screenHeightInputField;
    [SerializeField] private TMP_InputField screenWidthInputField;
    [SerializeField] private TMP_InputField distanceToScreenInputField;
    [SerializeField] private Transform impactScreen;

    [SerializeField] private float screenHeight = 2.7f;
    [SerializeField] private float screenWidth = 3.6f;
    [SerializeField] private float distanceToScreen = 3.0f;

    public float ScreenHeight => screenHeight;
    public float ScreenWidth => screenWidth;
    public float DistanceToScreen => distanceToScreen;

    public void PopulateRoomConfigValues()
    {
        screenHeightInputField.text = screenHeight.ToString(CultureInfo.InvariantCulture);
        screenWidthInputField.text = screenWidth.ToString(CultureInfo.InvariantCulture);
        distanceToScreenInputField.text = distanceToScreen.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A field that does not hold a number keeps the value it had. The screen stands on the floor
    /// in front of the device, facing it.
    /// </summary>
    public void SetRoomConfigValues()
    {
        screenHeight = Parse(screenHeightInputField.text, screenHeight);
        screenWidth = Parse(screenWidthInputField.text, screenWidth);
        distanceToScreen = Parse(distanceToScreenInputField.text, distanceToScreen);

        impactScreen.localScale = new Vector3(0.05f, screenHeight, screenWidth);
        impactScreen.localPosition = new Vector3(distanceToScreen, screenHeight / 2f, 0f);
        LogProcessor.Log(nameof(RoomGeneratorComponent), $"Room set: screen height {screenHeight}, width {screenWidth}, distance {distanceToScreen}", true);
    }

    private static float Parse(string text, float current) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : current;
}
