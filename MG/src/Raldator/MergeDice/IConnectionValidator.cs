namespace Raldator.MergeDice
{
    /// <summary>
    /// Decides whether two tiles may follow each other in a selection.
    /// </summary>
    public interface IConnectionValidator
    {
        bool IsValid(GameTile first, GameTile second);
    }
}
