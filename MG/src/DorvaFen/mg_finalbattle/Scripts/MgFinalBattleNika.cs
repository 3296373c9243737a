/*
 * A player unit that ignores trigger overlaps and can only be placed on ship zones. ApplyBoost and
 * RemoveBoost add its AttackValue to, or subtract it from, another unit's BoostValue. Each apply
 * needs exactly one matching remove to restore that unit's value.
 */
using UnityEngine;

namespace DorvaFen.mg_finalbattle.Scripts
{
    public class MgFinalBattleNika : MgFinalBattlePlayerUnit
    {
        public void ApplyBoost(MgFinalBattlePlayerUnit playerUnit)
        {
            playerUnit.PlayerUnitInfo.BoostValue += PlayerUnitInfo.AttackValue;
        }

        public void RemoveBoost(MgFinalBattlePlayerUnit playerUnit)
        {
            playerUnit.PlayerUnitInfo.BoostValue -= PlayerUnitInfo.AttackValue;
        }

        protected override void OnTriggerEnter2D(Collider2D other)
        {
        }

        protected override void OnTriggerExit2D(Collider2D other)
        {
        }

        protected override void SetCorrectZone(MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones, MgFinalBattleBaseZone[] seaZones)
        {
            _correctZones = shipZones;
        }
    }
}
