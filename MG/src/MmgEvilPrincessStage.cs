/*
 * Runs a puzzle stage where items are dropped into slots and a lever tests the slots in order.
 * State.Selected stores, for each drop zone, the one-based number of the item in it, with 0
 * meaning empty. OnDropEnd keeps Selected and the zones' isFree flags in step. Pulling the lever
 * runs its steps, locks input and starts CheckStep at slot 0. Each slot shows its enemy and chosen
 * weapon and plays the zone's correct or wrong steps, then moves on, completes the stage after the
 * last slot, or unlocks and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

public class MmgEvilPrincessStage : AMgStageController<MmgEvilPrincessStage.State>
{
    [SerializeField] private MmgEvilPrincessDraggableObject[] _draggableObjects;
    [SerializeField] private MmgEvilPrincessDropZone[] _dropZones;
    [SerializeField] private CanvasGroup[] _weapons;
    [SerializeField] private CanvasGroup[] _enemies;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private int[] _winSelection;

    [SerializeField] private Button _leverBtn;
    [SerializeField] private List<ActionStep> _onLeverClickSteps;
    [SerializeField] private List<ActionStep> _onLeverClickEndSteps;
    
    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = () => { };
    
    public override void BeginStage(Action onComplete)
    {
        
        // A stage that is already solved starts without fading in or enabling raycasts.
        if (CheckWin())
        {
            base.BeginStage(onComplete);
            return;
        }

        _canvasGroup.DOFade(1f, 0.5f).OnComplete(() =>
        {
            _canvasGroup.blocksRaycasts = true;
            base.BeginStage(onComplete);
        });
    }

    public override bool CheckWin()
    {
        // Compares slot by slot, so Selected needs at least as many entries as _winSelection.
        for (int i = 0; i < _winSelection.Length; i++)
            if (_winSelection[i] != _state.Selected[i])
                return false;

        return true;
    }

    public override void EndStage(Action onComplete)
    {
        _canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
        {
            _canvasGroup.blocksRaycasts = false;
            _leverBtn.onClick.RemoveAllListeners();
            base.EndStage(onComplete);
        });
    }

    public override IMgStageState GetDefaultState()
    {
        for (int i = 0; i < _draggableObjects.Length; i++)
            _draggableObjects[i].UpdateParent();

        for (int i = 0; i < _dropZones.Length; i++)
            _dropZones[i].isFree = true;
        
        // Items go back to their start parents, every zone is freed, and Selected gets four empty
        // slots.
        return new State { Selected = new int[4] };
    }
    
    public override void Init()
    {
        
       for (int i = 0; i < _draggableObjects.Length; i++)
       {
            _draggableObjects[i].Init();
            _draggableObjects[i].OnDropEnd += OnDropEnd;
       }
       
       _leverBtn.onClick.AddListener(OnLeverClick);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public override IEnumerator Skip(bool isChained)
    {
        _state.Selected = _winSelection;
        OnStateUpdate?.Invoke(_state);
        // Runs the same check sequence with the winning layout, so completion is raised by
        // CheckStep after the last slot.
        StartCoroutine(CheckStep(0));
        yield return null;
    }

    public override void UpdateState(State state)
    {
        for (int i = 0; i < _dropZones.Length; i++)
            _dropZones[i].isFree = _state.Selected[i] == 0;

        for (int i = 0; i < _draggableObjects.Length; i++)
        {
            // Item i is stored as i + 1 so that 0 can mean empty. For example, Selected {0, 3, 0,
            // 1} puts item 2 in zone 1 and item 0 in zone 3.
            if (_state.Selected.Contains(i + 1))
            {
                MmgEvilPrincessDropZone dropZone = _dropZones[Array.IndexOf(_state.Selected, i + 1)];
                _draggableObjects[i].UpdateParent(dropZone.transform);
            }
            else
            {
                _draggableObjects[i].UpdateParent();
            }
        }
        
        // Zero-duration fades hide every weapon and enemy at once until the lever sequence shows
        // them.
        for (int i = 0; i < _weapons.Length; i++)
            _weapons[i].DOFade(0, 0);        
        
        for (int i = 0; i < _enemies.Length; i++)
            _enemies[i].DOFade(0, 0);
    }
    
    private void OnDropEnd(MmgEvilPrincessDraggableObject dragObj, MmgEvilPrincessDropZone dropZone)
    {
        int dragIdx = Array.IndexOf(_draggableObjects, dragObj);
        
        // Any slot already holding this item is cleared first, so moving an item between zones
        // frees its old zone.
        for (int i = 0; i < _state.Selected.Length; i++)
        {
            if (_state.Selected[i] == dragIdx + 1)
            {
                _state.Selected[i] = 0;
                _dropZones[i].isFree = true;
            }
        }

        // A null zone means the item went back to its start parent and stays unassigned.
        if (dropZone != null)
        {
            int dropIdx = Array.IndexOf(_dropZones, dropZone);
            dropZone.isFree = false;
            _state.Selected[dropIdx] = dragIdx + 1;
        }

        OnStateUpdate?.Invoke(_state);
    }

    private void OnLeverClick()
    {
        // Input is locked only after the lever steps have finished.
        Executor.Execute(_onLeverClickSteps, null, () =>
        {
            LockController.Instance.Lock(this);
            StartCoroutine(CheckStep(0));
        });
    }

    private IEnumerator CheckStep(int idx)
    {
        // An empty slot ends the check with neither success nor failure. With slots 0 and 1 filled
        // correctly and slot 2 empty, the sequence stops at slot 2 and only unlocks.
        if (_state.Selected[idx] == 0)
        {
            LockController.Instance.UnLock(this);
            yield break;
        }

        // There may be fewer enemies than slots, and later slots then show only the weapon.
        if (idx < _enemies.Length)
            _enemies[idx].DOFade(1, 0.5f);
        
        // Selected holds one-based item numbers, so subtracting one picks the matching weapon.
        _weapons[_state.Selected[idx] - 1].DOFade(1, 0.5f).OnComplete(() =>
        {
            if (_winSelection[idx] == _state.Selected[idx])
            {
                Executor.Execute(_dropZones[idx]._correctSteps, null, () =>
                {
                    if (idx < _enemies.Length)
                        _enemies[idx].DOFade(0, 0.5f);
                    
                    _weapons[_state.Selected[idx] - 1].DOFade(0, 0.5f).OnComplete(() =>
                    {
                        // The next slot starts as a new coroutine only after this weapon fades
                        // out, and passing the last zone completes the stage.
                        if (++idx >= _dropZones.Length)
                        {
                            LockController.Instance.UnLock(this);
                            OnStageCompleted?.Invoke();
                            return;
                        }
                        StartCoroutine(CheckStep(idx));
                    });
                    
                });
                return;
            }

            // On a wrong choice the sequence stops after this slot: the lever end steps play and
            // input is unlocked.
            Executor.Execute(_dropZones[idx]._wrongSteps, null, () =>
            {
                if (idx < _enemies.Length)
                    _enemies[idx].DOFade(0, 0.5f);
                    
                _weapons[_state.Selected[idx] - 1].DOFade(0, 0.5f).OnComplete(() =>
                {
                    Executor.Execute(_onLeverClickEndSteps, null, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                });
            });
            
        });

        yield return null;
    }
    
    public class State : IMgStageState
    {
        public int[] Selected;
    }
}
