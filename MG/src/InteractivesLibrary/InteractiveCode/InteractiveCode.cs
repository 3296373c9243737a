/*
 * A combination-lock puzzle in which each clickable object is a wheel and its children are that
 * wheel's variants. The saved state holds one child index per wheel. Start counts each wheel's
 * variants and hooks its click to ClickWheel, which advances the index with wraparound and
 * animates the change in ScrollWheel as either a cross-fade or a slide. Input is locked while the
 * animation runs. When it ends, the state is saved and the wheels are compared with _rightOrder,
 * and a full match activates the win object.
 */
using DG.Tweening;
using Interactives;
using System.Collections.Generic;
using UnityEngine;

namespace InteractivesLibrary.InteractiveCode
{
    public class InteractiveCode : InteractiveWithState<InteractiveCode.State>
    {
        public class State
        {
            /// <summary>
            /// For each wheel, the index of the child it shows, in the same order as
            /// _objectsToClick.
            /// </summary>
            public int[] Positions;
        }

        [SerializeField]
        private Transform[] _objectsToClick;
        /// <summary>
        /// The child index each wheel must show for the puzzle to be solved, aligned with
        /// _objectsToClick.
        /// </summary>
        [SerializeField]
        private int[] _rightOrder;
        [SerializeField]
        private int[] _defaultOrder;
        [SerializeField]
        private bool _isAlphaMode;
        [SerializeField]
        private float _scrollTime = .3f;

        /// <summary>
        /// Child count of each wheel, filled in Start; ClickWheel wraps an index back to 0 when it
        /// reaches this count.
        /// </summary>
        private int[] _numberOfVariants;
        /// <summary>
        /// Slide offsets taken from the first wheel's rect: its height plus 5 vertically, a quarter
        /// of its width horizontally, used for every wheel.
        /// </summary>
        private float _yDelta;
        private float _xDelta;

        protected override State GetDefaultState()
        {
            return new State
            {
                Positions = _defaultOrder
            };
        }
        public override List<GameObject> GetHintObject()
        {
            // Returns the first wheel, in array order, that shows a wrong child; null means every
            // wheel matches, which is exactly what CheckWin tests.
            for (int i = 0; i < _state.Positions.Length; i++)
            {
                if (_state.Positions[i] != _rightOrder[i])
                {
                    List<GameObject> objList = new List<GameObject>();
                    objList.Add(_objectsToClick[i].gameObject);
                    return objList;
                }
            }

            return null;
        }

        protected override void LoadState()
        {
            for (int i = 0; i < _objectsToClick.Length; i++)
            {
                Transform obj = _objectsToClick[i];

                for (int j = 0; j < obj.childCount; j++)
                {
                    Transform child = obj.GetChild(j);

                    // Only the child at the saved index stays active; in alpha mode the alphas are
                    // also set to 1 or 0 so the fades in ScrollWheel start from matching values.
                    child.gameObject.SetActive(_state.Positions[i] == j);

                    if (_isAlphaMode) child.GetComponent<CanvasGroup>().alpha = _state.Positions[i] == j ? 1 : 0;
                }
            }
        }

        protected override bool CheckWin()
        {
            return GetHintObject() == null;
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
        }

        public void Start()
        {
            var objToClickRt = _objectsToClick[0].gameObject.GetComponent<RectTransform>();
            _yDelta = objToClickRt.rect.height + 5;
            _xDelta = objToClickRt.rect.width / 4;
            _numberOfVariants = new int[_objectsToClick.Length];
            for (int i = 0; i < _objectsToClick.Length; i++)
            {
                _numberOfVariants[i] = _objectsToClick[i].childCount;
                // A for loop's variable is shared by every iteration, so each lambda needs this
                // copy to report its own wheel.
                var buttonId = i;
                _objectsToClick[i].GetComponent<PointerEventsHandler>().OnMouseClick += (handler) => ClickWheel(buttonId);
            }
        }

        public void ClickWheel(int wheelIndex)
        {
            // The lock is released in ScrollWheel's completion callback, not here; Start must
            // already have filled _numberOfVariants.
            LockController.Instance.Lock(this);
            var oldVariantIndex = _state.Positions[wheelIndex];
            _state.Positions[wheelIndex]++;
            // Wraparound example: with 3 children, index 2 becomes 3, equals the count, and resets
            // to 0.
            if (_state.Positions[wheelIndex] == _numberOfVariants[wheelIndex])
            {
                _state.Positions[wheelIndex] = 0;
            }
            var obj = _objectsToClick[wheelIndex];
            Debug.Log(oldVariantIndex);
            Debug.Log(_state.Positions[wheelIndex]);
            ScrollWheel(obj.GetChild(oldVariantIndex), obj.GetChild(_state.Positions[wheelIndex]));
        }

        private void ScrollWheel(Transform oldVariant, Transform newVariant)
        {
            newVariant.gameObject.SetActive(true);
            Sequence seq = DOTween.Sequence();
            if (_isAlphaMode)
            {
                seq.Append(oldVariant.GetComponent<CanvasGroup>().DOFade(0, _scrollTime));
                seq.Join(newVariant.GetComponent<CanvasGroup>().DOFade(1, _scrollTime));
            }
            else
            {
                // The new variant starts one step above the old one and the old one slides one
                // step down, both shifted right by _xDelta, while the new one moves into the old
                // one's start; a height of 100 gives a step of 105.
                newVariant.position = new Vector2(oldVariant.position.x + _xDelta, oldVariant.position.y + _yDelta);

                Vector2 down = new Vector2(oldVariant.position.x + _xDelta, oldVariant.position.y - _yDelta);
                Vector2 up = oldVariant.position;

                seq.Append(oldVariant.DOMove(down, _scrollTime));
                seq.Join(newVariant.DOMove(up, _scrollTime));
            }
            // The old variant is hidden, and unlocking, saving and the win check happen, only
            // after the animation finishes.
            seq.OnComplete(() =>
            {
                oldVariant.gameObject.SetActive(false);
                LockController.Instance.UnLock(this);
                SaveState();
                if (CheckWin())
                {
                    Win();
                }
            });
        }
    }
}
