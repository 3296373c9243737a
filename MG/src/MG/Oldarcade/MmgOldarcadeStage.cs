/*
 * Runs a side-scrolling runner mini-game. Init builds a row of ground tiles, a repeated background
 * and randomly spaced obstacles, then passes the obstacle colliders to the character. The play
 * button tweens the ground and background parents leftward at their configured speeds; when the
 * ground arrives, the state is marked won and completion is raised, while a collision reported by
 * the character stops every tween. UpdateState, Skip and EndStage place everything at either the
 * start or the finish coordinates recorded in Init. _isGameRunning and _isJumping gate input and
 * tell StopGame which tweens to kill.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Oldarcade
{
  /// <summary>
  /// Mini-game controller just suppurates visual state
  /// </summary>
  public class MmgOldarcadeStage : AMgStageController<MmgOldarcadeStage.State>
  {
    public class State : IMgStageState
    {
      public bool IsWon;
    }

    public bool IsGameRunning => _isGameRunning;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageFailed = () => {};
    public override event Action OnStageCompleted;

    /// <summary>
    /// Scales scroll durations: a layer of N tiles at speed S moves for N * 100 / S seconds, so 10
    /// ground tiles at speed 50 take 20 s.
    /// </summary>
    private const float SPEED_DIVIDER = 100;
    /// <summary>
    /// Length in seconds of the reset, skip and finish moves; character fades use half of it.
    /// </summary>
    private const float TWEEN_DURATION = 1;

    [SerializeField]
    private MmgOldarcadeCharacter _character;
    [SerializeField]
    private Transform _parentForInstantiatedGroundTiles;
    [SerializeField]
    private Transform _parentForInstantiatedBackTiles;
    [SerializeField]
    private RectTransform _startGroundTile;
    [SerializeField]
    private RectTransform _finishGroundTile;
    [SerializeField]
    private RectTransform _groundPrototype;
    [SerializeField]
    private RectTransform _movingBack;
    [SerializeField]
    private GameObject[] _obstaclesPrototypes;
    [SerializeField]
    private GameObject _finishObject;
    [SerializeField]
    private Image _winImage;
    [SerializeField]
    private Animator _joystickAnimator;
    [SerializeField]
    private Animator _playButtonAnimator;

    [SerializeField]
    private int _numberOfGroundTiles;
    [SerializeField]
    private float _groundSpeed;
    [SerializeField]
    private float _backSpeed;
    [SerializeField]
    private float _minDistanceBetweenObstacles;
    [SerializeField]
    private float _maxDistanceBetweenObstacles;
    [SerializeField]
    private float _jumpHeight;
    [SerializeField]
    private float _jumpTime;
    [SerializeField]
    private AudioClip _collisionAudio;

    /// <summary>
    /// True only while the scroll tweens started by OnPlayButtonClick are running; it blocks a
    /// second start and lets jumps happen.
    /// </summary>
    private bool _isGameRunning;
    /// <summary>
    /// Blocks a new jump until the current jump tween completes or StopGame kills it.
    /// </summary>
    private bool _isJumping;
    private Transform _characterTransform;
    /// <summary>
    /// Captured once in Init; restarts, resets and UpdateState return the parents here, and the
    /// destinations are measured from it.
    /// </summary>
    private Vector2 _startGroundTilesParentCoordinates;
    private Vector2 _startBackTilesParentCoordinates;
    private Vector2 _characterStartPosition;
    private int _numberOfBackTiles;
    private CanvasGroup _characterCanvasGroup;

    public override void Init()
    {
      _startGroundTilesParentCoordinates = _parentForInstantiatedGroundTiles.localPosition;
      _startBackTilesParentCoordinates = _parentForInstantiatedBackTiles.localPosition;

      _characterCanvasGroup = _character.GetComponent<CanvasGroup>();

      // The background count covers the scroll distance scaled by the speed ratio, plus one tile.
      // With backSpeed 20, 10 ground tiles and groundSpeed 50, that is 20 * 10 / 50 + 1 = 5 tiles.
      _numberOfBackTiles = (int)Math.Ceiling(_backSpeed * _numberOfGroundTiles / _groundSpeed + 1);
      GenerateGround();
      GenerateBack();

      // Obstacles are built before the character is initialised because the character receives
      // their colliders.
      List<Collider2D> obstacles = GenerateObstacles();

      _character.Init(this, obstacles);

      _characterTransform = _character.transform;
      _characterStartPosition = _characterTransform.localPosition;

      // Passing true also finds a zone on inactive parents, so the game stops when that zone
      // starts closing.
      ZoneControllerBase zone = GetComponentInParent<ZoneControllerBase>(true);

      if (zone != null)
      {
        zone.OnPreClose.AddListener(StopGame);
      }
    }

    /// <summary>
    /// Generate game ground out of given prototype
    /// </summary>
    private void GenerateGround()
    {
      // this should be opposite but since game is horizontal we use width for coordinates
      float tileSize = _groundPrototype.sizeDelta.x;

      // The prototype becomes the tile after the start tile, and the loop adds
      // _numberOfGroundTiles - 3 clones. With 10 tiles that is start, prototype, 7 clones and
      // finish; any value below 4 still yields 3 tiles.
      _groundPrototype.gameObject.SetActive(true);
      _groundPrototype.localPosition =
        _startGroundTile.localPosition + new Vector3(_startGroundTile.sizeDelta.x, 0, 0);
      float x = _groundPrototype.localPosition.x;
      float y = _groundPrototype.localPosition.y;
      // Starts as the prototype so that the finish tile can still be placed when the loop adds no
      // clones.
      GameObject instance = _groundPrototype.gameObject;
      for (int i = 0; i < _numberOfGroundTiles - 3; i++)
      {
        instance = Instantiate(_groundPrototype.gameObject, _parentForInstantiatedGroundTiles);
        instance.transform.localPosition = new Vector3(x + tileSize * (i + 1), y, 0);
        instance.SetActive(true);
      }

      _finishGroundTile.localPosition = instance.transform.localPosition +
                                        new Vector3(tileSize, 0, 0);
      _startGroundTile.gameObject.SetActive(true);
      _finishGroundTile.gameObject.SetActive(true);
    }

    /// <summary>
    /// Generate background out of given prototype
    /// </summary>
    private void GenerateBack()
    {
      float tileSize = _movingBack.sizeDelta.x;
      float x = _movingBack.localPosition.x;
      float y = _movingBack.localPosition.y;
      // The original background counts as the first tile, so only _numberOfBackTiles - 1 clones
      // are added, each one width further right.
      for (int i = 0; i < _numberOfBackTiles - 1; i++)
      {
        GameObject instance = Instantiate(_movingBack.gameObject, _parentForInstantiatedBackTiles);
        instance.transform.localPosition = new Vector3(x + tileSize * (i + 1), y, 0);
      }
    }

    /// <summary>
    /// Generate obstacles in between ground tiles
    /// </summary>
    private List<Collider2D> GenerateObstacles()
    {
      List<Collider2D> obstacles = new List<Collider2D>();

      float y = _groundPrototype.localPosition.y;
      // Obstacles run from half the start tile's width past its position up to half the finish
      // tile's width before its position. Each step is a random distance between the minimum and
      // maximum, so the minimum must be positive for the loop to end.
      float currentX = _startGroundTile.localPosition.x + _startGroundTile.sizeDelta.x / 2;
      float maxX = _finishGroundTile.localPosition.x - _finishGroundTile.sizeDelta.x / 2;

      while (currentX < maxX)
      {
        // The integer overload excludes the upper bound, so any prototype index can be picked.
        int index = UnityEngine.Random.Range(0, _obstaclesPrototypes.Length);

        GameObject obstaclePrototype = _obstaclesPrototypes[index];

        GameObject obstacle = Instantiate(obstaclePrototype, _parentForInstantiatedGroundTiles);
        obstacle.transform.localPosition = new Vector2(currentX, y);
        obstacle.SetActive(true);
        obstacles.Add(obstacle.GetComponent<Collider2D>());
        currentX +=
          UnityEngine.Random.Range(_minDistanceBetweenObstacles, _maxDistanceBetweenObstacles);
      }

      return obstacles;
    }

    /// <summary>
    /// Return object with default params for game
    /// </summary>
    public override IMgStageState GetDefaultState()
    {
      return new State
      {
        IsWon = false
      };
    }

    /// <summary>
    /// Just update current visual game state.
    /// Does not start or stop game, cleanups game window if game was finished.
    /// </summary>
    public override void UpdateState(State state)
    {
      _state = state;
      // The colour is handled as a Vector4 so that its alpha, w, can be set before it is assigned
      // back.
      Vector4 color = _winImage.color;

      if (!_state.IsWon)
      {
        // A state that is not won puts the layers and the character back at their start positions
        // and hides the win image.
        SetStartCoordinates();
        color.w = 0;
      }
      else
      {
        _parentForInstantiatedGroundTiles.localPosition =
          new Vector2(GetGroundDestinationX(), _startGroundTilesParentCoordinates.y);
        _parentForInstantiatedBackTiles.localPosition =
          new Vector2(GetBackDestinationX(), _startBackTilesParentCoordinates.y);
        // This is read after the ground parent has moved because the destination comes from the
        // finish tile's current world position.
        _characterTransform.localPosition = GetCharacterDestination();
        color.w = 1;
      }

      _winImage.color = color;

      _character.SetAnimationTrigger("idle");
    }

    private void SetStartCoordinates()
    {
      _parentForInstantiatedGroundTiles.localPosition = _startGroundTilesParentCoordinates;
      _parentForInstantiatedBackTiles.localPosition = _startBackTilesParentCoordinates;
      _characterTransform.localPosition = _characterStartPosition;
    }

    /// <summary>
    /// Turns elements visibility as is requested.
    /// Usually it is only called with `false` param before `Skip()` to return state just to default
    /// </summary>
    public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
    {
      // Hiding stops play and fades the character out. It then scrolls both layers back linearly
      // if the ground has moved, and onComplete follows the ground tween.
      if (!isVisible)
      {
        StopGame();
        _characterCanvasGroup.DOFade(0, TWEEN_DURATION / 2).OnComplete(() =>
        {
          // Only the ground position is compared; if the ground is already home, the callback runs
          // at once.
          if (_parentForInstantiatedGroundTiles.localPosition.x != _startGroundTilesParentCoordinates.x)
          {
            _parentForInstantiatedBackTiles.DOLocalMoveX(_startBackTilesParentCoordinates.x, TWEEN_DURATION)
                                           .SetEase(Ease.Linear);
            _parentForInstantiatedGroundTiles.DOLocalMoveX(_startGroundTilesParentCoordinates.x, TWEEN_DURATION)
                                             .SetEase(Ease.Linear).OnComplete(() =>
                                             {
                                               onComplete?.Invoke();
                                             });
          }
          else
          {
            onComplete?.Invoke();
          }
        });
      }
      else
      {
        _characterCanvasGroup.DOFade(1, TWEEN_DURATION / 2).OnComplete(() =>
        {
          onComplete?.Invoke();
        });
      }
    }


    /// <summary>
    /// Return true if controller thinks game is finished.
    /// Usually controller makes it true as part of `Skip()` method.
    /// </summary>
    public override bool CheckWin()
    {
      return _state.IsWon;
    }

    /// <summary>
    /// Called by Facade, do animations if required and complete state, preparing for clean up
    /// </summary>
    public override void EndStage(Action onComplete = null)
    {
      // Input stays locked from here until the win blinks finish.
      LockController.Instance.Lock(this);
      StopGame();

      Vector2 destination = GetCharacterDestination();

      // The character runs to the finish tile over TWEEN_DURATION. Then five 0.25 s fades, 1.25 s
      // in total, blink the win image three times and leave it visible.
      _character.SetAnimationTrigger("run");
      _characterTransform.DOLocalMove(destination, TWEEN_DURATION).OnComplete(() =>
      {
        _character.SetAnimationTrigger("win");

        Sequence imageBlinksSequence = DOTween.Sequence();

        imageBlinksSequence.Append(_winImage.DOFade(1, 0.25f));
        imageBlinksSequence.Append(_winImage.DOFade(0, 0.25f));
        imageBlinksSequence.Append(_winImage.DOFade(1, 0.25f));
        imageBlinksSequence.Append(_winImage.DOFade(0, 0.25f));
        imageBlinksSequence.Append(_winImage.DOFade(1, 0.25f));

        // The sequence is completed and killed if this object is disabled, so the unlock and base
        // EndStage still run.
        imageBlinksSequence.Play().SetLink(this.gameObject,LinkBehaviour.CompleteAndKillOnDisable).OnComplete(() =>
        {
          LockController.Instance.UnLock(this);
          base.EndStage(onComplete);
        });
      });
    }

    /// <summary>
    /// Used by facade while game is finish shows some visual settings to user
    /// </summary>
    public override IEnumerator Skip(bool isChained)
    {
      // The won state is reported first; the visuals catch up afterwards.
      _state.IsWon = true;
      OnStateUpdate?.Invoke(_state);

      StopGame();

      // The character fades out over 0.5 s and the layers slide to their end positions over 1 s.
      // The character then returns to its start position and fades in over 0.5 s, about the 2 s
      // waited below.
      _characterCanvasGroup.DOFade(0, TWEEN_DURATION / 2).OnComplete(() =>
      {
        _parentForInstantiatedBackTiles.DOLocalMoveX(GetBackDestinationX(), TWEEN_DURATION)
                                       .SetEase(Ease.Linear);
        _parentForInstantiatedGroundTiles.DOLocalMoveX(GetGroundDestinationX(), TWEEN_DURATION)
                                         .SetEase(Ease.Linear).OnComplete(() =>
                                         {
                                           _characterTransform.localPosition = _characterStartPosition;
                                           _characterCanvasGroup.DOFade(1, TWEEN_DURATION / 2);
                                         });
      });

      yield return new WaitForSeconds(2);

      OnStageCompleted?.Invoke();
    }

    public void OnJoystickClick()
    {
      // Clicks are ignored unless a run is active and no jump is in progress.
      if (!_isGameRunning || _isJumping)
      {
        return;
      }

      _isJumping = true;
      // Clearing a pending trigger first keeps an unconsumed trigger from playing the press
      // animation twice.
      _joystickAnimator.ResetTrigger("onJoystick");
      _joystickAnimator.SetTrigger("onJoystick");

      // The jump lands back at the current position; DOLocalJump only supplies the single arc of
      // _jumpHeight.
      Vector2 destination = _characterTransform.localPosition;

      _character.SetAnimationTrigger("jump");
      _characterTransform.DOLocalJump(destination, _jumpHeight, 1, _jumpTime).SetEase(Ease.Linear)
                         .OnComplete(() =>
                         {
                           _character.SetAnimationTrigger("run");
                           _isJumping = false;
                         });
    }

    public void OnPlayButtonClick()
    {
      if (_isGameRunning)
      {
        return;
      }

      _isGameRunning = true;

      _playButtonAnimator.ResetTrigger("onPlayButton");
      _playButtonAnimator.SetTrigger("onPlayButton");

      // Each run starts from the start coordinates, so pressing play after a collision restarts
      // the course.
      SetStartCoordinates();

      float backDestination = GetBackDestinationX();
      // Both layers move linearly, with durations taken from SPEED_DIVIDER.
      _parentForInstantiatedBackTiles.DOLocalMoveX(backDestination, _numberOfBackTiles * SPEED_DIVIDER / _backSpeed)
                                     .SetEase(Ease.Linear);

      float groundDestination = GetGroundDestinationX();
      _parentForInstantiatedGroundTiles
        .DOLocalMoveX(groundDestination, _numberOfGroundTiles * SPEED_DIVIDER / _groundSpeed)
        .SetEase(Ease.Linear).OnComplete(() =>
        {
          // The background tween usually lasts longer than the ground one. With the earlier
          // numbers, the ground takes 20 s and the background 5 * 100 / 20 = 25 s, so the
          // background is stopped wherever it is when the ground arrives.
          DOTween.Kill(_parentForInstantiatedBackTiles);

          _state.IsWon = true;
          OnStateUpdate?.Invoke(_state);
          OnStageCompleted?.Invoke();
        });

      _character.SetAnimationTrigger("run");
    }

    /// <summary>
    /// Called by character if game was failed
    /// </summary>
    public void OnCollision()
    {
      // Stops scrolling and any jump without changing the state; another press of play restarts
      // the course.
      StopGame();

      AudioSystem.Instance.PlayEffectSound(_collisionAudio);
      _character.SetAnimationTrigger("collide");
    }

    private float GetGroundDestinationX()
    {
      // The offset is the start tile plus _numberOfGroundTiles - 2 prototype widths, which
      // GenerateGround places between the start and finish tiles. With a start width of 200, a
      // tile width of 100 and 10 tiles, that is 200 + 800 = 1000 left of the start.
      float destinationWidth = _startGroundTile.sizeDelta.x + (_groundPrototype.sizeDelta.x * (_numberOfGroundTiles - 2));
      return _startGroundTilesParentCoordinates.x - destinationWidth;
    }

    private float GetBackDestinationX()
    {
      // The background moves all but one tile width, so the last clone arrives where the original
      // began.
      return _startBackTilesParentCoordinates.x - (_movingBack.sizeDelta.x * (_numberOfBackTiles - 1));
    }

    /// <summary>
    /// Return x and y of finish platform in the local space of character's parent
    /// </summary>
    private Vector2 GetCharacterDestination()
    {
      return _characterTransform.parent.InverseTransformPoint(_finishGroundTile.position);
    }

    /// <summary>
    /// Stop tweens
    /// </summary>
    private void StopGame()
    {
      // Each kill is guarded by its flag. Killing the jump leaves the character wherever it is
      // mid-air.
      if (_isGameRunning)
      {
        DOTween.Kill(_parentForInstantiatedBackTiles);
        DOTween.Kill(_parentForInstantiatedGroundTiles);
        _isGameRunning = false;
      }

      if (_isJumping)
      {
        DOTween.Kill(_characterTransform);
        _isJumping = false;
      }
    }

    private void OnDisable()
    {
      // Disabling mid-run stops the scroll tweens so that they cannot finish and report a win
      // while hidden.
      if (_isGameRunning)
      {
        StopGame();
      }
    }
  }
}
