/*
 * Runs a branching target-shooting stage. Init routes each target's click into CheckClick, which
 * records the target's index in the shared State, counts correct hits, and then reveals the
 * target's children, completes the stage or fails it. A target with no children ends a path, so
 * reaching one before every correct target is hit fails the stage. UpdateState redraws visibility
 * and clickability purely from the recorded indexes. Init must run first, since it wires the
 * handlers and counts the correct targets that CheckWin compares against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_marksmanship.Scripts
{
    public class MgMarksmanshipMultipleWaysStage : AMgStageController<MgMarksmanshipMultipleWaysStage.State>
    {
        /// <summary>
        /// TargetIndexes holds each clicked target's index in click order, and CorrectTargetsCount
        /// how many of those were correct.
        /// </summary>
        public class State : IMgStageState
        {
            public List<int> TargetIndexes { get; set; } = new List<int>();
            public int CorrectTargetsCount { get; set; }
        }

        [SerializeField]
        private MgMarksmenshipTarget[] _targets;
        [SerializeField]
        private List<ActionStep> _onClickSteps;
        [SerializeField]
        private List<ActionStep> _wrongClickSteps;

        private int _correctParentTargetsCount;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;

        public override event Action OnStageFailed;

        public override void Init()
        {
            for (int i = 0; i < _targets.Length; i++)
            {
                // Copies the loop variable so each handler captures its own index rather than the
                // final value of i.
                int targetIndex = i;
                _targets[i].OnMouseClick += (MgMarksmenshipTarget target) => { CheckClick(target, targetIndex); };
            }
            // Counted over the whole _targets array; CheckWin needs CorrectTargetsCount to equal
            // it, e.g. three targets flagged correct win on the third correct hit.
            _correctParentTargetsCount = Array.FindAll(_targets, x => x.IsCorrect).Length;
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.CorrectTargetsCount == _correctParentTargetsCount;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Replaces the recorded path with every correct target's index in array order, then
            // publishes and redraws it and completes after one second.
            _state.TargetIndexes.Clear();
            for (int i = 0; i < _targets.Length; i++)
            {
                if (_targets[i].IsCorrect)
                {
                    _state.TargetIndexes.Add(i);
                }
            }
            _state.CorrectTargetsCount = _correctParentTargetsCount;
            OnStateUpdate?.Invoke(_state);

            UpdateState(_state);
            yield return new WaitForSeconds(1);
            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _targets.Length; i++)
            {
                MgMarksmenshipTarget item = _targets[i];
                // Children of a recorded parent are shown but not clickable; children of
                // unrecorded parents are hidden.
                bool contain = _state.TargetIndexes.Contains(i);
                if (item.GetChildTargets.Length != 0)
                {
                    foreach (var target in item.GetChildTargets)
                    {
                        target.gameObject.SetActive(contain);
                        target.SetRayCastTargetState(!contain);
                    }
                }
            }

            bool firstsTargetsCondition = _state.TargetIndexes.Count == 0;
            // The first target is shown on every redraw but is clickable only while nothing has
            // been recorded, so a fresh state starts there.
            _targets[0].gameObject.SetActive(true);
            _targets[0].SetRayCastTargetState(firstsTargetsCondition);
            if (!firstsTargetsCondition)
            {
                // Only the children of the most recently recorded target become clickable again,
                // e.g. indexes [0, 2] leave just the children of _targets[2] open.
                foreach (var target in _targets[_state.TargetIndexes[_state.TargetIndexes.Count - 1]]
                             .GetChildTargets)
                {
                    target.SetRayCastTargetState(true);
                }
            }
        }

        private void CheckClick(MgMarksmenshipTarget clickTarget, int targetIndex)
        {
            // Disables the clicked target and, below, all its siblings under the same parent, so
            // only one branch per level can be taken.
            clickTarget.SetRayCastTargetState(false);
            Executor.Execute(_onClickSteps);
            MgMarksmenshipTarget parentTarget =
                    Array.Find(_targets, x => x.GetChildTargets.Length != 0 && x.GetChildTargets.Contains(clickTarget));
            if (parentTarget != null)
            {
                foreach (var target in parentTarget.GetChildTargets)
                {
                    target.SetRayCastTargetState(false);
                }
            }
            _state.TargetIndexes.Add(targetIndex);
            OnStateUpdate?.Invoke(_state);
            if (clickTarget.IsCorrect)
            {
                _state.CorrectTargetsCount++;
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    return;
                }
            }
            // Reached by any click that did not win; input is locked while the wrong-click steps
            // play, and the stage fails when they finish.
            if (clickTarget.GetChildTargets.Length == 0)
            {
                LockController.Instance.Lock(this);
                Executor.Execute(_wrongClickSteps, null, () =>
                {
                    LockController.Instance.UnLock(this);
                    OnStageFailed?.Invoke();
                });
                return;
            }
            // Revealing the children lets the next level of the branch be clicked.
            foreach (var target in clickTarget.GetChildTargets)
            {
                target.gameObject.SetActive(true);
            }
        }
    }
}
