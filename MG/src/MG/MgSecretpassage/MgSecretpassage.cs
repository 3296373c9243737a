/*
 * Runs the tile-placement stage. Init wires every tile's OnValueChange to ChangeState, which
 * records in State.Map which tile's Right value now sits on each tile and raises OnStateUpdate.
 * UpdateState rebuilds the tiles from such a map. The stage is won when each tile's Current equals
 * its Right.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

namespace MG.MgSecretpassage
{
    public class MgSecretpassage : AMgStageController<MgSecretpassage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One entry per tile, in _tiles order: -1 for empty, otherwise the index of the tile
            /// whose Right value was placed there.
            /// </summary>
            public List<int> Map;
        }
    
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        [SerializeField] 
        private List<TileController> _tiles = new List<TileController>();

        public override void Init()
        {
            foreach (var tile in _tiles)
            {
                tile.Init();
                tile.OnValueChange += ChangeState;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State()
            {
                Map = new List<int>()
            };

            for (int i = 0; i < _tiles.Count; i++)
            {
                state.Map.Add(-1);
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _tiles.Find(x => x.Right != x.Current) == null;
        } 
    
        public override IEnumerator Skip(bool isChained)
        {
            foreach (var tile in _tiles)
            {
                tile.SetImage(tile.Right, false);
            }
            
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            for (int i = 0; i < _tiles.Count; i++)
            {
                if (_state.Map[i] > -1)
                {
                    // Map stores a tile index, so the image shown is that tile's Right; for Map[2]
                    // = 5, tile 2 shows tile 5's Right.
                    _tiles[i].SetImage(_tiles[_state.Map[i]].Right, false);
                }
                else
                {
                    // Empty entries clear the cell and reopen it for input.
                    _tiles[i].ClearCell();
                    _tiles[i].SetInput(true);
                }
            }
        }

        private void ChangeState(TileController tile, DragObject obj)
        {
            int tileIndex = _tiles.FindIndex(x => x == tile);
            int imageIndex = _tiles.FindIndex(x => x.Right == obj);
            // newState is the same object as _state, so the map is updated in place before being
            // reported.
            State newState = _state;
            newState.Map[tileIndex] = imageIndex;
            OnStateUpdate?.Invoke(newState);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
    }
}
