/*
 * Switches a video panel between its authored layout and an enlarged, centred layout, animating
 * size, position, anchors and pivot along a curve. Start records the authored RectTransform values
 * and gives the VideoPlayer its clip and speed. The expand button and a left click on the panel
 * both call ExpandView, which flips the state and starts the animation coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using System.Collections;

public class VideoPlayerPanel : MonoBehaviour, IPointerClickHandler
{
  //Inspector
  [SerializeField]
  private VideoClip _videoClip;
  [Header ("Video Player Buttons")]
  [SerializeField]
  private Button _expandButton;
  [Header ("Expand Button Images")]
  [SerializeField]
  private Sprite _expandImage;
  [SerializeField]
  private Sprite _shrinkImage;

  [SerializeField][Range(1f, 2f)]
  private float _playbackSpeed = 1f;
  /// <summary>
  /// Multiplies the original size; for example, 200x100 with 3 gives 600x300.
  /// </summary>
  [SerializeField][Range(1.5f, 5f)]
  private float _videoPlayerSize = 3f;
  [SerializeField]
  private float _animationDuration = 0.5f;
  [SerializeField]
  private AnimationCurve _animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

  //Local
  private Vector2 _originalAnchoredPosition;
  private Vector2 _originalSizeDelta;
  private Vector2 _originalAnchorMin;
  private Vector2 _originalAnchorMax;
  private Vector2 _originalPivot;

  private VideoPlayer _videoPlayer;

  private bool _isExpanded;
  private bool _isExpanding;

  private RectTransform _rectTransform;

  private void Awake()
  {
    //References
    _rectTransform = GetComponent<RectTransform>();
		// The VideoPlayer must be on this same object; nothing requires it.
		_videoPlayer = GetComponent<VideoPlayer>();
  }

  private void Start()
  {
    // These are captured once, so shrinking always returns to the layout as it was at Start.
    _originalAnchoredPosition = _rectTransform.anchoredPosition;
    _originalSizeDelta = _rectTransform.sizeDelta;
    _originalAnchorMin = _rectTransform.anchorMin;
    _originalAnchorMax = _rectTransform.anchorMax;
    _originalPivot = _rectTransform.pivot;

    _videoPlayer.clip = _videoClip;
    _videoPlayer.playbackSpeed = _playbackSpeed;

    _expandButton.onClick.AddListener(ExpandView);
  }

  public void ExpandView()
  {
    // A click during an animation stops it; the new one starts from where the view is.
    StopAllCoroutines();
    // The state flips at once, before the animation ends, so a second click reverses the direction
    // partway through.
    if (_isExpanded)
    {
      _expandButton.image.sprite = _expandImage;
      StartCoroutine(AnimateSizeAndPosition(_originalSizeDelta, _originalAnchoredPosition, _originalAnchorMin, _originalAnchorMax, _originalPivot));
      _isExpanded = false;
    }
    else
    {
      _expandButton.image.sprite = _shrinkImage;
      Vector2 targetSize = _originalSizeDelta * _videoPlayerSize;
      // Centred anchors and pivot with a zero anchored position place the panel at the centre of
      // its parent.
      StartCoroutine(AnimateSizeAndPosition(targetSize, new Vector2(0f, 0f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f)));
      // Moving it last among its siblings draws it on top of them.
      _rectTransform.SetAsLastSibling();
      _isExpanded = true;
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (eventData.button == PointerEventData.InputButton.Left)
    {
      ExpandView();
    }
  }

  private IEnumerator AnimateSizeAndPosition(Vector2 targetSize, Vector2 targetPosition, Vector2 targetAnchorMin, Vector2 targetAnchorMax, Vector2 targetPivot)
  {
    // A coroutine stopped mid-loop never reaches the reset below, so the flag can still be true
    // here; the new animation then starts one frame later.
    if (_isExpanding)
    {
      yield return null; //Wait one frame while another animation is running
    }
    float elapsedTime = 0f;
    Vector2 startSize = _rectTransform.sizeDelta;
    Vector2 startPosition = _rectTransform.anchoredPosition;
    Vector2 startAnchorMin = _rectTransform.anchorMin;
    Vector2 startAnchorMax = _rectTransform.anchorMax;
    Vector2 startPivot = _rectTransform.pivot;

    // With a duration of 0 or less the loop is skipped and the targets are applied at once, with
    // no division.
    while (elapsedTime < _animationDuration)
    {
      // For example, a 0.5 s duration at 0.25 s elapsed gives t = 0.5, and the default EaseInOut
      // curve returns 0.5, which is halfway.
      float t = elapsedTime / _animationDuration;
      float curveValue = _animationCurve.Evaluate(t);
      _isExpanding = true;

      _rectTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, curveValue);
      _rectTransform.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, curveValue);
      _rectTransform.anchorMin = Vector2.Lerp(startAnchorMin, targetAnchorMin, curveValue);
      _rectTransform.anchorMax = Vector2.Lerp(startAnchorMax, targetAnchorMax, curveValue);
      _rectTransform.pivot = Vector2.Lerp(startPivot, targetPivot, curveValue);

      // Time.deltaTime is scaled, so the time scale changes the animation speed.
      elapsedTime += Time.deltaTime;
      yield return null;
    }
    _isExpanding = false;

    // The last frame of the loop stops short of t = 1, so the exact targets are set here.
    _rectTransform.sizeDelta = targetSize;
    _rectTransform.anchoredPosition = targetPosition;
    _rectTransform.anchorMin = targetAnchorMin;
    _rectTransform.anchorMax = targetAnchorMax;
    _rectTransform.pivot = targetPivot;
  }
}
