/*
 * Runs a puzzle stage in which map pieces sit in slots and can be swapped while a figurine walks
 * across them, collecting loot before reaching a win object. Init wires the figurine's trigger and
 * each piece's drag and swap events. UpdateState applies a saved State: it places the pieces,
 * hides collected loot, restores the figurine and starts a routine that saves its position every
 * three seconds. Swaps, loot pickups and skipping each report the changed state through
 * OnStateUpdate. A win trigger hides the stage and raises OnStageCompleted, optionally after a
 * message window; a death trigger raises OnStageFailed unless the stage was skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.PastTwo
{
    public class MgPastTwoController : AMgStageController<MgPastTwoController.State>
    {
        /// <summary>
        /// Saved progress: the figurine's position as truncated integers, its direction, which
        /// piece sits in each slot (MapIndexes[slot] = piece index), which loot items were
        /// collected, and whether the stage was skipped.
        /// </summary>
        public class State : IMgStageState
        {
            public int X;
            public int Y;
            public int Direction;
            public List<int> MapIndexes;
            public List<bool> Loot;
            public bool IsSkipped;
        }

        [SerializeField] private Figurine _player;
        [SerializeField] private List<MapPiceController> _mapPices = new List<MapPiceController>();
        [SerializeField] private List<Transform> _slots = new List<Transform>();
        [SerializeField] private Transform _spawn;
        [SerializeField] private Transform _winObject;
        [SerializeField] private List<Obstacle> _loot;
        [SerializeField] private MessageWindowController _message;

        private bool _isWon;
        private bool _wasInited;
        private Direction _startDirection;
        private Coroutine _saveRoutine;
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _startDirection = _player.Direction;
            _player.transform.position = _spawn.position;
            _player.Init();
            _player.OnTrigger += TriggerHendler;
            for (int i = 0; i < _mapPices.Count; i++)
            {
                _mapPices[i].Init(i);
                _mapPices[i].OnStartDrag += StartDragHendler;
                _mapPices[i].OnSwap += SwapHendler;
            }
            // When loot exists, the win object starts non-interactable; it becomes interactable
            // once every loot item is inactive.
            if (_loot.Count > 0) _winObject.GetComponent<Obstacle>().SetInteractable(false);
            _wasInited = true;
        }

        public override IMgStageState GetDefaultState()
        {
            var result = new State
            {
                X = (int)_spawn.position.x,
                Y = (int)_spawn.position.y,
                Direction = (int)_startDirection,
                MapIndexes = new List<int>(),
                Loot = new List<bool>(),
                IsSkipped = false
            };
            // Identity order puts piece i in slot i, and no loot is collected.
            for (int i = 0; i < _mapPices.Count; i++)
            {
                result.MapIndexes.Add(i);
            }
            for (int i = 0; i < _loot.Count; i++)
            {
                result.Loot.Add(false);
            }
            return result;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            foreach (var pice in _mapPices)
            {
                pice.SetVisible(isVisible);
            }
            if (isVisible)
            {
                // Loot visibility is restored from state before the stage fades back in.
                for (int i = 0; i < _state.Loot.Count; i++)
                {
                    _loot[i].gameObject.SetActive(!_state.Loot[i]);
                }
                _winObject.GetComponent<Obstacle>().SetInteractable(_loot.Find(x => x.gameObject.activeSelf) == null);
            }
            // The figurine is unpaused, and onComplete runs, only after its fade finishes.
            _player.SetVisible(isVisible, () => { _player.SetPause(false); onComplete?.Invoke(); });
        }
        
        public override bool CheckWin()
        {
            return _isWon;
        }

        /// <summary>
        /// Marks the stage skipped and saves it, then tweens the figurine to each loot item in
        /// turn, waiting for each 1.5 second move, and finally to the win object. With IsSkipped
        /// set, death triggers no longer fail the stage along the way.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.IsSkipped = true;
            OnStateUpdate?.Invoke(_state);
            var isAnimationPlaying = false;
            foreach (var loot in _loot)
            {
                isAnimationPlaying = true;
                var targetPosition = new Vector3(loot.transform.position.x, loot.transform.position.y, loot.transform.position.z);
                _player.transform.DOMove(targetPosition, 1.5f, true).OnComplete(() => isAnimationPlaying = false);
                yield return new WaitWhile(() => isAnimationPlaying);
            }

            var w = new Vector3(_winObject.transform.position.x, _winObject.transform.position.y, _winObject.transform.position.z);
            _player.transform.DOMove(w, 1.5f, true);
        }
        
        public override void UpdateState(State state)
        {
            _state = state;
            // Restarting the save routine keeps only one running at a time.
            if (_saveRoutine != null) StopCoroutine(_saveRoutine);
            _saveRoutine = StartCoroutine(SaveRoutine());
            _player.SetPause(true);
            // Example: MapIndexes [2, 0, 1] puts piece 2 in slot 0, piece 0 in slot 1 and piece 1
            // in slot 2, each snapped to its slot's origin.
            for (int i = 0; i < _state.MapIndexes.Count; i++)
            {
                _mapPices[_state.MapIndexes[i]].transform.SetParent(_slots[i]);
                _mapPices[_state.MapIndexes[i]].transform.localPosition = Vector3.zero;
            }
            for (int i = 0; i < _state.Loot.Count; i++)
            {
                _loot[i].gameObject.SetActive(!_state.Loot[i]);
            }
            _winObject.GetComponent<Obstacle>().SetInteractable(_loot.Find(x => x.gameObject.activeSelf) == null);
            // Saved X and Y are whole numbers, so the figurine can land up to one unit away from
            // where it was when saved; Z keeps its current value.
            _player.transform.position = new Vector3(_state.X, _state.Y, _player.transform.position.z);
            _player.Direction = (Direction)_state.Direction;
            _player.SetPause(false);
            // A skipped stage resumes its skip animation once the stage begins.
            if (_state.IsSkipped)
            {
                BeginStage(() =>
                {
                    StartCoroutine(Skip(IsSkippableInChain));
                });
            }
        }

        private void StageComplete()
        {
            // Does nothing before Init.
            if (_wasInited)
            {
                _player.SetPause(true);
                _isWon = true;
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Pauses the figurine and parents it to the first piece whose collider contains its
        /// position, so it travels with that piece while it is dragged; SwapHendler later returns
        /// it to the controller.
        /// </summary>
        private void StartDragHendler()
        {
            _player.SetPause(true);
            foreach (var pice in _mapPices)
            {
                if (pice.Collider.OverlapPoint(_player.transform.position))
                {
                    _player.transform.SetParent(pice.transform);
                    return;
                }
            }
        }

        /// <summary>
        /// Swaps the slot parents and snaps both pieces to their new slots in 0.3 seconds; with no
        /// candidate, the dragged piece just returns to its own slot. The lock keyed by this
        /// controller is held until the dragged piece's tween completes.
        /// </summary>
        private void SwapHendler(MapPiceController draged, MapPiceController condidate)
        {

            LockController.Instance.Lock(this);
            var drageSlot = draged.transform.parent;
            if (condidate != null)
            {
                var condidateSlot = condidate.transform.parent;
                draged.transform.SetParent(condidateSlot);
                condidate.transform.SetParent(drageSlot);
                condidate.transform.DOLocalMove(Vector3.zero, .3f, true);
            }
            draged.transform.DOLocalMove(Vector3.zero, .3f, true).OnComplete(() => 
            {
                draged.Select(false);
                if (condidate != null)
                {
                    // Entries are found by piece index and their values exchanged. Example:
                    // dragging piece 0 onto piece 1 turns [2, 0, 1] into [2, 1, 0], matching the
                    // new slot parents.
                    var dragedIndex = _state.MapIndexes.FindIndex(x => x == draged.Index);
                    var condidateIndex = _state.MapIndexes.FindIndex(x => x == condidate.Index);
                    var dragedValue = _state.MapIndexes[dragedIndex];
                    var condidateValue = _state.MapIndexes[condidateIndex];
                    _state.MapIndexes[dragedIndex] = condidateValue;
                    _state.MapIndexes[condidateIndex] = dragedValue;
                    OnStateUpdate?.Invoke(_state);
                    condidate.Select(false);
                }
                _player.transform.SetParent(transform);
                _player.SetPause(false);
                LockController.Instance.UnLock(this);
            });
        }

        private void TriggerHendler(Obstacle current)
        {
            // Order matters: death is checked first, then loot, then the win trigger, and each
            // handled case returns.
            if (current.Type == ObstacleType.deathTrigger && !_state.IsSkipped)
            {
                _player.SetPause(true);
                OnStageFailed?.Invoke();
                return;
            }
            if (current.Type == ObstacleType.loot)
            {
                current.gameObject.SetActive(false);
                // Only loot listed in _loot is saved; an unlisted loot object is still hidden but
                // not recorded.
                var index = _loot.FindIndex(x => x == current);
                if (index > -1)
                {
                    _state.Loot[index] = true;
                    OnStateUpdate?.Invoke(_state);
                }
                _winObject.GetComponent<Obstacle>().SetInteractable(_loot.Find(x => x.gameObject.activeSelf) == null);
                return;
            }
            if (current.Type == ObstacleType.winTrigger)
            {
                _isWon = true;
                _player.SetPause(true);
                if (_message != null)
                {
                    // The message's lock choice follows IsSkipped. Once the message closes, the
                    // stage fades out, stops its coroutines including saving, deactivates and
                    // reports completion.
                    _message.Show(_state.IsSkipped, () => SetVisibleForReset(false, () =>
                    {
                        StopAllCoroutines();
                        gameObject.SetActive(false);
                        OnStageCompleted?.Invoke();
                    }));
                    return;
                }
                SetVisibleForReset(false, () =>
                {
                    StopAllCoroutines();
                    gameObject.SetActive(false);
                    OnStageCompleted?.Invoke();
                });
                return;
            }
        }

        private IEnumerator SaveRoutine()
        {
            // Saves every three seconds until the stage is won; the first save waits a full
            // interval.
            while (!_isWon)
            {
                yield return new WaitForSeconds(3f);
                _state.X = (int)_player.transform.position.x;
                _state.Y = (int)_player.transform.position.y;
                OnStateUpdate?.Invoke(_state);
            }
        }
    }
}
