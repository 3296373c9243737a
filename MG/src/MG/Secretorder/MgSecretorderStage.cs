/*
 * Runs a puzzle in which items sit in slots and the player swaps pairs of items whose slots are
 * linked by a Relation. Init records each item's starting local position as the slot of the same
 * index. The state then maps every item to the slot it occupies. A click either selects an item,
 * deselects it, or, with a linked second item, locks input, animates both items along curved paths
 * and then swaps their state entries. The stage is won when every item is back in its own slot.
 * Init must run before UpdateState, because UpdateState places items using the recorded slot
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MG.Base;

namespace MG.Secretorder
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgSecretorderStage : AMgStageController<MgSecretorderStage.State>
    {
        /// <summary>
        /// Links two slot indices that may be swapped. Each waypoint bends the path of one of the
        /// two moving items.
        /// </summary>
        [Serializable]
        public class Relation
        {
            public Transform WayPoint1;
            public Transform WayPoint2;
            public int First;
            public int Second;
        }
        /// <summary>
        /// CurrentState[i] is the slot index of item i. It must hold each slot exactly once for the
        /// IndexOf lookups in SwapItems to find the right items.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] CurrentState;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;

        [SerializeField] Relation[] _relations;
        [SerializeField] MgSecretorderItem[] _items;
        [SerializeField] private int[] _defaultState;
        [SerializeField] AudioClip _clickSfx;

        /// <summary>
        /// Slot positions, taken from the items' starting layout, which is also the solved layout.
        /// </summary>
        Vector3[] _winPositions;
        CanvasGroup _canvasGroup;
        MgSecretorderItem _currentItem;

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _winPositions = new Vector3[_items.Length];
            for (int i = 0; i < _items.Length; i++)
            {
                PointerEventsHandler item = _items[i];
                item.OnMouseClick += OnItemClick;
                _winPositions[i] = item.transform.localPosition;
            }
        }
        public override IMgStageState GetDefaultState() =>
            new State()
            {
                CurrentState = _defaultState
            };
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _items.Length; i++)
            {
                // For example, CurrentState {2,0,1} moves item 0 to slot 2, item 1 to slot 0 and
                // item 2 to slot 1.
                _items[i].transform.localPosition = _winPositions[_state.CurrentState[i]];
            }
        }
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Hiding clears the selection so that no highlight survives a reset.
                if (_currentItem != null)
                {
                    _currentItem.SetCurrent(false);
                    _currentItem = null;
                }
            }
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(
                    () =>
                    {
                        onComplete?.Invoke();
                    });
        }
        public override bool CheckWin()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                // {0,1,2} wins, while {1,0,2} fails at i = 0.
                if (i != _state.CurrentState[i])
                {
                    return false;
                }
            }
            return true;
        }
        public override IEnumerator Skip(bool isChained)
        {
            // When not chained, fades out first and waits the 0.5 second fade before rearranging.
            if (!isChained)
            {
                SetVisibleForReset(false, null);
                yield return new WaitForSeconds(0.5f);
            }
            // Writes the solved layout, then shows it and waits a second. The win check after that
            // passes, so completion fires.
            for (int i = 0; i < _items.Length; i++)
            {
                _state.CurrentState[i] = i;
            }
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(1);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        /// <summary>
        /// The first click selects an item, and clicking it again deselects it. A click on a
        /// different item either swaps the two or, if their slots are unlinked, moves the selection
        /// to the new item.
        /// </summary>
        private void OnItemClick(PointerEventsHandler obj)
        {
            MgSecretorderItem item = obj as MgSecretorderItem;
            if (_currentItem == null)
            {
                _currentItem = item;
                item.SetCurrent(true);
            }
            else if (_currentItem == item)
            {
                _currentItem = null;
                item.SetCurrent(false);
            }
            else
            {
                // Relations are matched by the slots the two items occupy, not by the item
                // indices.
                int id1 = Array.IndexOf(_items, obj);
                int id2 = Array.IndexOf(_items, _currentItem);
                Relation relation = GetRelation(_state.CurrentState[id1], _state.CurrentState[id2]);
                if (relation == null)
                {
                    _currentItem.SetCurrent(false);
                    _currentItem = item;
                    item.SetCurrent(true);
                }
                else
                {
                    _currentItem.SetCurrent(false);
                    _currentItem = null;
                    // Input stays locked for the whole animation, so no click can change the state
                    // mid-swap.
                    LockController.Instance.Lock(this);
                    SwapItems(relation, 1, () =>
                    {
                        // The state is swapped only after the animation, because SwapItems looks
                        // up the moving items by their current slots.
                        int c = _state.CurrentState[id1];
                        _state.CurrentState[id1] = _state.CurrentState[id2];
                        _state.CurrentState[id2] = c;
                        OnStateUpdate?.Invoke(_state);
                        LockController.Instance.UnLock(this);
                        if (CheckWin())
                        {
                            OnStageCompleted?.Invoke();
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Finds the items that occupy the relation's two slots and moves both at once along
        /// mirrored Bezier paths over `time` seconds. Each path passes its own waypoint, converted
        /// into the items' parent space.
        /// </summary>
        private void SwapItems(Relation relation, float time, Action onComplete = null)
        {
            int wp1 = relation.First;
            int wp2 = relation.Second;
            // The search is on values: it finds which item is sitting in slot wp1. It is correct
            // only before the state swap.
            int id1 = Array.IndexOf(_state.CurrentState, wp1);
            int id2 = Array.IndexOf(_state.CurrentState, wp2);
            MgSecretorderItem item1 = _items[id1];
            MgSecretorderItem item2 = _items[id2];
            Transform space = item1.transform.parent;
            Vector3[] path1 = GetPath(_winPositions[wp1], space.InverseTransformPoint(relation.WayPoint1.position), _winPositions[wp2]);
            Vector3[] path2 = GetPath(_winPositions[wp2], space.InverseTransformPoint(relation.WayPoint2.position), _winPositions[wp1]);
            var seq = DOTween.Sequence();
            seq.Append(item1.transform.DOLocalPath(path1, time, PathType.CubicBezier));
            seq.Join(item2.transform.DOLocalPath(path2, time, PathType.CubicBezier));
            seq.OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }
        /// <summary>
        /// Matching ignores order, so (1,3) and (3,1) find the same relation. The first match wins,
        /// and null means the two slots cannot swap.
        /// </summary>
        private Relation GetRelation(int id1, int id2)
        {
            for (int i = 0; i < _relations.Length; i++)
            {
                Relation relation = _relations[i];
                if ((relation.First == id1 && relation.Second == id2) ||
                    relation.First == id2 && relation.Second == id1)
                {
                    return relation;
                }
            }
            return null;
        }
        /// <summary>
        /// Builds a DOTween cubic Bezier path of two segments, from begin through wp0 to wp1. Each
        /// waypoint is followed by its two control points. The offset is a quarter of the
        /// begin-to-end distance. For begin (0,0), wp0 (2,2) and wp1 (4,0), the offset is 1, the
        /// normal is (0,1) and the direction is (1,0), which gives
        /// {(2,2),(0,1),(1,2),(4,0),(3,2),(4,1)}. The Vector2 parameters drop z, so every point has
        /// z = 0.
        /// </summary>
        private Vector3[] GetPath(Vector2 begin, Vector2 wp0, Vector2 wp1)
        {
            float offset = (begin - wp1).magnitude / 4f;
            Vector2 normal = Vector2.Perpendicular(wp1 - begin).normalized;
            Vector2 normalWp1 = (wp1 - begin).normalized;
            Vector3 p0 = wp0;
            Vector3 p1 = begin + normal * offset;
            Vector3 p2 = wp0 - normalWp1 * offset;
            Vector3 p3 = wp1;
            Vector3 p4 = wp0 + normalWp1 * offset;
            Vector3 p5 = wp1 + normal * offset;
            return new Vector3[] { p0, p1, p2, p3, p4, p5 };
        }
    }
}
