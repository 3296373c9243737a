/*
 * Runs a lock-breaking puzzle stage in which sliding objects are laid out from State positions.
 * Each drag release writes the released object's local position into State, publishes it and
 * checks for a win. The stage is won when the target's box collider contains the win marker's
 * world position. Entering and leaving the stage fade the canvas group before the base class
 * calls. Skipping tweens the objects one after another to their skip positions and then raises
 * completion.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

public class MmgBreakinglockStage : AMgStageController<MmgBreakinglockStage.State>
{
   [SerializeField] private CanvasGroup _canvasGroup;
   [SerializeField] private MmgBreakinglockObject[] _objects;
   [SerializeField] private MmgBreakinglockObject _target;
   [SerializeField] private GameObject _winPosition;

   public override event Action<IMgStageState> OnStateUpdate;
   public override event Action OnStageCompleted;
   public override event Action OnStageFailed = () => { };

   public override void UpdateState(State state)
   {
      // Positions needs one two-element x,y entry per object, in the same order as _objects.
      _state = state;
      for (int i = 0; i < _objects.Length; i++) 
         _objects[i].transform.localPosition = new Vector2(_state.Positions[i][0], _state.Positions[i][1]);
   }

   public override void Init()
   { 
      for (int i = 0; i < _objects.Length; i++)
      {
         _objects[i].transform.localPosition = _objects[i].StartPosition;
         // Handlers are added on every call, so a second Init would record each drag twice.
         _objects[i].OnDragEnd += OnDragEnd;
      }

      _state = GetDefaultState() as State;
   }

   public override IMgStageState GetDefaultState()
   {
      State state = new State()
      {
         Positions = new float[_objects.Length][]
      };

      for (int i = 0; i < _objects.Length; i++) 
         state.Positions[i] = new [] {_objects[i].StartPosition.x, _objects[i].StartPosition.y};

      return state;
   }

   public override void BeginStage(Action onComplete)
   {
      _canvasGroup.blocksRaycasts = true;
      _canvasGroup.DOFade(1f, 0.5f).OnComplete(() =>
      {
         base.BeginStage(onComplete);
      });
   }

   public override void SetVisibleForReset(bool isVisible, Action onComplete)
   {
      _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() =>
      {
         onComplete?.Invoke();
      });
   }

   public override void EndStage(Action onComplete)
   {
      _canvasGroup.blocksRaycasts = false;
      _canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
      {
         base.EndStage(onComplete);
      });
   }

   public override bool CheckWin()
   {
      // The win point is passed as a world position, since OverlapPoint expects world space.
      if (_target.GetComponent<BoxCollider2D>().OverlapPoint(_winPosition.transform.position))
         return true;

      return false;
   }

   public override IEnumerator Skip(bool isChained)
   {
      Sequence skipSequence = DOTween.Sequence();

      // Append chains the tweens, so with three objects the skip runs for 1.5 seconds, one object
      // after another.
      for (int i = 0; i < _objects.Length; i++) 
         skipSequence.Append(_objects[i].transform.DOLocalMove(_objects[i].SkipPosition, 0.5f));

      skipSequence.OnComplete(() =>
      {
         OnStageCompleted?.Invoke();
      });
      
      // The iterator ends after one frame; completion comes from the sequence callback, not from
      // the coroutine finishing.
      yield return null;
   }

   private void OnDragEnd(MmgBreakinglockObject obj)
   {
      // The object's index in _objects is its slot in Positions.
      int idx = Array.IndexOf(_objects, obj);
      _state.Positions[idx] = new [] { obj.transform.localPosition.x, obj.transform.localPosition.y };
      OnStateUpdate?.Invoke(_state);
      
      if (CheckWin())
         OnStageCompleted?.Invoke();
      
   }
   
   public class State: IMgStageState
   {
      public float[][] Positions;
   }
}
