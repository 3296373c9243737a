/*
 * Shows a target object while the pointer is held down on this element and hides it on release.
 * With fading on, a press also fades the target's SpriteRenderer or UI Image to opaque and a
 * release fades it out, deactivating the target when the fade ends; without fading the target is
 * switched on and off directly. Graphics set in the inspector take priority, and if neither is set
 * Start reads them from the target.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectHighlightOnPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private float _fadeInDuration = 0.5f;
    [SerializeField] private float _fadeOutDuration = 0.5f;
    [SerializeField] private GameObject _targetObject;
    [SerializeField] private bool _animateFade;
    
    [SerializeField] private SpriteRenderer _spriteRenderer;
    [SerializeField] private Image _uiImage;
    /// <summary>
    /// Holds the fade-out tween so that a new press can kill it before its completion hides the
    /// target.
    /// </summary>
    private Tweener fadeTweener;

    private void Start()
    {
        InitializeGraphic();
    }

    private bool SpriteRendererConditions => _uiImage != null || !_animateFade;

    private bool ImageConditions => _spriteRenderer != null || !_animateFade;

    private void InitializeGraphic()
    {
        // Either graphic set in the inspector skips the lookup on the target.
        if (_spriteRenderer != null || _uiImage != null)
        {
            return;
        }

        _spriteRenderer = _targetObject.GetComponent<SpriteRenderer>();
        _uiImage = _targetObject.GetComponent<Image>();
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (_targetObject == null)
        {
            Log.Warning(Log.LogType.All, "Target Object is Null", this, _targetObject);
            return;
        }

        // Activated before fading so the fade-in is visible.
        _targetObject.SetActive(true);

        if (_animateFade)
        {
            FadeIn();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_targetObject == null)
        {
            Log.Warning(Log.LogType.All, "Target Object is Null", this, _targetObject);
            return;
        }

        if (_animateFade)
        {
            FadeOut();
        }
        else
        {
            _targetObject.SetActive(false);
        }
    }

    private void FadeIn()
    {
        // Stops a running fade-out so its completion callback cannot deactivate the target during
        // the new press.
        fadeTweener?.Kill();

        // The SpriteRenderer is used when both graphics exist.
        if (_spriteRenderer != null)
        {
            _spriteRenderer.DOFade(1f, _fadeInDuration);
        }
        else if (_uiImage != null)
        {
            _uiImage.DOFade(1f, _fadeInDuration);
        }
    }

    private void FadeOut()
    {
        if (_spriteRenderer != null)
        {
            // The target is deactivated only once the fade reaches zero.
            fadeTweener = _spriteRenderer.DOFade(0f, _fadeOutDuration).OnComplete(() => _targetObject.SetActive(false));
        }
        else if (_uiImage != null)
        {
            fadeTweener = _uiImage.DOFade(0f, _fadeOutDuration).OnComplete(() => _targetObject.SetActive(false));
        }
    }
}
