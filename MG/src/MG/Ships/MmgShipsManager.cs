/*
 * Marked obsolete; an empty single-stage manager typed to the ships stage State.
 */
using System;

namespace MG.Ships {
  [Obsolete]
  public class MmgShipsManager : Base.AMgSingleStageManager<MmgShipsStage.State> { }
}
