using UnityEngine;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    /// <summary>
    /// A Width x Height grid of cells CellSize apart; tiles on it are hit through Raycaster.
    /// </summary>
    public interface IGameGrid
    {
        int Width { get; }
        int Height { get; }
        float CellSize { get; }
        GraphicRaycaster Raycaster { get; }
        Vector3 GetPosition(int x, int y);
    }
}
