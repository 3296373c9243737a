/*
 * Runs a balance-scales puzzle in which weights are dragged onto the left or right pan or back to
 * their start slot. The puzzle is won when both pan totals are equal and non-zero.
 * State.WeightsState holds each weight's WeightPosition as an int and is saved after every drop.
 * Totals are recomputed from that array plus each pan's InitialWeight. The crossbar angle is
 * _angleStep times the left-minus-right difference, and both pans get the opposite angle. Drops
 * that change the difference tween the scales under a LockController lock, and the win check runs
 * when the tween ends.
 */
using DG.Tweening;
using Interactives;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0414
#pragma warning disable 0219

namespace Interactive.Scales
{
    /// <summary>
    /// Inspector data for one weight; Init fills Image, Transform and PointerEnterHandler from the
    /// object that holds Collider.
    /// </summary>
    [Serializable]
    public class Weight
    {
        /// <summary>
        /// Starting position, written into the default state.
        /// </summary>
        public WeightPosition InitialPosition;
        /// <summary>
        /// Position the hint points this weight to whenever its current position differs.
        /// </summary>
        public WeightPosition TargetPositionForHint;
        public Collider2D Collider;
        /// <summary>
        /// Added to the total of the pan it sits on; one unit of difference tilts the crossbar by
        /// _angleStep degrees.
        /// </summary>
        public float Value;
        public GameObject Shadow;
        public Transform LeftScaleParent;
        public Transform RightScaleParent;
        public Transform InitialParent;

        [HideInInspector] public Image Image;
        [HideInInspector] public Transform Transform;
        [HideInInspector] public PointerEnterHandler PointerEnterHandler;
    }

    public class InteractiveScales : InteractiveWithState<InteractiveScales.State>
    {
        public class State
        {
            /// <summary>
            /// 0 - none
            /// 1 - left scale
            /// 2 - right scale
            /// </summary>
            public int[] WeightsState;
            /// <summary>
            /// True only in the default state. On first load the scales animate to their starting
            /// tilt once, and then the flag is cleared and saved.
            /// </summary>
            public bool IsFirstLoad;
        }

        [SerializeField] private Transform _crossBar;
        [SerializeField] private Scale _leftScale;
        [SerializeField] private Scale _rightScale;
        [SerializeField] private Weight[] _weights;
        [SerializeField] private Transform _dragLayer;
        [SerializeField] private List<ActionStep> _stepsDuringScalesMovement;
        [SerializeField] private AudioClip _startDragAudio;
        [SerializeField] private AudioClip _dropAudio;
        /// <summary>
        /// Degrees per unit of left-minus-right difference; for example, 5 with totals 3 and 1
        /// gives a 10 degree tilt.
        /// </summary>
        [SerializeField, Tooltip("Angle step for the weight of value 1")]
        private float _angleStep = 5f;
        [SerializeField] private float _scalesMoveDuration = 0.5f;

        private Coroutine _dragCoroutine;
        private Transform _dragObject;
        /// <summary>
        /// Index in _weights of the dragged weight. It is set on click and used by CheckStopDrag
        /// and StopDrag.
        /// </summary>
        private int _dragWeightIndex;
        private bool _isCursorOverInterface;

        private float _leftScaleTotal;
        private float _rightScaleTotal;

        private bool _wasInited;

        public override List<GameObject> GetHintObject()
        {
            for (int i = 0; i < _state.WeightsState.Length; i++)
            {
                // Returns the first weight not yet at its hint position, together with the parent
                // it should go to, or null when every weight matches.
                if (_state.WeightsState[i] != (int)_weights[i].TargetPositionForHint)
                {
                    GameObject targetParent = null;
                    switch (_weights[i].TargetPositionForHint)
                    {
                        case WeightPosition.None:
                            targetParent = _weights[i].InitialParent.gameObject;
                            break;
                        case WeightPosition.LeftScale:
                            targetParent = _weights[i].LeftScaleParent.gameObject;
                            break;
                        case WeightPosition.RightScale:
                            targetParent = _weights[i].RightScaleParent.gameObject;
                            break;
                    }
                    List<GameObject> hintObjects = new List<GameObject>();
                    hintObjects.Add(_weights[i].Transform.gameObject);
                    hintObjects.Add(targetParent);
                    return hintObjects;
                }
            }
            return null;
        }

