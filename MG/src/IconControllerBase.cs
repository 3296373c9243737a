/*
 * Shared hover behaviour for icons. When no drag is running, entering the icon grows it to 0.9 and
 * shows a localized popup chosen by PopupName; leaving shrinks it to 0.8 and hides the popup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class IconControllerBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    protected Tweener _currentScaleTween;
    
    /// <summary>
    /// Set by subclasses; while true, hover scaling and popups are skipped.
    /// </summary>
    protected bool _isDragging;

    protected string _popupName;
    public string PopupName { get => _popupName; set => _popupName = value; }

    protected const float SCALE_TWEEN_TIME = 0.07f;
    protected const float UPSCALE_VALUE = 0.9f;
    protected const float DOWNSCALE_VALUE = 0.8f;

    public abstract void Init();

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (_isDragging == false)
        {
            Scale(UPSCALE_VALUE);
            InterfaceController.Instance.ShowPopup(LocalizationController.GetLocalizedString("Inventory_items", _popupName));
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (_isDragging == false)
        {
            Scale(DOWNSCALE_VALUE);
            InterfaceController.Instance.HidePopup();
        }
    }
    /// <summary>
    /// Kills a running scale tween before starting a new 0.07-second tween, so two tweens never
    /// fight; SetLink ties the tween to this GameObject.
    /// </summary>
    protected void Scale(float newValue)
    {
        if (_currentScaleTween != null)
            if (_currentScaleTween.IsActive())
            {
                _currentScaleTween.Kill();
                _currentScaleTween = null;
            }

        _currentScaleTween = transform.DOScale(newValue, SCALE_TWEEN_TIME).SetLink(gameObject);
    }
}
