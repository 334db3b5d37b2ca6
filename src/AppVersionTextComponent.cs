/*
 * Shows the application version string in the assigned UI Text on wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppVersionTextComponent : MonoBehaviour
{
  [SerializeField]
  private Text _appVersionText;

	private void Awake()
	{
    _appVersionText.text = Application.version;
	}
}
