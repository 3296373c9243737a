/*
 * Runs the second maze stage on the same pattern as the first. The crosses and character report
 * rotations, drag ends and the maze end into the shared _state, and OnStateUpdate is raised after
 * each change. This stage differs in three ways. Reaching the end also blocks further dragging.
 * UpdateState leaves the scene as it is once StageEnd is set. Ending the stage is left to the base
 * class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_tokoalas.Scripts
{
    public class MgToKoalasSecondStage: AMgStageController<MgToKoalasSecondStage.State>
    {
        [SerializeField] private MgToKoalasMovingCharacter _character;
        [SerializeField] private CanvasGroup _crossesGroup;
        [SerializeField] private Transform _mazeStart;
        [SerializeField] private Transform _mazeEnd;
        [SerializeField] private List<MgToKoalasCross> _crosses;
        
        private const float TWEEN_TIME = 0.5f;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        public override void Init()
        {
            foreach (var cross in _crosses)
            {
                cross.OnRotation += SaveCrossRotation;
            }

            _character.OnNewPosition += SaveCharacterPosition;
            _character.OnMazeEnd += CheckMazeEnd;
        }
        
        /// <summary>
        /// After resetting to start angles, the crosses' own CrossAngle objects go into the state,
        /// so the state entries and the crosses are the same instances.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            var state = new State()
            {
                CurrentCharacterPositionX = _mazeStart.transform.position.x,
                CurrentCharacterPositionY = _mazeStart.transform.position.y,
                CrossAngles = new()
            };

            foreach (var cross in _crosses)
            {
                cross.GetCrossAngle.CurrentAngle = cross.GetCrossAngle.GetStartAngle;
                state.CrossAngles.Add(cross.GetCrossAngle);
            }
            
            return state;
        }
        
        /// <summary>
        /// Completion follows the character fade only; the crosses group fades alongside it.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _character.GetImage.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
            _crossesGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME);
        }

        public override bool CheckWin()
        {
            return _state.StageEnd;
        }
        
        /// <summary>
        /// The coroutine ends after one frame. CheckMazeEnd is called when the second fade
        /// finishes, about 1 s later.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _character.GetImage.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                _character.transform.position = _mazeEnd.position;
                _character.GetImage.DOFade(1, TWEEN_TIME).OnComplete(CheckMazeEnd);
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            gameObject.SetActive(true);
            // A finished stage is shown as it is: the character is not re-enabled, and the crosses
            // keep their current rotations.
            if (CheckWin()) return;
            _character.gameObject.SetActive(true);

            for (var i = 0; i < _crosses.Count; i++)
            {
                _crosses[i].gameObject.SetActive(false);
            }
            
            // Each cross then reads its angle by index, so CrossAngles must match _crosses in
            // count and order.
            _character.SetPosition(_state.CurrentCharacterPositionX, _state.CurrentCharacterPositionY);
            for (var i = 0; i < _crosses.Count; i++)
            {
                SetCrossRotation(_crosses[i], i);
                _crosses[i].gameObject.SetActive(true);
            }
        }
        
        
        private void SetCrossRotation(MgToKoalasCross cross, int index)
        {
            cross.SetRotation(_state.CrossAngles[index].CurrentAngle);
        }

        /// <summary>
        /// Called after any cross turns. It re-adds every cross's angle object so the full set is
        /// reported together.
        /// </summary>
        private void SaveCrossRotation()
        {
            _state.CrossAngles.Clear();
            foreach (var cross in _crosses)
            {
                _state.CrossAngles.Add(cross.GetCrossAngle);
            }
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Fires at every drag end and stores the world position where the character stopped.
        /// </summary>
        private void SaveCharacterPosition()
        {
            _state.CurrentCharacterPositionX = _character.transform.position.x;
            _state.CurrentCharacterPositionY = _character.transform.position.y;
            OnStateUpdate?.Invoke(_state);
        }

        private void CheckMazeEnd()
        {
            // Drag is blocked before completion is reported, so the character cannot move further
            // in this stage.
            _character.DisableDrag();
            _state.StageEnd = true;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// One angle per cross in _crosses order, the character's world x and y, and whether the
        /// maze end was reached.
        /// </summary>
        public class State : IMgStageState
        {
            public List<CrossAngle> CrossAngles { get; set; }
            public float CurrentCharacterPositionX { get; set; }
            public float CurrentCharacterPositionY {  get; set; }
            public bool StageEnd { get; set; }
        }
    }
}
