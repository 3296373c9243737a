/*
 * Pans a root object with two sliders, one per axis, and marks each searched pair as found when
 * its two transforms come within a set distance, switching that pair's activate and deactivate
 * lists. Init wires slider value changes to a local reposition and a pointer-up helper to a
 * reposition plus the base refresh of inputs and locked-task indication. Hint requests move both
 * sliders so the pair's gap is cancelled, animate the root there, and return the pair's first
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem
{
    public class HOMapDoubleSliders : HOPagesBase
    {
        [SerializeField]
        private GameObject _rootObject;
        [SerializeField]
        private Slider _sliderHorizontal;
        [SerializeField]
        private Slider _sliderVertical;

        /// <summary>
        /// Local distance the root moves per unit of slider value; a horizontal value of 0.5 gives
        /// an x offset of 683.
        /// </summary>
        [SerializeField]
        private float _horizontalMovement = 1366f;
        [SerializeField]
        private float _verticalMovement = 768f;

        // Searched
        [SerializeField]
        public SearchedObject[] SearchedObjects;
        /// <summary>
        /// World-space gap below which a pair counts as aligned.
        /// </summary>
        [SerializeField]
        private float _completeDistance = 25f;

        private float _sliderHorizontalValue;
        private float _sliderVerticalValue;

        public override void Init()
        {
            // Awake in the base calls Init, so this flag stops listeners and helper components
            // from being added twice.
            if (isInited)
            {
                return;
            }
            isInited = true;

            base.Init();

            // Get Values
            _sliderHorizontalValue = _sliderHorizontal.value;
            _sliderHorizontal.onValueChanged.AddListener(OnSliderValueChanged);
            // Releasing a slider runs the fuller refresh that plain value changes skip.
            _sliderHorizontal.gameObject.AddComponent<HOSliderPointerUp>().OnPointerUpAction += () =>
            {
                OnSliderPointerUp();
            };

            _sliderVerticalValue = _sliderVertical.value;
            _sliderVertical.onValueChanged.AddListener(OnSliderValueChanged);
            _sliderVertical.gameObject.AddComponent<HOSliderPointerUp>().OnPointerUpAction += () =>
            {
                OnSliderPointerUp();
            };

            for (int i = 0; i < SearchedObjects.Length; i++)
            {
                SearchedObjects[i].Object1.gameObject.AddComponent<OnHOSpriteForceFoundClickEvent>();
                SearchedObjects[i].Object2.gameObject.AddComponent<OnHOSpriteForceFoundClickEvent>();
            }

            // Places the root at the sliders' starting values at once and sets pair states,
            // without the base refresh.
            UpdatePage(false);
        }

        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            for (int i = 0; i < SearchedObjects.Length; i++)
            {
                bool containsObject = false;
                for (int j = 0; j < findObjects.Count; j++)
                {
                    // Objects are matched against the pair's activate list, not the pair
                    // transforms.
                    if (SearchedObjects[i].ActivateObjects.Contains(findObjects[j]))
                    {
                        containsObject = true;
                    }
                }

                if (containsObject)
                {
                    Vector3 endPosObj1 = SearchedObjects[i].Object1.position;
                    Vector3 endPosObj2 = SearchedObjects[i].Object2.position;

                    Vector3 difAdds = endPosObj2 - endPosObj1;

                    // The value is shifted by the pair's world gap over the movement scale, so the
                    // root moves by minus that gap; an x gap of 136.6 lowers the horizontal value
                    // by 0.1. SetValueWithoutNotify keeps OnSliderValueChanged from firing,
                    // leaving the animated update as the only one.
                    _sliderHorizontal.SetValueWithoutNotify(_sliderHorizontal.value - difAdds.x / _horizontalMovement);
                    _sliderVertical.SetValueWithoutNotify(_sliderVertical.value - difAdds.y / _verticalMovement);

                    UpdatePage(true);

                    // Only the first matching pair is used and its hint is Object1 alone; null is
                    // returned when no pair matches.
                    List<List<GameObject>> open = new List<List<GameObject>>();
                    open.Add(new List<GameObject>() { SearchedObjects[i].Object1.gameObject });
                    return open;
                }
            }

            return null;
        }

        protected override void UpdatePage(bool isWithAnimation)
        {
            _sliderHorizontalValue = _sliderHorizontal.value;
            _sliderVerticalValue = _sliderVertical.value;

            Vector3 endPos = new Vector3(
                _sliderHorizontalValue * _horizontalMovement,
                _sliderVerticalValue * _verticalMovement,
                0
                );

            if (isWithAnimation)
            {
                // Input stays locked for the 0.1 s tween; on completion it unlocks, updates pairs
                // and runs the base refresh.
                LockController.Instance.Lock(this);
                _rootObject.transform.DOLocalMove(endPos, 0.1f).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                    UpdateSearchedObjects();
                    base.UpdatePage(false);
                });
            }
            else
            {
                // This path skips the base refresh; callers that need it, such as pointer-up, call
                // it themselves.
                _rootObject.transform.localPosition = endPos;
                UpdateSearchedObjects();
            }
        }

        private void UpdateSearchedObjects()
        {
            for (int i = 0; i < SearchedObjects.Length; i++)
            {
                // Measured after the root has moved, so the gap reflects the new slider values.
                bool isDistanceSmaller = (SearchedObjects[i].Object2.position - SearchedObjects[i].Object1.position).magnitude < _completeDistance;

                for (int j = 0; j < SearchedObjects[i].ActivateObjects.Length; j++)
                {
                    SearchedObjects[i].ActivateObjects[j].SetActive(isDistanceSmaller);
                }

                for (int j = 0; j < SearchedObjects[i].DeactivateObjects.Length; j++)
                {
                    // Deactivate objects always get the opposite state of activate objects.
                    SearchedObjects[i].DeactivateObjects[j].SetActive(!isDistanceSmaller);
                }
            }
        }

        void OnSliderValueChanged(float value)
        {
            // Runs on every drag step, so the base refresh is left to pointer-up.
            UpdatePage(false);
        }

        void OnSliderPointerUp()
        {
            UpdatePage(false);
            base.UpdatePage(false);
        }

        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            for (int i = 0; i < SearchedObjects.Length; i++)
            {
                bool containsObject = false;
                for (int j = 0; j < gameObjects.Count; j++)
                {
                    if (SearchedObjects[i].ActivateObjects.Contains(gameObjects[j]))
                    {
                        containsObject = true;
                    }
                }

                if (containsObject)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            // With no separate pages, the current-page check is the same as the any-page check.
            return IsAnyPageHasAnyOfObject(gameObjects);
        }

        [System.Serializable]
        public class SearchedObject
        {
            public Transform Object1;
            public Transform Object2;
            public GameObject[] ActivateObjects;
            public GameObject[] DeactivateObjects;
        }
    }
}
