/*
 * Runs a hold-to-find interactive. A masked drag object follows the pointer, and each
 * InteractiveDragAndHoldArea counts as found once its enter tween completes; it then calls
 * SetFound with its index. Found flags live in State.AreasState, one 0 or 1 per area, and are
 * saved after each find. LoadState initialises every area from that array, rebuilds the found
 * counter and its "found/total" text, and starts the drag coroutine unless everything is already
 * found. While dragging, the mask hides over interface and green indicators light by distance to
 * unfound areas, and the interface state memorised after the location loads is restored in
 * OnDisable.
 */
using DG.Tweening;
using Interactives;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Interactive.DragAndHold
{
    public class InteractiveDragAndHold : InteractiveWithState<InteractiveDragAndHold.State>
    {
        public class State
        {
            public int[] AreasState;
        }

        [SerializeField] private UnityEngine.UI.Image _mask;
        [SerializeField] private Transform _dragObject;
        [SerializeField] private Transform _shadowObject;
        [SerializeField] private TextMeshProUGUI _counterText;
        [SerializeField] private InteractiveDragAndHoldArea[] _areasToHold;
        [SerializeField] private OnEnableEvent[] _onEnableEvents;

        [SerializeField] private GameObject[] _greenIndicators;
        /// <summary>
        /// Indexed in parallel with _greenIndicators: indicator i is shown when any unfound area
        /// lies closer to the drag object than the i-th distance, so this array must not be longer
        /// than _greenIndicators.
        /// </summary>
        [SerializeField] private float[] _distanceFromAreasForGreenIndicators;
        
        /// <summary>
        /// Passed to each area as its fade and scale tween duration, which is how long a trigger
        /// must stay over an area before it counts as found.
        /// </summary>
        [SerializeField] private float _waitOverZoneTime = 2f;

        private Coroutine _dragCoroutine;
        private Vector3 _shadowObjectStartPosition;

        /// <summary>
        /// Number of areas found. LoadState rebuilds it by summing AreasState, which relies on
        /// every entry being 0 or 1.
        /// </summary>
        private int _foundCounter;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!CheckWin())
                StartCoroutine(WaitForLocationLoad());
        }

        private IEnumerator WaitForLocationLoad()
        {
            // Waits until a location exists and has finished loading before touching the interface
            // panel.
            yield return new WaitWhile(() => LocationController.Current == null || LocationController.Current.IsLoading);
            InterfaceController.Instance.MemoryzeState();
            InterfaceController.Instance.ShowPanelWithButtonsRequest("", null, SetButtonMode.Additive, true);
        }

        public override List<GameObject> GetHintObject()
        {
            int indexOfNotFoundArea = System.Array.IndexOf(_state.AreasState, 0);
            if (indexOfNotFoundArea != -1)
            {
                List<GameObject> stateObjects = new List<GameObject>();
                stateObjects.Add(_areasToHold[indexOfNotFoundArea].gameObject);
                return stateObjects;
            }
            return null;
        }

        protected override State GetDefaultState()
        {
            // All areas start unfound (0).
            return new State() { AreasState = new int[_areasToHold.Length] };
        }

        protected override void LoadState()
        {
            // The shadow's position at load time is kept and reapplied on every drag step, which
            // pins it in place.
            _shadowObjectStartPosition = _shadowObject.position;
            _foundCounter = 0;
            for (int i = 0; i < _areasToHold.Length; i++)
            {
                _areasToHold[i].Init(this, i, _waitOverZoneTime);
                _areasToHold[i].SetState(_state.AreasState[i]);
                _foundCounter += _state.AreasState[i];
            }

            _counterText.text = _foundCounter + "/" + _areasToHold.Length;

            if (!CheckWin())
            {
                // No stop callback is passed, because finding happens through the area triggers
                // rather than on a drop.
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, null, DRAGTYPE.DEFAULT));
                _dragObject.gameObject.SetActive(true);
            }
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (TimeManager.Pause)
                return;
            bool isCursorOverInterface = CursorManager.Instance.IsOverInterface;
            // Over interface the drag object and mask are hidden and the system cursor is shown,
            // and leaving the interface reverses this. The activeSelf checks mean the objects are
            // only toggled when the state actually changes.
            if (isCursorOverInterface && _dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(false);
                _mask.enabled = false;
            }
            else if (!isCursorOverInterface && !_dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(true);
                _mask.enabled = true;
            }
            Cursor.visible = isCursorOverInterface;
            // The mask, not _dragObject, is moved to the pointer here.
            _mask.transform.position = DragDropHelpMethods.GetPointerPosition();
            _shadowObject.position = _shadowObjectStartPosition;
            HandleGreenIndicators();
        }

        private void HandleGreenIndicators()
        {
            bool[] showSpecialIndicator = new bool[_greenIndicators.Length];
            // Example: with distances {3, 1} and one unfound area 2 units away, indicator 0 lights
            // and indicator 1 does not. Found areas are ignored.
            for (int i = 0; i < _distanceFromAreasForGreenIndicators.Length; i++)
            {
                for (int j = 0; j < _areasToHold.Length; j++)
                {
                    if (_state.AreasState[j] == 0 && Vector2.Distance(_areasToHold[j].transform.position, _dragObject.position) < _distanceFromAreasForGreenIndicators[i])
                    {
                        showSpecialIndicator[i] = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < _greenIndicators.Length; i++)
            {
                _greenIndicators[i].SetActive(showSpecialIndicator[i]);
            }

        }

        public void SetFound(int index)
        {
            // Counter, text and state are all updated before saving, so a reload shows the same
            // progress. The matching OnEnableEvent is activated once per found area.
            _foundCounter++;
            _counterText.text = _foundCounter + "/" + _areasToHold.Length;
            _state.AreasState[index] = 1;
            _onEnableEvents[index].gameObject.SetActive(true);
            SaveState();
            if (CheckWin())
                Win();
        }

        protected override bool CheckWin()
        {
            return System.Array.IndexOf(_state.AreasState, 0) == -1;
        }

        protected override void Win()
        {
            StopDrag();
            _dragObject.gameObject.SetActive(false);
            _mask.enabled = false;
            _winAction.SetActive(true);
        }

        private void StopDrag()
        {
            // The cursor is only made visible when a drag was running, so a second call does
            // nothing.
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                _dragCoroutine = null;
                Cursor.visible = true;
            }
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            StopDrag();
            // RestoreState is skipped when no InterfaceController instance exists.
            if (InterfaceController.Instance != null)
            {
                InterfaceController.Instance.RestoreState();
            }
        }
    }
}
