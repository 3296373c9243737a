/*
 * Drives a rotating piece whose obstacles each sit on a ring of dots, and a step counter picks
 * each obstacle's current pair of neighbouring dots. GetRotationDirection tells whether a move
 * between two dots crosses one of these pairs. GetDotsToPassBy and GetNewPositionDots give the
 * stage what it needs to decide whether a turn is allowed, and Rotate or TryRotate animate the
 * outcome. Direction 1 lowers the local z angle.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MG.Ships {
  [Serializable]
  public class Obstacle {
    public MmgShipsDotController[] Dots;
  }
  
  public class MmgShipsRotatingObjController : MonoBehaviour {
    [SerializeField] private Obstacle[] _obstacles;
    
    private float _angleStep;
    private float _tweenDuration;
    private int _id;

    public int Id => _id;
    
    public void Init(float rotationAngleStep, float tweenDuration, int id) {
      _tweenDuration = tweenDuration;
      _angleStep = rotationAngleStep;
      _id = id;
    }

    // 1  - clockwise
    // -1 - counterclockwise
    // 0  - impossible
    public int GetRotationDirection(int rotationsCounter, MmgShipsDotController startDot, MmgShipsDotController endDot) {
      // The first obstacle whose current pair matches the move in either order decides: start on
      // the current dot and end on the next gives 1, the reverse gives -1.
      foreach (var obstacle in _obstacles) {
        var index = CalculateCurrentIndex(obstacle, rotationsCounter);
        var nextIndex = index + 1 < obstacle.Dots.Length ? index + 1 : 0;
        
        if (obstacle.Dots[index] == startDot && obstacle.Dots[nextIndex] == endDot) return 1;
        if (obstacle.Dots[index] == endDot && obstacle.Dots[nextIndex] == startDot) return -1;
      }

      return 0;
    }

    /// <summary>
    /// Maps the counter to a ring index; a negative counter counts back from the end, e.g. with 4
    /// dots a counter of -1 gives 4 + (-1 % 4) = 3.
    /// </summary>
    private int CalculateCurrentIndex(Obstacle obstacle, int rotationsCounter) {
      return rotationsCounter >= 0 ? rotationsCounter % obstacle.Dots.Length : obstacle.Dots.Length + rotationsCounter % obstacle.Dots.Length;
    }

    /// <summary>
    /// Shows a refused turn: rotates 10 degrees toward direction and back, each half taking half
    /// the tween duration, and unlocks when the return ends.
    /// </summary>
    public void TryRotate(int direction) {
      LockController.Instance.Lock(this);
      
      var currentAngle = transform.localEulerAngles.z;

      transform.DOLocalRotate(new Vector3(0, 0, currentAngle + 10 * -direction), _tweenDuration / 2, RotateMode.Fast).OnComplete(() => {
        transform.DOLocalRotate(new Vector3(0, 0, currentAngle), _tweenDuration / 2, RotateMode.Fast).OnComplete(() => {
          LockController.Instance.UnLock(this);
        });
      });
    }
    
    public void Rotate(int direction) {
      LockController.Instance.UnLock(this);
      
      var currentAngle = transform.localEulerAngles.z;

      transform.DOLocalRotate(new Vector3(0, 0, currentAngle + _angleStep * -direction), _tweenDuration, RotateMode.Fast).OnComplete(() => {
        LockController.Instance.UnLock(this);
      });
    }

    /// <summary>
    /// Returns, per obstacle, the Id of the dot the turn sweeps over: the current dot for -1, the
    /// next dot otherwise.
    /// </summary>
    public int[] GetDotsToPassBy(int rotationsCounter, int direction) {
      var result = new int[_obstacles.Length];

      for (var i = 0; i < _obstacles.Length; i++) {
        var index = CalculateCurrentIndex(_obstacles[i], rotationsCounter);
        if (direction == -1) {
          result[i] = _obstacles[i].Dots[index].Id;
        } else {
          var nextIndex = index + 1 < _obstacles[i].Dots.Length ? index + 1 : 0;
          result[i] = _obstacles[i].Dots[nextIndex].Id;
        }
      }

      return result;
    }

    /// <summary>
    /// Predicts each obstacle's pair after one step, wrapping the index by one place; e.g. with 4
    /// dots, counter 3 and direction 1 the index 4 wraps to 0, giving (Dots[1], Dots[0]).
    /// </summary>
    public MmgShipsDotController[,] GetNewPositionDots(int rotationsCounter, int direction) {
      var result = new MmgShipsDotController[_obstacles.Length, 2];
      
      for (var i = 0; i < _obstacles.Length; i++) {
        var index = CalculateCurrentIndex(_obstacles[i], rotationsCounter) + direction;
        
        if (index < 0) {
          index = _obstacles[i].Dots.Length - 1;
        }
        else if (index > _obstacles[i].Dots.Length - 1) {
          index = 0;
        }
        
        result[i, 0] = index + 1 < _obstacles[i].Dots.Length ? _obstacles[i].Dots[index + 1] : _obstacles[i].Dots[0];
        result[i, 1] = _obstacles[i].Dots[index];
      }
      
      return result;
    }
    
    /// <summary>
    /// True if any predicted pair matches one of this object's current obstacle pairs, in either
    /// order.
    /// </summary>
    public bool IsCurrentPositionEquals(int rotationsCounter, MmgShipsDotController[,] obstaclePositions) {
      for (var i = 0; i < obstaclePositions.GetLength(0); i++) {
        if (GetRotationDirection(rotationsCounter, obstaclePositions[i, 0], obstaclePositions[i, 1]) != 0) return true;
      }

      return false;
    }

    /// <summary>
    /// Only tweens the transform back to zero; no counter is kept here.
    /// </summary>
    public void Reset() {
      transform.DOLocalRotate(new Vector3(0, 0, 0), _tweenDuration, RotateMode.Fast);
    }
  }
}
