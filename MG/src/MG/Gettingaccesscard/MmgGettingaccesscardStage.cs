/*
 * Runs a stage in which one card must be dragged onto a target point without leaving the zones
 * that hold it. Init hands every child card this stage. A press calls StartDrag, which starts a
 * helper coroutine that calls UpdateObjectPosition on each step and OnStopDrag at the end. Each
 * step moves the card and fails the stage if the card is outside all zones or lags too far behind
 * the pointer. Otherwise the stage completes once the card is near _winPoint. The saved state
 * holds only the card's local x and y, which stops and Skip write and UpdateState reapplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Gettingaccesscard
{
    public class MmgGettingaccesscardStage : AMgStageController<MmgGettingaccesscardStage.State>
    {
        public class State : IMgStageState
        {
            public float ItemPositionX;
            public float ItemPositionY;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };


        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// Win radius in local units. The comparison is strict, so with win point (0,0) a card at
        /// (12,16) is exactly 20 away and does not win at the default.
        /// </summary>
        [SerializeField] private float _winDistance = 20;
        /// <summary>
        /// Upper bound on the pointer-to-card gap that UpdateObjectPosition reports. A larger gap,
        /// for example from a sudden pointer jump, fails the stage.
        /// </summary>
        [SerializeField] private float _maxMouseDeltaPosition = 100f;
        [SerializeField] private MmgGettingaccesscardItem _item;
        [SerializeField] private Transform _startPoint;
        [SerializeField] private Transform _winPoint;

        private Coroutine _dragCoroutine;
        private MmgGettingaccesscardItem _currentDraggableObject;

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        public override bool CheckWin()
        {
            return (_winPoint.transform.localPosition - _item.transform.localPosition).magnitude < _winDistance;
        }

        /// <summary>
        /// A fresh stage places the card at the start point. Z is not stored and is always rebuilt
        /// as 0.
        /// </summary>
        public override IMgStageState GetDefaultState() => new State
        {
            ItemPositionX = _startPoint.transform.localPosition.x, ItemPositionY = _startPoint.transform.localPosition.y
        };

        public override void Init()
        {
            // Reset here, before any zone can report the card, since trigger counts are not saved
            // with the state; a zone the card already overlaps when the stage begins sends no new
            // enter.
            _item.InsideZoneCounter = 0;
            var mmgGettingaccesscardItems = GetComponentsInChildren<MmgGettingaccesscardItem>();
            foreach (var item in mmgGettingaccesscardItems)
            {
                item.Init(this);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // The callback runs only after the half-second fade ends.
            _canvasGroup.DOFade((isVisible ? 1 : 0), 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Skip places the card exactly on the win point and reports that position before
            // checking the win.
            _state.ItemPositionX = _winPoint.transform.localPosition.x;
            _state.ItemPositionY = _winPoint.transform.localPosition.y;
            _item.transform.localPosition = new Vector3(_state.ItemPositionX, _state.ItemPositionY, 0);
            OnStateUpdate?.Invoke(_state);
            
            // After one frame the check passes whenever _winDistance is above zero, because the
            // distance is now 0.
            yield return null;
            
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            // The given state object is kept as it is, so later drags and skips write into it.
            _state = state;
            _item.transform.localPosition = new Vector3(_state.ItemPositionX, _state.ItemPositionY, 0);
        }

        public void StartDrag(MmgGettingaccesscardItem mmgGettingaccesscardItem)
        {
            // Only one drag runs at a time, and presses on any card during a drag are ignored.
            if (_currentDraggableObject == null)
            {
                _currentDraggableObject = mmgGettingaccesscardItem;
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, OnStopDrag,
                    mmgGettingaccesscardItem.DragType));
            }
        }

        public void OnStopDrag(DRAGTYPE dragType)
        {
            // Clearing _currentDraggableObject makes any further call a no-op until the next
            // StartDrag. This includes calls made from inside the drag coroutine itself.
            if (_dragCoroutine != null && _currentDraggableObject != null)
            {
                StopCoroutine(_dragCoroutine);
                _currentDraggableObject.OnStopDrag(dragType);
                _currentDraggableObject = null;
                // The position is saved on every stop, including a failed one, so the state keeps
                // the card where the drag ended.
                _state.ItemPositionX = _item.transform.localPosition.x;
                _state.ItemPositionY = _item.transform.localPosition.y;
                OnStateUpdate?.Invoke(_state);
            }
        }

        public void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (_currentDraggableObject != null)
            {
                float delta = _currentDraggableObject.UpdateObjectPosition(dragType);
                // The zone test runs after the move, so a step that carries the card out of its
                // last zone fails. Failure is checked before the win, so a step that both leaves
                // the zones and reaches the target counts as a failure.
                if (!_currentDraggableObject.IsInsideZone || delta > _maxMouseDeltaPosition)
                {
                    OnStopDrag(_currentDraggableObject.DragType);
                    OnStageFailed?.Invoke();
                    return;
                }

                if (CheckWin())
                {
                    OnStopDrag(_currentDraggableObject.DragType);
                    OnStageCompleted?.Invoke();
                }
            }
        }
    }
}
