/*
 * Fades a sprite in or out over a quarter second with DOTween. It turns on its collider as soon as
 * a fade-in starts and turns it off only after a fade-out completes. The public coroutine returns
 * only when the tween's OnComplete has cleared the in-progress flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;

public sealed class SceneTransitionFader : MonoBehaviour
{
    private const float FADE_TIME = 0.25f;
    
    [SerializeField] private SpriteRenderer _renderer;
    [SerializeField] private Collider2D _collider;
    
    private bool _isFadeAnimInProgress;
    private Tweener _currentTween;
    
    public void SetSortingOrder(int order)
    {
        _renderer.sortingOrder = order;
    }
    
    public IEnumerator SetFaderVisible(bool isVisible)
    {
        SetFaderVisible(isVisible, FADE_TIME);
        while (_isFadeAnimInProgress)
        {
            yield return null;
        }
    }

    private void SetFaderVisible(bool isVisible, float time)
    {
        // Killing the running tween stops its OnComplete from firing, so the stale callback cannot
        // clear the flag or turn off the collider for the new fade.
        if (_currentTween != null && _currentTween.IsActive())
        {
            _currentTween.Kill();
        }
        if (isVisible)
        {
            _collider.enabled = true;
        }
        _isFadeAnimInProgress = true;
        _currentTween = _renderer.DOFade(isVisible ? 1 : 0, time).OnComplete(() =>
        {
            _isFadeAnimInProgress = false;
            if (!isVisible)
            {
                _collider.enabled = false;
            }
        });
    }
}
