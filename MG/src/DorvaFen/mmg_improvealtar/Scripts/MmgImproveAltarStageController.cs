/*
 * Stage wrapper for the altar figure puzzle that saves and restores FiguresController's figure
 * positions and corner data and decides the win. The State lists hold the same FigurePosition and
 * CornerInfo objects that the figures and corners use, in GetFigures and GetCorners order. Because
 * of this, the controller's edits already appear in those objects when UpdateFigureCornerInfo
 * rebuilds and publishes the state. The stage is won when every corner holds its correct figure
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mmg_improvealtar.Scripts
{
    public class MmgImproveAltarStageController : AMgStageController<MmgImproveAltarStageController.State>
    {
        public class State : IMgStageState
        {
            public List<FigurePosition> FigurePositions { get; set; }
            public List<CornerInfo> CornerInfos { get; set; }
        }
    
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        [SerializeField] private FiguresController _figures;

        [SerializeField] private CanvasGroup _crystal;

        [SerializeField] private AudioClip _correctMoveAudio;
        
        private int _correctChoicesCount;

        public override void Init()
        {
            _figures.Init(_correctMoveAudio);
            // Each completed move republishes the state and checks for a win.
            _figures.OnNewFigurePlacement += UpdateFigureCornerInfo;
        }
        
        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.FigurePositions = new List<FigurePosition>();
            foreach (var figure in _figures.GetFigures)
            {
                // Both the start and current coordinates come from the present scene layout, so
                // this call also redefines where a reset returns each figure.
                figure.FigurePosition.StartFigurePositionX = figure.FigurePosition.FigurePositionX = figure.transform.localPosition.x;
                figure.FigurePosition.StartFigurePositionY = figure.FigurePosition.FigurePositionY = figure.transform.localPosition.y;

                state.FigurePositions.Add(figure.FigurePosition);
            }
            
            state.CornerInfos = new List<CornerInfo>();
            foreach (var corner in _figures.GetCorners)
            {
                // Puts each live corner back to its start type as a side effect of building the
                // default state.
                corner.CornerInfo.CurrentFigureType = corner.CornerInfo.StartFigureType;
                state.CornerInfos.Add(corner.CornerInfo);
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false)
            {
                // Hiding tweens the figures back to their start coordinates; showing just
                // completes.
                _figures.MoveToStartCorners(() =>
                {
                    onComplete?.Invoke();
                });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            // An empty corner list counts as won.
            return _state.CornerInfos.Exists(x => x.CurrentFigureType != x.CorrectFigureType) == false;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // After the move tweens' duration, every corner is marked as holding its correct type
            // and then state and completion are raised; the coroutine itself ends one frame in,
            // before that happens.
            _figures.MoveToRightCorners(() =>
            {
                foreach (var cornerInfo in _state.CornerInfos)
                {
                    cornerInfo.CurrentFigureType = cornerInfo.CorrectFigureType;
                }
                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
            });
            yield return null;
        }
        
        public override void EndStage(Action onComplete)
        {

            // Fades the crystal's CanvasGroup to transparent over one second, if a crystal is
            // assigned.
            ShowPickableItems();
            
            base.EndStage(onComplete);
        }
        
        public override void UpdateState(State state)
        {
            _state = state;

            // Checked right after _state is set, because CheckWin reads the state's corner list.
            if (CheckWin())
            {
                _figures.DeactivateFigures();
            }
            
            for (int i = 0; i < _figures.GetCorners.Count; i++)
            {
                // Matched by index, so the saved lists must follow the scene's corner and figure
                // order; afterwards the scene objects share the saved instances.
                _figures.GetCorners[i].CornerInfo = _state.CornerInfos[i];
            }
            
            for (int i = 0; i < _figures.GetFigures.Count; i++)
            {
                _figures.GetFigures[i].FigurePosition = _state.FigurePositions[i];
                
                _figures.GetFigures[i].transform.localPosition = new Vector2(_figures.GetFigures[i].FigurePosition.FigurePositionX, _figures.GetFigures[i].FigurePosition.FigurePositionY);

                // Highlights a figure only if some corner both holds its type and expects that
                // type.
                _figures.GetFigures[i].SetHighlightState(_figures.GetCorners.Exists(x => x.CornerInfo.CurrentFigureType == x.CornerInfo.CorrectFigureType && x.CornerInfo.CurrentFigureType == _figures.GetFigures[i].GetFigureType()));
            }
        }

        private void ShowPickableItems()
        {
            if (_crystal != null)
            {
                _crystal.DOFade(0, 1);
            }
        }

        private void UpdateFigureCornerInfo()
        {
            // The lists are cleared and refilled in place, so the state keeps the same list
            // objects.
            _state.FigurePositions.Clear();
            foreach (var figure in _figures.GetFigures)
            {
                _state.FigurePositions.Add(figure.FigurePosition);
            }

            _state.CornerInfos.Clear();
            foreach (var corner in _figures.GetCorners)
            {
                _state.CornerInfos.Add(corner.CornerInfo);
            }
            
            OnStateUpdate?.Invoke(_state);
            
            if (CheckWin())
            {
                _figures.DeactivateFigures();
                OnStageCompleted?.Invoke();
            }
        }
    }
}
