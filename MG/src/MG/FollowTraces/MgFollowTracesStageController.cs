/*
 * Runs a stage where actors walk along an ordered line of spots, some of which hold obstacles that
 * must be cleared first. The player selects an actor and then clicks a spot. An open or cleared
 * spot moves the selected actor there one spot at a time. A blocked spot opens the window, whose
 * correct action clears the obstacle and moves the actor. State records cleared obstacles and each
 * actor's spot index; changes raise OnStateUpdate, and the stage is won when all actors stand on
 * the last spot.
 */
namespace MG.FollowTraces
{
    using System;
    using DG.Tweening;
    using Base;
    using UnityEngine;


    public class MgFollowTracesStageController : AMgStageController<MgFollowTracesStageController.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action                OnStageCompleted;
        public override event Action                OnStageFailed;

        [SerializeField] private CanvasGroup              _canvasGroup;
        [SerializeField] private MgFollowTracesSpot[]     _spots;
        [SerializeField] private MgFollowTracesActor[]    _actors;
        [SerializeField] private MgFollowTracesSpotWindow _window;

        private int       _selectedActor;
        private int       _selectedSpot;
        private int       _maxSpotIndexAvailable;
        /// <summary>
        /// Each actor's offset from the first spot is captured in Init and added to every spot
        /// position, so actors keep their relative layout as they move.
        /// </summary>
        private Vector3[] _actorsOffset;

        public override void Init()
        {
            foreach (var spot in this._spots)
            {
                spot.Initialize();
                spot.OnClick += this.OnSpotClick;
            }

            var initialSpot = this._spots[0];
            this._actorsOffset = new Vector3[this._actors.Length];
            for (var i = 0; i < this._actors.Length; i++)
            {
                var actor = this._actors[i];
                this._actorsOffset[i] = actor.transform.position - initialSpot.transform.position;
                actor.OnClick += this.OnActorClick;
            }

            this._window.Initialize();
            this._window.OnCorrectClick += OnSpotCorrectClick;
        }

        private void OnActorClick(MgFollowTracesActor actor)
        {
            var oldSelectedActor = this._actors[this._selectedActor];
            // Clicking the actor that is already selected does nothing; otherwise the highlight
            // moves from the old actor to the new one.
            if (oldSelectedActor == actor) { return; }

            this._selectedActor = Array.IndexOf(this._actors, actor);
            oldSelectedActor.SetSelected(false);
            actor.SetSelected(true);
        }

        public override IMgStageState GetDefaultState()
        {
            // The default state has every obstacle uncleared and every actor on spot 0.
            return new State
            {
                SpotsObstacles = new bool[this._spots.Length],
                ActorSpotIndex = new int[this._actors.Length]
            };
        }

        public override void UpdateState(State state)
        {
            this._state = state;

            this.UpdateMaxSpotIndexAvailable();

            for (var i = 0; i < this._spots.Length; i++)
            {
                var spot = this._spots[i];
                var isAvailable = i <= this._maxSpotIndexAvailable;
                var isCleared = this._state.SpotsObstacles[i];
                spot.SetObstacleState(isCleared, false);
                spot.SetSelectionVisible(isAvailable, false);
            }

            for (var i = 0; i < this._actors.Length; i++)
            {
                if (i == this._selectedActor)
                {
                    this._actors[i].SetSelected(true);
                }
                this.SetActorToSpot(i, this._state.ActorSpotIndex[i]);
            }
        }

        /// <summary>
        /// The reachable range ends at the first spot with an uncleared obstacle, and that spot is
        /// included so it can be clicked. With four spots where only spot 1 has an obstacle, the
        /// result is 1 while the obstacle stands and 3 once it is cleared. The last spot is never
        /// tested.
        /// </summary>
        private void UpdateMaxSpotIndexAvailable()
        {
            this._maxSpotIndexAvailable = 0;

            for (var i = 0; i < this._spots.Length - 1; i++)
            {
                if (this._spots[i].HasObstacle && !this._state.SpotsObstacles[i])
                {
                    break;
                }

                this._maxSpotIndexAvailable++;
            }
        }

