/*
 * Runs a puzzle built from a row of pieces that each rotate 180 degrees, where every piece carries
 * a left item and a right item. Neighbouring pieces share an edge, so piece i's right item id is
 * also piece i+1's left item id. A click on a piece reparents both of its items onto it and
 * rotates it. It then swaps the piece's slot transforms and item ids and writes the new edge
 * values into both neighbours before saving. The puzzle is won when every even-indexed piece holds
 * items from its CorrectItemIds on both sides, and hints are searched from those same even pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Interactives;
using UnityEngine;

namespace InteractivesLibrary.InteractiveSkullsOnSuitcase.Scripts
{
    [Serializable]
    public class PieceInfo
    {
        /// <summary>
        /// Item ids that count as correct for this piece; both the left slot and the right slot are
        /// checked against the same set.
        /// </summary>
        public int[] CorrectItemIds;
        public int CurrentLeftItemId { get; set; }
        public int CurrentRightItemId { get; set; }
    }

    [Serializable]
    public class PieceGroup
    {
        [SerializeField] private InteractiveSkullsOnSuitcasePiece _piece;
        [SerializeField] private PieceInfo _pieceInfo;

        public InteractiveSkullsOnSuitcasePiece GetPiece => _piece;
        public PieceInfo GetPieceInfo => _pieceInfo;
    }
    
    public class InteractiveSkullsOnSuitcase : InteractiveWithState<InteractiveSkullsOnSuitcase.State>
    {
        public class State
        {
            /// <summary>
            /// One entry per piece group, in the same order as _pieceGroups, so both lists are
            /// indexed by the same piece index.
            /// </summary>
            public List<PieceInfo> PieceInfos { get; set; }
        }

        [SerializeField] private PieceGroup[] _pieceGroups;
        /// <summary>
        /// Indexed by item id; the default state needs one more item than there are pieces.
        /// </summary>
        [SerializeField] private GameObject[] _items;

        private const float ROTATION_DURATION = 0.6f;

        public override List<GameObject> GetHintObject()
        {
            // Only even-indexed pieces are scored, so only they are searched, and the first piece
            // that yields a hint wins.
            for (int i = 0; i < _pieceGroups.Length; i+=2)
            {
                if (CheckLeftDirection(i, out var objects) || CheckRightDirection(i, out objects))
                {
                    return objects;
                }
            }

            return new List<GameObject>();
        }

        private bool CheckLeftDirection(int i, out List<GameObject> hintObject)
        {
            hintObject = null;

            // Nothing is needed on the left when the left item is already correct.
            if (_state.PieceInfos[i].CorrectItemIds.Contains(_state.PieceInfos[i].CurrentLeftItemId))
                return false;

            // A correct item in this piece's own right slot means rotating this piece fixes its
            // left side, so the piece itself is the hint.
            if (_state.PieceInfos[i].CorrectItemIds.Contains(_state.PieceInfos[i].CurrentRightItemId))
            {
                var objects = new List<GameObject>();
                objects.Add(_pieceGroups[i].GetPiece.gameObject);
                hintObject = objects;

                return true;
            }

            // The search moves outward to the left and returns the nearest piece that holds an
            // item this piece needs.
            for (var j = i - 1; j >= 0; j--)
            {
                hintObject = FindHintObject(i, j);

                if (hintObject != null)
                    return true;
            }

            return false;
        }

        private bool CheckRightDirection(int i, out List<GameObject> hintObject)
        {
            hintObject = null;

            // Only the right slot is checked here; an own-piece rotation hint comes from the left
            // check.
            if (_state.PieceInfos[i].CorrectItemIds.Contains(_state.PieceInfos[i].CurrentRightItemId))
                return false;

            for (var j = i + 1; j < _pieceGroups.Length; j++)
            {
                hintObject = FindHintObject(i, j);

                if (hintObject != null)
                    return true;
            }

            return false;
        }

        private List<GameObject> FindHintObject(int i, int j)
        {
            // Looks for an item wanted by piece i among piece j's current items, in either slot.
            if (_state.PieceInfos[i].CorrectItemIds.Contains(_state.PieceInfos[j].CurrentLeftItemId) ||
                _state.PieceInfos[i].CorrectItemIds.Contains(_state.PieceInfos[j].CurrentRightItemId))
            {
                var objects = new List<GameObject>();
                objects.Add(_pieceGroups[j].GetPiece.gameObject);

                return objects;
            }

            return null;
        }

        protected override State GetDefaultState()
        {
            var state = new State();
            state.PieceInfos = new List<PieceInfo>();

            // Example with 3 pieces: ids are (0,1), (1,2) and (2,3), so adjacent pieces share an
            // item id and items 0 to 3 are used.
            for (int i = 0; i < _pieceGroups.Length; i++)
            {
                state.PieceInfos.Add(new PieceInfo()
                {
                    CurrentLeftItemId = i,
                    CurrentRightItemId = i + 1,
                    CorrectItemIds = _pieceGroups[i].GetPieceInfo.CorrectItemIds,
                });
            }

            return state;
        }

        protected override void LoadState()
        {
            // Items are placed even for a finished puzzle so the saved layout is always shown.
            SetupPieces();

            if (CheckWin())
                return;

            for (var i = 0; i < _pieceGroups.Length; i++)
            {
                // A copy of the loop variable, so each lambda keeps its own piece index instead of
                // the shared counter.
                var index = i;
                // Stops at the first piece that already has a handler, so running the load again
                // adds no second handler.
                if (_pieceGroups[i].GetPiece.OnRotationStart != null)
                    break;
                _pieceGroups[i].GetPiece.OnRotationStart += () => MakeRotation(index);
            }
        }

        protected override bool CheckWin()
        {
            // Odd-indexed pieces sit between the scored ones and are not checked; their items
            // count only through the shared edges.
            return _state.PieceInfos
                .Where((piece, index) => index % 2 == 0)
                .All(piece => piece.CorrectItemIds.Contains(piece.CurrentLeftItemId) &&
                              piece.CorrectItemIds.Contains(piece.CurrentRightItemId));
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
            // Clearing the handlers stops any further rotations after the win.
            UnsubscribePieces();
        }

        private void SetupPieces()
        {
            // Runs in ascending order, so an item shared by two pieces ends up under the
            // higher-indexed piece's left slot.
            for (var i = 0; i < _state.PieceInfos.Count; i++)
            {
                SetupPieceItems(i);
            }
        }

        private void SetupPieceItems(int pieceIndex)
        {
            // Slot 0 of the piece's transforms holds the left item and slot 1 holds the right
            // item.
            _items[_state.PieceInfos[pieceIndex].CurrentLeftItemId].transform.SetParent(_pieceGroups[pieceIndex].GetPiece.GetTransforms[0]);
            _items[_state.PieceInfos[pieceIndex].CurrentLeftItemId].transform.localPosition = Vector2.zero;
            _items[_state.PieceInfos[pieceIndex].CurrentLeftItemId].transform.localScale = Vector3.one;

            _items[_state.PieceInfos[pieceIndex].CurrentRightItemId].transform.SetParent(_pieceGroups[pieceIndex].GetPiece.GetTransforms[1]);
            _items[_state.PieceInfos[pieceIndex].CurrentRightItemId].transform.localPosition = Vector2.zero;
            _items[_state.PieceInfos[pieceIndex].CurrentRightItemId].transform.localScale = Vector3.one;
        }

        private void MakeRotation(int index)
        {
            // The lock is held for the whole tween and released in the completion callback.
            LockController.Instance.Lock(this);
            // Pulls both items, including any shared item currently parented to a neighbour, onto
            // this piece so they turn with it.
            SetupPieceItems(index);

            _pieceGroups[index].GetPiece.Rotate(
                ROTATION_DURATION,
                () =>
                {
                    UpdateState(index);
                    LockController.Instance.UnLock(this);
                    // The win is checked only after the state is updated and saved.
                    if (CheckWin())
                        Win();
                });
        }

        private void UpdateState(int index)
        {
            (_pieceGroups[index].GetPiece.GetTransforms[0], _pieceGroups[index].GetPiece.GetTransforms[1]) =
                (_pieceGroups[index].GetPiece.GetTransforms[1], _pieceGroups[index].GetPiece.GetTransforms[0]);

            (_state.PieceInfos[index].CurrentLeftItemId, _state.PieceInfos[index].CurrentRightItemId) =
                (_state.PieceInfos[index].CurrentRightItemId, _state.PieceInfos[index].CurrentLeftItemId);

            // After a 180 degree turn the transform that was on the right now sits on the left, so
            // swapping the array keeps index 0 as the left slot.
            if (index - 1 >= 0)
            {
                // Example: rotating piece 1 from (1,2) to (2,1) sets piece 0's right item to 2 and
                // piece 2's left item to 1.
                _state.PieceInfos[index - 1].CurrentRightItemId = _state.PieceInfos[index].CurrentLeftItemId;
            }

            if (index + 1 < _state.PieceInfos.Count)
            {
                _state.PieceInfos[index + 1].CurrentLeftItemId = _state.PieceInfos[index].CurrentRightItemId;
            }

            SaveState();
        }

        private void UnsubscribePieces()
        {
            foreach (var pieceGroup in _pieceGroups)
            {
                pieceGroup.GetPiece.OnRotationStart = null;
            }
        }
    }
}
