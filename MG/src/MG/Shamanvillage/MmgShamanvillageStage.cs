/*
 * Runs a rotating-circles puzzle in which big circles each hold a ring of small circles, and
 * State.BigCircleState[i, j] is the id of the small circle in slot j of big circle i. Clicking a
 * big circle rotates it one step and shifts its ring of ids by one slot. Selecting two small
 * circles joined by a Connection swaps them. Each move tweens transforms under a LockController
 * lock, then writes the ids into the state, reports it and checks for a win, where every small
 * circle must match its big circle's BigCircleType. UpdateState rebuilds the transforms from a
 * state using slot positions captured in Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Shamanvillage
{
    public class MmgShamanvillageStage : AMgStageController<MmgShamanvillageStage.State>
    {
        
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public class State : IMgStageState
        {
            public int[,] BigCircleState;
        }
        
        [Serializable]
        public class BigCircle
        {
            public Transform CircleTransform;
            public int BigCircleType;
            
            [Tooltip("Small circles in clockwise-order in default state.")]
            public MmgShamanvillageCircle[] SmallCircles;
            
            [Tooltip("The actual types of small circles.")]
            public int[] SmallCirclesTypes;
            /// <summary>
            /// Fetched from CircleTransform in Init and faded in SetVisibleForReset.
            /// </summary>
            [NonSerialized] public CanvasGroup CGroup;
        }

        [Serializable]
        public class Connection
        {
            /// <summary>
            /// Joins two slots, each given as a big circle index and a slot index; AreConnected
            /// treats the pair as undirected.
            /// </summary>
            public int PointABigCircleIndex;
            public int PointASmallCircleIndex;
            public int PointBBigCircleIndex;
            public int PointBSmallCircleIndex;
        }

        private const float TWEEN_DURATION = 0.5f;

        [SerializeField] private float _bigCircleRotationStep;
        [SerializeField] private BigCircle[] _bigCircles;
        [SerializeField] private Connection[] _connections;
        [SerializeField, Header("Sounds")] private AudioClip _swapSound;
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _rotateSound;
        
        /// <summary>
        /// Local position of each [big circle, slot], taken from the small circles' placement when
        /// Init runs, so slots stay fixed while circles move between them.
        /// </summary>
        private Vector2[,] _coordinates;
        /// <summary>
        /// Small circles indexed by id, the same ids that BigCircleState stores.
        /// </summary>
        private MmgShamanvillageCircle[] _allSmallCircles;
        /// <summary>
        /// First circle of a pending swap, or null when nothing is selected.
        /// </summary>
        private MmgShamanvillageCircle _selectedCircle;

        public override void Init()
        {
            // Every big circle is taken to have as many small circles as the first. Ids are
            // row-major: with 4 small circles per ring, slot 2 of big circle 1 gets id 1*4+2 = 6.
            int smallCirclesCount = _bigCircles[0].SmallCircles.Length;
            _allSmallCircles = new MmgShamanvillageCircle[_bigCircles.Length * smallCirclesCount];
            _coordinates = new Vector2[_bigCircles.Length, smallCirclesCount];

            for (int i = 0; i < _bigCircles.Length; i++)
            {
                _bigCircles[i].CGroup = _bigCircles[i].CircleTransform.GetComponent<CanvasGroup>();
                for (int j = 0; j < smallCirclesCount; j++)
                {
                    int id = i * smallCirclesCount + j;
                    _allSmallCircles[id] = _bigCircles[i].SmallCircles[j];
                    _bigCircles[i].SmallCircles[j].Init(id, _bigCircles[i].SmallCirclesTypes[j], this);
                    _coordinates[i, j] = _bigCircles[i].SmallCircles[j].transform.localPosition;
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            int smallCirclesCount = _bigCircles[0].SmallCircles.Length;
            var state = new State
            {
                BigCircleState = new int[_bigCircles.Length, smallCirclesCount]
            };

            for (int i = 0; i < _bigCircles.Length; i++)
            for (int j = 0; j < smallCirclesCount; j++)
            {
                // Puts every circle back in the slot it was authored in, matching the ids assigned
                // in Init.
                state.BigCircleState[i, j] = i * smallCirclesCount + j;
            }
            
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _selectedCircle = null;
            
            for (int i = 0; i < _state.BigCircleState.GetLength(0); i++)
            {
                // Big circle rotation is reset because ring turns are already recorded as shifted
                // ids; each small circle is then re-parented and placed at its slot so the
                // transforms match the state.
                _bigCircles[i].CircleTransform.localEulerAngles = new Vector3(0f, 0f, 0f);

                for (int j = 0; j < _state.BigCircleState.GetLength(1); j++)
                {
                    var id = _state.BigCircleState[i, j];
                    _allSmallCircles[id].transform.SetParent(_bigCircles[i].CircleTransform);
                    _allSmallCircles[id].transform.localPosition = _coordinates[i, j];
                    _allSmallCircles[id].transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                    _allSmallCircles[id].transform.localScale = new Vector3(1f, 1f, 1f);
                    _allSmallCircles[id].SetCorrectPlaceAdd(_allSmallCircles[id].Type == _bigCircles[i].BigCircleType);
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Hiding first drops any half-made selection.
                UnfocusSelection();
                
                for (int i = 1; i < _bigCircles.Length; i++)
                {
                    _bigCircles[i].CGroup.DOFade(0f, TWEEN_DURATION);
                }

                // All fades share TWEEN_DURATION, so onComplete is hooked only to big circle 0's
                // tween.
                _bigCircles[0].CGroup.DOFade(0f, TWEEN_DURATION).OnComplete(() => onComplete?.Invoke());
            }
            else
            {
                for (int i = 1; i < _bigCircles.Length; i++)
                {
                    _bigCircles[i].CGroup.DOFade(1f, TWEEN_DURATION);
                }

                _bigCircles[0].CGroup.DOFade(1f, TWEEN_DURATION).OnComplete(() => onComplete?.Invoke());
            }
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _state.BigCircleState.GetLength(0); i++)
            {
                for (int j = 0; j < _state.BigCircleState.GetLength(1); j++)
                {
                    if (_allSmallCircles[_state.BigCircleState[i, j]].Type != _bigCircles[i].BigCircleType)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.BigCircleState.GetLength(0); i++)
            {
                // For each big circle, scans small circles in id order and fills its slots with
                // the ids whose Type matches its BigCircleType, stopping once its slots are full.
                // For example, with two rings of two slots and types A, B, A, B by id, a type-A
                // big circle gets ids 0 and 2.
                for (int j = 0, k = 0; k < _state.BigCircleState.GetLength(1) && j < _allSmallCircles.Length; j++)
                {
                    if (_allSmallCircles[j].Type == _bigCircles[i].BigCircleType)
                    {
                        _state.BigCircleState[i, k] = _allSmallCircles[j].Id;
                        k++;
                    }
                }
            }
            
            OnStateUpdate?.Invoke(_state);
            
            // The new layout is applied while hidden: fade out, rebuild transforms from the state,
            // fade back in, with each step waited for TWEEN_DURATION.
            SetVisibleForReset(false);
            yield return new WaitForSeconds(TWEEN_DURATION);

            UpdateState(_state);
            SetVisibleForReset(true);
            yield return new WaitForSeconds(TWEEN_DURATION);
            
            if (CheckWin()) OnStageCompleted?.Invoke();
        }

        public void OnBigCircleClick(Transform clickedBigCircle)
        {
            // The whole click runs under the lock, which is released only when the big circle's
            // rotation tween finishes.
            LockController.Instance.Lock(this);
            int index = Array.FindIndex(_bigCircles, c => c.CircleTransform == clickedBigCircle);

            for (int i = 0; i < _state.BigCircleState.GetLength(1); i++)
            {
                var small = _allSmallCircles[_state.BigCircleState[index, i]].transform;
                // Each small circle turns by minus the step while its parent turns by plus the
                // step, so the small circles keep their on-screen orientation while the ring
                // moves.
                small.DOLocalRotate(new Vector3(0f, 0f, small.localEulerAngles.z - _bigCircleRotationStep), TWEEN_DURATION);
            }
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateSound);
            clickedBigCircle.DOLocalRotate(new Vector3(0f, 0f, clickedBigCircle.localEulerAngles.z + _bigCircleRotationStep), TWEEN_DURATION).OnComplete(() =>
            {
                // Rotates the id ring by one slot to match the turn: [0,1,2,3] becomes [3,0,1,2],
                // with the last id wrapping to slot 0.
                int lastValue = _state.BigCircleState[index, _state.BigCircleState.GetLength(1) - 1];

                for (int i = _state.BigCircleState.GetLength(1) - 1; i > 0; i--)
                {
                    _state.BigCircleState[index, i] = _state.BigCircleState[index, i - 1];
                }

                _state.BigCircleState[index, 0] = lastValue;
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void OnSmallCircleClick(MmgShamanvillageCircle clickedCircle)
        {
            // Locks at once; the select and deselect branches unlock immediately, while TrySwap
            // unlocks on its own when done.
            LockController.Instance.Lock(this);
            
            if (_selectedCircle == null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
                _selectedCircle = clickedCircle;
                _selectedCircle.SetFocusObject(false);
                LockController.Instance.UnLock(this);
            }
            else if (_selectedCircle == clickedCircle)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);

                _selectedCircle = null;
                clickedCircle.SetFocusObject(true, true);
                LockController.Instance.UnLock(this);
            }
            else
            {
                TrySwap(clickedCircle);
            }
        }

        private void TrySwap(MmgShamanvillageCircle clickedCircle)
        {
            // Slot data on each circle is refreshed from the state, since ring turns and swaps
            // move circles between slots.
            SetCirclesIndexes(_selectedCircle);
            SetCirclesIndexes(clickedCircle);

            // When no Connection joins the two circles, both are unfocused and the selection is
            // cleared.
            if (!AreConnected(_selectedCircle, clickedCircle))
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
                _selectedCircle.SetFocusObject(true, true);
                _selectedCircle = null;
                clickedCircle.SetFocusObject(true, true);
                LockController.Instance.UnLock(this);
            }
            else
            {
                _selectedCircle.SetFocusObject(true, false);
                Vector2 clickedCirclePos = clickedCircle.transform.localPosition;
                Vector2 selectedCirclePos = _selectedCircle.transform.localPosition;
                
                // Each circle moves under the other's big circle first. SetParent keeps the world
                // position, so tweening to the other circle's old local position lands it exactly
                // in that slot of the new parent.
                clickedCircle.transform.SetParent(_bigCircles[_selectedCircle.BigCircle].CircleTransform);
                _selectedCircle.transform.SetParent(_bigCircles[clickedCircle.BigCircle].CircleTransform);
                
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSound);
                
                clickedCircle.transform
                    .DOLocalMove(selectedCirclePos, TWEEN_DURATION);

                _selectedCircle.transform
                    .DOLocalMove(clickedCirclePos, TWEEN_DURATION).OnComplete(() =>
                    {
                        ref int values1 = ref _state.BigCircleState[_selectedCircle.BigCircle, _selectedCircle.Position];
                        ref int values2 = ref _state.BigCircleState[clickedCircle.BigCircle, clickedCircle.Position];
                        
                        // Both ids are read into locals before being written through the refs, so
                        // the two state cells swap instead of one overwriting the other.
                        var bcpos = _state.BigCircleState[clickedCircle.BigCircle, clickedCircle.Position];
                        var scpos = _state.BigCircleState[_selectedCircle.BigCircle, _selectedCircle.Position];
                        
                        values1 = bcpos;
                        values2 = scpos;
                        
                        OnStateUpdate?.Invoke(_state);
                        // BigCircle on each circle still holds its pre-swap value, so each circle
                        // is tested against the other circle's big circle type, which is where it
                        // now sits.
                        _selectedCircle.SetCorrectPlaceAdd(_selectedCircle.Type == _bigCircles[clickedCircle.BigCircle].BigCircleType);
                        clickedCircle.SetCorrectPlaceAdd(clickedCircle.Type == _bigCircles[_selectedCircle.BigCircle].BigCircleType);
                        _selectedCircle = null;
                        LockController.Instance.UnLock(this);
                        
                        if (CheckWin()) OnStageCompleted?.Invoke();
                    });
            }
        }

        private void SetCirclesIndexes(MmgShamanvillageCircle circle)
        {
            // Finds the circle's id in the state and stores its big circle and slot on the circle;
            // an id that is not found leaves both unchanged.
            for (int i = 0; i < _state.BigCircleState.GetLength(0); i++)
            {
                for (int j = 0; j < _state.BigCircleState.GetLength(1); j++)
                {
                    if (_state.BigCircleState[i, j] == circle.Id)
                    {
                        circle.BigCircle = i;
                        circle.Position = j;
                        return;
                    }
                }
            }
        }

        private bool AreConnected(MmgShamanvillageCircle circle1, MmgShamanvillageCircle circle2)
        {
            // Checks each connection in both directions; with no connections, no pair is ever
            // connected.
            foreach (var connection in _connections)
            {
                if (connection.PointABigCircleIndex == circle1.BigCircle &&
                    connection.PointASmallCircleIndex == circle1.Position &&
                    connection.PointBBigCircleIndex == circle2.BigCircle &&
                    connection.PointBSmallCircleIndex == circle2.Position ||
                    connection.PointABigCircleIndex == circle2.BigCircle &&
                    connection.PointASmallCircleIndex == circle2.Position &&
                    connection.PointBBigCircleIndex == circle1.BigCircle &&
                    connection.PointBSmallCircleIndex == circle1.Position)
                {
                    return true;
                }
            }

            return false;
        }

        private void UnfocusSelection()
        {
            if (_selectedCircle != null)
            {
                _selectedCircle.SetFocusObject(true, false);
                _selectedCircle = null;
            }
        }

        private void OnDisable()
        {
            // A disabled stage drops its selection so no circle stays focused.
            UnfocusSelection();
        }
    }
}
