/*
 * Puzzle button that reports pointer-down presses to its owner and animates its right and wrong
 * overlays; Init must run before RightSelect or SetRigth, which use the cached Image.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractiveLensButton : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private Image _rightAdd;
    [SerializeField] private Image _wrongAdd;

    private Image _image;

    public event Action<InteractiveLensButton> OnClicked;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnClicked?.Invoke(this);
    }

    public void Init()
    {
        _image = GetComponent<Image>();
    }

    public void RightSelect(Action onComplete = null)
    {
        // Ignoring raycasts keeps a solved button from being pressed again.
        _image.raycastTarget = false;

        transform.DOScale(1.1f, 0.1f);
        _rightAdd.DOFade(1, 0.3f).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public void WrongSelect()
    {
        _wrongAdd.DOFade(1, 0.3f).OnComplete(() =>
        {
            _wrongAdd.DOFade(0, 0.3f);
        });
    }

    /// <summary>
    /// Instant final state of RightSelect, used when restoring saved progress.
    /// </summary>
    public void SetRigth()
    {
        _image.raycastTarget = false;
        _rightAdd.color = Color.white;
        transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
    }
}
