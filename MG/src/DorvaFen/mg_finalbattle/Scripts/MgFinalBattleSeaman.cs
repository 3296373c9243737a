/*
 * A player unit whose only special rule is that it may be placed in every zone, ship or sea.
 */
namespace DorvaFen.mg_finalbattle.Scripts
{
    public class MgFinalBattleSeaman : MgFinalBattlePlayerUnit
    {
        protected override void SetCorrectZone(MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones,
            MgFinalBattleBaseZone[] seaZones)
        {
            _correctZones = allZones;
        }
    }
}
