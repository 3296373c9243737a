namespace Raldator.MergeDice.Operations
{
    /// <summary>
    /// Grows the selection with a tile next to the last one (diagonals included) of the same level;
    /// moving back onto the tile before the last takes the last one off again.
    /// </summary>
    public class SelectionHandler : ISelectionHandler
    {
        private ISelection selection;
        private IConnectionValidator distanceValidator;
        private IConnectionValidator levelValidator;

        public SelectionHandler(IGameGrid grid, ISelection selection)
        {
            this.selection = selection;
            distanceValidator = new GridDistanceValidator(grid);
            levelValidator = new LevelValidator();
        }

        public void HandleSelection(GameTile gameTile)
        {
            if (gameTile.IsDestroyed)
            {
                return;
            }

            if (selection.Count == 0)
            {
                selection.Add(gameTile);
                return;
            }

            GameTile last = selection.GetLast();
            if (selection.Count > 1 && selection.Get(selection.Count - 2) == gameTile)
            {
                selection.Remove(last);
            }
            else if (!selection.Contains(gameTile) && distanceValidator.IsValid(last, gameTile) && levelValidator.IsValid(last, gameTile))
            {
                selection.Add(gameTile);
            }
        }
    }
}
