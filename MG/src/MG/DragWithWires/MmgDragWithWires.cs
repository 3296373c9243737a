/*
 * Runs a puzzle stage in which dots are picked up with one press and dropped with the next onto
 * drop zones, and the stage is won when the zone list matches _winState element by element. Init
 * subscribes to each dot's events. A press starts the DragDot coroutine, which makes the dot
 * follow the pointer and picks a zone on release. It can also swap out the dot already on that
 * zone, then slides the dot home and raises state and completion events. _positions holds each
 * dot's zone and mirrors State.Positions, which stores the same zones as indexes into
 * _allDropZones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.DragWithWires
{
    #region State
    public class MmgDragWithWires : AMgStageController<MmgDragWithWires.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One entry per dot, in _dots order, giving the index in _allDropZones of the zone
            /// that dot occupies; GetZonesIndexes writes -1 for a zone missing from that array.
            /// </summary>
            public int[] Positions;
        }
        #endregion

        #region Variables
        /// <summary>
        /// World-space distance under which a released dot is accepted by a zone; the test is
        /// strict, so a zone exactly 30 units away is rejected.
        /// </summary>
        [SerializeField]
        private int _distanceToDrop = 30;

        /// <summary>
        /// Parallel arrays indexed by dot: _dots[i] uses _dropZonesForEveryDot[i] as its candidate
        /// zones, _dotWinObjects[i] as its success marker, and _defaultState[i] and _winState[i] as
        /// its start and target zones.
        /// </summary>
        [SerializeField]
        private MmgDragWithWiresDot[] _dots;
        [SerializeField]
        private DropZones[] _dropZonesForEveryDot;
        [SerializeField]
        private Transform[] _allDropZones;
        [SerializeField]
        private MmgDragWithWiresLine[] _lines;
        [SerializeField]
        private GameObject[] _dotWinObjects;
        /// <summary>
        /// When set, a dot may land on an occupied zone and the occupant is moved out and picked up
        /// in its place; when clear, occupied zones are skipped.
        /// </summary>
        [SerializeField]
        private bool _isSwapMode;

        [SerializeField]
        private Transform[] _defaultState;
        [SerializeField]
        private Transform[] _winState;

        [SerializeField]
        private Transform _topLeftCorner;
        [SerializeField]
        private Transform _bottomRightCorner;

        [SerializeField]
        private AudioClip _startDragDotAudio;
        [SerializeField]
        private AudioClip _dropDotAudio;

        /// <summary>
        /// World position of the zone the carried dot left; during a chain of swaps it keeps the
        /// first dot's origin, because OnStartDrag records it only while _isSwapping is false.
        /// </summary>
        private Vector3 _emptyZone;
        private Transform[] _positions;
        private bool _isSwapping;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        
        #endregion

        #region MyMethods
        public override void Init()
        {
            foreach (MmgDragWithWiresLine line in _lines)
            {
                line.UpdateLine(false);
            }
            foreach (MmgDragWithWiresDot dot in _dots)
            {
                dot.OnDrop += OnDrop;
                dot.OnStartDrag += OnStartDrag;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State { Positions = GetZonesIndexes(_defaultState) };
        }

        /// <summary>
        /// Hiding animates every dot back to its default zone before calling onComplete; showing
        /// completes at once.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                StartCoroutine(SkipReset(false, ()=> onComplete?.Invoke()));
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        
        public override void UpdateState(State state)
        {
            _state = state;
            // Rebuilds the zone list from the saved indexes, so every index must be valid for
            // _allDropZones.
            _positions = new Transform[_state.Positions.Length];
            Array.Copy(Array.ConvertAll(_state.Positions, posIndex => _allDropZones[posIndex]), _positions, _positions.Length);
            for (int i = 0; i < _positions.Length; i++)
            {
                // Dots snap to their zones without animation, and each win marker shows whether
                // that dot is on its target zone.
                _dots[i].transform.localPosition = _positions[i].localPosition;
                _dotWinObjects[i].SetActive(_positions[i] == _winState[i]);
            }
        }

        public override IEnumerator Skip(bool isChained)
        {
            yield return StartCoroutine(SkipReset(true));

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Serves both skip (isSkip true) and reset to default (false), handling dots in order and
        /// waiting for each 0.4 second DOMove tween. As a result, dots move one at a time, and a
        /// dot already in place costs one frame.
        /// </summary>
        private IEnumerator SkipReset(bool isSkip, Action onComplete = null)
        {
            for (int i = 0; i < _state.Positions.Length; i++)
            {
                foreach (MmgDragWithWiresLine line in _dots[i].Lines)
                {
                    line.UpdateLine(true);
                }
                // && binds tighter than ||, so this reads (skip and already on win zone) or (reset
                // and already on default zone).
                if (isSkip && _positions[i] == _winState[i] || !isSkip && _positions[i] == _defaultState[i])
                {
                    yield return null;
                    continue;
                }
                _positions[i] = isSkip ? _winState[i] : _defaultState[i];
                yield return _dots[i].transform.DOMove(isSkip ? _winState[i].position : _defaultState[i].position, 0.4f).WaitForCompletion();
            }
            
            onComplete?.Invoke();
        }
        public override bool CheckWin()
        {
            // Compares zone references in order, length included; false until UpdateState has
            // filled _positions.
            return _positions != null && _positions.SequenceEqual(_winState);
        }

        private void OnStartDrag(MmgDragWithWiresDot dot)
        {
            if (!_isSwapping)
            {
                _emptyZone = _positions[Array.IndexOf(_dots, dot)].position;
            }

            if (_startDragDotAudio)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragDotAudio);
            }
            
            // Other dots stop receiving raycasts so no second dot can be picked up mid-drag; the
            // carried dot keeps its raycast so the next press on it drops it.
            EnableDots(false, dot);
            StartCoroutine(DragDot(dot));
        }

        private void OnDrop(MmgDragWithWiresDot dot)
        {
            if (_dropDotAudio)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropDotAudio);
            }

            LockController.Instance.Lock(this);
        }

        private IEnumerator DragDot(MmgDragWithWiresDot dot)
        {
            foreach (MmgDragWithWiresLine line in dot.Lines)
            {
                line.UpdateLine(true);
            }
            
            // Follows the pointer until the dot's second press clears IsDragging, or until the
            // pointer leaves the corner rectangle, which locks input and ends the drag at the
            // current spot.
            while (dot.IsDragging)
            {
                dot.transform.position = DragDropHelpMethods.GetPointerPosition();

                if (!IsMouseInsideZZ())
                {
                    LockController.Instance.Lock(this);
                    dot.IsDragging = false;
                    break;
                }

                yield return null;
            }

            int dotId = Array.IndexOf(_dots, dot);
            // GetDropZone falls back to the dot's current zone, so a drop far from every candidate
            // returns the dot to where it was picked up.
            Transform zone = GetDropZone(dotId);
            bool isBusy = false;
            // The dot already recorded on the chosen zone, -1 if none, or dotId itself when the
            // dot returns to its own zone.
            int occupyingDot = Array.IndexOf(_positions, zone);
            if (_isSwapMode && occupyingDot != -1 && occupyingDot != dotId)
            {
                _isSwapping = true;
                isBusy = true;
                if (_positions[occupyingDot] == _winState[occupyingDot])
                {
                    _dotWinObjects[occupyingDot].SetActive(false);
                }
                // Moves the displaced dot's record to the zone at _emptyZone, matched by position;
                // the dot itself is only picked up later through StartStopDrag.
                for (int i = 0; i < _allDropZones.Length; i++)
                {
                    if (DragDropHelpMethods.AreVectorsEqual(_allDropZones[i].position, _emptyZone))
                    {
                        _positions[occupyingDot] = _allDropZones[i];
                    }
                }
                _state.Positions = GetZonesIndexes(_positions);
                
            }
            else
            {
                _isSwapping = false;
            }
            
            
            _positions[dotId] = zone;
            _state.Positions = GetZonesIndexes(_positions);
            Vector2 destination = zone.position;
            // Slides at 500 units per second, so a zone 100 units away takes 0.2 s, about 12
            // frames at 60 fps. The final assignment removes any leftover from the helper's
            // equality test and sets z to 0.
            while (!DragDropHelpMethods.AreVectorsEqual(dot.transform.position, destination))
            {
                dot.transform.position = Vector2.MoveTowards(dot.transform.position, destination, 500f * Time.deltaTime);
                
                yield return null;
            }
            dot.transform.position = destination;
            foreach (MmgDragWithWiresLine line in dot.Lines)
            {
                line.UpdateLine(false);
            }
            
            EnableDots(true);

            if (_positions[dotId] == _winState[dotId])
            {
                _dotWinObjects[dotId].SetActive(true);
            }
            else
            {
                _dotWinObjects[dotId].SetActive(false);
            }

            
            // Unlocking first means the displaced dot's new drag and any completion handlers run
            // with input free.
            LockController.Instance.UnLock(this);

            if (_isSwapMode && isBusy)
            {
                // The displaced dot is picked up as if pressed and now follows the pointer,
                // repeating this flow on its drop; the win is checked only after a drop that does
                // not swap.
                _dots[occupyingDot].StartStopDrag();
            }
            else if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
            OnStateUpdate?.Invoke(_state);
        }

        private void EnableDots(bool toEnable, MmgDragWithWiresDot current = null)
        {
            foreach (MmgDragWithWiresDot dot in _dots)
            {
                if (current == null || dot != current)
                {
                    dot.GetComponent<Image>().raycastTarget = toEnable;
                }
            }
        }

        /// <summary>
        /// Strict bounds test with y growing upwards: with corners at (0,100) and (200,0), a
        /// pointer at (50,50) is inside and one at (200,50) is outside.
        /// </summary>
        public bool IsMouseInsideZZ()
        {
            Vector2 position = DragDropHelpMethods.GetPointerPosition();
            Vector2 topLeftCorner = _topLeftCorner.position;
            Vector2 bottomRightCorner = _bottomRightCorner.position;
            return position.x > topLeftCorner.x
            && position.x < bottomRightCorner.x
            && position.y < topLeftCorner.y
            && position.y > bottomRightCorner.y;
        }

        /// <summary>
        /// Returns the first candidate, in list order, within _distanceToDrop of the dot's current
        /// position, skipping occupied zones unless swap mode is on. For example, a dot released at
        /// (100,100) accepts a zone at (120,100), 20 units away.
        /// </summary>
        private Transform GetDropZone(int dotId)
        {
            foreach (Transform zone in _dropZonesForEveryDot[dotId].DropZonesT)
            {
                bool isBusy = _positions.Contains(zone);
                if (_isSwapMode || (!_isSwapMode && !isBusy))
                {
                    if (Vector2.Distance(_dots[dotId].transform.position, zone.position) < _distanceToDrop)
                    {
                        return zone;
                    }
                }

            }
            return _positions[dotId];
        }

        private int[] GetZonesIndexes(Transform[] zones)
        {
            int[] indexes = new int[zones.Length];
            
            for (int i = 0; i < zones.Length; i++)
            {
                int index = Array.IndexOf(_allDropZones, zones[i]);
                indexes[i] = index;
            }
            return indexes;
        }
        
        #endregion
        /// <summary>
        /// Wraps a list so the Inspector can hold one list of candidate zones per dot, since Unity
        /// does not serialize nested collections.
        /// </summary>
        [Serializable]
        public class DropZones
        {
            public List<Transform> DropZonesT;
        }
    }
}
