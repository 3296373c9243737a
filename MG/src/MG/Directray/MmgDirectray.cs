/*
 * Runs a stage where the player drags mirrors to steer a reflected ray onto a goal. Init wires
 * each mirror's move event to SaveState, which stores that mirror's T in the stage state,
 * publishes the state and recasts the ray. The raycaster's finish event calls Win, which marks the
 * stage won, disables the mirrors and animates them to their win positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using DG.Tweening;
using UnityEngine;

namespace MG.Directray
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgDirectray : AMgStageController<MmgDirectray.State>
    {
        [SerializeField] private Raycaster _raycaster;
        [SerializeField] private List<MirrorController> _mirrors = new List<MirrorController>();
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Set only by Win and read by CheckWin.
        /// </summary>
        private bool _isWon = false;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        
        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _raycaster.OnFinishHits += Win;
            _raycaster.Init();

            for (int i = 0; i < _mirrors.Count; i++)
            {
                _mirrors[i].OnMirrorMove += SaveState;
                _mirrors[i].Init();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Holds one coordinate per mirror in list order, each starting from that mirror's T at
            // Init.
            State defaultState = new State()
            {
                MirrorCoordinates = new float[_mirrors.Count]
            };

            for (int i = 0; i < _mirrors.Count; i++)
            {
                defaultState.MirrorCoordinates[i] = _mirrors[i].StartT;
            }

            return defaultState;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Hiding blocks input and fades the ray line out before the 0.3 second canvas
                // fade.
                _canvasGroup.blocksRaycasts = false;
                _raycaster.SetVisible(false);
            }
            
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.3f)
                .OnComplete(() =>
                {
                    if (isVisible)
                    {
                        // Recasts after fading in, so the line matches the mirrors' restored
                        // positions before it is shown.
                        _raycaster.Cast();
                        _raycaster.SetVisible(true);
                        _canvasGroup.blocksRaycasts = true;
                    }
                    
                    onComplete?.Invoke();
                });
        }

        public override bool CheckWin()
        {
            return _isWon;
        }

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _mirrors.Count; i++)
            {
                // Starts each mirror's animation and returns after one frame, without waiting for
                // the animations to finish.
                _mirrors[i].MoveTtoWin();
            }

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            for (int i = 0; i < _mirrors.Count; i++)
            {
                // MirrorCoordinates needs at least one entry per mirror; SetT moves a mirror
                // without raising OnMirrorMove, so loading neither saves nor recasts.
                _mirrors[i].SetT(_state.MirrorCoordinates[i]);
            }
        }

        private void Win()
        {
            // Unsubscribes first, so later finish hits from the same cast or from later casts do
            // not run Win again.
            _raycaster.OnFinishHits -= Win;
            _isWon = true;

            for (int i = 0; i < _mirrors.Count; i++)
            {
                _mirrors[i].SetInput(false);
                _mirrors[i].MoveTtoWin();
            }

            OnStageCompleted?.Invoke();
        }
        
        private void SaveState(MirrorController current)
        {
            // Writes into the current state, so a state with one coordinate per mirror must
            // already be set before any mirror moves.
            var index = _mirrors.FindIndex(x => x == current);
            _state.MirrorCoordinates[index] = current.T;
            
            OnStateUpdate?.Invoke(_state);
            // Recasts after saving; a cast that reaches the goal triggers Win.
            _raycaster.Cast();
        }

        public class State : IMgStageState
        {
            public float[] MirrorCoordinates;
        }
    }
}
