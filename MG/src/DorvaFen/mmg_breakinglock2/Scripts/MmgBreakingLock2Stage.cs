/*
 * Runs a lock-picking stage in which the player drags a pick that turns toward the pointer. When
 * the pick comes within one degree of the current turn's target angle, the brooch shakes, the
 * matching cell slides aside and the turn counter advances. State holds, for each cell, its start
 * and current X position and a random target angle, plus the turn index, and OnStateUpdate
 * publishes it after each finished turn. Target angles are copied into _correctAngles at
 * BeginStage, so every later default state reuses them. When the turn count reaches the cell
 * count, the well turns and the bolt slides, then OnStageCompleted fires.
 */
using MG.Base;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;

namespace DorvaFen.mmg_breakinglock2.Scripts
{
    public class MmgBreakingLock2Stage : AMgStageController<MmgBreakingLock2Stage.State>
    {
        /// <summary>
        /// Saved progress; CurrentTurn indexes CorrectAngles, CellsXPositions and _cells alike, and
        /// a value equal to the cell count means the lock is open.
        /// </summary>
        public class State : IMgStageState
        {
            public int CurrentTurn { get; set; }
            /// <summary>
            /// Parallel to _cells by index, so it must hold one entry per cell.
            /// </summary>
            public List<CellPosition> CellsXPositions { get; set; }
            public List<int> CorrectAngles { get; set; }
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        [SerializeField] private PointerEventsHandler _hairClip = null;
        [SerializeField] private Transform[] _cells = null;
        [SerializeField] private Transform _brooch = null;
        [SerializeField] private Transform _boltez = null;
        [SerializeField] private Transform _well = null;
        [SerializeField] private CanvasGroup _hairClipGroup = null;
        [SerializeField] private CanvasGroup _arrows = null;
        [SerializeField] private CanvasGroup _cellsGroup = null;

        /// <summary>
        /// Share of the remaining angle gap closed per drag update in MakeRotation; higher values
        /// make the pick follow the pointer faster.
        /// </summary>
        [SerializeField] private float _rotationSpeed = 5f;
        /// <summary>
        /// Multiplier on a cell's world X in MoveCell; for example, with a factor of 1.5 a cell at
        /// world X 2 slides to 3.
        /// </summary>
        [SerializeField] private float _cellXPositionFactor;
        /// <summary>
        /// Bolt's open Y; the final animation tweens world Y to it, while UpdateState sets local Y
        /// to it directly.
        /// </summary>
        [SerializeField] private float _boltezFinalYPosition;
        [SerializeField] private float _wellFinalAngle = -90f;

        [SerializeField] private AudioClip _getHairClip = null;
        [SerializeField] private AudioClip _dropHairClip = null;
        [SerializeField] private AudioClip _rotateHairClip = null;
        [SerializeField] private AudioClip _lockOpening = null;
        [SerializeField] private AudioClip[] _cellsMoving = null;
        [SerializeField] private AudioClip _skip = null;
        [SerializeField] private AudioClip _reset = null;

        private const float TWEEN_TIME = 0.5f;
        /// <summary>
        /// Bounds both the pick's clamped rotation and the random target angles, so every target
        /// can be reached.
        /// </summary>
        private const int MIN_ROTATION_ANGLE = 15;
        private const int MAX_ROTATION_ANGLE = 75;
        /// <summary>
        /// The brooch shakes ±5 degrees three times; six tweens of TWEEN_TIME each take 3 seconds
        /// in all.
        /// </summary>
        private const int BRUSH_ROTATION_ANGLE = 5;
        private const int BRUSH_ROTATIONS_COUNT = 3;

        private Coroutine _dragCoroutine;
        private Quaternion _hairClipStartRotation;
        private List<int> _correctAngles = null;
        /// <summary>
        /// True while the brooch shakes; clicks on the pick are ignored during that time.
        /// </summary>
        private bool _isBroochRotated = false;

        public override void Init()
        {
            _hairClip.OnMouseClick += StartRotationCoroutine;
            // Stores the pick's rest rotation, before anything moves it, for UpdateState to restore.
            _hairClipStartRotation = _hairClip.transform.localRotation;
        }

        public override IMgStageState GetDefaultState()
        {
            // Puts cells back at their recorded start X first, so the new state captures start
            // positions rather than the positions of cells already moved.
            if (_state != null)
            {
                for (int i = 0; i < _cells.Length; i++)
                {
                    _cells[i].localPosition = new Vector3(_state.CellsXPositions[i].StartCellX, _cells[i].localPosition.y);
                }
            }

            State state = new State()
            {
                CellsXPositions = new List<CellPosition>()
            };
            for (int i = 0; i < _cells.Length; i++)
            {
                state.CellsXPositions.Add(new CellPosition
                {
                    StartCellX = _cells[i].localPosition.x,
                });
                // A fresh cell has not moved yet, so its current X equals its start X.
                state.CellsXPositions[i].CurrentCellX = state.CellsXPositions[i].StartCellX;
            }

            state.CorrectAngles = new List<int>();
            // Null only before the first BeginStage; after that, the same targets carry over into
            // each new default state.
            if (_correctAngles == null)
            {
                foreach (Transform t in _cells)
                {
                    // The integer Random.Range excludes its maximum, so targets fall between 15
                    // and 74 degrees.
                    state.CorrectAngles.Add(UnityEngine.Random.Range(MIN_ROTATION_ANGLE, MAX_ROTATION_ANGLE));
                }
            }
            else
            {
                state.CorrectAngles.AddRange(_correctAngles);
            }

            return state;
        }

