/*
 * ScriptableObject holding an array of AchievementData that can be read by array index or by
 * achievement type.
 */
using UnityEngine;
using Utilities;

    public class AchievementsContainer : ScriptableObject
    {
        [SerializeField]
        private AchievementData[] _data;

        public AchievementData[] Data { get => _data; set => _data = value; }
        public int Count => _data.Length;

        public AchievementData this[int key]
        {
            get => _data[key];
            private set => _data[key] = value;
        }
        
        /// <summary>
        /// Returns the first entry whose Type matches, or null when none does.
        /// </summary>
        public AchievementData this[ACHIEVEMENTTYPE key] => System.Array.Find(_data, (x) => x.Type == key);
    }
