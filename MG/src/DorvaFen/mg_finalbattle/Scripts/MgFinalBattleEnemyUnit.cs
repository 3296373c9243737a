/*
 * Keeps an enemy's health display and the set of player units whose colliders overlap it. The 2D
 * trigger handlers add and remove each overlapping unit's PlayerUnitInfo.Index in
 * PlayerUnitIndexes, skipping MgFinalBattleNika units. UpdateHealth takes a total attack value
 * computed elsewhere and shows the remaining health, floored at zero, along with a death icon when
 * it reaches zero.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_finalbattle.Scripts
{
    [Serializable]
    public class EnemyUnitInfo
    {
        public int StartHealthPoints;

        /// <summary>
        /// Recomputed from StartHealthPoints on every UpdateHealth call rather than being reduced
        /// step by step.
        /// </summary>
        [HideInInspector] public int CurrentHealhPoints;
        /// <summary>
        /// Indexes of player units currently inside this enemy's trigger, kept free of duplicates
        /// by the enter handler.
        /// </summary>
        [HideInInspector] public List<int> PlayerUnitIndexes;
    }

    public class MgFinalBattleEnemyUnit : MonoBehaviour
    {
        public EnemyUnitInfo EnemyUnitInfo;
        
        [SerializeField] private Image _deathIcon;
        [SerializeField] private TMP_Text _health;

        /// <summary>
        /// totalAttackValue is the full damage from all attackers, not a change. For example, a
        /// start of 10 with attack 4 gives 6, while attack 13 gives -3, which is clamped to 0 and
        /// shows the death icon.
        /// </summary>
        public void UpdateHealth(int totalAttackValue)
        {
            EnemyUnitInfo.CurrentHealhPoints = EnemyUnitInfo.StartHealthPoints - totalAttackValue;
            if (EnemyUnitInfo.CurrentHealhPoints < 0)
            {
                EnemyUnitInfo.CurrentHealhPoints = 0;
            }
            
            _deathIcon.gameObject.SetActive(EnemyUnitInfo.CurrentHealhPoints == 0);
            UpdateHealthText();
        }

        private void UpdateHealthText()
        {
            _health.text = EnemyUnitInfo.CurrentHealhPoints.ToString();
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            MgFinalBattlePlayerUnit unit = other.GetComponentInParent<MgFinalBattlePlayerUnit>();
            // MgFinalBattleNika units are never recorded as attackers. They act on other units
            // through ApplyBoost instead.
            if (unit is MgFinalBattleNika)
            {
                return;
            }
          
            // An index that is already listed is not added again, so repeated enters leave a
            // single entry.
            if (EnemyUnitInfo.PlayerUnitIndexes.Exists(x => x == unit.PlayerUnitInfo.Index))
            {
                return;
            }

            EnemyUnitInfo.PlayerUnitIndexes.Add(unit.PlayerUnitInfo.Index);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            MgFinalBattlePlayerUnit unit = other.GetComponentInParent<MgFinalBattlePlayerUnit>();
            // Exits from units that were never recorded, such as MgFinalBattleNika, are ignored
            // here.
            if (!EnemyUnitInfo.PlayerUnitIndexes.Exists(x => x == unit.PlayerUnitInfo.Index))
            {
                return;
            }

            EnemyUnitInfo.PlayerUnitIndexes.Remove(unit.PlayerUnitInfo.Index);
        }

        /// <summary>
        /// Treats each collider as a circle whose radius is its larger bounds extent. It returns
        /// true only when the centers are at least the sum of the radii apart. For example, extents
        /// (1,2) and (3,0.5) give 2+3=5, so a center distance of 4 returns false.
        /// </summary>
        private bool CheckDistanceBetweenColliders(Collider2D collider1, Collider2D collider2)
        {
            Vector2 center1 = collider1.bounds.center;
            Vector2 center2 = collider2.bounds.center;

            float colliderSize1 = Mathf.Max(collider1.bounds.extents.x, collider1.bounds.extents.y);
            float colliderSize2 = Mathf.Max(collider2.bounds.extents.x, collider2.bounds.extents.y);

            float minDistance = colliderSize1 + colliderSize2;

            if (Vector2.Distance(center1, center2) < minDistance)
            {
                return false;
            }

            return true;
        }
    }
}
