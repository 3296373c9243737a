/*
 * Runs the chest stage, where the player token moves between cells while hammers make some cells
 * deadly. Init subscribes every cell's click to each hammer's RotateHammer, then to the player's
 * GoToCell, then to the win check. Handlers run in that order, so hammers update availability and
 * the current cell before the player tests the cell and the stage compares it with finalCell. A
 * kill raises OnStageFailed; State carries no data, and UpdateState only resets hammers and
 * player.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.MgChest
{
    public class MgChestStage: AMgStageController<MgChestStage.State>
    {
        [SerializeField]
        private HammerController[] hammers;
        [SerializeField]
        private CellController[] cells;
        [SerializeField]
        private PlayerController player;
        [SerializeField]
        private CellController finalCell;

        [SerializeField]
        internal CanvasGroup canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        public override void Init()
        {
            player.OnPlayerKilled += OnPlayerKilled;
            foreach (var cell in cells)
            {
                foreach (var hammer in hammers)
                {
                    cell.OnClicked += hammer.RotateHammer;
                }
                player.Subscribe(cell);
                cell.OnClicked += CellOnOnClicked;
                cell.IsAvailable = true;
            }
            
        }

        /// <summary>
        /// Compares the player's current cell with finalCell after the earlier click handlers have
        /// run.
        /// </summary>
        private void CellOnOnClicked(CellController obj)
        {
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnPlayerKilled()
        {
            OnStageFailed?.Invoke();
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        /// <summary>
        /// Enables raycasts at once and calls the base BeginStage only after the 0.5 s fade-in.
        /// </summary>
        public override void BeginStage(Action onComplete = null)
        {
            canvasGroup.blocksRaycasts = true;
            canvasGroup.DOFade(1f, 0.5f).OnComplete((() => { base.BeginStage(onComplete); }));
        }

        /// <summary>
        /// Calls onComplete immediately, before the blade reset tweens run, and resets the blades
        /// whether isVisible is true or false.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            onComplete?.Invoke();
            foreach (var hammer in hammers)
            {
                hammer.ResetBlades();
            }
        }

        /// <summary>
        /// Blocks input first, then fades out over 1 s before calling the base EndStage.
        /// </summary>
        public override void EndStage(Action onComplete = null)
        {
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 1f).OnComplete((() => { base.EndStage(onComplete); }));
        }

        public override bool CheckWin()
        {
            return player.currentCell == finalCell;
        }

        /// <summary>
        /// Moves the player straight to the final cell, then completes the stage as a winning click
        /// would.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            // Kills any running move tween so it can't pull the player away from the final cell.
            player.transform.DOKill();
            player.transform.DOMove(finalCell.transform.position, 0.2f);
            player.currentCell = finalCell;
            yield return new WaitForSeconds(0.2f);

            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Ignores the given state, which has no data, and returns the hammers and the player to
        /// their start.
        /// </summary>
        public override void UpdateState(State state)
        {
            foreach (var hammer in hammers)
            {
                hammer.Init();
            }
            player.Init();
            
        }


        public class State : IMgStageState
        {

        }
    }
}