        protected override State GetDefaultState()
        {
            var state = new State();
            state.WeightsState = new int[_weights.Length];
            for (int i = 0; i < state.WeightsState.Length; i++)
            {
                state.WeightsState[i] = (int) _weights[i].InitialPosition;
            }

            state.IsFirstLoad = true;
            return state;
        }

        private void Init()
        {
            foreach (var weight in _weights)
            {
                weight.Image = weight.Collider.GetComponent<Image>();
                weight.Transform = weight.Collider.transform;
                weight.PointerEnterHandler = weight.Collider.GetComponent<PointerEnterHandler>();
            }

            // The pans are rotated through the transforms of their drop colliders.
            _leftScale.Transform = _leftScale.DropCollider.transform;
            _rightScale.Transform = _rightScale.DropCollider.transform;

            _wasInited = true;
        }

        protected override void LoadState()
        {
            if (!_wasInited)
            {
                Init();
            }
            // Totals are computed from the loaded state before judging the win.
            UpdateScalesTotalValues();
            bool isWin = CheckWin();

            for (int i = 0; i < _weights.Length; i++)
            {
                // Weights stay clickable only while the puzzle is unsolved.
                _weights[i].Image.raycastTarget = !isWin;
                if (_state.WeightsState[i] == (int)WeightPosition.LeftScale)
                {
                    _weights[i].Transform.SetParent(_weights[i].LeftScaleParent);
                    _weights[i].Shadow.SetActive(false);
                }
                else if (_state.WeightsState[i] == (int)WeightPosition.RightScale)
                {
                    _weights[i].Transform.SetParent(_weights[i].RightScaleParent);
                    _weights[i].Shadow.SetActive(false);

                }
                else
                {
                    _weights[i].Transform.SetParent(_weights[i].InitialParent);
                    _weights[i].Shadow.SetActive(true);
                }
                // SetParent here keeps world placement, so local position, scale and rotation are
                // reset to seat the weight in its slot.
                SetLocalValues(i);
            }

            UpdateScalesTotalValues();
            if (_state.IsFirstLoad)
            {
                // The lock taken here is released in MoveScalesAndCheckWin's completion callback
                // after the initial tilt plays.
                LockController.Instance.Lock(this);
                _state.IsFirstLoad = false;
                SaveState();
                MoveScalesAndCheckWin(_leftScaleTotal - _rightScaleTotal);
            }
            else
            {
                // Later loads set the tilt directly, with no animation and no win check on this
                // path.
                float angle = _angleStep * (_leftScaleTotal - _rightScaleTotal);
                _crossBar.localEulerAngles = new Vector3(0, 0, angle);
                _leftScale.Transform.localEulerAngles = new Vector3(0, 0, -angle);
                _rightScale.Transform.localEulerAngles = new Vector3(0, 0, -angle);
            }
        }

        private void SetLocalValues(int weightIndex)
        {
            _weights[weightIndex].Transform.localPosition = Vector2.zero;
            _weights[weightIndex].Transform.localScale = Vector2.one;
            _weights[weightIndex].Transform.localEulerAngles = Vector2.zero;
        }

