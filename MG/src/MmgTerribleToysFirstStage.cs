/*
 * Drag-and-drop stage where hearts are moved between slots until each slot holds its correct
 * heart. Slots handle presses and call back into this stage. HeldHeart is the heart following the
 * pointer through HeartRoutine. After each change SetHearts rebuilds the state, refreshes
 * highlights, reports the state and completes the stage on a win. The state stores, for each slot,
 * the _setHearts index of its heart or -1, plus the index of the held heart; UpdateState turns
 * this back into placed hearts.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class MmgTerribleToysFirstStage : AMgStageController<MmgTerribleToysFirstStage.State>
{
    [SerializeField] private List<MmgTerribleToysSlot> _heartSlots;
    /// <summary>
    /// Positions in this list are the indexes stored in State.slotHearts.
    /// </summary>
    [SerializeField] private List<MmgTerribleToysHeart> _setHearts;
    [SerializeField] private Transform _hearts;

    [SerializeField] private AudioClip _takeSound;
    [SerializeField] private AudioClip _correctSound;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    /// <summary>
    /// Slots assign this when they start the drag coroutine.
    /// </summary>
    public Coroutine DragRoutine;
    private Coroutine _dragRoutine;
    /// <summary>
    /// While true, SetHearts only records state and skips highlighting, reporting and the win
    /// check, which Skip then does itself.
    /// </summary>
    private bool _isSkipping;

    public Transform GetHearts
    {
        get => _hearts;
    }

    public MmgTerribleToysHeart HeldHeart { get; set; }

    public AudioClip TakeSound
    {
        get => _takeSound;
    }

    public AudioClip CorrectSound
    {
        get => _correctSound;
    }

    public override void Init()
    {
        foreach (var slot in _heartSlots)
        {
            // Slots read SetStage on every press, so it must be assigned before any input.
            slot.SetStage = this;
        }

        foreach (var heart in _setHearts)
        {
            heart.transform.SetParent(_hearts);
        }
    }

    public override IMgStageState GetDefaultState()
    {
        State state = new State();
        state.slotHearts = new List<int>();

        foreach (var heartSlot in _heartSlots)
        {
            if (heartSlot.SetHeart != null)
            {
                // Matching is by reference; a slot holding the third heart of _setHearts stores 2.
                state.slotHearts.Add(_setHearts.FindIndex(i => i == heartSlot.SetHeart));
            }
            else
            {
                state.slotHearts.Add(-1);
            }
        }

        return state;
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        // Any held heart is dropped first so it stops following the pointer.
        CancelHeldHeart();

        // onComplete fires when the number of finished slot moves reaches the heart count; slots
        // without an initial heart return without calling back and are not counted.
        int returnedHearts = 0;
        foreach (var slot in _heartSlots)
        {
            slot.Reset(() =>
            {
                if (++returnedHearts == _setHearts.Count)
                {
                    onComplete?.Invoke();
                }
            });
        }
    }

    public override bool CheckWin()
    {
        // Every slot must pass IsCorrect, so a slot whose correct heart is null must be empty.
        foreach (var slot in _heartSlots)
        {
            if (!slot.IsCorrect())
                return false;
        }

        return true;
    }

    private void CheckHeartHighlight()
    {
        foreach (MmgTerribleToysSlot slot in _heartSlots)
        {
            // Empty slots have no heart to highlight.
            if (slot.SetHeart == null) continue;
            slot.SetHeart.HighlightImage(slot.IsCorrect());
        }
    }

    public override IEnumerator Skip(bool isChained)
    {
        CancelHeldHeart();

        foreach (var slot in _heartSlots)
        {
            slot.SetCorrect();
        }

        _isSkipping = true;
        SetHearts();
        _isSkipping = false;

        OnStateUpdate?.Invoke(_state);
        // The one-second wait roughly covers the slots' one-second move tweens before
        // highlighting.
        yield return new WaitForSeconds(1);
        CheckHeartHighlight();

        OnStageCompleted?.Invoke();
    }

    public override void UpdateState(State state)
    {
        _state = state;

        for (int i = 0; i < _heartSlots.Count; i++)
        {
            int heartIndex = _state.slotHearts[i];

            // An empty slot receives the held heart if a held index was recorded and that heart is
            // not already listed in a slot; it snaps there at unit scale.
            if (heartIndex == -1)
            {
                int heldIndex = _state.healdHeartIndex;
                // Example: slotHearts [1,-1,0] with held index 2 puts heart 2 in slot 1; with held
                // index 0 slot 1 stays empty.
                if (heldIndex < 0 || _state.slotHearts.Contains(heldIndex))
                {
                    _heartSlots[i].SetHeart = null;
                    continue;
                }

                _heartSlots[i].SetHeart = _setHearts[heldIndex];
                _heartSlots[i].SetHeart.transform.localPosition = _heartSlots[i].transform.localPosition;
                _heartSlots[i].SetHeart.transform.localScale = Vector3.one;
                continue;
            }

            _heartSlots[i].SetHeart = _setHearts[heartIndex];
            _heartSlots[i].SetHeart.transform.localPosition = _heartSlots[i].transform.localPosition;
        }

        CheckHeartHighlight();
    }

    public void SetHearts()
    {
        _state.slotHearts = new List<int>();

        // The held index is updated only while some slot is empty; otherwise the earlier value
        // remains.
        if (_heartSlots.Find(x => x.SetHeart == null) != null)
        {
            // FindIndex gives -1 when HeldHeart is null or not in the list.
            _state.healdHeartIndex = _setHearts.FindIndex(x => x == HeldHeart);
        }

        foreach (var heartSlot in _heartSlots)
        {
            if (heartSlot.SetHeart != null)
            {
                _state.slotHearts.Add(_setHearts.FindIndex(i => i == heartSlot.SetHeart));
            }
            else
            {
                _state.slotHearts.Add(-1);
            }
        }

        if (_isSkipping) return;

        CheckHeartHighlight();
        OnStateUpdate?.Invoke(_state);

        if (CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Runs until HeldHeart is cleared, moving the held heart to the pointer's world position every
    /// frame.
    /// </summary>
    public IEnumerator HeartRoutine()
    {
        while (HeldHeart != null)
        {
            Vector3 mousePos = Helpers.GetMouseWorldPositionZeroZ();
            HeldHeart.transform.position = mousePos;
            yield return null;
        }
    }

    private void CancelHeldHeart()
    {
        if (_dragRoutine != null)
        {
            StopCoroutine(_dragRoutine);
            _dragRoutine = null;
        }

        HeldHeart = null;
    }

    #region MonoBehaviour

    private void OnEnable()
    {
        foreach (var heart in _setHearts)
        {
            heart.transform.SetParent(_hearts);
            // Each enable puts all hearts back under the container at unit scale, undoing the
            // re-parenting done for a held heart.
            heart.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    private void OnDisable()
    {
        CancelHeldHeart();
    }

    #endregion

    #region State

    public class State : IMgStageState
    {
        public List<int> slotHearts;
        /// <summary>
        /// Index into _setHearts of the dragged heart; -1 when none is found.
        /// </summary>
        public int healdHeartIndex;
    }

    #endregion
}