        public override void BeginStage(Action onComplete)
        {
            // Caches the active targets so that later GetDefaultState calls copy them instead of
            // rolling new ones.
            _correctAngles = _state.CorrectAngles;
            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
                audioSystem.PlayEffectSound(_reset);
            }
            // Only the turn counter is cleared here; the fades hide or show the pick and cells,
            // and onComplete waits for the cell fade.
            _state.CurrentTurn = 0;
            _hairClipGroup.DOFade(isVisible ? 1f : 0f, TWEEN_TIME);
            _cellsGroup.DOFade(isVisible ? 1f : 0f, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override void EndStage(Action onComplete)
        {
            _hairClip.OnMouseClick -= StartRotationCoroutine;
            // Input stays locked until the arrows have faded, then the base class finishes the
            // stage.
            _arrows.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                base.EndStage(onComplete);
            });
        }

        public override bool CheckWin()
        {
            return _state.CurrentTurn == _cells.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            audioSystem.PlayEffectSound(_skip);
            // Jumps straight to the won turn count, so CheckWin holds at once.
            _state.CurrentTurn = _cells.Length;
            for (int i = 0; i < _state.CellsXPositions.Count; i++)
            {
                _state.CellsXPositions[i].CurrentCellX = _cells[i].localPosition.x;
            }
            OnStateUpdate?.Invoke(_state);
            RotateBrooch(() =>
            {
                int movedCellsCount = 0;
                for (int i = 0; i < _cells.Length; i++)
                {
                    int index = i;
                    // Only cells still at their start X are animated; cells already moved count at
                    // once. For example, with three cells and the first already moved, the counter
                    // starts at 1 and the two tweens bring it to 3, which triggers the final
                    // animation.
                    if (_cells[i].transform.localPosition.x == _state.CellsXPositions[i].StartCellX)
                    {
                        MoveCell(_cells[i], () =>
                        {
                            _state.CellsXPositions[index].CurrentCellX = _cells[index].localPosition.x;
                            movedCellsCount++;
                            if (movedCellsCount == _cells.Length)
                            {
                                OnStateUpdate?.Invoke(_state);
                                MakeFinalLockAnimation(() =>
                                {
                                    OnStageCompleted?.Invoke();
                                });
                            }
                        });
                    }
                    else
                    {
                        movedCellsCount++;
                    }
                }
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            LoadCellsPositions();
            // A loaded state always starts with the pick at its rest angle, because drag rotation
            // is not saved.
            _hairClip.transform.localRotation = _hairClipStartRotation;
            // A won state detaches the pick and places the bolt open without animation.
            if (CheckWin())
            {
                _hairClip.OnMouseClick -= StartRotationCoroutine;
                _boltez.transform.localPosition = new Vector3(_boltez.transform.localPosition.x, _boltezFinalYPosition);
            }
        }

        private void StartRotationCoroutine(PointerEventsHandler handler)
        {
            if (_isBroochRotated)
            {
                return;
            }
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            audioSystem.PlayEffectSound(_getHairClip);
            // Passes UpdateDragPosition and EndDrag to the drag helper; the looping rotate sound
            // started next is stopped in EndDrag.
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag));
            audioSystem.PlayEffectSound(_rotateHairClip, true);
        }

        private void UpdateDragPosition(DRAGTYPE obj)
        {
            // The grab cursor is reapplied on every drag update.
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            Vector2 position = DragDropHelpMethods.GetPointerPosition();
            RotateHairClip(position);
            CheckCurrentAngle();
        }

