/*
 * Fades a hint window in and out through a CanvasGroup, showing only the child text object whose
 * name matches the requested type. Init must run before Show. While the window is shown, any left
 * mouse click fades it out and then deactivates it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

public class SkipHintWindowController : MonoBehaviour
{
    [SerializeField] private List<GameObject> _textObjects;
    private bool _isShown = false;
    private CanvasGroup _canvasGroup;
    private const float TWEEN_DURATION = 0.3f;

    #region Properties

    public bool IsShown
    {
        get
        {
            return _isShown;
        }
        set
        {
            _isShown = value;
        }
    }

    #endregion

    public void Init()
    {
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public void Show()
    {
        // Kills a pending fade-out, whose completion would otherwise deactivate the window right
        // after it is shown.
        _canvasGroup.DOKill();
        gameObject.SetActive(true);
        _isShown = true;
        _canvasGroup.DOFade(1, TWEEN_DURATION);
    }

    public void Hide()
    {
        // Acts only while shown, so repeated clicks don't restart the fade-out.
        if (_isShown)
        {
            _isShown = false;
            _canvasGroup.DOKill();
            _canvasGroup.DOFade(0, TWEEN_DURATION).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
        
    }

    public void SetText(string textType)
    {
        foreach (var textObject in _textObjects)
        {
            if (textObject.name == textType)
            {
                textObject.SetActive(true);
            }
            else
            {
                textObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (_isShown)
        {
            if(Mouse.current.leftButton.wasPressedThisFrame)
                Hide();
        }
    }

    private void OnDestroy()
    {
        _canvasGroup.DOKill();
    }
}
