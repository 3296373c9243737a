namespace Raldator.MergeDice
{
    /// <summary>
    /// Tiles picked in drag order.
    /// </summary>
    public interface ISelection
    {
        int Count { get; }
        GameTile Get(int index);
        GameTile GetLast();
        bool Contains(GameTile gameTile);
        void Add(GameTile gameTile);
        void Remove(GameTile gameTile);
    }
}
