/*
 * Pops a text label up at the pointer by scaling it from zero to one, and Hide scales it back to
 * zero. The tweens use unscaled time and are killed with the object. Each Show or Hide first kills
 * the previous scale tween, and Awake caches the first child's text and the popup's half-size
 * margins used for placement.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System;

public class PopupController : MonoBehaviour
{
    protected Tweener _currentTween;
    protected TextMeshProUGUI _textMeshProUGUI;
    protected float _xSizeDelta;
    protected float _ySizeDelta;
    protected float _waitTime = 0.3f;
    protected const float TWEEN_TIME = 0.1f;
    protected virtual void Awake()
    {
        GetTextComponent();

        RectTransform rectTransform = GetComponent<RectTransform>();
        // Half the size plus 20; e.g. a width of 300 gives 170.
        _xSizeDelta = (rectTransform.sizeDelta.x / 2) + 20;
        _ySizeDelta = (rectTransform.sizeDelta.y / 2) + 20;
    }

    protected virtual void GetTextComponent()
    {
        _textMeshProUGUI = transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>();
    }

    public void Show(string popupText, bool waitBeforeShow, bool isForInventory, Action onShowComplete = null)
    {
        CheckAndKillScaleTween();

        transform.localScale = Vector3.zero;
        transform.position = GetMousePos(isForInventory);

        _textMeshProUGUI.text = popupText;

        // An optional 0.3 s delay comes before the scale-up.
        float waitTime = waitBeforeShow? _waitTime : 0;
        _currentTween = transform.DOScale(1, TWEEN_TIME).SetUpdate(true).SetDelay(waitTime).SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .OnComplete(() =>
            {
                onShowComplete?.Invoke();
            }); ;
    }

    public void Hide()
    {
        CheckAndKillScaleTween();
        _currentTween = transform.DOScale(0, TWEEN_TIME).SetUpdate(true).SetLink(gameObject, LinkBehaviour.KillOnDestroy);
    }

    protected void CheckAndKillScaleTween()
    {
        if (_currentTween != null && _currentTween.IsActive())
        {
            _currentTween.Kill();
            _currentTween = null;
        }
    }

    protected Vector2 GetMousePos(bool isForInventory = false)
    {
        Vector2 positions = DragDropHelpMethods.GetPointerPosition();

        if (isForInventory)
        {
            positions.y += 50;
            return positions;
        }
        // Moves the popup toward the screen origin by its half-size margin so it sits beside the
        // pointer, while inventory popups are only lifted by 50.
        positions.y = positions.y > 0 ? positions.y - _ySizeDelta : positions.y + _ySizeDelta;
        positions.x = positions.x > 0 ? positions.x - _xSizeDelta : positions.x + _xSizeDelta;

        return positions;
    }
}
