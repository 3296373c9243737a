/*
 * Runs a click-in-order puzzle in which _state.NextObjectIndexToClick is the index of the object
 * expected next. A correct click disables that object's raycasts and runs its steps through
 * Executor. Only when the steps complete is the index advanced, the state saved and a win checked.
 * A wrong click runs _wrongClickSteps. LoadState replays the already-clicked objects' steps with
 * Executor.Load and leaves the rest clickable unless the puzzle is won. Init caches each object's
 * Image and runs lazily from LoadState or Win.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interactive.Butterflies
{
    [System.Serializable]
    public class ObjectToClick
    {
        public GameObject GameObject;
        public List<ActionStep> OnCorrectOrderClickSteps;
    }

    public class InteractiveButterflies : Interactives.InteractiveWithState<InteractiveButterflies.State>
    {
        public class State
        {
            public int NextObjectIndexToClick;
        }

        [SerializeField]
        private List<ActionStep> _wrongClickSteps = default;
        [SerializeField]
        private ObjectToClick[] _objectsToClick = default;

        private bool _wasInited = false;
        private Image[] _objectsImages = default;

        private void Init()
        {
            _wasInited = true;

            _objectsImages = new Image[_objectsToClick.Length];
            for (int i = 0; i < _objectsImages.Length; i++)
            {
                _objectsImages[i] = _objectsToClick[i].GameObject.GetComponent<Image>();
            }
        }


        public override List<GameObject> GetHintObject()
        {
            List<GameObject> hintObjects = new List<GameObject>();
            // The hint is the object expected next.
            hintObjects.Add(_objectsToClick[_state.NextObjectIndexToClick].GameObject);

            return hintObjects;
        }


        protected override State GetDefaultState()
        {
            return new State() { NextObjectIndexToClick = 0 };
        }

        protected override void LoadState()
        {
            if (_wasInited == false)
            {
                Init();
            }

            var isWin = CheckWin();

            for (int i = 0; i < _objectsToClick.Length; i++)
            {
                // Objects before the index were already clicked, so they are restored to their
                // finished look and made unclickable.
                if (i < _state.NextObjectIndexToClick)
                {
                    _objectsImages[i].raycastTarget = false;
                    Executor.Load(_objectsToClick[i].OnCorrectOrderClickSteps, null);
                }
                else
                {
                    // Once won, no remaining object receives clicks.
                    _objectsImages[i].raycastTarget = !isWin;
                }
            }
        }

        protected override bool CheckWin()
        {
            // Counts as won when the index reaches the object count; for example, with 3 objects
            // the puzzle is won at index 3.
            return _state.NextObjectIndexToClick == _objectsToClick.Length;
        }

        protected override void Win()
        {
            if (_wasInited == false)
            {
                Init();
            }

            foreach (Image image in _objectsImages)
            {
                image.raycastTarget = false;
            }

            _winAction.SetActive(true);
        }

        public void OnObjectClick(GameObject clickedObj)
        {
            if (_objectsToClick[_state.NextObjectIndexToClick].GameObject == clickedObj)
            {
                // Raycasts are turned off at once so this image cannot be clicked again while its
                // steps run, because the index advances only in the completion callback.
                _objectsImages[_state.NextObjectIndexToClick].raycastTarget = false;
                Executor.Execute(_objectsToClick[_state.NextObjectIndexToClick].OnCorrectOrderClickSteps, null, () =>
                {
                    _state.NextObjectIndexToClick++;
                    SaveState();

                    if (CheckWin())
                    {
                        Win();
                    }
                });
            }
            else
            {
                Executor.Execute(_wrongClickSteps, null, null);
            }
        }
    }
}
