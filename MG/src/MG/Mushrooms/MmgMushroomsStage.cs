/*
 * Runs a path puzzle in which a character walks between dots. Each walk along a configured
 * relation, which is a pair of dots with a line, draws that line and uses the relation up. The
 * state holds which relations are done and the index of the dot the character stands on. SetInputs
 * leaves clickable only the dots that an unused relation connects to the current dot. A click
 * tweens the character there, then updates the state, re-enables inputs and checks for a win (all
 * relations used) or a fail (no unused relation touches the current dot).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Mushrooms
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgMushroomsStage : AMgStageController<MmgMushroomsStage.State>
    {
        [SerializeField] private Relation[] _relations;

        [SerializeField] private int _defaultDot;

        [SerializeField] private PointerEventsHandler[] _dots;

        /// <summary>
        /// Units per second: the walk lasts distance divided by this value, so a 300-unit walk at
        /// speed 600 takes 0.5 seconds.
        /// </summary>
        [SerializeField] private float _speed;

        [SerializeField] private Transform _character;
        [SerializeField] private AudioClip _onClickSound;

        [Serializable]
        public class Relation
        {
            /// <summary>
            /// The two endpoints. Their order does not matter, because every check tests both
            /// directions.
            /// </summary>
            public PointerEventsHandler[] Dots = new PointerEventsHandler[2];
            public MmgMushroomsLine Line;
        }

        public class State : IMgStageState
        {
            public bool[] CompleteRelations;
            public int CurrentDot;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            for (var i = 0; i < _dots.Length; i++)
                _dots[i].OnMouseClick += x => OnDotClick(x);
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State
            {
                CompleteRelations = new bool[_relations.Length],
                CurrentDot = _defaultDot
            };
            Array.Fill(state.CompleteRelations, false);
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // Restores the view from the state without animation: the character stands on the
            // current dot and the lines are drawn at once.
            _character.localPosition = _dots[state.CurrentDot].transform.localPosition;
            for (var i = 0; i < _relations.Length; i++) _relations[i].Line.SetLine(state.CompleteRelations[i], 0f);
            SetInputs();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            GetComponent<CanvasGroup>().DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            // An empty relation list counts as finished.
            var finished = true;
            foreach (var relation in _state.CompleteRelations)
                if (!relation)
                {
                    finished = false;
                    break;
                }

            return finished;
        }

        public bool CheckFail()
        {
            // Fails only when every relation touching the current dot is already complete, meaning
            // the character is stuck.
            var fail = true;
            var currPEH = _dots[_state.CurrentDot];

            for (var i = 0; i < _relations.Length; i++)
                if (_relations[i].Dots[0] == currPEH && !_state.CompleteRelations[i] ||
                    _relations[i].Dots[1] == currPEH && !_state.CompleteRelations[i])
                {
                    fail = false;
                    break;
                }

            return fail;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Marks every relation done and reports it, then draws all lines over 0.3 seconds and
            // waits that long before completing.
            Array.Fill(_state.CompleteRelations, true);
            OnStateUpdate?.Invoke(_state);
            foreach (var i in _relations) i.Line.SetLine(true, 0.3f);

            yield return new WaitForSeconds(0.3f);
            OnStageCompleted?.Invoke();
        }

        public void OnDotClick(PointerEventsHandler dot)
        {
            if (_onClickSound != null) AudioSystem.Instance.PlayEffectSound(_onClickSound);
            LockController.Instance.Lock(this);
            var point = dot.transform.position;
            MmgMushroomsLine currLine = null;
            var idcurr = _state.CurrentDot;
            var idrelcurr = 0;
            // Finds the relation that joins the clicked dot and the current one, in either order.
            // Its line is drawn before the walk starts.
            for (var i = 0; i < _relations.Length; i++)
                if (_relations[i].Dots[0] == dot && _relations[i].Dots[1] == _dots[idcurr] ||
                    _relations[i].Dots[1] == dot && _relations[i].Dots[0] == _dots[idcurr])
                {
                    currLine = _relations[i].Line;
                    idrelcurr = i;
                    break;
                }

            if (currLine != null) currLine.SetLine(true, 0f);

            _character.DOMove(point, Vector3.Distance(_character.position, point) / _speed)
                .OnComplete(() =>
                {
                    // The state changes only once the walk ends, and the lock is released before
                    // the win and fail checks raise their events.
                    _state.CurrentDot = Array.IndexOf(_dots, dot);
                    _state.CompleteRelations[idrelcurr] = true;
                    OnStateUpdate?.Invoke(_state);
                    SetInputs();
                    LockController.Instance.UnLock(this);

                    if (CheckWin()) OnStageCompleted?.Invoke();
                    else if (CheckFail()) OnStageFailed?.Invoke();
                });
        }

        public void SetInputs()
        {
            var currPEH = _dots[_state.CurrentDot];
            // Disables every dot first, then re-enables the far end of each unused relation that
            // touches the current dot.
            foreach (var i in _dots) i.GetComponent<Image>().raycastTarget = false;
            for (var i = 0; i < _relations.Length; i++)
            {
                if (_relations[i].Dots[0] == currPEH && !_state.CompleteRelations[i])
                    _relations[i].Dots[1].GetComponent<Image>().raycastTarget = true;
                if (_relations[i].Dots[1] == currPEH && !_state.CompleteRelations[i])
                    _relations[i].Dots[0].GetComponent<Image>().raycastTarget = true;
            }
        }
    }
}
