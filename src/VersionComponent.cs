/*
 * On wake, shows the app version prefixed with "v" in its own text, initializes the log processor
 * and logs that version.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VersionComponent : MonoBehaviour
{
  private TextMeshProUGUI versionText;

  private void Awake()
  {
    versionText = GetComponent<TextMeshProUGUI>(); 
    versionText.text = "v" + Application.version;

    LogProcessor.Initialize();
    LogProcessor.Log("VersionComponent", "GCHAWKSETUP INITIALIZING... Version = " + versionText.text, true);
  }
}
