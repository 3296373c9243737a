/*
 * Runs a rotation puzzle over slots laid out from the items' starting positions.
 * State.Position[slot] holds the index of the item in that slot, and the puzzle is solved when
 * every item is back in its own slot. Clicking an item moves it two slots forward, and the two
 * items ahead of it each move back one slot. All three travel on Bézier arcs inside one DOTween
 * sequence, and the state array is rotated only when that sequence completes. Win overlays and the
 * completion check follow each move.
 */
using System;
using System.Collections;
using DG.Tweening;
using JetBrains.Annotations;
using MG.Base;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MG.Finalriddle
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgFinalriddleStage : AMgStageController<MgFinalriddleStage.State>
    {
        [SerializeField] private MgFinalriddleItem[] _items;
        [SerializeField] private Transform[] _longWays;
        [SerializeField] private Transform[] _circleWays;
        [SerializeField] private int[] _defaultState;
        [SerializeField, CanBeNull] private AudioClip _clickSfx;

        private Vector3[] _winPositions;
        private CanvasGroup _canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // Each item's starting local position becomes slot i's position, so item i is home in
            // slot i.
            _winPositions = new Vector3[_items.Length];

            for (int i = 0; i < _items.Length; i++)
            {
                var item = _items[i];

                item.OnMouseClick += OnItemClick;
                _winPositions[i] = item.transform.localPosition;
            }
        }

        public override IMgStageState GetDefaultState() =>
            new State
            {
                Position = (int[])_defaultState.Clone()
            };

        public override void UpdateState(State state)
        {
            _state = state;

            for (int i = 0; i < _items.Length; i++)
            {
                // Array.IndexOf finds which slot holds item i: with Position [2,0,1], item 0 goes
                // to slot 1's position.
                _items[i].transform.localPosition = _winPositions[Array.IndexOf(_state.Position, i)];
            }

            SetWins();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1.0f : 0f, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                // Solved only when Position is the identity, such as [0,1,2].
                if (i != _state.Position[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Outside a chain, the board fades out (0.5 s) before the pieces jump home.
            if (!isChained)
            {
                SetVisibleForReset(false, null);
                yield return new WaitForSeconds(0.5f);
            }
            
            for (int i = 0; i < _items.Length; i++)
            {
                _state.Position[i] = i;
            }
            OnStateUpdate?.Invoke(_state);
            
            UpdateState(_state);
            SetVisibleForReset(true, null);
            
            // Waits out the 0.5 s fade-in before reporting completion.
            yield return new WaitForSeconds(1f);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnItemClick(PointerEventsHandler obj)
        {
            // Falls back to item 0 if the sender is not in _items.
            int objectId = 0;
            for (int i = 0; i < _items.Length; i++)
            {
                if (_items[i] == obj)
                {
                    objectId = i;
                    break;
                }
            }

            int state = Array.IndexOf(_state.Position, objectId);
            int nextState = GetNextState(state);
            // Slots wrap: with three slots, clicking slot 1 gives next 2 and nextNext 0.
            int nextNextState = GetNextState(nextState);

            var itemsParent = _items[objectId].transform.parent;
            // The clicked item takes the long way to nextNext, while the other two take their
            // circle ways back one slot. All waypoints are turned into the items' parent space to
            // match DOLocalPath.
            var selectedObjectPath = GetPath(_winPositions[state], itemsParent.InverseTransformPoint(_longWays[state].position), _winPositions[nextNextState]);
            var objectInWaitingPathOne =
                GetPath(_winPositions[nextState], itemsParent.InverseTransformPoint(_circleWays[nextState].position), _winPositions[state]);
            var objectInWaitingPathTwo =
                GetPath(_winPositions[nextNextState], itemsParent.InverseTransformPoint(_circleWays[nextNextState].position), _winPositions[nextState]);

            // Locked until the sequence completes, so no second click starts while Position is out
            // of date.
            LockController.Instance.Lock(this);
            var sequence = DOTween.Sequence();
            sequence.Append(_items[objectId].transform.DOLocalPath(selectedObjectPath, 1f, PathType.CubicBezier));
            sequence.Join(_items[_state.Position[nextState]].transform.DOLocalPath(objectInWaitingPathOne, 1f, PathType.CubicBezier));
            sequence.Join(_items[_state.Position[nextNextState]].transform.DOLocalPath(objectInWaitingPathTwo, 1f, PathType.CubicBezier,
                PathMode.Ignore));
            sequence.OnComplete(() =>
            {
                // Rotation matching the tweens. With [0,1,2], clicking item 0 (slot 0) gives
                // [1,2,0]: item 0 moves to slot 2, item 1 to slot 0, item 2 to slot 1.
                int last = _state.Position[nextNextState];
                _state.Position[nextNextState] = _state.Position[state];
                _state.Position[state] = _state.Position[nextState];
                _state.Position[nextState] = last;

                OnStateUpdate?.Invoke(_state);
                SetWins(0.3f);
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }
        
        private void SetWins(float duration = 0)
        {
            for (int i = 0; i < _state.Position.Length; i++)
            {
                // Indexes _items by slot number: item i's overlay shows only when slot i holds
                // item i. Duration 0 sets it at once.
                _items[i].WinGroup.DOFade(i == _state.Position[i] ? 1 : 0, duration);
            }
        }

        private int GetNextState(int id)
        {
            // Wraps the last slot to the first: with length 3, 2 gives 0.
            if (id + 1 >= _state.Position.Length)
            {
                return 0;
            }
            else
            {
                return id + 1;
            }
        }

        private Vector3[] GetPath(Vector2 begin, Vector2 wp0, Vector2 wp1)
        {
            // Offsets are taken along the start-to-end direction and its perpendicular, 20 units
            // each.
            var perp = Vector2.Perpendicular(wp1 - begin).normalized;
            var line = (wp1 - begin).normalized;

            // Two cubic segments for DOTween's CubicBezier path: each group of three is a
            // waypoint, then the control points on either side of that segment. The path runs from
            // the current position to wp0, then to wp1, and the perpendicular handles bow it into
            // an arc.
            return new Vector3[]
            {
                (Vector3)wp0,
                begin + perp * 20f,
                wp0 - line * 20f,
                (Vector3)wp1,
                wp0 + line * 20f,
                wp1 + perp * 20f
            };
        }

        public class State : IMgStageState
        {
            public int[] Position;
        }
    }
}
