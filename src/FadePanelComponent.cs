using System.Collections;
using UnityEngine;

/// <summary>
/// Shows and hides a panel through its CanvasGroup. SetVisibility fades the alpha over a short
/// time; the Instant calls set it at once. Interactable and raycast blocking change at once.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class FadePanelComponent : MonoBehaviour
{
    [SerializeField] private float fadeDurationSec = 0.25f;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Looked up on first use, so other scripts may show or hide the panel from their own Awake.
    /// </summary>
    private CanvasGroup CanvasGroup => canvasGroup != null ? canvasGroup : (canvasGroup = GetComponent<CanvasGroup>());

    public void InstantShow()
    {
        StopAllCoroutines();
        SetState(true, true, 1f);
    }

    public void InstantHide()
    {
        StopAllCoroutines();
        SetState(false, false, 0f);
    }

    /// <summary>
    /// For example (false, false, 0.1f) leaves a button dim and not clickable.
    /// </summary>
    public void SetVisibility(bool isInteractable, bool blocksRaycasts, float alpha)
    {
        StopAllCoroutines();
        if (!gameObject.activeInHierarchy || fadeDurationSec <= 0f)
        {
            SetState(isInteractable, blocksRaycasts, alpha);
            return;
        }

        CanvasGroup.interactable = isInteractable;
        CanvasGroup.blocksRaycasts = blocksRaycasts;
        StartCoroutine(Fade(alpha));
    }

    private void SetState(bool isInteractable, bool blocksRaycasts, float alpha)
    {
        CanvasGroup.interactable = isInteractable;
        CanvasGroup.blocksRaycasts = blocksRaycasts;
        CanvasGroup.alpha = alpha;
    }

    private IEnumerator Fade(float targetAlpha)
    {
        float startAlpha = CanvasGroup.alpha;
        float elapsed = 0f;
        while (elapsed < fadeDurationSec)
        {
            CanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, elapsed / fadeDurationSec);
            elapsed += Time.deltaTime;
            yield return null;
        }
        CanvasGroup.alpha = targetAlpha;
    }
}
