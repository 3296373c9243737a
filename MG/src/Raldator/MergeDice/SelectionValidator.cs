/*
 * Checks that a selection is long enough to count. IsValid is true when it holds at least
 * GameRules.MinSelectionSize tiles, e.g. 2 fails and 3 passes.
 */
using System;

namespace Raldator.MergeDice
{
    public class SelectionValidator : IValidator
    {
        private ISelection selection;

        public SelectionValidator(ISelection selection)
        {
            if (selection == null)
            {
                // A null selection is rejected at construction with ArgumentException.
                throw new ArgumentException("Parameter cannot be null", "selection");
            }

            this.selection = selection;
        }

        public bool IsValid
        {
            get
            {
                if(selection == null)
                {
                    throw new Exception("Selection cannot be null");
                }

                return selection.Count >= GameRules.MinSelectionSize;
            }
        }
    }
}
