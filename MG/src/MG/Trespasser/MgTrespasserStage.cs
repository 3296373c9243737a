/*
 * Controls the trespasser stage: the player climbs floors by ladders while hits reduce health.
 * State stores floor level, health and, per slot, its ladder's index in _setLadders, or -1 for an
 * empty slot as IndexOf returns. UpdateState applies a state to health icons and slots; BeginStage
 * then places ladders and lifts the player by its floor. Changes are announced through
 * OnStateUpdate. The stage also tracks the picked ladder and player, and IsObjectPicked blocks new
 * picks while either is set. Reaching floor 4 runs WinRoutine; health reaching zero fails the
 * stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Trespasser
{
    public class MgTrespasserStage : AMgStageController<MgTrespasserStage.State>
    {
        [SerializeField]
        private MgTrespasserPlayer _setPlayer;

        [SerializeField]
        private MgTrespasserEnemy _setEnemy;

        /// <summary>
        /// Largest player-to-slot distance at which a drop counts as reaching the ladder.
        /// </summary>
        [SerializeField]
        private float _minSnapDistance;

        /// <summary>
        /// One object per health point; the list's count is the starting health.
        /// </summary>
        [SerializeField]
        private List<GameObject> _healthSlot;

        [SerializeField]
        private List<MgTrespasserLadder> _setLadders;

        [SerializeField]
        private List<MgTrespasserLadderSlot> _ladderSlots;

        [SerializeField]
        private Transform _movePoint;

        [SerializeField]
        private AudioClip _ladderUpSfx;

        [SerializeField]
        private AudioClip _ladderDownSfx;

        [SerializeField]
        private AudioClip _playerUpSfx;

        [SerializeField]
        private AudioClip _playerDownSfx;

        /// <summary>
        /// Chooses the longer win sequence in WinRoutine, where both characters walk to points and
        /// are hidden.
        /// </summary>
        [SerializeField] private bool _stageCompleteOptionals;
        [SerializeField] private Transform _playerMovePoint;
        [SerializeField] private Transform _enemyMovePoint;

        /// <summary>
        /// Slot the picked ladder came from, so a reset can put it back there.
        /// </summary>
        private MgTrespasserLadderSlot _pickedLadderSlot;
        private MgTrespasserLadder _pickedLadder;
        private MgTrespasserPlayer _pickedPlayer;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public bool IsObjectPicked { get => _pickedLadder != null || _pickedPlayer != null; }
        public MgTrespasserLadder PickedLadder { get => _pickedLadder; }

        /// <summary>
        /// Must run before any click, since the player and slots reach the stage through these
        /// references.
        /// </summary>
        public override void Init()
        {
            _setPlayer.StageController = this;
            foreach (MgTrespasserLadderSlot slot in _ladderSlots)
            {
                slot.Initialize(this);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Builds the state from the scene as set up: floor 0, full health, and each slot's
            // current ladder index.
            State state = new State() { PlayerFloorLevel = 0, PlayerHealth = _healthSlot.Count, SlotStates = new int[_ladderSlots.Count] };

            for (int i = 0; i < _ladderSlots.Count; i++)
            {
                MgTrespasserLadderSlot stateSlot = _ladderSlots[i];
                state.SlotStates[i] = _setLadders.IndexOf(stateSlot.HeldLadder);
            }

            return state;
        }

        /// <summary>
        /// Shows health icons with index below PlayerHealth; for example, health 2 of 3 hides only
        /// the third. Non-negative slot values must be valid indices into _setLadders. Ladders are
        /// not moved here; BeginStage positions them.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _healthSlot.Count; i++)
            {
                _healthSlot[i].SetActive(i < _state.PlayerHealth);
            }

            for (int i = 0; i < _ladderSlots.Count; i++)
            {
                MgTrespasserLadderSlot stateSlot = _ladderSlots[i];
                int serializedLadderId = _state.SlotStates[i];
                if (serializedLadderId >= 0)
                {
                    stateSlot.HeldLadder = _setLadders[serializedLadderId];
                }
                else
                {
                    stateSlot.HeldLadder = null;
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);

            foreach (MgTrespasserLadderSlot slot in _ladderSlots)
            {
                if (slot.HeldLadder != null)
                {
                    slot.HeldLadder.transform.position = slot.transform.position;
                }
            }

            // Adds to the current position. Example: floor 2 with MoveDistance 100 lifts the
            // player 200 units.
            _setPlayer.transform.position += Vector3.up * _setPlayer.MoveDistance * _state.PlayerFloorLevel;
            _setEnemy.StartEnemy();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                _setPlayer.ReleasePlayer();
                _setEnemy.StopEnemy();

                // Returns a ladder still being carried to the slot it came from, which is empty
                // since the ladder was taken.
                if (_pickedLadderSlot != null)
                {
                    _pickedLadderSlot.SetLadder();
                }

                LockController.Instance.Lock(this);
                // onComplete runs after the one-second walk back and must not be null.
                _setPlayer.transform.DOMove(_setPlayer.InitialPosition, 1f).OnComplete(onComplete.Invoke);
            }
            else
            {
                _setEnemy.StartEnemy();
                LockController.Instance.UnLock(this);
                onComplete.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds every slot's ladder index from the slots, then reports the state.
        /// </summary>
        public void UpdateLadderSlotsState()
        {
            for (int i = 0; i < _ladderSlots.Count; i++)
            {
                _state.SlotStates[i] = _setLadders.IndexOf(_ladderSlots[i].HeldLadder);
            }

            OnStateUpdate?.Invoke(_state);
        }

        public void MoveToNextFloor()
        {
            // The new floor is reported before the win check.
            _state.PlayerFloorLevel += 1;
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                StartCoroutine(WinRoutine());
            }
        }

        /// <summary>
        /// Input stays locked for the whole sequence, which ends 1.5 s after the last animation
        /// with OnStageCompleted.
        /// </summary>
        private IEnumerator WinRoutine()
        {
            LockController.Instance.Lock(this);
            _setEnemy.StopEnemy();

            if (_stageCompleteOptionals)
            {
                yield return _setEnemy.transform.DOMove(_enemyMovePoint.position, 1f).WaitForCompletion();
                _setEnemy.Lose();
                yield return new WaitForSeconds(2f);

                _setEnemy.gameObject.SetActive(false);

                yield return _setPlayer.transform.DOMove(_playerMovePoint.position, 1f).WaitForCompletion();
                _setPlayer.Win();

                yield return new WaitForSeconds(2f);
                _setPlayer.gameObject.SetActive(false);
            }
            else
            {
                _setPlayer.Win();
                _setEnemy.Lose();
            }
            yield return new WaitForSeconds(1.5f);

            LockController.Instance.UnLock(this);
            OnStageCompleted?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.PlayerFloorLevel >= 4;
        }

        /// <summary>
        /// Hits are locked and the floor jumps to 4 while the player walks to _movePoint. After a
        /// one-second lock, CheckWin passes and the win sequence runs.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _setPlayer.HitLocked = true;
            _state.PlayerFloorLevel = 4;
            OnStateUpdate?.Invoke(_state);
            _setPlayer.SkipMove(_movePoint.position);

            LockController.Instance.Lock(this);

            yield return new WaitForSeconds(1f);

            LockController.Instance.UnLock(this);

            if (CheckWin())
            {
                yield return WinRoutine();
            }

            yield break;
        }

        /// <summary>
        /// Returns the first slot in list order that is within _minSnapDistance and holds a ladder,
        /// not necessarily the nearest.
        /// </summary>
        public MgTrespasserLadderSlot GetClosestLadder(Transform passedTransform)
        {
            foreach (MgTrespasserLadderSlot ladderSlot in _ladderSlots)
            {
                if (Vector3.Distance(passedTransform.position, ladderSlot.transform.position) < _minSnapDistance && ladderSlot.HeldLadder != null)
                {
                    return ladderSlot;
                }
            }

            return null;
        }

        public void TakeHit()
        {
            // Hides the icon at index health - 1 before decrementing; health 3 hides index 2 and
            // leaves 2.
            _healthSlot[_state.PlayerHealth - 1].SetActive(false);
            _state.PlayerHealth--;
            OnStateUpdate?.Invoke(_state);

            // Failure is raised once health is zero.
            if (_state.PlayerHealth <= 0)
            {
                _setPlayer.Lose();
                _setEnemy.Win();
                OnStageFailed?.Invoke();
            }
        }

        /// <summary>
        /// A non-null ladder records its source slot, is marked held and starts its own follow
        /// coroutine. Null stops all coroutines on the current ladder, so it needs one to be
        /// picked. The sound is chosen after assignment, from IsObjectPicked.
        /// </summary>
        public void SetPickedLadder(MgTrespasserLadder ladder, MgTrespasserLadderSlot sourceSlot = null)
        {
            if (ladder != null)
            {
                _pickedLadderSlot = sourceSlot;
                ladder.IsHeld = true;
                ladder.StartCoroutine(ladder.MoveRoutine());
            }
            else
            {
                _pickedLadderSlot = null;
                _pickedLadder.StopAllCoroutines();
            }

            _pickedLadder = ladder;
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(IsObjectPicked ? _ladderUpSfx : _ladderDownSfx);
        }

        public void SetPickedPlayer(MgTrespasserPlayer player)
        {
            _pickedPlayer = player;
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(IsObjectPicked ? _playerUpSfx : _playerDownSfx);
        }

        /// <summary>
        /// Serializable stage progress: SlotStates has one entry per slot, in _ladderSlots order.
        /// </summary>
        public class State : IMgStageState
        {
            public int PlayerFloorLevel;
            public int PlayerHealth;
            public int[] SlotStates;
        }

    }
}
