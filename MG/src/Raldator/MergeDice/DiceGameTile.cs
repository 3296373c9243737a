namespace Raldator.MergeDice
{
    /// <summary>
    /// A die: its level comes from its LevelUpBehaviour and its movement from its MoveToBehaviour.
    /// </summary>
    public class DiceGameTile : GameTile, ICanLevelUp, ICanMoveTo
    {
        public int CurrentLevel => GetComponent<LevelUpBehaviour>().CurrentLevel;

        public bool IsMoving
        {
            get
            {
                MoveToBehaviour mover = GetComponent<MoveToBehaviour>();
                return mover != null && mover.IsMoving;
            }
        }
    }
}
