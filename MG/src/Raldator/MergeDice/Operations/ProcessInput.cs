using System.Collections;
using UnityEngine;

namespace Raldator.MergeDice.Operations
{
	public class ProcessInput : IOperation
	{
		private MouseInput mouseInput;

		private ISelectionHandler selectionHandler;

		public ProcessInput(IGameGrid grid, ISelection selection)
		{
			selectionHandler = new SelectionHandler(grid, selection);
			mouseInput = new MouseInput(Camera.main, grid.Raycaster);
		}

		/// <summary>
		/// Ends when the press is released. Each frame, the tile under the pointer goes to the
		/// handler, so the same tile can arrive on many frames.
		/// </summary>
		public IEnumerator Execute()
		{
			// As long as the left mouse button is pressed, try to select tiles
			while (mouseInput.IsLeftButtonDown())
			{
				if (mouseInput.TryGetHitObject(out GameTile tile))
				{
					selectionHandler.HandleSelection(tile);
				}

				yield return null;
			}
		}
	}
}
