/*
 * Runs a puzzle in which moving objects hop between dots, and a move that crosses an obstacle of a
 * rotating object first turns that object one step. State holds each moving object's dot Id and
 * each rotating object's step counter. Clicking an object selects it and highlights free adjacent
 * dots. Clicking a dot checks any needed turn, animates it and the move, and writes the state back
 * when the move tween ends. LockController locks cover pending work, and the stage is won when the
 * flagged win object stands on its WinPosition dot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Ships {
  public class MmgShipsStage : AMgStageController<MmgShipsStage.State> {
    private const float TWEEN_DURATION = .5f;
    
    [SerializeField] private MmgShipsMovingObjController[] _movingObjects;
    [SerializeField] private MmgShipsRotatingObjController[] _rotatingObjects;
    [SerializeField] private MmgShipsDotController[] _dots;
    [SerializeField] private int _rotationAngleStep = 90;

    [Header("Sounds")] 
    [SerializeField] private AudioClip _clickSound;
    [SerializeField] private AudioClip _moveSound;
    [SerializeField] private AudioClip _rotateSound;
    
    private int _winObjectIndex;
    
    private MmgShipsMovingObjController _selectedObject;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = () => { };

    /// <summary>
    /// Moving and rotating objects get their array index as Id; state positions hold dot Ids that
    /// are used as indexes into _dots, so dot Ids have to follow dot order too.
    /// </summary>
    public override void Init() {
      for (var i = 0; i < _dots.Length; i++) {
        _dots[i].Init(i, TWEEN_DURATION);
      }
      
      for (var i = 0; i < _movingObjects.Length; i++) {
        _movingObjects[i].Init(i, TWEEN_DURATION);
      }
      
      for (var i = 0; i < _rotatingObjects.Length; i++) {
        _rotatingObjects[i].Init(_rotationAngleStep, TWEEN_DURATION, i);
      }

      // FindIndex gives -1 when no object is flagged, so at least one must be flagged for CheckWin
      // and Skip; the first flagged one is used.
      _winObjectIndex = Array.FindIndex(_movingObjects, o => o.IsWinObj);
    }

    /// <summary>
    /// MovingObjectsPositions[i] is the dot Id under moving object i; RotationsCounter[i] is
    /// rotating object i's signed step count.
    /// </summary>
    public class State : IMgStageState {
      public int[] MovingObjectsPositions;
      public int[] RotationsCounter;
    }
    
    public override IMgStageState GetDefaultState() {
      var result = new State {
        RotationsCounter = new int[_rotatingObjects.Length],
        MovingObjectsPositions = new int[_movingObjects.Length]
      };

      for (var i = 0; i < result.MovingObjectsPositions.Length; i++) {
        result.MovingObjectsPositions[i] = _movingObjects[i].StartPosition.Id;
      }

      return result;
    }
    
    /// <summary>
    /// Snaps everything to the given state without tweens; a counter of 1 gives a z angle of -90.
    /// </summary>
    public override void UpdateState(State state) {
      _state = state;

      for (var i = 0; i < _movingObjects.Length; i++) {
        _movingObjects[i].transform.localPosition = _dots[_state.MovingObjectsPositions[i]].transform.localPosition;
      }
      
      for (var i = 0; i < _rotatingObjects.Length; i++) {
        _rotatingObjects[i].transform.localEulerAngles = new Vector3(0, 0, _state.RotationsCounter[i] * -90);
      }
    }
    
    /// <summary>
    /// Hiding deselects, tweens rotating objects back to zero and fades every moving object out.
    /// onComplete is tied to object 0's fade, which ends with the others because all use the same
    /// duration, so at least one moving object is needed.
    /// </summary>
    public override void SetVisibleForReset(bool isVisible, Action onComplete = null) {
      if (!isVisible) {
        if (_selectedObject != null) DeselectMovingObject();
        
        foreach (var rotatingObj in _rotatingObjects) {
          rotatingObj.Reset();
        }

        for (var i = 1; i < _movingObjects.Length; i++) {
          _movingObjects[i].ChangeAlpha(0);
        }
        
        _movingObjects[0].ChangeAlpha(0, () => {
          onComplete?.Invoke();
        });
        
        return;
      }

      for (var i = 1; i < _movingObjects.Length; i++) {
        _movingObjects[i].ChangeAlpha(1);
      }

      _movingObjects[0].ChangeAlpha(1, () => {
        onComplete?.Invoke();
      });
    }

    public override bool CheckWin() {
      return _movingObjects[_winObjectIndex].WinPosition == _dots[_state.MovingObjectsPositions[_winObjectIndex]];
    }
    
    public override IEnumerator Skip(bool isChained) {
      // If another object stands on the win dot, it is swapped onto the win object's current dot.
      // E.g. positions {2, 5}, win object 0 and win dot 5: object 1 goes to 2, object 0 to 5.
      var occupiedByStayingObjectDotIndex = Array.IndexOf(_state.MovingObjectsPositions, _movingObjects[_winObjectIndex].WinPosition.Id);
      if (occupiedByStayingObjectDotIndex != -1) {
        _state.MovingObjectsPositions[occupiedByStayingObjectDotIndex] = _state.MovingObjectsPositions[_winObjectIndex];
      }
      
      _state.MovingObjectsPositions[_winObjectIndex] = _movingObjects[_winObjectIndex].WinPosition.Id;
      
      OnStateUpdate?.Invoke(_state);
      
      // Fades out and back in, waiting one tween duration each time, before checking the win.
      SetVisibleForReset(false);
      yield return new WaitForSeconds(TWEEN_DURATION);
      SetVisibleForReset(true);
      yield return new WaitForSeconds(TWEEN_DURATION);
      
      if (CheckWin()) {
        OnStageCompleted?.Invoke();
      }
    }
    
    public void OnMovingObjClick(MmgShipsMovingObjController clickedObj) {
      LockController.Instance.Lock(this);
      StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
      
      // selecting or deselecting same object
      if (_selectedObject == clickedObj) {
        DeselectMovingObject();
      }
      // selecting another object
      else if (_selectedObject != clickedObj) {
        clickedObj.Focus();

        // Highlights the new object's adjacent dots that are not lit yet and have no object on
        // them.
        var availableDots = _dots[_state.MovingObjectsPositions[clickedObj.Id]].AdjacentDots;
        foreach (var dot in availableDots) {
          if (!dot.IsSelected && Array.IndexOf(_state.MovingObjectsPositions, dot.Id) == -1) {
            dot.ChangeSelectedState(true);
          }
        }

        // The previous selection is cleared after the new highlights, and dots adjacent to both
        // stay lit because only dots outside availableDots are turned off.
        if (_selectedObject != null) {
          _selectedObject.Unfocus();
          
          foreach (var dot in _dots[_state.MovingObjectsPositions[_selectedObject.Id]].AdjacentDots) {
            if (dot.IsSelected && Array.IndexOf(availableDots, dot) == -1) {
              dot.ChangeSelectedState(false);
            }
          }
        }
        
        _selectedObject = clickedObj;
      }
      
      LockController.Instance.UnLock(this);
    }

    /// <summary>
    /// Reads adjacency from the selected object's current position in the state, so it must run
    /// before that position changes.
    /// </summary>
    private void DeselectMovingObject() {
      _selectedObject.Unfocus();
      
      foreach (var dot in _dots[_state.MovingObjectsPositions[_selectedObject.Id]].AdjacentDots) {
        if (dot.IsSelected) {
          dot.ChangeSelectedState(false);
        }
      }
      
      _selectedObject = null;
    }
    
    public void OnDotClick(MmgShipsDotController clickedDot) {
      LockController.Instance.Lock(this);

      var startDot = _dots[_state.MovingObjectsPositions[_selectedObject.Id]];

      MmgShipsRotatingObjController objToRotate = null;
      var rotationDirection = 0;
      // Only the first rotating object with an obstacle between the start dot and the clicked dot
      // is used; rotationDirection stays 0 if there is none.
      for (var i = 0; i < _rotatingObjects.Length; i++) {
        rotationDirection = _rotatingObjects[i].GetRotationDirection(_state.RotationsCounter[i], startDot, clickedDot);
        if (rotationDirection != 0) {
          objToRotate = _rotatingObjects[i];
          break;
        }
      }
      
      // A blocked turn plays the refusal wobble and drops the selection without moving anything.
      if (objToRotate != null && !IsRotationAvailable(objToRotate, rotationDirection)) {
        objToRotate.TryRotate(rotationDirection);
        DeselectMovingObject();
        LockController.Instance.UnLock(this);
        return;
      }

      if (objToRotate != null) {
        objToRotate.Rotate(rotationDirection);
        // The counter wraps at 360 / _rotationAngleStep steps, which is 4 for a step of 90: 3 + 1
        // gives 0, while C# % keeps the sign, so 0 - 1 stays -1.
        _state.RotationsCounter[objToRotate.Id] = (_state.RotationsCounter[objToRotate.Id] + rotationDirection) % (360/_rotationAngleStep);
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateSound);
      } else {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveSound);
      }
      
      // Captured before DeselectMovingObject clears _selectedObject; the new position is written
      // only when the tween ends, so deselection still reads the old dot.
      var objectToMove = _selectedObject;
      DeselectMovingObject();
      objectToMove.transform.DOLocalMove(clickedDot.transform.localPosition, TWEEN_DURATION).OnComplete(() => {
        _state.MovingObjectsPositions[objectToMove.Id] = clickedDot.Id;

        OnStateUpdate?.Invoke(_state);

        LockController.Instance.UnLock(this);
        
        if (CheckWin()) {
          OnStageCompleted?.Invoke();
        }
      });
    }

    /// <summary>
    /// Refuses a turn if any swept dot holds an object other than the selected one, or if a new
    /// obstacle pair would match a current pair of another rotating object.
    /// </summary>
    private bool IsRotationAvailable(MmgShipsRotatingObjController objectToRotate, int direction) {
      // first check dots availability...
      var dotsToPassBy = objectToRotate.GetDotsToPassBy(_state.RotationsCounter[objectToRotate.Id], direction);
      var objectToRotateStartDotId = _dots[_state.MovingObjectsPositions[_selectedObject.Id]].Id;
      foreach (var dotIndex in dotsToPassBy) {
        if (dotIndex != objectToRotateStartDotId && Array.IndexOf(_state.MovingObjectsPositions, dotIndex) != -1) return false;
      }

      // then check other rotating objects
      var newPosition = objectToRotate.GetNewPositionDots(_state.RotationsCounter[objectToRotate.Id], direction);
      foreach (var rotatingObj in _rotatingObjects) {
        if (rotatingObj != objectToRotate && rotatingObj.IsCurrentPositionEquals(_state.RotationsCounter[rotatingObj.Id], newPosition)) {
          return false;
        }
      }

      return true;
    }
  }
}
