using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    /// <summary>
    /// Level of a die, 0-based into _levels. A new die starts at a random level up to
    /// _maxSpawnLevel; its graphic takes the colour of its level.
    /// </summary>
    public class DiceLevelBehaviour : LevelUpBehaviour
    {
        [SerializeField] private List<DiceLevel> _levels = new List<DiceLevel>();
        [SerializeField] private int _maxSpawnLevel;
        [SerializeField] private Graphic _graphic;

        private int _currentLevel;

        public override int CurrentLevel
        {
            get => _currentLevel;
            set
            {
                _currentLevel = value;
                if (_graphic != null)
                {
                    _graphic.color = GetLevelData(value).Color;
                }

                OnLevelChanged?.Invoke();
            }
        }

        public override int MaxLevel => _levels.Count - 1;

        public override UnityAction OnLevelChanged { get; set; }

        private void Awake()
        {
            CurrentLevel = Random.Range(0, Mathf.Min(_maxSpawnLevel, MaxLevel) + 1);
        }

        public override void LevelUp()
        {
            if (!HasMaxLevel)
            {
                CurrentLevel++;
            }
        }

        public DiceLevel GetLevelData(int level)
        {
            return _levels[level];
        }
    }
}
