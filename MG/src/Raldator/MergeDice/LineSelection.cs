/*
 * A Selection that keeps a SelectionLineRenderer in step. Every add or remove redraws the line
 * through all selected tiles after the base list changes. Clear resets both, while ClearLine
 * erases only the drawing and leaves the selection intact.
 */
namespace Raldator.MergeDice
{
    public class LineSelection : Selection
    {
        private SelectionLineRenderer lineRenderer;

        public LineSelection(SelectionLineRenderer lineRenderer)
        {
            this.lineRenderer = lineRenderer;
        }

        public override void Clear()
        {
            base.Clear();
            lineRenderer.Clear();
        }

        public override void Add(GameTile gameTile)
        {
            base.Add(gameTile);
            lineRenderer.UpdateLine(this);
        }

        public override void Remove(GameTile gameTile)
        {
            base.Remove(gameTile);
            lineRenderer.UpdateLine(this);
        }

        public void ClearLine()
        {
            lineRenderer.Clear();
        }
    }
}
