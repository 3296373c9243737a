/*
 * Reports the character's trigger contacts to the stage. Init copies each key collider and each
 * enemy's collider list from the stage data. OnTriggerEnter2D then matches an entering collider
 * against them and tells the stage manager about a key or an enemy hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MG.Basementlabyrinth
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgBasementlabyrinthCharacter : MonoBehaviour
    {
        /// <summary>
        /// Indexed like the keysAndDoors array passed to Init, so a match position doubles as the
        /// key index sent to the stage.
        /// </summary>
        private Collider2D[] _keys;
        private List<Collider2D>[] _enemies;

        private MgBasementlabyrinthStage _stageManager;

        public void Init(KeyDoor[] keysAndDoors, Enemy[] enemies, MgBasementlabyrinthStage stageManager)
        {
            _keys = new Collider2D[keysAndDoors.Length];
            _enemies = new List<Collider2D>[enemies.Length];

            _stageManager = stageManager;

            for (int i = 0; i < _keys.Length; i++)
            {
                _keys[i] = keysAndDoors[i].Key;
            }

            for (int i = 0; i < _enemies.Length; i++)
            {
                _enemies[i] = (enemies[i].EnemyColliders.ToList());
            }
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            // Keys are checked first, so a collider listed both as a key and as an enemy counts
            // only as a key.
            int keyIndex = Array.IndexOf(_keys, col);
            if (keyIndex != -1)
            {
                _stageManager.OnKeyFound(keyIndex);
            }
            else if (Array.FindIndex(_enemies, e => e.Contains(col)) != -1)
            {
                _stageManager.OnCollisionWithEnemy();
            }
        }
    }
}
