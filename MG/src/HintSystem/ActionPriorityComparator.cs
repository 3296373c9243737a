/*
 * Sorts hintables by where their name prefix sits in a fixed list, so earlier prefixes come first.
 * The zone and location hint handlers sort with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HintSystem
{
    public class ActionPriorityComparator : IComparer<IHintable>
    {
        public int Compare(IHintable first, IHintable second)
        {
            string[] order = new string[] {"on_", "opn_", "open_", "gho_", "gmg_", "mho_", "mmg_", "intr_", "clk_", "note_", "get_", "use_"};

            int firstIndex = 0;
            int secondIndex = 0;
            for (int i = 0; i < order.Length; i++)
            {
                if (first.GetName().StartsWith(order[i]))
                {firstIndex = i;}
                if (second.GetName().StartsWith(order[i]))
                { secondIndex = i; }
            }

            // No listed prefix starts another, so each name gets one index, or 0 if none match.
            // For example, "clk_x" (8) against "get_y" (10) gives -2, so clk_x sorts first.
            return firstIndex - secondIndex;
        }
    }
}
