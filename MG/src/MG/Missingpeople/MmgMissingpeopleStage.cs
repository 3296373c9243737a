/*
 * Runs a slider puzzle in which two sliders shift a moving layer horizontally and vertically. When
 * a slider is released, each unfound item whose world position lies within _completeDistance of
 * its target is marked found. State is one bool per item, and found items fade their item images
 * to alpha 0 and their complete images to 1. Each newly found item plays a random hide sound and
 * raises OnStateUpdate. After every check pass, a fully found set raises OnStageCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Missingpeople
{
    public class MmgMissingpeopleStage : AMgStageController<MmgMissingpeopleStage.State>
    {
        /// <summary>
        /// Entry i belongs to _items[i], and true means that item has been found.
        /// </summary>
        public class State : IMgStageState
        {
            public bool[] MissingpeopleState;
        }

        [Serializable]
        public class Item
        {
            public GameObject ItemGameObject;
            public Transform TargetPlace;
            public GameObject CompleteGameObject;
        }

        /// <summary>
        /// The slider value times the movement gives the anchored offset, so a horizontal value of
        /// 0.4 with 500 puts the layer at x = 200.
        /// </summary>
        [SerializeField] private float _horizontalMovement = 500;
        [SerializeField] private float _verticalMovement = 500;
        /// <summary>
        /// Compared against the world-space distance between the item and its target place.
        /// </summary>
        [SerializeField] private float _completeDistance = 50;
        [SerializeField] private float _hideAnimationTime = 0.2f;
        [SerializeField] private List<Item> _items;
        [SerializeField] private RectTransform _movingLayer;
        [SerializeField] private Slider _sliderHorizontal;
        [SerializeField] private Slider _sliderVertical;
        [SerializeField] private AudioClip[] _hideSounds;

        private float _sliderHorizontalValue;
        private float _sliderVerticalValue;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageFailed = delegate { };

        public override event Action OnStageCompleted;

        public override void BeginStage(Action onComplete)
        {
            for (int i = 0; i < _items.Count; i++)
                UpdateItem(i);
            base.BeginStage(onComplete);
        }

        public override bool CheckWin()
        {
            bool result = true;
            // An empty array counts as a win, because the loop never sets result to false.
            for (int i = 0; i < _state.MissingpeopleState.Length; i++)
            {
                if (!_state.MissingpeopleState[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public override IMgStageState GetDefaultState()
        {
            var newState = new State();
            // The length follows _items.Count, so CheckItems and UpdateItem can index both
            // collections with the same i.
            newState.MissingpeopleState = new bool[_items.Count];
            for (int i = 0; i < newState.MissingpeopleState.Length; i++)
                newState.MissingpeopleState[i] = false;
            return newState;
        }

        public override void Init()
        {
            _sliderHorizontalValue = _sliderHorizontal.value;
            _sliderHorizontal.onValueChanged.AddListener(OnSliderHorizontalValueChanged);
            // A relay component added at runtime reports the pointer release, so items are checked
            // when a slider is let go rather than on every value change.
            _sliderHorizontal.gameObject.AddComponent<MmgMissingpeopleSliderPointerUp>().OnPointerUpAction += () => OnSliderPointerUp();
            _sliderVerticalValue = _sliderVertical.value;
            _sliderVertical.onValueChanged.AddListener(OnSliderVerticalValueChanged);
            _sliderVertical.gameObject.AddComponent<MmgMissingpeopleSliderPointerUp>().OnPointerUpAction += () => OnSliderPointerUp();
            // Places the layer from the current slider values without animating.
            UpdateMovingLayer(false);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Hiding needs no work here, so onComplete runs at once.
            if (isVisible == false)
            {
                onComplete?.Invoke();
                return;
            }

            for (int i = 0; i < _items.Count; i++)
                UpdateItem(i, true);

            // Setting a slider to 0 fires onValueChanged, which snaps the layer to its new offset.
            // Restoring the saved position first makes UpdateMovingLayer(true) tween from where
            // the layer was to the zero offset.
            var saveAnchoredPosition = _movingLayer.anchoredPosition3D;

            _sliderHorizontal.value = 0;
            _sliderVertical.value = 0;

            _movingLayer.anchoredPosition3D = saveAnchoredPosition;
            UpdateMovingLayer(true);

            // onComplete waits one _hideAnimationTime, the same length as the fades and the layer
            // tween.
            ProgramAnimationsManager.StartTimer(_hideAnimationTime, onComplete);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Marks every item found and reports the state before the fade. Input stays locked
            // until the fade ends, and completion is raised afterwards.
            for (int i = 0; i < _state.MissingpeopleState.Length; i++)
                _state.MissingpeopleState[i] = true;
            OnStateUpdate?.Invoke(_state);

            LockController.Instance.Lock(this);
            for (int i = 0; i < _state.MissingpeopleState.Length; i++)
                UpdateItem(i, true);
            ProgramAnimationsManager.StartTimer(_hideAnimationTime, () =>
            {
                LockController.Instance.UnLock(this);
                if (CheckWin())
                    OnStageCompleted?.Invoke();
            });

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
        }

        private void OnSliderHorizontalValueChanged(float value)
        {
            _sliderHorizontalValue = value;
            UpdateMovingLayer(false);
        }

        private void OnSliderVerticalValueChanged(float value)
        {
            _sliderVerticalValue = value;
            UpdateMovingLayer(false);
        }

        private void OnSliderPointerUp()
        {
            CheckItems();
        }

        private void UpdateMovingLayer(bool isWithAnim)
        {
            var value = new Vector3(
                _sliderHorizontalValue * _horizontalMovement,
                _sliderVerticalValue * _verticalMovement,
                0
            );
            if (isWithAnim)
                ProgramAnimationsManager.AnimateAnchorPosition(_movingLayer, _movingLayer.anchoredPosition, value, _hideAnimationTime, null);
            else
                _movingLayer.anchoredPosition3D = value;
        }

        /// <summary>
        /// Items already marked found are skipped, so a found item is not reported again on later
        /// releases. One pass can find several items.
        /// </summary>
        private void CheckItems()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (!_state.MissingpeopleState[i])
                {
                    if ((_items[i].ItemGameObject.transform.position - _items[i].TargetPlace.position).magnitude < _completeDistance)
                    {
                        _state.MissingpeopleState[i] = true;
                        UpdateItem(i, true);
                        // The length check avoids indexing an empty array, since Random.Range(0,
                        // 0) returns 0.
                        if (_hideSounds.Length > 0)
                            AudioSystem.Instance.PlayEffectSound(_hideSounds[UnityEngine.Random.Range(0, _hideSounds.Length)]);
                        OnStateUpdate?.Invoke(_state);
                    }
                }
            }

            // Runs after every release, not only when an item was just found.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Cross-fades item n: when found, its item images go to alpha 0 and its complete images to
        /// 1, and the reverse when unfound. Each image keeps its RGB. GetComponentsInChildren is
        /// called without true here, so inactive children are left untouched.
        /// </summary>
        private void UpdateItem(int n, bool isWithAnim = false)
        {
            float targetAlpha = _state.MissingpeopleState[n] ? 0 : 1;
            float targetAlpha2 = _state.MissingpeopleState[n] ? 1 : 0;
            var images = _items[n].ItemGameObject.GetComponentsInChildren<Image>();
            for (int j = 0; j < images.Length; j++)
            {
                var image = images[j];
                if (isWithAnim)
                    ProgramAnimationsManager.AnimateImageAlpha(image, image.color.a, targetAlpha, _hideAnimationTime, null);
                else
                    image.color = new Color(image.color.r, image.color.g, image.color.b, targetAlpha);
            }

            var images2 = _items[n].CompleteGameObject.GetComponentsInChildren<Image>();
            for (int j = 0; j < images2.Length; j++)
            {
                var image = images2[j];
                if (isWithAnim)
                    ProgramAnimationsManager.AnimateImageAlpha(image, image.color.a, targetAlpha2, _hideAnimationTime, null);
                else
                    image.color = new Color(image.color.r, image.color.g, image.color.b, targetAlpha2);
            }
        }
    }
}
