/*
 * Runs a placement puzzle in which player units are dropped onto zones to attack enemy units, and
 * each enemy's damage is recomputed every frame from the units assigned to it. The state holds
 * info objects for enemies, player units and zones. The Set methods bind these same objects into
 * the scene objects by index, so units edit the state in place. Each placement rebuilds and
 * publishes the lists. Once every player unit is placed without a win, the stage fades out,
 * rebuilds the default state and fades back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_finalbattle.Scripts
{
    public class MgFinalBattleStage : MG.Base.AMgStageController<MgFinalBattleStage.State>
    {
        public class State : MG.Base.IMgStageState
        {
            public List<EnemyUnitInfo> EnemyUnitInfos { get; set; }
            public List<PlayerUnitInfo> PlayerUnitInfos { get; set; }
            public List<BaseZoneInfo> BaseZoneInfos { get; set; }
        }

        [SerializeField]
        private MgFinalBattlePlayerUnit[] _playerUnits;
        [SerializeField]
        private MgFinalBattleEnemyUnit[] _enemyUnits;
        [SerializeField]
        private MgFinalBattleBaseZone[] _allZones;
        [SerializeField]
        private MgFinalBattleBaseZone[] _shipZones;
        [SerializeField]
        private CanvasGroup _gameGroup;
        [SerializeField]
        private CanvasGroup _rules;
        [SerializeField]
        private Button _showRules;
        [SerializeField]
        private Button _hideRules;
        
        [SerializeField] 
        private AudioClip _firstClick;
        [SerializeField] 
        private AudioClip _secondClick;
        
        private const float TWEEN_TIME = 0.5f;
        
        public AudioClip GetFirstClickSound => _firstClick;
        public AudioClip GetSecondClickSound => _secondClick;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Holds the zones in _allZones that are not ship zones. It is computed once in Init and
        /// handed to every player unit.
        /// </summary>
        private MgFinalBattleBaseZone[] _seaZones;
        /// <summary>
        /// True while a reset fade is running; UpdateState ignores incoming state during that time.
        /// </summary>
        private bool _reset;

        public override void Init()
        {
            _seaZones = _allZones.Except(_shipZones).ToArray();
            _showRules.onClick.AddListener(() => { SetRulesVisibility(true); });
            _hideRules.onClick.AddListener(() => { SetRulesVisibility(false); });
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.EnemyUnitInfos = new List<EnemyUnitInfo>();
            for (var i = 0; i < _enemyUnits.Length; i++)
            {
                // The enemy unit's own info object is added, so resetting health and clearing
                // PlayerUnitIndexes here also changes that unit's current info.
                state.EnemyUnitInfos.Add(_enemyUnits[i].EnemyUnitInfo);
                state.EnemyUnitInfos[i].CurrentHealhPoints = state.EnemyUnitInfos[i].StartHealthPoints;
                state.EnemyUnitInfos[i].PlayerUnitIndexes = new List<int>();
            }

            state.PlayerUnitInfos = new List<PlayerUnitInfo>();
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                // Player infos are new objects that take only AttackValue from the unit. Index
                // ties each info to its slot for SaveRotation, and the start position comes from
                // the unit's current transform.
                state.PlayerUnitInfos.Add(new PlayerUnitInfo
                {
                    AttackValue = _playerUnits[i].PlayerUnitInfo.AttackValue
                });
                state.PlayerUnitInfos[i].BoostUnits = new List<int>();
                state.PlayerUnitInfos[i].Index = i;
                state.PlayerUnitInfos[i].CurrentZoneRotationAngle = state.PlayerUnitInfos[i].StartZoneRotationAngle;
                state.PlayerUnitInfos[i].StartPosX = _playerUnits[i].transform.position.x;
                state.PlayerUnitInfos[i].StartPosY = _playerUnits[i].transform.position.y;
            }

            state.BaseZoneInfos = new List<BaseZoneInfo>();
            for (var i = 0; i < _allZones.Length; i++)
            {
                state.BaseZoneInfos.Add(new BaseZoneInfo());
                state.BaseZoneInfos[i].Index = i;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // The flag is raised before the fade. When hiding, it stays true until a later visible
            // call, so state updates are skipped for the whole time the group is hidden.
            _reset = true;
            _gameGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() => { onComplete?.Invoke(); });
            if (isVisible)
            {
                // These steps run immediately rather than after the fade, so the units are rebound
                // while the group fades in. The start positions are read only after
                // ResetPlayerUnitPositions has run.
                ResetPlayerUnitPositions();
                SetPlayerUnits();
                SetEnemyUnits();
                SetBaseZones();
                foreach (var unit in _playerUnits)
                {
                    unit.PlayerUnitInfo.StartPosX = unit.transform.position.x;
                    unit.PlayerUnitInfo.StartPosY = unit.transform.position.y;
                }

                _reset = false;
            }
        }

        public override bool CheckWin()
        {
            // Returns true when no enemy has health above zero, which includes an empty enemy
            // list.
            return !_state.EnemyUnitInfos.Exists(x => x.CurrentHealhPoints > 0);
        }

        public override IEnumerator Skip(bool isChained)
        {
            foreach (var enemyUnit in _enemyUnits)
                enemyUnit.EnemyUnitInfo.StartHealthPoints = 0;
            
            // Publishing the state and completing the stage both wait until the fade-out ends.
            _gameGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
            });
            
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            if (CheckWin() || _reset)
                return;

            _gameGroup.gameObject.SetActive(true);
            SetPlayerUnits();
            SetEnemyUnits();
            SetBaseZones();
        }

        private void Update()
        {
            // For example, an enemy whose PlayerUnitIndexes are 0 and 2, with unit 0 at attack 3
            // and boost 1 and unit 2 at attack 2 and boost 0, receives 6 every frame. Each index
            // must be valid in _playerUnits.
            foreach (var enemyUnit in _enemyUnits)
            {
                var sum = 0;
                foreach (var index in enemyUnit.EnemyUnitInfo.PlayerUnitIndexes)
                {
                    sum += _playerUnits[index].PlayerUnitInfo.AttackValue +
                           _playerUnits[index].PlayerUnitInfo.BoostValue;
                }

                enemyUnit.UpdateHealth(sum);
            }
        }

        private void SetPlayerUnits()
        {
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                _playerUnits[i].PlayerUnitInfo = _state.PlayerUnitInfos[i];

                // SaveState is subscribed only when no handler is attached, so binding again after
                // resets or state updates does not add it twice.
                if (_playerUnits[i].OnPlayerUnitPlaced == null)
                    _playerUnits[i].OnPlayerUnitPlaced += SaveState;

                // Only riflemen get a rotation handler, and it is also attached only once.
                if (_playerUnits[i] is MgFinalBattleRifleman && _playerUnits[i].OnRotationEnd == null)
                    _playerUnits[i].OnRotationEnd += SaveRotation;

                _playerUnits[i].Init(this, _allZones, _shipZones, _seaZones);
            }
        }

        private void SetEnemyUnits()
        {
            // The arrays are index-aligned with the state lists, so each list must hold at least
            // as many entries as its scene array.
            for (var i = 0; i < _enemyUnits.Length; i++)
            {
                _enemyUnits[i].EnemyUnitInfo = _state.EnemyUnitInfos[i];
            }
        }

        private void SetBaseZones()
        {
            for (var i = 0; i < _allZones.Length; i++)
            {
                _allZones[i].BaseZoneInfo = _state.BaseZoneInfos[i];
            }
        }

        private void SaveRotation(MgFinalBattlePlayerUnit playerUnit)
        {
            // Writes the unit's info back into the slot given by its Index, then publishes the
            // state and checks for a win.
            _state.PlayerUnitInfos[playerUnit.PlayerUnitInfo.Index] = playerUnit.PlayerUnitInfo;
            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        private void SaveState(MgFinalBattlePlayerUnit unit)
        {
            // The lists are rebuilt from the scene objects in array order, so state order follows
            // _enemyUnits, _playerUnits and _allZones.
            _state.EnemyUnitInfos.Clear();
            foreach (var enemyUnit in _enemyUnits)
            {
                _state.EnemyUnitInfos.Add(enemyUnit.EnemyUnitInfo);
            }

            _state.PlayerUnitInfos.Clear();
            foreach (var playerUnit in _playerUnits)
            {
                _state.PlayerUnitInfos.Add(playerUnit.PlayerUnitInfo);
            }

            _state.BaseZoneInfos.Clear();
            foreach (var baseZones in _allZones)
            {
                _state.BaseZoneInfos.Add(baseZones.BaseZoneInfo);
            }

            OnStateUpdate?.Invoke(_state);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
                return;
            }

            // If every unit is placed but an enemy is still standing, the puzzle restarts: fade
            // out, replace _state with defaults, then fade in, which rebinds the units to the new
            // state.
            if (_state.PlayerUnitInfos.All(x => x.IsPlaced))
            {
                SetVisibleForReset(false, () =>
                {
                    _state = GetDefaultState() as State;
                    SetVisibleForReset(true, null);
                });
            }
        }

        private void ResetPlayerUnitPositions()
        {
            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.ResetReturn();
            }
        }

        private void SetRulesVisibility(bool isVisible)
        {
            LockController.Instance.Lock(this);
            // The rules panel becomes interactable and starts or stops blocking raycasts only when
            // the fade ends, and the stage stays locked until then.
            _rules.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                _rules.interactable = isVisible;
                _rules.blocksRaycasts = isVisible;
                LockController.Instance.UnLock(this);
            });
        }
    }
}
