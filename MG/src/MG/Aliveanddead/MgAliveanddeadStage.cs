/*
 * Runs a puzzle of concentric layers of tiles around a rotating center object. The player turns
 * the center in fixed angle steps and taps tiles. A tapped tile slides inward, and it sticks to
 * the center only when the center sits at that tile's win angle and its linked tile in the
 * previous layer is already placed. State stores, per layer, the indices of placed tiles plus the
 * center angle. UpdateState rebuilds the scene from it, RotateCenter and OnTileClick change it and
 * raise OnStateUpdate, and Skip places every remaining tile. Init must run first, since it records
 * each tile's starting position, angle and Button. _tilesStartIndexOffsets decides which free
 * tiles may be tapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Aliveanddead
{
    public class MgAliveanddeadStage : AMgStageController<MgAliveanddeadStage.State>
    {
        private const float MOVE_DURATION = 0.3f;
        
        /// <summary>
        /// Layers[i] lists the indices of placed tiles in layer i, in placement order. CenterAngle
        /// is the center's z rotation in degrees, kept in 0..359 by RotateCenter.
        /// </summary>
        public class State : IMgStageState
        {
            public List<List<int>> Layers;
            public int CenterAngle;
        }

        [SerializeField] 
        private int _angleStep;

        [SerializeField] 
        private Transform _centerObject;
        
        [SerializeField] 
        private Transform _tilesParent;

        [SerializeField]
        private Layer[] _layers;
        
        [SerializeField] 
        private AudioClip _moveAudio;

        [SerializeField] 
        private AudioClip _moveBackAudio;

        [SerializeField] 
        private AudioClip _rotateAudio;
        
        /// <summary>
        /// Snapshots taken in Init, indexed [layer][tile] like _layers[i].Tiles. They are used to
        /// put tiles back on reset or after a rejected tap.
        /// </summary>
        private List<Vector2>[] _initialTilePositions;
        private List<Button>[] _tileButtons;
        private List<float>[] _initialTileAngles;
        /// <summary>
        /// One list per layer, with one entry per placed tile. Each entry is the tile's index
        /// shifted by how many angle steps the center has turned since placement, wrapped into
        /// 0.._tileInOneLayerCount-1. HandleRaycasts reads it to find slots that are already taken.
        /// </summary>
        private List<List<int>> _tilesStartIndexOffsets;
        
        /// <summary>
        /// Taken from the first layer but used as the modulus for every layer, so every layer is
        /// expected to hold the same number of tiles.
        /// </summary>
        private int _tileInOneLayerCount;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _tileInOneLayerCount = _layers[0].Tiles.Length;
            
            _initialTilePositions = new List<Vector2>[_layers.Length];
            for (int i = 0; i < _initialTilePositions.Length; i++)
            {
                _initialTilePositions[i] = new List<Vector2>();
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    _initialTilePositions[i].Add(_layers[i].Tiles[j].transform.localPosition);
                }
            }
            
            _tileButtons = new List<Button>[_layers.Length];
            for (int i = 0; i < _tileButtons.Length; i++)
            {
                _tileButtons[i] = new List<Button>();
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    _tileButtons[i].Add(_layers[i].Tiles[j].GetComponent<Button>());
                }
            }
            
            _initialTileAngles = new List<float>[_layers.Length];
            for (int i = 0; i < _initialTileAngles.Length; i++)
            {
                _initialTileAngles[i] = new List<float>();
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    _initialTileAngles[i].Add(_layers[i].Tiles[j].transform.localEulerAngles.z);
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State
            {
                Layers = new List<List<int>>(),
                CenterAngle = 0
            };
            for (int i = 0; i < _layers.Length; i++)
            {
                state.Layers.Add(new List<int>()); 
            }
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            for (int i = 0; i < _layers.Length; i++)
            {
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    MgAliveanddeadTile tile = _layers[i].Tiles[j];
                    
                    // A placed tile is moved inward and reparented while the center is turned to
                    // the tile's win angle. When the center is turned back to the saved angle at
                    // the end, the tile rides with it to the spot it held after placement.
                    if (_state.Layers[i].Contains(j))
                    {
                        _centerObject.localEulerAngles = new Vector3(0, 0, tile.CenterWinAngle);
                        tile.transform.localPosition = Vector2.MoveTowards(tile.transform.localPosition, _centerObject.localPosition, _layers[i].DistanceToMove);
                        tile.transform.SetParent(_centerObject);
                        _tileButtons[i][j].interactable = false;
                    }
                    else
                    {
                        // Unplaced tiles return to their recorded spot and angle under
                        // _tilesParent. They are tappable only in the first layer, or when the
                        // same index in the previous layer is placed; HandleRaycasts then narrows
                        // this further.
                        tile.transform.localPosition = _initialTilePositions[i][j];
                        tile.transform.SetParent(_tilesParent);
                        tile.transform.localEulerAngles = new Vector3(0, 0, _initialTileAngles[i][j]);
                        _tileButtons[i][j].interactable = i == 0 || _state.Layers[i - 1].Contains(j);
                    }
                }    
            }
            
            _centerObject.localEulerAngles = new Vector3(0, 0, state.CenterAngle);
            
            // Must come before HandleRaycasts, which reads the offset lists built here.
            FillTilesStartIndexOffsets();
            HandleRaycasts();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Hiding returns every tile to _tilesParent and tweens it to its recorded angle
                // and position over 0.6 s. The center also takes 0.6 s to turn back to 0, so
                // onComplete on the center's tween fires as the tiles arrive.
                for (int i = 0; i < _layers.Length; i++)
                {
                    for (int j = 0; j < _layers[i].Tiles.Length; j++)
                    {
                        Transform tileTransform = _layers[i].Tiles[j].transform;
                        tileTransform.SetParent(_tilesParent);
                        tileTransform.DOLocalRotate(new Vector3(0, 0, _initialTileAngles[i][j]), 0.6f);
                        tileTransform.DOLocalMove(_initialTilePositions[i][j], 0.6f);
                    }
                }

                // The rotate sound plays only when the center actually has to turn.
                if (_centerObject.localEulerAngles.z != 0)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateAudio, false, 1f, 1f);
                }
                
                _centerObject.DOLocalRotate(new Vector3(0, 0, 0), 0.6f)
                    .OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override void EndStage(Action onComplete)
        {
            // Disables every tile before the base class ends the stage, so no tap can start during
            // the ending.
            for (int i = 0; i < _tileButtons.Length; i++)
            {
                for (int j = 0; j < _tileButtons[i].Count; j++)
                {
                    _tileButtons[i][j].interactable = false;
                }
            }
            
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // Won when, for each layer, the number of placed entries equals that layer's tile
            // count.
            for (int i = 0; i < _state.Layers.Count; i++)
            {
                if (_state.Layers[i].Count != _layers[i].Tiles.Length)
                {
                    return false;
                }
            }
            
            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Copies the placed indices first, so the loop below still knows which tiles need
            // animating after _state is replaced.
            State tempState = new State
            {
                Layers = new List<List<int>>(),
                CenterAngle = _state.CenterAngle
            };
            for (int i = 0; i < _state.Layers.Count; i++)
            {
                tempState.Layers.Add(new List<int>());
                for (int j = 0; j < _state.Layers[i].Count; j++)
                {
                    tempState.Layers[i].Add(_state.Layers[i][j]);
                }
            }
            
            // The full state, with every index in every layer and CenterAngle 0, is built and
            // raised through OnStateUpdate before any animation runs.
            _state = new State
            {
                Layers = new List<List<int>>(),
                CenterAngle = 0
            };
            for (int i = 0; i < _layers.Length; i++)
            {
                _state.Layers.Add(new List<int>());
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    _state.Layers[i].Add(j);
                }
            }
            
            OnStateUpdate?.Invoke(_state);

            bool isReadyToContinue = false;
            
            for (int i = 0; i < _layers.Length; i++)
            {
                for (int j = 0; j < _layers[i].Tiles.Length; j++)
                {
                    // For each tile not placed before, the center turns to the tile's win angle,
                    // then the tile moves inward by its layer's distance and is reparented to the
                    // center. The coroutine waits on isReadyToContinue, so only one tile moves at
                    // a time.
                    isReadyToContinue = false;
                    
                    if (!tempState.Layers[i].Contains(j))
                    {
                        _centerObject.DOLocalRotate(new Vector3(0, 0, _layers[i].Tiles[j].CenterWinAngle), MOVE_DURATION)
                            .OnComplete(() =>
                            {
                                // The lambdas capture the loop variables i and j themselves, so
                                // they depend on the WaitWhile below holding the loop until both
                                // tweens finish.
                                Transform tile = _layers[i].Tiles[j].transform;
                                float tileDistance = Vector2.Distance(_centerObject.localPosition, tile.localPosition);
                                float distanceToMove = _layers[i].DistanceToMove;
                                Vector2 tileMoveFinalPosition = Vector2.MoveTowards(tile.localPosition, _centerObject.localPosition, distanceToMove);

                                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveAudio, false, 1f, 1f);
                                
                                tile.DOLocalMove(tileMoveFinalPosition, MOVE_DURATION)
                                    .OnComplete(() =>
                                    {
                                        tile.SetParent(_centerObject);
                                        isReadyToContinue = true;
                                    });
                            });    
                    }
                    else
                    {
                        isReadyToContinue = true;
                    }

                    yield return new WaitWhile(() => !isReadyToContinue);
                }
            }
            
            // _state now lists every index in every layer, so CheckWin holds here and completion
            // is raised.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Turns the center one step and holds the lock until the tween ends; only then are
        /// CenterAngle saved, OnStateUpdate raised and tappability recomputed. Example with
        /// _angleStep 45: CenterAngle 0 and direction -1 give -45, which wraps to 315.
        /// </summary>
        public void RotateCenter(int direction)
        {
            LockController.Instance.Lock(this);

            int targetAngle = _state.CenterAngle + direction * _angleStep;

            // A single wrap keeps the result in 0..359 as long as direction * _angleStep lies
            // between -360 and 360.
            if (targetAngle >= 360)
            {
                targetAngle -= 360;
            }
            else if (targetAngle < 0)
            {
                targetAngle = 360 + targetAngle;
            }
            
            // Offsets move opposite to the rotation, one slot per step. Shifting them now means
            // they already match the target angle when HandleRaycasts reads them after the tween.
            ShiftTilesStartIndexOffsets(-direction);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateAudio, false, 1f, 1f);
            
            _centerObject.DOLocalRotate(new Vector3(0, 0, targetAngle), MOVE_DURATION)
                .OnComplete(() =>
                {
                    _state.CenterAngle = targetAngle;
            
                    OnStateUpdate?.Invoke(_state);
            
                    HandleRaycasts();
                    
                    LockController.Instance.UnLock(this);
                });
        }

        /// <summary>
        /// Rebuilds the offsets from the saved state. For each placed index it adds the number of
        /// angle steps between the tile's win angle and the current center angle, then wraps the
        /// result into 0.._tileInOneLayerCount-1. Example with _angleStep 45 and 8 tiles: index 2,
        /// win angle 90, center 180 gives (90-180)/45 = -2, so (2-2)%8 = 0. Index 3, win angle 270,
        /// center 0 gives (3+6)%8 = 1.
        /// </summary>
        private void FillTilesStartIndexOffsets()
        {
            _tilesStartIndexOffsets = new List<List<int>>();
            for (int i = 0; i < _state.Layers.Count; i++)
            {
                _tilesStartIndexOffsets.Add(_state.Layers[i].ToList());

                for (int j = 0; j < _tilesStartIndexOffsets[i].Count; j++)
                {
                    _tilesStartIndexOffsets[i][j] = (_tilesStartIndexOffsets[i][j] + (_layers[i].Tiles[_state.Layers[i][j]].CenterWinAngle - _state.CenterAngle) / _angleStep % _tileInOneLayerCount) % _tileInOneLayerCount;
                    
                    // C# % keeps the sign of the left operand, so negative results are lifted back
                    // into range.
                    if (_tilesStartIndexOffsets[i][j] < 0)
                    {
                        _tilesStartIndexOffsets[i][j] += _tileInOneLayerCount;
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds shiftValue to every offset and wraps it. With 8 tiles, offset 0 shifted by -1 gives
        /// -1, which becomes 7.
        /// </summary>
        private void ShiftTilesStartIndexOffsets(int shiftValue)
        {
            for (int i = 0; i < _tilesStartIndexOffsets.Count; i++)
            {
                for (int j = 0; j < _tilesStartIndexOffsets[i].Count; j++)
                {
                    _tilesStartIndexOffsets[i][j] = (_tilesStartIndexOffsets[i][j] + shiftValue) % _tileInOneLayerCount;
                    
                    if (_tilesStartIndexOffsets[i][j] < 0)
                    {
                        _tilesStartIndexOffsets[i][j] += _tileInOneLayerCount;
                    }
                }
            }
        }

        /// <summary>
        /// Looks at each free tile whose layer is 0, or whose same index in the previous layer is
        /// placed. Its button is enabled only when no layer from this one outward has a placed
        /// offset equal to the tile's index. Placed tiles, and tiles whose previous-layer tile is
        /// not placed, keep the interactable value they already have.
        /// </summary>
        private void HandleRaycasts()
        {
            for (int i = 0; i < _tileButtons.Length; i++)
            {
                for (int j = 0; j < _tileButtons[i].Count; j++)
                {
                    if (!_state.Layers[i].Contains(j))
                    {
                        if (i == 0 || _state.Layers[i - 1].Contains(j))
                        {
                            bool tileHasSpaceToMove = true;
                            for (int k = i; k < _tileButtons.Length; k++)
                            {
                                if (_tilesStartIndexOffsets[k].Contains(j))
                                {
                                    tileHasSpaceToMove = false;
                                    break;
                                }                                
                            }
                            _tileButtons[i][j].interactable = tileHasSpaceToMove;
                        }
                    }
                }    
            }
        }

        /// <summary>
        /// Every tap slides the tile inward first and is judged only when the move ends. The lock
        /// stays held through the return move on a miss, or through the bookkeeping on a hit.
        /// </summary>
        public void OnTileClick(MgAliveanddeadTile tile)
        {
            LockController.Instance.Lock(this);
            
            Transform tileTransform = tile.transform;
            float tileDistance = Vector2.Distance(_centerObject.localPosition, tileTransform.localPosition);
            float distanceToMove = _layers[tile.LayerIndex].DistanceToMove;
            Vector2 tileMoveFinalPosition = Vector2.MoveTowards(tileTransform.localPosition, _centerObject.localPosition, distanceToMove);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveAudio, false, 1f, 1f);
            
            tileTransform.DOLocalMove(tileMoveFinalPosition, MOVE_DURATION)
                .OnComplete(() =>
                {
                    // Uses the tile's linked previous-layer tile rather than the same index, and
                    // requires the center to sit exactly on the tile's win angle.
                    bool isCorrespondingTileFromPreviousLayerInPlace = (tile.LayerIndex == 0 || _state.Layers[tile.LayerIndex - 1].Contains(tile.CorrespondingTileFromPreviousLayer.TileIndex));
                    
                    if (tile.CenterWinAngle != _state.CenterAngle || !isCorrespondingTileFromPreviousLayerInPlace)
                    {
                        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveBackAudio, false, 1f, 1f);
                        tileTransform.DOLocalMove(_initialTilePositions[tile.LayerIndex][tile.TileIndex], MOVE_DURATION)
                            .OnComplete(() =>
                            {
                                LockController.Instance.UnLock(this);
                            });
                    }
                    else
                    {
                        tileTransform.SetParent(_centerObject);

                        _tileButtons[tile.LayerIndex][tile.TileIndex].interactable = false;
                        
                        // The offset added is the tile's own index, since the center sits at the
                        // tile's win angle and the step term used in FillTilesStartIndexOffsets is
                        // zero there.
                        _tilesStartIndexOffsets[tile.LayerIndex].Add(tile.TileIndex);
                        
                        _state.Layers[tile.LayerIndex].Add(tile.TileIndex);
                        OnStateUpdate?.Invoke(_state);

                        // Placing a tile opens the tile with the same index in the next layer;
                        // only a placement in the last layer can finish the stage.
                        if (tile.LayerIndex < _layers.Length - 1)
                        {
                            _tileButtons[tile.LayerIndex + 1][tile.TileIndex].interactable = true;    
                        }
                        else
                        {
                            if (CheckWin())
                            {
                                OnStageCompleted?.Invoke();
                            }
                        }
                        
                        LockController.Instance.UnLock(this);
                    }
                });
        }
    }
}
