using System.Collections.Generic;
using System.Linq;

namespace Raldator.MergeDice
{
    /// <summary>
    /// An ordered list of selected tiles without duplicates. Add and Remove change it only when
    /// membership actually changes, and then trigger the tile's Select or Deselect animation. Clear
    /// deselects every tile before emptying the list.
    /// </summary>
    public class Selection : ISelection
    {
        public bool IsEmpty => Selected.Count == 0;

        public List<GameTile> Selected { get; } = new List<GameTile>();

        public virtual void Clear()
        {
            foreach (GameTile gameTile in Selected)
            {
                gameTile.TriggerAnimation("Deselect");
            }

            Selected.Clear();
        }

        /// <summary>
        /// Returns null for an empty selection instead of throwing.
        /// </summary>
        public GameTile GetLast()
        {
            if (Count > 0)
            {
                return Selected.Last();
            }

            return null;
        }

        public bool IsLast(GameTile gameTile)
        {
            // The Contains check keeps Last from throwing on an empty list.
            return Selected.Contains(gameTile) && Selected.Last() == gameTile;
        }

        public virtual void Add(GameTile gameTile)
        {
            if (!Contains(gameTile))
            {
                Selected.Add(gameTile);
                gameTile.TriggerAnimation("Select");
            }
        }

        public virtual void Remove(GameTile gameTile)
        {
            if (Contains(gameTile))
            {
                Selected.Remove(gameTile);
                gameTile.TriggerAnimation("Deselect");
            }
        }

        public bool Contains(GameTile gameTile)
        {
            return Selected.Contains(gameTile);
        }

        /// <summary>
        /// There is no bounds check: an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public GameTile Get(int index)
        {
            return Selected[index];
        }

        public int Count { get { return Selected.Count; } }
    }
}
