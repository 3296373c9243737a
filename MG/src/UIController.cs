/*
 * Base for panels that appear and hide through a coroutine supplied by subclasses, with the
 * running one tracked in _performingCoroutine. MovePanelOnYAxis tweens the local Y over 0.3 s and
 * reports the Y delta through OnYChanged. When the tween is killed early, OnYChanged reports false
 * and zero instead.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public abstract class UIController : MonoBehaviour
{
    public event Action<bool, float> OnYChanged;

    protected bool _isCoroutineRunning;

    protected Coroutine _performingCoroutine;

    protected Tween _panelTween;

    protected const float DEFAULT_TWEEN_TIME = 0.3f;


    public Coroutine PerformingCoroutine{ get => _performingCoroutine; }


    public virtual void Show(Action onComplete = null)
    {
        gameObject.SetActive(true);
        if (_performingCoroutine != null)
        {
            StopCoroutine(_performingCoroutine);
        }
        // Stops the previous show or hide so the two never run together.
        _performingCoroutine = StartCoroutine(Show(true, onComplete));
    }

    public void Hide()
    {
        Hide(null);
    }

    public virtual void Hide(Action onComplete = null)
    {
        if(gameObject.activeSelf)
        {
            if (_performingCoroutine != null)
            {
                StopCoroutine(_performingCoroutine);
            }
            _performingCoroutine = StartCoroutine(Show(false, onComplete));
        }
        else
        {
            // An already inactive panel completes its hide at once.
            onComplete?.Invoke();
        }
    }

    protected IEnumerator MovePanelOnYAxis(float targetY)
    {
        KillPanelTween();
        // The reported delta is the target minus the current Y; e.g. moving from -200 to 0 reports
        // 200.
        OnYChanged?.Invoke(true, targetY - transform.localPosition.y);
        _panelTween = transform.DOLocalMoveY(targetY, DEFAULT_TWEEN_TIME).SetEase(Ease.Linear);
        yield return _panelTween.WaitForCompletion();
        _panelTween = null;
    }

    protected void KillPanelTween()
    {
        if (_panelTween != null && _panelTween.IsActive())
        {
            _panelTween.Kill();
            OnYChanged?.Invoke(false, 0);
            _panelTween = null;
        }
    }

    protected abstract IEnumerator Show(bool state, Action onComplete = null);
}