        private void EndDrag(DRAGTYPE obj = DRAGTYPE.DEFAULT)
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
            }
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            audioSystem.StopEffect(_rotateHairClip);
            audioSystem.PlayEffectSound(_dropHairClip);
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
        }

        private void RotateHairClip(Vector2 pointerPosition)
        {
            var newPosition = new Vector3(pointerPosition.x, pointerPosition.y) - _hairClip.transform.position;

            // Angle of the pointer around the pick's pivot, converted from radians to degrees; a
            // pointer up and to the right at equal offsets gives 45.
            float angle = Mathf.Atan2(newPosition.y, newPosition.x) * 57.29578f;

            // Out-of-range angles rotate toward the nearest bound, so the pick never leaves the 15
            // to 75 degree band.
            if (angle < MIN_ROTATION_ANGLE)
            {
                MakeRotation(MIN_ROTATION_ANGLE);
                return;
            }
            if (angle > MAX_ROTATION_ANGLE)
            {
                MakeRotation(MAX_ROTATION_ANGLE);
                return;
            }
            MakeRotation(angle);
        }

        private void MakeRotation(float targetAngle)
        {
            // DeltaAngle gives the shortest signed gap, and each call turns only a fraction of it;
            // with speed 5 and a fixed step of 0.02, a 30 degree gap turns 3 degrees.
            float rotationDifference = Mathf.DeltaAngle(_hairClip.transform.eulerAngles.z, targetAngle);
            float newAngle = rotationDifference * _rotationSpeed * Time.fixedDeltaTime;
            _hairClip.transform.Rotate(Vector3.forward, newAngle);
        }

        private void CheckCurrentAngle()
        {
            // The pick counts as matched within one degree of the target, in either direction.
            float precision = 1f;

            if (Mathf.Abs(Mathf.DeltaAngle(_hairClip.transform.eulerAngles.z, _state.CorrectAngles[_state.CurrentTurn])) <= precision)
            {
                // Ends the drag before animating, so further drag updates cannot fire a second
                // match.
                EndDrag(DRAGTYPE.DEFAULT);
                MakeEndTurnAnimation(() =>
                {
                    // Incremented only after the animation, because MakeEndTurnAnimation uses
                    // CurrentTurn to pick both the sound and the cell.
                    _state.CurrentTurn++;
                    OnStateUpdate?.Invoke(_state);
                    if (CheckWin())
                    {
                        MakeFinalLockAnimation(() =>
                        {
                            OnStageCompleted?.Invoke();
                        });
                        return;
                    }
                    StartNewTurn();
                });
            }
        }

        private void MakeEndTurnAnimation(Action onComplete = null)
        {
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            // One moving sound per turn, so _cellsMoving needs at least as many clips as there are
            // cells.
            audioSystem.PlayEffectSound(_cellsMoving[_state.CurrentTurn]);
            RotateBrooch(() =>
            {
                MoveCell(_cells[_state.CurrentTurn], () =>
                {
                    _state.CellsXPositions[_state.CurrentTurn].CurrentCellX = _cells[_state.CurrentTurn].localPosition.x;
                    onComplete?.Invoke();
                });
            });
        }

        private void RotateBrooch(Action onComplete = null)
        {
            _isBroochRotated = true;
            // Input stays locked until StartNewTurn unlocks it after the arrows return, or, on the
            // last turn, through the ending.
            LockController.Instance.Lock(this);
            _arrows.DOFade(0f, TWEEN_TIME);
            int rotationsCount = BRUSH_ROTATIONS_COUNT;
            // The starting angle is restored at the end, so the shake leaves no drift between
            // turns.
            float startAngle = _brooch.eulerAngles.z;
            Sequence brushAnimation = DOTween.Sequence();
            for (int i = 0; i < rotationsCount; i++)
            {
                brushAnimation.Append(_brooch.DORotate(new Vector3(0f, 0f, startAngle + BRUSH_ROTATION_ANGLE), TWEEN_TIME));
                brushAnimation.Append(_brooch.DORotate(new Vector3(0f, 0f, startAngle - BRUSH_ROTATION_ANGLE), TWEEN_TIME));
            }
            brushAnimation.OnComplete(() =>
            {
                _brooch.eulerAngles = new Vector3(0f, 0f, startAngle);
                _isBroochRotated = false;
                onComplete?.Invoke();
            });
        }

        private void MoveCell(Transform cell, Action OnComplete = null)
        {
            cell.DOMoveX(cell.position.x * _cellXPositionFactor, TWEEN_TIME).OnComplete(() =>
            {
                OnComplete?.Invoke();
            });
        }

        private void MakeFinalLockAnimation(Action OnComplete = null)
        {
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            audioSystem.PlayEffectSound(_lockOpening);
            // The well turns first and the bolt moves only once it finishes, so the callback runs
            // after 2 × TWEEN_TIME.
            _well.DORotate(new Vector3(0f, 0f, _wellFinalAngle), TWEEN_TIME).OnComplete(() =>
            {
                _boltez.DOMoveY(_boltezFinalYPosition, TWEEN_TIME).OnComplete(() =>
                {
                    OnComplete?.Invoke();
                });
            });
        }

        private void StartNewTurn()
        {
            // Shows the arrows again and releases the lock taken in RotateBrooch.
            _arrows.DOFade(1f, TWEEN_TIME).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
            });
        }

        private void LoadCellsPositions()
        {
            for (int i = 0; i < _cells.Length; i++)
            {
                // CurrentCellX is written back as local X, as turn completion records it.
                _cells[i].localPosition = new Vector3(_state.CellsXPositions[i].CurrentCellX, _cells[i].localPosition.y);
            }
        }

        private void OnDestroy()
        {
            // Detaches the click handler so it is not called on a destroyed stage.
            _hairClip.OnMouseClick -= StartRotationCoroutine;
        }
    }

    /// <summary>
    /// Start and current X of one cell, kept in State so moved cells can be restored.
    /// </summary>
    [Serializable]
    public class CellPosition
    {
        public float StartCellX;
        public float CurrentCellX;
    }
}
