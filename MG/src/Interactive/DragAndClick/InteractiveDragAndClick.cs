/*
 * Runs a drag puzzle in which an object follows the pointer, and releasing it over one of the
 * target colliders marks that area done. Start loads the JSON state saved under the GameObject's
 * name through SaverAdapter, or starts with every area at 0, and then disables finished areas. It
 * then either wins at once or starts the drag coroutine, while also waiting for the location to
 * load before showing the interface panel. A hit saves the state and activates that area's
 * OnEnableEvent; the win is checked when those steps report completion. Win stops dragging and
 * shows _winAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Interactive.DragAndClick
{
    public class InteractiveDragAndClickState
    {
        public int[] AreasState;
    }

    public class InteractiveDragAndClick : InteractiveManager
    {
        [SerializeField]
        private Transform _dragObject = default;
        [SerializeField]
        private Collider2D[] _areasToClick = default;
        [SerializeField]
        private OnEnableEvent[] onEnableWithWinSteps = default;

        private InteractiveDragAndClickState _state;
        private string _interactiveName;
        private Coroutine _dragCoroutine;


        public override List<GameObject> GetHintObject()
        {
            // The hint is the first area still at 0; the method returns null when every area is
            // done.
            int stateIndex = Array.IndexOf(_state.AreasState, 0);
            if (stateIndex != -1)
            {
                List<GameObject> gameObjects = new List<GameObject>();
                gameObjects.Add(_areasToClick[stateIndex].gameObject);
                return gameObjects;
            }
            else
            {
                return null;
            }
        }


        // Start is called before the first frame update
        void Start()
        {
            _state = new InteractiveDragAndClickState();
            // The save key is the object's name, so two instances with the same name share one
            // saved state.
            _interactiveName = gameObject.name;

            if (SaverAdapter.HasKey(_interactiveName))
            {
                _state = JsonConvert.DeserializeObject<InteractiveDragAndClickState>(SaverAdapter.GetString(_interactiveName));
            }
            else
            {
                _state.AreasState = new int[_areasToClick.Length];
            }

            LoadInteractiveState();

            if (CheckWin())
            {
                Win();
                // Returning here skips the drag setup, so an already won puzzle never activates
                // the drag object or its coroutine.
                return;
            }

            StartCoroutine(WaitForLocationLoad());

            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag));
            _dragObject.gameObject.SetActive(true);
        }

        IEnumerator WaitForLocationLoad()
        {
            // Waits while there is no current location or the current one is still loading.
            yield return new WaitWhile(() => LocationController.Current == null || LocationController.Current.IsLoading);

            // Pairs with RestoreState in OnDisable.
            InterfaceController.Instance.MemoryzeState();
            InterfaceController.Instance.ShowPanelWithButtonsRequest("");
        }

        private void LoadInteractiveState()
        {
            for (int i = 0; i < _areasToClick.Length; i++)
            {
                // An area marked 1 is already done, so its collider is disabled and it can no
                // longer be hit.
                _areasToClick[i].enabled = _state.AreasState[i] == 1 ? false : true;
            }
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (TimeManager.Pause)
            {
                return;
            }

            // Over the interface, the drag object is hidden and the system cursor is shown
            // instead; elsewhere the object is shown and the cursor hidden.
            if (CursorManager.Instance.IsOverInterface && _dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(false);
            }
            else if (CursorManager.Instance.IsOverInterface == false && _dragObject.gameObject.activeSelf == false)
            {
                _dragObject.gameObject.SetActive(true);
            }

            Cursor.visible = CursorManager.Instance.IsOverInterface;
            _dragObject.position = DragDropHelpMethods.GetPointerPosition();
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            List<Collider2D> colliders = new List<Collider2D>();
            // Collects every collider overlapping the drag object. The first one that is a target
            // area is taken, and the return limits each release to one area.
            _dragObject.GetComponent<Collider2D>().OverlapCollider(new ContactFilter2D().NoFilter(), colliders);
            foreach (Collider2D collider in colliders)
            {
                int areaIndex = Array.IndexOf(_areasToClick, collider);

                if (areaIndex != -1)
                {
                    _areasToClick[areaIndex].enabled = false;

                    _state.AreasState[areaIndex] = 1;
                    Action onStepsComplete = null;
                    // Declared as null first so the handler can unsubscribe itself from inside its
                    // own body, which makes it run once.
                    onStepsComplete = delegate
                    {
                        onEnableWithWinSteps[areaIndex].OnEnableEventComplete -= onStepsComplete;
                        if (CheckWin())
                        {
                            Win();
                        }
                    };
                    onEnableWithWinSteps[areaIndex].OnEnableEventComplete += onStepsComplete;
                    onEnableWithWinSteps[areaIndex].gameObject.SetActive(true);

                    // Saves immediately, before the steps finish, so a reload already counts this
                    // area as done.
                    SaveState();
                    return;
                }
            }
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
            StopDrag();
            _winAction.SetActive(true);
        }

        private void StopDrag()
        {
            // The null check lets StopDrag run more than once. The cursor is restored only when a
            // drag coroutine was actually running.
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
            // InterfaceController.Instance may be null by the time the object is disabled, so
            // RestoreState is called only when it exists.
            if (InterfaceController.Instance != null)
            {
                InterfaceController.Instance.RestoreState();
            }
        }
    }
}
