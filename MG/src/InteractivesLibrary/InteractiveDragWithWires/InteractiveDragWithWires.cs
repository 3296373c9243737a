/*
 * Runs a wire-connection puzzle in which each dot is dragged, one click to pick up and one to
 * drop, onto one of its allowed drop zones. The saved state stores, per dot, an index into
 * _allDropZones, and _positions mirrors it as Transforms; _dots, _dropZonesForEveryDot,
 * _dotWinObjects, _defaultState and _winState are all parallel arrays indexed by dot. A dot's
 * start-drag event launches the DragDot coroutine, which follows the pointer, snaps to a zone,
 * updates and saves the state, and moves the dot there. In swap mode, dropping onto an occupied
 * zone sends the displaced dot to the vacated zone and starts dragging it next.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Interactives;
using UnityEngine;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveDragWithWires
{
    public class InteractiveDragWithWires : InteractiveWithState<InteractiveDragWithWires.State>
    {
        [SerializeField]
        private int _distanceToDrop = 30;
        [SerializeField]
        private InteractiveDragWithWiresDot[] _dots;
        [SerializeField]
        private DropZones[] _dropZonesForEveryDot;
        [SerializeField]
        private Transform[] _allDropZones;
        [SerializeField]
        private InteractiveDragWithWiresLine[] _lines;
        [SerializeField]
        private GameObject[] _dotWinObjects;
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
        /// World position of the zone the dragged dot left. It is kept across a swap chain so that
        /// each displaced dot is sent to that same vacated zone.
        /// </summary>
        private Vector3 _emptyZone;
        private Transform[] _positions;
        private bool _isSwapping;
        
        protected override State GetDefaultState()
        {
            return new State
            {
                Positions = GetZonesIndexes(_defaultState),
            };
        }
        
        /// <summary>
        /// Returns the dot with the highest index whose zone differs from its win zone, plus that
        /// win zone. If every dot matches, it falls back to dot 0 and _winState[0].
        /// </summary>
        public override List<GameObject> GetHintObject()
        {
            // Найдем любую точку, где игрок неправильно перетащил.
            int i = 0;
            Transform target = _winState[0];
            
            for (int j = 0; j < _positions.Length; j++)
            {
                if (_positions[j] != _winState[j])
                {
                    i = j;
                    target = _winState[j];
                }
            }
            
            return new List<GameObject>
            {
                _dots[i].gameObject,
                target.gameObject,
            };
        }

        protected override void LoadState()
        {
            // Turns the stored zone indexes back into Transforms. An index of -1, from a zone
            // missing in _allDropZones, would fail here.
            _positions = new Transform[_state.Positions.Length];
            System.Array.Copy(System.Array.ConvertAll(_state.Positions, (posIndex) => _allDropZones[posIndex]), _positions, _positions.Length);

            for (int i = 0; i < _positions.Length; i++)
            {
                _dots[i].transform.localPosition = _positions[i].localPosition;
                _dotWinObjects[i].SetActive(_positions[i] == _winState[i]);
            }
        }

        protected override bool CheckWin()
        {
            // Returns false before LoadState has filled _positions. Otherwise it needs every dot,
            // in order, to sit in exactly its win zone.
            return _positions != null && _positions.SequenceEqual(_winState);
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
        }

        private void Start()
        {
            foreach (var item in _lines)
            {
                item.UpdateLine(false);
            }

            foreach (var item in _dots)
            {
                item.OnDrop += OnDrop;
                item.OnStartDrag += OnStartDrag;
            }

            // Covers a loaded state that is already solved.
            if (CheckWin())
            {
                Win();
            }
        }

        private void OnStartDrag(InteractiveDragWithWiresDot dot)
        {
            if (!_isSwapping)
            {
                // Skipped while a swap chain is running, because the displaced dot's recorded zone
                // is already the vacated one.
                _emptyZone = _positions[System.Array.IndexOf(_dots, dot)].position;
            }

            if (_startDragDotAudio)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragDotAudio);
            }
            
            // Only the dragged dot keeps raycasts, so the next click can only drop it.
            EnableDots(false, dot);
            StartCoroutine(DragDot(dot));
        }

        private void OnDrop(InteractiveDragWithWiresDot dot)
        {
            if (_dropDotAudio)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropDotAudio);
            }
            LockController.Instance.Lock(this);
        }

        private IEnumerator DragDot(InteractiveDragWithWiresDot dot)
        {
            foreach (var line in dot.Lines)
            {
                line.UpdateLine(true);
            }

            while (dot.IsDragging)
            {
                dot.transform.position = DragDropHelpMethods.GetPointerPosition();

                // Leaving the area ends the drag here without raising OnDrop. The lock is taken
                // directly instead.
                if (!IsMouseInsideZZ())
                {
                    LockController.Instance.Lock(this);
                    dot.IsDragging = false;
                    break;
                }

                yield return null;
            }

            int dotId = System.Array.IndexOf(_dots, dot);
            var dropZone = GetDropZone(dotId);

            bool isBusy = false;
            int occupyingDot = System.Array.IndexOf(_positions, dropZone);
            // A swap happens only in swap mode, and only when another dot holds the chosen zone.
            // Re-dropping on its own zone falls through as a normal drop.
            if (_isSwapMode && occupyingDot != -1 && occupyingDot != dotId)
            {
                _isSwapping = true;
                isBusy = true;

                // Если точка была в нужном положении - убираем win обьект
                if (_positions[occupyingDot] == _winState[occupyingDot])
                {
                    _dotWinObjects[occupyingDot].SetActive(false);
                }

                // Moves the displaced dot's record to the zone whose position matches _emptyZone.
                // If no zone matches, its record is left unchanged.
                for (int i = 0; i < _allDropZones.Length; i++)
                {
                    if (DragDropHelpMethods.AreVectorsEqual(_allDropZones[i].position,_emptyZone))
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

            _positions[dotId] = dropZone;
            _state.Positions = GetZonesIndexes(_positions);
            
            var destination = (Vector2)dropZone.position;
            while (!DragDropHelpMethods.AreVectorsEqual(dot.transform.position, destination))
            {
                // Moves at 500 world units per second. The snap afterwards lands the dot exactly
                // on the zone.
                dot.transform.position = Vector2.MoveTowards(dot.transform.position, destination, 500 * Time.deltaTime);
                yield return null;
            }
            dot.transform.position = destination;

            foreach (var line in dot.Lines)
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

            LockController.Instance.UnLock(this);
            
            // In a swap, the displaced dot is picked up straight away and the win check waits
            // until that chain ends. The state is saved in either case.
            if (_isSwapMode & isBusy)
            {
                _dots[occupyingDot].StartStopDrag();
            }
            else if (CheckWin())
            {
                Win();
            }

            SaveState();
        }

        private void EnableDots(bool toEnable, InteractiveDragWithWiresDot current = null)
        {
           foreach (var item in _dots)
           {
               if (current == null || item != current)
               {
                   item.GetComponent<Image>().raycastTarget = toEnable;
               }
           }
        }
        
        public bool IsMouseInsideZZ()
        {
            Vector2 mousePosition = DragDropHelpMethods.GetPointerPosition();
            Vector2 minCorner = _topLeftCorner.position;
            Vector2 maxCorner = _bottomRightCorner.position;
            
            // The top-left corner gives the minimum x and maximum y. The comparisons are strict,
            // so a pointer exactly on an edge counts as outside.
            return mousePosition.x > minCorner.x && mousePosition.x < maxCorner.x &&
                   mousePosition.y < minCorner.y && mousePosition.y > maxCorner.y;
        }

        /// <summary>
        /// Picks the first allowed zone for this dot within _distanceToDrop of the dot, in list
        /// order. Outside swap mode, occupied zones are skipped. If nothing qualifies, the dot
        /// returns to its current zone.
        /// </summary>
        private Transform GetDropZone(int dotId)
        {
            foreach (var zone in _dropZonesForEveryDot[dotId].DropZonesT)
            {
                bool zoneBusy = _positions.Contains(zone);

                if (_isSwapMode || !zoneBusy)
                {
                    if (Vector2.Distance(_dots[dotId].transform.position, zone.position) < _distanceToDrop)
                    {
                        return zone;
                    }
                }
            }

            return _positions[dotId];
        }

        /// <summary>
        /// Zones not found in _allDropZones give -1.
        /// </summary>
        private int[] GetZonesIndexes(Transform[] zones)
        {
            int[] result = new int[zones.Length];

            for (int i = 0; i < zones.Length; i++)
            {
                result[i] = System.Array.IndexOf(_allDropZones, zones[i]);
            }

            return result;
        }
        
        public class State
        {
            public int[] Positions;
        }

        /// <summary>
        /// Holds the list of zones that one dot may be dropped into.
        /// </summary>
        [System.Serializable]
        public class DropZones
        {
            public List<Transform> DropZonesT;
        }
    }
}
