using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MG.MmgNewassignment
{
  /// <summary>
  /// Mini-game controller just suppurates visual state
  /// </summary>
  public class MmgNewassignment : AMgStageController<MmgNewassignment.State>
  {
    public class State : IMgStageState
    {
      public int[] Map;
    }

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageFailed = () => {};
    public override event Action OnStageCompleted;

    [SerializeField]
    private TileInfo[] _tiles;
    [SerializeField]
    private int[] _startTilesIndexes;
    [SerializeField]
    private bool[] _isCellReversed;
    [SerializeField]
    private SwapObject[] _swapObjects;
    
    [SerializeField]
    private GameObject _tileParentObject;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private AudioClip _skipSound;

    private List<Vector3> _positions = new List<Vector3>();

    /// <summary>
    /// Call this method right after controller instantiation from prefab.
    /// Set up references, listeners and visual state here.
    /// Does not start game.
    /// </summary>
    public override void Init()
    {
      // Init may be called again; positions and listeners are set up only once, so handlers are
      // never subscribed twice.
      if (_positions.Count < 1)
      {
        foreach (var tile in _tiles)
        {
          // Cell positions are read from the scene once and are the fixed slots tiles move
          // between.
          _positions.Add(tile.Sprite.transform.localPosition);
        }

        foreach (var swapButton in _swapObjects)
        {
          swapButton.OnMouseClick += AttachCells;
          swapButton.OnEndOfAnimation += EndOfAnimaton;
          swapButton.Init();
        }

        _state = GetDefaultState() as State;
      }
    }

    /// <summary>
    /// Return object with default params for game
    /// </summary>
    public override IMgStageState GetDefaultState()
    {
      State state = new State
      {
        Map = new int[_tiles.Length]
      };

      // _startTilesIndexes must hold at least as many entries as there are tiles or the copy
      // throws.
      Array.Copy(_startTilesIndexes, state.Map, _tiles.Length);
      
      return state;
    }

    /// <summary>
    /// Turns elements visibility as is requested.
    /// Usually it is only called with `false` param before `Skip()` to return state just to default
    /// </summary>
    public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
    {
      _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
      {
        onComplete?.Invoke();
      });
    }

    /// <summary>
    /// Return true if controller thinks game is finished.
    /// Usually controller makes it true as part of `Skip()` method.
    /// </summary>
    public override bool CheckWin()
    {
      // The puzzle is solved when every slot holds its own index.
      return IterateMapWith(IsInRightPosition);
    }

    /// <summary>
    /// Just update current visual game state.
    /// Does not start or stop game, cleanups game window if game was finished.
    /// </summary>
    public override void UpdateState(State state)
    {
      _state = state;

      // Listeners are notified before the visuals are rebuilt from the map.
      OnStateUpdate?.Invoke(_state);
      IterateMapWith(LoadPosition);
      IterateMapWith(LoadRotation);
    }

    private void AttachCells(SwapObject obj)
    {
      // Tiles are parented to the rotating halves so they turn with the swap animation.
      _tiles[obj.TopCellIndex].Sprite.transform.SetParent(obj.Up.transform);
      _tiles[obj.BottomCellIndex].Sprite.transform.SetParent(obj.Down.transform);
    }

    private void EndOfAnimaton(SwapObject obj)
    {
      // An index outside the map leaves the tiles parented to the swap halves.
      if (SwapMapsIndexes(obj.TopCellIndex, obj.BottomCellIndex))
      {
        _tiles[obj.TopCellIndex].Sprite.transform.SetParent(_tileParentObject.transform);
        _tiles[obj.BottomCellIndex].Sprite.transform.SetParent(_tileParentObject.transform);
  
        // Tiles are placed in each other's slots, then the array is swapped so _tiles[i] again
        // means the tile in slot i.
        _tiles[obj.TopCellIndex].Sprite.transform.localPosition = _positions[obj.BottomCellIndex];
        _tiles[obj.BottomCellIndex].Sprite.transform.localPosition = _positions[obj.TopCellIndex];
  
        (_tiles[obj.TopCellIndex], _tiles[obj.BottomCellIndex]) = (_tiles[obj.BottomCellIndex], _tiles[obj.TopCellIndex]);
  
        // Restoring rotation also releases the input lock taken on click.
        obj.SetStartRotation();
      }
    }

    /// <summary>
    /// Used by facade while game is finish shows some visual settings to user
    /// </summary>
    public override IEnumerator Skip(bool isChained)
    {
      LockController.Instance.Lock(this);
      AudioSystem.Instance.PlayEffectSound(_skipSound);

      _canvasGroup.DOFade(0, 0.3f).OnComplete(() =>
      {
        // The solved map is the identity: slot i holds tile i.
        _state.Map = new int[_startTilesIndexes.Length];
        for (var i = 0; i < _state.Map.Length; i++)
        {
          _state.Map[i] = i;
        }

        UpdateState(_state);

        _canvasGroup.DOFade(1, 0.3f).OnComplete(() =>
        {
          // A fade to the value already reached acts as a one-second pause before unlocking.
          _canvasGroup.DOFade(1, 1).OnComplete((() =>
          {
            LockController.Instance.UnLock(this);

            // Completion is raised only if the rebuilt map really is solved.
            if (CheckWin())
            {
              OnStageCompleted?.Invoke();
            }
          }));
        });
      });

      yield return null;
    }

    private bool SwapMapsIndexes(int x, int y)
    {
      // Only upper bounds are checked; negative indices are not.
      if (x >= _state.Map.Length || y >= _state.Map.Length)
      {
        Debug.LogWarning("Map does not contain element.");
        return false;
      }

      (_state.Map[x], _state.Map[y]) = (_state.Map[y], _state.Map[x]);
      OnStateUpdate?.Invoke(_state);
      if (CheckWin())
      {
        OnStageCompleted?.Invoke();
      }

      return true;
    }

    private bool IterateMapWith(Func<int, bool> func)
    {
      for (int i = 0; i < _state.Map.Length; i++)
      {
        if (!func(i)) return false;
      }

      return true;
    }

    private bool LoadPosition(int index)
    {
      // This finds the tile whose correct slot matches the map value for this cell and swaps it
      // in; a value with no matching tile stops the loop and leaves later cells unplaced.
      var secondIndex = Array.FindIndex(_tiles, x => x.RightPosition == _state.Map[index]);
      if (secondIndex < 0) return false;

      if (secondIndex != index)
      {
        (_tiles[secondIndex], _tiles[index]) = (_tiles[index], _tiles[secondIndex]);
        
        _tiles[index].Sprite.transform.localPosition = _positions[index];
        _tiles[secondIndex].Sprite.transform.localPosition = _positions[secondIndex];
      }

      return true;
    }

    private bool IsInRightPosition(int index)
    {
      return _state.Map[index] == index;
    }
    
    private bool LoadRotation(int index)
    {
      // Rotation comes from per-cell serialized flags, not from the map, so _isCellReversed needs
      // one entry per tile.
      _tiles[index].Sprite.transform.rotation = Quaternion.Euler(0, 0, _isCellReversed[index] ? 180 : 0);
      return true;
    }
  }
}