        public void OnWeightClick(Transform clickedWeight)
        {
            // Clicks are ignored while a drag is already running.
            if (_dragCoroutine != null)
                return;

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragAudio, false);
            _dragObject = clickedWeight;
            _dragWeightIndex = Array.FindIndex(_weights, (w) => w.Transform == clickedWeight);
            // The dragged weight stops receiving pointer events and raycasts; StopDrag turns both
            // back on.
            _weights[_dragWeightIndex].PointerEnterHandler.enabled = false;
            _weights[_dragWeightIndex].Image.raycastTarget = false;
            _weights[_dragWeightIndex].Shadow.SetActive(false);
            clickedWeight.SetParent(_dragLayer);
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag, DRAGTYPE.DEFAULT));
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (TimeManager.Pause)
                return;
            _isCursorOverInterface = CursorManager.Instance.IsOverInterface;
            // The dragged weight is hidden while the pointer is over interface, and the system
            // cursor is shown instead.
            if (_isCursorOverInterface && _dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(false);
            }
            else if (!_isCursorOverInterface && !_dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(true);
            }

            _dragObject.position = DragDropHelpMethods.GetPointerPosition();
            Cursor.visible = _isCursorOverInterface;
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            // Locks first. The lock is released immediately when the pan difference is unchanged,
            // or otherwise when the scale tween completes.
            LockController.Instance.Lock(this);
            StopDrag();

            float scalesPreviousDifference = _leftScaleTotal - _rightScaleTotal;

            List<Collider2D> cols = new List<Collider2D>();
            ContactFilter2D filter2D = new ContactFilter2D();
            // Uses the weight's collider overlaps. The loop does not break, so if the weight
            // touches both pans, the later match in the list decides.
            _weights[_dragWeightIndex].Collider.OverlapCollider(filter2D.NoFilter(), cols);
            bool dropResult = false;
            foreach (var col in cols)
            {
                if (col == _leftScale.DropCollider)
                {
                    _dragObject.SetParent(_weights[_dragWeightIndex].LeftScaleParent, false);
                    _state.WeightsState[_dragWeightIndex] = (int)WeightPosition.LeftScale;
                    dropResult = true;
                }
                else if (col == _rightScale.DropCollider)
                {
                    _dragObject.SetParent(_weights[_dragWeightIndex].RightScaleParent, false);
                    _state.WeightsState[_dragWeightIndex] = (int)WeightPosition.RightScale;
                    dropResult = true;
                }
            }

            // No pan was touched, so the weight returns to its start slot with its shadow shown.
            if (!dropResult)
            {
                _weights[_dragWeightIndex].Shadow.SetActive(true);
                _dragObject.SetParent(_weights[_dragWeightIndex].InitialParent, false);
                _state.WeightsState[_dragWeightIndex] = (int)WeightPosition.None;
            }

            // SetParent with false keeps the drag-time local values, so they are reset here.
            SetLocalValues(_dragWeightIndex);
            
            UpdateScalesTotalValues();
            SaveState();
            
            float currentDiff = _leftScaleTotal - _rightScaleTotal;
            // Example: moving a value-2 weight from left to right with totals 3 and 1 changes the
            // difference from 2 to -2, so the scales move. A drop that leaves the difference
            // unchanged only plays the drop sound and unlocks, with no win check.
            if (currentDiff != scalesPreviousDifference)
            {
                MoveScalesAndCheckWin(currentDiff);
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropAudio, false);
                LockController.Instance.UnLock(this);
            }

        }

        private void MoveScalesAndCheckWin(float scalesDelta)
        {
            // Only the right pan's tween carries the completion callback, which unlocks and checks
            // for a win.
            Executor.Execute(_stepsDuringScalesMovement);
            float angle = _angleStep * scalesDelta;
            _crossBar.DOLocalRotate(new Vector3(0, 0, angle), _scalesMoveDuration);
            _leftScale.Transform.DOLocalRotate(new Vector3(0, 0, -angle), _scalesMoveDuration);
            _rightScale.Transform.DOLocalRotate(new Vector3(0, 0, -angle), _scalesMoveDuration).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                if (CheckWin())
                    Win();
            });
        }

        private void UpdateScalesTotalValues()
        {
            // Each pan starts from its own InitialWeight; for example, initial weights 1 and 0
            // with a value-1 weight on the right give totals 1 and 1.
            _leftScaleTotal = _leftScale.InitialWeight;
            _rightScaleTotal = _rightScale.InitialWeight;
            for (int i = 0; i < _state.WeightsState.Length; i++)
            {
                if (_state.WeightsState[i] == (int)WeightPosition.LeftScale)
                    _leftScaleTotal += _weights[i].Value;
                else if (_state.WeightsState[i] == (int)WeightPosition.RightScale)
                    _rightScaleTotal += _weights[i].Value;
            }
        }

        protected override bool CheckWin()
        {
            // Equal totals of zero do not count as a win.
            return _leftScaleTotal == _rightScaleTotal && _leftScaleTotal != 0;
        }

        protected override void Win()
        {
            foreach (var weight in _weights)
            {
                weight.Image.raycastTarget = false;
            }
            _winAction.SetActive(true);
        }

        private void StopDrag()
        {
            // Acts only while a drag is running: it shows the dragged weight and the cursor again
            // and restores the weight's pointer handling.
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                Cursor.visible = true;
                _dragObject.gameObject.SetActive(true);

                _weights[_dragWeightIndex].PointerEnterHandler.enabled = true;
                _weights[_dragWeightIndex].Image.raycastTarget = true;

                _dragCoroutine = null;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            StopDrag();
        }
    }
}
