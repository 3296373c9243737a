/*
 * Runs a sliding puzzle in which objects move between slots: slot 0 is a center position and slots
 * 1..n are the objects' starting positions, treated as a ring. State.Slots maps each slot to an
 * object index, or -1 for empty, with the center empty by default. A click moves an object into an
 * adjacent empty slot by tween and locks input through LockController until the move and its focus
 * fade finish. It then records the move and completes the stage once every slot matches its win
 * entry. The focus image on each object is lit while it sits in its win slot.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Teamsthings
{
    public class MmgTeamsthingsStage : AMgStageController<MmgTeamsthingsStage.State>
    {
        public class State : IMgStageState
        {
            public int[] Slots;
        }

        private const float MOVE_DURATION = .5f;

        [SerializeField] private Transform[] _objectsToMove;
        /// <summary>
        /// Objects in the order they must occupy slots 1..n.
        /// </summary>
        [SerializeField] private Transform[] _winState;
        [SerializeField] private Transform _centerPosition;
        [SerializeField] private AudioClip[] _moveAudios;
        [SerializeField] private AudioClip _highlightAudio;

        private int[] _defaultState;
        private int[] _winSlotsState;
        private Vector3[] _slotCoordinates;

        private CanvasGroup[] _objCanvasGroups;
        private Image[] _objFocusImages;

        public override event System.Action<IMgStageState> OnStateUpdate;
        public override event System.Action OnStageCompleted;
        public override event System.Action OnStageFailed = () => { };

        public override void Init()
        {
            _objCanvasGroups = new CanvasGroup[_objectsToMove.Length];
            _objFocusImages = new Image[_objectsToMove.Length];

            for (int i = 0; i < _objCanvasGroups.Length; i++)
            {
                _objCanvasGroups[i] = _objectsToMove[i].GetComponent<CanvasGroup>();
                // Each object needs an Image on its first child for the focus highlight.
                _objFocusImages[i] = _objectsToMove[i].GetChild(0).GetComponent<Image>();
            }

            // One more slot than objects, because slot 0 is the center.
            _defaultState = new int[_objectsToMove.Length + 1];
            _winSlotsState = new int[_objectsToMove.Length + 1];

            _defaultState[0] = _winSlotsState[0] = -1;

            for (int i = 1; i < _defaultState.Length; i++)
            {
                _defaultState[i] = i - 1;
                // Example: objects A, B, C with _winState C, A, B give win slots [-1, 2, 0, 1]; an
                // entry missing from _objectsToMove gives -1.
                _winSlotsState[i] = System.Array.IndexOf(_objectsToMove, _winState[i - 1]);
            }

            _slotCoordinates = new Vector3[_defaultState.Length];
            // Slot positions come from the scene layout at Init, so the objects' starting local
            // positions define slots 1..n.
            _slotCoordinates[0] = _centerPosition.localPosition;

            for (int i = 1; i < _slotCoordinates.Length; i++)
            {
                _slotCoordinates[i] = _objectsToMove[i - 1].localPosition;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // ToArray copies, so moves on the returned state leave _defaultState unchanged.
            return new State() { Slots = _defaultState.ToArray() };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            SetObjectsPositions();
            SetObjectsFocusAlpha();
        }

        private void SetObjectsPositions()
        {
            for (int i = 0; i < _state.Slots.Length; i++)
            {
                if (_state.Slots[i] == -1)
                {
                    continue;
                }

                // Snaps positions with no tween.
                _objectsToMove[_state.Slots[i]].localPosition = _slotCoordinates[i];
            }
        }

        private void SetObjectsFocusAlpha()
        {
            for (int i = 0; i < _state.Slots.Length; i++)
            {
                if (_state.Slots[i] == -1)
                {
                    continue;
                }

                float alpha = _state.Slots[i] == _winSlotsState[i] ? 1 : 0;
                _objFocusImages[_state.Slots[i]].color = new Color(1, 1, 1, alpha);
            }
        }

        public override void SetVisibleForReset(bool isVisible, System.Action onComplete)
        {
            float alpha = !isVisible ? 0 : 1;

            // All fades share MOVE_DURATION, so onComplete is attached only to the last one.
            for (int i = 0; i < _objCanvasGroups.Length - 1; i++)
            {
                _objCanvasGroups[i].DOFade(alpha, MOVE_DURATION);
            }

            _objCanvasGroups[_objCanvasGroups.Length - 1].DOFade(alpha, MOVE_DURATION).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            // Slot 0 is included, so a win also needs the center empty.
            for (int i = 0; i < _state.Slots.Length; i++)
            {
                if (_state.Slots[i] != _winSlotsState[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Writes the win layout into the existing array, then hides the objects, snaps them
            // while hidden and fades them back in before the 2 s pause.
            for (int i = 0; i < _state.Slots.Length; i++)
            {
                _state.Slots[i] = _winSlotsState[i];
            }

            OnStateUpdate?.Invoke(_state);

            SetVisibleForReset(false, null);

            yield return new WaitForSeconds(MOVE_DURATION);

            UpdateState(_state);
            SetVisibleForReset(true, null);

            yield return new WaitForSeconds(2);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnObjectClick(Transform obj)
        {
            // The lock is released on every path: when there is no empty neighbour, when a move
            // changes no focus, or after the focus fade.
            LockController.Instance.Lock(this);

            int objIndex = System.Array.IndexOf(_objectsToMove, obj);
            int slotIndex = System.Array.IndexOf(_state.Slots, objIndex);

            int adjacentSlot = GetAdjacentEmptySlotIndex(slotIndex);

            if (adjacentSlot != -1)
            {
                if (_moveAudios != null && _moveAudios.Length > 0)
                {
                    AudioSystem.Instance.PlayEffectSound(_moveAudios[Random.Range(0, _moveAudios.Length)]);
                }

                _objectsToMove[objIndex].DOLocalMove(_slotCoordinates[adjacentSlot], MOVE_DURATION)
                    .OnComplete(() =>
                    {
                        // The state changes only after the 0.5 s move, so Slots still shows the
                        // old layout while the object slides.
                        _state.Slots[adjacentSlot] = objIndex;
                        _state.Slots[slotIndex] = -1;

                        OnStateUpdate?.Invoke(_state);

                        float targetAlpha = GetFocusFadeValue(slotIndex, adjacentSlot, objIndex);
                        // -1 means the object neither left nor entered its win slot, so the move
                        // cannot complete the puzzle and no win check is needed.
                        if (targetAlpha != -1)
                        {
                            if (targetAlpha == 1)
                            {
                                AudioSystem.Instance.PlayEffectSound(_highlightAudio);
                            }

                            _objFocusImages[objIndex].DOFade(targetAlpha, MOVE_DURATION).OnComplete(() =>
                            {
                                LockController.Instance.UnLock(this);

                                if (CheckWin())
                                {
                                    OnStageCompleted?.Invoke();
                                }
                            });
                        }
                        else
                        {
                            LockController.Instance.UnLock(this);
                        }
                    });
            }
            else
            {
                LockController.Instance.UnLock(this);
            }
        }

        /// <summary>
        /// The center neighbours every ring slot, and ring slots wrap: with 4 objects, slot 4
        /// neighbours 0, 1 and 3, and slot 1 neighbours 0, 2 and 4. From the center, the first
        /// empty slot anywhere is returned.
        /// </summary>
        private int GetAdjacentEmptySlotIndex(int slotIndex)
        {
            if (slotIndex == 0)
            {
                return System.Array.IndexOf(_state.Slots, -1);
            }

            // Ring slots check the center first, then the next ring slot, then the previous one.
            if (_state.Slots[0] == -1)
            {
                return 0;
            }

            int otherSlotIndex = slotIndex == _state.Slots.Length - 1 ? 1 : slotIndex + 1;
            if (_state.Slots[otherSlotIndex] == -1)
            {
                return otherSlotIndex;
            }

            otherSlotIndex = slotIndex == 1 ? _state.Slots.Length - 1 : slotIndex - 1;
            if (_state.Slots[otherSlotIndex] == -1)
            {
                return otherSlotIndex;
            }

            return -1;
        }

        private float GetFocusFadeValue(int slotIndex, int newSlotIndex, int objIndex)
        {
            // Leaving the win slot fades the focus to 0; entering it fades the focus to 1.
            if (objIndex == _winSlotsState[slotIndex])
            {
                return 0;
            }

            if (objIndex == _winSlotsState[newSlotIndex])
            {
                return 1;
            }

            return -1;
        }
    }
}
