/*
 * Lets the player move a follower object with the pointer while over a backscreen and drop it on
 * click areas. Each area it lands on is disabled, set to 1 in an int array, saved as JSON under
 * the GameObject's name, and has its matching OnEnableEvent activated. Start restores that array
 * from SaverAdapter or makes a zeroed one sized to _areasToClick, syncs the colliders and may win
 * at once. OnEnterOnBackscreen starts the drag coroutine with UpdateObjectPosition and
 * CheckStopDrag as callbacks, and OnExitFromBackscreen stops it. The win check runs again when an
 * activated event reports completion, and Win hides the backscreen and shows _winAction.
 */
using System;
using System.Collections.Generic;
using Interactives;
using Newtonsoft.Json;
using UnityEngine;

namespace Interactive.DragAndClickDeprecated
{
    /// <summary>
    /// Saved state: AreasState has one entry per click area, indexed like _areasToClick, where 0
    /// means not yet hit and 1 means hit.
    /// </summary>
    public class InteractiveDragAndClickState
    {
        public int[] AreasState;
    }

    [Obsolete]
    public class InteractiveDragAndClickDeprecated : InteractiveManager
    {
        [SerializeField] private Transform _dragObject;
        [SerializeField] private GameObject _dragBackscreen;
        [SerializeField] private Collider2D[] _areasToClick;
        /// <summary>
        /// Indexed in parallel with _areasToClick: the entry at an area's index is activated when
        /// that area is hit, so it needs at least as many entries.
        /// </summary>
        [SerializeField] private OnEnableEvent[] onEnableWithWinSteps;

        private InteractiveDragAndClickState _state;
        /// <summary>
        /// Save key taken from gameObject.name in Start, so two objects with the same name share
        /// one saved state.
        /// </summary>
        private string _interactiveName;

        private Coroutine _dragCoroutine;

        /// <summary>
        /// Points the hint at the first area whose state is still 0; for states {1,0,0} that is
        /// area 1. Returns null once every area is done.
        /// </summary>
        public override List<GameObject> GetHintObject()
        {
            int indexOfNotClickedArea = Array.IndexOf(_state.AreasState, 0);
            if (indexOfNotClickedArea != -1)
            {
                List<GameObject> stateObjects = new List<GameObject>();
                stateObjects.Add(_areasToClick[indexOfNotClickedArea].gameObject);
                return stateObjects;
            }
            return null;
        }

        private void Start()
        {
            _state = new InteractiveDragAndClickState();
            _interactiveName = gameObject.name;
            // Loaded JSON replaces the fresh state, and its AreasState must be as long as
            // _areasToClick because LoadInteractiveState indexes it per area.
            if (SaverAdapter.HasKey(_interactiveName))
                _state = JsonConvert.DeserializeObject<InteractiveDragAndClickState>(SaverAdapter.GetString(_interactiveName));
            else
                _state.AreasState = new int[_areasToClick.Length];

            LoadInteractiveState();
            if (CheckWin())
                Win();
        }

        private void LoadInteractiveState()
        {
            for (int i = 0; i < _areasToClick.Length; i++)
            {
                // An area with state 1 keeps its collider off, so the drag object can no longer
                // overlap it.
                _areasToClick[i].enabled = _state.AreasState[i] != 1;
            }
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            Cursor.visible = false;
            _dragObject.position = DragDropHelpMethods.GetPointerPosition();

        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            List<Collider2D> cols = new List<Collider2D>();
            ContactFilter2D filter2D = new ContactFilter2D();
            // Collects every collider overlapping the drag object's collider with no filtering;
            // only colliders that are entries of _areasToClick count.
            _dragObject.GetComponent<Collider2D>().OverlapCollider(filter2D.NoFilter(), cols);
            foreach (var col in cols)
            {
                int areaIndex = Array.IndexOf(_areasToClick, col);
                if (areaIndex != -1)
                {
                    _areasToClick[areaIndex].enabled = false;
                    _state.AreasState[areaIndex] = 1;
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe after its first call.
                    Action onEventComplete = null;
                    onEventComplete = () =>
                    {
                        onEnableWithWinSteps[areaIndex].OnEnableEventComplete -= onEventComplete;
                        if (CheckWin())
                            Win();
                    };
                    onEnableWithWinSteps[areaIndex].OnEnableEventComplete += onEventComplete;
                    onEnableWithWinSteps[areaIndex].gameObject.SetActive(true);
                    SaveState();
                    // Only the first matching area is handled per drop.
                    return;
                }
            }
        }

        public void OnExitFromBackscreen()
        {
            // The null check lets this run when no drag is active, since Win calls it
            // unconditionally.
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                _dragCoroutine = null;
            }
            Cursor.visible = true;
            _dragObject.gameObject.SetActive(false);
        }
        public void OnEnterOnBackscreen()
        {
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag, DRAGTYPE.DEFAULT));
            _dragObject.gameObject.SetActive(true);
        }

        private void SaveState()
        {
            SaverAdapter.SetString(_interactiveName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }

        private bool CheckWin()
        {
            return Array.IndexOf(_state.AreasState, 0) == -1;
        }

        private void Win()
        {
            _dragBackscreen.SetActive(false);
            OnExitFromBackscreen();
            _winAction.SetActive(true);
        }
    }
}