        public override bool CheckWin()
        {
            var win = true;
            // A win needs every actor on the last spot. With no actors the loop never runs and the
            // result is true.
            var correctIndex = this._spots.Length - 1;

            foreach (var actorSpotIndex in this._state.ActorSpotIndex)
            {
                win &= actorSpotIndex == correctIndex;
            }

            return win;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            var tween = this._canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f);
            if (onComplete != null)
            {
                tween.OnComplete(onComplete.Invoke);
            }
        }

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            // Hides the stage, clears every obstacle and puts every actor on the last spot. It
            // then reports and applies that state, fades back in and raises completion if the win
            // check passes.
            this.SetVisibleForReset(false, null);

            yield return WaitForSecondsHelper.WaitRoutine(0.5f);
            for (var i = 0; i < this._state.SpotsObstacles.Length; i++)
            {
                this._state.SpotsObstacles[i] = true;
            }

            var lastSpotIndex = this._spots.Length - 1;
            for (var i = 0; i < this._state.ActorSpotIndex.Length; i++)
            {
                this._state.ActorSpotIndex[i] = lastSpotIndex;
            }

            this.OnStateUpdate(this._state);
            this.UpdateState(this._state);

            this.SetVisibleForReset(true, null);

            yield return WaitForSecondsHelper.WaitRoutine(0.5f);
            if (this.CheckWin())
            {
                this.OnStageCompleted();
            }
        }

        private void OnSpotCorrectClick()
        {
            // The window was opened for _selectedSpot, so that spot's obstacle is the one cleared.
            // The newly reachable spots from there onward are highlighted before the selected
            // actor walks to it.
            this._state.SpotsObstacles[this._selectedSpot] = true;
            this.OnStateUpdate(this._state);
            this._spots[this._selectedSpot].SetObstacleState(true, true);
            
            this.UpdateMaxSpotIndexAvailable();
            for (var i = this._selectedSpot; i <= this._maxSpotIndexAvailable; i++)
            {
                this._spots[i].SetSelectionVisible(true, false);
            }
            this.MoveActorToSpot(this._selectedActor, this._selectedSpot);
            this._selectedSpot = -1;
        }

        private void OnSpotClick(MgFollowTracesSpot spot)
        {
            var spotIndex = Array.IndexOf(this._spots, spot);
            // Spots beyond the reachable range ignore clicks.
            if (spotIndex > this._maxSpotIndexAvailable) { return; }
            
            if (!spot.HasObstacle || spot.IsObstacleCleared)
            {
                MoveActorToSpot(this._selectedActor, spotIndex);
                return;
            }

            this._selectedSpot = spotIndex;
            var actor = this._actors[this._selectedActor];
            // The window gets the spot's correct index only when the selected actor is the spot's
            // correct actor; otherwise it gets -1.
            var actorCorrectIndex = spot.CorrectActor == actor ? spot.CorrectIndex : -1;
            this._window.Open(actor.Icons, spot.ViewForWindow, actorCorrectIndex);
        }

        private void MoveActorToSpot(int actorIndex, int spotIndex)
        {
            var spotIndexChange = spotIndex - this._state.ActorSpotIndex[actorIndex];
            if (spotIndexChange == 0) { return; }

            this._state.ActorSpotIndex[actorIndex] = spotIndex;
            this.OnStateUpdate(this._state);
            
            LockController.Instance.Lock(this);
            var actor = this._actors[actorIndex];
            var actorOffset = this._actorsOffset[actorIndex];
            var direction = spotIndexChange > 0 ? 1 : -1;
            // index starts at the actor's old spot, and each pass steps one spot toward the target
            // and adds a 0.3 s move. Going from spot 1 to spot 4 tweens through spots 2, 3 and 4,
            // taking 0.9 s.
            var index = spotIndex - spotIndexChange;
            var sequence = DOTween.Sequence();
            do
            {
                index += direction;
                var spot = this._spots[index];
                sequence.Append(actor.transform.DOMove(spot.transform.position + actorOffset, 0.3f));
            } while (index != spotIndex);

            // Input stays locked for the whole walk, and the win check runs only after the last
            // move ends.
            sequence.OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                if (this.CheckWin())
                {
                    this.OnStageCompleted();
                }
            }).Play();
        }

        private void SetActorToSpot(int actorIndex, int spotIndex)
        {
            var actor = this._actors[actorIndex];
            var spot = this._spots[spotIndex];
            // Places the actor at once, with no tween and no state change; UpdateState uses this
            // to apply a whole state.
            actor.transform.position = spot.transform.position + this._actorsOffset[actorIndex];
        }

        public class State: IMgStageState
        {
            public bool[] SpotsObstacles;
            public int[]  ActorSpotIndex;
        }
    }
}
