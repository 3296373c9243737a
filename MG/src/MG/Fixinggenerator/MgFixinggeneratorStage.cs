using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace MG.Fixinggenerator
{
    public class MgFixinggeneratorStage : AMgStageController<MgFixinggeneratorStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One slot index per entry of _dragables, in the same order; each value indexes that
            /// piece's Positions array.
            /// </summary>
            public int[] Positions;
        }

        [Serializable]
        public class LightColumn
        {
            /// <summary>
            /// Lights for one line; SetLights writes the result for point j of line i to Column[j]
            /// of column i.
            /// </summary>
            public MgFixinggeneratorLight[] Column;
        }

        [SerializeField]
        private DragableProperties[] _dragables;
        [SerializeField]
        private StaticConnectionProprties[] _connections;
        [SerializeField]
        private int _beginNum;
        [SerializeField]
        private int _endNum;
        [SerializeField]
        private int _rowsCount;
        /// <summary>
        /// Slot each piece is moved to by Skip, indexed like _dragables.
        /// </summary>
        [SerializeField]
        private int[] _skipPosition;
        [SerializeField]
        private LightColumn[] _lightColumns;
        [SerializeField]
        private AudioClip _startDragDotAudio;
        [SerializeField]
        private AudioClip _dropDotAudio;
        /// <summary>
        /// Set to true only by SetLights on reaching the end, or by Skip, and never cleared in this
        /// class; while it is true, SetLights breaks out of its trace at once.
        /// </summary>
        private bool _winned = false;

        private int _endLine;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            for (int i = 0; i < _dragables.Length; i++)
            {
                _dragables[i].Dragable.Init(_dragables[i]);
                _dragables[i].Dragable.OnStartDrag += OnStartDrag;
                _dragables[i].Dragable.OnDrag += OnDrag;
                _dragables[i].Dragable.OnDragDrop += OnDragDrop;
                if(_dragables[i].LineNum > _endLine)
                    _endLine = _dragables[i].LineNum;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State newState = new State();
            newState.Positions = new int[_dragables.Length];
            for (int i = 0; i < _dragables.Length; i++)
            {
                newState.Positions[i] = _dragables[i].DefaultPosition;
            }
            return newState;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Hiding moves every piece to its default slot over 0.5 s in parallel and calls
            // onComplete when the sequence ends; showing calls it at once. Neither changes _state.
            if (!isVisible)
            {
                Sequence tweens = DOTween.Sequence();
                for (int i = 0; i < _dragables.Length; i++)
                {
                    DragableProperties prop = _dragables[i];
                    tweens.Join(_dragables[i].Dragable.transform.DOMove(prop.Positions[prop.DefaultPosition].position, 0.5f));
                }
                tweens.OnComplete(() => onComplete?.Invoke());
            }
            else
                onComplete?.Invoke();
        }

        /// <summary>
        /// The result comes only from the flag set by SetLights or Skip.
        /// </summary>
        public override bool CheckWin()
        {
            return _winned;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The lock is held for the whole skip and released just before the events fire.
            LockController.Instance.Lock(this);
            bool isAnimating = true;
            Sequence tweens = DOTween.Sequence();
            for (int i = 0; i < _dragables.Length; i++)
            {
                DragableProperties prop = _dragables[i];
                // State is written before the tweens, so _state already holds the solution while
                // the pieces are still moving.
                _state.Positions[i] = _skipPosition[i];
                tweens.Join(_dragables[i].Dragable.transform.DOMove(prop.Positions[_skipPosition[i]].position, 0.5f));
            }
            // The flag is cleared by the sequence's OnComplete and polled once per frame, so
            // SetLights runs only after every piece has arrived.
            tweens.OnComplete(() => isAnimating = false);
            while (isAnimating)
                yield return null;

            // _winned is still false here, so the trace runs and lights the solved path before the
            // one-second pause; the stage is marked won only after it.
            SetLights();
            yield return new WaitForSeconds(1f);
            _winned = true;
            LockController.Instance.UnLock(this);
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            // Positions are set directly and lights recomputed with no delay, so a restored state
            // appears at once.
            _state = state;
            for (int i = 0; i < _dragables.Length; i++)
            {
                _dragables[i].Dragable.transform.position = _dragables[i].Positions[_state.Positions[i]].position;
            }
            SetLights(animate: false);
        }

        private void OnStartDrag(DragableProperties dragable)
        {
            if (_startDragDotAudio != null)
                AudioSystem.Instance.PlayEffectSound(_startDragDotAudio, false);
            // The dragged piece is passed as disabled, so the trace treats it as absent and points
            // past it stay dark until it is dropped.
            SetLights(true, dragable);
        }

        private void OnDrag(MgFixinggeneratorDragable dragable)
        {

        }

        private void OnDragDrop(DragableProperties currentDragable, int position)
        {
            if (_dropDotAudio != null)
                AudioSystem.Instance.PlayEffectSound(_dropDotAudio, false);
            // The index is found by reference, so the dropped properties object must be one of
            // this array's entries; state is stored before the lights and the win check read it.
            _state.Positions[Array.IndexOf(_dragables, currentDragable)] = position;
            OnStateUpdate?.Invoke(_state);
            SetLights();
            // CheckWin reads the flag SetLights has just set; on a win each piece's Image stops
            // taking raycasts.
            if (CheckWin())
            {
                foreach (DragableProperties prop in _dragables)
                {
                    prop.Dragable.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                }
                OnStageCompleted?.Invoke();
            }
        }

        private void SetLights(bool animate = true, DragableProperties disabled = null)
        {
            bool isRightSide = true;
            int currLine = 0;
            int currNum = _beginNum;
            // results[line][point] marks a lit point; there must be a light column for every line
            // used, and a column can have at most _rowsCount lights, or the indexes go out of
            // range.
            bool[][] results = new bool[_lightColumns.Length][];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new bool[_rowsCount];
            }

            // isEnded is true when no connection moved the trace this round and isStaticEnd when
            // no piece did; the loop stops when both are true.
            bool isEnded = false;
            bool isStaticEnd = false;

            // At most one round per piece and connection plus one, so a path that loops back on
            // itself still ends.
            for (int iterator = 0; iterator < (_dragables.Length + _connections.Length + 1); iterator++)
            {
                if (isEnded && isStaticEnd || _winned)
                    break;
                isEnded = true;
                isStaticEnd = true;
                //стат рассчет
                for (int i = 0; i < _connections.Length; i++)
                {
                    StaticConnectionProprties con = _connections[i];
                    // A connection between two lines is followed only one way, from Relation[0] on
                    // LineNums[0] to Relation[1] on LineNums[1]; the side is kept and the
                    // departure point is lit.
                    if (currNum == con.Relation[0] && con.LineNums[0] != con.LineNums[1] && con.LineNums[0] == currLine && isRightSide == con.isRightSide)
                    {
                        currLine = con.LineNums[1];
                        currNum = con.Relation[1];
                        results[con.LineNums[0]][con.Relation[0]] = true;
                        isEnded = false;
                        break;
                    }
                    else if (con.LineNums[1] == con.LineNums[0] && isRightSide == con.isRightSide)
                    {
                        // A connection within one line works both ways: entering at either end
                        // moves to the other end, lights the entry point and flips the side.
                        if (currNum == con.Relation[1] && currLine == con.LineNums[1])
                        {
                            currNum = con.Relation[0];
                            results[con.LineNums[0]][con.Relation[1]] = true;
                            isRightSide = !isRightSide;
                            isEnded = false;
                            break;
                        }
                        if (currNum == con.Relation[0] && currLine == con.LineNums[0])
                        {
                            currNum = con.Relation[1];
                            results[con.LineNums[0]][con.Relation[0]] = true;
                            isRightSide = !isRightSide;
                            isEnded = false;
                            break;
                        }
                    }
                }

                for (int i = 0; i < _dragables.Length; i++)
                {
                    DragableProperties dragable = _dragables[i];
                    if (disabled != null && disabled == dragable)
                        continue;
                    // A piece's ends are Relation[0] and Relation[1] shifted by its slot and
                    // Offset; with Relation {2,3}, slot 1 and Offset 0 its ends are 3 and 4, so a
                    // trace at 4 on its line and side moves to 3, flips the side and lights 4.
                    if (isRightSide == dragable.isRightSide && currNum == dragable.Relation[1] + _state.Positions[i] + dragable.Offset && currLine == dragable.LineNum)
                    {
                        currNum = dragable.Relation[0] + _state.Positions[i] + dragable.Offset;
                        isRightSide = !isRightSide;
                        results[dragable.LineNum][dragable.Relation[1] + _state.Positions[i] + dragable.Offset] = true;
                        isStaticEnd = false;
                        break;
                    }
                    else if (isRightSide == dragable.isRightSide && currNum == dragable.Relation[0] + _state.Positions[i] + dragable.Offset && currLine == dragable.LineNum)
                    {
                        currNum = dragable.Relation[1] + _state.Positions[i] + dragable.Offset;
                        isRightSide = !isRightSide;
                        results[dragable.LineNum][dragable.Relation[0] + _state.Positions[i] + dragable.Offset] = true;
                        isStaticEnd = false;
                        break;
                    }
                }

                // A win needs the end line, _endNum and the right side together, and lights that
                // end point too; the next round then breaks on _winned.
                if (currLine == _endLine && currNum == _endNum)
                {
                    if (isRightSide)
                    {
                        _winned = true;
                        results[currLine][currNum] = true;
                    }
                }

            }

            // Animated updates pass a 0.4 s delay to each light's SetCorrect, and restores pass 0.
            float delay = animate ? 0.4f : 0.0f;
            for (int i = 0; i < _lightColumns.Length; i++)
            {
                for (int j = 0; j < _lightColumns[i].Column.Length; j++)
                {
                    _lightColumns[i].Column[j].SetCorrect(results[i][j], delay);
                }
            }
        }
    }
}
