/*
 * A slot holding at most one heart that reacts to pointer presses by swapping, taking or placing
 * hearts against the stage's held heart. Each change re-parents the affected hearts and tweens a
 * placed heart onto the slot while LockController is locked. It then calls SetStage.SetHearts so
 * the stage records and reports the new layout. Reset and SetCorrect move the slot's initial or
 * correct heart back into it.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MmgTerribleToysSlot : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private MmgTerribleToysHeart _setHeart;
    [SerializeField] private MmgTerribleToysHeart _initialHeart;
    [SerializeField] private MmgTerribleToysHeart _correctHeart;

    /// <summary>
    /// Assigned in the stage's Init; every press reads it.
    /// </summary>
    public MmgTerribleToysFirstStage SetStage { get; set; }

    public MmgTerribleToysHeart SetHeart
    {
        get
        {
            return _setHeart;
        }
        set
        {
            _setHeart = value;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press on an empty slot with nothing held does nothing.
        if (SetStage.HeldHeart != null && _setHeart != null)
        {
            SwapHearts();
        }
        else if (SetStage.HeldHeart == null && _setHeart != null)
        {
            TakeHeart();
        }
        else if (SetStage.HeldHeart != null && _setHeart == null)
        {
            PlaceHeart(true);
        }
    }

    private void SwapHearts()
    {
        // The held heart returns under the container; the slot's former heart becomes held and
        // moves to the container's parent as last sibling so it draws on top.
        SetStage.HeldHeart.transform.SetParent(SetStage.GetHearts);
        (_setHeart, SetStage.HeldHeart) = (SetStage.HeldHeart, _setHeart);
        SetStage.HeldHeart.transform.SetParent(SetStage.GetHearts.parent);
        SetStage.HeldHeart.transform.SetAsLastSibling();

        LockController.Instance.Lock(this);
        _setHeart.transform.DOLocalMove(transform.localPosition, 1).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
        });

        // The newly held heart keeps following the pointer, since the drag routine loops while
        // HeldHeart is set.
        SetStage.SetHearts();

        if (IsCorrect())
        {
            AudioSystem.Instance.PlayEffectSound(SetStage.CorrectSound);
        }
    }

    private void TakeHeart()
    {
        AudioSystem.Instance.PlayEffectSound(SetStage.TakeSound);

        SetStage.HeldHeart = _setHeart;
        SetStage.HeldHeart.transform.SetParent(SetStage.GetHearts.parent);
        SetStage.HeldHeart.transform.SetAsLastSibling();
        // The slot is emptied before SetHearts, so the recorded state shows -1 here along with the
        // held heart's index.
        _setHeart = null;
        SetStage.SetHearts();

        // The drag coroutine runs on this slot's MonoBehaviour.
        SetStage.DragRoutine = StartCoroutine(SetStage.HeartRoutine());
    }

    public void PlaceHeart(bool animate = true)
    {
        _setHeart = SetStage.HeldHeart;
        _setHeart.transform.SetParent(SetStage.GetHearts);
        SetStage.HeldHeart = null;

        if (animate)
        {
            LockController.Instance.Lock(this);
            _setHeart.transform.DOLocalMove(transform.localPosition, 1).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
            });
        }
        else
        {
            _setHeart.transform.localPosition = transform.localPosition;
        }

        StopCoroutine(SetStage.HeartRoutine());
        SetStage.SetHearts();

        if (IsCorrect())
        {
            AudioSystem.Instance.PlayEffectSound(SetStage.CorrectSound);
        }
    }

    public void Reset(Action onComplete = null)
    {
        // Slots without an initial heart keep their heart and never invoke onComplete.
        if (_initialHeart == null) return;

        _setHeart = _initialHeart;
        _setHeart.transform.DOLocalMove(transform.localPosition, 1).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
        _setHeart.transform.SetParent(SetStage.GetHearts);
    }

    public void SetCorrect()
    {
        // Slots without a correct heart keep their current heart.
        if (_correctHeart == null) return;
        _setHeart = _correctHeart;
        _setHeart.transform.DOLocalMove(transform.localPosition, 1);
        _setHeart.transform.SetParent(SetStage.GetHearts);
    }

    public bool IsCorrect()
    {
        // Compares by reference, so an empty slot whose correct heart is null counts as correct.
        return _setHeart == _correctHeart;
    }
}
