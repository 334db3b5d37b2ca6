/*
 * Hides its fade panel at once when OK is clicked; the click listener is added in Awake and
 * removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(FadePanelComponent))]
public class PopupHeightWarningComponent : MonoBehaviour
{
	[SerializeField]
	private FadePanelComponent _fadePanelComponent;
	[SerializeField]
	private Button _okButton;

	public void Awake()
	{
		_okButton.onClick.AddListener(HandleOkClick);
	}

	public void OnDestroy()
	{
		_okButton.onClick.RemoveAllListeners();
	}

	private void HandleOkClick()
	{
		_fadePanelComponent.InstantHide();
	}
}
