/*
 * Runs a picture-arranging stage. Objects sit in numbered places, the player lifts one into a
 * placeholder, then drops it into the empty place or swaps it with the object in another place,
 * and the stage is won when every place holds its target object. State.ObjectsPositions maps each
 * place to the index of the object shown there, ObjInPlaceholder and EmptyPlace track a lifted
 * object, and MovingBackPosition picks which section of a scrolling backdrop is in view. Init must
 * run first to wire the arrows and objects and to count pictures per section for UpdateCounter.
 * UpdateState rebuilds the whole layout from state, while OnObjectClick and OnArrowClick animate
 * single changes under the LockController and publish through OnStateUpdate.
 */
using MG.Base;
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Kingdomhistory
{
    public class MgKingdomhistoryStage : AMgStageController<MgKingdomhistoryStage.State>
    {
        private const float TWEEN_TIME = 0.5f;

        /// <summary>
        /// Entry i is the backdrop section that place i belongs to. UpdateCounter reads one entry
        /// per place, and Init uses each value as an index into _picturesTotals.
        /// </summary>
        [SerializeField] private int[]                   _indexOfBackPositions;
        [SerializeField] private MgKingdomhistoryObject[] _objectsPlaces;
        /// <summary>
        /// Entry i is the object that must end up in place i, compared by reference with
        /// _objectsPlaces.
        /// </summary>
        [SerializeField] private MgKingdomhistoryObject[] _winObjectsPlaces;
        [SerializeField] private Transform               _movingBack;
        /// <summary>
        /// One local position per backdrop section, so its length is the number of sections.
        /// </summary>
        [SerializeField] private Vector2[]              _movingBackCoordinates;

        [SerializeField] private Transform     _placeHolder;
        [SerializeField] private TextMeshProUGUI _counter;

        [SerializeField] private Button        _arrowUp;
        [SerializeField] private Button        _arrowDown;
        [SerializeField] private Image[]       _dotsHighlighters;

        [Header("Sounds")]
        [SerializeField] private AudioClip _moveObjectsAudio;
        [SerializeField] private AudioClip _arrowUpAudio;
        [SerializeField] private AudioClip _arrowDownAudio;
        [SerializeField] private AudioClip _correctPlaceAudio;

        /// <summary>
        /// The section in view at a hidden reset, which GetDefaultState reuses so the reset keeps
        /// the current view.
        /// </summary>
        private int _movingBackPositionForReset;
        /// <summary>
        /// Places per section. For example, section indices {0,0,1} give totals {2,1}.
        /// </summary>
        private int[] _picturesTotals;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = delegate { };

        public override void Init()
        {
            // Up moves to a lower section index and down to a higher one.
            _arrowUp.onClick.AddListener(() => OnArrowClick(-1));
            _arrowDown.onClick.AddListener(() => OnArrowClick(+1));
            for (int i = 0; i < _objectsPlaces.Length; i++)
                _objectsPlaces[i].Init(this, i);
            
            _picturesTotals = new int[_movingBackCoordinates.Length];
            for (int i = 0; i < _indexOfBackPositions.Length; i++)
            {
                _picturesTotals[_indexOfBackPositions[i]]++;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State defaultState = new State()
            {
                ObjectsPositions = new int[_objectsPlaces.Length],
                ObjInPlaceholder = -1,
                MovingBackPosition = _movingBackPositionForReset,
                EmptyPlace = -1
            };
            // The default layout is the identity: place i holds object i.
            for (int i = 0; i < defaultState.ObjectsPositions.Length; i++)
                defaultState.ObjectsPositions[i] = i;

            return defaultState;
        }

        public override void EndStage(Action onComplete)
        {
            _arrowUp.interactable = false;
            _arrowDown.interactable = false;
            for (int i = 0; i < _objectsPlaces.Length; i++)
                _objectsPlaces[i].SetRaycast(false);
            base.EndStage(onComplete);
        }

        public override void UpdateState(State state)
        {
            _state = state;
            bool isWin = CheckWin();
            // Snaps the backdrop to the section with no tween.
            _movingBack.localPosition = _movingBackCoordinates[_state.MovingBackPosition];
            if (isWin)
            {
                _arrowUp.interactable = false;
                _arrowDown.interactable = false;
            }
            else
                HandleButtonsInput();

            // Only the dot of the current section is opaque.
            for (int i = 0; i < _dotsHighlighters.Length; i++)
                _dotsHighlighters[i].color = new Color(1f, 1f, 1f,  _state.MovingBackPosition == i ? 1f : 0f);
            
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                // A place is laid out only if its listed object is not the one in the placeholder
                // and it is not EmptyPlace. The EmptyPlace entry in ObjectsPositions still names
                // an object that was lifted from it.
                if (_state.ObjectsPositions[i] != _state.ObjInPlaceholder && i != _state.EmptyPlace)
                {
                    // In a won state every place counts as placed. A placed slot stops receiving
                    // raycasts and loses its highlight.
                    bool isPlaced = isWin || _objectsPlaces[_state.ObjectsPositions[i]] == _winObjectsPlaces[i];
                    _objectsPlaces[i].SetRaycast(!isPlaced);
                    _objectsPlaces[_state.ObjectsPositions[i]].Highlight(isPlaced ? 0f : 1, false);
                    // The object is reparented to the place and reset to its local origin and unit
                    // scale, so any position a tween left it at is discarded.
                    Transform movableObj= _objectsPlaces[_state.ObjectsPositions[i]].MovableObj;
                    movableObj.SetParent(_objectsPlaces[i].transform);
                    movableObj.localPosition = Vector2.zero;
                    movableObj.localScale = Vector2.one;
                }
            }

            if (_state.ObjInPlaceholder != -1)
            {
                _objectsPlaces[_state.ObjInPlaceholder].MovableObj.SetParent(_placeHolder);
                _objectsPlaces[_state.ObjInPlaceholder].Highlight(0f, false);
                _objectsPlaces[_state.ObjInPlaceholder].MovableObj.localPosition = Vector2.zero;
                _objectsPlaces[_state.ObjInPlaceholder].MovableObj.localScale    = Vector2.one;
            }

            UpdateCounter();
        }

        /// <summary>
        /// Counts places in the current section that hold their target, against that section's
        /// total. One correct out of two places shows "1/2".
        /// </summary>
        private void UpdateCounter()
        {
            int counter = 0;
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                if (_indexOfBackPositions[i] == _state.MovingBackPosition)
                    if (_objectsPlaces[_state.ObjectsPositions[i]] == _winObjectsPlaces[i])
                        counter++;
            }

            _counter.text = counter + "/" + _picturesTotals[_state.MovingBackPosition];
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Saves the section before hiding so GetDefaultState restores it.
                _movingBackPositionForReset = _state.MovingBackPosition;
                if (PlayerInfo.Instance.ActiveNote != null)
                {
                    PlayerInfo.Instance.ActiveNote.CloseNote();
                }
            }
            float fadeTo = isVisible ? 1f : 0f;
            // Places from 1 on fade without a callback. Only the fade of place 0 calls onComplete.
            for (int i = 1; i < _objectsPlaces.Length; i++)
            {
                _objectsPlaces[i].AnimateAlpha(fadeTo, null);
            }
            _objectsPlaces[0].AnimateAlpha(fadeTo, () => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            // A lifted object means no win, even if ObjectsPositions already matches.
            if (_state.ObjInPlaceholder != -1)
                return false;
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                if (_objectsPlaces[_state.ObjectsPositions[i]] != _winObjectsPlaces[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the winning layout into state, fades out, rebuilds the layout, and fades back in.
        /// It then scrolls back to section 0 one step at a time and steps down through every
        /// section with 2.5 s pauses before it completes.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.ObjInPlaceholder = -1;
            _state.EmptyPlace       = -1;
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                // The target object's Id is stored as the object index for place i.
                if (_state.ObjectsPositions[i] != _winObjectsPlaces[i].Id)
                    _state.ObjectsPositions[i] = _winObjectsPlaces[i].Id;
            }

            OnStateUpdate?.Invoke(_state);
            bool isReadyForNextStep = false;
            SetVisibleForReset(false, () => { isReadyForNextStep = true; });
            // Waits until the fade's completion callback sets the flag.
            yield return new WaitWhile(() => isReadyForNextStep == false);
            UpdateState(_state);
            isReadyForNextStep = false;
            SetVisibleForReset(true, () => { isReadyForNextStep = true; });
            yield return new WaitWhile(() => isReadyForNextStep == false);
            if (_state.MovingBackPosition != 0)
            {
                int counter = _state.MovingBackPosition;
                for (int i = 0; i < counter; i++)
                {
                    OnArrowClick(-1);
                    // Waits TWEEN_TIME so each scroll finishes before the next starts.
                    yield return new WaitForSeconds(TWEEN_TIME);
                }
            }
            
            int j = 0;
            // With 3 sections this steps down twice, ending on the last section.
            while (j<_movingBackCoordinates.Length-1)
            {
                yield return new WaitForSeconds(2.5f);
                OnArrowClick(+1);
                j++;
            }

            yield return new WaitForSeconds(2.5f);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Bounds come from HandleButtonsInput, which disables the up arrow at section 0 and the
        /// down arrow at the last section. A direction of -1 plays the up sound.
        /// </summary>
        private void OnArrowClick(int direction)
        {
            LockController.Instance.Lock(this);
            int oldPos = _state.MovingBackPosition;
            _state.MovingBackPosition += direction;
            _dotsHighlighters[oldPos].DOFade(0f, 0.5f);
            _dotsHighlighters[_state.MovingBackPosition].DOFade(1f, 0.5f);
            AudioSystem.Instance.PlayEffectSound((direction == -1) ? _arrowUpAudio : _arrowDownAudio, false, 1f, 1f);
            // The counter, buttons and state are updated, and the lock released, only after the
            // scroll tween ends.
            _movingBack.DOLocalMove(_movingBackCoordinates[_state.MovingBackPosition], TWEEN_TIME).OnComplete(() =>
            {
                UpdateCounter();
                HandleButtonsInput();
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void OnObjectClick(int id)
        {
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(_moveObjectsAudio, false, 1f, 1f);
            if (_state.ObjInPlaceholder == -1)
            {
                // Lifting moves the object index into the placeholder and marks its place as
                // EmptyPlace. ObjectsPositions is left unchanged.
                _state.ObjInPlaceholder = _state.ObjectsPositions[id];
                _state.EmptyPlace       = id;
                _objectsPlaces[_state.ObjectsPositions[id]].Highlight(0f, true);
                _objectsPlaces[_state.ObjectsPositions[id]].MovableObj.SetParent(_placeHolder);
                _objectsPlaces[_state.ObjectsPositions[id]].MovableObj.DOLocalMove(Vector2.zero, TWEEN_TIME).OnComplete(() =>
                {
                    UpdateStateUnlockAndCheckWin();
                });
            }
            else
            {
                if (id == _state.EmptyPlace)
                {
                    // Correctness is judged for the clicked place before the move starts, so the
                    // highlight and raycast change right away.
                    bool isCorrectPlace = _objectsPlaces[_state.ObjInPlaceholder] == _winObjectsPlaces[id];
                    _objectsPlaces[id].SetRaycast(!isCorrectPlace);
                    _state.ObjectsPositions[id] = _state.ObjInPlaceholder;
                    _objectsPlaces[_state.ObjInPlaceholder].Highlight(isCorrectPlace ? 0f : 1f, true);
                    Vector2 newPos = _objectsPlaces[_state.ObjInPlaceholder].MovableObj.InverseTransformPoint(_objectsPlaces[id].transform.position);
                       
                    _objectsPlaces[_state.ObjInPlaceholder].MovableObj.DOLocalMove(newPos, TWEEN_TIME).OnComplete(() =>
                    {
                        if (isCorrectPlace) { AudioSystem.Instance.PlayEffectSound(_correctPlaceAudio, false, 1f, 1f); }
                        // The object is reparented only after arriving, and then the lift is
                        // cleared.
                        _objectsPlaces[_state.ObjInPlaceholder].MovableObj.SetParent(_objectsPlaces[id].transform);
                        _state.ObjInPlaceholder = -1;
                        _state.EmptyPlace       = -1;
                        UpdateStateUnlockAndCheckWin();
                    });
                }
                else
                {
                    // Swap: the object in the clicked place tweens into the placeholder while the
                    // held object moves into that place. The state swaps only when the held
                    // object's move ends.
                    bool isCorrectPlace = _objectsPlaces[_state.ObjInPlaceholder] == _winObjectsPlaces[id];
                    _objectsPlaces[id].SetRaycast(!isCorrectPlace);
                    _objectsPlaces[_state.ObjectsPositions[id]].Highlight(0f, true);
                    _objectsPlaces[_state.ObjInPlaceholder].Highlight(isCorrectPlace ? 0f : 1f, true);
                    _objectsPlaces[_state.ObjectsPositions[id]].MovableObj.SetParent(_placeHolder);
                    _objectsPlaces[_state.ObjectsPositions[id]].MovableObj.DOLocalMove(Vector2.zero, TWEEN_TIME);
                    Vector2 newPos = _objectsPlaces[_state.ObjInPlaceholder].MovableObj.InverseTransformPoint(_objectsPlaces[id].transform.position);

                    _objectsPlaces[_state.ObjInPlaceholder].MovableObj.DOLocalMove(newPos, TWEEN_TIME).OnComplete(() =>
                    {
                        if (isCorrectPlace) { AudioSystem.Instance.PlayEffectSound(_correctPlaceAudio, false, 1f, 1f); }
                        _objectsPlaces[_state.ObjInPlaceholder].MovableObj.SetParent(_objectsPlaces[id].transform);
                        // Suppose the player holds object 4 and clicks place 2, which holds object
                        // 7. Place 2 becomes 4, the placeholder holds 7, and EmptyPlace keeps its
                        // old value.
                        var tmp = _state.ObjectsPositions[id];
                        _state.ObjectsPositions[id] = _state.ObjInPlaceholder;
                        _state.ObjInPlaceholder = tmp;
                        UpdateStateUnlockAndCheckWin();
                    });
                }
            }
        }

        /// <summary>
        /// The lock is released before the win check, so OnStageCompleted fires with the stage
        /// unlocked.
        /// </summary>
        private void UpdateStateUnlockAndCheckWin()
        {
            UpdateCounter();
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }
        private void HandleButtonsInput()
        {
            // With 3 sections at section 0, up is disabled and down is enabled.
            _arrowUp.interactable   = _state.MovingBackPosition > 0;
            _arrowDown.interactable = _state.MovingBackPosition < _movingBackCoordinates.Length - 1;
        }

        private void OnDestroy()
        {
            _arrowUp.onClick.RemoveAllListeners();
            _arrowDown.onClick.RemoveAllListeners();
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// Index is the place, value is the object shown there.
            /// </summary>
            public int[] ObjectsPositions;
            public int   MovingBackPosition;
            /// <summary>
            /// -1 when nothing is lifted. EmptyPlace follows the same rule.
            /// </summary>
            public int   ObjInPlaceholder;
            public int   EmptyPlace;
        }
    }
}
