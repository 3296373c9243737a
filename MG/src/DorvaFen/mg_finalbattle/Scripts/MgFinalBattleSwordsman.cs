/*
 * A player unit whose correct zones are the sea zones, meaning the zones that are not ship zones.
 */
using UnityEngine;

namespace DorvaFen.mg_finalbattle.Scripts
{
    public class MgFinalBattleSwordsman : MgFinalBattlePlayerUnit
    {
        protected override void SetCorrectZone(MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones, MgFinalBattleBaseZone[] seaZones)
        {
            _correctZones = seaZones;
        }
    }
}
